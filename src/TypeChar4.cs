/*
 * Converts Char[4] values between byte arrays and bracketed hexadecimal text such as "[02 02 20
 * 32]". ConvertToData reads back the text that ConvertFromData writes.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace SMI2
{
    #region Char[4]
    [Description("Char[4]")]
    public sealed class TypeChar4
    {
        #region ConvertFromData - преобразование числового значения (тип данных Char[4])
        /// <summary>
        /// Преобразование байтового массива в строку
        /// </summary>
        /// <param name="data">массив байтов</param>
        /// <returns>cтрока в формате [02 02 20 32]</returns>

        internal static string ConvertFromData(byte[] data)
        {
            StringBuilder str = new StringBuilder("[");
            // Each byte becomes two uppercase hex digits and a space. The trailing space is then
            // trimmed, so {0x0A, 0xFF} gives "[0A FF]" and an empty array gives "[]".
            Array.ForEach(data, b => str.Append(b.ToString("X2") + " "));
            return str.ToString().TrimEnd(new char[] { ' ' }) + "]";
        }
        #endregion
        #region ConvertToData - кодирование числового значения (тип данных Char[4])

        /// <summary>
        /// Преобразование строки в массив байтов
        /// </summary>
        /// <param name="value">строковое значение</param>
        /// <param name="data">массив байтов, 4 байта 0x00, если в строке ошибки</param>
        /// <returns>false, если в строке ошибки</returns>
        internal static bool ConvertToData(string value, out byte[]  data)
        {
            if (String.IsNullOrEmpty(value))
            {
                data = new byte[] { 0x00, 0x00, 0x00, 0x00 };
                return true;
            }

            #region 0x00..0xFF

            // Brackets and spaces only separate tokens, and the byte count is not checked, so "[01
            // 02 03 04 05]" yields five bytes.
            string[] values = value.Split(new char[] { '[', ']', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var bytes = new List<byte>();
            
            try
            {
                Array.ForEach(values, str => bytes.Add(Convert.ToByte(str, 16)));
                data = bytes.ToArray();
                return true;
            }
            catch (ArgumentException) { }
            catch (FormatException) { }
            catch (OverflowException) { }
            
            // A token that is not hex, such as "G1", or one above FF, such as "100", ends up here
            // and gives four zero bytes and false.
            data = new byte[] { 0x00, 0x00, 0x00, 0x00 };
            return false;
            #endregion
        }
        #endregion
    }
    #endregion
}
