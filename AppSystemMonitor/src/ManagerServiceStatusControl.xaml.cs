/*
 * Code-behind for the system manager status row in the tray popup; it only loads its XAML, and
 * MainWindow assigns the ServiceStatusViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppSystemMonitor
{
    /// <summary>
    /// Interaction logic for ManagerServiceStatusControl.xaml
    /// </summary>
    public partial class ManagerServiceStatusControl : UserControl
    {
        public ManagerServiceStatusControl()
        {
            InitializeComponent();
        }
    }
}
