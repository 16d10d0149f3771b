#!/usr/bin/env bash
# Starts the example host: builds the two web parts if needed, then serves this folder with
# mono-fastcgi-server4 behind nginx on 127.0.0.1:$PORT (default 8080); /_layouts/ is the shipped
# TEMPLATE/LAYOUTS folder. Stopping it (Ctrl-C) stops both servers.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
port=${PORT:-8080}
if [ -z "$(ls "$here"/bin/LanveLio.WebParts.*.dll 2>/dev/null)" ] ||
   [ -n "$(find "$root"/LanveLio.WebParts.* "$root/stubs" \( -name '*.cs' -o -name '*.csproj' -o -name '*.resx' \) -newer "$here/bin" | head -1)" ]; then
  for project in "$root"/LanveLio.WebParts.*/*.csproj; do
    dotnet build "$project" -nologo -v q -o "$here/bin" >&2
  done
  touch "$here/bin"
fi
work=$(mktemp -d)
cat > "$work/nginx.conf" <<CONF
daemon off;
pid $work/nginx.pid;
error_log $work/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $work; proxy_temp_path $work; fastcgi_temp_path $work; uwsgi_temp_path $work; scgi_temp_path $work;
  include /etc/nginx/mime.types;
  server {
    listen 127.0.0.1:$port;
    root $here;
    location ~* ^/_layouts/(.*)\$ { alias $root/TEMPLATE/LAYOUTS/\$1; }
    location / {
      fastcgi_pass 127.0.0.1:$((port + 1));
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$here" /socket=tcp:127.0.0.1:$((port + 1)) > "$work/fastcgi.log" 2>&1 &
fastcgi=$!
nginx -c "$work/nginx.conf" -p "$work" &
nginx=$!
trap 'kill $fastcgi $nginx 2>/dev/null; wait; rm -rf "$work"' EXIT
trap 'exit 0' INT TERM
echo "http://127.0.0.1:$port/ (ChangePassword.aspx, ChangePasswordAjax.aspx)"
wait
