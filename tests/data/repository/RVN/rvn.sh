#!/bin/sh
echo "rvn" > "${TMPDIR:-/tmp}/rvn.installed"
