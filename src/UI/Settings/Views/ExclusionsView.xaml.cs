/*
 * Settings page that lists the excluded process names, keeps them in Values.Exclusions.Items and
 * switches between blacklist and whitelist mode. On load it fills the list view from the stored
 * names and ticks the checkbox that matches the stored mode. New names come from a single
 * non-modal picker window, whose AddProcessEvent leads to HandleAddProcessEvent; each row's
 * DeleteEvent removes its name. Every add or delete changes the list view and the stored names
 * together, then notifies WindowManager and saves the settings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using WindowTop.Helpers;
using WindowTop.Logic;
using WindowTop.UI.Settings.Controls;
using static WindowTop.Settings;

namespace WindowTop.UI.Settings.Views
{
	/// <summary>
	/// Interaction logic for ExclusionsView.xaml
	/// </summary>
	public partial class ExclusionsView : Page
	{
		public Visibility ProVersionMarkerVisibility => ActivationManager.IsFullVersion ? Visibility.Hidden : Visibility.Visible;

		private ExclusionsView_SelectProcessWindow selectProcessWindow;
		/// <summary>
		/// True from the picker's Closing until its Closed, so an Activated event raised in between
		/// does not call Close on it again.
		/// </summary>
		private bool selectProcessWindowClosing;

		private static readonly Logger log = LogManager.GetCurrentClassLogger();
		private readonly WpfEventExecutor eventExecutor = new WpfEventExecutor();

		public ExclusionsView()
		{
			InitializeComponent();

			SettingsWindow.CurrentInstance.Activated += CurrentInstanceOnActivated;
			// The window's event would keep this page alive, so the finaliser alone never runs.
			Unloaded += (sender, args) => SettingsWindow.CurrentInstance.Activated -= CurrentInstanceOnActivated;

			// Only adding is blocked here; existing rows can still be deleted and the mode can
			// still be changed.
			if (!ActivationManager.IsFullVersion)
			{
				AddProcessButton.IsEnabled = false;
			}
		}

		~ExclusionsView()
		{
			if (SettingsWindow.CurrentInstance == null) return;

			SettingsWindow.CurrentInstance.Activated -= CurrentInstanceOnActivated;
		}

		private void CurrentInstanceOnActivated(object sender, EventArgs e)
		{
			// Clicking back into the settings window dismisses the picker, except while the picker
			// is already closing or has its file dialog open.
			if (selectProcessWindowClosing || (selectProcessWindow?.IsFileDialogOpen ?? false))
			{
				return;
			}

			selectProcessWindow?.Close();
			selectProcessWindow = null;
		}

		private void AddProcessButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Only one picker at a time; its Closed handler sets this back to null so the button
			// works again.
			if (selectProcessWindow != null) return;

			selectProcessWindow = new ExclusionsView_SelectProcessWindow(this)
			{
				Owner = Window.GetWindow(this),
			};
			selectProcessWindow.Closing += (object o, System.ComponentModel.CancelEventArgs args) => { selectProcessWindowClosing = true; };
			selectProcessWindow.Closed += (object o, EventArgs args) =>
			{
				selectProcessWindow = null;
				selectProcessWindowClosing = false;
			};
			selectProcessWindow.AddProcessEvent += OnAddProcessEvent;
			selectProcessWindow.Show();
		}

		public bool IsProcessAlreadyListed(string processName)
		{
			// Plain string equality, so it is case-sensitive: "Notepad" and "notepad" count as two
			// different names.
			return Values.Exclusions.Items.Any(exclusionsItem => processName == exclusionsItem);
		}

		private void AddProcessToListView(string processName)
		{
			var processItemControl = new ProcessItemControl(processName)
			{
				MinWidth = 460,
			};
			processItemControl.DeleteEvent += ProcessItemControlOnDeleteEvent;

			ProgramsListView.Items.Add(new ListViewItem
			{
				Content = processItemControl,
			});
		}

		private void HandleAddProcessEvent(String processName)
		{
			// A duplicate is ignored without notifying WindowManager or saving.
			if (IsProcessAlreadyListed(processName)) return;

			AddProcessToListView(processName);

			Values.Exclusions.Items.Add(processName);
			WindowManager.OnExclusionModeUpdated();
			WindowTop.Settings.Save();
		}

		private void ProcessItemControlOnDeleteEvent(object sender, EventArgs e)
		{
			// button.Parent is the ListViewItem wrapper made in AddProcessToListView, so removing
			// it drops the whole row.
			if (!(sender is ProcessItemControl button)) return;

			ProgramsListView.Items.Remove(button.Parent);
			Values.Exclusions.Items.Remove(button.ProcessName);
			WindowManager.OnExclusionModeUpdated();
			WindowTop.Settings.Save();
		}

		private void OnAddProcessEvent(object sender, EventArgs e)
		{
			if (!(sender is ExclusionsView_SelectProcessWindow window)) return;

			HandleAddProcessEvent(window.SelectedWindowItem);
		}

		private void ExclusionsView_OnLoaded(object sender, RoutedEventArgs e)
		{
			foreach (var Item in Values.Exclusions.Items)
			{
				AddProcessToListView(Item);
			}

			// Any mode other than BlackList is shown as whitelist.
			if (Values.Exclusions.ExclusionMode == ExclusionsType.ExclusionModeType.BlackList)
			{
				BlackListCheckbox.IsChecked = true;
			}
			else
			{
				WhiteListCheckbox.IsChecked = true;
			}

			eventExecutor.SetLoaded();
		}

		private void BlackListCheckbox_OnChecked(object sender, RoutedEventArgs e)
		{
			eventExecutor.Execute(() =>
			{
				Values.Exclusions.ExclusionMode = ExclusionsType.ExclusionModeType.BlackList;
				WindowManager.OnExclusionModeUpdated();
			});
		}

		private void WhiteListCheckbox_OnChecked(object sender, RoutedEventArgs e)
		{
			eventExecutor.Execute(() =>
			{
				Values.Exclusions.ExclusionMode = ExclusionsType.ExclusionModeType.WhiteList;
				WindowManager.OnExclusionModeUpdated();
			});
		}

		private void ProOnlyLabel_OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Sends users of the limited version to the license page.
			SettingsWindow.CurrentInstance.SelectPageItem("LicenseView");
		}
	}
}
