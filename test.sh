#!/usr/bin/env bash
# Builds everything in LVDR.sln and runs the xunit tests under Mono.
set -eo pipefail
[ -n "$DISPLAY" ] || exec xvfb-run -a "$0" "$@"  # BackupManager calls Application.DoEvents, which needs a display under Mono
cd "$(dirname "$0")"
dotnet build LVDR.sln -nologo -v q
export MONO_IOMAP=all
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mono "$runner" tests/LVDR.Tests/bin/Debug/net48/LVDR.Tests.dll -parallel none -noshadow "$@"
