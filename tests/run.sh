#!/usr/bin/env bash
# Builds everything, then runs the tests inside a network namespace of their own: the pairing code
# sends UDP to the .1 host of every up interface and multicasts SSDP, so the tests see only a veth
# pair (10.77.0.1/24 and 10.77.0.2/24) and lo, and no packet leaves this machine.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build TelneTor.slnx -c Release
ns="telnetor-test-$$"
ip netns add "$ns"
trap 'ip netns del "$ns"' EXIT
in_ns() { ip netns exec "$ns" "$@"; }
in_ns ip link set lo up
in_ns ip link add vt0 type veth peer name vt1
in_ns ip addr add 10.77.0.1/24 dev vt0
in_ns ip addr add 10.77.0.2/24 dev vt1
in_ns ip link set vt0 up
in_ns ip link set vt1 up
in_ns ip route add 224.0.0.0/4 dev vt0
in_ns dotnet test tests/Tests.csproj -c Release --no-build --logger "console;verbosity=normal" "$@"
