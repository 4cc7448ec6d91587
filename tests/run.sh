#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
export LANG=C.UTF-8 MONO_IOMAP=all
dotnet build tests/MakeGensenTyosyuhyoPdf.Tests.csproj -nologo -v q
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -path '*net472*' -name xunit.console.exe | head -n 1)
mono "$runner" tests/bin/Debug/net48/MakeGensenTyosyuhyoPdf.Tests.dll -noshadow "$@"
