# Sourced by build.sh and start.sh: where the stand-ins are found at run time.
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export LD_LIBRARY_PATH=$here/out/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export PATH=$here/stubs/bin:$PATH
export MONO_IOMAP=all
