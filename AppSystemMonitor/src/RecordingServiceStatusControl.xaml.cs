/*
 * Code-behind for the recording server status row in the tray popup; it only loads its XAML, and
 * MainWindow assigns its ServiceStatusViewModel data.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppSystemMonitor
{
    /// <summary>
    /// Interaction logic for RecordingServiceStatusControl.xaml
    /// </summary>
    public partial class RecordingServiceStatusControl : UserControl
    {
        public RecordingServiceStatusControl()
        {
            InitializeComponent();
        }
    }
}
