#!/usr/bin/env bash
# Serves an ASP.NET Web Forms site folder (its .aspx markup, Web.config and bin/) on
# 127.0.0.1:<port>: Mono's fastcgi-mono-server4 on <port + 1000> behind nginx, each with a
# pid and temp folder of its own under /tmp/site-<port>.
# Start: bash run-site.sh <site folder> <port>      Stop: bash run-site.sh stop <port>
set -euo pipefail
if [ "$1" = stop ]; then
    run=/tmp/site-$2
    [ -f "$run/nginx.pid" ] && nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    exit 0
fi
site=$(cd "$1" && pwd)
port=$2
fastcgi=$((port + 1000))
run=/tmp/site-$port
mkdir -p "$run"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log $run/access.log;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:$port;
        root $site;
        index Default.aspx default.aspx index.aspx;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$fastcgi;
        }
    }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$fastcgi > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
# Wait until the Mono server answers behind nginx (nginx says 502 until then).
for _ in $(seq 1 60); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/" || true)
    [ "$code" != 000 ] && [ "$code" != 502 ] && exit 0
    sleep 1
done
echo "site on port $port did not answer" >&2
exit 1
