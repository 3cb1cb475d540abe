#!/bin/sh
echo "rvf" > "${TMPDIR:-/tmp}/rvf.installed"
exit 0
