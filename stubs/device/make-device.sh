#!/bin/sh
# Makes a fresh copy of the sample device (stubs/device/template) at <dest> for the MobileDevice and
# EraseriMobile stand-ins: copies the folder, creates each database from its .sql file with sqlite3,
# and deletes the .sql copies. Use it as DATAERASER_DEVICE=<dest>.
set -eu
if [ $# -ne 1 ]; then
	echo "usage: $0 <dest>" >&2
	exit 2
fi
here=$(cd "$(dirname "$0")" && pwd)
dest=$1
rm -rf "$dest"
mkdir -p "$dest"
cp -R "$here/template/." "$dest/"
find "$dest" -type f -name '*.sql' | while IFS= read -r f; do
	sqlite3 "${f%.sql}" < "$f" > /dev/null
	rm -f "$f"
done
