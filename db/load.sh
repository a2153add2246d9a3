#!/usr/bin/env bash
# Loads the MotoDB schema into a database: bash db/load.sh [psql connection options]
# Schema mbiz (+ the other schemas that the SQL names), then every table, view and function file.
set -euo pipefail
cd "$(dirname "$0")"
export PGOPTIONS="${PGOPTIONS:-} -c client_min_messages=warning"
PSQL=(psql -v ON_ERROR_STOP=1 -q "$@")
"${PSQL[@]}" -f schema.sql
for dir in tables functions views data; do
  [ -d "$dir" ] || continue
  for f in $(ls "$dir"/*.sql 2>/dev/null | sort); do
    "${PSQL[@]}" -f "$f"
  done
done
