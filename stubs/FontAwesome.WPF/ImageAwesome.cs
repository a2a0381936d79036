// Stand-in for the FontAwesome.WPF library (not served by any registry here). The icon glyphs are
// missing art: the element draws nothing, but it takes its size and spins when asked to.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>
    /// Holds only eight icons, unlike FontAwesome.WPF's enum, which names the whole icon set; any
    /// other icon name in XAML fails to convert.
    /// </summary>
    public enum FontAwesomeIcon
    {
        None,
        Adjust,
        Compress,
        MoonOutline,
        MousePointer,
        Spinner,
        ThumbTack,
        Tint,
    }

    public class ImageAwesome : FrameworkElement
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome),
                new FrameworkPropertyMetadata(FontAwesomeIcon.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SpinProperty =
            DependencyProperty.Register(nameof(Spin), typeof(bool), typeof(ImageAwesome),
                new PropertyMetadata(false, (d, e) => ((ImageAwesome)d).OnSpinChanged((bool)e.NewValue)));

        public FontAwesomeIcon Icon
        {
            get => (FontAwesomeIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool Spin
        {
            get => (bool)GetValue(SpinProperty);
            set => SetValue(SpinProperty, value);
        }

        void OnSpinChanged(bool spin)
        {
            RenderTransformOrigin = new Point(0.5, 0.5);
            var rotation = new RotateTransform();
            RenderTransform = rotation;
            if (spin)
                rotation.BeginAnimation(RotateTransform.AngleProperty,
                    new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }
    }
}
