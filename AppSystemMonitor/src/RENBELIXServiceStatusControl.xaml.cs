/*
 * Code-behind for the alarm-panel (RENBELIX) server status row in the tray popup; it only loads its
 * XAML, and MainWindow assigns its ServiceStatusViewModel data.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppSystemMonitor
{
    /// <summary>
    /// Interaction logic for RENBELIXServiceStatusControl.xaml
    /// </summary>
    public partial class RENBELIXServiceStatusControl : UserControl
    {
        public RENBELIXServiceStatusControl()
        {
            InitializeComponent();
        }
    }
}
