/*
 * Converts Char[8] values between code page 1251 bytes and text, in two forms. The plain form
 * holds up to eight letters, digits, '.', ' ', '_' or '-', padded with spaces to eight bytes. The
 * hex form is marked by a leading '!' byte. ConvertFromData picks the form from the first byte,
 * and since '!' is not allowed in plain text, the two forms cannot be confused.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows.Markup;
using SMI2.Properties;

namespace SMI2
{
    #region Char[8]
    [Description("Char[8]")]
    public sealed class TypeChar8
    {
        #region ConvertFromData - преобразование числового значения (тип данных Char[8])

        /// <param name="data">                     (input)  значение                         </param>
        internal static string ConvertFromData(byte[] data)
        {
            var enc = Encoding.GetEncoding(1251);
            var s = enc.GetBytes("!");

            // The marked form shows only bytes 1 to 4 as hex, so a '!' value shorter than five
            // bytes is rejected and any bytes after the fifth are not shown.
            if (data[0] == s[0])
            {
                if (data.Length < 5)
                    throw new ArgumentException(Resources.String12);

                return String.Format("[{0:X2} {1:X2} {2:X2} {3:X2}]", data[1], data[2], data[3], data[4]);
            }
            
            // Plain text comes back without the space padding that ConvertToData adds, so "AB"
            // stored as "AB" plus six spaces reads back as "AB".
            return enc.GetString(data).TrimEnd(new char[] { ' ' });
        }

        /// <summary>
        /// Преобразование строки в массив байтов с учетом strToHex символом
        /// </summary>
        /// <param name="value"></param>
        internal static void ConvertToData(string value, out byte[] data)
        {
            int start = value.IndexOf('[');
            if(start >= 0)
            {
                // Hex tokens between the first '[' and the last ']' are taken, in any number, after
                // the leading '!' that ConvertFromData reads; spaces pad the result to 8 bytes. A
                // ']' placed before the '[' makes Substring throw. A token that is not hex throws
                // FormatException.
                int stop = value.LastIndexOf(']');
                if(stop < 0)
                    throw new ArgumentException(Resources.String95);

                var bytes = value.Substring(start, stop - start).Split(new char[] { ' ', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                int i = 1;
                // For "[0A 1B]" this yields '!', 0x0A, 0x1B and five spaces.
                data = Encoding.GetEncoding(1251).GetBytes("!".PadRight(Math.Max(8, bytes.Length + 1)));
                foreach (var str in bytes)
                    data[i++] = Convert.ToByte(str, 16);
            }
            else
            {
                int count = 0;
                var enc = Encoding.GetEncoding(1251);

                var s = enc.GetBytes(new char[] { 'A', 'Z', 'a', 'z', '0', '9', '.', ' ', '_', '-' });
                var bytes = enc.GetBytes(value);

                #region To Char[8]
                
                Array.ForEach(bytes, b =>
                {
                    if ((++count) > 8)
                        throw new ArgumentException(Resources.String96);

                    // Searching s from index 4 directly matches '0', '9', '.', ' ', '_' and '-'.
                    // Any other byte must fall in A–Z, a–z or 0–9, or else the message names the
                    // rejected character.
                    if (Array.IndexOf(s, b, 4) < 0)
                    {
                        if (b < s[0] || b > s[1])
                        {
                            if (b < s[2] || b > s[3])
                            {
                                if (b < s[4] || b > s[5])
                                    throw new ArgumentException(Resources.String97 + " '" + enc.GetChars(new byte[] { b })[0] + "'");
                            }
                        }
                    }
                });
                
                // Each 1251 character is one byte, so padding to eight characters gives exactly
                // eight bytes.
                data = Encoding.GetEncoding(1251).GetBytes(value.PadRight(8, ' '));

                #endregion 
            }
        }
        #endregion
    }
    #endregion
}
