#!/usr/bin/env bash
# ./run.sh test   builds everything and runs the tests under Mono (in xvfb-run).
# ./run.sh start  builds, starts the document server stand-in on a loopback port (PORT, default 8085) and the example host.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build iManage10.sln -nologo -v q
case "${1:-}" in
  test)
    # The tests keep their server list, settings and working folders in a folder of their own.
    export XDG_CONFIG_HOME="$(mktemp -d)" XDG_DATA_HOME="$(mktemp -d)"
    runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
    xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noappdomain -parallel none
    ;;
  start)
    port="${PORT:-8085}"
    mono stubs/server/bin/Debug/net48/DocServer.exe --port "$port" </dev/null &
    server=$!
    trap 'kill $server' EXIT
    if [ -n "${DISPLAY:-}" ]; then mono example/bin/Debug/net48/ExampleHost.exe
    else xvfb-run -a mono example/bin/Debug/net48/ExampleHost.exe; fi
    ;;
  *) echo "usage: $0 test|start" >&2; exit 2 ;;
esac
