/*
 * Converts a nullable service status into a brush for bindings. Running, the two pause states and
 * Stopped each get their own colour. Null, the three other pending states and any undefined value
 * share one fallback colour.
 */
using System.Windows.Data;
using System.ServiceProcess;
using System;
using System.Windows.Media;

namespace AppSystemMonitor
{
    [ValueConversion(typeof(ServiceControllerStatus?), typeof(System.Windows.Media.SolidColorBrush))]
    public class StatusToColorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed status or null unboxes here; any other value type throws
            // InvalidCastException.
            var val = (ServiceControllerStatus?)value;

            if (val == null)
                return new SolidColorBrush(Color.FromArgb(255, 138, 138, 138));

            switch (val)
            {
                case ServiceControllerStatus.Running:
                    return new SolidColorBrush(Color.FromArgb(255, 33, 152, 14));

                case ServiceControllerStatus.PausePending:
                case ServiceControllerStatus.Paused:
                    return new SolidColorBrush(Color.FromArgb(255, 184, 126, 0));

                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.StopPending:
                    return new SolidColorBrush(Color.FromArgb(255, 138, 138, 138));

                case ServiceControllerStatus.Stopped:
                    return new SolidColorBrush(Color.FromArgb(255, 191, 37, 37));
            }

            // Every defined ServiceControllerStatus value is handled above, so only a number
            // outside the enumeration reaches this line.
            return new SolidColorBrush(Color.FromArgb(255, 138, 138, 138));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion runs in one direction only, so bindings using this converter must not
            // write back.
            throw new NotSupportedException();
        }

        #endregion
    }
}
