#!/bin/bash
# EWS stand-in (stubs/EwsServer/ews.py) on 127.0.0.1:22081, URL http://127.0.0.1:22081/EWS/Exchange.asmx.
# Users alice@ixnevio.test / pw1 and bob@ixnevio.test / pw2, mailboxes in memory. Mail it is asked to send goes on
# to the SMTP server on 127.0.0.1:22587 (mail.sh), reached only when a mail is sent. Pid in $IXNEVIO_SERVERS/ews.pid.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
RUN=${IXNEVIO_SERVERS:-/tmp/ixnevio-servers}
mkdir -p $RUN
pid=$(cat $RUN/ews.pid 2>/dev/null) && {
  kill $pid 2>/dev/null || true
  for i in $(seq 50); do kill -0 $pid 2>/dev/null || break; sleep 0.1; done
}
/usr/bin/python3 $HERE/../../stubs/EwsServer/ews.py --port 22081 --smtp 127.0.0.1:22587 \
  --user alice@ixnevio.test:pw1 --user bob@ixnevio.test:pw2 > $RUN/ews.log 2>&1 &
echo $! > $RUN/ews.pid
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/22081) 2>/dev/null && break; sleep 0.2; done
