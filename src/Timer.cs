/*
 * Raises Tick on a background thread at steps of Period milliseconds counted from Start, sleeping
 * until each step is due. Stop clears the thread field that the loop compares against, then waits
 * for the loop to end.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace MelvaTia
{
    /// <summary>
    /// Raises Tick every Period milliseconds on its own thread.
    /// </summary>
    public class Timer
    {
        public event EventHandler Tick;

        private int period = 1;
        public int Period
        {
            get { return period; }
            set { period = value; }
        }

        // The running thread; Stop clears it and that thread then leaves its loop.
        private volatile Thread thread;

        public void Start()
        {
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            Thread old = thread;
            thread = null;
            // A Tick handler that calls Stop runs on the timer thread, which cannot Join itself.
            if (old != null && old != Thread.CurrentThread)
            {
                old.Join();
            }
        }

        void Run()
        {
            Stopwatch watch = Stopwatch.StartNew();
            long next = 0;
            while (thread == Thread.CurrentThread)
            {
                next += period;
                long wait = next - watch.ElapsedMilliseconds;
                // Late ticks are not dropped: with Period 1 and a 7 ms handler, next trails the
                // clock and the missed ticks fire back to back.
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                }
                EventHandler handler = Tick;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }
}
