#!/bin/bash
# Stand-in setup for the project's ActiveMQ broker: Debian's `activemq` package (instance "main").
# Adds a STOMP connector on 127.0.0.1:61613 to the instance config, enables the instance and
# starts / stops / restarts it through Debian's init script. Run as root.
# Usage: start.sh [start|stop|restart]   (default: start)
set -e
INST=/etc/activemq/instances-available/main
PORT=61613

configure() {
    grep -q 'name="stomp"' $INST/activemq.xml ||
        sed -i 's#^\( *\)<transportConnector name="openwire".*#&\n\1<transportConnector name="stomp" uri="stomp://127.0.0.1:'$PORT'"/>#' $INST/activemq.xml
    ln -sfn ../instances-available/main /etc/activemq/instances-enabled/main
    mkdir -p /var/lib/activemq/main/data
    chown -R activemq /var/lib/activemq/main
}

# true when the broker answers a STOMP CONNECT on the port
stomp_up() {
    timeout 3 bash -c "exec 3<>/dev/tcp/127.0.0.1/$PORT &&
        printf 'CONNECT\naccept-version:1.1\nhost:localhost\n\n\0' >&3 &&
        head -c 9 <&3 | grep -q CONNECTED" 2>/dev/null
}

port_open() { timeout 1 bash -c "exec 3<>/dev/tcp/127.0.0.1/$PORT" 2>/dev/null; }

start() {
    configure
    if ! stomp_up; then
        /etc/init.d/activemq start >/dev/null
        for i in $(seq 60); do stomp_up && break; sleep 1; done
    fi
    stomp_up || { echo "activemq: STOMP port $PORT does not answer" >&2; exit 1; }
    echo "activemq: STOMP on 127.0.0.1:$PORT"
}

stop() {
    /etc/init.d/activemq stop >/dev/null || true
    for i in $(seq 30); do port_open || break; sleep 1; done
    # the stopped java can linger as a zombie; its pid file would keep the init script from starting again
    rm -f /var/run/activemq/main.pid
    echo "activemq: stopped"
}

case "${1:-start}" in
    start) start ;;
    stop) stop ;;
    restart) stop; start ;;
    *) echo "usage: $0 [start|stop|restart]" >&2; exit 2 ;;
esac
