#!/usr/bin/env bash
# Starts Gemini Updater against the stand-ins in stubs/: bash stubs/start.sh [installed version]
# Serves Gemini 2.0 from a stand-in update server on 127.0.0.1:${PORT:-8642}.
set -e
cd "$(dirname "$0")/.."
out=$(dotnet build src -nologo -v q) || { echo "$out" >&2; exit 1; }
bin=src/bin/Debug/net48
[ -e $bin/Gemini.exe ] || cc -DVERSION="\"${1:-1.0}\"" -o $bin/Gemini.exe stubs/Gemini.c
srv=$(mktemp -d); mkdir $srv/Gemini
cc -DVERSION='"2.0"' -o $srv/Gemini/Gemini.exe stubs/Gemini.c
printf 2.0 > $srv/Gemini/VersionInfo.dat
port=${PORT:-8642}
python3 stubs/update_server.py $port $srv 2>/dev/null &
trap "kill $!; rm -rf $srv" EXIT
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.1; done
MONO_IOMAP=all http_proxy=http://127.0.0.1:$port mono $bin/GeminiUpdater.exe "$@"
