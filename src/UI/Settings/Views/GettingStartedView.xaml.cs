/*
 * Code-behind for the getting-started page, where clicking any of four elements switches the
 * settings window to another page by passing a view name string to
 * SettingsWindow.CurrentInstance.SelectPageItem.
 */
using System.Windows.Controls;
#region


#endregion

namespace WindowTop.UI.Settings.Views
{
    /// <summary>
    ///     Interaction logic for GettingStartedView.xaml
    /// </summary>
    public partial class GettingStartedView
    {
        public GettingStartedView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each handler ignores its sender and event arguments and uses the static
        /// SettingsWindow.CurrentInstance, so the jump goes to whichever settings window that
        /// property holds at click time.
        /// </summary>
        private void DisableEnableForCertainWindows_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SettingsWindow.CurrentInstance.SelectPageItem("ExclusionsView");
        }

        private void CustomizeToolBar_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SettingsWindow.CurrentInstance.SelectPageItem("ToolBarView");
        }

        private void ConfigureHotKeys_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SettingsWindow.CurrentInstance.SelectPageItem("HotKeysView");
        }

        private void FeaturesSettings_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SettingsWindow.CurrentInstance.SelectPageItem("FeaturesView");
        }
    }
}
