#!/usr/bin/env bash
# Starts the stand-in server (stubs/) on loopback, then the host with the code's *.example hosts
# pointed at it. The host reads commands from standard input (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-8787}
dotnet build host -nologo -v q > /dev/null
dotnet stubs/bin/Debug/net10.0/Stubs.dll "$port" > /dev/null &
server=$!
trap 'kill $server' EXIT
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2> /dev/null && break; sleep 0.1; done
STANDIN_SERVER=http://127.0.0.1:$port dotnet host/bin/Debug/net10.0/Host.dll
