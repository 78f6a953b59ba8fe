/*
 * Drives power-supply devices over a serial port using short ASCII commands that end in a newline.
 * SendCommand writes a command and then waits for serialPort_DataReceived, which runs on the
 * port's event thread, to leave the reply in a shared string. Connect opens the port and seeds
 * each device's set-points from the hardware. It then starts a background thread that polls status
 * about every 500 ms and, while output is on, polls current and voltage into each device's
 * channels. DisConnect stops that thread before it closes the port, and it is also hooked to
 * application exit.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using MelvaTia.Model;
using MelvaTia.Utils;
using Console = MelvaTia.Console;
using Application = MelvaTia.App.Application;
using DevExpress.XtraEditors;

namespace MelvaTia.PowerSimLib
{
    /// 面向设备的类
    /// 具有发送命令和接收数据功能，可作为面向设备相关类使用
    public class SCPIDriver
    { 
        #region 成员变量
        // 创建秒表计数器
        MicroStopwatch watch = new MicroStopwatch();
        /// <summary>
        /// Duration in ms of the last polling pass, stored after each pass.
        /// </summary>
        private int elapsedMilliseconds;
        /// <summary>
        /// Target period in ms of one polling pass; the loop sleeps for whatever part of it the
        /// pass did not use.
        /// </summary>
        int interval = 500; // 读取数据的间隔

        Thread thread;
        private bool running;
        /// <summary>
        /// Serializes SendCommand, so only one command and reply exchange uses the port and
        /// DataReceivedStr at a time.
        /// </summary>
        private object sync = new object();
        /// <summary>
        /// Mailbox between the receive handler, which writes it, and SendCommand, which reads and
        /// clears it; an empty string means no reply has arrived yet.
        /// </summary>
        String DataReceivedStr = "";
        private ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private MelvaTiaInfo info = new MelvaTiaInfo();

        /// <summary>
        /// Created up front so SerialPort is never null before a port is assigned.
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        #endregion


        #region 构造函数
        public SCPIDriver()
        {

        }
        /// 构造函数，根据信息创建面向设备的类
        /// 设备信息类
        public SCPIDriver(MelvaTiaInfo info)
        {
            this.Info = info;
        }
        #endregion


        #region 属性
        // 是否正在接收数据时候，便于速度更快的关闭
        bool listening = false;
        public bool Listening
        {
            get { return listening; }
            set { listening = value; }
        }
        // 是否正在关闭串口，执行关闭操作时候，便于速度更快的关闭
        bool closing = false;
        public bool Closing
        {
            get { return closing; }
            set { closing = value; }
        }

        public ILog Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        // 设备信息类
        public MelvaTiaInfo Info
        {
            get { return info; }
            set { info = value; }
        }

        public Thread Thread { get { return thread; } }

        /// 串口连接状态
        ///成功：True
        ///失败：False
        public bool IsOpen
        {
            get
            {
                // Only the port's own state counts; a running poll thread does not make this true.
                if (serialPort != null)
                    return serialPort.IsOpen;
                return false;
            }
        }
        /// 串口
        public SerialPort SerialPort
        {
            get { return serialPort; }
            set
            {
                serialPort = value;
                // A port handed in has its replies read by this driver, once.
                serialPort.DataReceived -= serialPort_DataReceived;
                serialPort.DataReceived += serialPort_DataReceived;
            }
        }
        #endregion

        #region 方法

        /// 连接设备
        public void Connect()
        {
            try
            {
                // 处理数据接收的事件
                SerialPort.DataReceived -= serialPort_DataReceived;
                // Removing the handler before adding it keeps exactly one subscription, even when
                // Connect runs again or the SerialPort setter has already attached it.
                SerialPort.DataReceived += serialPort_DataReceived;
                // A port that is already open is reused as it is.
                if (SerialPort != null && !SerialPort.IsOpen)
                {
                    // 打开串口。
                    SerialPort.Open();
                }
                // prepare runs on the caller's thread before polling starts. Running is set before
                // Start, so the loop's first check already sees true.
                if (IsOpen)
                {
                    /*---实时电压电流处理---begin---从设备获取当前电压电流并设置---*/
                    prepare();
                    thread = new Thread(readRealValueOfChannel);
                    Running = true;
                    thread.Start();

                    //程序关闭的时候，也进行关闭串口
                    Application.Exit += Application_Exit;
                    /*---从设备获取当前电压电流并设置---end---*/
                }
            }
            catch (Exception e)
            {

                // Failures while opening or seeding are shown in a message box rather than thrown;
                // callers can only tell the outcome from IsOpen.
                XtraMessageBox.Show(e.Message);
            }

        }

        /// 断开设备连接
        public void DisConnect()
        {
            try
            {

                if (IsOpen)
                {
                    /*---实时电压电流处理---begin---从设备获取当前电压电流并设置---*/
                    //读取值线程停止
                    Running = false;
                    //取消程序关闭时的断开处理
                    Application.Exit -= Application_Exit;

                    // The 200 ms pause lets the loop finish its pass and see Running false. If the
                    // thread is still alive after it, the thread is aborted, since one pass plus
                    // its sleep can last about 500 ms.
                    Thread.Sleep(200);

                    //退出读取值线程
                    if (thread != null && thread.IsAlive)
                    {
                        thread.Abort();
                    }
                    /*---从设备获取当前电压电流并设置---end---*/

                }
                //取消接收数据事件
                SerialPort.DataReceived -= serialPort_DataReceived;
                // The handler is detached before closing, so no further receive events reach this
                // driver.
                if (SerialPort != null && SerialPort.IsOpen)
                {
                    // 关闭串口。
                    SerialPort.Close();
                }
            }
            catch (Exception e)
            {

                XtraMessageBox.Show(e.Message);
            }
        }

        /// 读通道值时候线程工作状态
        public bool Running
        {
            get { return running; }
            set { running = value; }
        }

        /// 线程执行的函数，按间隔循环读取设备状态和数据
        protected void readRealValueOfChannel()
        {
            try
            {

                // Running is checked only between passes, so a stop takes effect after the current
                // pass and its sleep.
                while (Running)
                {
                    watch.Reset();
                    watch.Start();

                    try
                    {
                        // A failed pass is swallowed so that polling goes on with the next pass.
                        run();
                    }
                    catch
                    {
                    }
                    watch.Stop();
                    elapsedMilliseconds = (int)watch.ElapsedMilliseconds;

                    // For example, a pass of 120 ms gives a 380 ms sleep. A pass of 495 ms or
                    // longer leaves 5 ms or less, so the next pass starts at once.
                    int ms = (int)(interval - watch.ElapsedMilliseconds);
                    // 在关闭的时候尽快关闭线程
                    if (ms > 5)
                    {
                        Thread.Sleep(ms);
                    }
                }

            }
            catch
            {

            }
        }


        /// <summary>
        /// Seeds each device's ISET and VSET, both Value and SetValue, from the hardware, using the
        /// device Address as the channel number. A failed read returns -1, which is assigned as it
        /// is.
        /// </summary>
        void prepare()
        {
            foreach (PowerSimDevice device in info.Devices)
            {
                // 设置值
                device.ISET.Value = device.ISET.SetValue = GetChannelValue(device.ISET.PowerValueType, device.Address);
                device.VSET.SetValue = device.VSET.Value = GetChannelValue(device.VSET.PowerValueType, device.Address);
            }
        }


        public void run()
        {
            try
            {
                // STATUS? carries no address, so each device in this loop gets the reply of its
                // own separate query to the port.
                foreach (PowerSimDevice device in info.Devices)
                {
                    int status = GetStatus();
                    // 255 marks a missing or bad status reply; the flags then keep their previous
                    // values. For example, the reply "101" gives 5: bit 0 sets OCP to true, bit 1
                    // sets output off, bit 2 selects CV.
                    if (status != 255)
                    {
                        device.OCP = (status & 0x01) == 0x01;
                        device.OutPut = (status & 0x02) == 0x02;
                        device.WorkingMode = (status & 0x04) == 0x04 ? WorkingMode.CV : WorkingMode.CC;
                    }
                    // With output off, no current or voltage is read or stored.
                    if (device.OutPut)
                    {
                        // 得到电压和电流，在输出打开的情况下
                        double i = GetChannelValue(device.IOUT.PowerValueType, device.Address);
                        double v = GetChannelValue(device.VOUT.PowerValueType, device.Address);
                        // Only readings between 0 and the rated limit are stored; the -1 that a
                        // failed or malformed read returns fails this check.
                        if (i >= 0 && i <= device.RatedCurrent && v >= 0 && v <= device.RatedVoltage)
                        {
                            device.IOUT.Add(i);
                            device.VOUT.Add(v);

                            // The CSV is written only after an accepted pair of readings.
                            device.SaveDataToCsv();
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Attached in Connect and removed in DisConnect.
        /// </summary>
        void Application_Exit(object sender, EventArgs args)
        {
            DisConnect();
        }

        /// 接收数据事件，可及时处理到来的数据
        void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // While Closing is set, incoming bytes stay unread in the port buffer.
            if (Closing)
            {
                return;
            }
            try
            {
                Listening = true;
                List<byte> data = new List<byte>();
                int i = 0;
                // Reads byte by byte until a newline, ReadByte's -1, or two 10 ms waits in a row
                // with nothing to read. Each byte resets the counter, so a reply that trickles in
                // is still gathered into one read.
                while (i < 2)
                {
                    if (SerialPort.IsOpen && SerialPort.BytesToRead > 0)
                    {
                        int x = SerialPort.ReadByte();
                        if (x < 0 || x == '\n') // eof
                        {
                            break;
                        }
                        data.Add((byte)x);
                        i = 0;
                    }
                    else
                    {
                        Thread.Sleep(10);
                        i++;
                    }
                }
                // Only the text after the last "@\r" or "@\n" separator is kept; for example,
                // "A@\r1.234" gives "1.234".
                String s = Encoding.ASCII.GetString(data.ToArray());
                // An empty read leaves any earlier reply in DataReceivedStr untouched.
                if (s != "")
                {
                    s = s.Split(new string[] { "@\r", "@\n" }, StringSplitOptions.RemoveEmptyEntries).Last();
                    DataReceivedStr = StringHelper.RemoveNewLine(s);
                }
            }
            finally
            {
                Listening = false;
            }
        }


        /// 发送指令并返回
        /// 设备指令
        /// 有效数据
        public String SendCommand(String request)
        {
            // The lock spans clearing, writing and waiting, so the handler's reply is matched to
            // this request and not to a concurrent one.
            lock (sync)
            {
                try
                {
                    if (SerialPort != null && SerialPort.IsOpen)
                    {
                        //清除缓存中的数据
                        DataReceivedStr = "";
                        //发送开始指令，询问数据
                        request += "\n";

                        byte[] bytes = Encoding.ASCII.GetBytes(request);

                        SerialPort.BaseStream.Flush();
                        SerialPort.Write(bytes, 0, bytes.Length);

                        // Queries, meaning commands that contain '?', poll up to 8 × 20 ms = 160
                        // ms for the handler to fill DataReceivedStr. Other commands just wait 50
                        // ms, and whatever has arrived, often nothing, is returned.
                        if (request.Contains("?"))
                        {
                            // 等待响应
                            int count = 0;
                            while (DataReceivedStr == "" && count < 8)
                            {
                                Thread.Sleep(20);
                                count++;
                            }
                        }
                        else
                        {
                            Thread.Sleep(50);
                        }
                        //取出缓存中接收到的数据
                        string data = DataReceivedStr;
                        DataReceivedStr = "";

                        return data;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            // A closed port or an exception yields "", so callers treat "" as no reply.
            return "";
        }

        public string IDN()
        {
            return SendCommand("*IDN?");
        }

        /// 获取电源侧板当前工作状态
        public int GetStatus()
        {
            try
            {
                // Only a three-character reply is parsed, as binary; for example, "110" gives 6.
                // Anything else, including digits other than 0 and 1 (which make Convert throw),
                // returns 255.
                string c = SendCommand("STATUS?");
                if (!(String.IsNullOrEmpty(c) || c.Length != 3))
                {
                    int b = Convert.ToInt32(c, 2);
                    return b;
                }
            }
            catch (Exception)
            {
            }
            return 255;
        }

        /// 电源开关
        public void OutPut(bool On)
        {
            // Sends the command, waits 500 ms, and resends once if device 0's OutPut flag differs
            // from the request. Only run on the polling thread updates that flag, so the check
            // depends on a poll landing within that wait.
            SendCommand(String.Format("OUTPUT{0}", On ? "1" : "0"));
            System.Threading.Thread.Sleep(500);
            if (info.Devices[0].OutPut != On)
            {
                SendCommand(String.Format("OUTPUT{0}", On ? "1" : "0"));
            }
        }

        /// 获取通道值
        /// 通道类型：[VSET|IOUT|VOUT|ISET]
        public double GetChannelValue(PowerValueType type, int ch)
        {
            double result = -1;
            try
            {
                // Builds the type name, the channel number and '?', for example VOUT with channel
                // 1 gives "VOUT1?".
                string c = string.Format("{0}{1}?",
                            type.ToString(),
                            ch);
                string data = SendCommand(c);

                // The reply must also have the expected shape. Currents need "d.ddd" (dot at index
                // 1, length 5) and voltages need "dd.dd" (dot at index 2, length 5). For example,
                // "1.250" passes for IOUT and "12.50" passes for VOUT, while "2.5" gives -1.
                if (double.TryParse(data, out result))
                {

                    int index = data.IndexOf(".");
                    switch (type)
                    {
                        case PowerValueType.IOUT:
                            if (!(index == 1 && data.Length == 5))
                            {
                                result = -1;
                            }
                            break;
                        case PowerValueType.ISET:
                            if (!(index == 1 && data.Length == 5))
                            {
                                result = -1;
                            }
                            break;
                        case PowerValueType.VOUT:
                            if (!(index == 2 && data.Length == 5))
                            {
                                result = -1;
                            }
                            break;
                        case PowerValueType.VSET:
                            if (!(index == 2 && data.Length == 5))
                            {
                                result = -1;
                            }
                            break;
                        default:
                            return result;
                    }
                }
                else
                {
                    // TryParse leaves 0 in result; a reply that is no number is a failed read.
                    result = -1;
                }
            }
            catch (Exception e)
            {
                // After an exception, result is returned as it stood at that point.
                Logger.Error(e);
            }
            return result;
        }

        /// 设置通道值
        ///true：延时后再发送一次该设置值
        public double SetChannelValue(PowerValueType type, int ch, double value, bool Check = true)
        {
            // -1 is the failed-read marker and is never sent to the device.
            if (value != -1)
            {
                string request = "";
                if (type == PowerValueType.ISET)
                {
                    // For example, ISET on channel 1 with value 1.25 gives "ISET1:1.250".
                    request = String.Format("{0}{1}:{2:0.000}", type, ch, value);
                }
                else if (type == PowerValueType.VSET)
                {
                    // For example, VSET on channel 1 with value 5 gives "VSET1:05.00".
                    request = String.Format("{0}{1}:{2:00.00}", type, ch, value);
                }

                SendCommand(request);

                // 延时后再次发送，确保设置生效
                if (Check)
                {
                    Console.WriteLine(request.Trim());
                    Thread.Sleep(200);
                    // The recursive call passes Check false and so stops after one more send. A
                    // call with Check true therefore sends twice, 200 ms apart, and logs once. The
                    // given value is returned whatever the reply.
                    SetChannelValue(type, ch, value, false);
                }
            }
            return value;
        }

        #endregion

    }
}
