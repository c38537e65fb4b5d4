#!/usr/bin/env bash
# Builds the solution and runs every test under Mono, with a private Prosody on 127.0.0.1:5222.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
bash tests/prosody/start.sh
trap 'bash tests/prosody/stop.sh' EXIT
dotnet test OnlineConsultant.sln -m:1
