#!/usr/bin/env bash
# Builds the connector if needed and serves it at http://127.0.0.1:8080/ through
# fastcgi-mono-server4 behind nginx; stops both when it ends (Ctrl-C or a TERM signal).
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
src="$root/src"
run="$root/.run"
[ -f "$src/bin/ExchangeCloudConnector.dll" ] || dotnet build "$src" -nologo -v q
mkdir -p "$run" "$src/logs"
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run/client_body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  server {
    listen 127.0.0.1:8080;
    root $src;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$src/" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
fastcgi=$!
nginx -c "$run/nginx.conf" -p "$run" &
web=$!
trap 'kill $web $fastcgi 2>/dev/null; wait 2>/dev/null' EXIT INT TERM
echo "Serving http://127.0.0.1:8080/ (Ctrl-C stops it)"
wait -n $fastcgi $web
