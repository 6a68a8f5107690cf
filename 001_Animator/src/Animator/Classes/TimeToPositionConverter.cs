/*
 * A binding converter that maps a TimeSpan to a horizontal pixel offset, and back, using
 * Configuration.Instance.PixelPerSecond.
 */
using Animator.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Animator.Classes
{
    public class TimeToPositionConverter : IValueConverter
    {
        public TimeToPositionConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TimeSpan time = (TimeSpan)value;
            // At 100 pixels per second, 2.5 s gives 250. Any non-null parameter returns -250
            // instead.
            double pos = time.TotalSeconds * Configuration.Instance.PixelPerSecond;
            if (parameter == null)
                return pos;
            else
                return -pos;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is ignored here, so a negated position converts back to a negative
            // time: -250 gives -2.5 s.
            double pos = (double)value;
            double sec = pos / Configuration.Instance.PixelPerSecond;
            return TimeSpan.FromSeconds(sec);
        }
    }
}
