#!/bin/sh
echo "rva" > "${TMPDIR:-/tmp}/rva.installed"
