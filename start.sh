#!/usr/bin/env bash
# Starts Monitor.exe on this machine with the stand-ins of stubs/, so that it reaches no outside
# host: builds the program and the stand-ins, starts the vendor's stand-in (VENDOR_PORT, 8090)
# with the plans and features of stubs/VendorApiServer/catalogue.json, keeping what it records in
# bin/Monitor/VendorApiRecords.json beside the profile (so that a later start finds the same
# installation), and the SEFAZ stand-in (SEFAZ_PORT, 8085, serving the XML files of
# SEFAZ_FOLDER), points the program's settings at
# them, and points the database's SEFAZ addresses at the SEFAZ stand-in once the program has made
# its database. The program runs in Brazilian Portuguese (LANG pt_BR, as its money and dates
# expect). Arguments go to the program (e.g. /startup).
# Needs a display: run it as `xvfb-run -a ./start.sh` where there is none.
set -euo pipefail
cd "$(dirname "$0")"
VENDOR_PORT=${VENDOR_PORT:-8090}
SEFAZ_PORT=${SEFAZ_PORT:-8085}
SEFAZ_FOLDER=${SEFAZ_FOLDER:-tests/Monitor.Tests/Data/Fiscal}

dotnet build -v q -nologo Monitor.csproj -o bin/Monitor
dotnet build -v q -nologo stubs/VendorApiServer/VendorApiServer.csproj
dotnet build -v q -nologo stubs/SefazServer/SefazServer.csproj

mono stubs/VendorApiServer/bin/Debug/net48/VendorApiServer.exe "$VENDOR_PORT" stubs/VendorApiServer/catalogue.json bin/Monitor/VendorApiRecords.json < /dev/null & VENDOR=$!
mono stubs/SefazServer/bin/Debug/net48/SefazServer.exe "$SEFAZ_FOLDER" "$SEFAZ_PORT" < /dev/null & SEFAZ=$!
trap 'kill $VENDOR $SEFAZ 2>/dev/null' EXIT

csharp -e "var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\\Monitor\\Monitor\\SLFProfile\");
foreach (var s in new[] { \"ApiAuthUrl\", \"ApiUrl\", \"ApiUrlPublic\", \"ApiUrlBase\" }) k.SetValue(s, \"http://127.0.0.1:$VENDOR_PORT/\");
k.SetValue(\"MauticUrl\", \"http://127.0.0.1:$VENDOR_PORT/api/\"); k.Close();"

# the local database (SQLite) is made by the program's first start
DATABASE=bin/Monitor/SLFProfile/Database/DorveMex.sqlite
( for i in $(seq 120); do
    n=$(sqlite3 "$DATABASE" "UPDATE WebService SET WBSADR = 'http://127.0.0.1:$SEFAZ_PORT/' || WBSIDN; SELECT changes();" 2>/dev/null || true)
    if [ "${n:-0}" -gt 0 ]; then break; fi
    sleep 1
  done ) &

LANG=pt_BR.UTF-8 MONO_IOMAP=all mono bin/Monitor/Monitor.exe "$@"
