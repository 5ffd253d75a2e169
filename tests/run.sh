#!/bin/bash
# Builds and runs the tests. Each test that starts the game (its own window and graphics device) runs in a
# process of its own, since the engine keeps device-bound render states and effects in statics.
cd "$(dirname "$0")/.."
# The games of one run keep their saves and profile in a folder of their own, so no earlier run's sign-in or
# saves change what a test sees.
export TBS_SAVE_DIR=$(mktemp -d)
dotnet build tests/TBS.Tests/TBS.Tests.csproj -v q -clp:NoSummary || exit 1
game=$(grep -l "new ClientGame(" tests/TBS.Tests/*.cs | xargs -n1 basename | sed 's/\.cs$//')
all=$(dotnet test tests/TBS.Tests/TBS.Tests.csproj --no-build --list-tests 2>/dev/null | sed -n 's/^    \(TBS\.Tests\.[A-Za-z0-9_.]*\)$/\1/p')
rest=""
gametests=""
for c in $game; do
    rest="$rest&FullyQualifiedName!~TBS.Tests.$c."
    gametests="$gametests $(echo "$all" | grep "^TBS\.Tests\.$c\.")"
done
passed=0; failed=0; status=0
for filter in "${rest#&}" $(for t in $gametests; do echo "FullyQualifiedName=$t"; done); do
    # A game test that hangs (seen now and then with NetGameTests under load) is stopped after 20 minutes (the
    # longest takes ~7 under load) and run once more; a test that fails is not run again. One stopped twice
    # counts as failed.
    out=$(timeout 1200 dotnet test tests/TBS.Tests/TBS.Tests.csproj --no-build --filter "$filter" 2>&1); rc=$?
    if [ $rc -eq 124 ]; then
        echo "timed out, run again: $filter"
        out=$(timeout 1200 dotnet test tests/TBS.Tests/TBS.Tests.csproj --no-build --filter "$filter" 2>&1); rc=$?
        [ $rc -eq 124 ] && echo "  Failed ${filter#FullyQualifiedName=} (timed out twice)" && failed=$((failed + 1))
    fi
    [ $rc -eq 0 ] || status=1
    echo "$out" | grep -E "^\s+Failed |Error Message|^\s+(at |Assert)|Passed!|Failed!|crashed" | head -40
    p=$(echo "$out" | sed -n 's/.*Passed: *\([0-9]*\),.*/\1/p' | tail -1); f=$(echo "$out" | sed -n 's/.*Failed: *\([0-9]*\),.*/\1/p' | tail -1)
    passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
done
echo "$passed passed, $failed failed"
exit $status
