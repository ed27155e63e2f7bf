#!/usr/bin/env bash
# Starts MariaDB and PostgreSQL on loopback for the tests, each with the login monitor/monitor
# allowed to create databases, then the FTP, SFTP and mail servers (see below). MariaDB keeps
# table names in lower case, as it does on Windows.
set -euo pipefail

printf '[mysqld]\nlower_case_table_names = 1\nbind-address = 127.0.0.1\n' > /etc/mysql/mariadb.conf.d/99-monitor.cnf
if mysqladmin ping >/dev/null 2>&1 && [ "$(mysql -uroot -N -e 'select @@lower_case_table_names')" != 1 ]; then
  service mariadb stop >/dev/null 2>&1 || mysqladmin shutdown
fi
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
  for _ in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot -e "CREATE USER IF NOT EXISTS 'monitor'@'localhost' IDENTIFIED BY 'monitor';
                 CREATE USER IF NOT EXISTS 'monitor'@'127.0.0.1' IDENTIFIED BY 'monitor';
                 GRANT ALL ON *.* TO 'monitor'@'localhost'; GRANT ALL ON *.* TO 'monitor'@'127.0.0.1';
                 FLUSH PRIVILEGES;"

pg=$(ls /etc/postgresql | sort -V | tail -1)
pg_ctlcluster "$pg" main start >/dev/null 2>&1 || true
for _ in $(seq 60); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
su postgres -c "psql -q -c \"DO \\\$\\\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'monitor') THEN CREATE ROLE monitor LOGIN CREATEDB PASSWORD 'monitor'; END IF; END \\\$\\\$;\""

# The channels' servers, all on 127.0.0.1 with the system user monitor/monitor (home /home/monitor):
# FTP on 21 (vsftpd, chrooted to the home), SFTP on 22 (sshd), SMTP on 25 (postfix, delivering
# *@localhost to ~/Maildir), IMAP on 143 and POP3 on 110 (dovecot, INBOX = ~/Maildir).
id monitor >/dev/null 2>&1 ||
  useradd -m -d /home/monitor -s /bin/bash $(getent group monitor >/dev/null && echo -g monitor) monitor
echo 'monitor:monitor' | chpasswd
install -d -o monitor -g monitor -m 755 /home/monitor
install -d -o monitor -g monitor -m 700 /home/monitor/Maildir /home/monitor/Maildir/{cur,new,tmp}

# put FILE < TEXT: writes FILE when its text differs, and then says so by succeeding.
put() { local text; text=$(cat); [ -f "$1" ] && [ "$(cat "$1")" = "$text" ] && return 1; printf '%s\n' "$text" > "$1"; }
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
# serve NAME PORT CHANGED START RESTART: (re)starts a server as needed, fails when its port stays closed.
serve() {
  if [ "$3" = 1 ] && listening "$2"; then eval "$5" >/dev/null 2>&1 || true
  elif ! listening "$2"; then eval "$4" >/dev/null 2>&1 || true; fi
  for _ in $(seq 30); do listening "$2" && return; sleep 1; done
  echo "tests/servers.sh: $1 did not come up on 127.0.0.1:$2" >&2; exit 1
}

changed=0
put /etc/vsftpd.conf <<'CONF' && changed=1
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=21
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
chroot_local_user=YES
allow_writeable_chroot=YES
pasv_enable=YES
pasv_address=127.0.0.1
connect_from_port_20=NO
seccomp_sandbox=NO
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
ssl_enable=NO
use_localtime=YES
xferlog_enable=YES
vsftpd_log_file=/var/log/vsftpd.log
CONF
mkdir -p /var/run/vsftpd/empty
serve 'FTP (vsftpd)' 21 $changed 'service vsftpd start' 'service vsftpd restart'

changed=0
put /etc/ssh/sshd_config.d/99-monitor.conf <<'CONF' && changed=1
ListenAddress 127.0.0.1
Port 22
PasswordAuthentication yes
CONF
ssh-keygen -A >/dev/null
serve 'SFTP (sshd)' 22 $changed 'service ssh start' 'service ssh restart'

changed=0
# STARTTLS on SMTP with a self-signed certificate for localhost, which Mono is told to trust
if [ ! -f /etc/postfix/monitor-smtp.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout /etc/postfix/monitor-smtp.key -out /etc/postfix/monitor-smtp.pem >/dev/null 2>&1
  changed=1
fi
cert-sync --quiet --user /etc/postfix/monitor-smtp.pem >/dev/null
put /etc/postfix/main.cf <<'CONF' && changed=1
compatibility_level = 3.6
myhostname = localhost
myorigin = $myhostname
mydestination = localhost, localhost.localdomain
inet_interfaces = loopback-only
inet_protocols = ipv4
mynetworks = 127.0.0.0/8
smtpd_relay_restrictions = permit_mynetworks reject_unauth_destination
default_transport = error
relay_transport = error
relayhost =
alias_maps = hash:/etc/aliases
alias_database = hash:/etc/aliases
home_mailbox = Maildir/
recipient_delimiter = +
mailbox_size_limit = 0
message_size_limit = 52428800
biff = no
append_dot_mydomain = no
readme_directory = no
smtpd_banner = $myhostname ESMTP
maillog_file = /var/log/postfix.log
smtpd_tls_cert_file = /etc/postfix/monitor-smtp.pem
smtpd_tls_key_file = /etc/postfix/monitor-smtp.key
smtpd_tls_security_level = may
CONF
[ -f /etc/aliases.db ] || newaliases
serve 'SMTP (postfix)' 25 $changed 'service postfix start' 'service postfix restart'

changed=0
if dovecot --version | grep -q '^2\.[0-3]\.'; then
  put /etc/dovecot/conf.d/99-monitor.conf <<'CONF' && changed=1
listen = 127.0.0.1
disable_plaintext_auth = no
mail_location = maildir:~/Maildir
log_path = /var/log/dovecot.log
CONF
else
  put /etc/dovecot/conf.d/99-monitor.conf <<'CONF' && changed=1
listen = 127.0.0.1
auth_allow_cleartext = yes
mail_driver = maildir
mail_path = ~/Maildir
mail_inbox_path = ~/Maildir
log_path = /var/log/dovecot.log
CONF
fi
serve 'IMAP (dovecot)' 143 $changed 'service dovecot start' 'service dovecot restart'
serve 'POP3 (dovecot)' 110 0 'service dovecot restart' :
