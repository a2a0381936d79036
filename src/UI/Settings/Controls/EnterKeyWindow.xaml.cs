/*
 * Collects a product key, asks ActivationManager to apply it, and reports the outcome with toast
 * notifications. An empty entry is rejected before any activation call. Otherwise the loading icon
 * is shown and both buttons are disabled until one of the two callbacks runs. Success raises
 * ValidKeyEnteredEvent and closes the window. Failure shows the given reason and re-enables the
 * buttons so the user can try again.
 */
using System;
using System.Windows;
using FontAwesome.WPF;
using Notifications.Wpf;
using SourceChord.FluentWPF;
using Unclassified.TxLib;
using WindowTop.Logic;
using WindowTop.DataUnits;

namespace WindowTop.UI.Settings.Controls
{
    public partial class EnterKeyWindow : AcrylicWindow
    {
        public EnterKeyWindow()
        {
            InitializeComponent();
        }

        public event EventHandler ValidKeyEnteredEvent;

        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            var productKey = ProductKeyInput.Text;
            // Only the exact empty string is rejected here; a key made only of spaces still goes
            // to ActivationManager.
            if (productKey == string.Empty)
            {
                App.Instance.ToastManager.Show(NotificationType.Error, Tx.T("No product key provided"),
                    Tx.T("Please enter a product key and try again"));
                return;
            }

            LoadingIcon.Visibility = Visibility.Visible;
            // With both buttons off, a second request cannot start and the window cannot be closed
            // from its button while the first request is pending.
            ApplyButton.IsEnabled = CloseButton.IsEnabled = false;

            ActivationManager.SetActivationKey(productKey, () =>
                {
                    App.Instance.ToastManager.Show(NotificationType.Success, Tx.T("WindowTop is activated!"),
                        Tx.T("WindowTop has been successfully activated by the product key"));
                    // The event is raised before Close, so listeners react while this window is
                    // still open.
                    ValidKeyEnteredEvent?.Invoke(this, EventArgs.Empty);
                    Close();
                },
                failureReason =>
                {
                    App.Instance.ToastManager.Show(NotificationType.Error, Tx.T("Activation failed"),
                        failureReason);
                    LoadingIcon.Visibility = Visibility.Hidden;
                    // The entered text is kept, so the user can correct it and apply again.
                    ApplyButton.IsEnabled = CloseButton.IsEnabled = true;
                });
        }

        private void OnActivatedEvent()
        {
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
