/*
 * Shows the trial, enter-key and purchase buttons, with their visibility set by
 * ActivationManager's state, and opens at most one EnterKeyWindow at a time. It listens to a
 * parent window's Activated event, so clicking that window closes an open key window.
 * SetParentWindow and UnsetParentWindow let a host choose which window is watched. A successful
 * key entry and a trial start are passed on as this control's own events, so the host can refresh.
 * Several handlers return early when App.Instance is null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Unclassified.TxLib;
using WindowTop.Logic;

namespace WindowTop.UI.Settings.Controls
{
    public partial class LicenseButtonsControl : UserControl
    {
        private Window parentWindow;

        public LicenseButtonsControl()
        {
            InitializeComponent();
        }

        public event EventHandler ValidKeyEnteredEvent;
        public event EventHandler Start30DaysTrialEvent;

        private void LicenseButtonsControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateLicenseButtons();
            // The window that contains this control is watched once the control is loaded.
            SetParentWindow(Window.GetWindow(this));
        }

        public void SetParentWindow(Window parentWindow)
        {
            // Without an App instance nothing is subscribed and the stored window stays unchanged.
            if (App.Instance == null) return;
            this.parentWindow = parentWindow;
            parentWindow.Activated += ParentWindowOnActivated;
        }

        public void UnsetParentWindow()
        {
            if (parentWindow == null) return;
            // Only the last stored window is detached; the field keeps its reference.
            parentWindow.Activated -= ParentWindowOnActivated;
        }

        private void LicenseButtonsControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (App.Instance == null) return;
            // Detaches the Activated handler from the stored window when the control leaves the
            // visual tree.
            parentWindow.Activated -= ParentWindowOnActivated;
        }

        private void ParentWindowOnActivated(object sender, EventArgs e)
        {
            // close the enterKeyWindow when the main window activated (e.g. the main window is clicked)
            if (enterKeyWindowClosing) return;
            // The flag set in Closing skips this while the key window is already closing, because
            // WPF rejects Close on a window that is in the middle of closing.
            enterKeyWindow?.Close();
        }

        private void UpdateLicenseButtons()
        {
            if (App.Instance == null) return;
            // Free version: the trial button shows only if no trial was ever registered, so a
            // trial can be started once.
            if (!ActivationManager.IsFullVersion)
            {
                Start30DaysTrialButton.Visibility = WindowTop.Settings.Values.Activation.TrialRegisterTime == null
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                return;
            }

            // This point is reached only when IsFullVersion is true, so during a trial only the
            // trial button is hidden and key entry and purchase stay available.
            if (ActivationManager.IsTrialMode)
            {
                Start30DaysTrialButton.Visibility = Visibility.Collapsed;
                return;
            }

            // A full, non-trial license hides both activation buttons and relabels the purchase
            // button.
            SetProductKeyButton.Visibility = Visibility.Collapsed;
            Start30DaysTrialButton.Visibility = Visibility.Collapsed;
            PurchaseButton.Content = Tx.T("Purchase another key");
        }

        private void Start30DaysTrialButton_OnClick(object sender, RoutedEventArgs e)
        {
            ActivationManager.SetTrialMode();
            Start30DaysTrialButton.Visibility = Visibility.Collapsed;
            App.Instance.ToastManager.Show(Notifications.Wpf.NotificationType.Success,
                Tx.T("_30 days trial started"), Tx.T("_30_DAYS_TRIAL_STARTED_NOTIFICATION_MESSAGE_"),
                TimeSpan.FromSeconds(15));
            // Runs again because SetTrialMode changed the state the visibility rules read.
            UpdateLicenseButtons();
            Start30DaysTrialEvent?.Invoke(this, EventArgs.Empty);
        }

        private void PurchaseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://store.example/purchase/");
        }

        /// <summary>
        /// Null when no key window is open; set on open and cleared in its Closed handler.
        /// </summary>
        private EnterKeyWindow enterKeyWindow;
        /// <summary>
        /// True from the key window's Closing event until its Closed event.
        /// </summary>
        private bool enterKeyWindowClosing;

        private void SetProductKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A second click while a key window is open does nothing.
            if (enterKeyWindow != null) return;
            enterKeyWindow = new EnterKeyWindow
            {
                Owner = Window.GetWindow(this)
            };
            enterKeyWindow.Closing += (CancelEventHandler)((o, args) => { enterKeyWindowClosing = true; });
            enterKeyWindow.Closed += (EventHandler)((o, args) =>
            {
                // Clearing the reference in Closed lets the next click create a new window.
                enterKeyWindow = null;
                enterKeyWindowClosing = false;
            });
            enterKeyWindow.ValidKeyEnteredEvent += (EventHandler)((o, args) =>
            {
                UpdateLicenseButtons();
                ValidKeyEnteredEvent?.Invoke(this, EventArgs.Empty);
            });
            // Show is used instead of ShowDialog, so the owner stays clickable, and activating it
            // closes this window.
            enterKeyWindow.Show();
        }
    }
}
