using System.Windows;
using SourceChord.FluentWPF;
using Unclassified.TxLib;

namespace WindowTop.UI.Dialogs
{
    /// <summary>
    /// Tells what the full version adds, with the licence buttons. The buttons hook this window
    /// themselves when loaded, so an open key window closes when this one is activated.
    /// </summary>
    public partial class SuggestProVerDialog : AcrylicWindow
    {
        public SuggestProVerDialog()
        {
            InitializeComponent();
            Title = Tx.T("Get the full version");
            FeaturesText.Text = Tx.T("_FULL_VERSION_FEATURES_MESSAGE_");
            DontShowCheckBox.Content = Tx.T("Do not show this again");
            DontShowCheckBox.IsChecked = !WindowTop.Settings.Values.Activation.ShowSuggestProVerDialog;
        }

        /// <summary>
        /// Checking the box stops the dialog at the next starts; unchecking it again restores that.
        /// </summary>
        private void DontShowCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            WindowTop.Settings.Values.Activation.ShowSuggestProVerDialog = DontShowCheckBox.IsChecked != true;
        }
    }
}
