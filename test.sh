#!/usr/bin/env bash
# Builds everything and runs the tests: starts the host-database stand-in (MariaDB), then
# `dotnet test` (net48 tests under Mono), and prints "tests: N passed, N failed, N skipped".
set -uo pipefail
cd "$(dirname "$0")"
bash stubs/AutomateHost/start-mariadb.sh || exit 1
export MONO_ENV_OPTIONS=--debug
# The agent classes use the Windows registry, which Mono keeps in files: keep them in the checkout.
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$PWD/.registry}"
dotnet test DorroZo.sln 2>&1 | tee test.log
status=${PIPESTATUS[0]}
awk '/^(Passed|Failed)! +- +Failed:/ { gsub(/,/,""); f+=$4; p+=$6; s+=$8 } END { if (p+f+s > 0) printf "tests: %d passed, %d failed, %d skipped\n", p, f, s }' test.log
exit $status
