/*
 * Formats a bound date as UTC text with a " UTC" suffix and shows empty strings, "N/A" and
 * DateTime.MinValue as "N/A". Output uses the thread culture captured at construction, not the
 * binding's culture argument.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroZo.Core.Converters
{
    public class NullToEmptyDatetimeConverter : IValueConverter
    {
        private CultureInfo _currentCulture;

        public NullToEmptyDatetimeConverter()
        {
            this._currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (object.Equals(value, ""))
                return "N/A";
            if (object.Equals(value, "N/A"))
                return "N/A";

            // Convert.ToDateTime turns a null value into DateTime.MinValue, so null returns "N/A"
            // at the next check.
            DateTime date = System.Convert.ToDateTime(value);

            if (date == DateTime.MinValue)
                return "N/A";

            if (value != null)
            {
                // The text is read as local time and shifted to UTC, so with a +02:00 offset 10:00
                // becomes 08:00.
                var parsedUtc = DateTime.Parse(value.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal);
                return parsedUtc.ToString(_currentCulture) + " UTC";
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
