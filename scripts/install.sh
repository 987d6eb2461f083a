#!/usr/bin/env bash
# Installiert, was eine neue Maschine für Zeiterfassung braucht: Mono mit fastcgi-mono-server4, nginx und PostgreSQL.
set -euo pipefail
pakete=()
command -v mono >/dev/null || pakete+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || pakete+=(mono-fastcgi-server4)
command -v nginx >/dev/null || pakete+=(nginx-light)
command -v pg_ctlcluster >/dev/null || pakete+=(postgresql)
command -v curl >/dev/null || pakete+=(curl)
if [ ${#pakete[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${pakete[@]}"
fi
