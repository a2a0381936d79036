/*
 * Backs the features settings page. The constructor copies each stored value from Values.Features
 * into its toggle, slider or combo box, disables the paid-edition controls when
 * ActivationManager.IsFullVersion is false, and fills each slider's caption. After that, each
 * Toggled, ValueChanged or SelectionChanged handler writes the control's new state back into the
 * same Values.Features object. Some handlers then call a WindowManager method named for that
 * change. Every handler runs its work through the shared eventExecutor, which the constructor
 * marks as loaded only at its very end. Slider captions are rebuilt by small Update...Text helpers
 * that both the constructor and the handlers call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowTop.Helpers;
using WindowTop.Logic;
using static WindowTop.Settings;
using WindowTop.UI.Features.AutoMove;
using Application = System.Windows.Application;

namespace WindowTop.UI.Settings.Views
{
    public partial class FeaturesView
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Collapsed in the full edition and Visible otherwise. It reads
        /// ActivationManager.IsFullVersion on each get, so it reflects the edition at the moment it
        /// is read.
        /// </summary>
        public Visibility ProVersionMarkerVisibility => ActivationManager.IsFullVersion
            ? Visibility.Collapsed
            : Visibility.Visible;

        /// <summary>
        /// Shared by every handler below. The constructor calls SetLoaded on it only after all
        /// controls hold their stored values, so keep any new initialization above that call.
        /// </summary>
        private readonly WpfEventExecutor eventExecutor = new WpfEventExecutor();


        /// <summary>
        /// Order inside matters. The edition check disables controls first. The load step then sets
        /// IsOn, Value and SelectedItem, and in WPF setting a slider's Value raises ValueChanged.
        /// SetLoaded comes last.
        /// </summary>
        public FeaturesView()
        {
            InitializeComponent();

            // In the limited edition these controls are disabled but are still loaded with their
            // stored values below. SetTopShowNotificationCheckbox, OpacityShowHotKeyNotification,
            // both UseGpuAcceleration toggles and ShrinkHoverPreviewSizeSliderDpText are not in
            // this list, so they stay enabled in either edition.
            if (!ActivationManager.IsFullVersion)
            {
                HighLightTopMostWinCheckbox.IsEnabled = false;
                EnableLivePreviewCheckbox.IsEnabled = false;
                ShowPreviewOnMouseHover.IsEnabled = false;
                DarkModeAvoidInvertingImagesColors.IsEnabled = false;
                ShrinkMouseHoverPreviewSizeLabel.IsEnabled = false;
                ShrinkHoverPreviewSizeSlider.IsEnabled = false;
                ShrinkHoverPreviewSizeSliderPercentageText.IsEnabled = false;
                ShrinkDefaultSize.IsEnabled = false;
                ShrinkDefaultSizeSlider.IsEnabled = false;
                EnableAutoPositionCheckbox.IsEnabled = false;
                ShrinkDefaultSizeSliderPercentageText.IsEnabled = false;
                ShrinkDefaultSizeSliderSliderDpText.IsEnabled = false;
                ShrinkBoxSizeForPreviewLabel.IsEnabled = false;
                ShrinkBoxSizeForPreviewSlider.IsEnabled = false;
                ShrinkBoxSizeForPreviewSliderPercentageText.IsEnabled = false;
                ShrinkBoxSizeForPreviewSliderDpText.IsEnabled = false;
                KeepResizeRatioCheckbox.IsEnabled = false;
                AutoDisableWhenWindowDark.IsEnabled = false;
                GlassModeFilterImages.IsEnabled = false;
                EnableMouseInteractCheckbox.IsEnabled = false;
                DefaultOpacityLevelSlider.IsEnabled = false;
                DefaultOpacityLevelSliderText.IsEnabled = false;
                AnchorEnableByDefault.IsEnabled = false;
                MaximumAnchorsAmountCombobox.IsEnabled = false;
                AnchorPreferredLocationCombobox.IsEnabled = false;
                AnchorDynamicOpacity.IsEnabled = false;
                AnchorMinimumOpacityLevelSlider.IsEnabled = false;
                AnchorMinimumOpacityLevelSliderText.IsEnabled = false;
                AnchorShowHoverPreview.IsEnabled = false;
                AnchorDefaultIconSizeSizeLabel.IsEnabled = false;
                AnchorIconSizeSlider.IsEnabled = false;
                AnchorDefaultIconSizeSliderPercentageText.IsEnabled = false;
                AnchorDefaultIconSizeSliderSliderDpText.IsEnabled = false;
                AnchorDefaultFontSizeSizeLabel.IsEnabled = false;
                AnchorFontSizeSlider.IsEnabled = false;
                AnchorDefaultFontSizeSliderPercentageText.IsEnabled = false;
                AnchorDefaultFontSizeSliderSliderDpText.IsEnabled = false;
                AnchorMaxWidthLabel.IsEnabled = false;
                AnchorMaxWidthSlider.IsEnabled = false;
                AnchorMaxWidthSliderPercentageText.IsEnabled = false;
                AnchorMaxWidthSliderSliderDpText.IsEnabled = false;
                AnchorMaxHeightLabel.IsEnabled = false;
                AnchorMaxHeightSlider.IsEnabled = false;
                AnchorMaxHeightSliderPercentageText.IsEnabled = false;
                AnchorMaxHeightSliderSliderDpText.IsEnabled = false;
                AnchorAutoMove.IsEnabled = false;
            }


            // Load step: each control is set from the matching Values.Features field. Each slider
            // is followed by its Update...Text call, so its caption matches the stored number from
            // the start.
            HighLightTopMostWinCheckbox.IsOn = Values.Features.SetTop.HighLight;
            SetTopShowNotificationCheckbox.IsOn = Values.Features.SetTop.ShowToggledHotKeyNotification;

            ShrinkDefaultSizeSlider.Value = Values.Features.Shrink.ShrinkDefaultSize;
            UpdateShrinkDefaultSizeSliderText();
            EnableLivePreviewCheckbox.IsOn = Values.Features.Shrink.EnableLivePreview;
            ShowPreviewOnMouseHover.IsOn = Values.Features.Shrink.ShowPreviewOnMouseHover;
            // This applies only when the checkbox itself is enabled, that is, in the full edition.
            // With hover preview off, the two preview size sliders start disabled, the same state
            // ShowPreviewOnMouseHover_OnToggled sets when the user turns it off. In the limited
            // edition both sliders are already disabled above.
            if (ShowPreviewOnMouseHover.IsEnabled && !ShowPreviewOnMouseHover.IsOn)
            {
                ShrinkHoverPreviewSizeSlider.IsEnabled = ShrinkBoxSizeForPreviewSlider.IsEnabled = false;
            }

            EnableAutoPositionCheckbox.IsOn = Values.Features.Shrink.AutoPosition;
            ShrinkHoverPreviewSizeSlider.Value = Values.Features.Shrink.ShrinkHoverPreviewSize;
            UpdateShrinkHoverPreviewSizeSliderText();

            ShrinkBoxSizeForPreviewSlider.Value = Values.Features.Shrink.MaximumSizeForHoverPreview;
            UpdateShrinkBoxSizeForPreviewSliderText();
            KeepResizeRatioCheckbox.IsOn = Values.Features.Shrink.KeepResizeRatio;
            EnableMouseInteractCheckbox.IsOn = Values.Features.Shrink.EnableMouseInteract;

            DarkModeAvoidInvertingImagesColors.IsOn = Values.Features.DarkMode.FilterImages;
            AutoDisableWhenWindowDark.IsOn = Values.Features.DarkMode.AutoDisable;
            DarkModeUseGpuAcceleration.IsOn = Values.Features.DarkMode.EnableGpuAcceleration;

            // OpacityLevel is kept on a 0-255 scale while the slider runs 0-1, so it is divided by
            // the double 255.0 to keep the fraction. For example, 128 / 255.0 ≈ 0.502, which the
            // caption shows as 50%.
            DefaultOpacityLevelSlider.Value = Values.Features.OpacityMode.OpacityLevel / 255.0;
            UpdateDefaultOpacityLevelText();
            OpacityShowHotKeyNotification.IsOn = Values.Features.OpacityMode.ShowClickThroughToggledHotKeyNotification; 
            GlassModeFilterImages.IsOn = Values.Features.GlassMode.FilterImages;
            GlassModeUseGpuAcceleration.IsOn = Values.Features.GlassMode.EnableGpuAcceleration;
            AnchorEnableByDefault.IsOn = Values.Features.Anchor.Enabled;
            // Maps a stored count of 1 to 10 onto the matching item. Any other value selects
            // UnlimitedAnchors, including the 0 that the selection handler writes for Unlimited,
            // so 0 round-trips as unlimited.
            switch (Values.Features.Anchor.AnchorMaxCount)
            {
                case 1:
                    MaximumAnchorsAmountCombobox.SelectedItem = OneAnchors;
                    break;
                case 2:
                    MaximumAnchorsAmountCombobox.SelectedItem = TwoAnchors;
                    break;
                case 3:
                    MaximumAnchorsAmountCombobox.SelectedItem = ThreeAnchors;
                    break;
                case 4:
                    MaximumAnchorsAmountCombobox.SelectedItem = FourAnchors;
                    break;
                case 5:
                    MaximumAnchorsAmountCombobox.SelectedItem = FiveAnchors;
                    break;
                case 6:
                    MaximumAnchorsAmountCombobox.SelectedItem = SixAnchors;
                    break;
                case 7:
                    MaximumAnchorsAmountCombobox.SelectedItem = SevenAnchors;
                    break;
                case 8:
                    MaximumAnchorsAmountCombobox.SelectedItem = EightAnchors;
                    break;
                case 9:
                    MaximumAnchorsAmountCombobox.SelectedItem = NineAnchors;
                    break;
                case 10:
                    MaximumAnchorsAmountCombobox.SelectedItem = TenAnchors;
                    break;
                default:
                    MaximumAnchorsAmountCombobox.SelectedItem = UnlimitedAnchors;
                    break;
            }
            // Left and Right select their own items. None and any other value fall through to
            // AnchorNoneScreenItem.
            switch (Values.Features.Anchor.PreferredLocation)
            {
                case PreferredLocation.Left:
                    AnchorLeftScreenItem.IsSelected = true;
                    break;
                case PreferredLocation.Right:
                    AnchorRightScreenItem.IsSelected = true;
                    break;
                default:
                    AnchorNoneScreenItem.IsSelected = true;
                    break;
            }
            AnchorDynamicOpacity.IsOn = Values.Features.Anchor.DynamicOpacity;
            AnchorMinimumOpacityLevelSlider.Value = Values.Features.Anchor.MinimumOpacity;
            UpdateAnchorMinimumOpacitySliderText();
            // Unlike the hover-preview check above, this runs in both editions. With dynamic
            // opacity off, the minimum-opacity slider and its text start disabled, which matches
            // what AnchorDynamicOpacity_OnToggled does when the option is switched off.
            if (!AnchorDynamicOpacity.IsOn)
            {
                AnchorMinimumOpacityLevelSlider.IsEnabled = AnchorMinimumOpacityLevelSliderText.IsEnabled = false;
            }
            AnchorShowHoverPreview.IsOn = Values.Features.Anchor.ShowPreviewOnMouseHover;
            AnchorAutoMove.IsOn = Values.Features.Anchor.EnableAutoMove;
            AnchorIconSizeSlider.Value = Values.Features.Anchor.IconSize;
            UpdateAnchorIconSizeSliderText();
            AnchorFontSizeSlider.Value = Values.Features.Anchor.TextFontSize;
            UpdateAnchorFontSizeSliderText();
            AnchorMaxWidthSlider.Value = Values.Features.Anchor.MaxWidth;
            UpdateAnchorMaxWidthSliderSliderText();
            AnchorMaxHeightSlider.Value = Values.Features.Anchor.MaxHighest;
            UpdateAnchorMaxHeightSliderText();

            // Comes after every control holds its stored value and every caption has been filled.
            eventExecutor.SetLoaded();
        }

        /// <summary>
        /// Same pattern as the other size captions. The dp text truncates the slider value with an
        /// int cast, while the percentage divides the unrounded value by a fixed reference (here
        /// 40) and rounds it. For example, 30 gives 30dp and 75%, but 30.7 gives 30dp and 77%.
        /// </summary>
        private void UpdateAnchorMaxHeightSliderText()
        {
            AnchorMaxHeightSliderSliderDpText.Text = $@"{(int)AnchorMaxHeightSlider.Value}dp";
            int percentage = (int)Math.Round(AnchorMaxHeightSlider.Value / 40 * 100);
            AnchorMaxHeightSliderPercentageText.Text = $@"{percentage}%";
        }

        /// <summary>
        /// The reference for 100% is 250, so a width of 200 shows 200dp and 80%. Values above 250
        /// show more than 100%.
        /// </summary>
        private void UpdateAnchorMaxWidthSliderSliderText()
        {
            AnchorMaxWidthSliderSliderDpText.Text = $@"{(int)AnchorMaxWidthSlider.Value}dp";
            int percentage = (int)Math.Round(AnchorMaxWidthSlider.Value / 250 * 100);
            AnchorMaxWidthSliderPercentageText.Text = $@"{percentage}%";
        }

        /// <summary>
        /// The reference for 100% is 15, so a font size of 12 shows 12dp and 80%.
        /// </summary>
        private void UpdateAnchorFontSizeSliderText()
        {
            AnchorDefaultFontSizeSliderSliderDpText.Text = $@"{(int)AnchorFontSizeSlider.Value}dp";
            int percentage = (int)Math.Round(AnchorFontSizeSlider.Value / 15 * 100);
            AnchorDefaultFontSizeSliderPercentageText.Text = $@"{percentage}%";
        }

        /// <summary>
        /// The reference for 100% is 20, so an icon size of 16 shows 16dp and 80%.
        /// </summary>
        private void UpdateAnchorIconSizeSliderText()
        {
            AnchorDefaultIconSizeSliderSliderDpText.Text = $@"{(int)AnchorIconSizeSlider.Value}dp";
            int percentage = (int)Math.Round(AnchorIconSizeSlider.Value / 20 * 100);
            AnchorDefaultIconSizeSliderPercentageText.Text = $@"{percentage}%";
        }

        /// <summary>
        /// The slider holds a 0-1 fraction that is stored as is in MinimumOpacity, so the caption
        /// only scales by 100. For example, 0.35 shows 35%.
        /// </summary>
        private void UpdateAnchorMinimumOpacitySliderText()
        {
            AnchorMinimumOpacityLevelSliderText.Text =
                $@"{(int)Math.Round(AnchorMinimumOpacityLevelSlider.Value * 100)}%";
        }

        /// <summary>
        /// Stores the flag before calling WindowManager.OnHighLightOptionUpdated, so
        /// Values.Features already holds the new state when that call runs.
        /// </summary>
        private void HighLightTopMostWinCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.SetTop.HighLight = HighLightTopMostWinCheckbox.IsOn;
                WindowManager.OnHighLightOptionUpdated();
            });
        }

        private void SetTopShowNotificationCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.SetTop.ShowToggledHotKeyNotification = SetTopShowNotificationCheckbox.IsOn;
            });
        }

        private void EnableLivePreviewCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Shrink.EnableLivePreview = EnableLivePreviewCheckbox.IsOn;
                WindowManager.OnShrinkSettingsChanged();
            });
        }

        /// <summary>
        /// Calls its own method, OnShrinkAutoPositionChanged, rather than the
        /// OnShrinkSettingsChanged that the other shrink toggles call.
        /// </summary>
        private void EnableAutoPositionCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Shrink.AutoPosition = EnableAutoPositionCheckbox.IsOn;
                WindowManager.OnShrinkAutoPositionChanged();
            });
        }

        private void ShowPreviewOnMouseHover_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Shrink.ShowPreviewOnMouseHover = ShowPreviewOnMouseHover.IsOn;
                // Keeps the two preview size sliders enabled only while hover preview is on, which
                // is the same rule the constructor applies at load.
                ShrinkHoverPreviewSizeSlider.IsEnabled = ShrinkBoxSizeForPreviewSlider.IsEnabled = ShowPreviewOnMouseHover.IsOn;
                WindowManager.OnShrinkSettingsChanged();
            });
        }

        private void KeepResizeRatioCheckbox_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Shrink.KeepResizeRatio = KeepResizeRatioCheckbox.IsOn;
                WindowManager.OnShrinkSettingsChanged();
            });
        }


        /// <summary>
        /// The handler name differs from its control, EnableMouseInteractCheckbox. It stores
        /// EnableMouseInteract and calls OnShrinkSettingsChanged like the other shrink toggles.
        /// </summary>
        private void MouseInteractMode_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Shrink.EnableMouseInteract = EnableMouseInteractCheckbox.IsOn;
                WindowManager.OnShrinkSettingsChanged();
            });
        }

        private void UpdateShrinkHoverPreviewSizeSliderText()
        {
            ShrinkHoverPreviewSizeSliderDpText.Text = $@"{(int)ShrinkHoverPreviewSizeSlider.Value}dp";
            // The reference for 100% is 520, so a hover preview size of 260 shows 260dp and 50%.
            int percentage = (int)Math.Round(ShrinkHoverPreviewSizeSlider.Value / 520 * 100);
            ShrinkHoverPreviewSizeSliderPercentageText.Text = $@"{percentage}%";
        }

        /// <summary>
        /// Refreshes the caption first, then stores the truncated slider value. Unlike the shrink
        /// toggles, it calls no WindowManager method.
        /// </summary>
        private void ShrinkHoverPreviewSizeSlider_OnValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                UpdateShrinkHoverPreviewSizeSliderText();
                Values.Features.Shrink.ShrinkHoverPreviewSize = (int)ShrinkHoverPreviewSizeSlider.Value;
            });
        }

        /// <summary>
        /// Only stores the flag. None of the dark mode or glass mode handlers in this view call
        /// WindowManager.
        /// </summary>
        private void DarkModeAvoidInvertingImagesColors_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.DarkMode.FilterImages = DarkModeAvoidInvertingImagesColors.IsOn;
            });
        }

        /// <summary>
        /// The value is stored truncated by the int cast, so 90.6 is stored as 90.
        /// </summary>
        private void ShrinkBoxSizeForPreviewSlider_OnValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                UpdateShrinkBoxSizeForPreviewSliderText();
                Values.Features.Shrink.MaximumSizeForHoverPreview = (int)ShrinkBoxSizeForPreviewSlider.Value;
            });
        }

        private void UpdateShrinkBoxSizeForPreviewSliderText()
        {
            ShrinkBoxSizeForPreviewSliderDpText.Text = $@"{(int)ShrinkBoxSizeForPreviewSlider.Value}dp";
            // The reference for 100% is 120, so a box size of 90 shows 90dp and 75%.
            int percentage = (int)Math.Round(ShrinkBoxSizeForPreviewSlider.Value / 120 * 100);
            ShrinkBoxSizeForPreviewSliderPercentageText.Text = $@"{percentage}%";
        }

        private void AutoDisableWhenWindowDark_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.DarkMode.AutoDisable = AutoDisableWhenWindowDark.IsOn;
            });
        }

        private void DarkModeUseGpuAcceleration_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.DarkMode.EnableGpuAcceleration = DarkModeUseGpuAcceleration.IsOn;
            });
        }

        private void GlassModeFilterImages_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.GlassMode.FilterImages = GlassModeFilterImages.IsOn;
            });
        }

        private void GlassModeUseGpuAcceleration_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.GlassMode.EnableGpuAcceleration = GlassModeUseGpuAcceleration.IsOn;
            });
        }

        /// <summary>
        /// Same order as the other shrink sliders: the caption is refreshed first, then the
        /// int-truncated value goes into ShrinkDefaultSize.
        /// </summary>
        private void ShrinkDefaultSizeSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                UpdateShrinkDefaultSizeSliderText();
                Values.Features.Shrink.ShrinkDefaultSize = (int)ShrinkDefaultSizeSlider.Value;
            });
        }

        private void UpdateShrinkDefaultSizeSliderText()
        {
            ShrinkDefaultSizeSliderSliderDpText.Text = $@"{(int)ShrinkDefaultSizeSlider.Value}dp";
            // The reference for 100% is 105, so a default size of 84 shows 84dp and 80%.
            int percentage = (int)Math.Round(ShrinkDefaultSizeSlider.Value / 105 * 100);
            ShrinkDefaultSizeSliderPercentageText.Text = $@"{percentage}%";
        }

        private void UpdateDefaultOpacityLevelText()
        {
            DefaultOpacityLevelSliderText.Text = $@"{(int)Math.Round(DefaultOpacityLevelSlider.Value * 100)}%";
        }

        private void DefaultOpacityLevelSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                // Converts the 0-1 slider fraction back to the 0-255 scale with a truncating byte
                // cast. For example, 0.5 gives 127.5, which is stored as 127, and 1.0 stores 255.
                // The caption then rounds the fraction and shows 50%, and OnDefaultOpacityChanged
                // runs after both steps.
                Values.Features.OpacityMode.OpacityLevel = (byte)(DefaultOpacityLevelSlider.Value * 255);
                UpdateDefaultOpacityLevelText();
                WindowManager.OnDefaultOpacityChanged();
            });
        }

        private void OpacityShowHotKeyNotification_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.OpacityMode.ShowClickThroughToggledHotKeyNotification =
                    OpacityShowHotKeyNotification.IsOn;
            });
        }

        private void AnchorEnableByDefault_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Anchor.Enabled = AnchorEnableByDefault.IsOn;
                // Only switching the feature off reaches WindowManager, through
                // OnAnchorFeatureDisabled. Switching it on just stores the flag.
                if (!Values.Features.Anchor.Enabled)
                {
                    WindowManager.OnAnchorFeatureDisabled();
                }
            });
        }

        /// <summary>
        /// Maps the selected item back to a count and writes 0 for UnlimitedAnchors, which the
        /// constructor's default branch reads back as unlimited. If none of the listed items is
        /// selected, AnchorMaxCount keeps its old value.
        /// </summary>
        private void MaximumAnchorsAmountCombobox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                // The write happens while holding the lock on WindowManager.Windows, so it cannot
                // interleave with other code that locks the same object.
                lock (WindowManager.Windows)
                {
                    if (UnlimitedAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 0;
                    }
                    else if (OneAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 1;
                    }
                    else if (TwoAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 2;
                    }
                    else if (ThreeAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 3;
                    }
                    else if (FourAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 4;
                    }
                    else if (FiveAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 5;
                    }
                    else if (SixAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 6;
                    }
                    else if (SevenAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 7;
                    }
                    else if (EightAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 8;
                    }
                    else if (NineAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 9;
                    }
                    else if (TenAnchors.IsSelected)
                    {
                        Values.Features.Anchor.AnchorMaxCount = 10;
                    }
                }
            });
        }

        private void AnchorDynamicOpacity_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                // The flag and the OnAnchorDynamicOpacityDisabled call run together under the
                // WindowManager.Windows lock. That call is made only when the option is being
                // switched off.
                lock (WindowManager.Windows)
                {
                    Values.Features.Anchor.DynamicOpacity = AnchorDynamicOpacity.IsOn;

                    if (!AnchorDynamicOpacity.IsOn)
                    {
                        WindowManager.OnAnchorDynamicOpacityDisabled();
                    }
                }

                // The minimum-opacity controls are enabled or disabled after the lock is released,
                // following the toggle, which matches the load-time rule in the constructor.
                AnchorMinimumOpacityLevelSlider.IsEnabled = AnchorMinimumOpacityLevelSliderText.IsEnabled =
                    AnchorDynamicOpacity.IsOn;
            });
        }

        private void AnchorMinimumOpacityLevelSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                // Stores the raw 0-1 slider fraction without truncation, unlike the size sliders,
                // and then refreshes the percentage caption.
                Values.Features.Anchor.MinimumOpacity = AnchorMinimumOpacityLevelSlider.Value;
                UpdateAnchorMinimumOpacitySliderText();
            });
        }

        private void AnchorShowHoverPreview_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Anchor.ShowPreviewOnMouseHover = AnchorShowHoverPreview.IsOn;
            });
        }

        private void ProVersionLabel_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Not routed through eventExecutor. It switches the settings window to the page named
            // LicenseView through SettingsWindow.CurrentInstance.
            SettingsWindow.CurrentInstance.SelectPageItem("LicenseView");
        }

        /// <summary>
        /// The four anchor size sliders share one order: store the truncated value, refresh the
        /// caption, then call WindowManager.OnAnchorSizesChanged after the new size is already
        /// stored.
        /// </summary>
        private void AnchorIconSizeSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Anchor.IconSize = (int)AnchorIconSizeSlider.Value;
                UpdateAnchorIconSizeSliderText();
                WindowManager.OnAnchorSizesChanged();
            });
        }

        private void AnchorMaxWidthSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Anchor.MaxWidth = (int)AnchorMaxWidthSlider.Value;
                UpdateAnchorMaxWidthSliderSliderText();
                WindowManager.OnAnchorSizesChanged();
            });
        }

        private void AnchorFontSizeSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Anchor.TextFontSize = (int)AnchorFontSizeSlider.Value;
                UpdateAnchorFontSizeSliderText();
                WindowManager.OnAnchorSizesChanged();
            });
        }

        private void AnchorMaxHeightSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            eventExecutor.Execute(() =>
            {
                // Writes to MaxHighest, the same field the constructor reads into
                // AnchorMaxHeightSlider.
                Values.Features.Anchor.MaxHighest = (int)AnchorMaxHeightSlider.Value;
                UpdateAnchorMaxHeightSliderText();
                WindowManager.OnAnchorSizesChanged();
            });
        }

        private void AnchorAutoMove_OnToggled(object sender, RoutedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                Values.Features.Anchor.EnableAutoMove = AnchorAutoMove.IsOn;

                // Unlike AnchorEnableByDefault, both directions reach WindowManager:
                // OnAnchorAutoMoveEnabled when the option is on and OnAnchorAutoMoveDisabled when
                // it is off.
                if (Values.Features.Anchor.EnableAutoMove)
                {
                    WindowManager.OnAnchorAutoMoveEnabled();
                }
                else
                {
                    WindowManager.OnAnchorAutoMoveDisabled();
                }
            });
        }

        private void AnchorPreferredLocationCombobox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            eventExecutor.Execute(() =>
            {
                // None, Left and Right map to the matching PreferredLocation. If none of the three
                // is selected, the stored location is left as it was.
                if (AnchorNoneScreenItem.IsSelected)
                {
                    Values.Features.Anchor.PreferredLocation = PreferredLocation.None;
                }
                else if (AnchorLeftScreenItem.IsSelected)
                {
                    Values.Features.Anchor.PreferredLocation = PreferredLocation.Left;
                }
                else if (AnchorRightScreenItem.IsSelected)
                {
                    Values.Features.Anchor.PreferredLocation = PreferredLocation.Right;
                }

                // Runs on every selection change, whichever location was chosen, and also when
                // nothing was stored above.
                WindowManager.OnAnchorFeatureDisabled();
            });
        }
    }
}
