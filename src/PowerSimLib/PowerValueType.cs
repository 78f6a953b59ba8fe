/*
 * Lists four power value kinds, ISET, VSET, IOUT and VOUT, numbered 0-3.
 */
using System;

namespace MelvaTia.PowerSimLib
{
    [Flags]
    public enum PowerValueType
    {
        ISET = 0,
        VSET = 1,
        IOUT = 2,
        VOUT =3
    }
}
