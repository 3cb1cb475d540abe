#!/bin/sh
echo "rvg" > "${TMPDIR:-/tmp}/rvg.installed"
