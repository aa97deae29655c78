#!/usr/bin/env bash
# Starts the program the README's way on a new database holding tests/data.sql, checks each job over HTTP, stops it.
cd "$(dirname "$0")/.."
[ -e src/AutoUpdater ] && echo "src/AutoUpdater holds update files: move it aside first" && exit 1
export DB=$(mktemp -u) SEED=tests/data.sql
setsid ./start.sh > "$DB.log" 2>&1 &
trap 'kill -- -$!; rm -rf "$DB" "$DB.log" src/AutoUpdater' EXIT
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

v=License/Verify.ashx
check "ssq unknown machine" "$v?tp=ssq&pid=PC-NEW" '"result":"0","msg":"没有激活!"'
check "sy grants a trial" "$v?tp=sy&pid=PC-001" '"result":"1","msg":"激活成功!"'
check "sy only once" "$v?tp=sy&pid=PC-001" '"result":"-1","msg":"您的一次试用权限已经使用了'
check "ssq trial" "$v?tp=ssq&pid=PC-001" '"result":"1","msg":"试用版已激活!","no":"'
check "ssq expired trial" "$v?tp=ssq&pid=PC-OLD" '"msg":"试用版已过期!","no":"TRIAL-OLD","valid":"1"'
for pc in PC-A PC-B; do curl -s -o /dev/null "$url/$v?tp=jh&no=PAID-0001&pid=$pc"; done
check "jh on a third machine" "$v?tp=jh&no=PAID-0001&pid=PC-C" '"result":"1","msg":"激活成功!"'
check "jh not on a fourth machine" "$v?tp=jh&no=PAID-0001&pid=PC-D" '"result":"-1","msg":"序列号使用次数达到限制'
check "ssq purchased" "$v?tp=ssq&pid=PC-A" '"msg":"已激活!","no":"PAID-0001","valid":"1","tp":"1"'
check "jh unknown serial" "$v?tp=jh&no=NO-SUCH&pid=PC-A" '"result":"-1","msg":"非法序列号!"'
no=$(curl -s "$url/$v?tp=ssq&pid=PC-001" | sed 's/.*"no":"\([^"]*\)".*/\1/')
check "del withdraws the trial" "$v?tp=del&no=$no&pid=PC-001" '"result":"1","msg":"操作成功!"'
check "ssq after del" "$v?tp=ssq&pid=PC-001" '"result":"0"'
check "del unknown serial" "$v?tp=del&no=NO-SUCH&pid=PC-001" '"result":"-1","msg":"操作失败!"'

echo "$pass passed, $fail failed"
[ $fail = 0 ]
