/*
 * Gathers process-wide helpers for the application: deciding whether the running copy is installed
 * or portable, registering or removing a logon scheduled task through schtasks, checking an RSS
 * feed for a newer release, and reading startup arguments and privileges. Install detection is
 * computed once and cached in static fields, and SetStartWithWindows relies on it before creating
 * the task. The startup flag in Settings is written only after schtasks was launched. The argument
 * added to the task's command line is what IsStartedBySystem and IsStartedByUserOrSystem later
 * look for. The update check handles its response in a continuation, so results arrive through
 * callbacks rather than a return value.
 */
using ModernWpf;
using NLog;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Unclassified.TxLib;
using Forms = System.Windows.Forms;

namespace WindowTop.Helpers
{
    public class AppCommon
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by the first IsInstalled call, after which isInstalled is returned without reading
        /// the file system or registry again.
        /// </summary>
        private static bool isInstalledChecked = false;
        private static bool isInstalled = false;
        /// <summary>
        /// Once set, IsStartWithWindows returns the saved setting directly instead of repeating its
        /// first-call steps.
        /// </summary>
        private static bool isStartWithWindowsChecked = false;

        /// <summary>
        /// Uninstall entry under the 32-bit registry view of HKLM; its InstallLocation value holds
        /// the folder the installer wrote.
        /// </summary>
        private const string INNOSETUP_UNINSTALL_REG_KEY32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{CE6D6727-0A03-46C0-8C23-C997906F0A1E}_is1";
        private const string RUN_WINDOWTOP_AS_ADMIN_TASKNAME = "Run WindowTop as Admin on startup";
        private const string ARG_CMD_RUN_BY_SCHTASKS = "runby_schtasks";

        /// <summary>
        /// Returns the registered install folder, or null when the key or value is missing, when
        /// the value isn't a string, or when the registry read throws, since exceptions are
        /// swallowed here.
        /// </summary>
        public static string GetInstallLocation()
        {
            string result = null;
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(INNOSETUP_UNINSTALL_REG_KEY32))
                {
                    object value = key?.GetValue("InstallLocation");
                    if (value != null) result = value as string;
                }
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// Treats the copy as installed when its base directory contains the Program Files path, or
        /// else contains the registered install folder. Contains is an ordinal substring test, so a
        /// base directory of C:\Program Files\App\ matches C:\Program Files. The first answer is
        /// cached for the rest of the process.
        /// </summary>
        public static bool IsInstalled()
        {
            if (isInstalledChecked) return isInstalled;
            isInstalledChecked = true;

            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (AppDomain.CurrentDomain.BaseDirectory.Contains(programFiles))
            {
                isInstalled = true;
                return true;
            }

            string installedPath = GetInstallLocation();
            // With no installer record, a copy outside Program Files counts as portable.
            if (installedPath == null)
            {
                isInstalled = false;
                return false;
            }

            isInstalled = AppDomain.CurrentDomain.BaseDirectory.Contains(installedPath);
            return isInstalled;
        }

        /// <summary>
        /// Portable copies report false whatever the saved setting is; otherwise the answer comes
        /// from Settings, not from querying the scheduled task.
        /// </summary>
        public static bool IsStartWithWindows()
        {
            if (!IsInstalled())
                return false;

            if (isStartWithWindowsChecked)
                return Settings.Values.General.StartWithWindows;

            IsAdministrator();
            isStartWithWindowsChecked = true;

            return Settings.Values.General.StartWithWindows;
        }

        /// <summary>
        /// Runs schtasks with the given arguments in a hidden window using the runas verb. Returns
        /// false with an error toast when the process isn't elevated, when Start reports no new
        /// process, or when Start throws. True only means schtasks was launched, because the method
        /// neither waits for it nor reads its exit code.
        /// </summary>
        private static bool SchTasksExecuteCommand(string command, string operationName)
        {
            if (!IsAdministrator())
            {
                App.Instance.ToastManager.ShowError(Tx.T("_NOTIFY_NEED_TO_RUN_AS_ADMIN_MESSAGE_"));
                return false;
            }

            using var p = new Process();
            p.StartInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "schtasks",
                Arguments = command,
                UseShellExecute = true,
                Verb = "runas"
            };

            try
            {
                if (!p.Start())
                {
                    App.Instance.ToastManager.ShowError($"Operation \"{operationName}\" Failed");
                    return false;
                }
            }
            catch (Exception err)
            {
                App.Instance.ToastManager.ShowFatalError(err, operationName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set, if true, WindowTop to start with Windows, if false stop it.
        /// </summary>
        public static bool SetStartWithWindows(bool enable)
        {
            // The startup-folder shortcut is removed first in both branches, leaving logon startup
            // to the scheduled task.
            string lnkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), App.AppName + ".lnk");
            if (File.Exists(lnkPath)) File.Delete(lnkPath);

            if (enable)
            {
                // Enabling is refused for portable copies, but the shortcut above has already been
                // deleted by then.
                if (!IsInstalled())
                {
                    App.Instance.ToastManager.Show(Notifications.Wpf.NotificationType.Error, Tx.T("Not allowed in portable mode"), Tx.T("WindowTop must be installed to make it start with Windows"));
                    return false;
                }

                // The path is quoted, since an installed copy sits under Program Files. onlogon
                // runs the task at every logon, "/rl highest" runs it elevated, and /f
                // replaces a task of the same name. The trailing argument lets IsStartedBySystem
                // recognise the launch. The setting is saved only after schtasks starts.
                if (!SchTasksExecuteCommand($@"/create /sc onlogon /tn ""{RUN_WINDOWTOP_AS_ADMIN_TASKNAME}"" /tr ""\""{Forms.Application.ExecutablePath}\"" {ARG_CMD_RUN_BY_SCHTASKS} "" /rl highest /f", Tx.T("Set WindowTop to start with Windows")))
                    return false;

                Settings.Values.General.StartWithWindows = true;
            }
            else
            {
                // /f skips the confirmation prompt, so the hidden schtasks window never waits for
                // input.
                if (!SchTasksExecuteCommand($@"/delete /tn ""{RUN_WINDOWTOP_AS_ADMIN_TASKNAME}"" /f", Tx.T("Unset WindowTop to start with Windows")))
                    return false;

                Settings.Values.General.StartWithWindows = false;
            }

            return true;
        }

        /// <summary>
        /// Compares a feed title such as "v1.12.3-beta" with the running version. Every "v" and
        /// "-beta" is stripped, and then up to three dot-separated parts are compared in order
        /// against Major, Minor and Build. The first part that differs decides: 1.12.3 against a
        /// current 1.11.9 returns true at the second part. Equal parts or a non-numeric part return
        /// false.
        /// </summary>
        private static bool IsNewVersion(Version currentVer, string testVer)
        {
            testVer = testVer.Replace("v", "");
            testVer = testVer.Replace("-beta", "");

            string[] testVerArr = testVer.Split('.');
            int[] currentVerArr = new int[]
            {
                currentVer.Major,
                currentVer.Minor,
                currentVer.Build
            };

            for (int i = 0; i < testVerArr.Length; i++)
            {
                if (i + 1 > 3) return false;

                if (!int.TryParse(testVerArr[i], out int testVerItem))
                    return false;

                int currentVerItem = currentVerArr[i];

                if (currentVerItem != testVerItem)
                {
                    if (testVerItem > currentVerItem) return true;
                    else return false;
                }
            }
            return false;
        }

        /// <param name="onNewVersionEvent">version, different from current application version</param>
        public static void CheckForNewVersion(Action<string> onNewVersionEvent = null, Action onLastVersionEvent = null, Action onFailureEvent = null, bool showError = true)
        {
            // Stamped before anything else, so the time is recorded even when the check fails.
            Settings.Values.General.Updates.LastUpdateCheckTime = DateTime.Now.ToString(CultureInfo.InvariantCulture);

            Version currentVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            if (currentVersion == null)
            {
                onFailureEvent?.Invoke();
                return;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Settings.Values.General.Updates.FeedUrl);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            // Exceptions from starting the request land in the outer handler, while those from
            // reading or parsing the response land in the inner one. Each handler shows a toast
            // only when showError is set, then calls onFailureEvent.
            try
            {
                var awaiter = request.GetResponseAsync().GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    try
                    {
                        using HttpWebResponse response = (HttpWebResponse)awaiter.GetResult();
                        using Stream responseStream = response.GetResponseStream();
                        using XmlReader reader = XmlReader.Create(responseStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
                        var feed = System.Xml.Linq.XDocument.Load(reader);
                        // Items are walked in feed order, and the first title passing the beta
                        // filter decides. If it is newer, onNewVersionEvent runs and the method
                        // returns; otherwise the loop breaks. Later items aren't examined, so a
                        // newer version listed after an older one goes unreported.
                        foreach (var item in feed.XPathSelectElements("/rss/channel/item/title"))
                        {
                            string newVersion = item.Value;
                            // Beta titles are skipped unless beta versions are enabled in the
                            // settings.
                            if (Settings.Values.General.Updates.IncludeBetaVersions || !newVersion.Contains("-beta"))
                            {
                                if (!IsNewVersion(currentVersion, newVersion))
                                    break;

                                onNewVersionEvent?.Invoke(newVersion);
                                return;
                            }
                        }

                        // Told only once the feed was read and held no newer version.
                        onLastVersionEvent?.Invoke();
                    }
                    catch (Exception err)
                    {
                        if (showError)
                            App.Instance.ToastManager.ShowError(string.Format(Tx.T("Failed to check for updates_ Error_ X"), err.Message));
                        onFailureEvent?.Invoke();
                    }
                });
            }
            catch (Exception err)
            {
                if (showError)
                    App.Instance.ToastManager.ShowError(string.Format(Tx.T("Failed to check for updates_ Error_ X"), err.Message));
                onFailureEvent?.Invoke();
            }
        }

        /// <summary>
        /// Counts processes whose name matches the entry assembly's file name; a count above one
        /// means another instance runs beside this one.
        /// </summary>
        public static bool IsAppAlreadyRunning()
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location)).Length > 1;
        }

        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// A first argument other than the scheduled-task marker returns false.
        /// </summary>
        public static bool IsStartedByUserOrSystem(StartupEventArgs startupEventArgs)
        {
            // if there is no args, then the application has been started by the user.
            return startupEventArgs.Args.Length == 0
                || startupEventArgs.Args[0] == ARG_CMD_RUN_BY_SCHTASKS; // or, if started by task schedule as administrator;
        }

        /// <summary>
        /// Only the marker that the scheduled task passes counts; any other first argument, or
        /// none, returns false.
        /// </summary>
        public static bool IsStartedBySystem(StartupEventArgs startupEventArgs)
        {
            return startupEventArgs.Args.Length > 0
                && startupEventArgs.Args[0] == ARG_CMD_RUN_BY_SCHTASKS; // started by task schedule as administrator;
        }
    }
}
