/*
 * A WPF converter that colours event log entries by type: Error is red, Warning is orange, and any
 * other type is green. The first brush made for each type is cached in a static dictionary shared
 * by all instances. After that, each type always gets the same brush object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Media;

namespace SoftwareManager.Converters
{
    public class EventLogEntryColor : IValueConverter
    {
        private static Dictionary<EventLogEntryType, object> ConvertedBrushes = new Dictionary<EventLogEntryType, object>();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed EventLogEntryType, or this cast throws.
            EventLogEntryType type = (EventLogEntryType)value;
            // A brush is built on every call, before the cache is checked. When the type is
            // already cached, the new brush is dropped.
            Brush brush = new SolidColorBrush(Colors.Green);
            if (type == EventLogEntryType.Error)
            {
                brush = new SolidColorBrush(Colors.Red);
            }
            else if (type == EventLogEntryType.Warning)
            {
                brush = new SolidColorBrush(Colors.Orange);
            }

            if (!ConvertedBrushes.ContainsKey(type))
            {
                ConvertedBrushes[type] = brush;
            }

            return ConvertedBrushes[type];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
