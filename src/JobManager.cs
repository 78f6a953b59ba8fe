/*
 * Runs registered RealTimeJob instances on a shared millisecond clock driven by one of two timers,
 * picked by MultiCore when Start is called. The single instance is built at type load and returned
 * by GetInstance, and its private constructor wires both timers to their handlers. Jobs are added
 * and removed under a lock on the job list, and each tick walks that list under the same lock. A
 * tick runs every enabled job with a positive Interval that the current Time lands on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using log4net;
using System.Reflection;
using System.Threading;

namespace MelvaTia {
    public class JobManager {
        private ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        [Browsable(false)]
        public ILog Logger { get { return logger; } set { logger = value; } }

        private static JobManager jobManager = new JobManager();
        public static JobManager GetInstance() {
            return jobManager;
        }
        private List<RealTimeJob> jobs = new List<RealTimeJob>();
        public List<RealTimeJob> Jobs { get { return jobs; } set { jobs = value; } }

        private bool running = false;
        public bool Running { get { return running; } set { running = value; } }

        private ulong tick = 0;
        public ulong Tick { get { return tick; } set { tick = value; } }

        public void AddJob(RealTimeJob job) {
            lock (jobs) {
                jobs.Add(job);
            }
        }
        public void RemoveJob(RealTimeJob job) {
            lock (jobs) {
                jobs.Remove(job);
            }
            // Removing the last job stops the timers, and AddJob never restarts them, so Start
            // must be called again.
            if (jobs.Count == 0) {
                Stop();
            }
        }

        MicroTimer multiCoreTimer = new MicroTimer();
        Timer timer = new Timer();

        bool multiCore = true;
        public bool MultiCore { get { return multiCore; } set { multiCore = value; } }

        private long time = 0;
        public long Time { get { return time; } set { time = value; } }
        
        private JobManager() {
            multiCoreTimer.Interval = 1000;
            multiCoreTimer.MicroTimerElapsed += new MicroTimer.MicroTimerElapsedEventHandler(timer_MicroTimerElapsed);

            timer.Period = 1;
            timer.Tick += new EventHandler(timer_Tick);
        }

        private void timer_Tick(object sender, EventArgs e) {
            lock (Jobs) {
                foreach (var job in Jobs) {
                    if (job.Enabled && job.Interval > 0) {
                        // Time moves forward by Period only after the jobs run, so a tick at Time
                        // 0 fires every eligible job. With Period 1 and Interval 5, a job runs at
                        // Time 0, 5 and 10.
                        if (Time % job.Interval == 0) {
                            job.run();
                        }
                    }
                }
            }
            Time += timer.Period;
        }

        public void Start() {
            if (!this.Running) {
                if (MultiCore) {
                    multiCoreTimer.Start();
                }
                else {
                    timer.Start();
                }
                Running = true;
                // The handler is added only when the manager goes from stopped to running, so
                // calling Start again adds no second handler.
                App.Application.Exit += new App.Application.ExitEvent(Application_Exit);
            }
        }
        void Application_Exit(object sender, EventArgs args) {
            Stop();
        }
        public void Stop() {
            if (this.Running) {
                if (MultiCore) {
                    multiCoreTimer.Stop();
                }
                else {
                    timer.Stop();
                }
                // A new delegate for the same method and target compares equal, so this removes
                // the handler that Start added.
                App.Application.Exit -= new App.Application.ExitEvent(Application_Exit);
                Running = false;
            }
        }

        private void timer_MicroTimerElapsed(object sender, MicroTimerEventArgs e) {
            // Errors outside the jobs are logged here, so no exception leaves the timer handler.
            try {
                lock (Jobs) {
                    // Time is whole milliseconds since the micro timer started. A job fires on the
                    // first tick at or past each multiple of its Interval; with Interval 250, a
                    // late tick at 501 ms after one at 499 ms fires. After a restart the first
                    // tick fires only on an exact multiple.
                    long last = time;
                    Time = e.ElapsedMicroseconds / 1000;
                    foreach (var job in Jobs) {
                        if (job.Enabled && job.Interval > 0) {
                            // The right side is the span of milliseconds this tick covers. With
                            // last 499, time 501 and Interval 250, the check is 501 % 250 = 1 < 2,
                            // so the job fires.
                            if (time % job.Interval < (time > last ? time - last : 1)) {
                                // Each job gets its own catch, so a job that throws is logged and
                                // the rest still run.
                                try {
                                    job.run();
                                }
                                catch (Exception err) {
                                    Logger.Error(err);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err) {
                Logger.Error(err);
            }
        }
    }
}
