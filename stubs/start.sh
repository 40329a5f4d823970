#!/bin/sh
# Stand-in for starting the Unity build on the platform's PC: builds, lays out the data folder in run/, plugs in the
# device stand-ins (KFORCE plates on /dev/ttyUSB40 and 41, MotionVR on \\.\COM8) and runs the player, which reads
# typed commands; stops all it started when the player ends.
# Usage: stubs/start.sh [fl fr rl rr [fl fr rl rr]]   left plate's weights (kg), then the right one's (default 0);
# later: echo "fl fr rl rr" > run/weights.L (or run/weights.R). Device logs: run/plates.log, run/motionvr.log.
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/run
cd "$root" && dotnet build MCT.sln -nologo -v q -clp:ErrorsOnly || exit 1
bin=$run/MCT_Data/StreamingAssets/SCN6/bin
mkdir -p "$bin" && cp stubs/SCN6Server/bin/Debug/net48/SCN6_server.exe "$bin" || exit 1
pids=
trap 'kill $pids 2>/dev/null' EXIT
trap 'exit 130' INT TERM
pair() {
	socat pty,raw,echo=0,link="$1" pty,raw,echo=0,link="$2" & pids="$pids $!"
	while [ ! -e "$1" ] || [ ! -e "$2" ]; do sleep 0.1; done
}
pair /dev/ttyUSB40 "$run/plateL"
pair /dev/ttyUSB41 "$run/plateR"
pair "$run/COM8" "$run/motionvr"
ln -sfn COM8 "$run"'/\\.\COM8'
rm -f "$run/weights.L" "$run/weights.R" && mkfifo "$run/weights.L" "$run/weights.R"
devices="mono stubs/Devices/bin/Debug/net48/Devices.exe"
$devices plate KFORCEPlateL "$run/plateL" ${1:-0} ${2:-0} ${3:-0} ${4:-0} <>"$run/weights.L" 2>>"$run/plates.log" & pids="$pids $!"
$devices plate KFORCEPlateR "$run/plateR" ${5:-0} ${6:-0} ${7:-0} ${8:-0} <>"$run/weights.R" 2>>"$run/plates.log" & pids="$pids $!"
$devices motionvr "$run/motionvr" >"$run/motionvr.log" 2>&1 & pids="$pids $!"
cd "$run" && MCT_DATA_PATH=$run/MCT_Data "$root/stubs/windows-host.sh" mono "$root/stubs/Player/bin/Debug/net48/Player.exe"
