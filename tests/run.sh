#!/usr/bin/env bash
# Builds the game and its tests, then runs the tests under Mono with the xunit console runner.
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -nologo -v q
runner="$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe"
cd tests/bin/Debug/net48
rm -rf ~/.mono/registry
set +e
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" Tests.dll -noshadow -parallel none | tee /tmp/xunit.out
status=${PIPESTATUS[0]}
set -e
# The plain summary line: "N passed, N failed".
awk '/Total:/ {gsub(",", ""); t=$3; e=$5; f=$7; s=$9} END {printf "tests: %d passed, %d failed, %d skipped\n", t-e-f-s, e+f, s}' /tmp/xunit.out
exit $status
