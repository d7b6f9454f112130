#!/usr/bin/env bash
# Stand-in for the host's MySQL server: a private MariaDB instance with lower_case_table_names=1
# (as the host's own MySQL treats table names), holding database `labtech` with the host tables
# from labtech.sql. Usage: stubs/AutomateHost/start-mariadb.sh [--reset]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=${LABTECH_DB_DIR:-$here/../../.mariadb}
port=${LABTECH_DB_PORT:-3306}
if [ "${1:-}" = "--reset" ] && [ -d "$data" ]; then
  mariadb-admin --socket="$data/mysqld.sock" -uroot shutdown 2>/dev/null || true
  sleep 1; rm -rf "$data"
fi
mkdir -p "$data"
cat > "$data/my.cnf" <<CNF
[mysqld]
datadir=$data/db
socket=$data/mysqld.sock
pid-file=$data/mysqld.pid
port=$port
bind-address=127.0.0.1
lower_case_table_names=1
user=root
CNF
if ! mariadb-admin --socket="$data/mysqld.sock" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$data/db/mysql" ]; then
    mariadb-install-db --defaults-file="$data/my.cnf" --auth-root-authentication-method=normal >/dev/null
  fi
  (mysqld_safe --defaults-file="$data/my.cnf" >/dev/null 2>&1 &)
  for _ in $(seq 1 60); do
    mariadb-admin --socket="$data/mysqld.sock" -uroot ping >/dev/null 2>&1 && break
    sleep 0.5
  done
fi
mariadb --socket="$data/mysqld.sock" -uroot <<SQL
CREATE DATABASE IF NOT EXISTS labtech CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'labtech'@'localhost' IDENTIFIED BY 'labtech-pass';
CREATE USER IF NOT EXISTS 'labtech'@'127.0.0.1' IDENTIFIED BY 'labtech-pass';
GRANT ALL PRIVILEGES ON labtech.* TO 'labtech'@'localhost';
GRANT ALL PRIVILEGES ON labtech.* TO 'labtech'@'127.0.0.1';
GRANT PROCESS, SUPER ON *.* TO 'labtech'@'127.0.0.1';
SQL
mariadb --socket="$data/mysqld.sock" -uroot labtech < "$here/labtech.sql"
echo "MariaDB ready on 127.0.0.1:$port, database labtech"
