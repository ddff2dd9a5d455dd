/*
 * M300 model plus two variants that reuse its keys, display geometry, masks and registers.
 * MMW04Farsight and PH3500Farsight change only the image, use a font built with a white brush, and
 * set HasBlueDisplay in their constructors. The key list is a static field reached through the
 * inherited Keys property, so all three models return the same ActionKey objects.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace PluginFarSight
{
    internal class M300Farsight : FarSightEquipmentBase
    {
        #region Private Fields

        /// <summary>
        /// Six round keys in one row, 75 or 80 pixels apart, carrying the same single-bit values as
        /// the M200 pad.
        /// </summary>
        private static List<ActionKey> keys = new List<ActionKey>
        {
            new ActionKey() { X = 128, Y = 588, Height = 60, Width = 60, KeyValue = 16 ,KeyboardShortcut = Key.Escape,  Shape = KeyShape.Round },
            new ActionKey() { X = 203, Y = 588, Height = 60, Width = 60, KeyValue = 4 ,KeyboardShortcut = Key.Left,  Shape = KeyShape.Round },
            new ActionKey() { X = 278, Y = 588, Height = 60, Width = 60, KeyValue = 1 ,KeyboardShortcut = Key.Down,  Shape = KeyShape.Round },
            new ActionKey() { X = 358, Y = 588, Height = 60, Width = 60, KeyValue = 2 ,KeyboardShortcut = Key.Up,  Shape = KeyShape.Round },
            new ActionKey() { X = 433, Y = 588, Height = 60, Width = 60, KeyValue = 8 ,KeyboardShortcut = Key.Right,  Shape = KeyShape.Round },
            new ActionKey() { X = 513, Y = 588, Height = 60, Width = 60, KeyValue = 32 ,KeyboardShortcut = Key.Return,  Shape = KeyShape.Round },
        };

        private int _charPixelWidth = 3;
        private int _charPixelHeight = 4;
        static private IMSFont IMSFont = new IMSFont();

        #endregion Private Fields
        #region Public FarSightEquipmentBase

        public override int BitSetMask => 0b0111_1111;
        public override int HoldValue => 0b1000_0000;
        public override int HoldTime => 1;
        public override List<ActionKey> Keys => keys;
        public override string ImagePath => "img/M300.png";
        public override int EquipmentWidth => 700;
        public override int EquipmentHeight => 700;
        public override int DisplayX => 130;
        public override int DisplayY => 230;
        /// <summary>
        /// With 3 by 4 pixel fields: 16 × (5 × 3 + 9) = 384 pixels wide and 4 × (8 × 4 + 9) = 164
        /// pixels high; both variants inherit this size.
        /// </summary>
        public override int DisplayWidth { get => CharactersPerLine * (5 * _charPixelWidth + (2 * 4 + 1)); }
        public override int DisplayHeight { get => LineCount * (8 * _charPixelHeight + (2 * 4 + 1)); }
        public override int CharactersPerLine => 16;
        public override Font Font => IMSFont;
        public override int LineCount => 4;
        public override int CharactersPerRegister => 4;
        public override int ScreenRegisterAmount => 16;
        public override string KeyboardRegister => "Teclado";
        public override string ScreenStartingRegister => "LCD[0]";
        public override string CursorRegister => "LCD[16]";

        #endregion Public FarSightEquipmentBase

        #region Public Constructors

        public M300Farsight()
        {
        }

        #endregion Public Constructors
    }

    internal class MMW04Farsight : M300Farsight
    {

        #region Private Fields
        /// <summary>
        /// This private static field is separate from the one in M300Farsight, so the Font override
        /// below is what makes the variant use the white-brush font.
        /// </summary>
        private static IMSFont IMSFont = new IMSFont(Brushes.White);
        #endregion Private Fields
        public override string ImagePath => "img/MMW04.png";
        public override Font Font => IMSFont;

        #region Public Constructors
        public MMW04Farsight()
        {
            // HasBlueDisplay is a plain settable base property, so the variant sets it during
            // construction; M300Farsight never sets it, which leaves it false.
            HasBlueDisplay = true;
        }

        #endregion Public Constructors
    }
    internal class PH3500Farsight : M300Farsight
    {
        #region Private Fields
        private static IMSFont IMSFont = new IMSFont(Brushes.White);
        #endregion Private Fields
        public override string ImagePath => "img/PH3500.png";
        public override Font Font => IMSFont;

        #region Public Constructors
        public PH3500Farsight()
        {
            // As in MMW04Farsight; the two variants differ only in their image path.
            HasBlueDisplay = true;
        }

        #endregion Public Constructors
    }
}
