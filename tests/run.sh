#!/usr/bin/env bash
# Builds the stand-ins and the tests, then runs each test class in a process of its own (the
# program keeps its state in statics, as one game per process), and ends with one summary line.
set -u
cd "$(dirname "$0")/.."
bash stubs/build.sh || exit 1
dotnet build tests 2>&1 | grep -E " error |Warn|Error" | grep -v "warning" ; [ "${PIPESTATUS[0]}" -eq 0 ] || exit 1
export LD_PRELOAD="$PWD/stubs/libwinpath.so" LD_LIBRARY_PATH="$PWD/stubs"
passed=0; failed=0
for class in $(grep -ho "public class [A-Za-z]*Tests\b" tests/*.cs | awk '{print $3}' | sort -u); do
    log=$(mktemp)
    xvfb-run -a dotnet test tests --no-build --filter "FullyQualifiedName~Tests.$class." 2>&1 | grep -v warning > "$log"
    line=$(grep -E "^(Passed|Failed)!" "$log" | tail -1)
    echo "$class: ${line:-no result}"
    [[ "$line" == Passed!* ]] || cat "$log"
    p=$(sed -n 's/.*Passed: *\([0-9]*\),.*/\1/p' <<< "$line"); f=$(sed -n 's/.*Failed: *\([0-9]*\),.*/\1/p' <<< "$line")
    passed=$((passed + ${p:-0})); failed=$((failed + ${f:-1}))
    rm -f "$log"
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
