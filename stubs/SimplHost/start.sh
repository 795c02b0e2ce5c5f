#!/usr/bin/env bash
# Starts the device stand-in and the SIMPL program host together; run it inside .ci/netns-run.
# State (the stand-in's storage, the fabric's data folder, the stand-in's log) is kept in $1 (default /tmp/simplhost).
cd "$(dirname "$0")/../.." && dir=${1:-/tmp/simplhost} && mkdir -p "$dir" && rm -f "$dir/control" && mkfifo "$dir/control"
node stubs/matter-device/device.mjs --storage "$dir/device" < "$dir/control" > "$dir/device.out" 2> "$dir/device.log" &
exec 3> "$dir/control"
until grep -q READY "$dir/device.out" 2> /dev/null; do kill -0 $! || exit 1; sleep 0.2; done
echo "device stand-in on udp 5540, passcode 20202021"
dotnet stubs/SimplHost/bin/Debug/net10.0/SimplHost.dll "$dir/host"
exec 3>&-; wait
