using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SafeCP.Core;
using System.ComponentModel;
using System.Runtime;
using System.CodeDom.Compiler;
using System.Windows.Markup;

namespace SafeCP
{
	public class MainWindow : Window, IComponentConnector, IStyleConnector
	{
		private DiskReader Reader;

		private bool SuspendCheckBoxEvents;

		internal ToolBarTray mainToolBar;

		internal Button driveButton;

		internal Button discoverButton;

		internal Button recoverButton;

		internal TreeView mainTreeView;

		internal TreeView fileTreeView;

		private bool _contentLoaded;

		public MainWindow()
		{
			this.InitializeComponent();
		}

		private void DriveButton_Click(object sender, RoutedEventArgs e)
		{
			this.ShowSelectDiskWindow();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			base.Title = "SafeCP " + App.GetBuildVersionString();
			this.ShowSelectDiskWindow();
		}

		private void ShowSelectDiskWindow()
		{
			SelectDiskWindow selectDiskWindow = new SelectDiskWindow();
			selectDiskWindow.Owner = this;
			selectDiskWindow.ShowDialog();
			PhysicalDisk selectedDisk = selectDiskWindow.SelectedDisk;
			if (selectedDisk != null)
			{
				this.mainTreeView.ItemsSource = null;
				this.fileTreeView.ItemsSource = null;
				this.Reader = null;
				base.Title = "SafeCP - " + selectedDisk.ModelNumber + " (" + selectedDisk.SerialNumber + ") [" + selectedDisk.LengthString + "]";
				this.Reader = new DiskReader(selectDiskWindow.SelectedDisk.Path);
				this.mainTreeView.ItemsSource = this.Reader.Roots;
			}
		}

		private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
		{
			Node node = (e.OriginalSource as TreeViewItem).Tag as Node;
			node.EnsureChildrenLoaded();
			this.fileTreeView.ItemsSource = node.Children;
		}

		private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
		{
			Node node = (sender as TreeViewItem).Tag as Node;
			node.EnsureChildrenLoaded();
			node.UpdateExpandedBinding();
		}

		private void TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
		{
			((sender as TreeViewItem).Tag as Node).UpdateExpandedBinding();
		}

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (!SuspendCheckBoxEvents)
			{
				SuspendCheckBoxEvents = true;
				Node node = (e.OriginalSource as CheckBox).Tag as Node;
				node.SetIsChecked(true);
				node.UpdateChildren(true);
				node.UpdateAncestors();
				UpdateCanSaveSelected();
				SuspendCheckBoxEvents = false;
			}
		}

		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if (!SuspendCheckBoxEvents)
			{
				SuspendCheckBoxEvents = true;
				Node node = (e.OriginalSource as CheckBox).Tag as Node;
				node.SetIsChecked(false);
				node.UpdateChildren(false);
				node.UpdateAncestors();
				UpdateCanSaveSelected();
				SuspendCheckBoxEvents = false;
			}
		}

		private void UpdateCanSaveSelected()
		{
			bool hasCheckedNodes = false;
			if (Reader != null && Reader.Roots != null)
			{
				foreach (Node root in Reader.Roots)
				{
					if (!root.IsChecked.HasValue || root.IsChecked.Value)
					{
						hasCheckedNodes = true;
						break;
					}
				}
			}
			discoverButton.IsEnabled = hasCheckedNodes;
			recoverButton.IsEnabled = hasCheckedNodes;
		}

		private void DiscoverButton_Click(object sender, RoutedEventArgs e)
		{
			RecoverWindow recoverWindow = new RecoverWindow(Reader, true);
			recoverWindow.Owner = this;
			recoverWindow.ShowDialog();
		}

		private void RecoverButton_Click(object sender, RoutedEventArgs e)
		{
			RecoverWindow recoverWindow = new RecoverWindow(Reader, false);
			recoverWindow.Owner = this;
			recoverWindow.ShowDialog();
		}

		private void MoreInfoButton_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://recovery-partner.example/welcome/thank-you/?dsNum=39280");
		}

		private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				Node node = (sender as TreeViewItem).Tag as Node;
				if (node != null && node.IsFile)
				{
					if (node.IsFileImage)
					{
						Stream stream = node.OpenStream();
						byte[] bytes = new byte[stream.Length];
						int offset = 0, count;
						while (offset < bytes.Length && (count = stream.Read(bytes, offset, bytes.Length - offset)) > 0)
							offset += count;
						stream.Dispose();

						stream = null;

						ImageWindow imageWindow = new ImageWindow(node.Name, bytes);
						imageWindow.Owner = this;
						imageWindow.ShowDialog();
					}
					else
					{
						PresentationHelpers.ShowMessageBox(this, "No Preview Available", "Preview");
					}
				}
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Application.LoadComponent(this, new Uri("/SafeCP;component/mainwindow.xaml", UriKind.Relative));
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
					((MainWindow)target).Loaded += Window_Loaded;
					break;
				case 2:
					mainToolBar = (ToolBarTray)target;
					break;
				case 3:
					driveButton = (Button)target;
					driveButton.Click += DriveButton_Click;
					break;
				case 4:
					discoverButton = (Button)target;
					discoverButton.Click += DiscoverButton_Click;
					break;
				case 5:
					recoverButton = (Button)target;
					recoverButton.Click += RecoverButton_Click;
					break;
				case 6:
					((Button)target).Click += MoreInfoButton_Click;
					break;
				case 7:
					mainTreeView = (TreeView)target;
					break;
				case 10:
					this.fileTreeView = (TreeView)target;
					break;
				default:
					this._contentLoaded = true;
					break;
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IStyleConnector.Connect(int connectionId, object target)
		{
			EventSetter eventSetter;
			switch (connectionId)
			{
				default:
					return;
				case 8:
					eventSetter = new EventSetter();
					eventSetter.Event = TreeViewItem.SelectedEvent;
					eventSetter.Handler = new RoutedEventHandler(TreeViewItem_Selected);
					((Style)target).Setters.Add(eventSetter);
					eventSetter = new EventSetter();
					eventSetter.Event = TreeViewItem.ExpandedEvent;
					eventSetter.Handler = new RoutedEventHandler(TreeViewItem_Expanded);
					((Style)target).Setters.Add(eventSetter);
					eventSetter = new EventSetter();
					eventSetter.Event = TreeViewItem.CollapsedEvent;
					eventSetter.Handler = new RoutedEventHandler(TreeViewItem_Collapsed);
					((Style)target).Setters.Add(eventSetter);
					return;
				case 9:
					((CheckBox)target).Checked += CheckBox_Checked;
					((CheckBox)target).Unchecked += CheckBox_Unchecked;
					return;
				case 11:
					eventSetter = new EventSetter();
					eventSetter.Event = TreeViewItem.ExpandedEvent;
					eventSetter.Handler = new RoutedEventHandler(TreeViewItem_Expanded);
					((Style)target).Setters.Add(eventSetter);
					eventSetter = new EventSetter();
					eventSetter.Event = TreeViewItem.CollapsedEvent;
					eventSetter.Handler = new RoutedEventHandler(TreeViewItem_Collapsed);
					((Style)target).Setters.Add(eventSetter);
					eventSetter = new EventSetter();
					eventSetter.Event = Control.MouseDoubleClickEvent;
					eventSetter.Handler = new MouseButtonEventHandler(TreeViewItem_MouseDoubleClick);
					((Style)target).Setters.Add(eventSetter);
					return;
				case 12:
					break;
			}
			((CheckBox)target).Checked += CheckBox_Checked;
			((CheckBox)target).Unchecked += CheckBox_Unchecked;
		}
	}
}
