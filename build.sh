#!/usr/bin/env bash
# Builds every project of the back end (libraries, stand-ins, examples, tests) and runs all tests under Mono.
# Usage: ./build.sh          build and test
#        ./build.sh build    build only
set -uo pipefail
cd "$(dirname "$0")"
root=$(pwd)
nuget=${NUGET_PACKAGES:-$HOME/.nuget/packages}

failed_build=0
for project in $(find . -name '*.csproj' -not -path '*/bin/*' -not -path '*/obj/*' | sort); do
    echo "== build $project"
    dotnet build "$project" -nologo -v:q || failed_build=1
done
if [ $failed_build -ne 0 ]; then
    echo "build failed"
    echo "0 passed, 1 failed"
    exit 1
fi
[ "${1:-test}" = "build" ] && exit 0

runner="$nuget/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
passed=0; failed=0
for project in $(find tests -name '*.Tests.csproj' -not -path '*/bin/*' -not -path '*/obj/*' | sort); do
    name=$(basename "$project" .csproj)
    dll="$root/$(dirname "$project")/bin/Debug/net48/$name.dll"
    log=$(mktemp)
    mono "$runner" "$dll" -nologo -noshadow -parallel none 2>&1 | tee "$log"
    line=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -1)
    if [ -z "$line" ]; then
        failed=$((failed + 1))
    else
        total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line")
        errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
        fails=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line")
        skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
        passed=$((passed + total - fails - skipped))
        failed=$((failed + fails + errors))
    fi
    rm -f "$log"
done
echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
