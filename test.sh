#!/usr/bin/env bash
# Installs what this machine lacks (Mono, libgdiplus, SQLite, libchm-bin from Debian's packages), builds and runs every test.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
for p in libgdiplus libsqlite3-0 libchm-bin; do dpkg -s "$p" >/dev/null 2>&1 || need+=("$p"); done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
dotnet build QUAVIBEX.sln -nologo -v q
# a fresh HOME gives a fresh database (FilePath.EvteNexConfig is under it)
# a zone east of UTC, so that local time and UTC differ
HOME=$(mktemp -d) TZ=Asia/Shanghai PATH="$PWD/stubs:$PATH" dotnet test QUAVIBEX.sln --no-build -nologo
