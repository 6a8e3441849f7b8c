/*
 * WPF user control code-behind whose constructor only loads the control's XAML markup.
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
            // Without this call the markup is never loaded and the control shows nothing.
            InitializeComponent();
        }
    }
}
