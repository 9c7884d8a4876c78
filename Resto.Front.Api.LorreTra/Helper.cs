/*
 * Shows the payment QR code with its sum in a topmost window, keeping at most one open. Both
 * methods run their work on the WPF dispatcher thread. Show closes any earlier window before
 * building the new one, and Hide closes the window and clears the shared field.
 */
using QRCoder;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// Shows the payment QR with its sum in a window of its own
	/// </summary>
	public static class Helper
	{
		private static Window _window;

		public static void Show(string qr, decimal sum)
		{
			// Invoke blocks the caller until the UI thread has run the code, so Show returns only
			// once the window is up.
			Application.Current.Dispatcher.Invoke(() =>
			{
				_window?.Close();
				var image = new BitmapImage();
				image.BeginInit();
				// The payload becomes a PNG at 10 pixels per module with medium error correction;
				// the bitmap reads the stream between BeginInit and EndInit.
				image.StreamSource = new MemoryStream(new PngByteQRCode(new QRCodeGenerator().CreateQrCode(qr, QRCodeGenerator.ECCLevel.M)).GetGraphic(10));
				image.EndInit();
				var panel = new StackPanel { Margin = new Thickness(20) };
				panel.Children.Add(new TextBlock { Text = sum.ToString("0.00") + " ₽", FontSize = 32, HorizontalAlignment = HorizontalAlignment.Center });
				panel.Children.Add(new Image { Source = image, Width = 400, Height = 400 });
				_window = new Window { Title = "Оплата по QR", Content = panel, SizeToContent = SizeToContent.WidthAndHeight, Topmost = true, WindowStartupLocation = WindowStartupLocation.CenterScreen };
				_window.Show();
			});
		}

		public static void Hide()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				_window?.Close();
				_window = null;
			});
		}
	}
}
