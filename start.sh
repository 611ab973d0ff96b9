#!/usr/bin/env bash
# Starts FeedWrite under Mono with the stand-ins of stubs/: the vendor's web site, reached through
# http_proxy, and the browser (stubs/xdg-open, first on PATH). Builds first; stops the site on exit.
set -euo pipefail
cd "$(dirname "$0")"
port="${FEEDWRITE_SITE_PORT:-8642}"

dotnet build --nologo -v q src >/dev/null
dotnet build --nologo -v q stubs/VendorSite >/dev/null

mono stubs/VendorSite/bin/Debug/net48/VendorSite.exe "$port" &
site=$!
trap 'kill $site' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done

http_proxy="http://127.0.0.1:$port" PATH="$PWD/stubs:$PATH" mono src/bin/Debug/net48/FeedWrite.exe
