/*
 * Three WPF converters used by bindings in the views. NullImageConverter turns null into
 * DependencyProperty.UnsetValue so the binding falls back to its default. IsDefaultValueConverter
 * takes a value and its Label, sets the label's FontWeight as a side effect and returns display
 * text built by Parameter.ValueToDisplay. SegmentBrushConverter chooses On or Off by testing one
 * bit of the indicator value. All three are one-way, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SMI2
{
    /// <summary>
    /// Вместо null возвращает DependencyProperty.UnsetValue.
    /// </summary>
    public sealed class NullImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value ?? DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Значение, отличное от значения по умолчанию, выделяется шрифтом NotDefault
    /// </summary>
    public class IsDefaultValueConverter : IMultiValueConverter
    {
        public FontWeight NotDefault { get; set; }
        public FontWeight Default { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The second binding must supply the Label itself; any other object makes this cast
            // throw.
            var label = (Label)values[1];
            var vm = label.DataContext as ParameterViewModel;
            string s = null;
            if (vm != null)
            {
                s = values[0]?.ToString();
                // Default weight is used when there is no default or the text equals it. For
                // example, a default of "5" with value "5" gives Default, and "7" gives
                // NotDefault.
                label.FontWeight = (String.IsNullOrEmpty(vm.DefaultValue) || String.Equals(s, vm.DefaultValue, StringComparison.CurrentCulture)) ? this.Default : this.NotDefault;
            }
            // When the label's DataContext is not a ParameterViewModel, s is never assigned and
            // null is returned.
            return vm != null ? Parameter.ValueToDisplay(s, vm.TypeParameter) : s;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
            
        }
    }

    /// <summary>
    /// Сегмент индикатора светится кистью On, если его бит (Tag сегмента) установлен в значении, иначе кистью Off
    /// </summary>
    public class SegmentBrushConverter : IMultiValueConverter
    {
        public Brush On { get; set; }
        public Brush Off { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Пока DataContext не задан, values[0] равно DependencyProperty.UnsetValue: сегмент погашен.
            int segment;
            // For example, value 5 (binary 101) with Tag "2" tests 5 & 4, which is nonzero, so the
            // segment is lit; with Tag "1" it tests 5 & 2 = 0, so it is unlit. A Tag that does not
            // parse also gives Off.
            var isLit = values[0] is UInt32 value && Int32.TryParse(values[1] as string, out segment) && (value & ((UInt32)1 << segment)) != 0;
            return isLit ? this.On : this.Off;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
