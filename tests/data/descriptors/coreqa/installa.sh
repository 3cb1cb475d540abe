#!/bin/sh
echo "PackageA 2.0 $*" > "${TMPDIR:-/tmp}/packagea.installed"
