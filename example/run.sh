#!/usr/bin/env bash
# Starts the example: the SQL Server stand-in, the example's rows (seed.sql), the library built into
# example/bin, and the web server on port 8080 (PORT to change it): the xsp4 stand-in of stubs/Xsp,
# since Debian's xsp4 does not start under Mono 6.8.
set -e
cd "$(dirname "${BASH_SOURCE[0]}")/.."
stubs/SqlServer/start.sh
mariadb --no-defaults -h 127.0.0.1 -P "${PORTAL_MARIADB_PORT:-3307}" -u portal -pportal <example/seed.sql
dotnet build src -o example/bin -nologo -v q -clp:ErrorsOnly
dotnet build stubs/Xsp -o example/bin -nologo -v q -clp:ErrorsOnly
MONO_IOMAP=all exec mono example/bin/Xsp.exe --root example --port "${PORT:-8080}" --nonstop
