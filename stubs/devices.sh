#!/usr/bin/env bash
# Stand-in for the TALVIRIO devices (hardware on a LAN): one static HTTP server on port 80 for
# each folder stubs/devices/ADDR/, bound to that loopback address, serving the folder's files.
# Returns once each answers; servers already running are left as they are.
set -e
cd "$(dirname "$0")/devices"
answers() { (exec 3<>"/dev/tcp/$1/80") 2>/dev/null; }
for addr in *; do
    if ! answers "$addr"; then
        nohup python3 -m http.server 80 --bind "$addr" --directory "$addr" >/dev/null 2>&1 &
    fi
done
for addr in *; do
    for i in $(seq 50); do answers "$addr" && break; sleep 0.2; done
    answers "$addr" || { echo "device stand-in $addr does not answer" >&2; exit 1; }
done
