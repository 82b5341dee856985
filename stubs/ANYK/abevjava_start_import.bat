#!/bin/sh
# Stand-in for ANYK's import starter (abevjava_start_import.bat, in the folder the setting
# beallitasok.ANYKUtvonal names): takes in the file it is given by copying it into the import
# folder beside itself, and notes it in import/import.log.
dir="$(dirname "$0")/import"
mkdir -p "$dir" && cp "$1" "$dir/" || exit 1
echo "$(date '+%Y.%m.%d %H:%M:%S') átvéve: $1" >> "$dir/import.log"
