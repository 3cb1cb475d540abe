#!/bin/sh
echo "rve" > "${TMPDIR:-/tmp}/rve.installed"
exit 3
