#!/usr/bin/env bash
# Starts the service: MariaDB with the schema (db.sh), then the listener (127.0.0.1:4407) and the
# scheduler, each in its own mono-service process. Runs in the foreground; Ctrl-C stops both.
# Run logs, event-log entries (eventlog/) and lock files are under /var/lib/lvdr/ (InstallDir).
set -e
cd "$(dirname "$0")"
[ -n "$DISPLAY" ] || exec xvfb-run -a "$0" "$@"
bash db.sh
dotnet build DSVDRLListenerService/DSVDRLListenerService.csproj -nologo -v q
dir=/var/lib/lvdr
rm -f $dir/*.lock  # the listener exits without removing its lock file
mkdir -p $dir/Logs
export MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$dir/eventlog
exe=DSVDRLListenerService/bin/Debug/net48/DSVDRLListenerService.exe
mono-service --no-daemon -l:$dir/listener.lock $exe & listener=$!
trap 'kill $listener $scheduler; wait' INT TERM
# the scheduler starts once the listener is up: two processes writing the first event-log entries at once collide
until (: </dev/tcp/127.0.0.1/4407) 2>/dev/null; do kill -0 $listener; sleep 1; done
mono-service --no-daemon -n:DSVDRLBackupScheduler -l:$dir/scheduler.lock $exe & scheduler=$!
echo "Listener on 127.0.0.1:4407 and scheduler started; Ctrl-C stops them."
wait
