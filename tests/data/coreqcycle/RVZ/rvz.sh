#!/bin/sh
echo "rvz" > "${TMPDIR:-/tmp}/rvz.installed"
exit 0
