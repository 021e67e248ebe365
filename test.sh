#!/usr/bin/env bash
# Builds the library, the stand-in and the example, starts the database and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
bash db/start.sh
dotnet build examples/Deliverymarking
dotnet test tests/tranpluspos.Tests
