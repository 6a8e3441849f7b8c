using System.Windows.Controls;

namespace AppSystemMonitor
{
    /// <summary>
    /// Interaction logic for SqlServiceStatusControl.xaml
    /// </summary>
    public partial class SqlServiceStatusControl : UserControl
    {
        public SqlServiceStatusControl()
        {
            // Loads the XAML markup; child elements are unavailable until this returns.
            InitializeComponent();
        }
    }
}
