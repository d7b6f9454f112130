/*
 * Shows strings with only the first character upper case and maps null, empty or non-string values
 * to "N/A".
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace DorroZo.Core.Converters
{
    public class TextToCapitalizedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                if (string.IsNullOrEmpty(value as string))
                    return "N/A";
                // "hELLO wORLD" becomes "Hello world", and both case changes follow the current
                // culture.
                return (value as string).First().ToString().ToUpper() + String.Join("", (value as string).Skip(1)).ToLower();
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string && !string.IsNullOrEmpty(value as string))
            {
                // ConvertBack lowercases every character, so "Hello" comes back as "hello". Other
                // input is returned unchanged.
                return (value as string).First().ToString().ToLower() + String.Join("", (value as string).Skip(1)).ToLower();
            }

            return value;
        }
    }
}
