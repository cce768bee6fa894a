#!/bin/bash
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q
[ -f App_Data/RWKD.db ] || sqlite3 App_Data/RWKD.db < App_Data/RWKD.sql
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9000 &
trap "kill $!" EXIT
nginx -p "$PWD/" -c nginx.conf
