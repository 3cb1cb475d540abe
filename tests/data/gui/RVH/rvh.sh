#!/bin/sh
echo "rvh" > "${TMPDIR:-/tmp}/rvh.installed"
