/*
 * Shows a small toolbar window above a managed window, centred under WindowManager.TopArrow, and
 * mirrors that window's modes (set top, shrink, dark, opacity, glass) as selected or unselected
 * button styles. Setting WindowItem refreshes every button and popup control from the window.
 * ShowToolBar then places the toolbar and starts an auto-hide timer; the timer checks the mouse
 * and window positions and calls HideToolBar, which moves the toolbar off screen. Each feature
 * button has a cached selected flag and a one-shot 500 ms timer that opens or closes its popup on
 * the UI thread. Clicks call WindowItem with callbacks that update the other buttons, because
 * dark, opacity and glass each unselect the other two. In preview mode, clicks only toggle styles,
 * and the popups start from the saved feature defaults.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using SourceChord.FluentWPF;
using NLog;
using WindowTop.DataUnits;
using WindowTop.Helpers;
using WindowTop.Logic;
using static WindowTop.Settings;
using WindowTop.UI.Dialogs.Helpers;
using Timer = System.Timers.Timer;

namespace WindowTop.UI
{
    /// <summary>
    /// Toolbar shown above the managed window
    /// </summary>
    public partial class WTToolBar : AcrylicWindow
    {
        #region Vars

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        // Currently managed window //
        private WindowItem windowItem;

        // Hide/set autoHide flag when the mouse leaves/enters the toolbar
        private readonly Timer autoHideTimer;

        // Button status
        private bool setShrinkButtonSelected;
        /// <summary>
        /// Each of these flags holds the style last applied to its button. The Enable* and
        /// Update*UI methods compare against it and skip restyling when nothing changed, so every
        /// direct SetButtonSelectedStyle call must also set the matching flag, or later refreshes
        /// will go wrong.
        /// </summary>
        private bool setShrinkInteractButtonSelected;
        private bool setTopButtonSelected;
        private bool setDarkButtonSelected;
        private bool setOpacityButtonSelected;
        private bool setGlassButtonSelected;

        // Passthru indicators to avoid unnecessary proccessing
        private readonly Timer timerShowOpacityPopup;
        /// <summary>
        /// Each flag is copied from its popup's IsOpen on the UI thread whenever the popup's timer
        /// toggles it. AutoHideEvent runs on a timer thread and reads these copies instead of the
        /// popups. The glass and dark handlers also use them to ignore value changes made while
        /// their popup is closed, such as the updates made by UpdateGlassButtonUI.
        /// </summary>
        private bool opacityPopupOpen;
        private readonly Timer timerShowDarkmodePopup;
        private bool showDarkmodePopupOpen;
        private readonly Timer timerShowGlassPopup;
        private bool glassPopupOpen;
        private readonly Timer timerShrinkPopup;
        private bool shrinkPopupOpen;

        // Mouse and window position memory
        private int lastMouseXPos;
        /// <summary>
        /// These are recorded by ShowToolBar and, for the mouse, again on each auto-hide tick.
        /// AutoHideEvent compares them with the current positions to tell whether the mouse moved
        /// or the managed window was dragged since the last check.
        /// </summary>
        private int lastMouseYPos;
        private int lastWindowXPos;
        private int lastWindowYPos;
        /// <summary>
        /// Toolbar width in pixels, used to centre the toolbar under the arrow. A value of -1 means
        /// the width is unknown. With -1, the width check in ShowToolBar never matches, so the
        /// toolbar is measured and placed a second time.
        /// </summary>
        private double xSize = -1;

        /// <summary>
        /// Set once in the constructor. When true, the toolbar is not topmost, auto-hide is never
        /// wired up, and the feature buttons only flip their own styles without touching a window.
        /// </summary>
        private readonly bool isPreviewMode;

        #endregion Vars

        #region Properties

        /// <summary>
        /// The setter goes through SetWindowItem, so assigning a window also refreshes all buttons.
        /// The value must not be null, because that refresh reads the window's mode flags.
        /// </summary>
        public WindowItem WindowItem
        {
            get => windowItem;
            set => SetWindowItem(value);
        }

        // Use an ivar to avoid problems with Visibility property
        public bool IsShown { get; set; }

        /// <summary>
        /// Native handle, read in the constructor while the window is briefly shown; every
        /// SetWindowPos call in this class uses it.
        /// </summary>
        public IntPtr Hwnd { get; }

        #endregion Properties

        #region Constructor & Load config

        /// <summary>
        /// These record which buttons the configured menu list turned on, separately from their
        /// current Visibility. ShowToolBar reads showSetDarkButton and showGlassButton so it brings
        /// dark and glass back for unshrunk windows only when they were configured.
        /// </summary>
        private bool showSetTopButton = true;
        private bool showShrinkButton = true;

        private bool showSetDarkButton = true;
        private bool showOpacityButton = true;
        private bool showGlassButton = true;

        /// <summary>
        /// Creates the window fully transparent and shows it once so that it gets its native
        /// handle. It then reads that handle, removes the window from the program switcher and
        /// hides it again, before any content can be seen.
        /// </summary>
        public WTToolBar(bool isPreviewMode = false)
        {
            log.Info("Creating WTToolBar UI");
            InitializeComponent();
            windowItem = null;

            if (!isPreviewMode)
            {
                Topmost = true;
            }

            this.isPreviewMode = isPreviewMode;

            Opacity = 0;
            Show();

            Hwnd = new WindowInteropHelper(this).Handle;

            // Remove toolbar from alt-tab and set to top
            Win32Wrapper.RemoveWindowFromProgramSwitcher(Hwnd);

            Hide();
            Opacity = 255;

            // Outside preview mode, the timer is wired to AutoHideEvent with a 500 ms interval but
            // stays disabled until ShowToolBar enables it. In preview mode it is created but never
            // subscribed, so starting or stopping it there has no effect.
            autoHideTimer = new Timer();
            if (!isPreviewMode)
            {
                autoHideTimer.Elapsed += AutoHideEvent;
                autoHideTimer.Interval = 500;
            }
            else
            {
                // There is no window item in preview mode, so the window gets an extra native
                // style and the popup labels and sliders start from the saved feature defaults.
                Win32Wrapper.AddWindowStyle(Hwnd, 0x40000000u);
                SetOpacityValue(Values.Features.OpacityMode.OpacityLevel, true);

                GlassSlider_Blur_UpdateText(Values.Features.GlassMode.BlurLevel);
                GlassSlider_Blur_UpdateSlider(Values.Features.GlassMode.BlurLevel);

                UpdatePercentageText(Values.Features.GlassMode.BrightnessLevel, BrightnessLevelPercentage);
                UpdatePercentageSlider(Values.Features.GlassMode.BrightnessLevel, brightnessSlider);

                UpdatePercentageText(Values.Features.GlassMode.BackgroundLevel, backgroundLevelPercentage);
                UpdatePercentageSlider(Values.Features.GlassMode.BackgroundLevel, backgroundSlider);
                darkBackgroundCheckbox.IsChecked = Values.Features.GlassMode.DarkBackground;

                UpdatePercentageText(Values.Features.GlassMode.ImagesLevel, imagesLevelPercentage);
                UpdatePercentageSlider(Values.Features.GlassMode.ImagesLevel, imagesLevelSlider);

                UpdatePercentageText(Values.Features.GlassMode.TextsLevel, textsLevelPercentage);
                UpdatePercentageSlider(Values.Features.GlassMode.TextsLevel, textsLevelSlider);
            }

            // Show/Hide OpacityPopup
            timerShowOpacityPopup = new Timer();
            // Each popup timer fires once (AutoReset false) and starts disabled. Hovering a button
            // enables it, and if nothing disables it within 500 ms, its handler toggles the popup.
            // Leaving the button before then disables the timer, which cancels the pending open.
            timerShowOpacityPopup.Elapsed += ShowHideOpacityPopup;
            timerShowOpacityPopup.AutoReset = false;
            timerShowOpacityPopup.Interval = 500;
            timerShowOpacityPopup.Enabled = false;

            // Show/Hide DarkPopup
            timerShowDarkmodePopup = new Timer();
            timerShowDarkmodePopup.Elapsed += ShowHideDarkModePopup;
            timerShowDarkmodePopup.AutoReset = false;
            timerShowDarkmodePopup.Interval = 500;
            timerShowDarkmodePopup.Enabled = false;

            // Show/Hide GlassPopup
            timerShowGlassPopup = new Timer();
            timerShowGlassPopup.Elapsed += ShowHideGlassPopup;
            timerShowGlassPopup.AutoReset = false;
            timerShowGlassPopup.Interval = 500;
            timerShowGlassPopup.Enabled = false;

            // Show/Hide ShrinkPopup
            timerShrinkPopup = new Timer();
            timerShrinkPopup.Elapsed += ShowHideShrinkPopup;
            timerShrinkPopup.AutoReset = false;
            timerShrinkPopup.Interval = 500;
            timerShrinkPopup.Enabled = false;

            // Load user settings (visibility)
            LoadSettings();
        }

        /// <summary>
        /// Timer callbacks run on a pool thread, so this runs its work synchronously on the UI
        /// dispatcher before touching the popup. It flips IsOpen, so the same timer opens the popup
        /// after hovering the button and closes it after the mouse leaves the popup.
        /// </summary>
        private void ShowHideShrinkPopup(object sender, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WpfHelperHacks.SetAlignment();
                shrinkPopup.IsOpen = !shrinkPopup.IsOpen;
                shrinkPopupOpen = shrinkPopup.IsOpen;

                timerShrinkPopup.Enabled = false;
            });
        }
        /// <summary>
        /// Same toggle as the shrink popup, for the dark mode popup. AutoHideEvent and the dark
        /// filter-images checkbox read the copied flag.
        /// </summary>
        private void ShowHideDarkModePopup(object sender, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WpfHelperHacks.SetAlignment();
                darkModePopup.IsOpen = !darkModePopup.IsOpen;
                showDarkmodePopupOpen = darkModePopup.IsOpen;

                timerShowDarkmodePopup.Enabled = false;
            });
        }

        /// <summary>
        /// Starts the 500 ms countdown to open the popup. If the popup is already open it returns
        /// first, because running the timer would then close it.
        /// </summary>
        private void SetDarkButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (darkModePopup.IsOpen)
            {
                return;
            }
            timerShowDarkmodePopup.Enabled = true;
        }

        /// <summary>
        /// If the popup is closed, this cancels a pending open. If it is open, the timer stays
        /// enabled, so the popup closes after 500 ms unless the mouse moves into the popup, which
        /// disables the timer.
        /// </summary>
        private void SetDarkButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            timerShowDarkmodePopup.Enabled = darkModePopup.IsOpen;
        }

        private void DarkModePopup_OnMouseEnter(object sender, MouseEventArgs e)
        {
            timerShowDarkmodePopup.Enabled = false;
        }

        /// <summary>
        /// Leaving the popup starts the countdown that closes it through the toggle in
        /// ShowHideDarkModePopup.
        /// </summary>
        private void DarkModePopup_OnMouseLeave(object sender, MouseEventArgs e)
        {
            timerShowDarkmodePopup.Enabled = true;
        }

        /// <summary>
        /// Rebuilds which buttons are visible from Values.ToolBar.MenuButtons. All buttons are
        /// collapsed first, then each listed button is made visible. The list order has no effect
        /// here, and a repeated entry just sets the same button visible again. Glass is shown only
        /// in the full version; otherwise it stays collapsed even when listed. The mouse-interact
        /// button is never shown here; only ShowToolBar shows it, for windows in live preview mode.
        /// </summary>
        public void LoadSettings()
        {
            var buttonsOrder = Values.ToolBar.MenuButtons;

            // Set all the buttons to not visible
            shrinkButton.Visibility = shrinkMouseInteractButton.Visibility = setDarkButton.Visibility = setTopButton.Visibility = opacityButton.Visibility = glassButton.Visibility = Visibility.Collapsed;

            showSetTopButton = showOpacityButton = showShrinkButton = showSetDarkButton = showGlassButton = false;

            foreach (var button in buttonsOrder)
            {
                Button settingButton = null;
                switch(button)
                {
                    case ToolBarType.ToolbarMenuButtons.SetTop:
                        settingButton = setTopButton;
                        showSetTopButton = true;
                        break;
                    case ToolBarType.ToolbarMenuButtons.Opacity:
                        settingButton = opacityButton;
                        showOpacityButton = true;
                        break;
                    case ToolBarType.ToolbarMenuButtons.Shrink:
                        settingButton = shrinkButton;
                        showShrinkButton = true;
                        break;
                    case ToolBarType.ToolbarMenuButtons.SetDark:
                        settingButton = setDarkButton;
                        showSetDarkButton = true;
                        break;
                    case ToolBarType.ToolbarMenuButtons.Glass:
                        if (ActivationManager.IsFullVersion)
                        {
                            settingButton = glassButton;
                            showGlassButton = true;
                        }
                        break;
                }

                if (settingButton != null)
                {
                    settingButton.Visibility = Visibility.Visible;
                }
            }

            // The set of visible buttons may have changed, so the cached width no longer applies;
            // -1 makes ShowToolBar measure the width again before centring.
            xSize = -1;

            LoadHotKeys();
        }

        /// <summary>
        /// Shows each button's hot key as its tooltip; a button with no hot key configured loses
        /// its tooltip.
        /// </summary>
        public void LoadHotKeys()
        {
            UpdateHotkeyForControl(ref shrinkButton, Values.HotKeys.ActiveWinShrink);
            UpdateHotkeyForControl(ref shrinkMouseInteractButton, Values.HotKeys.ActiveShrinkMouseInteract);
            UpdateHotkeyForControl(ref setDarkButton, Values.HotKeys.ActiveWinSetDark);
            UpdateHotkeyForControl(ref setTopButton, Values.HotKeys.ActiveWinSetTop);
            UpdateHotkeyForControl(ref opacityButton, Values.HotKeys.ActiveWinSetOpacity);
            UpdateHotkeyForControl(ref glassButton, Values.HotKeys.ActiveWinSetGlass);
        }

        /// <summary>
        /// The button is passed by ref but never reassigned. A tooltip is rewritten, together with
        /// its 1000 ms show delay, only when its text differs from the hot key's string, so
        /// repeated calls with the same keys change nothing. Any tooltip already on the button must
        /// be a string because of the cast in the comparison.
        /// </summary>
        internal static void UpdateHotkeyForControl(ref Button button, HotKey hotKey)
        {
            if (hotKey != null)
            {
                // Avoid unnecessary CP calls
                if (button.ToolTip == null || (string) button.ToolTip != hotKey.ToString())
                {
                    button.ToolTip = hotKey.ToString();
                    ToolTipService.SetInitialShowDelay(button, 1000);
                }
            }
            else if (button.ToolTip != null)
            {
                button.ToolTip = null;
            }
        }

        #endregion Constructor & Load config

        #region Common methods

        /// <summary>
        /// Update The StackControl variable (for example select the corresponding button)
        /// </summary>
        private void UpdateUiFromCurrentWindow()
        {
            // Each of these reads windowItem, so this must only run once a window item has been
            // set.
            UpdateShrinkButtonUI();
            UpdateShrinkInteractButtonUI();
            UpdateSetTopButtonUI();
            UpdateSetDarkButtonUI();
            UpdateOpacityButtonUI();
            UpdateGlassButtonUI();
        }

        /// <summary>
        /// Update the window item to the one passed as argument
        /// And setup the window
        /// </summary>
        /// <param name="windowItem">The new window item</param>
        private void SetWindowItem(WindowItem windowItem)
        {
            this.windowItem = windowItem;
            UpdateUiFromCurrentWindow();
        }

        /// <summary>
        /// Called after each feature change on the managed window and at the end of ShowToolBar, so
        /// the toolbar is placed again with the same insert-after handle used for positioning.
        /// </summary>
        public void MoveToolbarToToop()
        {
            Win32Native.SetWindowPos(Hwnd, new IntPtr(-1), 0, 0, 0, 0, 19);
        }

        #endregion Common methods

        #region Show/Hide

        /// <summary>
        /// Does nothing while windowItem reports IsShrinkMode. Otherwise it refreshes the buttons
        /// and decides which ones apply. It then shows the toolbar, centres it under the top arrow,
        /// starts auto-hide, and records the positions that AutoHideEvent compares against. Finally
        /// it raises the window's toolbar-shown event.
        /// </summary>
        public void ShowToolBar()
        {
            if (windowItem.IsShrinkMode)
            {
                return;
            }

            UpdateUiFromCurrentWindow();

            // A window with a ShrinkParentWindow is treated as shrunk: dark and glass are
            // collapsed. The mouse-interact button appears only when that window's shrink manager
            // is in live preview mode. Each Visibility is assigned only when it differs, so
            // buttons that are already correct are left as they are.
            if (WindowItem.ShrinkParentWindow != null)
            {
                if (showSetDarkButton && setDarkButton.Visibility != Visibility.Collapsed)
                {
                    setDarkButton.Visibility = Visibility.Collapsed;
                }
                if (showGlassButton && glassButton.Visibility != Visibility.Collapsed)
                {
                    glassButton.Visibility = Visibility.Collapsed;
                }

                if (WindowItem.ShrinkParentWindow.ShrinkManagerItem?.IsLivePreviewMode == true)
                {
                    if (shrinkMouseInteractButton.Visibility != Visibility.Visible)
                    {
                        shrinkMouseInteractButton.Visibility = Visibility.Visible;
                    }
                    UpdateShrinkInteractButtonUI();
                }
                else
                {
                    if (shrinkMouseInteractButton.Visibility != Visibility.Collapsed)
                    {
                        shrinkMouseInteractButton.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // For a window that is not shrunk, dark and glass come back only if LoadSettings
                // found them configured; for glass, that also requires the full version.
                if (showSetDarkButton && setDarkButton.Visibility != Visibility.Visible)
                {
                    setDarkButton.Visibility = Visibility.Visible;
                }
                if (showGlassButton && glassButton.Visibility != Visibility.Visible)
                {
                    glassButton.Visibility = Visibility.Visible;
                }

                if (shrinkMouseInteractButton.Visibility != Visibility.Collapsed)
                {
                    shrinkMouseInteractButton.Visibility = Visibility.Collapsed;
                }
            }

            Show();

            // Put the toolbar in position
            Win32Native.SetWindowPos(Hwnd, new IntPtr(-1),
                (int)(WindowManager.TopArrow.XPos + WindowManager.TopArrow.XSize / 2 - xSize / 2),
                (int)(WindowManager.TopArrow.YPos + WindowManager.TopArrow.YSize), 0, 0, 17);

            // The first placement uses the cached width. GetWindowRect then gives the real pixel
            // width, and if it differs the toolbar is placed again. Example: an arrow at XPos 1000
            // with XSize 40 and a measured width of 300 gives X = 1000 + 20 - 150 = 870. Y is just
            // below the arrow, at YPos + YSize.
            var rect = new Win32Native.RECT();
            if (Win32Native.GetWindowRect(Hwnd, ref rect))
            {
                var width = rect.Right - rect.Left;
                if (width != (int)xSize)
                {
                    xSize = width;
                    Win32Native.SetWindowPos(Hwnd, new IntPtr(-1),
                        (int)(WindowManager.TopArrow.XPos + WindowManager.TopArrow.XSize / 2 - xSize / 2),
                        (int)(WindowManager.TopArrow.YPos + WindowManager.TopArrow.YSize), 0, 0, 17);
                }
            }

            MoveToolbarToToop();

            // From here the timer ticks every 500 ms. The first tick compares against the mouse
            // and window positions recorded just below.
            autoHideTimer.Enabled = true;

            lastMouseXPos = WindowManager.MousePos.X;
            lastMouseYPos = WindowManager.MousePos.Y;
            lastWindowXPos = windowItem.X;
            lastWindowYPos = windowItem.Y;

            // OpacitySlider_ValueChanged checks this flag, so slider changes only affect the
            // window while the toolbar is shown.
            IsShown = true;

            WindowItem.OnToolbarShownEvent();
            return;
        }

        /// <summary>
        /// Moves the window to the far corner of the virtual screen, collapses it and clears
        /// IsShown. It sets WPF properties, so it must run on the UI thread. It leaves the
        /// auto-hide timer as it is; AutoHideEvent disables the timer after calling this.
        /// </summary>
        public void HideToolBar()
        {
            Left = SystemParameters.VirtualScreenWidth;
            Top = SystemParameters.VirtualScreenHeight;
            Visibility = Visibility.Collapsed;
            IsShown = false;
        }

        /// <summary>
        /// Runs on a timer thread every 500 ms while enabled. The toolbar stays up only if the
        /// managed window has not moved since ShowToolBar, and a dark, opacity or glass popup is
        /// open or the mouse is in the arrow's vertical band. In the band case, the mouse must also
        /// have moved or be within the arrow's horizontal span. Example: YPos 100 and YSize 30 give
        /// a band from Y 100 to 134 inclusive. In every other case the toolbar is hidden.
        /// </summary>
        private void AutoHideEvent(Object source, ElapsedEventArgs e)
        {
            //Evitar Ocultar Toolbar cuando la ventana se mueve
            if (windowItem.X == lastWindowXPos && windowItem.Y == lastWindowYPos)
            {
                // The mouse position is sampled before the popup check, so a tick spent with a
                // popup open still updates the baseline for the next comparison.
                var mouseMoved = lastMouseXPos != WindowManager.MousePos.X || lastMouseYPos != WindowManager.MousePos.Y;
                lastMouseXPos = WindowManager.MousePos.X;
                lastMouseYPos = WindowManager.MousePos.Y;

                if (opacityPopupOpen || glassPopupOpen || showDarkmodePopupOpen) // avoid closing toolbar during popups
                {
                    return;
                }

                // Comprobar si ratón encima
                if (WindowManager.MousePos.Y >= WindowManager.TopArrow.YPos &&
                    WindowManager.MousePos.Y <= WindowManager.TopArrow.YPos + WindowManager.TopArrow.YSize + 4)
                {
                    // Si se ha movido el ratón actualizamos el tiempo hasta refrescamiento Toolbar
                    if (mouseMoved || (WindowManager.MousePos.X >= WindowManager.TopArrow.XPos &&
                                      WindowManager.MousePos.X <= WindowManager.TopArrow.XPos + WindowManager.TopArrow.XSize))
                    {
                        // Stop followed by Start restarts the 500 ms countdown from this moment.
                        autoHideTimer.Interval = 500;
                        autoHideTimer.Stop();
                        autoHideTimer.Start();
                        return;
                    }
                }
            }

            // Hiding sets WPF properties, so it is run on the UI dispatcher. Disabling the timer
            // there stops further ticks until ShowToolBar enables it again.
            Application.Current.Dispatcher.Invoke(() =>
            {
                HideToolBar();
                autoHideTimer.Enabled = false;
            });
        }

        /// <summary>
        /// No auto-hide ticks run while the mouse is over the toolbar. Leaving restarts a full 500
        /// ms countdown.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            autoHideTimer.Stop();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            autoHideTimer.Start();
        }

        #endregion Show/Hide

        #region General buttons events

        /// <summary>
        /// Switches between two styles looked up from the window's resources. It only changes the
        /// look, so callers must also update the matching selected flag.
        /// </summary>
        private void SetButtonSelectedStyle(Button button, bool enable)
        {
            button.Style = enable ? FindResource("SoftSelectedButtonStyle") as Style : FindResource("SoftButtonStyle") as Style;
        }

        #endregion General buttons events

        #region Set Dark

        /// <summary>
        /// Restyles only when the cached flag actually changes. The opacity and glass versions
        /// below follow the same pattern.
        /// </summary>
        public void EnableSetDarkButton(bool enable)
        {
            if (setDarkButtonSelected == enable)
            {
                return;
            }
            setDarkButtonSelected = enable;
            SetButtonSelectedStyle(setDarkButton, enable);
        }

        /// <summary>
        /// Set the initial state of the dark toggle button based on the selected window
        /// </summary>
        private void UpdateSetDarkButtonUI()
        {
            EnableSetDarkButton(windowItem.IsDarkMode);
            darkModeFilterImagesCheckbox.IsChecked = WindowItem.DarkModeFilterImages;
        }

        /// <summary>
        /// Selects the button before the window reacts. The first callback unselects opacity and
        /// glass and places the toolbar again. The second callback unselects the dark button. Both
        /// run their work on the UI thread through WpfHelpers.RunInUiThread. A second click on a
        /// selected button turns dark mode off right away.
        /// </summary>
        private void SetDarkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (isPreviewMode)
            {
                setDarkButtonSelected = !setDarkButtonSelected;
                SetButtonSelectedStyle(setDarkButton, setDarkButtonSelected);
                return;
            }

            if (!setDarkButtonSelected)
            {
                EnableSetDarkButton(true);
                windowItem.EnableDarkMode(() =>
                {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        EnableOpacityButton(false);
                        EnableGlassButton(false);
                        MoveToolbarToToop();
                    });
                }, () =>
                {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        EnableSetDarkButton(false);
                    });
                }, true);
            }
            else
            {
                EnableSetDarkButton(false);
                windowItem.DisableDarkMode(null, true);
            }
        }

        #endregion Set Dark

        #region Shrink button

        /// <summary>
        /// Refresh the shrinkButton selected & shrinkAutoMoveCheckbox
        /// </summary>
        private void UpdateShrinkButtonUI()
        {
            // A window counts as shrunk here whenever it has a ShrinkParentWindow.
            var isShrinked = windowItem.ShrinkParentWindow != null;
            if (setShrinkButtonSelected != isShrinked)
            {
                setShrinkButtonSelected = isShrinked;
                SetButtonSelectedStyle(shrinkButton, setShrinkButtonSelected);
            }

            // The auto-move checkbox is only synced for shrunk windows; otherwise it keeps
            // whatever value it last had.
            if (WindowItem.ShrinkParentWindow != null)
            {
                shrinkAutoMoveCheckbox.IsChecked = WindowItem.ShrinkParentWindow.ShrinkManagerItem.IsAutoMoveEnabled;
            }
        }

        /// <summary>
        /// Refresh the interact button selected
        /// </summary>
        private void UpdateShrinkInteractButtonUI()
        {
            // Unselected whenever there is no shrink parent.
            var isEnabled = windowItem.ShrinkParentWindow?.ShrinkManagerItem.IsMouseInteract == true;
            if (setShrinkInteractButtonSelected != isEnabled)
            {
                setShrinkInteractButtonSelected = isEnabled;
                SetButtonSelectedStyle(shrinkMouseInteractButton, setShrinkInteractButtonSelected);
            }
        }

        /// <summary>
        /// Shrinks a normal window or restores a shrunk one. After shrinking, the UI-thread
        /// callback sleeps 500 ms before hiding the toolbar. Errors from the shrink are only
        /// logged. Restoring hides the toolbar right away.
        /// </summary>
        private void ShrinkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (isPreviewMode)
            {
                setShrinkButtonSelected = !setShrinkButtonSelected;
                SetButtonSelectedStyle(shrinkButton, setShrinkButtonSelected);
                return;
            }

            if (windowItem.ShrinkParentWindow == null)
            {
                windowItem.ShrinkWindow(() => WpfHelpers.RunInUiThread(() =>
                    {
                        System.Threading.Thread.Sleep(500);
                        HideToolBar();
                    }), error => { log.Error(error); });
            }
            else
            {
                windowItem.ShrinkParentWindow.UnShrinkWindow();
                HideToolBar();
            }
        }

        /// <summary>
        /// The style and flag change only inside the callbacks. If there is no shrink parent or
        /// shrink manager, nothing is toggled.
        /// </summary>
        private void ShrinkMouseInteractButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (setShrinkInteractButtonSelected)
            {
                windowItem.ShrinkParentWindow?.ShrinkManagerItem?.DisableMouseInteract(() =>
                {
                    SetButtonSelectedStyle(shrinkMouseInteractButton, false);
                    setShrinkInteractButtonSelected = false;
                });
            }
            else
            {
                windowItem.ShrinkParentWindow?.ShrinkManagerItem?.EnableMouseInteract(() =>
                {
                    SetButtonSelectedStyle(shrinkMouseInteractButton, true);
                    setShrinkInteractButtonSelected = true;
                });
            }
        }
        /// <summary>
        /// Does nothing for windows that are not shrunk. Outside the full version it shows the
        /// activation dialog, marks the event handled and leaves auto-positioning as it was.
        /// </summary>
        private void ShrinkAutoMoveCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if (WindowItem.ShrinkParentWindow == null)
            {
                return;
            }
            if (!ActivationManager.IsFullVersion)
            {
                YesNoDialog.ShowNotActivatedYesNoDialog();
                e.Handled = true;
                return;
            }

            if (shrinkAutoMoveCheckbox.IsChecked == true)
            {
                WindowItem.ShrinkParentWindow.ShrinkManagerItem.EnableAutoPosition();
            }
            else
            {
                WindowItem.ShrinkParentWindow.ShrinkManagerItem.DisableAutoPosition();
            }
        }

        /// <summary>
        /// Leaving the shrink popup schedules it to close and resumes auto-hide; entering it
        /// reverses both. This is needed because AutoHideEvent does not check the shrink popup's
        /// flag.
        /// </summary>
        private void ShrinkPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            timerShrinkPopup.Enabled = true;
            autoHideTimer.Start();
        }

        private void ShrinkPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            timerShrinkPopup.Enabled = false;
            autoHideTimer.Stop();
        }

        /// <summary>
        /// The shrink popup is offered only for shrunk windows.
        /// </summary>
        private void ShrinkButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (WindowItem?.ShrinkParentWindow == null)
            {
                return;
            }
            if (shrinkPopup.IsOpen)
            {
                return;
            }
            timerShrinkPopup.Enabled = true;
        }

        private void ShrinkButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (WindowItem?.ShrinkParentWindow == null)
            {
                return;
            }
            timerShrinkPopup.Enabled = shrinkPopup.IsOpen;
        }
        #endregion Shrink button

        #region Opacity

        /// <summary>
        /// Level runs from 0 to 255. The label shows it as a rounded percentage, and the slider
        /// works in 0 to 1. Example: 128 gives 128/255 ≈ 0.502, so the label reads 50% and the
        /// slider is set to 0.502. The slider handler passes false so the value is not written back
        /// to the slider it came from.
        /// </summary>
        private void SetOpacityValue(byte level, bool updateSlider)
        {
            int percentage = (int)Math.Round((level / 255.0) * 100);
            opacitySliderLabel.Text = percentage + "%";
            if (!updateSlider)
            {
                return;
            }
            opacitySlider.Value = level / 255.0;
        }

        private void EnableOpacityButton(bool enable)
        {
            if (setOpacityButtonSelected == enable)
            {
                return;
            }
            setOpacityButtonSelected = enable;
            SetButtonSelectedStyle(opacityButton, enable);
        }

        /// <summary>
        /// Refresh opacity slider selected
        /// </summary>
        private void UpdateOpacityButtonUI()
        {
            EnableOpacityButton(windowItem.IsOpacityMode);
            if (opacityClickThroughCheckbox.IsChecked != windowItem.IsClickThrough)
            {
                opacityClickThroughCheckbox.IsChecked = windowItem.IsClickThrough;
            }

            // A window at full opacity (255) shows the saved default level instead of 100%.
            if (windowItem.OpacityLevel < 255)
            {
                SetOpacityValue(windowItem.OpacityLevel, true);
            }
            else
            {
                SetOpacityValue(Values.Features.OpacityMode.OpacityLevel, true);
            }
        }

        /// <summary>
        /// Same pattern as the dark button. The first callback unselects dark and glass, and the
        /// second unselects the opacity button.
        /// </summary>
        private void OpacityButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (isPreviewMode)
            {
                setOpacityButtonSelected = !setOpacityButtonSelected;
                SetButtonSelectedStyle(opacityButton, setOpacityButtonSelected);
                return;
            }

            if (!setOpacityButtonSelected)
            {
                EnableOpacityButton(true);
                windowItem.EnableOpacity(() =>
                {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        EnableSetDarkButton(false);
                        EnableGlassButton(false);
                        MoveToolbarToToop();
                    });
                }, () =>
                {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        EnableOpacityButton(false);
                    });
                });
            }
            else
            {
                EnableOpacityButton(false);
                windowItem.DisableOpacity(null, true);
            }
        }

        /// <summary>
        /// Same hover timer scheme as the dark button, for the opacity popup.
        /// </summary>
        private void OpacityButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (opacityPopup.IsOpen)
            {
                return;
            }
            timerShowOpacityPopup.Enabled = true;
        }

        private void OpacityButton_MouseLeave(object sender, MouseEventArgs e)
        {
            timerShowOpacityPopup.Enabled = opacityPopup.IsOpen;
        }

        private void ShowHideOpacityPopup(Object source, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WpfHelperHacks.SetAlignment();
                opacityPopup.IsOpen = !opacityPopup.IsOpen;
                opacityPopupOpen = opacityPopup.IsOpen;

                timerShowOpacityPopup.Enabled = false;
            });
        }

        private void OpacityPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            timerShowOpacityPopup.Enabled = true;
        }

        private void OpacityPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            timerShowOpacityPopup.Enabled = false;
        }

        /// <summary>
        /// Ignored before a window is set, while hidden and while the popup is closed, so
        /// programmatic slider updates from UpdateOpacityButtonUI do not change the window.
        /// </summary>
        private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (windowItem == null || !IsShown || !opacityPopup.IsOpen)
            {
                return;
            }

            // Converts back from the slider's 0 to 1 range. The cast truncates, so 0.5 gives 127
            // and 1.0 gives 255, which counts as opacity off and unselects the button.
            byte level = (byte)(opacitySlider.Value * 255);
            bool enable = (level < 255);
            SetOpacityValue(level, updateSlider: false);
            SetButtonSelectedStyle(opacityButton, enable);
            setOpacityButtonSelected = enable;
            // Setting the opacity turns glass and dark mode off, so their buttons are unselected.
            if (setGlassButtonSelected)
            {
                SetButtonSelectedStyle(glassButton, false);
                setGlassButtonSelected = false;
            }
            if (setDarkButtonSelected)
            {
                SetButtonSelectedStyle(setDarkButton, false);
                setDarkButtonSelected = false;
            }

            windowItem?.SetOpacityLevel(level);
        }

        /// <summary>
        /// A null IsChecked counts as unchecked. When enabling, the first callback shows the
        /// resulting state: opacity and set-top selected, glass and dark unselected. It also closes
        /// and reopens the opacity popup. The second callback unchecks the box.
        /// </summary>
        private void ClickThroughCheckbox_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = opacityClickThroughCheckbox.IsChecked.HasValue && opacityClickThroughCheckbox.IsChecked.Value;

            if (isPreviewMode)
            {
                opacityClickThroughCheckbox.IsChecked = isChecked;
                return;
            }

            if (isChecked)
            {
                windowItem.OpacitySetClickThrough(true, () =>
                {
                    WindowManager.ToolBarMenu.MoveToolbarToToop();
                    WpfHelpers.RunInUiThread(() =>
                    {
                        //Reset selected buttons
                        opacityClickThroughCheckbox.IsChecked = true;
                        SetButtonSelectedStyle(opacityButton, true);
                        SetButtonSelectedStyle(setTopButton, true);
                        SetButtonSelectedStyle(glassButton, false);
                        SetButtonSelectedStyle(setDarkButton, false);
                        MoveToolbarToToop();
                        opacityPopup.IsOpen = false;
                        opacityPopup.IsOpen = true;
                    });
                }, () =>
                {
                    WpfHelpers.RunInUiThread(() => opacityClickThroughCheckbox.IsChecked = false);
                });
            }
            else
            {
                windowItem.OpacitySetClickThrough(false);
                opacityClickThroughCheckbox.IsChecked = false;
            }
        }

        #endregion Opacity

        #region Set Top

        /// <summary>
        /// Refresh the setTopButton selected
        /// </summary>
        private void UpdateSetTopButtonUI()
        {
            if (setTopButtonSelected != windowItem.IsSetTopMode)
            {
                setTopButtonSelected = windowItem.IsSetTopMode;
                SetButtonSelectedStyle(setTopButton, setTopButtonSelected);
            }
        }

        /// <summary>
        /// Unlike the other modes, the button changes only after SetTop returns true; when it
        /// returns false, nothing changes.
        /// </summary>
        private void SetTopButton_Click(object sender, RoutedEventArgs e)
        {
            if (isPreviewMode)
            {
                setTopButtonSelected = !setTopButtonSelected;
                SetButtonSelectedStyle(setTopButton, setTopButtonSelected);
                return;
            }

            var setTopEnable = !setTopButtonSelected;
            if (!windowItem.SetTop(setTopEnable, true))
            {
                return;
            }

            setTopButtonSelected = setTopEnable;
            SetButtonSelectedStyle(setTopButton, setTopButtonSelected);
            WindowManager.ToolBarMenu.MoveToolbarToToop();
        }

        #endregion Set Top

        #region Glass Mode

        /// <summary>
        /// Besides the selection, copies each of the window's glass settings into the popup's
        /// labels and sliders. Levels are fractions shown as percentages, while sliders work in
        /// tenths. Example: brightness 0.7 shows 70% and sets the slider to 7. These slider writes
        /// raise ValueChanged, which the handlers ignore unless the glass popup is open.
        /// </summary>
        public void UpdateGlassButtonUI()
        {
            if (setGlassButtonSelected != windowItem.IsGlassMode)
            {
                setGlassButtonSelected = windowItem.IsGlassMode;
                SetButtonSelectedStyle(glassButton, setGlassButtonSelected);
            }

            GlassSlider_Blur_UpdateText(windowItem.GlassBlurLevel);
            GlassSlider_Blur_UpdateSlider(windowItem.GlassBlurLevel);

            UpdatePercentageText(windowItem.GlassBrightnessLevel, BrightnessLevelPercentage);
            UpdatePercentageSlider(windowItem.GlassBrightnessLevel, brightnessSlider);

            UpdatePercentageText(windowItem.GlassBackgroundLevel, backgroundLevelPercentage);
            UpdatePercentageSlider(windowItem.GlassBackgroundLevel, backgroundSlider);
            darkBackgroundCheckbox.IsChecked = windowItem.GlassIsDarkBackground;

            UpdatePercentageText(windowItem.GlassImagesLevel, imagesLevelPercentage);
            UpdatePercentageSlider(windowItem.GlassImagesLevel, imagesLevelSlider);

            UpdatePercentageText(windowItem.GlassTextsLevel, textsLevelPercentage);
            UpdatePercentageSlider(windowItem.GlassTextsLevel, textsLevelSlider);

            if (windowItem.GlassModeFilterImages)
            {
                filterImagesCheckbox.IsChecked = true;
                FilterImagesContainer.Visibility = Visibility.Visible;
            }
            else
            {
                filterImagesCheckbox.IsChecked = false;
                FilterImagesContainer.Visibility = Visibility.Collapsed;
            }
        }

        public void EnableGlassButton(bool enable)
        {
            if (setGlassButtonSelected == enable)
            {
                return;
            }
            setGlassButtonSelected = enable;
            SetButtonSelectedStyle(glassButton, enable);
        }

        /// <summary>
        /// Same pattern as the dark button. Once glass mode is on, the first callback unselects
        /// dark and opacity; the second unselects the glass button.
        /// </summary>
        private void GlassButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (isPreviewMode)
            {
                setGlassButtonSelected = !setGlassButtonSelected;
                SetButtonSelectedStyle(glassButton, setGlassButtonSelected);
                return;
            }

            if (!setGlassButtonSelected)
            {
                EnableGlassButton(true);
                windowItem.EnableGlassMode(() =>
                {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        EnableSetDarkButton(false);
                        EnableOpacityButton(false);
                        MoveToolbarToToop();
                    });
                }, () =>
                {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        EnableGlassButton(false);
                    });
                }, false, true);
            }
            else
            {
                EnableGlassButton(false);
                windowItem.DisableGlassMode(null, true);
            }
        }

        private void ShowHideGlassPopup(Object source, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WpfHelperHacks.SetAlignment();
                glassPopup.IsOpen = !glassPopup.IsOpen;
                glassPopupOpen = glassPopup.IsOpen;

                timerShowGlassPopup.Enabled = false;
            });
        }

        private void GlassPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            timerShowGlassPopup.Enabled = false;
        }

        private void GlassPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            timerShowGlassPopup.Enabled = true;
        }

        private void GlassButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (glassPopup.IsOpen)
            {
                return;
            }
            timerShowGlassPopup.Enabled = true;
        }

        private void GlassButton_MouseLeave(object sender, MouseEventArgs e)
        {
            timerShowGlassPopup.Enabled = glassPopup.IsOpen;
        }

        /// <summary>
        /// Blur is a level of 0, 1 or 2 and is shown as a translated word. Any other value leaves
        /// the previous text.
        /// </summary>
        private void GlassSlider_Blur_UpdateText(int blurLevel)
        {
            switch (blurLevel)
            {
                case 0:
                    blurLevelPercentage.Text = Unclassified.TxLib.Tx.T("Disabled");
                    break;

                case 1:
                    blurLevelPercentage.Text = Unclassified.TxLib.Tx.T("Medium");
                    break;

                case 2:
                    blurLevelPercentage.Text = Unclassified.TxLib.Tx.T("High");
                    break;
            }
        }

        private void GlassSlider_Blur_UpdateSlider(int blurLevel)
        {
            glassSlider.Value = blurLevel;
        }

        /// <summary>
        /// Ignored while the glass popup is closed, so updates made by UpdateGlassButtonUI don't
        /// reach the window. Otherwise any change selects the glass button, and the blur goes to
        /// the window only if one is set.
        /// </summary>
        private void GlassSlider_Blur_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!glassPopupOpen)
            {
                return;
            }
            EnableGlassButton(true);

            // The cast truncates any fractional slider value to the level below it.
            var blurLevel = (int)glassSlider.Value;
            GlassSlider_Blur_UpdateText(blurLevel);
            windowItem?.GlassSetBlur(blurLevel);
        }

        /// <summary>
        /// The value is a fraction. Example: 0.456 becomes 46%.
        /// </summary>
        private void UpdatePercentageText(double value, TextBlock textBlock)
        {
            textBlock.Text = Math.Round(value * 100) + "%";
        }

        /// <summary>
        /// Sliders hold ten times the stored fraction, so 0.5 becomes 5; the ValueChanged handlers
        /// divide by 10 to convert back.
        /// </summary>
        private void UpdatePercentageSlider(double value, Slider slider)
        {
            slider.Value = value * 10;
        }

        /// <summary>
        /// If glass mode is not on yet, it is turned on first and the brightness is applied from
        /// its callback. The callback reads the slider again at that point, so the latest slider
        /// value is used rather than the one that started the call.
        /// </summary>
        private void BrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!glassPopupOpen)
            {
                return;
            }
            EnableGlassButton(true);

            var value = brightnessSlider.Value / 10.0;
            UpdatePercentageText(value, BrightnessLevelPercentage);

            if (windowItem == null)
            {
                return;
            }

            if (windowItem.IsGlassMode)
            {
                windowItem.GlassSetBrightness(value);
            }
            else
            {
                windowItem.EnableGlassMode(() => {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        windowItem.GlassSetBrightness(brightnessSlider.Value / 10.0);
                    });
                }, null, false, true);
            }
        }

        /// <summary>
        /// Same flow as BrightnessSlider_ValueChanged, for the background level.
        /// </summary>
        private void BackgroundSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!glassPopupOpen)
            {
                return;
            }
            EnableGlassButton(true);

            var value = backgroundSlider.Value / 10.0;
            UpdatePercentageText(value, backgroundLevelPercentage);

            if (windowItem == null)
            {
                return;
            }

            if (windowItem.IsGlassMode)
            {
                windowItem.GlassSetBackground(value);
            }
            else
            {
                windowItem.EnableGlassMode(() => {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        windowItem.GlassSetBackground(backgroundSlider.Value / 10.0);
                    });
                }, null, false, true);
            }
        }

        /// <summary>
        /// Selects the glass button and passes the checkbox state to the window. Unlike the
        /// sliders, it does not turn glass mode on.
        /// </summary>
        private void DarkBackgroundCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if (!glassPopupOpen)
            {
                return;
            }
            EnableGlassButton(true);
            windowItem?.GlassSetDarkBackground(darkBackgroundCheckbox.IsChecked.Value);
        }

        /// <summary>
        /// Same flow as BrightnessSlider_ValueChanged, for the image level.
        /// </summary>
        private void ImagesLevelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!glassPopupOpen)
            {
                return;
            }
            EnableGlassButton(true);

            var value = imagesLevelSlider.Value / 10.0;
            UpdatePercentageText(value, imagesLevelPercentage);

            if (windowItem == null)
            {
                return;
            }

            if (windowItem.IsGlassMode)
            {
                windowItem.GlassSetImageLevel(value);
            }
            else
            {
                windowItem.EnableGlassMode(() => {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        windowItem.GlassSetImageLevel(imagesLevelSlider.Value / 10.0);
                    });
                }, null, false, true);
            }
        }

        /// <summary>
        /// Same flow as BrightnessSlider_ValueChanged, for the text level.
        /// </summary>
        private void TextsLevelSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!glassPopupOpen)
            {
                return;
            }
            EnableGlassButton(true);

            var value = textsLevelSlider.Value / 10.0;
            UpdatePercentageText(value, textsLevelPercentage);

            if (windowItem == null)
            {
                return;
            }

            if (windowItem.IsGlassMode)
            {
                windowItem.GlassSetTextLevel(value);
            }
            else
            {
                windowItem.EnableGlassMode(() => {
                    WpfHelpers.RunInUiThread(() =>
                    {
                        windowItem.GlassSetTextLevel(textsLevelSlider.Value / 10.0);
                    });
                }, null, false, true);
            }
        }

        /// <summary>
        /// Only acts while the dark popup is open. Turning image filtering on needs the full
        /// version; otherwise the box is unchecked again and the activation dialog is shown.
        /// Turning it on selects the dark button, and turning it off unselects it.
        /// </summary>
        private void DarkModeFilterImagesCheckbox_OnClick(object sender, RoutedEventArgs e)
        {
            log.Info("Enable/Disable dark mode filter images event");
            if (!showDarkmodePopupOpen)
            {
                return;
            }

            if (darkModeFilterImagesCheckbox.IsChecked == true)
            {
                if (!ActivationManager.IsFullVersion)
                {
                    darkModeFilterImagesCheckbox.IsChecked = false;
                    YesNoDialog.ShowNotActivatedYesNoDialog();
                    return;
                }

                EnableSetDarkButton(true);
                windowItem?.DarkModeSetFilterImages(true);
            }
            else
            {
                EnableSetDarkButton(false);
                windowItem?.DarkModeSetFilterImages(false);
            }
        }

        /// <summary>
        /// The image-level controls in FilterImagesContainer are shown only while filtering is on,
        /// the same rule UpdateGlassButtonUI applies.
        /// </summary>
        private void FilterImagesCheckbox_OnClick(object sender, RoutedEventArgs e)
        {
            if (!glassPopupOpen)
            {
                return;
            }

            if (windowItem == null)
            {
                return;
            }

            windowItem.GlassModeSetFilterImages(filterImagesCheckbox.IsChecked == true);
            if (filterImagesCheckbox.IsChecked == true)
            {
                FilterImagesContainer.Visibility = Visibility.Visible;
            }
            else
            {
                FilterImagesContainer.Visibility = Visibility.Collapsed;
            }
        }

        #endregion Glass Mode

        #region Size Changed

        /// <summary>
        /// Ensures the toolbar's pixel position matches the Arrow's position. This 
        /// is needed because WPF lengths are in device-independent-units.
        /// </summary>
        private void WTToolBar_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Centres the toolbar under the arrow again whenever the window resizes, for example
            // after buttons are shown or hidden. It uses the new Width as the width to centre by.
            xSize = Width;
            Win32Native.SetWindowPos(Hwnd, new IntPtr(-1),
                (int)(WindowManager.TopArrow.XPos + WindowManager.TopArrow.XSize / 2 - xSize / 2),
                (int)(WindowManager.TopArrow.YPos + WindowManager.TopArrow.YSize), 0, 0, 17);
        }

        /// <summary>
        /// When the window stops being visible, its current Width is kept as the width for the next
        /// centring.
        /// </summary>
        private void WTToolBar_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility != Visibility.Visible)
            {
                xSize = Width;
            }
        }
        #endregion Size Changed
    }
}
