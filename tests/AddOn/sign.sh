#!/bin/sh
# Signs the test add-on (Authenticode: makecert, cert2spc and signcode of mono-devel) with a certificate of a test root,
# and writes the root's empty revocation list (openssl, which mono-devel brings): a run that has root.cer and root.crl
# in the Mono certificate store of its HOME (~/.config/.mono/certs/Trust) trusts the add-on.
# Usage: sign.sh <output folder> <add-on dll>
set -e
cd "$1"
if [ ! -f root.crl ]; then
    rm -f root.* addon.*
    makecert -r -n "CN=Lanlenor Test Root" -sv root.pvk root.cer
    makecert -n "CN=Lanlenor Test AddOn" -ic root.cer -iv root.pvk -eku 1.3.6.1.5.5.7.3.3 -sv addon.pvk addon.cer
    cert2spc addon.cer root.cer addon.spc
    openssl rsa -inform PVK -pvk-none -in root.pvk -out root.key
    openssl x509 -inform DER -in root.cer -out root.pem
    mkdir -p crl && : > crl/index.txt
    printf '[ca]\ndefault_ca=c\n[c]\ndatabase=crl/index.txt\ndefault_md=sha256\ndefault_crl_days=36500\n' > crl/ca.cnf
    openssl ca -config crl/ca.cnf -gencrl -keyfile root.key -cert root.pem -out crl/root.pem
    openssl crl -in crl/root.pem -outform DER -out root.crl
fi
signcode -spc addon.spc -v addon.pvk -a sha256 -\$ commercial "$2"
rm -f "$2.bak"
