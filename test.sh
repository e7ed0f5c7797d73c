#!/usr/bin/env bash
# Builds everything and runs all tests under mono, with a display from Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build TestMonkey.slnx -c Release -nologo -v q
xvfb-run -a mono tests/bin/Release/runner/xunit.console.exe tests/bin/Release/Tests.dll -parallel none
