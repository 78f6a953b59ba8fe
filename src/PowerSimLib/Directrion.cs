/*
 * Enumerates signal direction values: input, output or both, as flags.
 */
using System;

namespace MelvaTia.PowerSimLib
{
    [Flags]    //定义为可以进行位运算的标志
    public enum Directrion
    {
        input =  0,
        output =  1,
        both =  2,
    }
}
