#!/bin/bash
# Builds everything, runs every test under Mono, then runs the example; exits non-zero on any failure.
set -eu
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build tests/WELVOLIA.Tests/WELVOLIA.Tests.csproj -nologo -v q -clp:NoSummary
dotnet build example/Example.csproj -nologo -v q -clp:NoSummary
out=tests/WELVOLIA.Tests/bin/Debug
rm -rf tests/results; mkdir -p tests/results
set +e
timeout 900 xvfb-run -a mono "$out/runner/xunit.console.exe" "$out/WELVOLIA.Tests.dll" -parallel none -xml tests/results/results.xml | tee tests/results/output.txt
rc=${PIPESTATUS[0]}
set -e
# One plain closing line: "N passed, N failed".
total=$(grep -o 'total="[0-9]*"' tests/results/results.xml | head -1 | grep -o '[0-9]*' || echo 0)
failed=$(grep -o 'failed="[0-9]*"' tests/results/results.xml | head -1 | grep -o '[0-9]*' || echo 0)
skipped=$(grep -o 'skipped="[0-9]*"' tests/results/results.xml | head -1 | grep -o '[0-9]*' || echo 0)
echo "$((total - failed - skipped)) passed, $failed failed"
# The example starts the logger, configuration, resources and database connection, and must end cleanly.
(cd example/bin/Debug && timeout 120 mono Example.exe > ../example-output.txt 2>&1) || { cat example/bin/example-output.txt; echo "example failed"; exit 1; }
echo "example ran: $(grep -c . example/bin/example-output.txt) lines of output"
[ "$total" -gt 0 ] || exit 1
exit $rc
