using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

// JobManager and the Console buffer are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelvaTia.Tests
{
    /// A socat pty at Link whose far end is the stand-in supply or another pty (Link + "-far").
    sealed class Socat : IDisposable
    {
        public readonly string Link = "/tmp/ttyPSU-" + Guid.NewGuid().ToString("N");
        readonly Process process;

        public static Socat Supply()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            return new Socat("EXEC:\"mono " + Path.Combine(root, "stubs/PowerSupply/bin/Debug/net48/PowerSupply.exe") + "\"");
        }

        public static Socat Pair()
        {
            return new Socat(null);
        }

        Socat(string farEnd)
        {
            process = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Link + " " + (farEnd ?? "pty,raw,echo=0,link=" + Link + "-far")) { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists(Link); i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(1000); // lets mono start the stand-in
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(Link);
            File.Delete(Link + "-far");
        }
    }

    static class Helpers
    {
        /// Today's CSV under StartupPath/Measure, removed so the test sees it made anew.
        public static string TodaysCsv()
        {
            string folder = Path.Combine(System.Windows.Forms.Application.StartupPath, "Measure");
            Directory.CreateDirectory(folder);
            string csv = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".csv");
            File.Delete(csv);
            return csv;
        }

        /// Collects what the program logs through log4net until the repository is reset.
        public static MemoryAppender CaptureLog()
        {
            MemoryAppender appender = new MemoryAppender();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(JobManager).Assembly), appender);
            return appender;
        }

        public static void ResetLog()
        {
            LogManager.GetRepository(typeof(JobManager).Assembly).ResetConfiguration();
        }
    }
}
