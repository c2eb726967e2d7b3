#!/usr/bin/env bash
# 启动 evsaRa：构建，数据库不存在时按 App_Data/evsaRa.sql 建库，在 127.0.0.1 上启动 fastcgi-mono-server4 与 nginx，打印服务地址。
# 端口：EVSARA_HTTP_PORT（默认 8080）、EVSARA_FASTCGI_PORT（默认 9000）；进程号记录在 .run/ 中，由 stop.sh 停止。
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
web_root=$top/evsaRa
run=$top/.run
http_port=${EVSARA_HTTP_PORT:-8080}
fastcgi_port=${EVSARA_FASTCGI_PORT:-9000}

dotnet build "$web_root/evsaRa.csproj" -nologo -v q
[ -f "$web_root/App_Data/evsaRa.db" ] || sqlite3 "$web_root/App_Data/evsaRa.db" < "$web_root/App_Data/evsaRa.sql"
mkdir -p "$run"

# 站点根目录为工作目录（配置中的照片保存路径为相对路径）；MONO_IOMAP 映射代码中的“\”路径，LD_LIBRARY_PATH 找到 INI 替身 libkernel32.so
cd "$web_root"
MONO_IOMAP=all LD_LIBRARY_PATH="$web_root/bin" nohup fastcgi-mono-server4 /applications=/:"$web_root/" /socket=tcp:127.0.0.1:"$fastcgi_port" > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
# 等待 fastcgi 端口可连接
for i in $(seq 300); do
    (exec 3<>"/dev/tcp/127.0.0.1/$fastcgi_port") 2>/dev/null && break
    [ "$i" -lt 300 ] || { echo "fastcgi-mono-server4 未启动，见 $run/fastcgi.log" >&2; exit 1; }
    sleep 0.1
done

sed -e "s|@HTTP_PORT@|$http_port|" -e "s|@FASTCGI_PORT@|$fastcgi_port|" -e "s|@WEB_ROOT@|$web_root|" "$top/nginx.conf" > "$run/nginx.conf"
nginx -p "$run" -c "$run/nginx.conf"
echo "http://127.0.0.1:$http_port/evsaRa.asmx"
