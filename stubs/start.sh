#!/usr/bin/env bash
# Starts the stand-ins for a run of the program by hand and says when they are ready; Ctrl-C stops them.
#   bash stubs/start.sh [EXTRA.sql ...]
# SQL Server stand-in on 127.0.0.1:14330 (user sa, password Passw0rd): the schema, the sample rows,
# then each extra SQL file given (stubs/omss-on.sql turns OMSS on).
# OMSS stand-in on 127.0.0.1:18080, serving $OMSS_DATA (default stubs/Omss/omss-data.json), and the
# sample client certificate for its tenant key installed under $HOME.
set -euo pipefail
cd "$(dirname "$0")/.."
export LANG=C.UTF-8 MONO_IOMAP=all
dotnet build src/MakeGensenTyosyuhyoPdf.csproj -nologo -v q >/dev/null
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q >/dev/null
dotnet build stubs/Omss/Omss.csproj -nologo -v q >/dev/null
data=${OMSS_DATA:-stubs/Omss/omss-data.json}
bash stubs/Omss/install-cert.sh "$(python3 -c 'import json,sys; print(json.load(open(sys.argv[1]))["tenant_key"])' "$data")"

trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe 14330 sa Passw0rd \
  src/Sql/schema.sql stubs/sample-data.sql "$@" &
mono stubs/Omss/bin/Debug/net48/OmssStandIn.exe 18080 "$data" &
wait
