# Starts and stops the stand-ins that the tests and the examples use. Source it, then call:
#   pg_start          a private PostgreSQL cluster on 127.0.0.1:$PG_PORT with the Dossier and PowerSchool databases loaded
#   sqlserver_start   the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:$TDS_PORT
#   license_start     the licence and support service stand-in (stubs/LicenseService) on 127.0.0.1:$LICENSE_PORT
#   services_stop     stops all of them
STUBS_DIR=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
RUN_DIR=${RUN_DIR:-${TMPDIR:-/tmp}/backend-stand-ins}
PG_PORT=${PG_PORT:-55432}
TDS_PORT=${TDS_PORT:-51433}
LICENSE_PORT=${LICENSE_PORT:-8733}
PG_BIN=${PG_BIN:-$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)}
export PG_PORT TDS_PORT LICENSE_PORT

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

# loads every .sql file of a folder, in name order, into a database made anew
pg_load() {
    "$PG_BIN/psql" -q -h 127.0.0.1 -p "$PG_PORT" -U postgres -d postgres -c "SET client_min_messages=warning" -c "DROP DATABASE IF EXISTS $1" -c "CREATE DATABASE $1" >/dev/null
    for f in "$2"/*.sql; do
        [ -f "$f" ] || continue
        "$PG_BIN/psql" -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PG_PORT" -U postgres -d "$1" -f "$f" >/dev/null || return 1
    done
}

pg_start() {
    mkdir -p "$RUN_DIR"
    local data="$RUN_DIR/pg"
    if [ ! -d "$data" ]; then
        mkdir -p "$data" && chown -R postgres "$data" 2>/dev/null
        as_pg "$PG_BIN/initdb" -D "$data" -U postgres --auth=trust >/dev/null || return 1
    fi
    as_pg "$PG_BIN/pg_ctl" -D "$data" -o "-p $PG_PORT -k /tmp -c listen_addresses=127.0.0.1" -l "$data/log" -w start >/dev/null || return 1
    pg_load dossier_db1 "$STUBS_DIR/SqlServer/dossier_db1" &&
    pg_load dossier_db2 "$STUBS_DIR/SqlServer/dossier_db2" &&
    pg_load powerschool "$STUBS_DIR/PowerSchool"
}

license_start() {
    mkdir -p "$RUN_DIR"
    export LICENSE_TICKETS="$RUN_DIR/tickets.txt"
    mono "$STUBS_DIR/LicenseService/bin/Debug/net48/LicenseService.exe" "$LICENSE_PORT" "$LICENSE_TICKETS" >"$RUN_DIR/license.log" 2>&1 &
    echo $! >"$RUN_DIR/license.pid"
    for i in $(seq 100); do   # until the service answers an HTTP request
        (exec 3<>"/dev/tcp/127.0.0.1/$LICENSE_PORT" && printf 'GET /WcfWebService.svc HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: close\r\n\r\n' >&3 &&
            read -r -t 10 line <&3 && [[ $line == HTTP* ]]) 2>/dev/null && return 0
        sleep 0.2
    done
    return 1
}

sqlserver_start() {
    mkdir -p "$RUN_DIR"
    local dll="$STUBS_DIR/SqlServer/bin/Debug/net10.0/SqlServer.dll"
    dotnet build "$STUBS_DIR/SqlServer/SqlServer.csproj" -v q -nologo >/dev/null || return 1
    dotnet "$dll" "$TDS_PORT" "$PG_PORT" >"$RUN_DIR/tds.log" 2>&1 &
    echo $! >"$RUN_DIR/tds.pid"
    for _ in $(seq 100); do
        (exec 3<>"/dev/tcp/127.0.0.1/$TDS_PORT") 2>/dev/null && return 0
        sleep 0.1
    done
    return 1
}

services_stop() {
    [ -f "$RUN_DIR/tds.pid" ] && kill "$(cat "$RUN_DIR/tds.pid")" 2>/dev/null; rm -f "$RUN_DIR/tds.pid"
    [ -f "$RUN_DIR/license.pid" ] && kill "$(cat "$RUN_DIR/license.pid")" 2>/dev/null; rm -f "$RUN_DIR/license.pid"
    [ -d "$RUN_DIR/pg" ] && as_pg "$PG_BIN/pg_ctl" -D "$RUN_DIR/pg" -m fast stop >/dev/null 2>&1
    return 0
}
