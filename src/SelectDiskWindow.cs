using SafeCP.Core;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace SafeCP
{
	/// <summary>
	/// Interaction logic for SelectDiskWindow.xaml
	/// </summary>
	public class SelectDiskWindow : Window, IComponentConnector
	{
		internal PhysicalDisk SelectedDisk;

		internal ToolBarTray mainToolBar;

		internal Button refreshButton;

		internal TextBlock automountTextBlock;

		internal Button disableButton;

		internal Button enableButton;

		internal Button cancelButton;

		internal Button okButton;

		internal ComboBox mainComboBox;

		internal StackPanel noSelectionElement;

		internal Hyperlink bravaDorHyperlink;

		internal Hyperlink velleVelHyperlink;

		private bool _contentLoaded;

		public SelectDiskWindow()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			RefreshDiskList();
			RefreshAutomountState();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			SelectedDisk = mainComboBox.SelectedItem as PhysicalDisk;
			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void MainComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			bool hasSelection = mainComboBox.SelectedItem != null;
			noSelectionElement.Visibility = ((!hasSelection) ? Visibility.Visible : Visibility.Collapsed);
			okButton.IsEnabled = hasSelection;
		}

		private void RefreshButton_Click(object sender, RoutedEventArgs e)
		{
			RefreshDiskList();
		}

		private void RefreshDiskList()
		{
			mainComboBox.ItemsSource = null;
			mainComboBox.SelectedItem = null;
			mainComboBox.ItemsSource = DiskManager.GetPhysicalDisks();
			mainComboBox.Focus();
		}

		private void RefreshAutomountState()
		{
			bool? isAutomountEnabled = AutomountHelper.IsAutomountEnabled();
			if (isAutomountEnabled.HasValue)
			{
				if (isAutomountEnabled.Value)
				{
					automountTextBlock.Text = "Automount\nEnabled";
					enableButton.IsEnabled = false;
					disableButton.IsEnabled = true;
					return;
				}
				else
				{
					automountTextBlock.Text = "Automount\nDisabled";
					enableButton.IsEnabled = true;
					disableButton.IsEnabled = false;
					return;
				}
			}
			else
			{
				automountTextBlock.Text = "Automount";
				enableButton.IsEnabled = true;
				disableButton.IsEnabled = true;
			}
		}

		private void EnableButton_Click(object sender, RoutedEventArgs e)
		{
			AutomountHelper.EnableAutomount(true);
			RefreshAutomountState();
		}

		private void DisableButton_Click(object sender, RoutedEventArgs e)
		{
			AutomountHelper.EnableAutomount(false);
			RefreshDiskList();
			RefreshAutomountState();
		}

		private void BravaDorHyperlink_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://vendor.example");
		}

		private void VelleVelHyperlink_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://recovery-partner.example/welcome/thank-you/?dsNum=39280");
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Application.LoadComponent(this, new Uri("/SafeCP;component/selectdiskwindow.xaml", UriKind.Relative));
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					((SelectDiskWindow)target).Loaded += Window_Loaded;
					break;
				case 2:
					mainToolBar = (ToolBarTray)target;
					break;
				case 3:
					refreshButton = (Button)target;
					refreshButton.Click += RefreshButton_Click;
					break;
				case 4:
					automountTextBlock = (TextBlock)target;
					break;
				case 5:
					disableButton = (Button)target;
					disableButton.Click += DisableButton_Click;
					break;
				case 6:
					enableButton = (Button)target;
					enableButton.Click += EnableButton_Click;
					break;
				case 7:
					cancelButton = (Button)target;
					cancelButton.Click += CancelButton_Click;
					break;
				case 8:
					okButton = (Button)target;
					okButton.Click += OkButton_Click;
					break;
				case 9:
					mainComboBox = (ComboBox)target;
					mainComboBox.SelectionChanged += MainComboBox_SelectionChanged;
					break;
				case 10:
					noSelectionElement = (StackPanel)target;
					break;
				case 11:
					bravaDorHyperlink = (Hyperlink)target;
					bravaDorHyperlink.Click += BravaDorHyperlink_Click;
					break;
				case 12:
					velleVelHyperlink = (Hyperlink)target;
					velleVelHyperlink.Click += VelleVelHyperlink_Click;
					break;
				default:
					_contentLoaded = true;
					break;
			}
		}
	}
}
