#!/usr/bin/env bash
# Starts the client in the engine's player with the stand-ins it needs: the referee server stand-in
# playing a scenario (first argument, default stubs/RefereeServer/scenario.txt) and the RC, CCS and
# video-module device stand-ins on COM7, COM8 and COM9. All of it runs in run/: the stand-ins print to
# run/*.log, lines appended to run/ccs.in and run/vtm.in reach those two stand-ins, and the player reads
# this terminal. quit ends the client, and the stand-ins with it.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
scenario="$(realpath "${1:-$root/stubs/RefereeServer/scenario.txt}")"
dotnet build "$root/Client.slnx" -nologo -v q
mkdir -p "$root/run" && cd "$root/run"
bin=bin/Debug/net10.0
dev="$root/stubs/Devices/$bin/Devices.dll"
: > ccs.in
: > vtm.in
trap 'pkill -P $$' EXIT
dotnet "$root/stubs/RefereeServer/$bin/RefereeServer.dll" 127.0.0.1 6001 "$scenario" > server.log 2>&1 &
dotnet "$dev" rc 7 > rc.log 2>&1 &
tail -f --pid=$$ ccs.in | dotnet "$dev" ccs 8 5 > ccs.log 2>&1 &
tail -f --pid=$$ vtm.in | dotnet "$dev" vtm 9 > vtm.log 2>&1 &
sleep 2
RM_RC_PORT=7 RM_CCS_PORT=8 RM_VTM_PORT=9 dotnet "$root/stubs/Player/$bin/RMClient.dll"
