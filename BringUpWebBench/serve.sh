#!/usr/bin/env bash
# Serves the Bring-up Workbench site (src/) the way ZenvaTra/serve.sh serves its own (that script, given this
# site root): fastcgi-mono-server4 behind nginx on https://127.0.0.1:PORT with a self-signed certificate, over the
# SQL Server stand-in.
#   BringUpWebBench/serve.sh start PORT      (after dotnet build BringUpWebBench/BringUpWebBench.csproj)
#   BringUpWebBench/serve.sh stop
#   BRINGUP_SITE and BRINGUP_RUN, when set, name another site root and state folder.
here="$(cd "$(dirname "$0")" && pwd)"
ZENVATRA_SITE="${BRINGUP_SITE:-$here/src}" ZENVATRA_RUN="${BRINGUP_RUN:-$here/.run}" exec "$here/../ZenvaTra/serve.sh" "$@"
