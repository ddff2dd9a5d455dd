/*
 * Renders a 5-by-8 glyph as one rectangle per pixel, added row by row, so the grid's cells fill in
 * reading order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PluginFarSight
{
	/// <summary>
	/// Lógica interna para IMSFontCharacterGrid.xaml
	/// </summary>
	public partial class IMSFontCharacterGrid : UniformGrid
	{
		public IMSFontCharacterGrid(byte[][] charMap, SolidColorBrush fontColor)
		{
			InitializeComponent();
			for (int y = 0; y < 8; y++)
			{
				for (int x = 0; x < 5; x++)
				{
					// The map is column-major, so charMap[x][y] is column x of row y. It needs at
					// least 5 columns of 8 entries each.
					if (charMap[x][y] == 1)
					{
						Rectangle pixel = new Rectangle()
						{
							Fill = fontColor,
							Margin = new Thickness(0, 0, 1, 1)
						};
						this.charGrid.Children.Add(pixel);
					}
					else
					{
						// Unlit pixels still add an empty rectangle, which keeps every later pixel
						// in its own cell.
						Rectangle pixel = new Rectangle();
						this.charGrid.Children.Add(pixel);
					}

				}
			}
		}
	}
}
