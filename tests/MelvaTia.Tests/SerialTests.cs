/*
 * Tests a serial-port driver and engine for a power supply by running them against a linked port,
 * either the simulated supply from Socat.Supply or a bare Socat.Pair whose far end the test
 * answers itself. Each test builds its settings with Info, which places one device at address 1.
 * The two supply tests switch the output on with SwitchOnAtFiveVolts, check the polled samples
 * with AssertSamplesOfTheLoad, and then compare the day's CSV log against what was sampled.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelvaTia.Model;
using MelvaTia.PowerSimLib;
using Xunit;

namespace MelvaTia.Tests
{
    public class SerialTests
    {
        static MelvaTiaInfo Info(string port)
        {
            MelvaTiaInfo info = new MelvaTiaInfo() { PortName = port };
            info.Devices.Add(new PowerSimDevice(1));
            return info;
        }

        // 5 V into the stand-in's 10 ohm load stays under 1 A: CV at 0.5 A.
        static void SwitchOnAtFiveVolts(SCPIDriver driver)
        {
            driver.SetChannelValue(PowerValueType.VSET, 1, 5);
            driver.SetChannelValue(PowerValueType.ISET, 1, 1);
            driver.OutPut(true);
            // The pause lets the polling record samples after the output goes on, so the next
            // checks find data.
            Thread.Sleep(1200);
        }

        // Returns how many samples it drained.
        static int AssertSamplesOfTheLoad(PowerSimDevice device)
        {
            Assert.True(device.OutPut);
            Assert.Equal(WorkingMode.CV, device.WorkingMode);
            // Values hands back the stored samples and empties them, so a second read sees only
            // samples taken since this one.
            List<SamplePoint> iout = device.IOUT.Values;
            Assert.NotEmpty(iout);
            // Every sample must match exactly, so a single reading taken before the output settled
            // would fail the test.
            Assert.All(iout, p => Assert.Equal(0.5, p.Value));
            Assert.All(device.VOUT.Values, p => Assert.Equal(5.0, p.Value));
            return iout.Count;
        }

        [Fact]
        public void DriverConnectsPollsAndDisconnectsOnQuit()
        {
            using (Socat supply = Socat.Supply())
            {
                // The log path is taken before the driver runs, so the rows this run writes go
                // into the file read at the end.
                string csv = Helpers.TodaysCsv();
                MelvaTiaInfo info = Info(supply.Link);
                SCPIDriver driver = new SCPIDriver(info);
                driver.SerialPort.PortName = info.PortName;
                driver.Connect();
                Assert.True(driver.IsOpen);

                SwitchOnAtFiveVolts(driver);
                PowerSimDevice device = info.Devices[0];
                int taken = AssertSamplesOfTheLoad(device);

                driver.OutPut(false);
                Thread.Sleep(600);
                Assert.False(device.OutPut);
                taken += device.IOUT.Values.Count; // drains what came before the output went off
                Thread.Sleep(1100);
                // With the output off, no samples are stored, so the list stays empty over a wait
                // longer than the one that filled it.
                Assert.Empty(device.IOUT.Values);

                App.Application.Quit();
                // Quitting the application has to close the driver's port too, even though the
                // test opened it directly.
                Assert.False(driver.IsOpen);
                string[] lines = File.ReadAllLines(csv);
                Assert.Equal("Time,IOUT,VOUT,ISET,VSET,Address", lines[0]);
                // For example, 5 samples drained in total give 6 lines: the header plus one row
                // per sample.
                Assert.Equal(taken + 1, lines.Length); // a row per valid reading, the first one too
                Assert.All(lines, l => Assert.True(l == lines[0] || l.Contains(",0.5,5,")));
            }
        }

        [Fact]
        public void RepliesInTheWrongLayoutAreRejected()
        {
            Dictionary<string, string> replies = new Dictionary<string, string>()
            {
                { "*IDN?", "fake" }, { "ISET1?", "1.500" }, { "IOUT1?", "1.5" }, { "VSET1?", "5.00" }, { "VOUT1?", "ERR" }, { "STATUS?", "110" },
            };
            using (Socat pair = Socat.Pair())
            using (FileStream device = new FileStream(pair.Link + "-far", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream answer = new FileStream(pair.Link + "-far", FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                // The test plays the device on the far end.
                Task.Run(() =>
                {
                    // Bytes build up until a newline ends a command, and the command without its
                    // newline is the key into replies.
                    StringBuilder command = new StringBuilder();
                    int b;
                    while ((b = device.ReadByte()) >= 0)
                    {
                        command.Append((char)b);
                        string text = command.ToString();
                        if (text.EndsWith("\n"))
                        {
                            command.Clear();
                            byte[] reply = Encoding.ASCII.GetBytes(replies[text.Substring(0, text.Length - 1)] + "\n");
                            answer.Write(reply, 0, reply.Length);
                            answer.Flush();
                        }
                    }
                });
                MelvaTiaInfo info = Info(pair.Link);
                PowerSimEngine engine = new PowerSimEngine(info) { Driver = new SCPIDriver(info) };
                Assert.True(engine.prepare());
                SCPIDriver driver = engine.Driver;

                // Of these replies, only the one for ISET is taken; the others are not in the
                // expected layout, so the reads give -1.
                Assert.Equal(1.5, driver.GetChannelValue(PowerValueType.ISET, 1));
                Assert.Equal(-1, driver.GetChannelValue(PowerValueType.IOUT, 1));
                Assert.Equal(-1, driver.GetChannelValue(PowerValueType.VSET, 1));
                Assert.Equal(-1, driver.GetChannelValue(PowerValueType.VOUT, 1));
                // The expected values fit reading STATUS as three binary digits: 110 gives 6,
                // while a digit 2 or a fourth digit gives 255.
                Assert.Equal(6, driver.GetStatus());
                replies["STATUS?"] = "102";
                Assert.Equal(255, driver.GetStatus());
                replies["STATUS?"] = "1100";
                Assert.Equal(255, driver.GetStatus());
                engine.Stop();
            }
        }

        [Fact]
        public void EngineStartedAsTheWindowStartsItPollsTheSupply()
        {
            using (Socat supply = Socat.Supply())
            {
                string csv = Helpers.TodaysCsv();
                MelvaTiaInfo info = Info(supply.Link);
                SCPIDriver driver = new SCPIDriver(info);
                PowerSimEngine engine = new PowerSimEngine(info) { Driver = driver };
                engine.Start();
                Assert.True(JobManager.GetInstance().Running);
                // The serial number starts with the text the supply reports, so it shows the
                // engine queried the device on start.
                Assert.StartsWith("MelvaTia PowerSupply", info.Devices[0].SerialNumber);

                SwitchOnAtFiveVolts(driver);
                AssertSamplesOfTheLoad(info.Devices[0]);

                engine.Stop();
                Assert.False(engine.SerialPort.IsOpen);
                Assert.False(JobManager.GetInstance().Running);
                // The row ends with the columns in header order: IOUT 0.5, VOUT 5, ISET 1, VSET 5
                // and address 1.
                Assert.Contains(File.ReadAllLines(csv), l => l.EndsWith(",0.5,5,1,5,1"));
            }
        }
    }
}
