#!/bin/sh
echo "rvs" > "${TMPDIR:-/tmp}/rvs.installed"
