/*
 * A settings page that shows the current license type and hosts a LicenseButtonsControl. On load
 * it sets the label, points the buttons control at the settings window, and recomputes the label
 * when a trial starts or a valid key is entered. Links and purchase clicks open in the default
 * browser through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Notifications.Wpf;
using Unclassified.TxLib;
using WindowTop.Logic;
using WindowTop.UI.Settings.Controls;

namespace WindowTop.UI.Settings.Views
{
    public partial class LicenseView
    {
        public LicenseView()
        {
            InitializeComponent();
        }

        ~LicenseView()
        {
            // Detaches the buttons control from its parent window's Activated event, but only
            // while a settings window instance still exists.
            if (SettingsWindow.CurrentInstance != null) LicenseButtonsControl.UnsetParentWindow();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI is opened through the shell so the default browser handles it; the handler
            // does not wait for it, since the shell may hand it to a browser already running.
            using (var _ = new Process
            {
                StartInfo =
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true,
                }
            })
            {
                _.Start();
            }

            // Marking the event handled keeps the Hyperlink from trying to navigate on its own.
            e.Handled = true;
        }

        private void UpdateLicenseType()
        {
            // The checks run in order: not full means Free, full with a trial means Pro with days
            // left (for example 12 fills the count in the translated format), and anything else
            // means Pro.
            if (!ActivationManager.IsFullVersion)
                LicenseTypeLabel.Text = Tx.T("Free _For non commercial usage_");
            else if (ActivationManager.IsTrialMode)
                LicenseTypeLabel.Text = string.Format(Tx.T("Pro _X days left_"), ActivationManager.DaysLeft);
            else
                LicenseTypeLabel.Text = Tx.T("Pro");
        }

        private void LicenseView_OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateLicenseType();
            // Watches the settings window so that activating it closes an open key window.
            LicenseButtonsControl.SetParentWindow(SettingsWindow.CurrentInstance);
            LicenseButtonsControl.Start30DaysTrialEvent += (sender2, args) => { UpdateLicenseType(); };
            LicenseButtonsControl.ValidKeyEnteredEvent += (sender2, args) => { UpdateLicenseType(); };
        }

        private void PurchaseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://store.example/purchase/");
        }

        private void OnProductLicenseInfoClick(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://store.example/purchase/");
        }
    }
}
