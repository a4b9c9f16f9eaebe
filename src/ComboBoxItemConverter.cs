/*
 * Two-way multi-binding between a parameter's stored value and the matching ComboBox item.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SMI2
{
    public class ComboBoxItemConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var paramViewModel = values[1] as ParameterViewModel;
            if (paramViewModel != null && paramViewModel.Items != null)
            {
                foreach (var item in paramViewModel.Items)
                {
                    // values[1] must be the ParameterViewModel. The first item whose ToString
                    // equals the value's display text from Parameter.ValueToDisplay is chosen.
                    if (String.Equals(item.ToString(), Parameter.ValueToDisplay(paramViewModel.Value, paramViewModel.TypeParameter), StringComparison.CurrentCulture))
                    {
                        return item;
                    }
                }
            }
            // With no view model, no Items or no match, values[0] passes through unchanged.
            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            ComboBoxItemEx val = value as ComboBoxItemEx;
            if (val != null)
            {
                // A ComboBoxItemEx becomes a stored value via Parameter.ValueFromEnum. Any other
                // object goes back as is.
                return new object[] { Parameter.ValueFromEnum(val.Value, val.TypeEnum) };
            }
            return new object[] { value };
        }

    }
}
