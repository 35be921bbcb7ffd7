#!/usr/bin/env bash
# Stand-in for IIS: serves src/ with Mono's FastCGI server behind nginx at http://127.0.0.1:8080, and
# starts the Bing Maps Routes stand-in (stubs/routes.py) on 127.0.0.1:8081. Builds src/ first when it
# has not been built. The database file lives in $LUNCHCOMMAND_DATA (default src/App_Data). Ctrl-C or
# a TERM signal stops all three.
set -e
cd "$(dirname "$0")/.."
site=$PWD/src
[ -f "$site/bin/LunchCommand.dll" ] || dotnet build src
export LUNCHCOMMAND_DATA=${LUNCHCOMMAND_DATA:-$site/App_Data/}
run=$(mktemp -d)
mkdir -p "$LUNCHCOMMAND_DATA"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log $run/access.log;
    server {
        listen 127.0.0.1:8080;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
python3 stubs/routes.py 8081 & pids=$!
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 & pids="$pids $!"
nginx -p "$run" -e "$run/error.log" -c "$run/nginx.conf" -g 'daemon off;' & pids="$pids $!"
trap 'kill $pids 2>/dev/null; wait' INT TERM EXIT
echo "LunchCommand: http://127.0.0.1:8080"
wait
