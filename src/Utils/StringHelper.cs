/*
 * Trims the input and strips Environment.NewLine, carriage returns and the two-character sequence
 * of '@' followed by a line feed; a null input throws.
 */
using System;

namespace MelvaTia.Utils
{
    public class StringHelper
    {
        public static string RemoveNewLine(string input)
        {
            string outstr = input.Trim().Replace(Environment.NewLine, string.Empty);
            outstr = outstr.Replace("\r", string.Empty);
            outstr = outstr.Replace("@\n", string.Empty);
            return outstr;
        }
    }
}
