#!/bin/sh
echo "rvl" > "${TMPDIR:-/tmp}/rvl.installed"
