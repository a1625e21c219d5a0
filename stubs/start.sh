#!/usr/bin/env bash
# Starts the launcher against stand-ins: a demo update site in a temporary folder, served by
# stubs/UpdateServer as the launcher's HTTP proxy, with the LoLTool stand-in as the tool that it installs
# and starts, and stubs/browser in the browser's place. Needs a display (xvfb-run -a where there is none).
# Usage: stubs/start.sh [SERVER_LAUNCHER_VERSION]
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$top/lt-launcher.slnx" -nologo -v quiet

site=$(mktemp -d)
browser=$(mktemp -d)
server=
trap '[ -z "$server" ] || kill "$server" 2>/dev/null; rm -rf "$site" "$browser"' EXIT

mkdir -p "$site/bin/docs" "$site/data"
cp -r "$top/stubs/LoLTool/bin/Debug/net48/." "$site/bin/"
echo "LoL Tool read-me" > "$site/bin/readme.txt"
echo "LoL Tool release notes" > "$site/bin/docs/notes.txt"
printf %s "${1:-$(sed -n 's/.*const string VERSION = "\(.*\)";.*/\1/p' "$top/src/Form1.cs")}" > "$site/data/launcher-version.txt"
(cd "$site/bin" && find . -type f | sed 's|^\./||' | while read -r f; do
    echo "$f md5$(md5sum < "$f" | cut -d' ' -f1)"
done) > "$site/data/file_list.txt"

port=${UPDATE_SERVER_PORT:-18080}
dotnet "$top/stubs/UpdateServer/bin/Debug/net10.0/UpdateServer.dll" "$site" "$port" &
server=$!
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done

mkdir "$browser/http:"
ln -s "$top/stubs/browser" "$browser/http:/www.tool-updates.example"
status=0
PATH="$browser:$PATH" http_proxy="http://127.0.0.1:$port" mono "$top/src/bin/Debug/net48/lt-launcher.exe" || status=$?
exit "$status"
