#!/usr/bin/env bash
# 停止 start.sh 启动的 nginx 与 fastcgi-mono-server4（按 .run/ 中记录的进程号）
run=$(cd "$(dirname "$0")" && pwd)/.run
for pid_file in "$run/nginx.pid" "$run/fastcgi.pid"; do
    [ -f "$pid_file" ] || continue
    pid=$(cat "$pid_file")
    kill "$pid" 2>/dev/null
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    rm -f "$pid_file"
done
