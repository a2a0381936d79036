/*
 * Keeps the system DPI read at Init and uses it to convert between 96-DPI device-independent units
 * and physical pixels and to trim window rectangles. Also moves work onto or off the WPF
 * dispatcher thread. Until Init runs, both scaling fields stay at 96. Background work is wrapped
 * so exceptions are logged and shown as a fatal-error toast, and by default it is serialised by
 * locking on App.Instance.
 */
using ModernWpf;
using NLog;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace WindowTop.Helpers
{
    public static class WpfHelpers
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// System DPI per axis; 96 means 100% scaling.
        /// </summary>
        private static int dpiX = 96;
        private static int dpiY = 96;

        public static void Init()
        {
            LoadDpiScaling();
        }

        /// <summary>
        /// Reads non-public static SystemParameters properties through reflection; if either is
        /// missing or the cast fails, both axes fall back to 96.
        /// </summary>
        private static void LoadDpiScaling()
        {
            try
            {
                dpiX = (int)typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
                dpiY = (int)typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            }
            catch (Exception)
            {
                log.Error("Failed to load DPI scaling settings. Assuming DPI is 96");

                dpiX = dpiY = 96;
            }
        }

        // to virtual
        public static double DpiXConvertToVirtual(double x, double dpiX)
        {
            return x * (96d / dpiX);
        }
        public static double DpiXConvertToVirtual(this double x)
        {
            return DpiXConvertToVirtual(x, dpiX);
        }

        // to real
        public static double DpiXConvertToReal(this double x)
        {
            return x * (dpiX / 96d);
        }

        // to virtual
        public static double DpiYConvertToVirtual(double y, double dpiY)
        {
            return y * (96d / dpiY);
        }
        public static double DpiYConvertToVirtual(double y)
        {
            return DpiYConvertToVirtual(y, dpiY);
        }

        // to real
        public static double DpiYConvertToReal(this double y)
        {
            return y * (dpiY / 96d);
        }

        public static bool IsOnUiThread()
        {
            return Application.Current.Dispatcher.CheckAccess();
        }

        /// <summary>
        /// On the UI thread the action moves to a new thread and this call returns at once. Off it,
        /// the action runs synchronously on the caller's thread, without the lock and without the
        /// exception wrapper.
        /// </summary>
        public static void EnsureRunNotInUiThread(Action actionToRun, bool lockThreads = true)
        {
            if (IsOnUiThread())
            {
                new Thread(() =>
                {
                    try
                    {
                        if (lockThreads)
                        {
                            // Locking on App.Instance serialises these actions with any other code
                            // that locks the same object.
                            lock (App.Instance)
                            {
                                actionToRun();
                            }
                        }
                        else
                        {
                            actionToRun();
                        }
                    }
                    catch (Exception err)
                    {
                        log.Fatal(err);
                        App.Instance.ToastManager.ShowFatalError(err);
                    }
                }).Start();
            }
            else
            {
                actionToRun();
            }
        }

        public static void EnsureRunInUiThread(Action action)
        {
            if (IsOnUiThread())
            {
                action?.Invoke();
            }
            else
            {
                RunInUiThread(action);
            }
        }

        /// <summary>
        /// Without waitForFinish, the action is queued and the call returns immediately. With it,
        /// the caller blocks until the action ends or waitTimeout milliseconds pass, and after a
        /// timeout the action may still run later. Called with waitForFinish from the UI thread,
        /// the queued action can't start until the wait times out.
        /// </summary>
        public static void RunInUiThread(Action action, bool waitForFinish = false, int waitTimeout = 1000)
        {
            if (!waitForFinish)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception err)
                    {
                        log.Fatal(err);
                        App.Instance.ToastManager.ShowFatalError(err);
                    }
                }));
            }
            else
            {
                AutoResetEvent waiter = new(false);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        action();
                        // The event is set after both success and failure, so an exception doesn't
                        // make the caller sit out the full timeout.
                        waiter.Set();
                    }
                    catch (Exception err)
                    {
                        log.Fatal(err);
                        App.Instance.ToastManager.ShowFatalError(err);
                        waiter.Set();
                    }
                }));
                waiter.WaitOne(waitTimeout);
            }
        }

        /// <summary>
        /// Unlike EnsureRunNotInUiThread, this starts a new thread even when the caller is already
        /// off the UI thread.
        /// </summary>
        public static void RunInNonUiThread(Action actionToRun, bool lockThreads = true)
        {
            new Thread(() =>
            {
                try
                {
                    if (lockThreads)
                    {
                        lock (App.Instance) actionToRun();
                    }
                    else
                    {
                        actionToRun();
                    }
                }
                catch (Exception err)
                {
                    log.Fatal(err);
                    App.Instance.ToastManager.ShowFatalError(err);
                }
            }).Start();
        }

        /// <summary>
        /// Rescales the DWM extended frame bounds by system DPI over the window's own DPI. Half the
        /// width difference between the full window rectangle and those bounds is taken as the
        /// border, and it is trimmed from the left, right and bottom of rect. For example, a
        /// 1016-px window with 1000-px bounds gives (1016 - 1000) / 2 = 8.
        /// </summary>
        public static void GetWindowRectWithoutShadow(IntPtr hWnd, ref Win32Native.RECT rect)
        {
            double dpiFactorForWindow = Win32Native.GetDpiForWindow(hWnd);

            Win32Native.RECT rectExtendedFrameBounds = new();
            Win32Wrapper.DwmGetWindowRect(hWnd, ref rectExtendedFrameBounds);
            rectExtendedFrameBounds.Left = (int)(rectExtendedFrameBounds.Left * (dpiX / dpiFactorForWindow));
            rectExtendedFrameBounds.Right = (int)(rectExtendedFrameBounds.Right * (dpiX / dpiFactorForWindow));
            rectExtendedFrameBounds.Top = (int)(rectExtendedFrameBounds.Top * (dpiY / dpiFactorForWindow));
            rectExtendedFrameBounds.Bottom = (int)(rectExtendedFrameBounds.Bottom * (dpiY / dpiFactorForWindow));

            Win32Native.GetWindowRect(hWnd, ref rect);
            int borderwidth = (rect.Right - rect.Left - (rectExtendedFrameBounds.Right - rectExtendedFrameBounds.Left)) / 2;
            rect.Left += borderwidth;
            rect.Right -= borderwidth;
            rect.Bottom -= borderwidth;
        }
    }
}
