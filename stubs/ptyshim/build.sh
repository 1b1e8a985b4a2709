#!/bin/sh
# Builds the test-only pty shim (see ptyshim.c). Usage: build.sh [output.so]
set -e
dir=$(cd "$(dirname "$0")" && pwd)
out=${1:-$dir/bin/libptyshim.so}
mkdir -p "$(dirname "$out")"
gcc -shared -fPIC -O2 -Wall -o "$out" "$dir/ptyshim.c" -ldl
echo "$out"
