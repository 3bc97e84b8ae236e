/*
 * Turns a byte array into a frozen BitmapImage for WPF image bindings. Any other value yields
 * null, and converting back is not supported.
 */
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace PrinoZo.Helpers
{
    public class ByteArrayToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is byte[] bytes)
            {
                var image = new BitmapImage();
                using (var stream = new MemoryStream(bytes))
                {
                    image.BeginInit();
                    image.StreamSource = stream;
                    // OnLoad decodes the whole stream during EndInit. That is why the stream can
                    // be disposed when the using block ends without breaking the image.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    image.Freeze(); // Torna utilizável fora da thread da UI
                }
                return image;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
