#!/usr/bin/env bash
# Installs what the build needs (System.Json, aapt and the Android framework resources), builds every project of NorroTec.slnx and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -f /usr/lib/mono/4.5/System.Json.dll ] || ! command -v aapt >/dev/null || [ ! -f /usr/share/android-framework-res/framework-res.apk ]; then
  apt-get update -qq && apt-get install -y -qq libmono-system-json4.0-cil aapt android-framework-res >/dev/null
fi
dotnet build NorroTec.slnx -v q -nologo
if ls tests/*/*.csproj >/dev/null 2>&1; then
  for t in tests/*/*.csproj; do dotnet test "$t" --no-build -nologo; done
fi
