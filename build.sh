#!/usr/bin/env bash
# Installs what the machine lacks (Mono, Ghostscript, Xvfb, xauth), starts PostgreSQL, creates the database
# pdf_forcecreator anew from src/schema.sql and builds PDF_ForceCreator into out/. "bash build.sh test" then
# runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
need=""
for pair in mono:mono-devel gs:ghostscript xvfb-run:xvfb xauth:xauth; do
    command -v "${pair%%:*}" >/dev/null || need="$need ${pair#*:}"
done
if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main
fi
pg_lsclusters -h | while read -r version cluster port status _; do
    [ "$status" = down ] || continue
    # A server that was not shut down leaves its socket lock behind; once its PID is another process's, no server starts.
    lock=/var/run/postgresql/.s.PGSQL.$port.lock
    grep -qs postgres "/proc/$(head -1 "$lock" 2>/dev/null)/cmdline" || rm -f "$lock"
    pg_ctlcluster "$version" "$cluster" start
done
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS pdf_forcecreator;
DROP ROLE IF EXISTS pdf_forcecreator;
CREATE ROLE pdf_forcecreator LOGIN PASSWORD 'pdf_forcecreator';
CREATE DATABASE pdf_forcecreator OWNER pdf_forcecreator;
SQL
PGPASSWORD=pdf_forcecreator psql -q -v ON_ERROR_STOP=1 -h localhost -U pdf_forcecreator -d pdf_forcecreator -f src/schema.sql
dotnet build src/PDF_ForceCreator.csproj
if [ "${1:-}" = test ]; then
    dotnet test tests/PDF_ForceCreator.Tests
fi
