#!/usr/bin/env bash
# Starts the program on this machine: redis-server, the MongoDB stand-in, an SMTP sink, the services web app (006) and the UI web app (007),
# each under fastcgi-mono-server4 behind nginx on 127.0.0.1. `./start.sh stop` stops what it started.
# Build first (see README.md). Logs and pid files go to .run/.
set -u
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="$ROOT/.run"
UI_PORT=${UI_PORT:-8080}
SERVICES_PORT=${SERVICES_PORT:-8081}
UI_FCGI=$((UI_PORT + 1000))
SERVICES_FCGI=$((SERVICES_PORT + 1000))
REDIS_PORT=${REDIS_PORT:-6379}
export MONO_IOMAP=all

stop() {
  [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null
  for p in "$RUN"/*.pid; do
    [ -f "$p" ] || continue
    # Each one ends before the next start takes its port (up to 10 s).
    case "$p" in *nginx.pid) ;; *) pid=$(cat "$p"); kill "$pid" 2>/dev/null
      for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done ;; esac
    rm -f "$p"
  done
}

if [ "${1:-}" = stop ]; then stop; echo "stopped"; exit 0; fi
stop
mkdir -p "$RUN"

redis-server --port $REDIS_PORT --bind 127.0.0.1 --save "" --daemonize yes --pidfile "$RUN/redis.pid" --logfile "$RUN/redis.log"

# MongoDB stand-in (stubs/MongoStandIn) on 127.0.0.1:27017, keeping its documents in .run/mongo-data;
# stop() ends it through its pid file.
MONGO_EXE="$ROOT/stubs/MongoStandIn/bin/Debug/MongoStandIn.exe"
[ -f "$MONGO_EXE" ] || dotnet build "$ROOT/stubs/MongoStandIn/MongoStandIn.csproj" > "$RUN/mongo-build.log" 2>&1
nohup mono "$MONGO_EXE" "$RUN/mongo-data" > "$RUN/mongo.log" 2>&1 & echo $! > "$RUN/mongo.pid"
export MONGODB_CONNECTION_STRING=${MONGODB_CONNECTION_STRING:-mongodb://127.0.0.1:27017}

# SMTP sink (Debian's python3-aiosmtpd) on 127.0.0.1:1025, where 006's mail settings send: each mail it receives
# is kept as a file in .run/mail/new.
nohup aiosmtpd -n -l 127.0.0.1:1025 -c aiosmtpd.handlers.Mailbox "$RUN/mail" > "$RUN/smtp.log" 2>&1 & echo $! > "$RUN/smtp.pid"

start_app() { # name webroot fastcgi-port
  cd "$2"
  nohup fastcgi-mono-server4 /applications=/:"$2" /socket=tcp:127.0.0.1:"$3" /printlog=false > "$RUN/$1.log" 2>&1 &
  echo $! > "$RUN/$1.pid"
  cd "$ROOT"
}
start_app services "$ROOT/torneTo.Web.Services" $SERVICES_FCGI
start_app ui "$ROOT/torneTo.Web.UI" $UI_FCGI

server_block() { # port webroot fastcgi-port
  cat <<CONF
  server {
    listen 127.0.0.1:$1;
    root $2;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$3;
      fastcgi_read_timeout 300;
    }
  }
CONF
}
cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
  access_log $RUN/nginx-access.log;
  client_max_body_size 100m;
$(server_block $UI_PORT "$ROOT/torneTo.Web.UI" $UI_FCGI)
$(server_block $SERVICES_PORT "$ROOT/torneTo.Web.Services" $SERVICES_FCGI)
  # The Azure DevOps stand-in's server address (http://127.0.0.1/tfs/...): its clients work on the store in process,
  # and this answers the address over HTTP, as the services' server check (005 Server.CheckTfsServerAccessible) asks it.
  # A reference document's Uri (that address and the file's server-relative URL) answers the file from the SharePoint
  # stand-in's folder (006's SharePoint.StandIn.Folder setting).
  server {
    listen 127.0.0.1:80;
    root $ROOT/torneTo.Web.Services/App_Data/sharepoint-standin;
    location / { try_files \$uri @standin; }
    location @standin { return 200 "Azure DevOps stand-in\n"; }
  }
}
CONF
nginx -c "$RUN/nginx.conf"

echo "UI:       http://127.0.0.1:$UI_PORT/"
echo "Services: http://127.0.0.1:$SERVICES_PORT/"
