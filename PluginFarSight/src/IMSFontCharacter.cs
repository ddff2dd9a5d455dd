/*
 * A glyph whose map is written row by row (8 rows of 5) and transposed on construction into
 * column-major form. IMSFontCharacterGrid indexes that form as [x][y], and BuildCharacter wraps
 * the map in that grid.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace PluginFarSight
{
	public class IMSFontCharacter : FontCharacter
	{
        public override FrameworkElement BuildCharacter()
        {
            return new IMSFontCharacterGrid(this.CharacterData, this.FontColor);
        }

		public IMSFontCharacter(byte index, params byte[][] charMap) : base(index, charMap.ToArray().Transpose()) { }

		public IMSFontCharacter(byte index, SolidColorBrush fontColor,  params byte[][] charMap) : base(index, charMap.ToArray().Transpose(), fontColor) { }
    }
}
