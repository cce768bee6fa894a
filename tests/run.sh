#!/bin/bash
# Starts the site the README's way on a fresh database and checks each job through it.
cd "$(dirname "$0")/.."
B=http://127.0.0.1:8080
rm -f App_Data/RWKD.db
setsid ./run.sh > /tmp/rwkd-site.log 2>&1 &
site=$!
trap 'kill -- -$site' EXIT
for i in $(seq 180); do curl -sf $B/Home/About > /dev/null && break; sleep 1; done
pass=0 fail=0
check() { if "${@:2}"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
has() { while [ $# -gt 0 ]; do curl -s "$B$1" | grep -q -- "$2" || return 1; shift 2; done; }
lacks() { ! has "$@"; }
token=$(curl -s -c /tmp/rwkd-jar $B/ | grep -o 'Token" type="hidden" value="[^"]*' | cut -d'"' -f5)
post() { while [ $# -gt 0 ]; do curl -s -b /tmp/rwkd-jar -d "__RequestVerificationToken=$token&$2" "$B$1" | grep -q -- "$3" || return 1; shift 3; done; }
forged() { for m in GET POST; do curl -s -X $m "$B/Home/UpdateFileCode?fid=4&fc=forged.docx" > /dev/null; done; has /Home/GetVideoInfo?id=4 '"FileCode":"notes.docx"'; }
files() { [ "$(curl -s "$B$1" | grep -o '"DataCode":"[^"]*"' | uniq -c | tr -s ' ')" = " $2 \"DataCode\":\"02\"" ]; }
word() {
    code=$(curl -s -F fid=2 -F file=@tests/survey.docx $B/Home/UploadFile | grep -o '[0-9a-f]*\.docx') &&
    post /Home/UpdateFileCode "fid=2&fc=$code" '"Data":true' &&
    img=$(curl -s "$B/KnowledgeData/GetFileInfo?id=2" | grep 'p\\u003eWells were surveyed in spring' | grep -o '/Upload/[^\\]*') &&
    [ "$(curl -s -o /dev/null -w '%{http_code}' "$B$img")" = 200 ]
}

check "video info" has /Home/GetVideoInfo?id=3 '"Code":200,"Data":{"Id":3,.*"FileCode":"training.mp4"' /Home/GetVideoInfo '"Data":""'
check "update file code" post /Home/UpdateFileCode 'fid=4&fc=notes.docx' '"Data":true'
check "update file code refused by GET or without token" forged
check "update file code without or with unknown fid" post /Home/UpdateFileCode fc=x '"Data":""' /Home/UpdateFileCode 'fid=99&fc=x' '"Data":false'
check "classes" has /KnowledgeData/GetSXGFClassInfo '"Data":\[{"DataCode":"01","ClassName":"Papers"},{"DataCode":"02",.*"03"'
check "class files, at most top" files "/KnowledgeData/GetDataCodeFileInfo?dc=02&top=1" 1
check "class files in random order" files "/KnowledgeData/GetDataCodeFileInfo?dc=02&top=10&isRand=true" 2
check "browse count" has /KnowledgeData/AddFileBrowserCount?fid=1 '"Data":true' /Home/GetVideoInfo?id=1 '"BrowseCount":1'
check "search page and count" has "/Search/SearchFile?kw=Irrigation&pi=2&pc=1" '"list":\[{"Id":3,[^]]*\],"count":2}'
check "search refuses a quote" has "/Search/SearchFile?kw=a'b" 'not allowed'
check "search page without keyword" test "$(curl -s -o /dev/null -w '%{http_code} %{redirect_url}' $B/Search/Index)" = "302 https://portal.example/"
check "upload a Word file and show it" word
check "CNKI paper content" has /KnowledgeData/GetFileInfo?id=1 'p\\u003eDrip irrigation raised wheat yield'
check "file content without or with unknown id" has /KnowledgeData/GetFileInfo '"Data":""' /KnowledgeData/GetFileInfo?id=99 '"Data":""'
check "home page with ad and upload form" has / 'Knowledge data' / 'id="ad">AD<' / 'id="upload"'
check "about and contact" has /Home/About 'application description' /Home/Contact 'Your contact page'
check "contact page without ad" lacks /Home/Contact 'id="ad"'
check "detail page" has /Home/Detail?id=1 'GetFileInfo?id='
check "video page" has /Home/VideoDetail?id=3 "player.src = '/Upload/'"
check "classes page" has /KnowledgeData/Index 'GetSXGFClassInfo'
check "search page" has /Search/Index?kw=soil 'SearchFile?pi=1&pc=10'
echo "$pass passed, $fail failed"
[ $fail = 0 ]
