#!/bin/sh
# BiosFlash installer: leaves its marker, then the package asks for a forced reboot.
echo "BiosFlash 1.40 $*" > "${TMPDIR:-/tmp}/biosflash.installed"
