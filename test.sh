#!/bin/sh
# Builds everything and runs all tests, with the stand-in classification site running and the
# web explorer served.
set -e
cd "$(dirname "$0")"
dotnet build PELVAZA.slnx
python3 stubs/site/server.py 8642 & SITE=$!
PELVAZA_Class_Explorer/serve & SERVE=$!
trap 'kill $SITE $SERVE' EXIT
MONO_IOMAP=all http_proxy=http://127.0.0.1:8642 xvfb-run -a dotnet test PELVAZA.slnx --no-build
