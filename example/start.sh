#!/usr/bin/env bash
# Starts the game-server stand-in and the example together; the server stops when the example ends.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${PORT:-5050}"
dotnet build stubs/GameServer/GameServer.csproj -nologo -v q
dotnet build example/Example.csproj -nologo -v q
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$PORT" &
SERVER=$!
trap 'kill $SERVER' EXIT
export GAME_SERVER_URL="http://127.0.0.1:$PORT/"
until (echo > "/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do sleep 0.2; done
dotnet example/bin/Debug/net10.0/Example.dll
