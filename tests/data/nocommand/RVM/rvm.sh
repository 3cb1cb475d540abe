#!/bin/sh
echo "rvm" > "${TMPDIR:-/tmp}/rvm.installed"
exit 0
