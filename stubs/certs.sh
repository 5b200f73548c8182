#!/usr/bin/env bash
# Stand-in plumbing: a local CA, one server certificate for the stand-ins' host names, the CA trusted by
# this machine, and hosts entries that point the outside services' names at loopback addresses here.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/.certs"
mkdir -p "$dir"
if [ ! -f "$dir/server.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Back end stand-ins CA" \
    -keyout "$dir/ca.key" -out "$dir/ca.pem" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$dir/server.key" -out "$dir/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:localhost,IP:127.0.0.1,DNS:api.stripe.com,DNS:fcm.googleapis.com,DNS:oauth2.googleapis.com\n' > "$dir/san.ext"
  openssl x509 -req -in "$dir/server.csr" -CA "$dir/ca.pem" -CAkey "$dir/ca.key" -CAcreateserial -days 3650 \
    -extfile "$dir/san.ext" -out "$dir/server.pem" 2>/dev/null
fi
if ! cmp -s "$dir/ca.pem" /usr/local/share/ca-certificates/backend-stand-ins.crt; then
  cp "$dir/ca.pem" /usr/local/share/ca-certificates/backend-stand-ins.crt
  update-ca-certificates >/dev/null 2>&1
fi
add_host() { grep -qE "^$1[[:space:]]+$2\$" /etc/hosts || echo "$1 $2" >> /etc/hosts; }
add_host 127.0.0.2 api.stripe.com
add_host 127.0.0.3 fcm.googleapis.com
add_host 127.0.0.3 oauth2.googleapis.com
