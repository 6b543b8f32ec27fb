#!/bin/sh
# Dependency program of the example package: records the arguments it was started with.
echo "setup.sh $*" >> "$(dirname "$0")/setup.out"
