#!/usr/bin/env bash
# Starts the test Prosody (prosody.cfg.lua) unless it already runs, makes the test accounts and
# waits until 127.0.0.1:5222 answers. Its data, log and pid file live in tests/prosody/run/.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p run/data

pid_file=run/data/prosody.pid
if [ -f "$pid_file" ] && kill -0 "$(cat "$pid_file")" 2>/dev/null; then
    echo "prosody is already running (pid $(cat "$pid_file"))"
else
    for user in system operator operator2 visitor; do
        prosodyctl --config prosody.cfg.lua register "$user" consultant.example secret
    done
    prosody --config prosody.cfg.lua -D
fi

for _ in $(seq 1 50); do
    if (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null; then
        echo "prosody answers on 127.0.0.1:5222"
        exit 0
    fi
    sleep 0.2
done
echo "prosody did not answer on 127.0.0.1:5222; see tests/prosody/run/prosody.log" >&2
exit 1
