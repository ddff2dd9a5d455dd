/*
 * Builds the cursor as an IMS glyph with only its bottom row lit. It places the glyph at the cell
 * given by a linear position on the equipment's character grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace PluginFarSight
{
	public class IMSCursorCharacter : CursorCharacter
	{
		public override FrameworkElement BuildCursor(int cursorPosition, FarSightEquipmentBase FarsightDefinition)
		{
			// The map is written as 8 rows of 5 and transposed by the constructor, so the last row
			// becomes an underline.
			FrameworkElement newCursor = new IMSFontCharacter(0, new byte[][]
			{
				new byte[] {0,0,0,0,0},
				new byte[] {0,0,0,0,0},
				new byte[] {0,0,0,0,0},
				new byte[] {0,0,0,0,0},
				new byte[] {0,0,0,0,0},
				new byte[] {0,0,0,0,0},
				new byte[] {0,0,0,0,0},
				new byte[] {1,1,1,1,1},
			}).BuildCharacter();

			// Example: with 20 characters per line, position 25 gives column 5 and row 1.
			int x = cursorPosition % FarsightDefinition.CharactersPerLine;
			int y = cursorPosition / FarsightDefinition.CharactersPerLine;

			double charWidth = FarsightDefinition.DisplayWidth / FarsightDefinition.CharactersPerLine;
			double lineHeight = FarsightDefinition.DisplayHeight / FarsightDefinition.LineCount;

			// Size and offset both read the element's original margin before it is replaced below,
			// so the glyph keeps the same inset inside its cell.
			newCursor.Width = charWidth - newCursor.Margin.Left - newCursor.Margin.Right;
			newCursor.Height = lineHeight - newCursor.Margin.Top - newCursor.Margin.Bottom;
			newCursor.Margin = new Thickness(x * charWidth + newCursor.Margin.Left, 
				y * lineHeight + newCursor.Margin.Top, 0, 0);
			newCursor.HorizontalAlignment = HorizontalAlignment.Left;
			newCursor.VerticalAlignment = VerticalAlignment.Top;
			
			return newCursor;
		}

		
		
	}
}
