/*
 * Loads an image file into a frozen BitmapImage for WPF bindings. It returns null when the path is
 * null, absent on disk or fails to decode, and the conversion is one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PCMigration.Converter
{
    [ValueConversion(typeof(String), typeof(BitmapImage))]
    class ImgPathToSourceConveter : IValueConverter
    {
        public static BitmapImage GetImage(string imgPath) {
            BitmapImage bitmap = new BitmapImage();
            if (File.Exists(imgPath)) {
                try {
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    // The whole file is read into memory and OnLoad caching decodes during
                    // EndInit, so disposing the stream afterwards is fine and the file is not kept
                    // locked.
                    using (Stream stream = new MemoryStream(File.ReadAllBytes(imgPath))) {
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                        // Freezing makes the bitmap read-only and usable from other threads.
                        bitmap.Freeze();
                    }
                    return bitmap;
                }
                catch (Exception) {
                    return null;
                }
            }

            return null;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetImage(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
