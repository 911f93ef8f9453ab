#!/usr/bin/env bash
# One test a job of Gemini Updater (../shared/JOBS.md), on the built GeminiUpdater.exe run under Mono
# as stubs/start.sh runs it, against the stand-ins in stubs/. Each test has a folder of its own.
cd "$(dirname "$0")/.."
tmp=$(mktemp -d); port=${PORT:-8643}; served=$tmp/srv/Gemini/Gemini.exe
trap 'pkill -f "$tmp/"; rm -rf "$tmp"' EXIT
mkdir -p $tmp/srv/Gemini; printf 2.0 > $tmp/srv/Gemini/VersionInfo.dat
cc -DVERSION='"1.0"' -o $tmp/old.exe stubs/Gemini.c && cc -DVERSION='"2.0"' -o $served stubs/Gemini.c || exit 1
python3 stubs/update_server.py $port $tmp/srv 2>/dev/null &
until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.1; done

# run ANSWERS [ARGS]: the updater beside a Gemini.exe 1.0 in the test's folder, the answers on its input
# (ANSWERS -: the run's own input)
run() {
    { [ "$1" = - ] && cat || printf "$1"; } | MONO_IOMAP=all http_proxy=${proxy:-http://127.0.0.1:$port} mono $dir/GeminiUpdater.exe "${@:2}" > $dir/out 2>&1
    rc=$?
}
expect() { "$@" || { echo "FAIL: $name: $*"; bad=1; }; }
says() { grep -qxF "$1" $dir/out; }
await() { for i in {1..50}; do says "$1" && return; sleep 0.1; done; false; }

up_to_date() { run '\n' 2.0; expect says "Current version is up to date."; expect [ $rc = 1 ]; }
declined() {
    run 'N\n\n' 1.0
    expect says "Version 2.0 is available. You are currently using version 1.0."
    expect says "Update Cancelled."; expect cmp -s $dir/Gemini.exe $tmp/old.exe
}
update() {
    $dir/Gemini.exe > /dev/null & gemini=$!
    run 'Y\n\nN\n\n' 1.0 2>/dev/null
    wait $gemini; expect [ $? = 137 ]
    expect says "One or more instances of Gemini are still running."
    expect cmp -s $dir/Gemini.exe $served
    expect says "Gemini has been updated to version 2.0."; expect says "Thank you for using Gemini!"
    # the user closes Gemini before pressing ENTER
    cp $tmp/old.exe $dir/Gemini.exe; : > $dir/out; $dir/Gemini.exe > /dev/null & gemini=$!
    { printf 'Y\n'; await "Ensure that all data is saved, then press ENTER to continue."; kill $gemini; printf '\nN\n\n'; } | run - 1.0
    expect cmp -s $dir/Gemini.exe $served
}
restart() {
    run 'Y\nY\n' 1.0
    expect await "Gemini 2.0 is running."
}
no_gemini() { rm $dir/Gemini.exe; run '\n' 1.0; expect says "Gemini.exe not found in executing directory."; }
no_argument() { run ''; expect [ $rc = 1 ]; expect [ ! -s $dir/out ]; }
unreachable() {
    proxy=http://127.0.0.1:$((port + 1)) run '\n' 1.0
    expect says "Failed to connect to online server."
    expect says "Please ensure that your computer is connected to the internet."
}
no_download() {
    mv $served $tmp/new.exe; run 'Y\n\n' 1.0; mv $tmp/new.exe $served
    expect says "An unexpected error occurred during the update."; expect cmp -s $dir/Gemini.exe $tmp/old.exe
}

passed=0 failed=0
# restart goes last: the Gemini it starts would be found running by the tests after it.
for name in up_to_date declined update no_gemini no_argument unreachable no_download restart; do
    dir=$tmp/$name; mkdir $dir; cp src/bin/Debug/net48/GeminiUpdater.exe $dir; cp $tmp/old.exe $dir/Gemini.exe
    bad=0; $name
    [ $bad = 0 ] && passed=$((passed + 1)) || failed=$((failed + 1))
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
