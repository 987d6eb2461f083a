#!/usr/bin/env bash
# Installiert, was fehlt, baut Anwendung und Tests, startet die Anwendung (mit PostgreSQL) und führt die Tests aus.
set -euo pipefail
wurzel=$(cd "$(dirname "$0")/.." && pwd)
bash "$wurzel/scripts/install.sh"
dotnet build "$wurzel/tests/Zeiterfassung.Tests" -nologo -v q
bash "$wurzel/scripts/start.sh"
trap 'bash "$wurzel/scripts/stop.sh"' EXIT
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mono "$runner" "$wurzel/tests/Zeiterfassung.Tests/bin/Debug/net48/Zeiterfassung.Tests.dll" | tee "$wurzel/run/tests.txt"
# Zusammenfassung als "N passed, N failed"
sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/p' "$wurzel/run/tests.txt" \
    | awk '{ print $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
