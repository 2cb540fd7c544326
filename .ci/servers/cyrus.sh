#!/bin/bash
# Cyrus IMAP 3.6 for the JMAP tests, on 127.0.0.1: httpd (JMAP at http://127.0.0.1:22008/jmap) and imapd 22144
# (to seed mail), user alice / pw1 with Sent, Drafts, Trash, Junk, Archive. Cyrus sends through its own aiosmtpd on 22588
# without AUTH (Cyrus puts AUTH=<> on MAIL FROM when AUTH is offered, which aiosmtpd refuses) into the SMTP sink of mail.sh.
# Debian will not keep cyrus-imapd and dovecot-imapd installed together, so the Cyrus packages are only unpacked
# (apt-get download + dpkg -x) into $IXNEVIO_SERVERS/cyrus/root and run from there; their libraries come from apt.
# State is made anew on every start. Pids in $IXNEVIO_SERVERS/cyrus.pid and cyrus-smtpd.pid (.ci/run stops them).
set -e
RUN=${IXNEVIO_SERVERS:-/tmp/ixnevio-servers}
C=$RUN/cyrus
ROOT=$C/root
export DEBIAN_FRONTEND=noninteractive
apt-get install -y -qq --no-install-recommends python3-aiosmtpd sasl2-bin libsasl2-modules-db libical3 libshp2 libxapian30 libjansson4 \
  libicu72 libpq5 libwrap0 libxml2 libnghttp2-14 libbrotli1 libpcre3 libldap-2.5-0 libsqlite3-0 libkrb5-3 libzstd1 >/dev/null
for p in cyrus cyrus-smtpd; do
  pid=$(cat $RUN/$p.pid 2>/dev/null) || continue
  kill $pid 2>/dev/null || true
  for i in $(seq 50); do kill -0 $pid 2>/dev/null || break; sleep 0.1; done
done
if [ ! -x $ROOT/usr/sbin/cyrmaster ]; then
  mkdir -p $C/debs $ROOT
  (cd $C/debs && apt-get download -qq cyrus-common cyrus-imapd cyrus-caldav 2>/dev/null)
  for d in $C/debs/*.deb; do dpkg -x $d $ROOT; done
fi
id cyrus >/dev/null 2>&1 || useradd --system --gid mail --no-create-home --home-dir $C --shell /usr/sbin/nologin cyrus
rm -rf $C/conf $C/spool $C/sieve $C/socket $C/sasldb2
mkdir -p $C/conf $C/spool $C/sieve $C/socket
BIN=$ROOT/usr/lib/cyrus/bin
cat > $C/imapd.conf <<EOF
configdirectory: $C/conf
partition-default: $C/spool
sievedir: $C/sieve
lmtpsocket: $C/socket/lmtp
idlesocket: $C/socket/idle
notifysocket: $C/socket/notify
admins: cyrus
allowplaintext: yes
sasl_pwcheck_method: auxprop
sasl_auxprop_plugin: sasldb
sasl_sasldb_path: $C/sasldb2
sasl_mech_list: PLAIN LOGIN
httpmodules: jmap caldav carddav
conversations: yes
conversations_db: twoskip
unixhierarchysep: yes
altnamespace: yes
smtp_backend: host
smtp_host: 127.0.0.1:22588
autocreate_post: 1
autocreate_quota: 0
autocreate_inbox_folders: Sent|Drafts|Trash|Junk|Archive
autocreate_subscribe_folders: Sent|Drafts|Trash|Junk|Archive
xlist-sent: Sent
xlist-drafts: Drafts
xlist-trash: Trash
xlist-junk: Junk
xlist-archive: Archive
EOF
cat > $C/cyrus.conf <<EOF
START {
  recover cmd="$BIN/ctl_cyrusdb -r -C $C/imapd.conf"
}
SERVICES {
  imap cmd="$BIN/imapd -C $C/imapd.conf" listen="127.0.0.1:22144" prefork=0
  http cmd="$BIN/httpd -C $C/imapd.conf" listen="127.0.0.1:22008" prefork=0
  lmtpunix cmd="$BIN/lmtpd -C $C/imapd.conf" listen="$C/socket/lmtp" prefork=0
}
EVENTS {
}
DAEMON {
}
EOF
for u in cyrus alice; do echo -n pw1 | saslpasswd2 -p -f $C/sasldb2 -c $u; done
chown -R cyrus:mail $C/conf $C/spool $C/sieve $C/socket $C/sasldb2 $C/imapd.conf $C/cyrus.conf
chmod 755 $RUN $C
mkdir -p $RUN/smtp-sink/cur $RUN/smtp-sink/new $RUN/smtp-sink/tmp
chown 65534:65534 $RUN/smtp-sink $RUN/smtp-sink/*
setpriv --reuid=65534 --regid=65534 --clear-groups /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:22588 \
  -c aiosmtpd.handlers.Mailbox $RUN/smtp-sink > $C/smtpd.log 2>&1 &
echo $! > $RUN/cyrus-smtpd.pid
rm -f $C/master.pid
LD_LIBRARY_PATH=$ROOT/usr/lib/x86_64-linux-gnu $ROOT/usr/sbin/cyrmaster -C $C/imapd.conf -M $C/cyrus.conf -p $C/master.pid -d > $C/master.log 2>&1
for i in $(seq 50); do [ -s $C/master.pid ] && break; sleep 0.2; done
cp $C/master.pid $RUN/cyrus.pid
for port in 22144 22008 22588; do
  for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
# The first login of alice creates her INBOX and the folders above with their special use.
/usr/bin/python3 -c "import imaplib; m = imaplib.IMAP4('127.0.0.1', 22144); m.login('alice', 'pw1'); m.logout()"
