using System.Diagnostics;

namespace MelvaTia
{
    /// <summary>
    /// A Stopwatch that also gives the elapsed time in microseconds.
    /// </summary>
    public class MicroStopwatch : Stopwatch
    {
        readonly double microSecPerTick = 1000000D / Stopwatch.Frequency;

        public long ElapsedMicroseconds
        {
            get { return (long)(ElapsedTicks * microSecPerTick); }
        }
    }
}
