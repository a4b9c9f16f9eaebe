using System;
using System.Text;

namespace SMI2
{
    #region String
    internal sealed class TypeString
    {
        #region ConvertFromString - преобразование числового значения (тип данных String)
        /// <summary>
        /// Преобразование байтового массива в строку
        /// </summary>
        /// <param name="data">       (input)  значение типа Byte[]                 </param>
        /// <returns></returns>
        internal static string ConvertFromString(byte[] data)
        {
            // The caller's array is reversed in place, so it is changed after the call. The bytes
            // are held last character first: {0x42,0x41} gives "AB".
            Array.Reverse(data);
            return Encoding.GetEncoding(1251).GetString(data);
        }
        #endregion
        #region ConvertToString - кодирование числового значения (тип данных String)
        /// <summary>
        /// Преобразование строки в массив байтов
        /// </summary>
        /// <param name="value">строковое значение</param>
        /// <returns></returns>
        internal static bool ConvertToString(string value, out byte[] data)
        {
            // A null value throws here.
            data = Encoding.GetEncoding(1251).GetBytes(value);
            Array.Reverse(data);
            return true;
        }
        #endregion
    }
    #endregion
}
