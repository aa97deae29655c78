#!/usr/bin/env bash
# Starts the whole program: the SQL Server stand-in, Mono's ASP.NET host and nginx, serving http://127.0.0.1:8080/
cd "$(dirname "$0")"
tmp=$(mktemp -d)
trap 'exit' INT TERM
trap 'rm -rf "$tmp"; kill 0' EXIT
python3 stubs/sqlserver.py "${DB:-src/App_Data/LicenseManage.db}" src/App_Data/LicenseManage.sql $SEED &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$tmp" -c "$PWD/nginx.conf" -e stderr &
wait
