#!/usr/bin/env bash
# Starts the machine's PostgreSQL 15 (installing it with apt-get where it is missing), makes the
# tranpluspos role and database anew and loads db/schema.sql. The jobs then connect with the
# Npgsql connection string in TRANPLUSPOS_DB (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql-15
fi
pg_lsclusters -h | grep -q '^15 \+main ' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
export PGOPTIONS="-c client_min_messages=warning"
as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
as_postgres <<'SQL'
DROP DATABASE IF EXISTS tranpluspos WITH (FORCE);
DROP ROLE IF EXISTS tranpluspos;
CREATE ROLE tranpluspos LOGIN PASSWORD 'tranpluspos' IN ROLE pg_read_server_files;
CREATE DATABASE tranpluspos OWNER tranpluspos;
\c tranpluspos
GRANT EXECUTE ON FUNCTION pg_read_file(text) TO tranpluspos;
SQL
PGPASSWORD=tranpluspos psql -v ON_ERROR_STOP=1 -q -h localhost -U tranpluspos -d tranpluspos -f schema.sql
echo "PostgreSQL ready: Host=localhost;Database=tranpluspos;Username=tranpluspos;Password=tranpluspos"
