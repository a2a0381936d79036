/*
 * Shows one process entry by its file name and reports delete clicks through DeleteEvent. It
 * passes itself as the sender, so the owner knows which item to remove. ProcessName keeps the full
 * string given to the constructor, while only its file-name part is displayed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WindowTop.UI.Settings.Controls
{
    public partial class ProcessItemControl : UserControl
    {
        /// <summary>
        /// A dependency property, so XAML can bind it; it defaults to true.
        /// </summary>
        public static readonly DependencyProperty ShowDeleteButtonProperty = DependencyProperty.Register(
            nameof(ShowDeleteButton), typeof(bool), typeof(ProcessItemControl),
            new PropertyMetadata(true));

        public ProcessItemControl(string processName)
        {
            InitializeComponent();
            ProcessName = processName;
            // For example, "C:\Apps\tool.exe" is shown as "tool.exe".
            ProcessNameTextBlock.Text = System.IO.Path.GetFileName(processName);
        }

        /// <summary>
        /// This constructor leaves ProcessName null and the name text unset.
        /// </summary>
        public ProcessItemControl()
        {
            InitializeComponent();
        }

        public string ProcessName { get; private set; }

        public bool ShowDeleteButton
        {
            get => (bool)GetValue(ShowDeleteButtonProperty);
            set => SetValue(ShowDeleteButtonProperty, value);
        }

        public event EventHandler DeleteEvent;

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            DeleteEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
