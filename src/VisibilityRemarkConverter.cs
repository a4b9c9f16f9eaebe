/*
 * Shows a parameter's remark element only when the bound ParameterViewModel has a non-empty
 * Remark; the conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SMI2
{
    /// <summary>
    /// Конвертер для отображения Remark параметров
    /// </summary>
    public class VisibilityRemarkConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ParameterViewModel paramVM = value as ParameterViewModel;
            // A null value, any other object, or an empty remark collapses the element so it takes
            // no layout space.
            if (paramVM == null || String.IsNullOrEmpty(paramVM.Remark))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
