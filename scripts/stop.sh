#!/usr/bin/env bash
# Beendet nginx und fastcgi-mono-server4 von scripts/start.sh und wartet, bis beide ihre Ports freigegeben haben.
lauf="$(cd "$(dirname "$0")/.." && pwd)/run"
for datei in "$lauf/nginx.pid" "$lauf/fastcgi.pid"; do
    [ -f "$datei" ] || continue
    pid=$(cat "$datei")
    kill "$pid" 2>/dev/null
    for i in $(seq 1 50); do
        kill -0 "$pid" 2>/dev/null || break
        sleep 0.2
    done
    rm -f "$datei"
done
exit 0
