#!/usr/bin/env bash
# Builds every part (native stand-ins with gcc, the .NET parts with the SDK) and runs all tests under Mono.
set -uo pipefail
cd "$(dirname "$0")"
# one X server (Xvfb) for the whole run: the window tests need a display
if [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a -s "-screen 0 1280x1024x24" "$0" "$@"
fi
mkdir -p out/native
for d in stubs/*/; do
    ls "$d"*.c >/dev/null 2>&1 || continue
    gcc -shared -fPIC -O2 -o "out/native/lib$(basename "$d").so" "$d"*.c || exit 1
done
dotnet build Fiddler.sln -c Release -nologo -clp:ErrorsOnly || exit 1

runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
source ./env.sh
# tests keep prefs, Mono's registry, certificate stores and temporary files in a scratch home of their own,
# removed when the run ends
export HOME=$(mktemp -d)
trap 'rm -rf "$HOME"' EXIT
export FIDDLER_USERDATA=$HOME/userdata/ TMPDIR=$HOME/tmp
mkdir -p "$TMPDIR"
passed=0 failed=0 rc=0
for dll in out/tests/*/*.Tests.dll; do
    log=$(mktemp)
    timeout 1200 mono "$runner" "$dll" -noshadow -parallel none 2>&1 | tee "$log"
    [ "${PIPESTATUS[0]}" -eq 0 ] || rc=1
    sum=$(grep -E "Total: [0-9]+" "$log" | tail -1)
    [ -n "$sum" ] || { rc=1; continue; }
    total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$sum")
    bad=$(( $(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$sum") + $(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$sum") ))
    skip=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$sum")
    passed=$(( passed + total - bad - skip )); failed=$(( failed + bad ))
    rm -f "$log"
done
echo "$passed passed, $failed failed"
exit $rc
