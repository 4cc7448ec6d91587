#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
export LANG=C.UTF-8 MONO_IOMAP=all
dotnet build tests/MakeGensenTyosyuhyoPdf.Tests.csproj -nologo -v q
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -path '*net472*' -name xunit.console.exe | head -n 1)
out=$(mktemp)
trap 'rm -f "$out"' EXIT
set +e
mono "$runner" tests/bin/Debug/net48/MakeGensenTyosyuhyoPdf.Tests.dll -noshadow "$@" | tee "$out"
status=${PIPESTATUS[0]}
# the runner's summary as a plain closing line
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" |
  while read -r total errors failed skipped; do
    echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
  done
exit "$status"
