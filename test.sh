#!/usr/bin/env bash
# Builds the service and its tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/SolneLia.Tests/SolneLia.Tests.csproj -nologo -v q
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/SolneLia.Tests/bin/Debug/net48/SolneLia.Tests.dll -noshadow "$@"
