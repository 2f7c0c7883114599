#!/usr/bin/env bash
# Builds both parts and runs all the tests, with the stand-ins that the tests use started before and stopped after.
set -u
cd "$(dirname "$0")"
source stubs/services.sh
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :91 -screen 0 1280x1024x24 >/dev/null 2>&1 & xvfb=$!
    export DISPLAY=:91
fi
trap 'services_stop; [ -n "${xvfb:-}" ] && kill $xvfb' EXIT
dotnet build BackEnd.slnx -v q -nologo || exit 1
mkdir -p "$RUN_DIR" && rm -f "$RUN_DIR/tests.log"
# Mono's file dialogs open in the desktop folder and refuse a typed path while that folder is missing
[ -d "${XDG_DESKTOP_DIR:-$HOME/Desktop}" ] || export XDG_DESKTOP_DIR="$RUN_DIR"
pg_start && sqlserver_start && license_start || exit 1
rc=0
for t in tests/*.Tests; do
    dotnet test "$t" --no-build -nologo 2>&1 | tee -a "$RUN_DIR/tests.log"
    [ "${PIPESTATUS[0]}" = 0 ] || rc=1
done
grep -ho 'Failed: *[0-9]*, Passed: *[0-9]*' "$RUN_DIR/tests.log" |
    awk -F'[:,] *' '{f+=$2; p+=$4} END {print p " passed, " f " failed"}'
exit $rc
