/*
 * Runs jobs on the one JobManager instance that every test shares and counts how often they run.
 * CountingTask counts its runs, can take time on each, and can refuse to prepare; ThrowingJob
 * fails on every run. Each test removes or stops its jobs again, because the manager stops when
 * its last job goes.
 */
using System;
using System.Threading;
using log4net.Appender;
using log4net.Core;
using Xunit;

namespace MelvaTia.Tests
{
    public class SchedulingTests
    {
        class CountingTask : BackgroundTask
        {
            public int Runs;
            public int Busy; // milliseconds each run takes
            public bool Ready = true;
            public override bool prepare() { return Ready; }
            public override void run() { Runs++; Thread.Sleep(Busy); }
        }

        class ThrowingJob : RealTimeJob
        {
            public override void run() { throw new InvalidOperationException("job failed"); }
        }

        JobManager manager = JobManager.GetInstance();

        [Theory]
        [InlineData(true)]  // MicroTimer
        [InlineData(false)] // Timer
        public void StartedTaskRunsAtItsIntervalUntilStopped(bool multiCore)
        {
            manager.MultiCore = multiCore;
            CountingTask task = new CountingTask() { Interval = 50 };
            try
            {
                task.Start();
                Thread.Sleep(1000);
                task.Stop();
                Assert.False(manager.Running);
                int runs = task.Runs;
                // 1000 ms at a 50 ms Interval gives 20 runs; the range leaves room for start-up
                // and one tick either side.
                Assert.InRange(runs, 10, 21);
                Thread.Sleep(300);
                // The count stays the same over the next 300 ms, so no tick runs the removed job.
                Assert.Equal(runs, task.Runs);
            }
            finally
            {
                // MultiCore is set back to true so the later tests use the same manager setting.
                manager.MultiCore = true;
            }
        }

        [Fact]
        public void JobRunsOnceAnIntervalWhenAnotherJobMakesTheTicksLate()
        {
            // The slow job takes 7 ms on each 1 ms tick, so ticks fall behind; the 50 ms job must
            // still run about 20 times, not once for each caught-up tick.
            CountingTask slow = new CountingTask() { Interval = 1, Busy = 7 };
            CountingTask task = new CountingTask() { Interval = 50 };
            try
            {
                manager.AddJob(slow);
                manager.AddJob(task);
                manager.Start();
                Thread.Sleep(1000);
            }
            finally
            {
                manager.RemoveJob(slow);
                manager.RemoveJob(task);
            }
            Assert.InRange(task.Runs, 10, 21);
        }

        [Fact]
        public void QuitStopsARunningJobManager()
        {
            CountingTask task = new CountingTask() { Interval = 50 };
            task.Start();
            Assert.True(manager.Running);
            App.Application.Quit();
            // Quit raises Exit, which has to stop the manager before the task is removed.
            Assert.False(manager.Running);
            task.Stop();
        }

        [Fact]
        public void FailingJobIsLoggedAndTheNextJobOnTheTickStillRuns()
        {
            MemoryAppender log = Helpers.CaptureLog();
            ThrowingJob failing = new ThrowingJob() { Interval = 50 };
            CountingTask next = new CountingTask() { Interval = 50 };
            try
            {
                manager.AddJob(failing);
                manager.AddJob(next);
                manager.Start();
                Thread.Sleep(500);
            }
            finally
            {
                manager.RemoveJob(failing);
                manager.RemoveJob(next);
                Helpers.ResetLog();
            }
            Assert.True(next.Runs > 0);
            // The failure is logged at Error level, and its message object is the thrown exception
            // itself.
            Assert.Contains(log.GetEvents(), e => e.Level == Level.Error && e.MessageObject is InvalidOperationException);
        }

        [Fact]
        public void TaskThatIsNotReadyNeverJoins()
        {
            CountingTask task = new CountingTask() { Interval = 50, Ready = false };
            task.Start();
            // prepare returned false, so Start neither added the job nor started the manager.
            Assert.DoesNotContain(task, manager.Jobs);
            Assert.False(manager.Running);
        }
    }
}
