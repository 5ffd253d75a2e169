#!/bin/bash
# Starts the local Parse REST server for async online games: PostgreSQL, its role and database,
# then parse-server on 127.0.0.1 in the background. Prints the TBS_PARSE_URL to use.
# Needs node/npm and PostgreSQL installed (Debian: apt-get install postgresql).
set -e
cd "$(dirname "$0")"

PORT="${TBS_PARSE_PORT:-1337}"
URL="http://127.0.0.1:$PORT/1/"
LOG="${TBS_PARSE_LOG:-${TMPDIR:-/tmp}/tbs-parse-server.log}"

as_postgres() {
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else sudo -u postgres "$@"; fi
}

answers() {
    node -e "fetch(process.argv[1] + 'health').then(r => process.exit(r.ok ? 0 : 1), () => process.exit(1))" "$URL"
}

if answers; then
    echo "parse-server already answers at $URL"
    echo "export TBS_PARSE_URL=$URL"
    exit 0
fi

if [ ! -d node_modules ]; then
    npm ci --no-audit --no-fund
fi

# PostgreSQL: start every Debian cluster that is down, else the service.
if command -v pg_lsclusters > /dev/null; then
    pg_lsclusters -h | while read -r ver name port status rest; do
        if [ "$status" != online ]; then pg_ctlcluster "$ver" "$name" start; fi
    done
else
    service postgresql start
fi
for i in $(seq 1 30); do
    if pg_isready -q -h 127.0.0.1 -p 5432; then break; fi
    if [ "$i" = 30 ]; then echo "PostgreSQL does not answer on 127.0.0.1:5432" >&2; exit 1; fi
    sleep 1
done

# The role and database of the default databaseURI (index.js), unless another one is given.
if [ -z "$TBS_PARSE_DATABASE_URI" ]; then
    if [ "$(as_postgres psql -tAc "SELECT 1 FROM pg_roles WHERE rolname='tbs'")" != 1 ]; then
        as_postgres psql -qc "CREATE ROLE tbs LOGIN PASSWORD 'tbs'"
    fi
    if [ "$(as_postgres psql -tAc "SELECT 1 FROM pg_database WHERE datname='tbs'")" != 1 ]; then
        as_postgres createdb -O tbs tbs
    fi
fi

setsid nohup node index.js > "$LOG" 2>&1 < /dev/null &
PID=$!
for i in $(seq 1 60); do
    if answers; then break; fi
    if ! kill -0 "$PID" 2> /dev/null || [ "$i" = 60 ]; then
        echo "parse-server did not start; its log ($LOG):" >&2
        cat "$LOG" >&2
        exit 1
    fi
    sleep 1
done
echo "parse-server (pid $PID) answers at $URL; log: $LOG"
echo "export TBS_PARSE_URL=$URL"
