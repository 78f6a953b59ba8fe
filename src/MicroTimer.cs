using System.Threading;

namespace MelvaTia
{
    /// <summary>
    /// Raises MicroTimerElapsed every Interval microseconds on its own thread. The thread waits for
    /// each tick without sleeping past it, so it keeps one core busy while it runs.
    /// </summary>
    public class MicroTimer
    {
        public delegate void MicroTimerElapsedEventHandler(object sender, MicroTimerEventArgs e);

        public event MicroTimerElapsedEventHandler MicroTimerElapsed;

        private long interval = 1000;
        public long Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        // The running thread; Stop clears it and that thread then leaves its loop.
        private volatile Thread thread;

        public void Start()
        {
            thread = new Thread(NotificationTimer);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            Thread old = thread;
            thread = null;
            if (old != null && old != Thread.CurrentThread)
            {
                old.Join();
            }
        }

        void NotificationTimer()
        {
            MicroStopwatch watch = new MicroStopwatch();
            watch.Start();
            long next = 0;
            while (thread == Thread.CurrentThread)
            {
                next += interval;
                long elapsed;
                while ((elapsed = watch.ElapsedMicroseconds) < next)
                {
                    Thread.Yield();
                }
                MicroTimerElapsedEventHandler handler = MicroTimerElapsed;
                if (handler != null)
                {
                    handler(this, new MicroTimerEventArgs(elapsed));
                }
                // After a late tick the next one is the next whole Interval after now, with no
                // burst of catch-up ticks.
                elapsed = watch.ElapsedMicroseconds;
                if (elapsed >= next + interval)
                {
                    next = elapsed / interval * interval;
                }
            }
        }
    }
}
