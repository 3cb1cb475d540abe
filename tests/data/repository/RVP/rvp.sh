#!/bin/sh
echo "rvp" > "${TMPDIR:-/tmp}/rvp.installed"
