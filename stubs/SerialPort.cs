// Stand-in for System.IO.Ports.SerialPort, compiled into the program: Mono on Linux never raises
// DataReceived, which SCPIDriver reads every reply in. It opens PortName as a device file (a pty
// such as /tmp/ttyPSU from socat), reads what arrives on one thread and raises DataReceived on
// another, one call at a time. It shadows System.dll's class, so the compiler warns with CS0436.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace System.IO.Ports
{
    public class SerialPort
    {
        private UnixStream stream;
        private readonly Queue<byte> buffer = new Queue<byte>();
        private readonly AutoResetEvent received = new AutoResetEvent(false);
        private Thread reader;
        private Thread raiser;
        private volatile bool isOpen = false;

        private string portName = "COM1";
        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        // A pty has no line settings: these are kept only.
        private int baudRate = 9600;
        public int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        private Parity parity = Parity.None;
        public Parity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        private int dataBits = 8;
        public int DataBits
        {
            get { return dataBits; }
            set { dataBits = value; }
        }

        private StopBits stopBits = StopBits.One;
        public StopBits StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        // Unbuffered: writes go straight to the device.
        public Stream BaseStream
        {
            get { return stream; }
        }

        // The handler gets no event arguments: System.dll does not let them be made.
        public event SerialDataReceivedEventHandler DataReceived;

        public int BytesToRead
        {
            get { lock (buffer) { return buffer.Count; } }
        }

        public void Open()
        {
            if (isOpen)
            {
                throw new InvalidOperationException("The port is already open.");
            }
            int fd = Syscall.open(portName, OpenFlags.O_RDWR | OpenFlags.O_NOCTTY);
            if (fd < 0)
            {
                throw new IOException("The port '" + portName + "' does not exist.");
            }
            stream = new UnixStream(fd, true);
            lock (buffer)
            {
                buffer.Clear();
            }
            isOpen = true;
            reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start();
            raiser = new Thread(Raise);
            raiser.IsBackground = true;
            raiser.Start();
        }

        public void Close()
        {
            if (!isOpen)
            {
                return;
            }
            isOpen = false;
            reader.Join();
            if (raiser != Thread.CurrentThread)
            {
                raiser.Join();
            }
            stream.Close();
        }

        public int ReadByte()
        {
            lock (buffer)
            {
                return buffer.Count > 0 ? buffer.Dequeue() : -1;
            }
        }

        public void Write(byte[] bytes, int offset, int count)
        {
            stream.Write(bytes, offset, count);
        }

        // Waits at most 100 ms at a time, so Close ends it soon.
        void Read()
        {
            byte[] chunk = new byte[256];
            Pollfd[] fds = { new Pollfd { fd = stream.Handle, events = PollEvents.POLLIN } };
            while (isOpen)
            {
                if (Syscall.poll(fds, 1, 100) <= 0)
                {
                    continue;
                }
                int n;
                try
                {
                    n = stream.Read(chunk, 0, chunk.Length);
                }
                catch (IOException)
                {
                    return; // the far end has gone
                }
                if (n <= 0)
                {
                    return;
                }
                lock (buffer)
                {
                    for (int i = 0; i < n; i++)
                    {
                        buffer.Enqueue(chunk[i]);
                    }
                }
                received.Set();
            }
        }

        // Raises DataReceived while bytes wait, also those a handler left after a line end.
        void Raise()
        {
            while (isOpen)
            {
                received.WaitOne(100);
                SerialDataReceivedEventHandler handler = DataReceived;
                if (isOpen && BytesToRead > 0 && handler != null)
                {
                    handler(this, null);
                }
            }
        }
    }
}
