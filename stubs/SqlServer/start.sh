#!/usr/bin/env bash
# Stands in for SQL Server for this project's tests and example: starts MariaDB on a private
# data directory, loads src/Sql/X.sql into database X, then runs the TDS front end over it.
# Settings: PORTAL_SQL_DIR (data, sockets, logs), PORTAL_SQL_HOST/PORTAL_SQL_PORT (TDS),
# PORTAL_MARIADB_PORT. Run again, it keeps what runs and reloads the scripts.
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
root="$(cd "$here/../.." && pwd)"
dir="${PORTAL_SQL_DIR:-/tmp/portal-sqlserver}"
host="${PORTAL_SQL_HOST:-127.0.0.1}"
port="${PORTAL_SQL_PORT:-1433}"
mport="${PORTAL_MARIADB_PORT:-3307}"
export PATH="$PATH:/usr/sbin:/sbin" DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1
mkdir -p "$dir"
sock="$dir/mariadb.sock"
db() { mariadb --no-defaults -S "$sock" -uroot "$@"; }
up() { (exec 3<>"/dev/tcp/$1/$2") 2>/dev/null; }

if ! db -e 'select 1' >/dev/null 2>&1; then
	if [ ! -d "$dir/data/mysql" ]; then
		mariadb-install-db --no-defaults --user=root --datadir="$dir/data" --lower_case_table_names=1 >"$dir/install.log" 2>&1
	fi
	nohup mariadbd --no-defaults --user=root --datadir="$dir/data" --port="$mport" --bind-address=127.0.0.1 \
		--socket="$sock" --pid-file="$dir/mariadb.pid" --lower_case_table_names=1 >"$dir/mariadb.log" 2>&1 &
	for i in $(seq 60); do db -e 'select 1' >/dev/null 2>&1 && break; sleep 1; done
	db -e 'select 1' >/dev/null || { tail -20 "$dir/mariadb.log"; exit 1; }
fi

grant() { db -e "CREATE DATABASE IF NOT EXISTS \`$1\`; GRANT ALL ON \`$1\`.* TO 'portal'@'127.0.0.1'; GRANT ALL ON \`$1\`.* TO 'portal'@'localhost';"; }
db -e "CREATE USER IF NOT EXISTS 'portal'@'127.0.0.1' IDENTIFIED BY 'portal'; CREATE USER IF NOT EXISTS 'portal'@'localhost' IDENTIFIED BY 'portal';"
grant Portal
grant UFSystem
shopt -s nullglob
for f in "$root"/src/Sql/*.sql; do
	n="$(basename "$f" .sql)"
	grant "$n"
	db "$n" <"$f" || { echo "loading $f failed" >&2; exit 1; }
	echo "loaded $f"
done

if ! up "$host" "$port"; then
	dotnet build "$here/SqlServer.csproj" -c Release -nologo -v q -clp:ErrorsOnly >"$dir/build.log" 2>&1 || { cat "$dir/build.log"; exit 1; }
	nohup dotnet "$here/bin/Release/net10.0/SqlServer.dll" "$host" "$port" 127.0.0.1 "$mport" >"$dir/tds.log" 2>&1 &
	echo $! >"$dir/tds.pid"
	for i in $(seq 60); do up "$host" "$port" && break; sleep 0.5; done
	up "$host" "$port" || { tail -20 "$dir/tds.log"; exit 1; }
fi
echo "SQL Server stand-in on $host:$port (MariaDB on 127.0.0.1:$mport, data in $dir)"
