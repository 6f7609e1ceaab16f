#!/bin/bash
# Builds SollaRia, its tests and the stand-ins in stubs/: out/libmpr.so, and the setup.exe stand-in at two file
# versions for the tests (out/setup/VERSION/setup.exe).
set -e
cd "$(dirname "$0")"
dotnet build tests
mkdir -p out
gcc -shared -fPIC -o out/libmpr.so stubs/mpr/mpr.c
for version in 1.2.0.0 2.0.0.0; do dotnet build stubs/setup -p:FileVersion=$version -o out/setup/$version; done
