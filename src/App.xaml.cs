/*
 * Starts the tray app: it loads translations, settings, cache and language, keeps a single running
 * instance, may relaunch itself elevated, then starts the activation, window, hotkey and tray
 * subsystems, queues startup dialogs and runs a background loop. The same executable takes a role
 * from its first argument: a user or system start, an "app_admin" elevated copy that waits for the
 * previous instance to leave, or a "launcher" copy that watches the app process by id and restarts
 * it when it exits, up to a crash limit. The main instance spawns that launcher with its own
 * process id, and ExitProgram kills it before shutting down. SettingsSection gives settings groups
 * a setter that saves only on change.
 */
using Notifications.Wpf;
using NLog;
using SourceChord.FluentWPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Threading;
using System.Globalization;

using WindowTop.Logic;
using Unclassified.TxLib;

using WindowTop.Helpers;
using WindowTop.UI.Dialogs.Helpers;
using WindowTop.UI.Toast;
using WindowTop.UI.Tray;
using WindowTop.UI.Settings;
using WindowTop.UI.Dialogs;

namespace WindowTop
{
    public partial class App : Application
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Startup dialogs in display order; ShowNextStartupDialog shows and removes the front
        /// entry, and each dialog's Closed event calls it again.
        /// </summary>
        readonly List<AcrylicWindow> startupDialogs = new List<AcrylicWindow>();
        /// <summary>
        /// Reused while open; OpenSettingsWindow builds a new one once this is null or closed.
        /// </summary>
        SettingsWindow settingsWindow;
        /// <summary>
        /// Cleared by the dialog's own Closed handler, so a non-null value means a dialog exists
        /// that has not closed yet.
        /// </summary>
        SuggestProVerDialog suggestProVerDialog;

        public static string AppName { get; } = "WindowTop";
        /// <summary>
        /// Set by ExitProgram or by the launcher's final toasts; both background loops poll it to
        /// stop.
        /// </summary>
        public static bool Exited { get; private set; } = false;
        public static App Instance { get; private set; }
        public ToastManager ToastManager { get; private set; }

        /// <summary>
        /// Holds the OnRunning thread in the app role or the OnMonitorRunning thread in the
        /// launcher role.
        /// </summary>
        Thread onRunningThread;
        /// <summary>
        /// Time since the last trial check; null unless trial mode was active at startup or
        /// OnActivationStateChanged created it.
        /// </summary>
        Stopwatch watch_Check30DaysTrial;

        /// <summary>
        /// In the launcher role, the watched app process; replaced by each restarted copy.
        /// </summary>
        Process appProcess;
        /// <summary>
        /// In the app role, the watching launcher; ExitProgram kills it.
        /// </summary>
        Process launcherProcess;

        /// <summary>
        /// With AppMaxCrashCount at 4, crashes 1 to 3 restart the app and the 4th ends the
        /// launcher; isAppCrashed stops one exit from being counted twice.
        /// </summary>
        int appCrashCount = 0;
        bool isAppCrashed = false;
        const int AppMaxCrashCount = 4;

        /// <summary>
        /// Values of the first command-line argument that select the role of this process.
        /// </summary>
        const string ARG_CMD_APP_ADMIN = "app_admin";
        const string ARG_CMD_APP_LAUNCHER = "launcher";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            OnStartup(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Set first because code reached later, such as the launcher's monitor thread, goes
            // through App.Instance.
            Instance = this;

            WpfHelpers.Init();
            // Created before any branch below that can show a toast.
            ToastManager = new ToastManager();

            // Translations must be loaded before SetDefinedLanguage calls Tx.SetCulture and before
            // any Tx.T text is shown.
            Tx.LoadFromEmbeddedResource("WindowTop.languages.txd");

            log.Info("Load settings");
            // Settings and cache are loaded before the language and admin choices below read them.
            Settings.Load();

            log.Info("Loading cached data");
            Cache.Load();

            SetDefinedLanguage();

            // Only one instance can run concurrently
            if (AppCommon.IsStartedByUserOrSystem(e))
            {
                if (AppCommon.IsAppAlreadyRunning())
                {
                    // Started by system: should exit quietly 
                    if (!AppCommon.IsStartedBySystem(e))
                    {
                        // Shutdown waits for the toast to close so the user sees the warning.
                        ToastManager.Show(NotificationType.Warning, AppName,
                        "Some other instance of the application is already running (or starting up).", TimeSpan.FromSeconds(10),
                        onClose: () => { Application.Current.Shutdown(); });
                    }
                    else
                    {
                        // A system start leaves without any message.
                        Shutdown();
                    }

                    // Both branches return here, so the rest of startup runs only in a single
                    // instance.
                    return;
                }
                // Started by user (like manually double clicking exe) 

                if (AppCommon.IsInstalled() || (!Settings.Values.General.AskForRunAsAdmin && Settings.Values.General.IsRunAsAdmin))
                {
                    // Elevates when installed, or when the user chose admin and asked not to be
                    // asked again; if the relaunch fails, startup goes on unelevated.
                    if (!AppCommon.IsAdministrator())
                    {
                        if (RunAdminInstanceAndExitProgram()) { return; }
                    }
                }
            }
            else
            {
                // Launcher instance of the application that ran as normal user and started "Elevatd" instance of it
                // An "Elevated" started WindowTop normally shares arguments, so we can check it's value to determine if we are running as the launcher instance or not
                var instanceID = e.Args[0];

                // Any first argument other than the two cases, such as "app <id>" from a restart,
                // falls through to the normal app startup.
                switch (instanceID) {
                    // Args[1] is the process id passed by StartLauncherProcess; a missing or
                    // non-numeric value throws out of OnStartup.
                    case ARG_CMD_APP_LAUNCHER:

                        // the app instance is trying to run as admin
                        int id = int.Parse(e.Args[1]);

                        // get the process instance that started this "launcher" instance; one that
                        // has already exited gives null
                        try { appProcess = Process.GetProcessById(id); }
                        catch (ArgumentException) { appProcess = null; }

                        // With the app alive, this process only monitors it and skips the main
                        // startup; if the app has already gone, the break makes this process run
                        // the full app itself.
                        if(appProcess != null)
                        {
                            // watch the instance scan and get any "crash" or "exited" events
                            onRunningThread = new Thread(OnMonitorRunning);
                            onRunningThread.Start();
                            return;
                        }

                        break;

                    // The elevated copy polls every 500 ms until the earlier instance is gone
                    // before touching shared data.
                    case ARG_CMD_APP_ADMIN:
                        // this is a new instance started as admin, and we need to wait for the original process to exit before continuing (data strucutres can be locked during data save or smiler actions, and we don't want to start this instance in this situation. we're gonna wait for it to close)
                        var sw = Stopwatch.StartNew();
                        while (AppCommon.IsAppAlreadyRunning())
                        {
                            if (sw.Elapsed.Seconds >= 20)
                            {

                                // The copy ends when the toast closes, so the toast is seen.
                                ToastManager.ShowError(Tx.T("Failed to run WindowTop as Admin_ The original process did not exited in a reasonable time"),
                                    onClose: () => Application.Current.Shutdown());
                                // Returns with no subsystems started; only the error toast keeps
                                // this copy alive until it closes.
                                return;
                            }

                            Thread.Sleep(500);
                        }
                        break;
                }
            }


            /////////////////////////////////
            // START MAIN APP PROCESS

            // Load activation state as early as possible so users could activate their things
            log.Info("Loading activation state");
            // Activation state is read before WindowManager starts and before the trial stopwatch
            // decision below.
            ActivationManager.LoadActivationState();

            log.Info("Load Window Manager subsystem");
            // Window manager, hotkeys and tray are set up before the startup dialogs, which may
            // act on them.
            WindowManager.Init();

            log.Info("Loading hotkeys");
            HotKeyManager.Init();

            log.Info("Creating system tray");
            TrayManager.Init();

            SetUpStartupDialogs();


            // A user or system start and the elevated copy each spawn a fresh launcher; a copy
            // restarted by a launcher ("app <id>") reuses it by id. Any other arguments give null
            // from GetLauncherProcess, so ExitProgram has nothing to kill.
            launcherProcess = AppCommon.IsStartedByUserOrSystem(e) || (e.Args.Length > 0 && e.Args[0] == ARG_CMD_APP_ADMIN)
                ? StartLauncherProcess()
                : GetLauncherProcess(e);


            log.Info("Start background thread loop");
            if (ActivationManager.IsTrialMode)
            {
                // Only started in trial mode; OnRunning uses it to recheck the trial.
                watch_Check30DaysTrial = Stopwatch.StartNew();
            }


            onRunningThread = new Thread(OnRunning);
            onRunningThread.Start();
        }

        public bool RunAdminInstanceAndExitProgram()
        {
            try
            {
                // The "runas" verb with shell execute asks Windows for elevation; an exception
                // from Start, such as when the prompt is declined, lands in the catch and returns
                // false so the caller keeps running.
                var appAdminRunner = new Process()
                {
                    StartInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location)
                    {
                        Arguments = ARG_CMD_APP_ADMIN,
                        UseShellExecute = true,
                        Verb = "runas"
                    }
                };

                bool startedAsElevated = appAdminRunner.Start();

                if (!startedAsElevated)
                {
                    ToastManager.ShowError("Failed to start WindowTop as admin");
                }

                // Called whatever Start returned; returning true tells callers to stop their own
                // work.
                ExitProgram();

                return true;
            }
            catch (Exception ex)
            {
                ToastManager.ShowFatalError(ex, "Start WindowTop as Admin");
            }

            return false;
        }

        /// <summary>
        /// Returns the process from "launcher &lt;id&gt;" arguments, or null for other arguments;
        /// GetProcessById throws if that process is not running.
        /// </summary>
        static Process GetAppProcess(StartupEventArgs e)
        {
            if (e.Args.Length < 2)
                return null;

            if (e.Args[0] != ARG_CMD_APP_LAUNCHER)
                return null;

            return Process.GetProcessById(int.Parse(e.Args[1]));
        }

        /// <summary>
        /// Matches the "app &lt;id&gt;" arguments that OnMonitorRunning passes on restart, yielding
        /// the launcher that started this copy.
        /// </summary>
        static Process GetLauncherProcess(StartupEventArgs e)
        {
            if (e.Args.Length < 2)
                return null;

            if (e.Args[0] != "app")
                return null;

            return Process.GetProcessById(int.Parse(e.Args[1]));
        }

        /// <summary>
        /// Starts a copy of this executable as "launcher &lt;pid&gt;", e.g. "launcher 4321", so it
        /// can watch this process.
        /// </summary>
        static Process StartLauncherProcess()
        {
            var currentProcess = Process.GetCurrentProcess();

            var p2 = new Process();
            p2.StartInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location)
            {
                Arguments = $"{ARG_CMD_APP_LAUNCHER} {currentProcess.Id}"
            };
            p2.Start();

            return p2;
        }

        void RegisterStartupDialog(AcrylicWindow dialog)
        {
            // Closing any registered dialog shows the next one, so dialogs appear one at a time in
            // registration order.
            dialog.Closed += (sender, args) => ShowNextStartupDialog();
            startupDialogs.Add(dialog);
        }

        bool isStartupDialogShown;

        void ShowNextStartupDialog()
        {
            // When the list is empty this becomes false, telling a late registration that the
            // chain has ended and must be restarted.
            isStartupDialogShown = startupDialogs.Count > 0;
            if (!isStartupDialogShown)
                return;

            startupDialogs[0].Show();
            startupDialogs.RemoveAt(0);
        }

        void SetUpStartupDialogs()
        {
            void RegisterStartupDialogIfNeeded()
            {
                // Asks only when installed, running as admin, not yet set to start with Windows
                // and the user has not opted out.
                if (AppCommon.IsInstalled() && AppCommon.IsAdministrator() && !AppCommon.IsStartWithWindows() && Settings.Values.General.AskForStartWithWindows)
                {
                    var startWithWindowsDialog = new YesNoDialog
                    {
                        Message = { Text = Tx.T("Would you like WindowTop to start with Windows") }
                    };
                    startWithWindowsDialog.DontShowCheckBox.Visibility = Visibility.Visible;
                    // Pre-checked, so either answer turns off the question unless the user
                    // unchecks it.
                    startWithWindowsDialog.DontShowCheckBox.IsChecked = true;
                    startWithWindowsDialog.OnYesEvent += (sender, args) =>
                    {
                        // Example: box checked gives IsChecked true, so AskForStartWithWindows
                        // becomes false.
                        Settings.Values.General.AskForStartWithWindows = !(startWithWindowsDialog.DontShowCheckBox.IsChecked == true);
                        AppCommon.SetStartWithWindows(true);
                    };
                    startWithWindowsDialog.OnNoEvent += (sender, args) =>
                    {
                        Settings.Values.General.AskForStartWithWindows = !(startWithWindowsDialog.DontShowCheckBox.IsChecked == true);
                    };
                    RegisterStartupDialog(startWithWindowsDialog);
                }
            }

            void RegisterSuggestProVerIfNeeded()
            {
                if (!ActivationManager.IsFullVersion && Settings.Values.Activation.ShowSuggestProVerDialog)
                {
                    // Passing false builds the dialog without showing it, leaving the timing to
                    // the startup queue.
                    OpenSuggestProVerDialog(false);
                    RegisterStartupDialog(suggestProVerDialog);
                }
            }

            void RegisterNewVersionDialogIfNeeded()
            {
                // The first run only records the current time in invariant format and skips the
                // check; an unparsable value is reset the same way.
                if (Settings.Values.General.Updates.LastUpdateCheckTime == null)
                {
                    Settings.Values.General.Updates.LastUpdateCheckTime = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                    return;
                }

                if (!DateTime.TryParse(Settings.Values.General.Updates.LastUpdateCheckTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime updateCheckDate))
                {
                    Settings.Values.General.Updates.LastUpdateCheckTime = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                    return;
                }

                // Example: a stored time 5 days ago gives 5 >= 3, so a check runs; 1 day ago does
                // not.
                if ((DateTime.Now - updateCheckDate).TotalDays >= 3)
                {
                    AppCommon.CheckForNewVersion(version =>
                    {
                        var dialog = new YesNoDialog
                        {
                            Message = { Text = string.Format(Tx.T("A new version has been released _X_ would you like to download it now_"), version) }
                        };
                        // Yes opens the download page through the shell's default browser.
                        dialog.OnYesEvent += (sender, args) =>
                        {
                            Process.Start("https://app-website.example/");
                        };
                        RegisterStartupDialog(dialog);
                        // The answer comes after the queue may have run out, so it is restarted.
                        if (!isStartupDialogShown)
                            ShowNextStartupDialog();
                    }, null, null, true);
                }
            }

            void RegisterRunAsAdminDialogIfNeeded()
            {
                // Asks only when not installed, not admin and the user has not opted out.
                if (!AppCommon.IsInstalled() && !AppCommon.IsAdministrator() && Settings.Values.General.AskForRunAsAdmin)
                {
                    var runAsAdminDialog = YesNoDialog.AskRunAsAdminDialog((isUserChooseYes, showSuggestion) =>
                    {
                        // Saving the choice with AskForRunAsAdmin off and IsRunAsAdmin true makes
                        // later starts elevate without asking in OnStartup.
                        Settings.Values.General.AskForRunAsAdmin = showSuggestion;
                        if (isUserChooseYes)
                        {
                            // The admin choice is recorded only if the relaunch call reported
                            // success.
                            if (RunAdminInstanceAndExitProgram())
                            {
                                Settings.Values.General.IsRunAsAdmin = true;
                            }
                        }
                        else
                        {
                            Settings.Values.General.IsRunAsAdmin = false;
                        }
                    });
                    RegisterStartupDialog(runAsAdminDialog);
                }
            }


            // Registration order sets display order; the update dialog may join later from its
            // callback.
            RegisterRunAsAdminDialogIfNeeded();
            RegisterStartupDialogIfNeeded();
            RegisterSuggestProVerIfNeeded();
            RegisterNewVersionDialogIfNeeded();
            ShowNextStartupDialog();
        }


        /// <summary>
        /// Polls about every 10 ms until Exited; exceptions are logged and the loop continues, so
        /// one failing pass does not stop window processing.
        /// </summary>
        public void OnRunning()
        {
            while (!Exited)
            {
                Thread.Sleep(10);

                try
                {
                    if (ActivationManager.IsTrialMode && ActivationManager.IsFullVersion)
                    {
                        // A null stopwatch makes the comparison false, so no check runs; otherwise
                        // the check runs once an hour has passed since the last restart.
                        if (watch_Check30DaysTrial?.Elapsed.Hours >= 1)
                        {
                            // The handlers of the state change touch windows, so it runs on the UI thread.
                            Dispatcher.Invoke(RefreshActivationState);
                            watch_Check30DaysTrial.Restart();
                        }
                    }

                    // Window processing runs on this background thread, not the UI thread.
                    WindowManager.Process();
                }
                catch (Exception ex)
                {
                    log.Fatal(ex);
                }
            }
        }

        /// <summary>
        /// Rechecks the trial; when it has ended, stops the trial timer through
        /// OnActivationStateChanged and shows a toast whose click opens the license page.
        /// </summary>
        private void RefreshActivationState()
        {
            log.Info("Checking activation state");

            ActivationManager.UpdateTrailMode();
            if (!ActivationManager.IsTrialMode)
            {
                OnActivationStateChanged();
                ToastManager.Show(NotificationType.Error, Tx.T("WindowTop 30 days trial expired"), Tx.T("_30_DAYS_TRIAL_EXPIRED_NOTIFICATION_MESSAGE_"), TimeSpan.FromSeconds(20),
                    onClick: () => { OpenSettingsWindow("LicenseView"); });
            }
        }

        /// <summary>
        /// Launcher loop: once per second, refreshes cached process information and checks whether
        /// the watched app has exited.
        /// </summary>
        public void OnMonitorRunning()
        {
            try
            {
                while (!Exited)
                {
                    Thread.Sleep(1000);

                    if (!isAppCrashed)
                    {
                        appProcess.Refresh();
                        // Any exit counts as a crash; a normal exit does not reach here because
                        // ExitProgram kills this launcher first.
                        if (appProcess.HasExited)
                        {
                            isAppCrashed = true;

                            appCrashCount++;

                            if (appCrashCount < AppMaxCrashCount)
                            {
                                // Example: the second crash shows "(2/4)" and restarts.
                                Instance.ToastManager.ShowError($"WindowTop just crashed ({appCrashCount}/{AppMaxCrashCount}). Restarting the program...");

                                // The restarted copy gets "app <launcher pid>", so it reuses this
                                // launcher through GetLauncherProcess instead of spawning another.
                                appProcess = new Process()
                                {
                                    StartInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().Location)
                                    {
                                        Arguments = $"app {Process.GetCurrentProcess().Id}"
                                    }
                                };

                                if (!appProcess.Start())
                                {
                                    Instance.ToastManager.ShowError("WindowTop failed to restart itself. The app will now close",
                                    onClose: () => { Application.Current.Shutdown(); Exited = true; });
                                }

                                // In the else branch the flag stays true, so the loop only idles
                                // until the toast closes and sets Exited.
                                isAppCrashed = false;
                            }
                            else
                            {
                                Instance.ToastManager.Show(NotificationType.Error, "WindowTop Error", "WindowTop crashed multiple times. The program will exit now", onClose: () => { Application.Current.Shutdown(); Exited = true; });
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An unexpected error ends monitoring; the app process is left running.
                log.Fatal(e);
                Instance.ToastManager.ShowFatalError(e);
                // Closing that last toast ends the launcher.
                Instance.Dispatcher.BeginInvoke(new Action(() => Instance.ShutdownMode = ShutdownMode.OnLastWindowClose));
                return;
            }
        }

        /// <summary>
        /// Reuses an open settings window and switches it to the requested page instead of opening
        /// a second one.
        /// </summary>
        public void OpenSettingsWindow(string settingsPage = "GettingStartedView")
        {
            if (settingsWindow == null || settingsWindow.IsClosed)
            {
                settingsWindow = new SettingsWindow(settingsPage);
                settingsWindow.Show();
            } else
            {
                settingsWindow.SelectPageItem(settingsPage);
                settingsWindow.Show();
            }
        }

        /// <summary>
        /// An existing dialog is brought to the front; showDialog false only creates it, for the
        /// startup queue to show.
        /// </summary>
        public void OpenSuggestProVerDialog(bool showDialog)
        {
            if (suggestProVerDialog == null)
            {
                suggestProVerDialog = new SuggestProVerDialog();
                suggestProVerDialog.Closed += (sender, args) => suggestProVerDialog = null;
                if (showDialog)
                    suggestProVerDialog.Show();
            } else
            {
                suggestProVerDialog.Activate();
            }

        }

        public void CloseSettingsWindow()
        {
            if (settingsWindow == null || settingsWindow.IsClosed)
                return;

            settingsWindow?.Close();
            settingsWindow = null;
        }
        /// <summary>
        /// The launcher is killed first so its monitor does not count this exit as a crash; Exited
        /// then stops both loops.
        /// </summary>
        public void ExitProgram()
        {
            log.Info("Exit program event");

            launcherProcess?.Kill();
            Exited = true;

            AutoMovableWinsManager.StopElementsManager();

            // Clearing windows, hiding the tray and shutdown happen while holding the window
            // list's lock object.
            lock (WindowManager.Windows)
            {
                WindowManager.ClearAllWindows();
                TrayManager.HideTrayIcon();

                if (onRunningThread != null && onRunningThread.IsAlive)
                    onRunningThread.Abort();

                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Example: a "de-AT" UI culture gives "de" and German; "fr" falls back to English.
        /// </summary>
        void SetDefinedLanguage()
        {
            Settings.GeneralType.LanguageType defLang = Settings.Values.General.Language;

            // Unknown (not picked yet) is resolved once and saved, so later starts keep that choice even if the OS
            // language changes.
            if (defLang == Settings.GeneralType.LanguageType.Unknown)
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "zh":
                        defLang = Settings.GeneralType.LanguageType.Chinese;
                        break;

                    case "de":
                        defLang = Settings.GeneralType.LanguageType.German;
                        break;

                    default:
                        defLang = Settings.GeneralType.LanguageType.English;
                        break;
                }

                Settings.Values.General.Language = defLang;
            }

            SetLanguage(defLang);
        }

        /// <summary>
        /// Maps the enum to a culture code, e.g. Chinese to "zh-cn", sets it for Tx and for the
        /// calling thread only, then stores it in settings.
        /// </summary>
        public void SetLanguage(Settings.GeneralType.LanguageType language, bool showNotification = false)
        {
            string codeForCulture;

            switch (language)
            {
                case (Settings.GeneralType.LanguageType.Chinese):
                    codeForCulture = "zh-cn";
                    break;

                case (Settings.GeneralType.LanguageType.German):
                    codeForCulture = "de";
                    break;

                default:
                    codeForCulture = "en";
                    break;
            }

            Tx.SetCulture(codeForCulture);

            CultureInfo cultureInfo = CultureInfo.GetCultureInfo(codeForCulture);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            Settings.Values.General.Language = language;

            if (showNotification)
            {
                Instance.ToastManager.Show(NotificationType.Information,
                    Tx.T("Language changed"), $"{Tx.T("The language changed to")} {language}");
            }
        }

        /// <summary>
        /// Keeps the trial stopwatch running only for a full version in trial mode, matching the
        /// condition OnRunning checks, then informs WindowManager.
        /// </summary>
        public void OnActivationStateChanged()
        {
            // Check trail time
            if (!ActivationManager.IsFullVersion)
            {
                // Stop trail watch
                if (watch_Check30DaysTrial != null && watch_Check30DaysTrial.IsRunning)
                    watch_Check30DaysTrial.Stop();

            }

            else
            {
                if (ActivationManager.IsTrialMode)
                {
                    if (watch_Check30DaysTrial == null)
                        watch_Check30DaysTrial = Stopwatch.StartNew();
                    else if (!watch_Check30DaysTrial.IsRunning)
                        watch_Check30DaysTrial.Start();
                }
                else
                {
                    if (watch_Check30DaysTrial != null && watch_Check30DaysTrial.IsRunning)
                        watch_Check30DaysTrial.Stop();
                }
            }

            WindowManager.OnActivationStateChanged();
        }
    }

    /// <summary>
    /// Base for settings groups whose property setters call SetValue.
    /// </summary>
    public class SettingsSection
    {
        /// <summary>
        /// A null value is replaced by a new default instance when T allows it; for types like
        /// string, which lack a parameterless constructor, the exception is swallowed and null
        /// stays.
        /// </summary>
        protected void SetValue<T>(T value, ref T propertyValue)
        {
            if (value == null)
            {
                try
                {
                    value = Activator.CreateInstance<T>();
                }
                catch
                {
                }
            }

            // No save happens when nothing changes, e.g. setting true over true or null over null;
            // any real change is stored and saved at once.
            if (value == null && propertyValue == null
                || propertyValue != null && propertyValue.Equals(value))
            {
                return;
            }

            propertyValue = value;
            Settings.Save();
        }
    }
}
