#!/bin/sh
# Builds EvleMex and its tests, then runs the tests under Mono; the servers (servers/database.sh, servers/mail.sh) must be running.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/EvleMex.Tests -c Release
export MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$PWD/eventlog
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/nunit.consolerunner/3.22.0/tools/nunit3-console.exe" \
    tests/EvleMex.Tests/bin/Release/net48/EvleMex.Tests.dll --inprocess --noresult
