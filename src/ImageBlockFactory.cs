/*
 * Builds a WPF Image control for a path by loading it as a BitmapImage shown at natural size; a
 * null or empty path yields an empty Image with no source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SMI2
{
    /// <summary>
    /// Средство для создания элементов управления
    /// </summary>
    internal sealed class ImageBlockFactory
    {
        /// <summary>
        /// Создает элементов управления Image
        /// </summary>        
        internal static Image Create(string path)
        {
            var img = new Image();

            if (!string.IsNullOrEmpty(path))
            {
                img.Stretch = Stretch.None;

                var bitmapImage = new BitmapImage();

                bitmapImage.BeginInit();
                // RelativeOrAbsolute accepts either an absolute URI or a relative one, so neither
                // kind throws when the Uri is built.
                bitmapImage.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                bitmapImage.EndInit();

                img.Source = bitmapImage;
            }

            return img;
        }
    }
}
