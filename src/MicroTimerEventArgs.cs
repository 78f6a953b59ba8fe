/*
 * Carries, for one MicroTimer tick, the stopwatch reading in microseconds that MicroTimer took
 * when that tick's wait ended.
 */
using System;

namespace MelvaTia
{
    public class MicroTimerEventArgs : EventArgs
    {
        private long elapsedMicroseconds;

        public MicroTimerEventArgs(long elapsedMicroseconds)
        {
            this.elapsedMicroseconds = elapsedMicroseconds;
        }

        /// 自 Start 以来的微秒数
        public long ElapsedMicroseconds
        {
            get { return elapsedMicroseconds; }
        }
    }
}
