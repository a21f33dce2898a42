#!/bin/sh
# Builds <Unit>/<Unit>.msi of each setup unit of the sample bundle from its text IDT tables
# (<Unit>/idt/*.idt) with msibuild of Debian's msitools. The .msi files are not committed.
# Usage: build-msi.sh [bundle directory]   (default: the directory of this script)
set -e
BUNDLE=$(cd "${1:-$(dirname "$0")}" && pwd)

# Package code (summary information UUID) of a unit: fixed by its name, so that a rebuild gives the same package.
package_code() {
    python3 -c "import uuid, sys; print('{%s}' % str(uuid.uuid3(uuid.NAMESPACE_DNS, 'SampleBundle.' + sys.argv[1])).upper())" "$1"
}

for idtdir in "$BUNDLE"/*/idt; do
    unit=$(basename "$(dirname "$idtdir")")
    msi="$BUNDLE/$unit/$unit.msi"
    rm -f "$msi"
    # Summary information: subject, author, template (platform;languages; "Intel" = 32 bit), package code.
    msibuild "$msi" -s "$unit" "Sample Company" "Intel;1033" "$(package_code "$unit")"
    for table in "$idtdir"/*.idt; do
        msibuild "$msi" -i "$table"
    done
    echo "built $msi"
done
