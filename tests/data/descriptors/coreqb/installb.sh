#!/bin/sh
echo "PackageB 1.1 $*" > "${TMPDIR:-/tmp}/packageb.installed"
