#!/usr/bin/env bash
# Builds the service and serves it: Mono's ASP.NET FastCGI server on 127.0.0.1:9000 behind nginx on 127.0.0.1:8080.
set -e
cd "$(dirname "$0")"
dotnet build src
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
trap "kill $!" EXIT
nginx -p "$PWD/" -c nginx.conf -g 'daemon off;'
