/*
 * Collects text written from any thread in one shared StringBuilder so that a reader can drain it
 * later. Each method locks that builder, so appends and the read-and-clear in GetString never
 * interleave. WriteLine also stamps each line with the current time and milliseconds, and passes
 * the bare message to log4net at Info level.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MelvaTia
{
    public class Console
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        static System.Text.StringBuilder builder = new System.Text.StringBuilder();//使用System.Text.StringBuilder类，保存信息
        public static string GetString()
        {

            lock (builder)
            {
                 
                {
                    // Reading and clearing happen under one lock, so text appended between the two
                    // steps can be neither lost nor returned twice.
                    String s = builder.ToString();
                    builder.Clear();
                    return s;
                }
            }
        }

        public static void Write(String message)
        {
            lock (builder)
            {
                builder.Append(message);
            }
        }

        public static void WriteLineWithOutTime(String message)
        {
            lock (builder)
            {
                builder.AppendLine(message);
            }
        }

        public static void WriteLine(String message)
        {
            lock (builder)
            {
                // Yields the general date-time pattern, a comma, the millisecond count, a colon
                // and then the message.
                String s = String.Format("{0:G},{1}: {2}", DateTime.Now, DateTime.Now.Millisecond, message);
                builder.AppendLine(s);
                logger.Info(message);
            }
        }
    }
}
