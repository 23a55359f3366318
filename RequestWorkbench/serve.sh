#!/usr/bin/env bash
# Serves the Request Workbench site (src/) the way ZenvaTra/serve.sh serves its own (that script, given this
# site root): fastcgi-mono-server4 behind nginx on https://127.0.0.1:PORT with a self-signed certificate, over the
# SQL Server stand-in.
#   RequestWorkbench/serve.sh start PORT   (after dotnet build RequestWorkbench/RequestWorkbench.csproj)
#   RequestWorkbench/serve.sh stop
#   RWB_SITE and RWB_RUN, when set, name another site root and state folder.
here="$(cd "$(dirname "$0")" && pwd)"
ZENVATRA_SITE="${RWB_SITE:-$here/src}" ZENVATRA_RUN="${RWB_RUN:-$here/.run}" exec "$here/../ZenvaTra/serve.sh" "$@"
