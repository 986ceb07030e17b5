#!/usr/bin/env bash
# Stand-in S3 host: starts s3rver (npm, pinned in package.json here) on 127.0.0.1 with the bucket
# S3_BUCKET_NAME, runs the command it is given with AWS_ENDPOINT_URL_S3 (AWSSDK's own setting)
# pointing at it, and stops the server after it. Usage: stubs/s3rver.sh COMMAND [ARGS...]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
[ -x "$here/node_modules/.bin/s3rver" ] || (cd "$here" && npm ci --no-audit --no-fund >&2)
data=$(mktemp -d)
export S3_BUCKET_NAME=lb4-common
"$here/node_modules/.bin/s3rver" -d "$data/s3" -a 127.0.0.1 -p 0 --configure-bucket "$S3_BUCKET_NAME" >"$data/log" 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null || true; wait $pid 2>/dev/null || true; rm -rf "$data"' EXIT
port=
for i in $(seq 1 200); do
  port=$(sed -n 's/.*listening on 127\.0\.0\.1:\([0-9]*\).*/\1/p' "$data/log")
  [ -n "$port" ] && break
  kill -0 $pid 2>/dev/null || break
  sleep 0.1
done
[ -n "$port" ] || { echo "s3rver did not start" >&2; cat "$data/log" >&2; exit 1; }
export AWS_ENDPOINT_URL_S3="http://127.0.0.1:$port"
"$@"
