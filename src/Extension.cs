using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO.Ports;

namespace SMI2
{
    /// <summary>
    /// Represents extends methods.
    /// </summary>
    public static class Extension
    {
        /// <summary>
        /// Преобразовать параметр в заданный тип.
        /// Метод выбросит OverflowException если параметр не соотвествует заданному диапазону.
        /// </summary>
        /// <param name="type">Тип в который необходимо преобразовать параметр.</param>
        /// <param name="value">Объект для преобразования.</param>
        /// <param name="args">Minimum, Maximum значения параметра.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "SMI2.TypeChar8.ConvertToData(System.String,System.Byte[]@)", Justification = "Not using return result.")]
        public static void Validate(this Type type, object value, params object[] args)
        {
            // For TypeChar8 only convertibility is checked; the converted bytes and result are
            // ignored and the limits in args are not applied.
            if (type == typeof(TypeChar8))
            {
                byte[] bytes;
                TypeChar8.ConvertToData(value.ToString(), out bytes);
                return;
            }

            // For float and double, dots become the current culture's decimal separator before
            // parsing with that culture, so "1.5" is read as one and a half in any culture.
            object convert = Convert.ChangeType(type == typeof(float) || type == typeof(double) ? value.ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) : value, type, CultureInfo.CurrentCulture);

            var c = convert as IComparable;
            // When the converted value is comparable, args must hold at least two items; a null
            // bound skips that check, and non-null bounds must be of the same type as the
            // converted value.
            if (c != null)
            {
                // Check for min value
                if (args[0] != null && c.CompareTo(args[0]) < 0)
                    throw new OverflowException();

                // Check for max value
                if (args[1] != null && c.CompareTo(args[1]) > 0)
                    throw new OverflowException();
            }
        }
    }
}
