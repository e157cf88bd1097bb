#!/usr/bin/env bash
# Setup: Mono, Xvfb and PostgreSQL from Debian's packages; starts PostgreSQL and Xvfb (:99);
# creates the update database from stubs/ and builds and places the stand-ins.
set -euo pipefail
cd "$(dirname "$0")"

apt-get update -q
DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete xvfb x11-utils postgresql

service postgresql start
DISPLAY=:99 xwininfo -root >/dev/null 2>&1 || (setsid Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &)
for i in $(seq 50); do DISPLAY=:99 xwininfo -root >/dev/null 2>&1 && break; sleep 0.2; done

runuser -u postgres -- psql -q <<'SQL'
DROP DATABASE IF EXISTS atualizador;
DROP ROLE IF EXISTS inside;
CREATE ROLE inside LOGIN PASSWORD 'inside';
CREATE DATABASE atualizador OWNER inside;
SQL

mkdir -p stubs/bin
mcs -out:stubs/bin/Programa.exe stubs/Programa.cs
mcs -out:/usr/lib/mono/4.5/ngen.exe stubs/ngen.cs
gzip -c stubs/bin/Programa.exe > stubs/bin/Programa.exe.gz
gzip -c stubs/Programa.cs > stubs/bin/Programa.cs.gz

PGPASSWORD=inside psql -q -h localhost -U inside -d atualizador -v ON_ERROR_STOP=1 -f stubs/schema.sql -f stubs/exemplo.sql >/dev/null
