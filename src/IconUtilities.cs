/*
 * Converts a System.Drawing icon into a WPF ImageSource by way of a GDI bitmap handle. The handle
 * is freed through gdi32 DeleteObject once the BitmapSource is built.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SMI2
{
    internal static class IconUtilities
    {
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        public static ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            var bitmap = icon.ToBitmap();

            // GetHbitmap creates a separate GDI handle, so the managed bitmap can be disposed
            // right away while the handle stays alive until DeleteObject.
            var hBitmap = bitmap.GetHbitmap();
            bitmap.Dispose();
            ImageSource wpfBitmap =
                 Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());

            if (!DeleteObject(hBitmap))
            {
                // The Win32Exception reads the error code captured because of SetLastError = true.
                throw new Win32Exception();
            }

            return wpfBitmap;
        }
    }
}
