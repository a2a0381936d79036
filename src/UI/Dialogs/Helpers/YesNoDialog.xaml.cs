using System;
using System.Windows;
using SourceChord.FluentWPF;
using Unclassified.TxLib;

namespace WindowTop.UI.Dialogs.Helpers
{
    /// <summary>
    /// A question with Yes and No. Either answer raises its event and then closes the dialog;
    /// closing it another way raises neither.
    /// </summary>
    public partial class YesNoDialog : AcrylicWindow
    {
        public YesNoDialog()
        {
            InitializeComponent();
            Title = App.AppName;
            YesButton.Content = Tx.T("Yes");
            NoButton.Content = Tx.T("No");
            DontShowCheckBox.Content = Tx.T("Do not show this again");
        }

        public event EventHandler OnYesEvent;
        public event EventHandler OnNoEvent;

        /// <summary>
        /// Tells that a feature needs the full version; Yes opens the licence page of the settings.
        /// </summary>
        public static void ShowNotActivatedYesNoDialog()
        {
            var dialog = new YesNoDialog
            {
                Message = { Text = Tx.T("This feature is available in the full version only_ Would you like to get it now_") }
            };
            dialog.OnYesEvent += (sender, args) => App.Instance.OpenSettingsWindow("LicenseView");
            dialog.Show();
        }

        /// <summary>
        /// Builds the question without showing it. onAnswer gets whether Yes was chosen and whether
        /// to ask again, which is the case while the don't-show box is left unchecked.
        /// </summary>
        public static YesNoDialog AskRunAsAdminDialog(Action<bool, bool> onAnswer)
        {
            var dialog = new YesNoDialog
            {
                Message = { Text = Tx.T("_ASK_RUN_AS_ADMIN_MESSAGE_") }
            };
            dialog.DontShowCheckBox.Visibility = Visibility.Visible;
            dialog.OnYesEvent += (sender, args) => onAnswer(true, dialog.DontShowCheckBox.IsChecked != true);
            dialog.OnNoEvent += (sender, args) => onAnswer(false, dialog.DontShowCheckBox.IsChecked != true);
            return dialog;
        }

        private void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnYesEvent?.Invoke(this, EventArgs.Empty);
            Close();
        }

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            OnNoEvent?.Invoke(this, EventArgs.Empty);
            Close();
        }
    }
}
