#!/usr/bin/env bash
# Serves the document service (src/) with fastcgi-mono-server4 behind nginx on http://127.0.0.1:PORT (FastCGI on
# PORT+1), over the SQL Server stand-in (stubs/SqlServer), which it starts (or SOLRIVEX_SQL_CONNECTION, when set) and
# names in src/bin/ApplicationService.config.
#   016_SolriVexDMS/serve.sh start PORT [FASTCGI_PORT]   (after dotnet build 016_SolriVexDMS/SolriVex.DMS.csproj)
#   016_SolriVexDMS/serve.sh stop
#   DMS_SITE and DMS_RUN, when set, name another site root and state folder.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
site="${DMS_SITE:-$here/src}"
run="${DMS_RUN:-$here/.run}"
case "${1:-}" in
  start)
    port="$2"; fport="${3:-$((port + 1))}"
    mkdir -p "$run" "$site/App_Data"
    connection="${SOLRIVEX_SQL_CONNECTION:-}"
    if [ -z "$connection" ]; then
      connection="Server=127.0.0.1,$("$here/../stubs/SqlServer/sqlserver.sh" start);Database=SolriVex;User ID=solrivex;Password=solrivex;Encrypt=false"
      touch "$run/sql"
    fi
    echo "<ServerRecord><BusinessLayerInfo><Service_Name>SolriVex</Service_Name><Database_Connection>$connection</Database_Connection></BusinessLayerInfo></ServerRecord>" >"$site/bin/ApplicationService.config"
    fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fport >"$run/fastcgi.log" 2>&1 &
    echo $! >"$run/fastcgi.pid"
    cat >"$run/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/nginx.log;
events { worker_connections 64; }
http {
  access_log off;
  client_max_body_size 0;
  client_body_temp_path $run; fastcgi_temp_path $run; proxy_temp_path $run; uwsgi_temp_path $run; scgi_temp_path $run;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      fastcgi_pass 127.0.0.1:$fport;
      include /etc/nginx/fastcgi_params;
      fastcgi_index Default.aspx;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF
    nginx -c "$run/nginx.conf" -p "$run" >/dev/null 2>&1 &
    echo $! >"$run/nginx.pid.bg"
    echo "http://127.0.0.1:$port/"
    ;;
  stop)
    pids="$(cat "$run/nginx.pid.bg") $(cat "$run/fastcgi.pid")"
    kill $pids || true
    for _ in $(seq 100); do kill -0 $pids 2>/dev/null || break; sleep 0.1; done
    [ ! -f "$run/sql" ] || { rm "$run/sql"; "$here/../stubs/SqlServer/sqlserver.sh" stop; }
    ;;
  *)
    echo "usage: $0 start PORT [FASTCGI_PORT] | stop" >&2; exit 2 ;;
esac
