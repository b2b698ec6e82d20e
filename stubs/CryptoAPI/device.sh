#!/bin/sh
# Stand-in device for the CSPs of the JSCA security plug-in (read by CryptoAPI.c): makes, under
# <program folder>/CryptoAPI, the two providers with one signing key container each (RSA key,
# self-signed signing certificate, PIN file), unless the container is there already.
# Usage: device.sh <program folder>
set -e
dir="$1/CryptoAPI"
container() { # provider, container, certificate CN
  c="$dir/$1/$2"
  [ -f "$c/key.pem" ] && return 0
  mkdir -p "$c"
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$c/key.pem" -out "$c/cert.pem" -days 3650 \
    -subj "/C=CN/O=JSCA/CN=$3" -addext "keyUsage=critical,digitalSignature,nonRepudiation" 2>/dev/null
  echo 123456 > "$c/pin.txt"
}
container "IdeaBank Secucard Cryptographic Provider V1.0" ideabank-sign "IdeaBank Secucard test signer"
container "HaiTai Cryptographic Service Provider 20575" haitai-sign "HaiTai test signer"
