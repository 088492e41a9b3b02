# Reads the settings of src/web.config into shell variables (sourced by the other scripts).
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
setting() { grep -o "key=\"$1\" value=\"[^\"]*\"" "$ROOT/src/web.config" | sed 's/.*value="\(.*\)"/\1/'; }
WEB_PORT=$(setting WebPort)
FASTCGI_PORT=$(setting FastCgiPort)
SQL_PORT=$(grep -o 'Data Source=127.0.0.1,[0-9]*' "$ROOT/src/web.config" | head -1 | cut -d, -f2)
PG_PORT=$(setting PgPort)
TPS_PORT=$(setting TpsPort)
RUN=$(setting RunDir)
case "$RUN" in /*) ;; *) RUN="$ROOT/$RUN";; esac
DB=$(grep -o 'Initial Catalog=[^;"]*' "$ROOT/src/web.config" | head -1 | cut -d= -f2)
PG_BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
PG_CONN="Host=127.0.0.1;Port=$PG_PORT;Username=postgres"
export MONO_IOMAP=all
wait_port() { # port seconds
	for _ in $(seq 1 $(($2 * 5))); do (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done
	echo "port $1 did not open" >&2; return 1
}
