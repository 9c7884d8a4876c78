using System.Windows;
using System.Windows.Controls;

namespace Resto.Front.Api.LorreTra
{
	/// <summary>
	/// Shown while the payment state is polled; its button asks the running Pay to stop.
	/// </summary>
	public class WaitWindow : Window
	{
		public WaitWindow(string text)
		{
			var cancelButton = new Button { Content = "Отмена", Margin = new Thickness(0, 20, 0, 0), Padding = new Thickness(20, 5, 20, 5) };
			cancelButton.Click += (s, e) =>
			{
				TaltatoPaymentProcessor.cancel = true;
				Close();
			};
			var panel = new StackPanel { Margin = new Thickness(20) };
			panel.Children.Add(new TextBlock { Text = text, FontSize = 20 });
			panel.Children.Add(cancelButton);
			Content = panel;
			SizeToContent = SizeToContent.WidthAndHeight;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			Topmost = true;
		}
	}
}
