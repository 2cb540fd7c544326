#!/bin/bash
# Booking server stand-in (stubs/BookingServer, Python standard library) on 127.0.0.1:22091.
# Pid in $IXNEVIO_SERVERS/booking.pid (.ci/run stops it), output in $IXNEVIO_SERVERS/booking.log.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
RUN=${IXNEVIO_SERVERS:-/tmp/ixnevio-servers}
mkdir -p $RUN
pid=$(cat $RUN/booking.pid 2>/dev/null) && {
  kill $pid 2>/dev/null || true
  for i in $(seq 50); do kill -0 $pid 2>/dev/null || break; sleep 0.1; done
}
/usr/bin/python3 $HERE/../../stubs/BookingServer/booking_server.py 22091 > $RUN/booking.log 2>&1 &
echo $! > $RUN/booking.pid
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/22091) 2>/dev/null && break; sleep 0.2; done
