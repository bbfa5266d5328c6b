#!/usr/bin/env bash
# Stand-in for the Oracle server, which can't be had here: MariaDB from Debian's mariadb-server,
# started with --sql-mode=ORACLE so that dual, nvl, || and SEQ.NEXTVAL work as the code writes
# them. Usage: stubs/oracle-server.sh COMMAND... It starts a fresh server in a temporary folder on a
# Unix socket only, loads db/schema.sql, exports IBOSS_DB for OracleDB, runs COMMAND, stops the
# server, removes the folder and exits with COMMAND's code.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
PATH="$PATH:/usr/sbin"
dir=$(mktemp -d)
sock="$dir/mariadb.sock"
trap '[ -n "${server:-}" ] && kill "$server" && wait "$server"; rm -rf "$dir"' EXIT

mariadb-install-db --no-defaults --user="$(id -un)" --auth-root-authentication-method=normal --datadir="$dir/data" >"$dir/install.log" 2>&1 \
  || { cat "$dir/install.log"; exit 1; }
mariadbd --no-defaults --user="$(id -un)" --datadir="$dir/data" --socket="$sock" --skip-networking --pid-file="$dir/mariadb.pid" \
  --log-error="$dir/error.log" --sql-mode=ORACLE --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >>"$dir/error.log" 2>&1 &
server=$!
for _ in $(seq 100); do
  mariadb-admin --no-defaults --socket="$sock" -uroot ping >/dev/null 2>&1 && break
  sleep 0.2
done
mariadb --no-defaults --socket="$sock" -uroot -e "create database iboss" \
  && mariadb --no-defaults --socket="$sock" -uroot --default-character-set=utf8mb4 iboss <"$root/db/schema.sql" \
  || { cat "$dir/error.log"; exit 1; }

export IBOSS_DB="Server=$sock;User ID=root;Database=iboss;CharSet=utf8mb4"
"$@"
rc=$?
exit $rc
