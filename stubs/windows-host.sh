#!/bin/sh
# Stand-in for what Windows gives the code: builds stubs/winhost.c into a preloaded library (serial modem lines on
# pseudo-terminals, loopback connect retried), puts stubs/cmd.exe on PATH, then runs the command given.
dir=$(cd "$(dirname "$0")" && pwd)
lib=$dir/.build/winhost.so
if [ ! -f "$lib" ] || [ "$dir/winhost.c" -nt "$lib" ]; then
	mkdir -p "$dir/.build" && gcc -shared -fPIC -O2 -o "$lib.$$" "$dir/winhost.c" -ldl && mv "$lib.$$" "$lib" || exit 1
fi
export LD_PRELOAD="$lib${LD_PRELOAD:+:$LD_PRELOAD}" PATH="$dir:$PATH"
exec "$@"
