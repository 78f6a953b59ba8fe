/*
 * Describes one power supply: its bus address, name, voltage and current ratings, four value
 * channels, status flags, and a CSV log of the channel values that grows by one row per call.
 * XmlIgnore keeps the serial number, OCP, output and working mode out of XML serialization, so
 * those start at their defaults after loading.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace MelvaTia.PowerSimLib
{
   [Serializable]
   public class PowerSimDevice
    {
        public PowerSimDevice()
        {
        }

        /// <summary>
        /// Only the address is set; the ratings stay at 30 and 5, the mode stays CV and output
        /// stays off.
        /// </summary>
        public PowerSimDevice(int address)
        {
            this.address = address;
        }

        private string name = "";
        public String Name
        {
            get
            {
                // An empty name falls back to "Power_" plus Address, so address 3 gives "Power_3".
                // Because serialization reads this getter, the fallback text is saved as a real
                // name and no longer follows Address after reloading.
                if (name == "")
                    return "Power_" + Address;
                else
                    return name;
            }
            set { name = value; }
        }

        private int address = 1;
        public int Address
        {
            get { return address; }
            set { address = value; }
        }
        private string serialnumber = "00000000";
        [XmlIgnore]
        public String SerialNumber
        {
            get { return serialnumber; }
            set { serialnumber = value; }
        }


        private bool ocp = false;
        [XmlIgnore]
        public bool OCP
        {
            get { return ocp; }
            set { ocp = value; }
        }
        private bool output = false;
        [XmlIgnore]
        public bool OutPut
        {
            get { return output; }
            set { output = value; }
        }
        private WorkingMode workingMode = WorkingMode.CV;
        [XmlIgnore]
        public WorkingMode WorkingMode
        {
            get { return workingMode; }
            set { workingMode = value; }
        }
        /// <summary>
        /// PowerSimEngine.run treats both ratings as exclusive upper bounds for the output readings
        /// it accepts.
        /// </summary>
        private double ratedvoltage = 30.0;
        public double RatedVoltage
        {
            get { return ratedvoltage; }
            set { ratedvoltage = value; }
        }
        private double ratedcurrent = 5.0;

        public double RatedCurrent
        {
            get { return ratedcurrent; }
            set { ratedcurrent = value; }
        }


        /// <summary>
        /// IOUT and VOUT are marked input and receive readings through Add; ISET and VSET are
        /// marked both and have their Value assigned directly.
        /// </summary>
        public Channel IOUT = new Channel()
        {
            PowerValueType = PowerValueType.IOUT,
            Directrion = Directrion.input
        };
        public Channel VOUT = new Channel()
        {
            PowerValueType = PowerValueType.VOUT,
            Directrion= Directrion.input
        };
        public Channel ISET = new Channel()
        {
            PowerValueType = PowerValueType.ISET,
            Directrion=Directrion.both
        };
        public Channel VSET = new Channel()
        {
            PowerValueType = PowerValueType.VSET,
            Directrion= Directrion.both
        };

        /// <summary>
        /// Appends one row per call to the local day's file at StartupPath\Measure\yyyyMMdd.csv,
        /// ending in the device's Address, written with the system ANSI code page. The Measure
        /// folder must already exist. Any I/O error is only written to the console.
        /// </summary>
        public void SaveDataToCsv()
        {
            try
            {
                //打开文件，准备附加，并检测标头
                string path = String.Format("{0}\\Measure\\{1:yyyyMMdd}.csv", System.Windows.Forms.Application.StartupPath, System.DateTime.Now);
                if (System.IO.File.Exists(path))
                {
                    // Each call opens and closes the file, so no handle stays open between polls.
                    System.IO.StreamWriter file = new System.IO.StreamWriter(path, true, Encoding.Default);
                    // The row holds the time with milliseconds, then IOUT, VOUT, ISET, VSET and
                    // Address, e.g. 14:05:09.250,1.2,12,1.5,12,1.
                    file.WriteLine(String.Format("{0},{1},{2},{3},{4},{5}", System.DateTime.Now.ToString("HH:mm:ss.fff"),
                                                                      this.IOUT.Value, this.VOUT.Value, this.ISET.Value, this.VSET.Value, this.Address));
                    file.Close();
                }
                else
                {
                    // When the file does not exist yet, the header row is written first, then
                    // this call's row through the branch above.
                    var file = new System.IO.StreamWriter(path, true, Encoding.Default);
                    file.WriteLine(string.Format("{0},{1},{2},{3},{4},{5}", "Time", "IOUT","VOUT","ISET","VSET","Address"));
                    file.Close();
                    // The recursive call finds the file existing and takes the first branch, so
                    // the recursion goes only one level deep.
                    SaveDataToCsv();
                }
            }
            catch (Exception ex)
            {
                // An error in the recursive call is caught inside that call, so its row is lost
                // but the header already written stays.
                Console.WriteLine("SaveDataToCsv Error,the message is :" + ex.Message);
            }
        }
    }
}
