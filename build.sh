#!/usr/bin/env bash
# Installs what the build needs, builds every project of NorroTec.slnx and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
if [ ! -f /usr/lib/mono/4.5/System.Json.dll ]; then
  apt-get update -qq && apt-get install -y -qq libmono-system-json4.0-cil >/dev/null
fi
dotnet build NorroTec.slnx -v q -nologo
if ls tests/*/*.csproj >/dev/null 2>&1; then
  for t in tests/*/*.csproj; do dotnet test "$t" --no-build -nologo; done
fi
