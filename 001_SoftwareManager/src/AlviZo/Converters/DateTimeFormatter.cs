/*
 * Formats a bound DateTime as text for WPF bindings, using a short date followed by a long time.
 * The pattern comes from a culture held in a static field, so every instance shares it. The
 * culture is read once from a new thread that is never started. The culture argument passed to
 * Convert is not used. Converting back always throws.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

namespace AlviZo.Converters
{
    public class DateTimeFormatter : IValueConverter
    {
        static CultureInfo _computerCulture;

        CultureInfo computerCulture
        {
            get
            {
                // The culture is filled on the first read and kept for the rest of the process, so
                // later culture changes are not picked up.
                if (_computerCulture == null)
                {
                    var thread = new Thread(() => { });
                    _computerCulture = thread.CurrentCulture;
                }

                return _computerCulture;
            }
            set
            {
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed DateTime, or this cast throws.
            DateTime dt = (DateTime)value;
            // The format is the date pattern, a space, then the time pattern. For example,
            // "dd.MM.yyyy" and "HH:mm:ss" give "dd.MM.yyyy HH:mm:ss".
            string format = computerCulture.DateTimeFormat.ShortDatePattern + " " + computerCulture.DateTimeFormat.LongTimePattern;
            return dt.ToString(format);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
