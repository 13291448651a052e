#!/bin/bash
# Serves web root $1 at http://127.0.0.1:$2/ : nginx in front of fastcgi-mono-server4 on 127.0.0.1:$3.
root=$(realpath "$1")
tmp=$(mktemp -d)
sed "s|@ROOT@|$root|; s|@PORT@|$2|; s|@FCGI@|$3|; s|@TMP@|$tmp|" "$(dirname "$0")/nginx.conf" > "$tmp/nginx.conf"
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$tmp"' EXIT
trap 'exit' INT TERM
fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$3 &
nginx -c "$tmp/nginx.conf" &
wait
