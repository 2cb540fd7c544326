#!/bin/bash
# MongoDB stand-in for the tests (stubs/MongoServer, Node + npm bson/mingo, data in memory) on 127.0.0.1:27017,
# the default mongodb://localhost:27017. Pid in $IXNEVIO_SERVERS/mongo.pid (.ci/run stops it), log in mongo.log.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
STUB=$HERE/../../stubs/MongoServer
RUN=${IXNEVIO_SERVERS:-/tmp/ixnevio-servers}
mkdir -p $RUN
pid=$(cat $RUN/mongo.pid 2>/dev/null) && {
  kill $pid 2>/dev/null || true
  for i in $(seq 50); do kill -0 $pid 2>/dev/null || break; sleep 0.1; done
}
(cd $STUB && npm ci --no-audit --no-fund --silent)
node $STUB/server.js 27017 > $RUN/mongo.log 2>&1 &
echo $! > $RUN/mongo.pid
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/27017) 2>/dev/null && break; sleep 0.2; done
