/*
 * Writes a two-device settings file where MainForm reads it, opens the window and checks one table
 * row per device. It then types a new port, closes the window, and reads the file back to see that
 * the typed port was saved.
 */
using System.IO;
using System.Windows.Forms;
using MelvaTia.Model;
using MelvaTia.PowerSimLib;
using Xunit;

namespace MelvaTia.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void WindowShowsARowPerDeviceAndSavesItsSettingsOnClose()
        {
            XmlSerializer serializer = new XmlSerializer();
            serializer.Types["MelvaTiaInfo"] = typeof(MelvaTiaInfo);
            serializer.Types["PowerSimDevice"] = typeof(PowerSimDevice);
            MelvaTiaInfo info = new MelvaTiaInfo();
            info.Devices.Add(new PowerSimDevice(1) { Name = "Left" });
            info.Devices.Add(new PowerSimDevice(2));
            string file = Path.Combine(Application.StartupPath, "MelvaTia.xml");
            // This overwrites the settings file the form reads at that path; the finally block
            // deletes it.
            serializer.Serialize(file, info);
            try
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Application.DoEvents();
                    ListView rows = (ListView)form.Controls.Find("devicesView", true)[0];
                    Assert.Equal(2, rows.Items.Count);
                    // The second device has no Name set, and its row shows Power_2.
                    Assert.Equal(new[] { "Left", "Power_2" }, new[] { rows.Items[0].Text, rows.Items[1].Text });
                    // Setting Text goes through the box's binding into info, which is what the
                    // closing save writes.
                    form.Controls.Find("portBox", true)[0].Text = "/tmp/ttyOther";
                    form.Close();
                }
                MelvaTiaInfo saved = (MelvaTiaInfo)serializer.DeSerialize(file);
                Assert.Equal("/tmp/ttyOther", saved.PortName);
                Assert.Equal(2, saved.Devices.Count);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
