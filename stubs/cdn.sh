#!/usr/bin/env bash
# Stand-in for the game's CDN: nginx from Debian serving a folder on 127.0.0.1.
# Usage: cdn.sh [folder] [port]   (defaults: stubs/cdn, 8080); cdn.sh install only installs nginx.
# Clients reach it through the proxy setting http_proxy=http://127.0.0.1:PORT: nginx answers such
# requests by their path, whatever host they name, and serves Range requests.
# CDN_CONF adds nginx directives to the server (a test's "limit_rate 20k;" or "max_ranges 0;").
# The access log goes to stdout: status, bytes sent, Range header, request.
set -eu
if ! command -v nginx >/dev/null; then
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q nginx >/dev/null 2>&1 ||
    { apt-get update -q >/dev/null && DEBIAN_FRONTEND=noninteractive apt-get install -y -q nginx >/dev/null; }
fi
[ "${1:-}" = install ] && exit 0
here=$(cd "$(dirname "$0")" && pwd)
folder=$(cd "${1:-$here/cdn}" && pwd)
port=${2:-8080}
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
master_process off;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
  client_body_temp_path $run; proxy_temp_path $run; fastcgi_temp_path $run;
  uwsgi_temp_path $run; scgi_temp_path $run;
  log_format cdn '\$status \$body_bytes_sent "\$http_range" \$request';
  access_log /dev/stdout cdn;
  server {
    listen 127.0.0.1:$port default_server;
    root $folder;
    ${CDN_CONF:-}
  }
}
CONF
exec nginx -c "$run/nginx.conf" -e stderr
