using SafeCP.Core;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Threading;

namespace SafeCP
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public class App : Application
	{
		public App()
		{
			bool isAdministrator = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
			if (!isAdministrator)
			{
				Process currentProcess = Process.GetCurrentProcess();
				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					FileName = currentProcess.MainModule.FileName,
					Verb = "runas"
				};
				try
				{
					Process.Start(startInfo);
				}
				catch (Win32Exception)
				{
					// The user declined the elevation prompt.
				}
				Shutdown();
			}
		}

		private void App_Startup(object sender, StartupEventArgs e)
		{
			if (SafeCP.Properties.Settings.Default.UpgradeRequired)
			{
				SafeCP.Properties.Settings.Default.Upgrade();
				SafeCP.Properties.Settings.Default.UpgradeRequired = false;
				SafeCP.Properties.Settings.Default.Save();
			}
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			try
			{
				ShowException(e.Exception);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Program Exception");
			}
			try
			{
				e.Handled = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Program Exception");
			}
		}

		public static string GetBuildVersionString()
		{
			try
			{
				Assembly entryAssembly = Assembly.GetEntryAssembly();
				Version version = entryAssembly.GetName().Version;
				long ticks = version.Build * TimeSpan.TicksPerDay + version.Revision * 20000000L;
				DateTime dateTime = new DateTime(2000, 1, 1).AddTicks(ticks);
				return $"(v{version.Major}.{version.Minor} {dateTime.Year}-{dateTime.Month:00}-{dateTime.Day})";
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static void ShowException(Exception e)
		{
			try
			{
				Current.Dispatcher.Invoke((Action)delegate
				{
					try
					{
						ExceptionWindow exceptionWindow = new ExceptionWindow(e.ToString());
						exceptionWindow.Owner = Current.MainWindow;
						exceptionWindow.ShowDialog();
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.ToString(), "Program Exception");
					}
				});
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Program Exception");
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			base.Startup += App_Startup;
			base.DispatcherUnhandledException += App_DispatcherUnhandledException;
			base.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
		}

		[STAThread]
		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public static void Main()
		{
			App app = new App();
			app.InitializeComponent();
			app.Run();
		}
	}
}
