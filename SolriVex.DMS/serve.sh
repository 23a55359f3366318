#!/usr/bin/env bash
# Serves the document service (src/) the way ZenvaTra/serve.sh serves its own (that script, given this site root,
# in plain http): fastcgi-mono-server4 behind nginx on http://127.0.0.1:PORT (FastCGI on PORT+1), over the SQL Server
# stand-in (stubs/SqlServer), which it starts (or SOLRIVEX_SQL_CONNECTION, when set) and names in
# src/bin/ApplicationService.config.
#   SolriVex.DMS/serve.sh start PORT [FASTCGI_PORT]   (after dotnet build SolriVex.DMS/SolriVex.DMS.csproj)
#   SolriVex.DMS/serve.sh stop
#   DMS_SITE and DMS_RUN, when set, name another site root and state folder.
here="$(cd "$(dirname "$0")" && pwd)"
ZENVATRA_SITE="${DMS_SITE:-$here/src}" ZENVATRA_RUN="${DMS_RUN:-$here/.run}" ZENVATRA_PLAIN=1 exec "$here/../ZenvaTra/serve.sh" "$@"
