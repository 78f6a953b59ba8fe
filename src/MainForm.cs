/*
 * Builds the main window around one MelvaTiaInfo, which is read from MelvaTia.xml in the program's
 * folder, or made with a single device at address 1 when that file is absent, and written back
 * when the window closes. PowerSimEngine and SCPIDriver are both built over that same info, and
 * the engine is handed the driver. The Set and Output buttons call the driver directly. A 500 ms
 * WinForms timer redraws the device table, the sample list and the log from info and Console on
 * the window's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MelvaTia.Model;
using MelvaTia.PowerSimLib;

namespace MelvaTia
{
    /// <summary>
    /// Main window: loads the settings, connects the supply through PowerSimEngine (on JobManager)
    /// or through SCPIDriver's own thread, and shows the devices, samples and the message log.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// StartupPath is the folder of the running executable, so the settings file does not
        /// depend on the working directory.
        /// </summary>
        string settingsFile = Path.Combine(Application.StartupPath, "MelvaTia.xml");
        XmlSerializer serializer = new XmlSerializer();
        MelvaTiaInfo info;
        SCPIDriver driver;
        PowerSimEngine engine;

        TextBox portBox = new TextBox() { Name = "portBox" };
        TextBox baudBox = new TextBox() { Width = 60 };
        Button connectButton = new Button() { Text = "Connect", AutoSize = true };
        Button driverButton = new Button() { Text = "Connect (driver)", AutoSize = true };
        Button disconnectButton = new Button() { Text = "Disconnect", AutoSize = true, Enabled = false };
        TextBox vsetBox = new TextBox() { Width = 60 };
        TextBox isetBox = new TextBox() { Width = 60 };
        Button setButton = new Button() { Text = "Set", AutoSize = true };
        Button onButton = new Button() { Text = "Output On", AutoSize = true };
        Button offButton = new Button() { Text = "Output Off", AutoSize = true };
        ListView devicesView = new ListView() { Name = "devicesView", View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false, Dock = DockStyle.Top, Height = 120 };
        TextBox logBox = new TextBox() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        ListBox samplesList = new ListBox() { Dock = DockStyle.Right, Width = 320 };
        System.Windows.Forms.Timer refreshTimer = new System.Windows.Forms.Timer() { Interval = 500 };

        public MainForm()
        {
            // Both names are registered before the file is read here and before it is written in
            // MainForm_FormClosing; the test registers the same pair to write a file this
            // constructor reads.
            serializer.Types["MelvaTiaInfo"] = typeof(MelvaTiaInfo);
            serializer.Types["PowerSimDevice"] = typeof(PowerSimDevice);
            if (File.Exists(settingsFile))
            {
                info = (MelvaTiaInfo)serializer.DeSerialize(settingsFile);
            }
            else
            {
                info = new MelvaTiaInfo();
                info.Devices.Add(new PowerSimDevice(1));
            }
            driver = new SCPIDriver(info);
            engine = new PowerSimEngine(info);
            engine.Driver = driver;
            // PowerSimDevice.SaveDataToCsv writes here and does not make the folder.
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Measure"));

            Text = "MelvaTia";
            Width = 1000;
            Height = 600;
            // OnPropertyChanged writes each change of the box into info at once, so a port typed
            // just before closing is saved; MelvaTiaInfo has no change events, so later changes to
            // info do not refresh the box.
            portBox.DataBindings.Add("Text", info, "PortName", true, DataSourceUpdateMode.OnPropertyChanged);
            baudBox.DataBindings.Add("Text", info, "BaudRate", true, DataSourceUpdateMode.OnPropertyChanged);
            FlowLayoutPanel toolbar = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            toolbar.Controls.AddRange(new Control[] {
                new Label() { Text = "Port", AutoSize = true }, portBox,
                new Label() { Text = "Baud", AutoSize = true }, baudBox,
                connectButton, driverButton, disconnectButton,
                new Label() { Text = "VSET", AutoSize = true }, vsetBox,
                new Label() { Text = "ISET", AutoSize = true }, isetBox,
                setButton, onButton, offButton });
            // These ten headers match, in order, the ten cells RefreshView builds for each device.
            foreach (string column in new string[] { "Name", "Address", "Serial number", "Output", "Mode", "OCP", "IOUT", "VOUT", "ISET", "VSET" })
            {
                devicesView.Columns.Add(column, 90);
            }
            // Docking is laid out from the last control added to the first: toolbar takes the top,
            // devicesView the band under it, samplesList the right edge, and logBox, added first,
            // fills what is left.
            Controls.Add(logBox);
            Controls.Add(samplesList);
            Controls.Add(devicesView);
            Controls.Add(toolbar);

            connectButton.Click += ConnectEngine;
            driverButton.Click += ConnectDriver;
            disconnectButton.Click += Disconnect;
            setButton.Click += SetValues;
            onButton.Click += (s, e) => driver.OutPut(true);
            offButton.Click += (s, e) => driver.OutPut(false);
            refreshTimer.Tick += RefreshView;
            FormClosing += MainForm_FormClosing;

            // One refresh before the timer starts fills the rows, so row 0 can be selected for
            // SetValues.
            RefreshView(this, EventArgs.Empty);
            if (devicesView.Items.Count > 0)
            {
                devicesView.Items[0].Selected = true;
            }
            refreshTimer.Start();
        }

        void SetConnected(bool connected)
        {
            connectButton.Enabled = driverButton.Enabled = !connected;
            disconnectButton.Enabled = connected;
        }

        // 通过 JobManager 上的 PowerSimEngine 连接
        void ConnectEngine(object sender, EventArgs e)
        {
            engine.Start();
            // The buttons follow whether the engine's port ended up open, not just whether Start
            // returned.
            SetConnected(engine.SerialPort.IsOpen);
        }

        // 通过 SCPIDriver 自己的读取线程连接
        void ConnectDriver(object sender, EventArgs e)
        {
            // The bound boxes only update info, so the typed name and baud rate are copied to the
            // driver's port here, just before Connect.
            driver.SerialPort.PortName = info.PortName;
            driver.SerialPort.BaudRate = info.BaudRate;
            driver.Connect();
            SetConnected(driver.IsOpen);
        }

        // After a driver connect the engine may hold the same port, so the driver goes first.
        void Disconnect(object sender, EventArgs e)
        {
            if (driver.Running)
            {
                driver.DisConnect();
            }
            engine.Stop();
            SetConnected(false);
        }

        void SetValues(object sender, EventArgs e)
        {
            if (devicesView.SelectedIndices.Count == 0)
            {
                return;
            }
            // Row i was built from info.Devices[i], so the selected index is also the device
            // index.
            PowerSimDevice device = info.Devices[devicesView.SelectedIndices[0]];
            double vset, iset;
            // Both values are checked before either is sent, so a bad ISET also keeps VSET from
            // being set; parsing follows the current culture.
            if (!double.TryParse(vsetBox.Text, out vset) || !double.TryParse(isetBox.Text, out iset))
            {
                // This goes to the same Console whose text RefreshView appends to logBox.
                Console.WriteLine("VSET and ISET must be numbers: '" + vsetBox.Text + "', '" + isetBox.Text + "'");
                return;
            }
            // The device keeps what SetChannelValue returns, not the typed number.
            device.VSET.Value = driver.SetChannelValue(PowerValueType.VSET, device.Address, vset);
            device.ISET.Value = driver.SetChannelValue(PowerValueType.ISET, device.Address, iset);
        }

        void RefreshView(object sender, EventArgs e)
        {
            List<KeyValuePair<DateTime, string>> points = new List<KeyValuePair<DateTime, string>>();
            for (int i = 0; i < info.Devices.Count; i++)
            {
                PowerSimDevice d = info.Devices[i];
                // Currents show three decimals, voltages two with at least two integer digits: 1.5
                // A gives 1.500, 5 V gives 05.00.
                string[] cells = { d.Name, d.Address.ToString(), d.SerialNumber, d.OutPut ? "On" : "Off", d.WorkingMode.ToString(), d.OCP ? "OCP" : "-",
                                   d.IOUT.Value.ToString("0.000"), d.VOUT.Value.ToString("00.00"), d.ISET.Value.ToString("0.000"), d.VSET.Value.ToString("00.00") };
                // A device without a row gets a new one; existing rows are rewritten cell by cell,
                // so the selection stays.
                if (devicesView.Items.Count <= i)
                {
                    devicesView.Items.Add(new ListViewItem(cells));
                }
                else
                {
                    for (int c = 0; c < cells.Length; c++)
                    {
                        // SubItems[0] is the item's own Text, so cell 0 (Name) is what the row's
                        // Text shows.
                        devicesView.Items[i].SubItems[c].Text = cells[c];
                    }
                }
                foreach (SamplePoint p in d.IOUT.Values)
                {
                    points.Add(new KeyValuePair<DateTime, string>(p.Time, d.Name + " IOUT " + p.Value.ToString("0.000")));
                }
                foreach (SamplePoint p in d.VOUT.Values)
                {
                    points.Add(new KeyValuePair<DateTime, string>(p.Time, d.Name + " VOUT " + p.Value.ToString("00.00")));
                }
            }
            // Sorting by time interleaves the IOUT and VOUT samples of every device.
            points.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (KeyValuePair<DateTime, string> p in points)
            {
                samplesList.Items.Add(p.Key.ToString("HH:mm:ss.fff") + "  " + p.Value);
            }
            if (points.Count > 0)
            {
                samplesList.TopIndex = samplesList.Items.Count - 1;
            }
            // Runs each tick; whatever Console.GetString returns is appended to the log box.
            logBox.AppendText(Console.GetString());
        }

        void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer stops first so no refresh runs while the connections close and the file is
            // written.
            refreshTimer.Stop();
            Disconnect(sender, e);
            serializer.Serialize(settingsFile, info);
        }
    }
}
