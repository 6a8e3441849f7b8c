using System.Windows;
using System.Windows.Controls;

namespace AppSystemMonitor
{
    /// <summary>
    /// Interaction logic for FenlefenServiceStatusControl.xaml
    /// </summary>
    public partial class FenlefenServiceStatusControl : UserControl
    {
        public FenlefenServiceStatusControl()
        {
            // Builds the visual tree from XAML; must run before touching child controls.
            InitializeComponent();
        }
    }
}
