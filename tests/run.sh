#!/usr/bin/env bash
# Starts the program the README's way checks each job over HTTP, stops it.
cd "$(dirname "$0")/.."
setsid ./start.sh > /dev/null 2>&1 &
trap 'kill -- -$!; rm -rf src/AutoUpdater' EXIT
url=http://127.0.0.1:8080
pass=0 fail=0
check() # name, path, a pattern of the answer (msg URL-decoded) and its HTTP status
{
    body=$(curl -s -w ' %{http_code}' "$url/$2")
    body=$(printf '%b' "${body//%/\\x}")
    if [[ $body == *$3* ]]; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL $1: ${body:0:300}"; fi
}
for i in $(seq 60); do curl -sf -o /dev/null $url/_Default.aspx && break; sleep 1; done

check "page with its form" _Default.aspx 'id="form1"*200'
check "no update folder" Updater/UpdateSize.ashx 'Size="0"'
mkdir src/AutoUpdater && head -c 100 /dev/zero > src/AutoUpdater/a.dll && head -c 23 /dev/zero > src/AutoUpdater/b.exe
head -c 50 /dev/zero > src/AutoUpdater/AutoUpdater.xml
check "update size without AutoUpdater.xml" Updater/UpdateSize.ashx 'Size="123"'

echo "$pass passed, $fail failed"
[ $fail = 0 ]
