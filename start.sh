#!/usr/bin/env bash
# Starts the stand-in server (stubs/Server) unless it already runs, then the program, whose console reads standard input.
# The server stays up between runs of the program (it keeps accounts in memory); stop it with: pkill -f Server.dll
set -e
cd "$(dirname "$0")"
export CARDGAME_STANDIN=${CARDGAME_STANDIN:-127.0.0.1:8080}
dotnet build stubs/Server/Server.csproj -v q -nologo > /dev/null
if ! curl -s "http://$CARDGAME_STANDIN/app/reapersVersion.txt" > /dev/null; then
    nohup dotnet stubs/Server/bin/Debug/net10.0/Server.dll > "${SERVER_LOG:-/tmp/standin-server.log}" 2>&1 &
    sleep 2
fi
dotnet bin/Debug/net10.0/Program.dll
