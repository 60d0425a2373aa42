#!/bin/bash
# Builds every project and runs all tests under Mono, with a virtual display for the controls.
set -e
cd "$(dirname "$0")"
dotnet build app.sln -nologo -v q
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# A fresh home keeps the tests away from the user's Documents/VIPA and config.
TEST_HOME=$(mktemp -d)
HOME="$TEST_HOME" xvfb-run -a mono "$RUNNER" tests/bin/Debug/net48/app2.Tests.dll -noshadow -parallel none
