#!/usr/bin/env bash
# Starts the GarvaTix server stand-in on 127.0.0.1:24276 and runs the example against it: bash example/run.sh LOGIN PASSWORD
cd "$(dirname "$0")/.."
dotnet build -v q -nologo -clp:ErrorsOnly example/GarvaTixExample.csproj && dotnet build -v q -nologo -clp:ErrorsOnly stubs/GarvaTixStandIn.csproj || exit 1
dotnet stubs/bin/Debug/net10.0/GarvaTixStandIn.dll 24276 > /dev/null &
stand_in=$!
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/24276) 2>/dev/null && break; sleep 0.1; done
dotnet example/bin/Debug/net10.0/GarvaTixExample.dll http://127.0.0.1:24276 "$1" "$2"
code=$?
kill $stand_in
exit $code
