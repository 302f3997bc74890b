#!/usr/bin/env bash
# Builds the wrapper and the stand-ins, then runs the exe as a user does.
cd "$(dirname "$0")/.." || exit 1
dotnet build -c Release -nologo -v q LandscapeMigration32Wrapper.csproj >/dev/null || { echo "build failed"; exit 1; }
make -s -C stubs || { echo "stubs failed"; exit 1; }
export LD_LIBRARY_PATH="$PWD/stubs/out"
exe=bin/Release/net48/LandscapeMigration32Wrapper.exe
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
passed=0 failed=0

# check NAME EXPECTED_EXIT_CODE PATTERN... -- COMMAND...: the output must hold the patterns in order.
check() {
    local name=$1 want=$2; shift 2
    local patterns=()
    while [ "$1" != "--" ]; do patterns+=("$1"); shift; done; shift
    local out rc rest
    out=$("$@" 2>&1); rc=$?
    rest=$out
    for p in "${patterns[@]}"; do
        [[ $rest == *"$p"* ]] || { rc="missing '$p'"; break; }
        rest=${rest#*"$p"}
    done
    if [ "$rc" = "$want" ]; then passed=$((passed + 1)); echo "ok: $name"
    else failed=$((failed + 1)); echo "FAIL: $name (exit $rc)"; echo "$out"; fi
}

check "no argument" 0 "installation directory found" -- mono $exe
check "patch level" 0 "AssemblyPatchLevelAttribute::'.ctor'(string) [\"0\"]" -- monodis --customattr $exe
check "check returns true" 1 "result = True" "DLL successfully unloaded" "return value: 1" -- \
    env LANDSCAPE_MIGRATION_CHECK_RESULT=1 mono $exe stubs/out/gui
check "no DLL in the directory" 0 "errorCode: 126" "return value: 0" -- mono $exe "$tmp"
cp stubs/out/libkernel32.so "$tmp/landscape_migration.dll"
check "DLL without the export" 0 "Exception occured while trying to execute the function" \
    "DLL successfully unloaded" "return value: 0" -- env LANDSCAPE_MIGRATION_CHECK_RESULT=1 mono $exe "$tmp"

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
