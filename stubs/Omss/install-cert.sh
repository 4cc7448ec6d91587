#!/usr/bin/env bash
# Makes a self-signed client certificate whose CN is the OMSS tenant key, puts it into Mono's
# CurrentUser "MY" store under $HOME and trusts it, so that GetUseCertificate (validOnly) finds it.
#   bash stubs/Omss/install-cert.sh TENANT_KEY
set -euo pipefail
tenant=$1
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -subj "/CN=$tenant" -days 3650 \
  -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
mkdir -p ~/.config/.mono/certs/MY ~/.config/.mono/new-certs/Trust
openssl x509 -in "$work/cert.pem" -outform DER -out ~/.config/.mono/certs/MY/"$tenant".cer
cp "$work/cert.pem" ~/.config/.mono/new-certs/Trust/"$(openssl x509 -in "$work/cert.pem" -noout -hash)".0
