/*
 * Converts a nullable service status into a localized label from UIResources, with null and
 * undefined values shown as Unknown. PausePending counts as Pending here, while the colour
 * converter groups it with Paused.
 */
using System.Windows.Data;
using System.ServiceProcess;
using System;

namespace AppSystemMonitor
{
    [ValueConversion(typeof(ServiceControllerStatus?), typeof(string))]
    public class StatusToFriendlyStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = (ServiceControllerStatus?) value;

            if (val == null)
                return UIResources.Unknown;

            switch (val)
            {
                case ServiceControllerStatus.Running:
                    return UIResources.Running;

                // All four transitional states collapse into one Pending label, so the label alone
                // cannot show which transition is under way.
                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.PausePending:
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.StopPending:
                    return UIResources.Pending;

                case ServiceControllerStatus.Paused:
                    return UIResources.Paused;

                case ServiceControllerStatus.Stopped:
                    return UIResources.Stopped;
            }

            // Only numbers outside the enumeration reach this line, since each defined status is
            // handled above.
            return UIResources.Unknown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
