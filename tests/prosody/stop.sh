#!/usr/bin/env bash
# Stops the test Prosody started by start.sh, by the pid in its pid file, and waits for it to end.
set -euo pipefail
cd "$(dirname "$0")"

pid_file=run/data/prosody.pid
if [ -f "$pid_file" ] && kill -0 "$(cat "$pid_file")" 2>/dev/null; then
    pid=$(cat "$pid_file")
    kill "$pid"
    for _ in $(seq 1 50); do
        kill -0 "$pid" 2>/dev/null || exit 0
        sleep 0.2
    done
    echo "prosody (pid $pid) did not stop" >&2
    exit 1
fi
