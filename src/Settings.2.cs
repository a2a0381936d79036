/*
 * Defines the per-feature option sections grouped under Settings.Features: always-on-top, shrink,
 * dark mode, glass mode, anchor and opacity. Each section is a SettingsSection whose setters pass
 * the new value and a reference to a private backing field into the inherited SetValue, while
 * getters return the field. Field initializers and the public constants give the starting values,
 * which a section also keeps when the deserializer builds it and the JSON lacks that property.
 * Several per-window item types in WindowSettingsType derive from these sections, so changing a
 * default here also changes the per-window defaults.
 */
using System.Text.Json;
using WindowTop.Logic;
using WindowTop.UI.Features.AutoMove;

namespace WindowTop {
    public partial class Settings {
        public class FeaturesType : SettingsSection {
            #region general

            /// <summary>
            /// The section properties are plain auto-properties that start with a fresh instance
            /// each; assigning a whole new section object bypasses SetValue.
            /// </summary>
            public SetTopType SetTop { get; set; } = new SetTopType();
            public ShrinkType Shrink { get; set; } = new ShrinkType();
            public DarkModeType DarkMode { get; set; } = new DarkModeType();
            public GlassModeType GlassMode { get; set; } = new GlassModeType();
            public AnchorFeatureType Anchor { get; set; } = new AnchorFeatureType();
            public OpacityModeType OpacityMode { get; set; } = new OpacityModeType();

            #endregion

            #region nested class

            public class SetTopType : SettingsSection {
                public bool HighLight {
                    get => highlight;
                    set => SetValue(value, ref highlight);
                }
                public bool ShowToggledHotKeyNotification {
                    get => showToggledHotKeyNotification;
                    set => SetValue(value, ref showToggledHotKeyNotification);
                }

                #region private field members

                private bool highlight;
                private bool showToggledHotKeyNotification = true;

                #endregion
            }
            /// <summary>
            /// Live preview, hover preview and keeping the resize ratio start on; auto-position and
            /// mouse interaction start off.
            /// </summary>
            public class ShrinkType : SettingsSection {
                public bool EnableLivePreview {
                    get => enableLivePreview;
                    set => SetValue(value, ref enableLivePreview);
                }
                public bool ShowPreviewOnMouseHover {
                    get => showPreviewOnMouseHover;
                    set => SetValue(value, ref showPreviewOnMouseHover);
                }
                public int ShrinkDefaultSize {
                    get => shrinkDefaultSize;
                    set => SetValue(value, ref shrinkDefaultSize);
                }
                public bool AutoPosition {
                    get => autoPosition;
                    set => SetValue(value, ref autoPosition);
                }
                public int ShrinkHoverPreviewSize {
                    get => shrinkHoverPreviewSize;
                    set => SetValue(value, ref shrinkHoverPreviewSize);
                }
                public int MaximumSizeForHoverPreview {
                    get => maximumSizeForHoverPreview;
                    set => SetValue(value, ref maximumSizeForHoverPreview);
                }
                public bool KeepResizeRatio {
                    get => keepResizeRatio;
                    set => SetValue(value, ref keepResizeRatio);
                }
                public bool EnableMouseInteract {
                    get => enableMouseInteract;
                    set => SetValue(value, ref enableMouseInteract);
                }

                #region default values

                /// <summary>
                /// These public constants also seed the fields below; C# copies const values into
                /// every assembly that references them, so changing one needs those callers rebuilt
                /// to see the new number.
                /// </summary>
                public const int DEFAULT_SIZE = 105;

                public const int HOVER_DEFAULT_PREVIEW_SIZE = 520;
                public const int MAXIMUM_SIZE_FOR_HOVER_PREVIEW = 120;

                #endregion

                #region private field memebers

                private bool enableLivePreview = true;
                private bool showPreviewOnMouseHover = true;
                /// <summary>
                /// shrinkDefaultSize starts at DEFAULT_SIZE (105), so assigning the constant back
                /// to ShrinkDefaultSize restores the initial state.
                /// </summary>
                private int shrinkDefaultSize = DEFAULT_SIZE;
                private bool autoPosition;
                private int shrinkHoverPreviewSize = HOVER_DEFAULT_PREVIEW_SIZE;
                private int maximumSizeForHoverPreview = MAXIMUM_SIZE_FOR_HOVER_PREVIEW;
                private bool keepResizeRatio = true;
                private bool enableMouseInteract;

                #endregion
            }
            public class DarkModeType : SettingsSection {
                public bool FilterImages {
                    get => filterImages;
                    set => SetValue(value, ref filterImages);
                }
                public bool AutoDisable {
                    get => autoDisable;
                    set => SetValue(value, ref autoDisable);
                }
                public bool EnableGpuAcceleration {
                    get => enableGpuAcceleration;
                    set => SetValue(value, ref enableGpuAcceleration);
                }

                #region private field members

                private bool filterImages;
                private bool autoDisable = true;
                /// <summary>
                /// Of the three dark-mode flags, only autoDisable starts true.
                /// </summary>
                private bool enableGpuAcceleration = false;

                #endregion
            }
            public class GlassModeType : SettingsSection {
                public bool FilterImages {
                    get => filterImages;
                    set => SetValue(value, ref filterImages);
                }
                public bool EnableGpuAcceleration {
                    get => enableGpuAcceleration;
                    set => SetValue(value, ref enableGpuAcceleration);
                }
                public int BlurLevel {
                    get => blurLevel;
                    set => SetValue(value, ref blurLevel);
                }
                public double BrightnessLevel {
                    get => brightnessLevel;
                    set => SetValue(value, ref brightnessLevel);
                }
                public double BackgroundLevel {
                    get => backgroundLevel;
                    set => SetValue(value, ref backgroundLevel);
                }
                public bool DarkBackground {
                    get => darkBackground;
                    set => SetValue(value, ref darkBackground);
                }
                public double ImagesLevel {
                    get => imagesLevel;
                    set => SetValue(value, ref imagesLevel);
                }
                public double TextsLevel {
                    get => textsLevel;
                    set => SetValue(value, ref textsLevel);
                }

                #region private field members

                /// <summary>
                /// Glass mode starts with image filtering on, blur level 2, brightness 0,
                /// background and text levels 0.5 and images level 1; no range is applied to the
                /// integer or double levels here, so any value is stored.
                /// </summary>
                private bool filterImages = true;
                private int blurLevel = 2;
                private bool enableGpuAcceleration;
                private double brightnessLevel;
                private bool darkBackground;
                private double backgroundLevel = 0.5;
                private double imagesLevel = 1;
                private double textsLevel = 0.5;

                #endregion
            }
            public class AnchorFeatureType : SettingsSection {
                public bool Enabled {
                    get => enabled;
                    set => SetValue(value, ref enabled);
                }
                public bool EnableAutoMove {
                    get => enableAutoMove;
                    set => SetValue(value, ref enableAutoMove);
                }
                /// <summary>
                /// AnchorMaxCount is backed by anchorMaxMaxCount, which starts at 6.
                /// </summary>
                public int AnchorMaxCount {
                    get => anchorMaxMaxCount;
                    set => SetValue(value, ref anchorMaxMaxCount);
                }
                public bool KeepLocation {
                    get => keepLocation;
                    set => SetValue(value, ref keepLocation);
                }
                /// <summary>
                /// preferredLocation has no initializer, so it starts at the default value of the
                /// PreferredLocation type.
                /// </summary>
                public PreferredLocation PreferredLocation {
                    get => preferredLocation;
                    set => SetValue(value, ref preferredLocation);
                }
                public bool DynamicOpacity {
                    get => dynamicOpacity;
                    set => SetValue(value, ref dynamicOpacity);
                }
                public double MinimumOpacity {
                    get => minimumOpacity;
                    set => SetValue(value, ref minimumOpacity);
                }
                public bool ShowPreviewOnMouseHover {
                    get => showPreviewOnMouseHover;
                    set => SetValue(value, ref showPreviewOnMouseHover);
                }
                public int TextFontSize {
                    get => textFontSize;
                    set => SetValue(value, ref textFontSize);
                }
                public int IconSize {
                    get => iconSize;
                    set => SetValue(value, ref iconSize);
                }
                public int MaxWidth {
                    get => maxWidth;
                    set => SetValue(value, ref maxWidth);
                }
                public int MaxHighest {
                    get => maxHighest;
                    set => SetValue(value, ref maxHighest);
                }

                #region  default settings 

                /// <summary>
                /// These four constants seed textFontSize, iconSize, maxWidth and maxHighest below.
                /// </summary>
                public const int DEFAULT_FONT_SIZE = 15;
                public const int DEFAULT_ICON_SIZE = 20;
                public const int DEFAULT_MAX_WIDTH = 250;
                public const int DEFAULT_MAX_HIGHEST = 40;

                #endregion

                #region private field members

                private bool enableAutoMove = true;
                private int anchorMaxMaxCount = 6;
                private bool keepLocation = true;
                private PreferredLocation preferredLocation;
                private bool dynamicOpacity = true;
                private double minimumOpacity = 0.25;
                private bool showPreviewOnMouseHover;
                private int textFontSize = DEFAULT_FONT_SIZE;
                private int iconSize = DEFAULT_ICON_SIZE;
                private int maxWidth = DEFAULT_MAX_WIDTH;
                /// <summary>
                /// maxHighest is a public field, so code that assigns it directly skips SetValue;
                /// only the MaxHighest property goes through it, and System.Text.Json by default
                /// reads and writes properties, not fields.
                /// </summary>
                public int maxHighest = DEFAULT_MAX_HIGHEST;
                /// <summary>
                /// Enabled starts false, while auto-move, keep-location and dynamic opacity start
                /// true.
                /// </summary>
                private bool enabled;

                #endregion
            }
            public class OpacityModeType : SettingsSection {
                /// <summary>
                /// OpacityLevel is a byte, so it holds only 0 to 255, and a JSON number outside
                /// that range fails to deserialize.
                /// </summary>
                public byte OpacityLevel {
                    get => opacityLevel;
                    set => SetValue(value, ref opacityLevel);
                }
                public bool ShowClickThroughToggledHotKeyNotification {
                    get => showClickThroughToggledHotKeyNotification;
                    set => SetValue(value, ref showClickThroughToggledHotKeyNotification);
                }

                #region private field members

                /// <summary>
                /// The constant expression 240 - 48 evaluates to 192 at compile time, which fits a
                /// byte, so no cast is needed.
                /// </summary>
                private byte opacityLevel = 240 - 48;
                private bool showClickThroughToggledHotKeyNotification = true;

                #endregion
            }

            #endregion
        }
    }
}
