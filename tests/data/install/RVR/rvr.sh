#!/bin/sh
echo "rvr" > "${TMPDIR:-/tmp}/rvr.installed"
exit 0
