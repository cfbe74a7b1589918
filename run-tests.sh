#!/usr/bin/env bash
# Builds everything and runs every test project under tests/; ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
results="$PWD/TestResults"
rm -rf "$results"
mkdir -p "$results"

dotnet build Lorvodor.Ecr.FiscalizationHR20.sln -c Release || { echo "0 passed, 1 failed"; exit 1; }

# The stand-in provider server (stubs/ProviderServer) runs on a free loopback port from 5599 while the tests run;
# tests read its address from PROVIDER_SERVER_URL.
port=5599
while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((port + 1)); done
export PROVIDER_SERVER_URL="http://127.0.0.1:$port"
dotnet stubs/ProviderServer/bin/Release/net10.0/ProviderServer.dll --urls "$PROVIDER_SERVER_URL" >"$results/ProviderServer.log" 2>&1 &
server=$!
trap 'kill "$server" 2>/dev/null' EXIT
trap 'exit 1' INT TERM HUP
answers() { exec 3<>"/dev/tcp/127.0.0.1/$port" && printf 'GET / HTTP/1.0\r\n\r\n' >&3 && grep -q ProviderServer <&3; }
until (answers) 2>/dev/null; do
  kill -0 "$server" 2>/dev/null || { cat "$results/ProviderServer.log"; echo "0 passed, 1 failed"; exit 1; }
  sleep 0.5
done

status=0
for project in tests/*/*.csproj; do
  name=$(basename "$project" .csproj)
  dotnet test "$project" -c Release --no-build --logger "trx;LogFileName=$name.trx" --results-directory "$results" || status=1
done

passed=0; failed=0
for trx in "$results"/*.trx; do
  [ -f "$trx" ] || continue
  counters=$(grep -o '<Counters [^>]*>' "$trx")
  p=$(echo "$counters" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
  f=$(echo "$counters" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
done
[ "$failed" -eq 0 ] || status=1
[ "$passed" -gt 0 ] || status=1
echo "$passed passed, $failed failed"
exit $status
