#!/usr/bin/env bash
# bash run.sh test: installs what is missing, starts PostgreSQL, the WeChat API stand-in and the
# site, builds, and runs all the tests.
# bash run.sh start: the same without the tests; the site stays up until Ctrl-C.
set -e
cd "$(dirname "$0")"
root=$(pwd)
missing=""
for package in mono-complete postgresql mono-fastcgi-server4 nginx-light; do
    dpkg -s $package >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

service postgresql start
su postgres -c "psql -qc \"create user wechat password 'wechat'\"" 2>/dev/null || true
su postgres -c "createdb -O wechat wechat" 2>/dev/null || true
PGPASSWORD=wechat PGOPTIONS=--client-min-messages=warning psql -q -h 127.0.0.1 -U wechat -d wechat -f src/schema.sql

dotnet build src/WechatTest.csproj -nologo -v q
[ "$1" != test ] || dotnet build tests/WechatTest.Tests.csproj -nologo -v q

pids=""
trap 'kill $pids 2>/dev/null' EXIT
trap 'exit 130' INT TERM
python3 stubs/wechat_api.py & pids="$pids $!"
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 & pids="$pids $!"
nginx -p "$root/src/" -c "$root/nginx.conf" -e stderr & pids="$pids $!"
for port in 8081 9000 8080; do
    for try in $(seq 60); do
        (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        sleep 0.5
    done
done

# The first request starts the application and compiles the page.
python3 -c "import urllib.request; urllib.request.urlopen('http://127.0.0.1:8080/WechatWebRedirect.aspx')"

if [ "$1" = test ]; then
    # Outside the default application domain, Mono's System.Web, once loaded, reads settings from
    # machine.config alone: the runner runs in the default domain, with the tests' App.config.
    runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48
    cp "$runner"/xunit.console.exe "$runner"/xunit.runner.*.dll tests/bin/
    cp tests/bin/WechatTest.Tests.dll.config tests/bin/xunit.console.exe.config
    mono tests/bin/xunit.console.exe tests/bin/WechatTest.Tests.dll -noappdomain
else
    echo "Serving http://127.0.0.1:8080/WechatWebRedirect.aspx; Ctrl-C stops it."
    wait
fi
