#!/bin/sh
echo "rvb" > "${TMPDIR:-/tmp}/rvb.installed"
