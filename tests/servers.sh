#!/usr/bin/env bash
# Starts MariaDB and PostgreSQL on loopback for the tests, each with the login monitor/monitor
# allowed to create databases. MariaDB keeps table names in lower case, as it does on Windows.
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
