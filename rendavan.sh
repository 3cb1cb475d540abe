#!/bin/sh
# Starts Rendavan.exe from the install folder (Rendavan's output folder) with the arguments
# given: sets InstallationDir to that folder through RegistryTools and starts SUService when it
# is not running. Build first (dotnet build Rendavan.sln); run as root with the TMPDIR the
# service shares with the program.
INSTALL="$(cd "$(dirname "$0")/Rendavan/bin/Debug" && pwd)/"
export MONO_IOMAP=all
cd "$INSTALL" || exit 1
mono RegistryTools.exe /add /path "HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update" /key InstallationDir /value "$INSTALL" /type sz
LOCK="${TMPDIR:-/tmp}/SUService.lock"
if ! { [ -f "$LOCK" ] && kill -0 "$(cat "$LOCK")" 2>/dev/null; }; then
	# mono-service does not start while a lock file is left from an ended run.
	rm -f "$LOCK"
	mono-service -l:"$LOCK" RendavanService.exe
	for i in 1 2 3 4 5 6 7 8 9 10; do
		[ -S "${TMPDIR:-/tmp}/CoreFxPipe_SUService" ] && break
		sleep 1
	done
fi
exec mono Rendavan.exe "$@"
