using System;
using System.Collections.Generic;
using MelvaTia.PowerSimLib;

namespace MelvaTia.Model
{
    /// <summary>
    /// Settings saved by XmlSerializer: the serial port and the devices behind it. Loaded devices
    /// are added to the list the constructor made.
    /// </summary>
    public class MelvaTiaInfo
    {
        private string portName = "COM1";
        public String PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        private int baudRate = 9600;
        public int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        private List<PowerSimDevice> devices = new List<PowerSimDevice>();
        public List<PowerSimDevice> Devices
        {
            get { return devices; }
            set { devices = value; }
        }
    }
}
