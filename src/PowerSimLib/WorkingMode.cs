/*
 * Lists two working modes, CC as 0 and CV as 1, marked as flags.
 */
using System;

namespace MelvaTia.PowerSimLib
{
    [Flags]
    public enum WorkingMode
    {
        CC =0,
        CV =1
    }
}
