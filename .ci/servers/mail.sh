#!/bin/bash
# Mail servers for the tests, on 127.0.0.1: Dovecot IMAP 22143 and POP3 22110, aiosmtpd with AUTH on 22587,
# Radicale (CalDAV/CardDAV) on 22232. Users alice@ixnevio.test / pw1 and bob@ixnevio.test / pw2.
# State under $IXNEVIO_SERVERS (default /tmp/ixnevio-servers); every mail the SMTP server takes is also kept in
# its sink Maildir $IXNEVIO_SERVERS/smtp-sink. Pids in $IXNEVIO_SERVERS/*.pid (.ci/run stops them).
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
RUN=${IXNEVIO_SERVERS:-/tmp/ixnevio-servers}
export DEBIAN_FRONTEND=noninteractive
apt-get install -y -qq --no-install-recommends dovecot-imapd dovecot-pop3d python3-aiosmtpd radicale >/dev/null
for p in dovecot smtpd radicale; do
  pid=$(cat $RUN/$p.pid 2>/dev/null) || continue
  kill $pid 2>/dev/null || true
  for i in $(seq 50); do kill -0 $pid 2>/dev/null || break; sleep 0.1; done
done
mkdir -p $RUN/dovecot/run $RUN/dovecot/state $RUN/mail $RUN/smtp-sink/{cur,new,tmp} $RUN/radicale/collections
sed "s#@RUN@#$RUN#g" $HERE/dovecot.conf.in > $RUN/dovecot/dovecot.conf
printf 'alice@ixnevio.test:{PLAIN}pw1\nbob@ixnevio.test:{PLAIN}pw2\n' > $RUN/dovecot/users
# Maildirs exist before the first login so the SMTP server can deliver into them.
for u in alice bob; do mkdir -p $RUN/mail/$u/Maildir/{cur,new,tmp}; done
chown -R 65534:65534 $RUN/mail $RUN/smtp-sink
chmod 755 $RUN $RUN/mail
/usr/sbin/dovecot -c $RUN/dovecot/dovecot.conf
# SMTP as uid nobody, so Dovecot can read what it delivers
cp $HERE/smtpd.py $RUN/smtpd.py
setpriv --reuid=65534 --regid=65534 --clear-groups /usr/bin/python3 $RUN/smtpd.py $RUN/smtp-sink $RUN/mail 22587 > $RUN/smtpd.log 2>&1 &
echo $! > $RUN/smtpd.pid
cat > $RUN/radicale/config <<RC
[server]
hosts = 127.0.0.1:22232
[auth]
type = htpasswd
htpasswd_filename = $RUN/radicale/users
htpasswd_encryption = plain
[storage]
filesystem_folder = $RUN/radicale/collections
RC
printf 'alice@ixnevio.test:pw1\nalice:pw1\n' > $RUN/radicale/users
/usr/bin/python3 -m radicale --config $RUN/radicale/config > $RUN/radicale.log 2>&1 &
echo $! > $RUN/radicale.pid
for i in $(seq 50); do [ -f $RUN/dovecot/run/master.pid ] && break; sleep 0.2; done
cp $RUN/dovecot/run/master.pid $RUN/dovecot.pid
for port in 22143 22110 22587 22232; do
  for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
