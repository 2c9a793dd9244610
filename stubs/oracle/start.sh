#!/usr/bin/env bash
# Stand-in for the Oracle Database server, which can't be had here: MariaDB 10.11 from Debian's
# packages, run in Oracle mode by the ODP.NET stand-in (stubs/Oracle.ManagedDataAccess).
# Installs mariadb-server when missing, starts it on 127.0.0.1 with its own data folder unless it
# runs already, creates the Oracle schemas that the code names as databases and the user that the
# tests and the example log in as, and loads src/sql (Oracle syntax, SQL*Plus conventions) into
# fresh schemas, with the Oracle functions of standin.sql. Safe to run again. Text compares
# exactly, as Oracle's VARCHAR2 does (utf8mb4_nopad_bin), and a too long or wrong value is refused
# (STRICT_ALL_TABLES); a server that an earlier version of this script started lacks that
# collation: stop it once (kill the pid in $ORACLE_STANDIN_DIR/mariadbd.pid) before running this.
#   ORACLE_STANDIN_PORT (13306)  ORACLE_STANDIN_DIR (/tmp/oracle-standin)
# Connection string: Data Source=127.0.0.1:PORT/sebimtf;User Id=sebimtf;Password=sebimtf
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
port=${ORACLE_STANDIN_PORT:-13306}
dir=${ORACLE_STANDIN_DIR:-/tmp/oracle-standin}
sock=$dir/mysqld.sock
schemas="sebimtf globaldp globalsm globalmx globalst tomas settinfo vision securities ldc seslemek inappsql c1trans"
sudo=""; [ "$(id -u)" = 0 ] || sudo="sudo"

if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
  $sudo apt-get update -q
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q mariadb-server mariadb-client
fi
PATH=$PATH:/usr/sbin

admin() { mariadb --no-defaults --socket="$sock" -uroot "$@"; }

if ! admin -e "select 1" >/dev/null 2>&1; then
  mkdir -p "$dir"
  if [ ! -d "$dir/data/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$dir/data" --user="$(id -un)" \
      --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
  fi
  nohup mariadbd --no-defaults --datadir="$dir/data" --user="$(id -un)" --bind-address=127.0.0.1 \
    --port="$port" --socket="$sock" --pid-file="$dir/mariadbd.pid" --lower_case_table_names=1 --character-set-server=utf8mb4 --collation-server=utf8mb4_nopad_bin \
    --log-error="$dir/error.log" >/dev/null 2>&1 &
  for _ in $(seq 60); do admin -e "select 1" >/dev/null 2>&1 && break; sleep 1; done
  admin -e "select 1" >/dev/null || { cat "$dir/error.log"; exit 1; }
fi

{
  for s in $schemas; do echo "DROP DATABASE IF EXISTS $s; CREATE DATABASE $s;"; done
  for h in localhost 127.0.0.1; do
    echo "CREATE USER IF NOT EXISTS 'sebimtf'@'$h' IDENTIFIED BY 'sebimtf'; GRANT ALL PRIVILEGES ON *.* TO 'sebimtf'@'$h';"
  done
} | admin

# SQL*Plus to the mariadb client: a PL/SQL unit ends at a line holding only "/". The stand-in's
# functions first, then ldcommon.sql, then the others by name, so that a file may use one before it.
for f in "$root"/stubs/oracle/standin.sql "$root"/src/sql/ldcommon.sql $(ls "$root"/src/sql/*.sql | LC_ALL=C sort | grep -v '/ldcommon.sql$'); do
  awk 'BEGIN { print "SET sql_mode = '"'"'ORACLE,EMPTY_STRING_IS_NULL,ONLY_FULL_GROUP_BY,STRICT_ALL_TABLES'"'"';" }
       plsql == 0 && tolower($0) ~ /^[ \t]*(create[ \t]+(or[ \t]+replace[ \t]+)?(function|procedure|package|trigger)|declare|begin)/ { plsql = 1; print "DELIMITER $$" }
       plsql == 1 && $0 ~ /^[ \t]*\/[ \t]*$/ { print "$$"; print "DELIMITER ;"; plsql = 0; next }
       { print }' "$f" | admin sebimtf || { echo "loading $f failed"; exit 1; }
done
echo "Oracle stand-in ready: Data Source=127.0.0.1:$port/sebimtf;User Id=sebimtf;Password=sebimtf"
