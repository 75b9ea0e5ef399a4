# Stand-in for kernel32's GetConsoleWindow under Mono: builds libkernel32.so and a Mono config that
# maps that one function to it (Mono's own config maps kernel32.dll to itself). Source it before a
# run: `source stubs/kernel32/setup.sh`.
_k32="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
[ "$_k32/libkernel32.so" -nt "$_k32/kernel32.c" ] || gcc -shared -fPIC -o "$_k32/libkernel32.so" "$_k32/kernel32.c"
sed "s#<dllmap dll=\"i:kernel32.dll\">#&\n\t\t<dllentry dll=\"$_k32/libkernel32.so\" name=\"GetConsoleWindow\" target=\"GetConsoleWindow\"/>#" /etc/mono/config > "$_k32/mono.config"
export MONO_CONFIG="$_k32/mono.config"
export MONO_IOMAP=all
