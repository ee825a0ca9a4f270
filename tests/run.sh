#!/usr/bin/env bash
# Builds the game and its tests, then runs the tests under Mono with the xunit console runner.
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -nologo -v q
runner="$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe"
cd tests/bin/Debug/net48
# The game keeps its settings and profiles in the current user's registry, which Mono keeps under
# $HOME/.mono/registry: the tests run with a HOME of their own, so the user's stays as it was.
home="$(mktemp -d)"
out="$(mktemp)"
trap 'rm -rf "$home" "$out"' EXIT
set +e
HOME="$home" MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" Tests.dll -noshadow -parallel none | tee "$out"
status=${PIPESTATUS[0]}
set -e
# The plain summary line: "N passed, N failed".
awk '/Total:/ {gsub(",", ""); t=$3; e=$5; f=$7; s=$9} END {printf "tests: %d passed, %d failed, %d skipped\n", t-e-f-s, e+f, s}' "$out"
exit $status
