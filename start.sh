#!/usr/bin/env bash
# Starts the app on the phone stand-in: Azurite (blob storage) and the backend stand-in on
# 127.0.0.1, then PhoneHost with the EVSARIX_* settings pointing at them. Type commands into it.
set -euo pipefail
cd "$(dirname "$0")"
RUN="${EVSARIX_RUN:-$PWD/run}"
API_PORT="${EVSARIX_API_PORT:-5080}"
mkdir -p "$RUN"
(cd stubs && npm ci --no-audit --no-fund --loglevel=error >/dev/null)
dotnet build EvsaRix.sln -v q -nologo >/dev/null
stubs/node_modules/.bin/azurite-blob --silent --skipApiVersionCheck --blobHost 127.0.0.1 --blobPort 10000 --location "$RUN/azurite" >"$RUN/azurite.log" 2>&1 &
AZURITE=$!
API=
# Azurite closes its port on the first TERM and only ends on a second one.
stop() {
  kill $API $AZURITE 2>/dev/null || true
  for i in $(seq 1 50); do kill -0 $AZURITE 2>/dev/null || break; sleep 0.2; kill $AZURITE 2>/dev/null || true; done
  wait 2>/dev/null || true
}
trap stop EXIT
export EVSARIX_API="http://127.0.0.1:$API_PORT"
export EVSARIX_KWS="$EVSARIX_API/kws"
export EVSARIX_BLOB="UseDevelopmentStorage=true"
export EVSARIX_SYSLOG="${EVSARIX_SYSLOG:-127.0.0.1:5514}"
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --urls "$EVSARIX_API" >"$RUN/apiserver.log" 2>&1 &
API=$!
for i in $(seq 1 100); do
  (exec 3<>"/dev/tcp/127.0.0.1/$API_PORT") 2>/dev/null && break
  sleep 0.2
done
HOME="$RUN/phone" dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll
