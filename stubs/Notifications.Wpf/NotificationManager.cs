// Stand-in for the Notifications.Wpf library (not served by any registry here): each toast is a
// small topmost window at the bottom right of the work area, stacked above the ones still open.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Notifications.Wpf
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error
    }

    public class NotificationContent
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public NotificationType Type { get; set; }
    }

    public class NotificationManager
    {
        static readonly TimeSpan DefaultExpirationTime = TimeSpan.FromSeconds(5);
        static readonly List<Window> openToasts = new List<Window>();
        readonly Dispatcher dispatcher;

        /// <summary>A null dispatcher means the application's UI thread.</summary>
        public NotificationManager(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        /// <summary>May be called from any thread; the toast is shown on the dispatcher's thread.</summary>
        public void Show(object content, string areaName, TimeSpan? expirationTime, Action onClick, Action onClose)
        {
            dispatcher.BeginInvoke(new Action(() => ShowToast(content, expirationTime ?? DefaultExpirationTime, onClick, onClose)));
        }

        static void ShowToast(object content, TimeSpan expirationTime, Action onClick, Action onClose)
        {
            var panel = new StackPanel { Margin = new Thickness(12) };
            if (content is NotificationContent notification)
            {
                panel.Children.Add(new TextBlock { Text = notification.Title, FontWeight = FontWeights.Bold });
                panel.Children.Add(new TextBlock { Text = notification.Message, TextWrapping = TextWrapping.Wrap });
            }
            else
            {
                panel.Children.Add(new ContentPresenter { Content = content });
            }

            var toast = new Window
            {
                Content = panel,
                Width = 350,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false
            };
            var timer = new DispatcherTimer { Interval = expirationTime };
            timer.Tick += (sender, args) => toast.Close();
            toast.MouseLeftButtonUp += (sender, args) =>
            {
                onClick?.Invoke();
                toast.Close();
            };
            toast.Closed += (sender, args) =>
            {
                timer.Stop();
                openToasts.Remove(toast);
                onClose?.Invoke();
            };
            toast.Loaded += (sender, args) =>
            {
                double bottom = SystemParameters.WorkArea.Bottom;
                // Only the toasts opened before this one are placed yet; it stacks above them.
                foreach (var open in openToasts)
                {
                    if (open == toast)
                        break;
                    bottom = Math.Min(bottom, open.Top);
                }
                toast.Left = SystemParameters.WorkArea.Right - toast.ActualWidth - 8;
                toast.Top = bottom - toast.ActualHeight - 8;
            };
            openToasts.Add(toast);
            toast.Show();
            timer.Start();
        }
    }
}
