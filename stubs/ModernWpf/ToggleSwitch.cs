// Stand-in for the ModernWpf library (not served by any registry here): an on/off switch drawn
// as a check box with its header beside it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]

namespace ModernWpf.Controls
{
    /// <summary>
    /// Has no OnContent or OffContent, unlike ModernWpf's ToggleSwitch, which has both; setting
    /// Content here replaces the check box.
    /// </summary>
    public class ToggleSwitch : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(ToggleSwitch));

        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((ToggleSwitch)d).OnIsOnChanged()));

        public static readonly RoutedEvent ToggledEvent =
            EventManager.RegisterRoutedEvent(nameof(Toggled), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleSwitch));

        readonly CheckBox checkBox = new CheckBox();

        public ToggleSwitch()
        {
            checkBox.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding(nameof(Header)) { Source = this });
            checkBox.Click += (sender, args) => IsOn = checkBox.IsChecked == true;
            Content = checkBox;
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        /// <summary>Raised whenever IsOn changes, by a click or by code.</summary>
        public event RoutedEventHandler Toggled
        {
            add => AddHandler(ToggledEvent, value);
            remove => RemoveHandler(ToggledEvent, value);
        }

        void OnIsOnChanged()
        {
            checkBox.IsChecked = IsOn;
            RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
        }
    }
}
