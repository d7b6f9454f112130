/*
 * Formats a bound date as text in the thread culture captured at construction, with no time-zone
 * shift. Empty strings, "N/A" and DateTime.MinValue show as "N/A", and so does null, because
 * Convert.ToDateTime maps it to MinValue. ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroZo.Core.Converters
{
    public class StringToDatetimeConverter : IValueConverter
    {
        private CultureInfo _currentCulture;

        public StringToDatetimeConverter()
        {
            this._currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (object.Equals(value, ""))
                return "N/A";
            if (object.Equals(value, "N/A"))
                return "N/A";

            DateTime date = System.Convert.ToDateTime(value);

            if (date == DateTime.MinValue)
                return "N/A";

            if (value != null)
            {
                return date.ToString(_currentCulture);
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
