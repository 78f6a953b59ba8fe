/*
 * Polls one or more power supplies over a serial port as a background task. prepare builds an 8N1
 * port from Info's port name and baud rate, opens it and hands it to Driver. It then stores
 * Driver's IDN reply as the first device's serial number. Each run pass reads every device in
 * turn, and Stop closes the port.
 */
using System;
using System.Reflection;
using System.IO.Ports;
using DevExpress.XtraEditors;
using log4net;
using MelvaTia.Model;

namespace MelvaTia.PowerSimLib
{
    public class PowerSimEngine:BackgroundTask
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private SCPIDriver driver;
        private SerialPort serialPort = new SerialPort();
        private MelvaTiaInfo info = new MelvaTiaInfo();
        public PowerSimEngine()
        {
            this.Interval = 300;//300ms
        }
        public PowerSimEngine(MelvaTiaInfo info)
        {
            this.Interval = 300;//300ms
            this.Info = info;
        }

        public SerialPort SerialPort
        {
            get { return serialPort; }
            set { serialPort = value; }
        }

        public SCPIDriver Driver
        {
            get { return driver; }
            set { driver = value; }
        }


        public MelvaTiaInfo Info
        {
            get { return info; }
            set { info = value; }
        }
        /// <summary>
        /// Requires Driver to be assigned and Info to hold at least one device. Any failure closes
        /// the port, shows a message and returns false without calling base.prepare().
        /// </summary>
        public override bool prepare()
        {
            try
            {
                if (Info != null)
                {
                    this.serialPort = new System.IO.Ports.SerialPort();
                    this.serialPort.PortName = info.PortName;
                    this.serialPort.BaudRate = info.BaudRate;
                    this.serialPort.Parity = System.IO.Ports.Parity.None;
                    this.serialPort.DataBits = 8;
                    this.serialPort.StopBits = System.IO.Ports.StopBits.One;
                }
                // A port just built above is never open, so the else branch is reached only when
                // Info is null and the old port is still open; in that case Driver keeps its
                // current port.
                if (!serialPort.IsOpen)
                {
                    serialPort.Open();
                    this.driver.SerialPort = serialPort;
                }
                else
                {
                    XtraMessageBox.Show(serialPort.PortName + " is Opened");
                }
                // When Info is null this line throws, so prepare shows the error and returns
                // false.
                Info.Devices[0].SerialNumber = driver.IDN();

            }
            catch(Exception e)
            {
                // A port opened above is closed again, so a later prepare can open it.
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }
                XtraMessageBox.Show(e.Message);
                return false;
            }
            return base.prepare();
        }

        public override void Stop()
        {
            base.Stop();
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }
        public override void run()
        {
            // Each device is queried at its own Address through the same Driver.
            foreach (var device in info.Devices)
            {
                try
                {
                    // Outputs are read only when OutPut was set on an earlier pass, because the
                    // status update comes later in this pass.
                    if (device.OutPut)
                    {
                        // A reading counts only if it is zero or more and below the rating. With
                        // RatedCurrent 5.0, a reading of 4.99 is added, while 5.0 or a negative
                        // value is dropped.
                        double res = this.Driver.GetChannelValue(device.IOUT.PowerValueType, device.Address);
                        if (res != -1 && res >= 0 && res<device.RatedCurrent)
                        {
                            device.IOUT.Add(res);
                        }
                        res = this.Driver.GetChannelValue(device.VOUT.PowerValueType, device.Address);
                        if (res != -1 && res >= 0 && res < device.RatedVoltage)
                        {
                            device.VOUT.Add(res);
                        }
                        
                    }
                    // A set point is queried only while its Value is 0, so a nonzero value is read
                    // once and then kept; a real set point of 0 is queried on every pass.
                    if (device.ISET.Value == 0)
                        device.ISET.Value = this.Driver.GetChannelValue(device.ISET.PowerValueType, device.Address);
                    if (device.VSET.Value == 0)
                        device.VSET.Value = this.Driver.GetChannelValue(device.VSET.PowerValueType, device.Address);
                    // GetStatus takes no address, so every device in the pass gets its flags from
                    // the same query.
                    int status = Driver.GetStatus();
                    // 255 means no usable status. As in SCPIDriver.run, bit 1 is the output flag
                    // and bit 2 selects CV over CC, e.g. 0x06 gives output on and CV.
                    if (status != 255)
                    {
                        device.OutPut = ((status & 0x02) == 2 ) ;
                        device.WorkingMode = (status & 0x04) == 4 ? WorkingMode.CV : WorkingMode.CC;
                    }
                    // A row is logged for every device on every pass, whether or not its output is
                    // on.
                    device.SaveDataToCsv();
                }
                catch (Exception e)
                {
                    // One device's error is logged; the other devices are still polled.
                    logger.Error(e);
                }
            }
            // base.run is reached after all devices, including those that threw.
            base.run();
        }
    }
}
