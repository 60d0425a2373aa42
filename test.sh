#!/bin/bash
# Builds every project and runs all tests under Mono, with a virtual display for the controls.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build app.sln -nologo -v q
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# A fresh home keeps the tests away from the user's Documents/VIPA and config.
TEST_HOME=$(mktemp -d)
set +e
HOME="$TEST_HOME" xvfb-run -a mono "$RUNNER" tests/bin/Debug/net48/app2.Tests.dll -noshadow -parallel none "$@" 2>&1 | tee "$TEST_HOME/out.txt"
status=${PIPESTATUS[0]}
set -e
# Closing line in the plain "N passed, N failed" form.
awk '/Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+/ {
  gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Errors:") e = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Skipped:") s = $(i+1) }
  printf "%d passed, %d failed, %d skipped\n", t - f - e - s, f + e, s }' "$TEST_HOME/out.txt" | tail -1
exit $status
