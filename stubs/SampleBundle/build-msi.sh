#!/bin/sh
# Builds <Unit>/<Unit>.msi of each setup unit of the sample bundle from its text IDT tables
# (<Unit>/idt/*.idt) with msibuild of Debian's msitools. The .msi files are not committed.
# Usage: build-msi.sh [bundle directory]   (default: the directory of this script)
set -e
BUNDLE=$(cd "${1:-$(dirname "$0")}" && pwd)

# Package codes (summary information UUID) of the units, fixed so that a rebuild gives the same package.
package_code() {
    case "$1" in
        SampleMain)  echo "{B1D1D343-2467-45BD-9468-057EC9593AD8}" ;;
        SampleCore)  echo "{2AE1FAE8-FCCE-4DBB-B3F3-3F992AF05147}" ;;
        SampleTools) echo "{E66CDDB4-AD6A-477B-A1DC-354011004F73}" ;;
        *) echo "no package code for setup unit $1" >&2; exit 1 ;;
    esac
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
