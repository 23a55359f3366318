#!/usr/bin/env bash
# SQL Server stand-in: starts it in the background on 127.0.0.1 (port $SOLRIVEX_SQL_PORT, else a free one)
# over a SQLite file, or stops it. Builds it first when needed. See README.md.
#   stubs/SqlServer/sqlserver.sh start [DATABASE_FILE]   prints the port (also in stubs/SqlServer/.run/port)
#   stubs/SqlServer/sqlserver.sh stop
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
run="$here/.run"
case "${1:-}" in
  start)
    [ -f "$here/bin/Debug/SqlServer.exe" ] || dotnet build "$here/SqlServer.csproj" -nologo -v:q >/dev/null
    mkdir -p "$run"
    mono "$here/bin/Debug/SqlServer.exe" "${SOLRIVEX_SQL_PORT:-0}" "${2:-$run/solrivex.sqlite}" >"$run/log" 2>&1 &
    echo $! >"$run/pid"
    for _ in $(seq 100); do grep -q listening "$run/log" && break; sleep 0.1; done
    port=$(sed -n 's/.*listening on 127.0.0.1,//p' "$run/log")
    [ -n "$port" ] || { cat "$run/log" >&2; exit 1; }
    echo "$port" | tee "$run/port"
    ;;
  stop)
    kill "$(cat "$run/pid")"
    rm -f "$run/pid" "$run/port"
    ;;
  *)
    echo "usage: $0 start [DATABASE_FILE] | stop" >&2
    exit 2
    ;;
esac
