#!/bin/sh
# Stand-in for the host's print program BwVBPrt.exe, which 001 ElviRio starts for its PRT output
# as "BwVBPrt.exe <spool>,<report id>,<type>,0,<orientation>,<copies>". There is no printer: it
# writes a line with its arguments and then the spool file's records to <spool>.printed.
spool=${1%%,*}
{
    echo "BwVBPrt $*"
    cat "$spool"
} > "$spool.printed"
