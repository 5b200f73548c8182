#!/usr/bin/env bash
# Makes the service account that the push stand-in (FcmStandIn) accepts: a new RSA key of this machine, never a real one.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/.data/fcm"
mkdir -p "$dir"
if [ ! -f "$dir/service-account.json" ]; then
  key="$(openssl genpkey -algorithm RSA -pkeyopt rsa_keygen_bits:2048 2>/dev/null | awk '{printf "%s\\n", $0}')"
  cat > "$dir/service-account.json" <<JSON
{
  "type": "service_account",
  "project_id": "backend-stand-in",
  "private_key_id": "$(openssl rand -hex 20)",
  "private_key": "$key",
  "client_email": "push@backend-stand-in.example",
  "client_id": "100000000000000000001",
  "token_uri": "https://oauth2.googleapis.com/token"
}
JSON
fi
