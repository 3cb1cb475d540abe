#!/bin/sh
echo "$0 installed" >> "${TMPDIR:-/tmp}/supportcenter-install.log"
