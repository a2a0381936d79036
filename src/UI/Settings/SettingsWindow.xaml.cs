using System;
using System.Windows;
using System.Windows.Controls;
using Unclassified.TxLib;
using WindowTop.Helpers;
using WindowTop.UI.Settings.Views;

namespace WindowTop.UI.Settings
{
    public partial class SettingsWindow
    {
        /// <summary>
        /// The pages in list order: the item name that SelectPageItem takes, the caption and the
        /// page. Each selection builds a new page, so a page's constructor runs when it is shown and
        /// its Unloaded event when it is left; HotKeysView suspends and restores the hotkeys that way.
        /// </summary>
        private readonly (string name, string caption, Func<Page> create)[] pages =
        {
            (nameof(GettingStartedView), Tx.T("Getting started"), () => new GettingStartedView()),
            (nameof(GeneralView), Tx.T("General"), () => new GeneralView()),
            (nameof(FeaturesView), Tx.T("Features"), () => new FeaturesView()),
            (nameof(HotKeysView), Tx.T("Hotkeys"), () => new HotKeysView()),
            (nameof(ExclusionsView), Tx.T("Excluded programs"), () => new ExclusionsView()),
            (nameof(ToolBarView), Tx.T("Toolbar"), () => new ToolBarView()),
            (nameof(LicenseView), Tx.T("License"), () => new LicenseView()),
        };

        /// <summary>
        /// The open settings window; the pages reach it here. Null once it has closed.
        /// </summary>
        public static SettingsWindow CurrentInstance { get; private set; }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// The preview toolbar over ToolBarView's preview area. Created when that page is first
        /// shown, owned by this window so it closes with it.
        /// </summary>
        public WTToolBar WTToolBar { get; private set; }

        public SettingsWindow(string settingsPage)
        {
            InitializeComponent();
            // Set before the first page is built, because page constructors use it.
            CurrentInstance = this;
            Title = Tx.T("WindowTop settings");
            foreach (var page in pages)
                PagesList.Items.Add(new ListBoxItem { Name = page.name, Content = page.caption });
            SelectPageItem(settingsPage);
        }

        /// <summary>
        /// An unknown name leaves the selection as it is; the page already shown is kept.
        /// </summary>
        public void SelectPageItem(string pageName)
        {
            foreach (ListBoxItem item in PagesList.Items)
                if (item.Name == pageName)
                    PagesList.SelectedItem = item;
        }

        private void PagesList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(PagesList.SelectedItem is ListBoxItem item)) return;

            var page = Array.Find(pages, p => p.name == item.Name).create();
            // The preview toolbar is shown only while ToolBarView is, once its area is laid out.
            if (page is ToolBarView)
                page.Loaded += (o, args) => ShowToolbarPreview();
            else
                WTToolBar?.Hide();
            PageFrame.Navigate(page);
        }

        private void ShowToolbarPreview()
        {
            if (WTToolBar == null)
                WTToolBar = new WTToolBar(true) { Owner = this };
            // A disabled toolbar is not previewed; ToolBarView shows it when it is enabled there.
            if (!WindowTop.Settings.Values.ToolBar.Enabled) return;
            WTToolBar.Show();
            UpdateToolbarPosition();
        }

        /// <summary>
        /// Centres the preview toolbar over ToolBarView's preview area. Nothing happens while
        /// another page is shown.
        /// </summary>
        public void UpdateToolbarPosition()
        {
            if (WTToolBar == null || !(PageFrame.Content is ToolBarView toolBarView) || !toolBarView.IsLoaded) return;

            var area = toolBarView.ToolbarPreviewArea;
            // PointToScreen gives physical pixels; Left and Top are in WPF units.
            var topLeft = area.PointToScreen(new Point(0, 0));
            WTToolBar.Left = WpfHelpers.DpiXConvertToVirtual(topLeft.X) + (area.ActualWidth - WTToolBar.ActualWidth) / 2;
            WTToolBar.Top = WpfHelpers.DpiYConvertToVirtual(topLeft.Y) + (area.ActualHeight - WTToolBar.ActualHeight) / 2;
        }

        private void SettingsWindow_OnLocationChanged(object sender, EventArgs e)
        {
            UpdateToolbarPosition();
        }

        private void SettingsWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateToolbarPosition();
        }

        /// <summary>
        /// The shown page unloads only after this, and HotKeysView's Unloaded handler still reads
        /// CurrentInstance, so it is cleared after that page's handlers have run.
        /// </summary>
        private void SettingsWindow_OnClosed(object sender, EventArgs e)
        {
            IsClosed = true;
            WTToolBar = null;
            if (PageFrame.Content is Page page && page.IsLoaded)
                page.Unloaded += (o, args) => ClearCurrentInstance();
            else
                ClearCurrentInstance();
        }

        private void ClearCurrentInstance()
        {
            // A newer window may have taken the place meanwhile.
            if (CurrentInstance == this) CurrentInstance = null;
        }
    }
}
