/*
 * A WPF user control whose only behaviour is loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace AppSystemMonitor
{
    public partial class WebServiceStatusControl : System.Windows.Controls.UserControl
    {
        #region Constructors

        public WebServiceStatusControl()
        {
            // Loads the XAML content; without this call the control shows nothing.
            InitializeComponent();
        }

        #endregion
    }
}
