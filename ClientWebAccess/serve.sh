#!/usr/bin/env bash
# Serves the Client Web Access site (src/) the way ZenvaTra/serve.sh serves its own (that script, given this
# site root): fastcgi-mono-server4 behind nginx on https://127.0.0.1:PORT with a self-signed certificate, over the
# SQL Server stand-in.
#   ClientWebAccess/serve.sh start PORT      (after dotnet build ClientWebAccess/ClientWebAccess.csproj)
#   ClientWebAccess/serve.sh stop
#   CWA_SITE and CWA_RUN, when set, name another site root and state folder.
here="$(cd "$(dirname "$0")" && pwd)"
ZENVATRA_SITE="${CWA_SITE:-$here/src}" ZENVATRA_RUN="${CWA_RUN:-$here/.run}" exec "$here/../ZenvaTra/serve.sh" "$@"
