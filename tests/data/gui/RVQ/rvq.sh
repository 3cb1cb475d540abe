#!/bin/sh
echo "rvq" > "${TMPDIR:-/tmp}/rvq.installed"
