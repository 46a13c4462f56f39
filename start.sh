#!/bin/sh
# Starts the game with the stand-in of its outside services beside it: builds and starts
# stubs/Backend on a free port of 127.0.0.1 (its data in $GAME_BACKEND_DATA, default .backend/ here),
# points every host the game's code names for these services at it through GAME_HOSTS, runs
# `dotnet run --project host -- "$@"` and stops the stand-in when the game exits. The stand-in
# writes one line per request it answers ("[backend] ...") beside the game's own log.
set -e
root="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$root/stubs/Backend" -nologo -v q >&2
out="$(mktemp)"
mono "$root/stubs/Backend/bin/Debug/net48/Backend.exe" --data "${GAME_BACKEND_DATA:-$root/.backend}" >"$out" &
backend=$!
trap 'kill $backend 2>/dev/null; rm -f "$out"' EXIT
trap 'exit 130' INT TERM
i=0
until address="$(grep -o 'http://127\.0\.0\.1:[0-9]*' "$out")"; do
    i=$((i + 1))
    if [ $i -gt 100 ] || ! kill -0 $backend 2>/dev/null; then echo "The backend stand-in did not start" >&2; exit 1; fi
    sleep 0.1
done
GAME_HOSTS="api.backend.example=$address;app.game-service.example=$address;game-service.example=$address;api.openweathermap.org=$address;downloads.example=$address"
export GAME_HOSTS
dotnet run --project "$root/host" -- "$@"
