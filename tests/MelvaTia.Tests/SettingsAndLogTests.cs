/*
 * Checks that the XML serializer saves settings and reads them back, devices included, and that
 * the console class hands back written text and logs it. The serializer only rebuilds element
 * names registered in its Types map. The console test captures log events and restores logging in
 * a finally block so that later tests are not affected.
 */
using System.IO;
using System.Linq;
using log4net.Appender;
using MelvaTia.Model;
using MelvaTia.PowerSimLib;
using Xunit;

namespace MelvaTia.Tests
{
    public class SettingsAndLogTests
    {
        [Fact]
        public void SettingsSaveAndLoadWithTheirDevices()
        {
            XmlSerializer serializer = new XmlSerializer();
            serializer.Types["MelvaTiaInfo"] = typeof(MelvaTiaInfo);
            serializer.Types["PowerSimDevice"] = typeof(PowerSimDevice);
            MelvaTiaInfo info = new MelvaTiaInfo() { PortName = "/tmp/ttyPSU", BaudRate = 19200 };
            info.Devices.Add(new PowerSimDevice(1) { Name = "Left" });
            info.Devices.Add(new PowerSimDevice(2) { RatedVoltage = 60, RatedCurrent = 2.5 });
            string file = Path.GetTempFileName();
            try
            {
                serializer.Serialize(file, info);
                MelvaTiaInfo loaded = (MelvaTiaInfo)serializer.DeSerialize(file);
                Assert.Equal("/tmp/ttyPSU", loaded.PortName);
                Assert.Equal(19200, loaded.BaudRate);
                // The second device was given no name, so its default name comes from its address.
                Assert.Equal(new[] { "Left", "Power_2" }, loaded.Devices.Select(d => d.Name));
                Assert.Equal(new[] { 1, 2 }, loaded.Devices.Select(d => d.Address));
                // The first device keeps its default rating of 30 V and 5 A, and the second keeps
                // the 60 V and 2.5 A set on it.
                Assert.Equal(new[] { 30.0, 60.0 }, loaded.Devices.Select(d => d.RatedVoltage));
                Assert.Equal(new[] { 5.0, 2.5 }, loaded.Devices.Select(d => d.RatedCurrent));

                // An element whose type is not registered is dropped.
                serializer.Types.Remove("PowerSimDevice");
                // The file still holds both device elements, but without a registered type they
                // are skipped and the list loads empty.
                Assert.Empty(((MelvaTiaInfo)serializer.DeSerialize(file)).Devices);

                // A DateTime property is written as a value, not followed into its own properties.
                serializer.Types["SamplePoint"] = typeof(SamplePoint);
                SamplePoint point = new SamplePoint() { Time = new System.DateTime(2026, 12, 14, 8, 30, 15), Value = 0.5 };
                serializer.Serialize(file, point);
                // The round trip has to keep the exact time and the value for the two points to
                // compare equal.
                Assert.Equal(point, (SamplePoint)serializer.DeSerialize(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ConsoleGivesBackWhatWasWrittenOnceAndLogsLines()
        {
            MemoryAppender log = Helpers.CaptureLog();
            try
            {
                // This first read empties any text from earlier use, so the checks below see only
                // what this test writes.
                Console.GetString();
                Console.Write("first ");
                Console.WriteLine("second");
                string s = Console.GetString();
                Assert.StartsWith("first ", s);
                // WriteLine puts text ending in ": " in front of its message, while Write adds
                // nothing.
                Assert.EndsWith(": second" + System.Environment.NewLine, s);
                // Reading gives the text only once: a second read right after comes back empty.
                Assert.Equal("", Console.GetString());
                Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "second");
            }
            finally
            {
                Helpers.ResetLog();
            }
        }
    }
}
