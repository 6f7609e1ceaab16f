#!/bin/bash
# Stand-in for a Pelnero server's share: lays out /NAME/DTXCommon, which SollaRia opens as //NAME/DTXCommon, with
# PelneroSQL/DtxData.inf giving Release_Version=RELEASE and, for each VERSION, a folder Installs/VERSION holding an
# empty "Pelnero Startup.msi" and the setup.exe stand-in built with that file version.
# Usage: bash stubs/share.sh NAME RELEASE VERSION...
set -e
share=/$1/DTXCommon
mkdir -p "$share/PelneroSQL"
echo "Release_Version=$2" > "$share/PelneroSQL/DtxData.inf"
for version in "${@:3}"; do
	dotnet build "$(dirname "$0")/setup" -p:FileVersion=$version -o "$share/Installs/$version"
	touch "$share/Installs/$version/Pelnero Startup.msi"
done
