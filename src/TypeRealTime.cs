/*
 * Decodes and encodes Real_time values. A header byte's high nibble counts the fields and its low
 * nibble is the index of the first field, and the fields follow one byte each. Fields run in the
 * order milliseconds, seconds, minutes, hours, day, month and year after 2000.
 */
using System;

namespace SMI2
{
    public class TypeRealTime
    {
        #region ConvertFromData - преобразование числового значения (тип данных Real_time)

        /// <param name="data">                     (input)  значение                         </param>
        public string ConvertFromData(byte[] data)
        {
            int[] dt = new int [7] { 0, 0, 0, 0, 0, 0, 0 }; // 0 - msec, 1 - sec, 2- min, 3 - hour, 4 - day, 5 - month, 6 - year
            int count = 0;
            DateTime result = new DateTime();
            int N, i, a, b;

            // For header 0x61, N is 6 and i is 1, so bytes 1 to 6 fill seconds through year and
            // milliseconds stay 0.
            N = (data[count++] & 0xF0) >> 4;
            
            try
            {
                i = data[0] & 0x0F; 
                while (N > 0){
                    // The last field takes every remaining byte, low byte first; earlier fields
                    // take one byte each.
                    if (N == 1){
                        a = 0; b = 0;
                        while (count < data.Length){
                            a += data[count++] << (8 * b);
                            b++;
                        }
                        dt[i] = a;
                    }
                    else
                    { // Для дополнительных адресов параметра не более одного байта
                        dt[i] = data[count++];
                    }
                    N--;
                    i++;
                }
                // Fields absent from the data stay 0, and a zero month or day makes the
                // constructor throw. Any failure leaves result at the default DateTime, which is
                // then formatted.
                result = new DateTime(dt[6] + 2000, dt[5], dt[4], dt[3], dt[2], dt[1], dt[0]);
            }
            catch (ArgumentOutOfRangeException) { }
            catch { }
            
            return result.ToString();
        }
        #endregion
        #region ConvertToData - кодирование числового значения (тип данных Real_time)

        /// <param name="data">(output) значение переменной</param>
        public bool ConvertToData(string value, ref byte[] data)
        {
            try
            {
                DateTime dt;
                if (!DateTime.TryParse(value, out dt))
                    return false;

                // Header 0x61 announces six fields from seconds onward, which matches what
                // ConvertFromData reads. Milliseconds are not stored, and data must hold at least
                // seven bytes.
                data[0] = (6 << 4) | 1;
                data[1] = (byte)dt.Second;
                data[2] = (byte)dt.Minute;
                data[3] = (byte)dt.Hour;
                data[4] = (byte)dt.Day;
                data[5] = (byte)dt.Month;
                data[6] = (byte)(dt.Year - 2000);
                return true;
            }
            catch (ArgumentException) { }
            return false;
        }
        #endregion
    }
}
