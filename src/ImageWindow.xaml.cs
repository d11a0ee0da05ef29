using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SafeCP
{
	public partial class ImageWindow : Window
	{
		public ImageWindow(string name, byte[] data)
		{
			InitializeComponent();

			Title = name;

			var bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.CacheOption = BitmapCacheOption.OnLoad;
			bitmap.StreamSource = new MemoryStream(data);
			bitmap.EndInit();
			previewImage.Source = bitmap;
		}
	}
}
