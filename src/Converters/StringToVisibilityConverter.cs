/*
 * Maps a bound string to a WPF Visibility: text with any non-whitespace shows the element and
 * blank text collapses it, while the parameter "Inverse" (in any letter case) swaps the two
 * results.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SCORM_Multi_Language_Wrapper.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                var isEmpty = string.IsNullOrWhiteSpace(str);
                var isInverse = parameter?.ToString()?.Equals("Inverse", StringComparison.OrdinalIgnoreCase) ?? false;
                
                if (isInverse)
                {
                    return isEmpty ? Visibility.Visible : Visibility.Collapsed;
                }
                return isEmpty ? Visibility.Collapsed : Visibility.Visible;
            }
            // Null or any non-string value collapses the element, even when Inverse is set.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility visibility)
            {
                // Only Visible maps back to true; Hidden and Collapsed both give false.
                return visibility == Visibility.Visible;
            }
            return false;
        }
    }
}
