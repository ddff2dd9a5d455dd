/*
 * T500 model: a wide 909 by 383 image with a 16 by 2 character display and a single key. It uses
 * the same register names, 15-bit mask and hold bit as the P600 family, and it names no cursor
 * register.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace PluginFarSight
{
    internal class T500Farsight : FarSightEquipmentBase
    {
        #region Private Fields

        /// <summary>
        /// The one key is Return with value 16, whereas on the other models Return maps to 32 and
        /// 16 belongs to Escape or D3.
        /// </summary>
        private static List<ActionKey> keys = new List<ActionKey>
        {
            new ActionKey() { X = 720, Y = 230, Height = 45, Width = 45, KeyValue = 16, KeyboardShortcut = Key.Return } //ENTER
        };

        #endregion Private Fields

        #region Public FarSightEquipmentBase

        public override int BitSetMask => 0b0111_1111_1111_1111;
        public override int HoldValue => 0b1000_0000_0000_0000;
        public override int HoldTime => 1;
        public override List<ActionKey> Keys => keys;
        public override string ImagePath => "img/T500.png";
        public override int EquipmentWidth => 909;
        public override int EquipmentHeight => 383;
        public override int DisplayX => 57;
        public override int DisplayY => 136;
        /// <summary>
        /// 16 × (5 × 6 + 9) = 624 pixels wide and 2 × (8 × 7 + 9) = 130 pixels high.
        /// </summary>
        public override int DisplayWidth => (CharactersPerLine * (5 * _charPixelWidth + (2 * 4 + 1)));
        public override int DisplayHeight => (LineCount * (8 * _charPixelHeight + (2 * 4 + 1)));
        public override int CharactersPerLine => 16;
        public override Font Font => IMSFont;
        public override int LineCount => 2;
        public override int CharactersPerRegister => 4;
        /// <summary>
        /// 8 registers of 4 characters hold 32 characters, exactly 2 lines of 16.
        /// </summary>
        public override int ScreenRegisterAmount => 8;
        public override string KeyboardRegister => "Teclado";
        public override string ScreenStartingRegister => "LCD[0]";
        public override string CursorRegister => null;


        #endregion Public FarSightEquipmentBase

        #region Private Field

        private int _charPixelWidth = 6;
        private int _charPixelHeight = 7;
        static private IMSFont IMSFont = new IMSFont();

        #endregion Private Field

        #region Public Constructors

        public T500Farsight()
        {
        }

        #endregion Public Constructors
    }
}
