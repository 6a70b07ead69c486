#!/usr/bin/env bash
# The start: builds the uninstaller and the stand-ins, lays out an installed copy in a temporary
# folder, starts the agent stand-in, runs the uninstaller against the copy, then stops the agent.
set -e
cd "$(dirname "$0")/.."
dotnet build src -o build -nologo -v q
gcc -shared -fPIC -o build/libshell32.so stubs/shell32.c
copy=$(mktemp -d /tmp/brilalix.XXXXXX)
install=$copy/install data=$copy/data desktop=$copy/public/Desktop
reg=$copy/registry/LocalMachine/software
entry="$reg/microsoft/windows/currentversion/uninstall/brilalix runtime"
mkdir -p "$install" "$data/Android" "$desktop" "$reg/brilalix" "$entry"
mcs -out:"$install/HD-Quit.exe" stubs/HD-Quit.cs
mcs -out:"$copy/HD-Agent.exe" stubs/HD-Agent.cs
for f in kernel.elf root.fs prebundled.fs initrd.img; do : > "$data/Android/$f"; done
for f in "BrilaLix Library" "Start BrilaLix"; do : > "$desktop/$f.lnk"; done
port=$((20000 + RANDOM % 20000))
# Mono keeps each registry key as a folder with its values in values.xml.
value() { echo "<value name=\"$1\" type=\"$2\">$3</value>"; }
echo "<values>$(value InstallDir string "$install") $(value DataDir string "$data") \
$(value InstallType string full) $(value AgentServerPort int $port)</values>" > "$reg/brilalix/values.xml"
echo "<values>$(value DisplayName string "BrilaLix Runtime")</values>" > "$entry/values.xml"
export MONO_REGISTRY_PATH=$copy/registry PUBLIC=$copy/public MONO_IOMAP=all
mono "$copy/HD-Agent.exe" $port & agent=$!
x=; [ -n "$DISPLAY" ] || x="xvfb-run -a"
$x mono build/HD-RuntimeUninstaller.exe && status=0 || status=$?
kill $agent
echo "Uninstaller exited with $status. Installed copy: $copy"
exit $status
