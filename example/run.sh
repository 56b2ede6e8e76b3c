#!/bin/bash
# Starts what the example needs (MariaDB with the schema, the Auth.Hub stand-in) and runs it.
set -e
cd "$(dirname "$0")/.."
bash db.sh
dotnet build stubs/AuthHub -v q -nologo && dotnet build example -v q -nologo
mono stubs/AuthHub/bin/Debug/net48/AuthHubStandIn.exe 5088 example-key &
trap 'kill $!' EXIT
until (echo > /dev/tcp/127.0.0.1/5088) 2>/dev/null; do sleep 0.2; done
mono example/bin/Debug/net48/Example.exe
