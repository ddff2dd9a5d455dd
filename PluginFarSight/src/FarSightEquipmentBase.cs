/*
 * Abstract description of one equipment model that the plugin draws and drives: its image and
 * size, where the text display sits and how large it is, the font and character grid, the keys,
 * and the names of the registers for screen text, cursor and keyboard. Each concrete model fills
 * these in with fixed values.
 */
using System.Collections.Generic;
using System.Windows;

namespace PluginFarSight
{
    public abstract class FarSightEquipmentBase
    {
        public abstract int HoldValue { get; }
        public abstract int HoldTime { get; }
        public abstract List<ActionKey> Keys { get; }
        public abstract string ImagePath { get; }
        public abstract int DisplayX { get; }
        /// <summary>
        /// Only the left and top are offset, by DisplayX and DisplayY; for example 80 and 140 give
        /// a margin of (80, 140, 0, 0).
        /// </summary>
        public Thickness DisplayMargin => new Thickness(DisplayX, DisplayY, 0, 0);
        public bool HasBlueDisplay { get; set; }
        public abstract int DisplayY { get; }
        public abstract int DisplayWidth { get; }
        public abstract int DisplayHeight { get; }
        public abstract int EquipmentWidth { get; }
        public abstract int EquipmentHeight { get; }
        public abstract Font Font { get; }
        public abstract int CharactersPerLine { get; }
        public abstract int LineCount { get; }
        public abstract int CharactersPerRegister { get; }
        public abstract int ScreenRegisterAmount { get; }
        public abstract int BitSetMask { get; }
        public abstract string CursorRegister { get; }
        public abstract string ScreenStartingRegister { get; }
        public abstract string KeyboardRegister { get; }
    }
}
