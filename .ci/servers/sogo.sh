#!/bin/bash
# SOGo 5.8 with ActiveSync for the Exchange ActiveSync tests, on 127.0.0.1: sogod on 22020
# (http://127.0.0.1:22020/SOGo/Microsoft-Server-ActiveSync), its own PostgreSQL on 22432 and memcached on 22211.
# User alice@ixnevio.test / pw1; her mail is the Dovecot IMAP 22143 of mail.sh, sending goes to its aiosmtpd 22587.
# State is made anew on every start. Pids in $IXNEVIO_SERVERS/sogo*.pid (.ci/run stops them).
set -e
RUN=${IXNEVIO_SERVERS:-/tmp/ixnevio-servers}
S=$RUN/sogo
export DEBIAN_FRONTEND=noninteractive
apt-get install -y -qq --no-install-recommends sogo sogo-activesync memcached postgresql >/dev/null
for p in sogo sogo-memcached sogo-pg; do
  pid=$(cat $RUN/$p.pid 2>/dev/null) || continue
  kill $pid 2>/dev/null || true
  # sogod ignores SIGTERM for a few seconds
  for i in $(seq 50); do kill -0 $pid 2>/dev/null || break; sleep 0.1; done
  kill -9 $pid 2>/dev/null || true
done
rm -rf $S
mkdir -p $S/pg
chown postgres:postgres $S/pg
chmod 755 $RUN $S
PG=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
setpriv --reuid=postgres --regid=postgres --init-groups $PG/initdb -D $S/pg/data -A trust -U postgres > $S/initdb.log 2>&1
setpriv --reuid=postgres --regid=postgres --init-groups $PG/postgres -D $S/pg/data -p 22432 -k $S/pg -c listen_addresses=127.0.0.1 > $S/pg.log 2>&1 &
echo $! > $RUN/sogo-pg.pid
for i in $(seq 100); do $PG/pg_isready -q -h 127.0.0.1 -p 22432 && break; sleep 0.2; done
$PG/psql -q -h 127.0.0.1 -p 22432 -U postgres -c "create user sogo password 'sogo'" -c "create database sogo owner sogo"
$PG/psql -q -h 127.0.0.1 -p 22432 -U sogo -d sogo <<'SQL'
CREATE TABLE sogo_users (c_uid VARCHAR(128) PRIMARY KEY, c_name VARCHAR(128), c_password VARCHAR(128), c_cn VARCHAR(128), mail VARCHAR(128));
INSERT INTO sogo_users VALUES ('alice@ixnevio.test', 'alice@ixnevio.test', 'pw1', 'Alice Muster', 'alice@ixnevio.test');
SQL
setpriv --reuid=memcache --regid=memcache --init-groups memcached -l 127.0.0.1 -p 22211 -U 0 > $S/memcached.log 2>&1 &
echo $! > $RUN/sogo-memcached.pid
DB=postgresql://sogo:sogo@127.0.0.1:22432/sogo
cat > /etc/sogo/sogo.conf <<EOF
{
  SOGoProfileURL = "$DB/sogo_user_profile";
  OCSFolderInfoURL = "$DB/sogo_folder_info";
  OCSSessionsFolderURL = "$DB/sogo_sessions_folder";
  OCSCacheFolderURL = "$DB/sogo_cache_folder";
  OCSStoreURL = "$DB/sogo_store";
  OCSAclURL = "$DB/sogo_acl";
  OCSAdminURL = "$DB/sogo_admin";
  SOGoUserSources = ({ type = sql; id = users; viewURL = "$DB/sogo_users"; canAuthenticate = YES; isAddressBook = NO; userPasswordAlgorithm = plain; });
  SOGoIMAPServer = "imap://127.0.0.1:22143";
  SOGoSMTPServer = "smtp://127.0.0.1:22587";
  SOGoMailingMechanism = smtp;
  SOGoMailDomain = "ixnevio.test";
  SOGoMemcachedHost = "127.0.0.1:22211";
  SOGoTimeZone = "Europe/Vienna";
  SOGoSentFolderName = Sent;
  SOGoTrashFolderName = Trash;
  SOGoDraftsFolderName = Drafts;
  SOGoJunkFolderName = Junk;
  WOPort = "127.0.0.1:22020";
  WOWorkersCount = 1;
  WOLogFile = "$S/sogo.log";
  WOPidFile = "$S/sogod.pid";
}
EOF
chown sogo:sogo $S
HOME=/var/lib/sogo setpriv --reuid=sogo --regid=sogo --init-groups /usr/sbin/sogod -WONoDetach YES -WOUseWatchDog NO > $S/sogod.out 2>&1 &
echo $! > $RUN/sogo.pid
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/22020) 2>/dev/null && break; sleep 0.2; done
