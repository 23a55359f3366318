#!/usr/bin/env bash
# Serves the iBench site (src/) with fastcgi-mono-server4 behind nginx on https://127.0.0.1:PORT (a self-signed
# certificate: the site sends plain http to https; FastCGI on PORT+1), over the SQL Server stand-in
# (stubs/SqlServer), which it starts (or SOLRIVEX_SQL_CONNECTION, when set) and names in src/bin/ApplicationService.config.
#   ZenvaTra/serve.sh start PORT [FASTCGI_PORT]   (after dotnet build ZenvaTra/ZenvaTra.csproj)
#   ZenvaTra/serve.sh stop
#   ZENVATRA_SITE and ZENVATRA_RUN, when set, name another site root and state folder; ZENVATRA_PLAIN=1 serves plain
#   http without a certificate (the document service, 016, whose clients call it by its http address).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
site="${ZENVATRA_SITE:-$here/src}"
run="${ZENVATRA_RUN:-$here/.run}"
plain="${ZENVATRA_PLAIN:-}"
case "${1:-}" in
  start)
    port="$2"; fport="${3:-$((port + 1))}"
    mkdir -p "$run" "$site/Temp" "$site/App_Data"
    connection="${SOLRIVEX_SQL_CONNECTION:-}"
    if [ -z "$connection" ]; then
      connection="Server=127.0.0.1,$("$here/../stubs/SqlServer/sqlserver.sh" start);Database=SolriVex;User ID=solrivex;Password=solrivex;Encrypt=false"
      touch "$run/sql"
    fi
    echo "<ServerRecord><BusinessLayerInfo><Service_Name>SolriVex</Service_Name><Database_Connection>$connection</Database_Connection></BusinessLayerInfo></ServerRecord>" >"$site/bin/ApplicationService.config"
    [ -n "$plain" ] || [ -f "$run/site.key" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=127.0.0.1 \
      -keyout "$run/site.key" -out "$run/site.crt" >/dev/null 2>&1
    # as .ci/test runs the tests (MONO_IOMAP=all: the code's Windows paths), under the firm's culture (Australian dates and
    # money; Mono takes it from LANG, which LC_ALL would override, and needs no system locale for it)
    env -u LC_ALL MONO_IOMAP=all LANG=en_AU.UTF-8 fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fport >"$run/fastcgi.log" 2>&1 &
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
    $([ -n "$plain" ] && echo "listen 127.0.0.1:$port;" || echo "listen 127.0.0.1:$port ssl; ssl_certificate $run/site.crt; ssl_certificate_key $run/site.key;")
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
    [ -n "$plain" ] && echo "http://127.0.0.1:$port/" || echo "https://127.0.0.1:$port/Login.aspx"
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
