#!/usr/bin/env bash
# Starts the stand-ins for a run of the program by hand and says when they are ready; Ctrl-C stops them.
#   bash stubs/start.sh [EXTRA.sql ...]
# SQL Server stand-in on 127.0.0.1:14330 (user sa, password Passw0rd): the schema, the sample rows,
# then each extra SQL file given.
set -euo pipefail
cd "$(dirname "$0")/.."
export LANG=C.UTF-8 MONO_IOMAP=all
dotnet build src/MakeGensenTyosyuhyoPdf.csproj -nologo -v q >/dev/null
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q >/dev/null

trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe 14330 sa Passw0rd \
  src/Sql/schema.sql stubs/sample-data.sql "$@" &
wait
