// Stand-in for the FluentWPF library (not served by any registry here): a window and a popup
// with a translucent background in place of the real acrylic blur.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SourceChord.FluentWPF
{
    public class AcrylicWindow : Window
    {
        /// <summary>
        /// The translucent background of the windows and popups.
        /// </summary>
        internal static readonly Brush AcrylicBackground = new SolidColorBrush(Color.FromArgb(0xCC, 0xF3, 0xF3, 0xF3));

        public AcrylicWindow()
        {
            Background = AcrylicBackground;
        }
    }

    public class AcrylicPopup : Popup
    {
        /// <summary>
        /// The content gets the same background as the window, so the popup has no holes.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            UIElement content = Child;
            Child = null;
            Child = new Border { Background = AcrylicWindow.AcrylicBackground, Child = content };
        }
    }
}
