#!/usr/bin/env bash
# Creates the Xpertis stand-in database (default xpertis) and loads its tables: bash stubs/xpertis/load.sh [psql options]
set -euo pipefail
cd "$(dirname "$0")"
DB="${XPERTIS_DB:-xpertis}"
psql -v ON_ERROR_STOP=1 -q "$@" -d postgres -tc "SELECT 1 FROM pg_database WHERE datname = '$DB'" | grep -q 1 || psql -q "$@" -d postgres -c "CREATE DATABASE $DB"
psql -v ON_ERROR_STOP=1 -q "$@" -d "$DB" -f xpertis.sql
