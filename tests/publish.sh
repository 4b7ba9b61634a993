#!/bin/bash
# Publishes a small release folder with the built exe under Xvfb and checks the rebuilt manifest.
cd "$(dirname "$0")/.."
dir=$(mktemp -d)
cp src/bin/Release/Publish.exe src/bin/Release/OperationPerformanceupdate.xml "$dir"
sed -i 's|<fileList>|<fileList><file name="stale.dll" />|' "$dir/OperationPerformanceupdate.xml"
mkdir -p "$dir/operationFileList/sub"
printf 'hello' > "$dir/operationFileList/a.txt"
echo '[assembly: System.Reflection.AssemblyFileVersion("1.2.3.4")]' > "$dir/kpi.cs"
mcs -target:library -out:"$dir/operationFileList/sub/KPI.exe" "$dir/kpi.cs" > /dev/null

xvfb-run -a bash -c '
  window() { # waits for a window named $1 and prints its id
    for i in $(seq 100); do
      for w in $(xdotool search --name . 2>/dev/null); do
        [ "$(xdotool getwindowname "$w" 2>/dev/null)" = "$1" ] && { echo "$w"; return; }
      done
      sleep 0.2
    done
  }
  click() { w=$(window "$1"); [ -n "$w" ] && xdotool mousemove --window "$w" 5 5 click 1; }
  mono "$0/Publish.exe" & pid=$!
  click 发布 && click OK
  timeout 20 tail --pid=$pid -f /dev/null' "$dir"

passed=0; failed=0
check() { # description, Python expression on the manifest root r that must be true
  if python3 -c 'import sys, xml.etree.ElementTree as E; r = E.parse(sys.argv[1]).getroot(); sys.exit(not eval(sys.argv[2]))' \
      "$dir/OperationPerformanceupdate.xml" "$2" 2>/dev/null; then
    passed=$((passed + 1))
  else
    failed=$((failed + 1)); echo "FAIL: $1"
  fi
}
f='r.find("fileList")'
check "count is 2" 'r.get("count") == "2"'
check "version from KPI.exe" 'r.get("version") == "1.2.3.4"'
check "stale entry gone, files before subfolders" "[e.get('name') for e in $f] == ['a.txt', 'KPI.exe']"
keys="('name', 'virname', 'size', 'version')"
kpisize=$(stat -c %s "$dir/operationFileList/sub/KPI.exe")
check "plain file entry" "[$f[0].get(k) for k in $keys] == ['a.txt', 'a.txt', '5', '']"
check "subfolder entry" "[$f[1].get(k) for k in $keys] == ['KPI.exe', 'sub/KPI.exe', '$kpisize', '1.2.3.4']"
rm -rf "$dir"
echo "publish: $passed passed, $failed failed"
[ $failed -eq 0 ]
