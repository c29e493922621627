#!/usr/bin/env bash
# Builds the whole solution, brings the test network up (stubs/testnet.sh), runs every test suite
# inside the agent namespace and takes the network down again, whatever the tests did.
# The last line is "N passed, N failed"; the exit code is non-zero on any failure.
set -u
cd "$(dirname "$0")"
passed=0 failed=0

if ! dotnet build GalroTix.slnx -v q -nologo; then
    echo "0 passed, 1 failed"
    exit 1
fi
stubs/testnet.sh up
trap 'stubs/testnet.sh down' EXIT

# dotnet test's summary: "Passed!  - Failed: 0, Passed: 12, Skipped: 0, Total: 12, ..."
out=$(ip netns exec galrotix-agent dotnet test tests/Tordabex.Tests --no-build 2>&1 | tee /dev/stderr)
summary=$(grep -E 'Failed: +[0-9]+, Passed: +[0-9]+' <<<"$out" | tail -1)
if [ -n "$summary" ]; then
    passed=$((passed + $(sed -E 's/.*Passed: +([0-9]+).*/\1/' <<<"$summary")))
    failed=$((failed + $(sed -E 's/.*Failed: +([0-9]+),.*/\1/' <<<"$summary")))
else
    failed=$((failed + 1))
fi

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
