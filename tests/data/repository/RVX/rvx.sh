#!/bin/sh
echo "rvx" > "${TMPDIR:-/tmp}/rvx.installed"
