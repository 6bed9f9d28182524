#!/usr/bin/env bash
# Builds the native stand-ins beside their sources: the Windows-path library that the program and
# the tests preload, and the aisound.dll and winmm.dll stand-ins that 002 finds by name.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o libwinpath.so winpath.c -ldl
gcc -shared -fPIC -O2 -o libaisound.so aisound.c -lpthread
gcc -shared -fPIC -O2 -o libwinmm.so winmm.c
