/*
 * Holds one glyph: its index, its pixel map as a jagged byte array, and a brush that defaults to
 * black. Subclasses turn that data into a WPF element through BuildCharacter, and they may reshape
 * the map before passing it to the base constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace PluginFarSight
{
	public abstract class FontCharacter
	{
        public byte CharacterIndex { get; private set; }

        public byte[][] CharacterData { get; private set; }

        public SolidColorBrush FontColor { get; set; }

        protected FontCharacter(byte index, byte[][] charMap)
        {
            CharacterIndex = index;
            CharacterData = charMap;
            FontColor = Brushes.Black;
        }

        protected FontCharacter(byte index, byte[][] charMap, SolidColorBrush fontColor)
		{
            CharacterIndex = index;
            CharacterData = charMap;
            FontColor = fontColor;
        }

        public abstract FrameworkElement BuildCharacter();
		
   }
}
