/*
 * Returns the width left for a parameter's full name. As a side effect it gives the TextBlock a
 * tooltip when its text, wrapped at that width, is taller than the block.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;

namespace SMI2
{
    /// <summary>
    /// Конвертер для FullName. Отображает ToolTip у стоковых параметров
    /// </summary>
    public class WidthFullNameConverter : IMultiValueConverter
    {
        #region Methods

       

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, 400 - 150 - 64 gives 186. Both inputs must be boxed doubles, and the
            // result can be negative.
            double width = (double)values[0] - (double)values[1] - 64;
            var tb = values[2] as TextBlock;
            if (tb != null)
            {
                Typeface t = new Typeface(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
                FormattedText f = new FormattedText(tb.Text, Thread.CurrentThread.CurrentCulture, tb.FlowDirection, t,
                                                    tb.FontSize, tb.Foreground);
                // Only the measuring width is clamped at 0; the returned width is not.
                f.MaxTextWidth = Math.Max(width, 0);
                // Text taller than the block's actual height would be cut off, so the full text
                // goes into the tooltip; otherwise the tooltip is removed.
                tb.ToolTip = f.Height > tb.ActualHeight ? tb.Text : null;
            }
            return width;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Не используется!");
        }

        #endregion
    }
}
