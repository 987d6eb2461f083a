#!/usr/bin/env bash
# Startet Zeiterfassung: PostgreSQL (legt Datenbank, Schema und Beispieldaten an, wenn sie fehlen),
# fastcgi-mono-server4 und nginx auf 127.0.0.1:${PORT:-8080}. Beenden mit scripts/stop.sh.
set -euo pipefail
wurzel=$(cd "$(dirname "$0")/.." && pwd)
web="$wurzel/src/Zeiterfassung.WebClient.MVC4"
lauf="$wurzel/run"
port=${PORT:-8080}
mkdir -p "$lauf"

# Datenbank
version=$(ls /etc/postgresql | sort -n | tail -n 1)
pg_ctlcluster "$version" main start >/dev/null 2>&1 || true
sql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ -z "$(sql -c "SELECT 1 FROM pg_roles WHERE rolname = 'zeiterfassung'")" ]; then
    sql -c "CREATE ROLE zeiterfassung LOGIN PASSWORD 'zeiterfassung'"
fi
if [ -z "$(sql -c "SELECT 1 FROM pg_database WHERE datname = 'zeiterfassung'")" ]; then
    sql -c "CREATE DATABASE zeiterfassung OWNER zeiterfassung"
fi
db() { PGPASSWORD=zeiterfassung psql -h 127.0.0.1 -U zeiterfassung -d zeiterfassung -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ -z "$(db -c "SELECT 1 FROM pg_tables WHERE tablename = 'benutzer'")" ]; then
    db -f "$wurzel/src/Datenbank/schema.sql"
    db -f "$wurzel/src/Datenbank/beispieldaten.sql"
fi

# Anwendung
[ -f "$web/bin/Zeiterfassung.WebClient.MVC4.dll" ] || dotnet build "$web" -nologo -v q
"$wurzel/scripts/stop.sh" >/dev/null 2>&1 || true
nohup fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:9000 > "$lauf/fastcgi.log" 2>&1 &
echo $! > "$lauf/fastcgi.pid"
sed -e "s|@WEB@|$web|g" -e "s|@LAUF@|$lauf|g" -e "s|@PORT@|$port|g" "$wurzel/scripts/nginx.conf" > "$lauf/nginx.conf"
nginx -c "$lauf/nginx.conf"

for i in $(seq 1 120); do
    if curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/Account/Login" | grep -q 200; then
        echo "Zeiterfassung läuft: http://127.0.0.1:$port/"
        exit 0
    fi
    sleep 1
done
echo "Zeiterfassung antwortet nicht; siehe $lauf/fastcgi.log" >&2
exit 1
