/*
 * Maps a bool to Visible or Collapsed for WPF bindings. The converter parameter "invert" flips the
 * mapping, and non-bool values count as false.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PrinoZo.Helpers
{
    internal class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolValue = value is bool && (bool)value;
            bool invert = parameter?.ToString() == "invert";
            return (invert ? !boolValue : boolValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack ignores the invert parameter and returns true only for Visible.
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
