/*
 * Wraps the Notifications.Wpf manager with shortcuts that build a NotificationContent from a type,
 * title and message. Each shortcut passes that content to the library's Show along with the expiry
 * and the click and close callbacks. ShowError, ShowNotification and ShowFatalError all go through
 * the typed Show overload, each fixing the notification type and a default title.
 */
using System;
using System.Windows.Threading;
using Notifications.Wpf;

namespace WindowTop.UI.Toast
{
    public class ToastManager : NotificationManager
    {
        public ToastManager() : base((Dispatcher) null)
        {
        }
        
        public void Show(NotificationType type, string title, string message, TimeSpan? expirationTime = null, string areaName = "", Action onClick = null, Action onClose = null)
        {
            var content = new NotificationContent
            {
                Title = title,
                Message = message,
                Type = type,
            };
            Show(content, "", expirationTime, onClick, onClose);
        }
        
        /// <summary>
        /// An error with no expiry given stays for ten seconds; an explicit value is passed on
        /// unchanged.
        /// </summary>
        public void ShowError(string message, Action onClick = null, Action onClose = null, TimeSpan? expirationTime = null)
        {
            if (expirationTime == null)
                expirationTime = TimeSpan.FromSeconds(10);
            
            Show(NotificationType.Error, "WindowTop Error", message, expirationTime, "", onClick, onClose);
        }
        
        public void ShowNotification(string message, string title="WindowTop", Action onClick = null, Action onClose = null, TimeSpan? expirationTime = null)
        {
            Show(NotificationType.Information, title, message, expirationTime, "", onClick, onClose);
        }
        
        /// <summary>
        /// The message names the operation when one is given: for operationName "Save" it reads
        /// Operation "Save" Failed, a line break, then the exception message. No expiry or
        /// callbacks are passed.
        /// </summary>
        public void ShowFatalError(Exception e, string operationName=null)
        {
            Show(NotificationType.Error, "WindowTop Fatal Error", 
                operationName == null ? "Operation Failed" + Environment.NewLine + e.Message : "Operation \"" + operationName + "\" Failed" + Environment.NewLine + e.Message);
        }
    }
}
