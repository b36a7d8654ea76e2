#!/usr/bin/env bash
# Starts the program against the stand-in controller: a socat pty pair is the serial line, the
# stand-in (stubs/cc200) answers on one end, and the program runs on the other in a mount
# namespace of its own (as root), where a tmpfs over /sys/class makes SerialPort.GetPortNames scan
# /dev, and /dev/ttyUSB0 links to the program's end of the line.
# Usage: stubs/start.sh [table file]   (needs a display: DISPLAY, or run it under xvfb-run)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
table=${1:-$here/cc200/table.txt}
run=$(mktemp -d)
dotnet build -v:q "$here/cc200" >/dev/null
dotnet build -v:q "$here/../cc300" >/dev/null
socat pty,raw,echo=0,link="$run/stub" pty,raw,echo=0,link="$run/app" &
socat_pid=$!
trap 'kill $socat_pid $stub_pid 2>/dev/null; rm -f /dev/ttyUSB0; rm -rf "$run"' EXIT
while [ ! -e "$run/stub" ] || [ ! -e "$run/app" ]; do sleep 0.1; done
dotnet "$here/cc200/bin/Debug/net10.0/cc200stub.dll" "$run/stub" "$table" &
stub_pid=$!
ln -sf "$(readlink -f "$run/app")" /dev/ttyUSB0
unshare -m sh -c "mount -t tmpfs none /sys/class && exec dotnet '$here/../cc300/bin/Debug/net10.0/cc300.dll'"
