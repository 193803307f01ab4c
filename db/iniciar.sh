#!/bin/bash
# Starts a throwaway PostgreSQL on localhost:5433 and loads esquema.sql into the database postgres.
set -e
cd "$(dirname "$0")"
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
DATOS=/tmp/drabeRia-pg
su postgres -c "$BIN/pg_ctl -D $DATOS -m fast stop" >/dev/null 2>&1 || true
rm -rf $DATOS
su postgres -c "$BIN/initdb -D $DATOS -A trust -U postgres" >/dev/null
su postgres -c "$BIN/pg_ctl -D $DATOS -l $DATOS.log -w -o '-p 5433 -c listen_addresses=localhost -k /tmp' start" >/dev/null
psql -h localhost -p 5433 -U postgres -q -v ON_ERROR_STOP=1 -f esquema.sql
