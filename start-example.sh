#!/usr/bin/env bash
# Starts UpgradeTool on a scratch copy of example/ (the repo's copy stays as it is), with the
# SQL Server stand-in of stubs/sqlserver on 127.0.0.1:14330 (user sa, password Example#1).
set -e
cd "$(dirname "$0")"
dotnet build src/UpgradeTool.csproj -c Release
package=$(mktemp -d)
cp -r example/. "$package"
cp src/bin/Release/net48/* "$package/Upgrade/"
python3 stubs/sqlserver/tds_server.py 14330 sa 'Example#1' &
trap 'kill $!' EXIT
echo "Upgrade package: $package"
cd "$package/Upgrade"
MONO_IOMAP=all mono UpgradeTool.exe
