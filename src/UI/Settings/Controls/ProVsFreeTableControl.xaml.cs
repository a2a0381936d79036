/*
 * Only loads its XAML content; the code-behind adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowTop.UI.Settings.Controls
{
    public partial class ProVsFreeTableControl : UserControl
    {
        public ProVsFreeTableControl()
        {
            InitializeComponent();
        }
    }
}
