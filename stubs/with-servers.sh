#!/usr/bin/env bash
# Stand-in servers wrapper: with-servers.sh COMMAND... runs COMMAND while the stand-in servers (stubs/Servers) are up,
# with SSL_CERT_FILE set to their certificate, and exits with COMMAND's exit code.
# Env: SERVERS_CERT_PEM (certificate file, default /tmp/thread-servers/cert.pem), TOKEN_LIFETIME_SECONDS (passed on).
set -u
stubs="$(cd "$(dirname "$0")" && pwd)"
config="$stubs/../Thread.Xamarin/src/Helpers/ConfigUrlHelper.cs"
export SERVERS_CERT_PEM="${SERVERS_CERT_PEM:-/tmp/thread-servers/cert.pem}"
out="$stubs/Servers/bin/with-servers"
log="$out/servers.log"

# The app's *.example host names resolve to this machine.
for host in $(grep -o 'https\?://[A-Za-z0-9.-]*\.example' "$config" | sed 's#.*//##' | sort -u); do
    awk -v h="$host" '$1 == "127.0.0.1" { for (i = 2; i <= NF; i++) if ($i == h) found = 1 } END { exit !found }' /etc/hosts \
        || echo "127.0.0.1 $host" >> /etc/hosts
done

mkdir -p "$out"
dotnet build "$stubs/Servers/Servers.csproj" -nologo -v q -o "$out" > "$out/build.log" 2>&1 \
    || { cat "$out/build.log"; echo "with-servers: build failed" >&2; exit 1; }
rm -f "$SERVERS_CERT_PEM"
Logging__LogLevel__Default=Warning dotnet "$out/Servers.dll" > "$log" 2>&1 &
pid=$!
trap 'kill $pid 2> /dev/null; wait $pid 2> /dev/null' EXIT

ready() {
    [ -f "$SERVERS_CERT_PEM" ] \
        && curl -sf --cacert "$SERVERS_CERT_PEM" https://dev-sso.example/.well-known/openid-configuration > /dev/null \
        && curl -sf http://localhost:3001/ > /dev/null
}
for _ in $(seq 120); do
    ready && break
    kill -0 $pid 2> /dev/null || { cat "$log"; echo "with-servers: servers stopped" >&2; exit 1; }
    sleep 0.5
done
ready || { cat "$log"; echo "with-servers: servers did not answer" >&2; exit 1; }

SSL_CERT_FILE="$SERVERS_CERT_PEM" CURL_CA_BUNDLE="$SERVERS_CERT_PEM" "$@"
