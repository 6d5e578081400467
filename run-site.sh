#!/usr/bin/env bash
# Serves the iMail Web client on 127.0.0.1: fastcgi-mono-server4 behind nginx.
#   ./run-site.sh [port] [web root]
# Without a web root it builds the project and serves src/iMail_Web/Secure/Client over the
# sample store in stubs/SampleStore (the MailRoot of its web.config). Stops with Ctrl+C.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
root=${2:-}
if [ -z "$root" ]; then
  dotnet build "$here/src/Priveren.Web.Client.csproj" -nologo -v q
  root=$here/src/iMail_Web/Secure/Client
fi
root=$(cd "$root" && pwd)
run=$(mktemp -d)
fcgi=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])')
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $run;
  fastcgi_temp_path $run;
  server {
    listen 127.0.0.1:$port;
    root $root;
    charset utf-8;
    location = / { return 302 /Login.aspx; }
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF
fastcgi-mono-server4 --applications=/:"$root" --socket=tcp:127.0.0.1:$fcgi --logfile="$run/mono.log" &
mono=$!
trap 'kill $mono 2>/dev/null; rm -rf "$run"' EXIT
echo "iMail Web client: http://127.0.0.1:$port/"
nginx -c "$run/nginx.conf"
