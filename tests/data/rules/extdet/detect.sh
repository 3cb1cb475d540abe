#!/bin/sh
# Exits 0 when the marker file the test writes is there.
test -f "${TMPDIR:-/tmp}/ruleextdet.found"
