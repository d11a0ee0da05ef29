using System.Windows;

namespace SafeCP
{
	public partial class ExceptionWindow : Window
	{
		public ExceptionWindow(string text)
		{
			InitializeComponent();

			exceptionTextBox.Text = text;
		}
	}
}
