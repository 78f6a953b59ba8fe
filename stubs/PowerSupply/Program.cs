// Stand-in for the bench power supply (a device): plays it on standard input and output, to be put
// behind a pty by socat:
//   socat pty,raw,echo=0,link=/tmp/ttyPSU EXEC:"mono stubs/PowerSupply/bin/Debug/net48/PowerSupply.exe"
// Commands and replies end in a newline byte. With the output on, IOUT and VOUT follow the set
// values into a fixed load.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PowerSupply
{
    class Program
    {
        const double LoadOhms = 10.0;

        // Set values per channel: [0] ISET in A, [1] VSET in V.
        static Dictionary<int, double[]> channels = new Dictionary<int, double[]>();
        static bool output = false;

        static void Main(string[] args)
        {
            Stream input = Console.OpenStandardInput();
            Stream reply = Console.OpenStandardOutput();
            StringBuilder command = new StringBuilder();
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                command.Append((char)b);
                string text = command.ToString();
                if (!text.EndsWith("\n"))
                {
                    continue;
                }
                command.Clear();
                string answer = Answer(text.Substring(0, text.Length - 1).Trim());
                if (answer != null)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(answer + "\n");
                    reply.Write(bytes, 0, bytes.Length);
                    reply.Flush();
                }
            }
        }

        static double[] Channel(string number)
        {
            int ch = int.Parse(number, CultureInfo.InvariantCulture);
            if (!channels.ContainsKey(ch))
            {
                channels[ch] = new double[2];
            }
            return channels[ch];
        }

        // CV while VSET across the load stays under ISET, else CC at ISET.
        static bool ConstantVoltage(double[] set)
        {
            return set[1] / LoadOhms < set[0];
        }

        /// The reply to one command, or null for a command that gets none.
        static string Answer(string request)
        {
            if (request == "*IDN?")
            {
                return "MelvaTia PowerSupply stand-in";
            }
            if (request == "STATUS?")
            {
                // Bit 0 OCP (never tripped here), bit 1 output on, bit 2 CV; three binary digits.
                int status = (output ? 2 : 0) | (ConstantVoltage(Channel("1")) ? 4 : 0);
                return Convert.ToString(status, 2).PadLeft(3, '0');
            }
            if (request == "OUTPUT1" || request == "OUTPUT0")
            {
                output = request == "OUTPUT1";
                return null;
            }
            Match m = Regex.Match(request, @"^(ISET|VSET|IOUT|VOUT)(\d+)(\?|:(.+))$");
            if (!m.Success)
            {
                return null;
            }
            double[] set = Channel(m.Groups[2].Value);
            string type = m.Groups[1].Value;
            if (m.Groups[3].Value != "?")
            {
                double value;
                if ((type == "ISET" || type == "VSET")
                    && double.TryParse(m.Groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    set[type == "ISET" ? 0 : 1] = value;
                }
                return null;
            }
            double current = !output ? 0 : ConstantVoltage(set) ? set[1] / LoadOhms : set[0];
            switch (type)
            {
                case "ISET":
                    return set[0].ToString("0.000", CultureInfo.InvariantCulture);
                case "VSET":
                    return set[1].ToString("00.00", CultureInfo.InvariantCulture);
                case "IOUT":
                    return current.ToString("0.000", CultureInfo.InvariantCulture);
                default:
                    return (current * LoadOhms).ToString("00.00", CultureInfo.InvariantCulture);
            }
        }
    }
}
