#!/bin/sh
echo "rvi" > "${TMPDIR:-/tmp}/rvi.installed"
