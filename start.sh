#!/usr/bin/env bash
# Starts one program under Mono, building it first when needed: start.sh fiddler|fse|setuphelper|forcecpu [ARGS...]
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
case "${1:-}" in
    fiddler)     proj=001_App/Fiddler.csproj;                  exe=out/Fiddler/Fiddler.exe ;;
    fse)         proj=005_FSE/FSE2.csproj;                     exe=out/Fiddler/ScriptEditor/FSE2.exe ;;
    setuphelper) proj=002_FiddlerSetupHelper/SetupHelper.csproj; exe=out/SetupHelper/SetupHelper.exe ;;
    forcecpu)    proj=004_ForceX86/ForceCPU.csproj;            exe=out/ForceCPU/ForceCPU.exe ;;
    *) echo "usage: start.sh fiddler|fse|setuphelper|forcecpu [ARGS...]" >&2; exit 2 ;;
esac
shift
if [ ! -e "$root/$exe" ]; then
    mkdir -p "$root/out/native"
    for d in "$root"/stubs/*/; do
        ls "$d"*.c >/dev/null 2>&1 && gcc -shared -fPIC -O2 -o "$root/out/native/lib$(basename "$d").so" "$d"*.c
    done
    dotnet build "$root/$proj" -c Release -nologo -clp:ErrorsOnly >&2
fi
source "$root/env.sh"
exec mono "$root/$exe" "$@"
