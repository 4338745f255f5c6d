#!/usr/bin/env bash
# Starts the stand-in server (stubs/) on loopback, then the host with the code's *.example hosts
# pointed at it. The host reads commands from standard input (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-8787}
dotnet build host -nologo -v q > /dev/null
exec 3< <(exec dotnet stubs/bin/Debug/net10.0/Stubs.dll "$port")
server=$!
trap 'kill $server' EXIT
read -r -u 3 listening # the server's "Listening on" line: nothing connects before it
STANDIN_SERVER=http://127.0.0.1:$port dotnet host/bin/Debug/net10.0/Host.dll
