#!/usr/bin/env bash
# The project's test network (root only): `up` makes the namespace galrotix-agent (10.77.0.1/24,
# lo up) joined by a veth pair to galrotix-lan, where the two printer stand-ins answer at
# 10.77.0.10 (HP) and 10.77.0.11 (Canon): Debian's snmpd on UDP 161 and web.py on TCP 80.
# Behind galrotix-lan, galrotix-off holds 10.77.0.99, a printer that is switched off: it answers
# no ping and refuses SNMP at once. `down` removes it all. Both are idempotent. Nothing here
# touches the machine's own network.
set -u
here=$(cd "$(dirname "$0")" && pwd)
agent=galrotix-agent
lan=galrotix-lan
off=galrotix-off
run=/run/galrotix-testnet
printers="10:hp 11:canon"

alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

up() {
    ip netns list | grep -qw "$agent" || ip netns add "$agent"
    ip netns list | grep -qw "$lan" || ip netns add "$lan"
    ip -n "$agent" link show veth-agent >/dev/null 2>&1 ||
        ip link add veth-agent netns "$agent" type veth peer name veth-lan netns "$lan"
    ip -n "$agent" addr replace 10.77.0.1/24 dev veth-agent
    ip -n "$agent" link set lo up
    ip -n "$agent" link set veth-agent up
    ip -n "$lan" link set lo up
    ip -n "$lan" link set veth-lan up
    # galrotix-lan routes 10.77.0.99 to galrotix-off and answers ARP for it
    ip netns list | grep -qw "$off" || ip netns add "$off"
    ip -n "$lan" link show veth-lan-off >/dev/null 2>&1 ||
        ip link add veth-lan-off netns "$lan" type veth peer name veth-off netns "$off"
    ip -n "$off" addr replace 10.77.0.99/24 dev veth-off
    ip -n "$off" link set veth-off up
    ip -n "$lan" link set veth-lan-off up
    ip -n "$lan" route replace 10.77.0.99/32 dev veth-lan-off
    ip netns exec "$lan" sysctl -qw net.ipv4.ip_forward=1 net.ipv4.conf.veth-lan.proxy_arp=1 net.ipv4.conf.veth-lan-off.proxy_arp=1
    ip netns exec "$off" sysctl -qw net.ipv4.icmp_echo_ignore_all=1 net.ipv4.icmp_ratelimit=0
    mkdir -p "$run"
    for printer in $printers; do
        host=${printer%%:*} name=${printer#*:} address=10.77.0.${printer%%:*}
        ip -n "$lan" addr replace "$address/24" dev veth-lan
        mkdir -p "$run/snmp-$host"
        alive "$run/snmpd-$host.pid" || ip netns exec "$lan" env SNMP_PERSISTENT_DIR="$run/snmp-$host" \
            snmpd -r -C -c "$here/printers/$name/snmpd.conf" -p "$run/snmpd-$host.pid" -Lf "$run/snmpd-$host.log" "udp:$address:161"
        if ! alive "$run/web-$host.pid"; then
            flag=; [ "$name" = canon ] && flag=--canon-session
            ip netns exec "$lan" python3 "$here/printers/web.py" "$address" "$here/printers/$name/web" $flag \
                >"$run/web-$host.log" 2>&1 &
            echo $! >"$run/web-$host.pid"
        fi
    done
    # wait until both printers answer on both services
    for _ in $(seq 50); do
        ready=1
        for printer in $printers; do
            address=10.77.0.${printer%%:*}
            ip netns exec "$agent" bash -c "echo > /dev/tcp/$address/80" 2>/dev/null || ready=0
        done
        [ $ready = 1 ] && break
        sleep 0.2
    done
}

down() {
    for printer in $printers; do
        host=${printer%%:*}
        for pid in "$run/snmpd-$host.pid" "$run/web-$host.pid"; do
            alive "$pid" && kill "$(cat "$pid")"
            rm -f "$pid"
        done
    done
    ip netns list | grep -qw "$agent" && ip netns del "$agent"
    ip netns list | grep -qw "$lan" && ip netns del "$lan"
    ip netns list | grep -qw "$off" && ip netns del "$off"
    rm -rf "$run"
}

case "${1:-}" in
    up) up ;;
    down) down ;;
    *) echo "usage: $0 up|down" >&2; exit 2 ;;
esac
