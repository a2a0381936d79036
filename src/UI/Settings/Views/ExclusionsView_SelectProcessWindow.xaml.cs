using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Unclassified.TxLib;

namespace WindowTop.UI.Settings.Views
{
    /// <summary>
    /// Offers the running programs with a window that the exclusion list does not hold yet,
    /// or any .exe through a file dialog. Choosing one raises AddProcessEvent and closes the window.
    /// </summary>
    public partial class ExclusionsView_SelectProcessWindow
    {
        /// <summary>
        /// The chosen program in the form WindowItem.ProcessName uses, such as "notepad.exe".
        /// </summary>
        public string SelectedWindowItem { get; private set; }

        /// <summary>
        /// True while the file dialog is open, so the exclusions page keeps this window open.
        /// </summary>
        public bool IsFileDialogOpen { get; private set; }

        public event EventHandler AddProcessEvent;

        public ExclusionsView_SelectProcessWindow(ExclusionsView exclusionsView)
        {
            InitializeComponent();
            Title = Tx.T("Select a program");
            BrowseButton.Content = Tx.T("Browse");
            AddButton.Content = Tx.T("Add");

            // Not the tracked windows: in white-list mode only the listed programs are tracked.
            var processNames = Process.GetProcesses().Where(process => process.MainWindowHandle != IntPtr.Zero)
                .Select(process => process.ProcessName + ".exe");
            ProcessesListBox.ItemsSource = processNames.Distinct()
                .Where(processName => !exclusionsView.IsProcessAlreadyListed(processName))
                .OrderBy(processName => processName, StringComparer.OrdinalIgnoreCase);
        }

        private void AddButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (ProcessesListBox.SelectedItem is string processName)
                ChooseProcess(processName);
        }

        private void BrowseButton_OnClick(object sender, RoutedEventArgs e)
        {
            var fileDialog = new OpenFileDialog { Filter = Tx.T("Programs") + " (*.exe)|*.exe" };
            IsFileDialogOpen = true;
            var chosen = fileDialog.ShowDialog(this) == true;
            IsFileDialogOpen = false;
            // Process names carry no extension and WindowItem appends ".exe", so "App.EXE" is
            // stored as "App.exe" to match.
            if (chosen)
                ChooseProcess(Path.GetFileNameWithoutExtension(fileDialog.FileName) + ".exe");
        }

        private void ChooseProcess(string processName)
        {
            SelectedWindowItem = processName;
            AddProcessEvent?.Invoke(this, EventArgs.Empty);
            Close();
        }
    }
}
