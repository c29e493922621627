#!/usr/bin/env bash
# Builds the whole solution, brings the test network up (stubs/testnet.sh), runs every test suite
# inside the agent namespace and takes the network down again, whatever the tests did.
# The last line is "N passed, N failed"; the exit code is non-zero on any failure.
set -u
cd "$(dirname "$0")"
passed=0 failed=0
log=$(mktemp)

if ! dotnet build GalroTix.slnx -v q -nologo; then
    echo "0 passed, 1 failed"
    exit 1
fi
stubs/testnet.sh up
trap 'stubs/testnet.sh down; rm -f "$log"' EXIT

# dotnet test's summary: "Passed!  - Failed: 0, Passed: 12, Skipped: 0, Total: 12, ..."
ip netns exec galrotix-agent dotnet test tests/Tordabex.Tests --no-build 2>&1 | tee "$log"
summary=$(grep -E 'Failed: +[0-9]+, Passed: +[0-9]+' "$log" | tail -1)
if [ -n "$summary" ]; then
    passed=$((passed + $(sed -E 's/.*Passed: +([0-9]+).*/\1/' <<<"$summary")))
    failed=$((failed + $(sed -E 's/.*Failed: +([0-9]+),.*/\1/' <<<"$summary")))
else
    failed=$((failed + 1))
fi

# The updater's suite runs under Mono; MONO_IOMAP lets its Windows paths stand as they are.
# xunit.console's summary: "BrideRa.Tests  Total: 3, Errors: 0, Failed: 0, Skipped: 0, ..."
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
MONO_IOMAP=all ip netns exec galrotix-agent mono "$runner" tests/BrideRa.Tests/bin/Debug/net48/BrideRa.Tests.dll -noshadow 2>&1 | tee "$log"
summary=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$log" | tail -1)
if [ -n "$summary" ]; then
    read -r total errors failures skipped < <(sed -E 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/' <<<"$summary")
    passed=$((passed + total - errors - failures - skipped))
    failed=$((failed + errors + failures))
else
    failed=$((failed + 1))
fi

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
