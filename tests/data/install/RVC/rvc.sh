#!/bin/sh
echo "rvc" > "${TMPDIR:-/tmp}/rvc.installed"
exit 0
