using System.Windows.Controls;
using System.Windows.Media;

namespace WpfGraphicModule
{
	/// <summary>
	/// The WPF chart hosted by the multi-trend object; its Content is the chart's area.
	/// </summary>
	public class UserControl1 : UserControl
	{
		public UserControl1()
		{
			Grid area = new Grid();

			area.Background = Brushes.White;
			Content = area;
		}

		/// <summary>
		/// Lays the chart out at renderW by renderH and scales it by the two rates, so that it
		/// fills width by height on the screen.
		/// </summary>
		public void SetScale(double rateX, double rateY, int width, int height, int renderW, int renderH)
		{
			Width = renderW;
			Height = renderH;
			LayoutTransform = new ScaleTransform(rateX, rateY);
		}
	}
}
