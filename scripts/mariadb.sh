#!/usr/bin/env bash
# Makes a local MariaDB answer on 127.0.0.1:3306 for the tests and the example.
#
# - Installs Debian's mariadb-server when the server binary is missing.
# - If nothing answers on 127.0.0.1:3306, starts a private server in the
#   background with its data under /tmp/rendanix-mariadb (no systemd/service).
#   If some MariaDB already answers there (e.g. a system one), that one is used.
# - Idempotently creates the user rendanix/rendanix (@127.0.0.1 and @localhost)
#   with all privileges, and the main database `1300000000001`.
# Safe to run again: a second run finds the server up and changes nothing.
set -euo pipefail

export PATH="/usr/local/sbin:/usr/local/bin:/usr/sbin:/usr/bin:/sbin:/bin:${PATH:-}"

HOST=127.0.0.1
PORT=3306
DB_USER=rendanix
DB_PASSWORD=rendanix
DB_NAME=1300000000001

BASE=/tmp/rendanix-mariadb
DATA="$BASE/data"
RUN="$BASE/run"
SOCKET="$RUN/mysqld.sock"
PIDFILE="$RUN/mysqld.pid"
LOG="$BASE/mariadbd.log"
WAIT_SECONDS=60

say() { echo "mariadb.sh: $*" >&2; }

# First of the given commands that exists, or nothing.
pick() {
  local c
  for c in "$@"; do
    if command -v "$c" >/dev/null 2>&1; then
      command -v "$c"
      return 0
    fi
  done
  return 1
}

as_root() {
  if [ "$(id -u)" -eq 0 ]; then
    "$@"
  elif command -v sudo >/dev/null 2>&1; then
    sudo -n "$@"
  else
    say "need root to run: $*"
    return 1
  fi
}

# --- 1. Make sure the server and client programs are there -------------------
if ! pick mariadbd mysqld >/dev/null || ! pick mariadb mysql >/dev/null \
   || ! pick mariadb-admin mysqladmin >/dev/null \
   || ! pick mariadb-install-db mysql_install_db >/dev/null; then
  say "installing mariadb-server (apt-get)..."
  as_root apt-get update </dev/null
  as_root env DEBIAN_FRONTEND=noninteractive apt-get install -y \
    -o Dpkg::Options::=--force-confdef -o Dpkg::Options::=--force-confold \
    mariadb-server </dev/null
fi

MARIADBD="$(pick mariadbd mysqld)"
CLIENT="$(pick mariadb mysql)"
ADMIN="$(pick mariadb-admin mysqladmin)"
INSTALL_DB="$(pick mariadb-install-db mysql_install_db)"

tcp_answers() {
  "$ADMIN" --protocol=tcp -h"$HOST" -P"$PORT" --connect-timeout=2 ping \
    >/dev/null 2>&1
}

print_log_tail() {
  if [ -f "$LOG" ]; then
    say "last lines of $LOG:"
    tail -n 40 "$LOG" >&2 || true
  fi
}

# --- 2. Start our own server if nothing answers yet --------------------------
# A process that exists and is not a zombie.
pid_alive() {
  local pid="${1:-}" state
  [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null || return 1
  state="$(awk '{print $3}' "/proc/$pid/stat" 2>/dev/null || true)"
  [ "$state" != "Z" ] && [ "$state" != "X" ]
}

# The pid in our pid file, if it is a live mariadbd/mysqld.
pidfile_server() {
  local pid comm
  pid="$(cat "$PIDFILE" 2>/dev/null || true)"
  pid_alive "$pid" || return 1
  comm="$(cat "/proc/$pid/comm" 2>/dev/null || true)"
  case "$comm" in mariadbd|mysqld) echo "$pid" ;; *) return 1 ;; esac
}

start_server() {
  # Whatever pid file/socket is left belongs to a server that is gone.
  rm -f "$PIDFILE" "$SOCKET" "$SOCKET.lock"

  if [ ! -d "$DATA/mysql" ]; then
    say "initialising data folder $DATA"
    # Partial leftovers of a failed initialisation would make it fail again.
    find "$DATA" -mindepth 1 -delete
    if ! "$INSTALL_DB" --user=root --datadir="$DATA" \
           --auth-root-authentication-method=normal \
           --skip-test-db --skip-name-resolve >"$BASE/install-db.log" 2>&1; then
      say "mariadb-install-db failed:"
      tail -n 40 "$BASE/install-db.log" >&2 || true
      exit 1
    fi
  fi

  say "starting mariadbd (data in $DATA, log in $LOG)"
  # Table names compare without case, as on the servers the code is written for: a name given
  # in another case than the created one (e.g. an underlined "temp..." read back as "Temp...")
  # still finds its table.
  local start=(
    "$MARIADBD" --user=root --datadir="$DATA" --socket="$SOCKET"
    --pid-file="$PIDFILE" --port="$PORT" --bind-address="$HOST"
    --skip-name-resolve --log-error="$LOG" --lower-case-table-names=1
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci
  )
  # Detached: own session, no terminal, no inherited stdin/stdout/stderr.
  if command -v setsid >/dev/null 2>&1; then
    setsid nohup "${start[@]}" </dev/null >>"$LOG" 2>&1 &
  else
    nohup "${start[@]}" </dev/null >>"$LOG" 2>&1 &
  fi
  server_pid=$!
}

if ! tcp_answers; then
  mkdir -p "$DATA" "$RUN"

  started=0
  server_pid=""
  if server_pid="$(pidfile_server)"; then
    # Our server from an earlier run, still starting up (or shutting down).
    say "mariadbd pid $server_pid exists but does not answer yet; waiting"
  else
    start_server
    started=1
  fi

  waited=0
  until tcp_answers; do
    if ! pid_alive "$server_pid" && ! pidfile_server >/dev/null; then
      if [ "$started" -eq 0 ]; then
        # The earlier server went away while we waited: start our own.
        start_server
        started=1
      else
        say "mariadbd exited before answering on $HOST:$PORT"
        print_log_tail
        exit 1
      fi
    fi
    if [ "$waited" -ge "$WAIT_SECONDS" ]; then
      say "mariadbd did not answer on $HOST:$PORT within ${WAIT_SECONDS}s"
      print_log_tail
      exit 1
    fi
    sleep 1
    waited=$((waited + 1))
  done
fi

# --- 3. User and database ----------------------------------------------------
# Find a way in as root: our socket, the system socket, then TCP.
root_ways=()
for s in "$SOCKET" /run/mysqld/mysqld.sock /var/run/mysqld/mysqld.sock /tmp/mysql.sock; do
  if [ -S "$s" ]; then
    root_ways+=("--protocol=socket --socket=$s")
  fi
done
root_ways+=("--protocol=tcp -h$HOST -P$PORT")

root_args=""
for way in "${root_ways[@]}"; do
  # shellcheck disable=SC2086 # $way holds several options on purpose
  if "$CLIENT" $way -uroot --connect-timeout=5 -N -e 'SELECT 1' >/dev/null 2>&1; then
    root_args="$way"
    break
  fi
done
if [ -z "$root_args" ]; then
  say "cannot connect as root to the MariaDB on $HOST:$PORT (tried: ${root_ways[*]})"
  print_log_tail
  exit 1
fi

# shellcheck disable=SC2086
"$CLIENT" $root_args -uroot <<SQL
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
ALTER USER '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
ALTER USER '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL PRIVILEGES ON *.* TO '$DB_USER'@'127.0.0.1' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO '$DB_USER'@'localhost' WITH GRANT OPTION;
CREATE DATABASE IF NOT EXISTS \`$DB_NAME\`
  CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
FLUSH PRIVILEGES;
SQL

# --- 4. Check that the test user gets in over TCP and sees the database -----
seen="$(MYSQL_PWD="$DB_PASSWORD" "$CLIENT" --protocol=tcp -h"$HOST" -P"$PORT" \
          -u"$DB_USER" --connect-timeout=5 -N -B \
          -e "SHOW DATABASES LIKE '$DB_NAME'" 2>&1)" || {
  say "user $DB_USER cannot connect over TCP to $HOST:$PORT: $seen"
  exit 1
}
if [ "$seen" != "$DB_NAME" ]; then
  say "user $DB_USER does not see database $DB_NAME (got: $seen)"
  exit 1
fi

echo "MariaDB ready on $HOST:$PORT (user $DB_USER, database $DB_NAME)"
