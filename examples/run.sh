#!/usr/bin/env bash
# Builds the stand-in application server and the example, starts the stand-in on a local port,
# runs the example against it and stops the stand-in.
set -e
cd "$(dirname "$0")/.."
port=${1:-8733}
dotnet build stubs/AppServer -o build/AppServer -v q -nologo
dotnet build examples/KNmHdiseClient -o build/KNmHdiseClient -v q -nologo
mono build/AppServer/AppServer.exe "$port" &
server=$!
trap 'kill $server' EXIT
sleep 3
mono build/KNmHdiseClient/KNmHdiseClient.exe localhost "$port"
