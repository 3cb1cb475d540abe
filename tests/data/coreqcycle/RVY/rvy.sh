#!/bin/sh
echo "rvy" > "${TMPDIR:-/tmp}/rvy.installed"
exit 0
