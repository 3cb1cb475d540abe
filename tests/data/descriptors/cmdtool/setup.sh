#!/bin/sh
# CmdTool installer: leaves the marker its DetectInstall rule looks for.
echo "CmdTool 1.2.0 $*" > "${TMPDIR:-/tmp}/cmdtool.installed"
