/*
 * M200 equipment model: a 700 by 700 image, a 16 by 4 character display and six keys, all exposed
 * through the base-class overrides. The key list and font are static, so every M200Farsight
 * instance returns the same objects.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace PluginFarSight
{
    internal class M200Farsight : FarSightEquipmentBase
    {
        #region Private Fields

        /// <summary>
        /// Key values are single bits (1 Down, 2 Up, 4 Left, 8 Right, 16 Escape, 32 Return), so
        /// each fits under BitSetMask; X and Y place each key on the 700 by 700 image.
        /// </summary>
        private static List<ActionKey> keys = new List<ActionKey>
        {
            new ActionKey() { X = 505, Y = 510, Height = 80, Width = 80, KeyValue = 16 ,KeyboardShortcut = Key.Escape},
            new ActionKey() { X = 390, Y = 510, Height = 80, Width = 80, KeyValue = 32 ,KeyboardShortcut = Key.Return},
            new ActionKey() { X = 200, Y = 450, Height = 60, Width = 60, KeyValue = 2, KeyboardShortcut = Key.Up, Shape =  KeyShape.Round},
            new ActionKey() { X = 200, Y = 590, Height = 60, Width = 60, KeyValue = 1,KeyboardShortcut = Key.Down, Shape =  KeyShape.Round },
            new ActionKey() { X = 135, Y = 520, Height = 60, Width = 60, KeyValue = 4,KeyboardShortcut = Key.Left, Shape =  KeyShape.Round },
            new ActionKey() { X = 270, Y = 520, Height = 60, Width = 60, KeyValue = 8,KeyboardShortcut = Key.Right, Shape =  KeyShape.Round },
        };

        #endregion Private Fields

        #region Public FarSightEquipmentBase

        /// <summary>
        /// The mask covers the low seven bits and HoldValue is bit 7, the one bit just above it, so
        /// together they fill one byte.
        /// </summary>
        public override int BitSetMask => 0b0111_1111;
        public override int HoldValue => 0b1000_0000;
        public override int HoldTime => 1;
        public override List<ActionKey> Keys => keys;
        public override string ImagePath => "img/M200.png";
        public override int EquipmentWidth => 700;
        public override int EquipmentHeight => 700;
        public override int DisplayX => 80;
        public override int DisplayY => 140;
        /// <summary>
        /// With these pixel fields: 16 characters times (5 × 5 + 9) = 544 pixels wide, and 4 lines
        /// times (8 × 6 + 9) = 228 pixels high.
        /// </summary>
        public override int DisplayWidth { get => CharactersPerLine * (5 * _charPixelWidth + (2 * 4 + 1)); }
        public override int DisplayHeight { get => LineCount * (8 * _charPixelHeight + (2 * 4 + 1)); }
        public override int CharactersPerLine => 16;
        public override Font Font => IMSFont;
        public override int LineCount => 4;
        public override int CharactersPerRegister => 4;
        /// <summary>
        /// 16 registers of 4 characters hold 64 characters, exactly 4 lines of 16.
        /// </summary>
        public override int ScreenRegisterAmount => 16;
        public override string KeyboardRegister => "Teclado";
        public override string ScreenStartingRegister => "LCD[0]";
        public override string CursorRegister => "LCD[16]";

        #endregion Public FarSightEquipmentBase

        #region Private Field

        private int _charPixelWidth = 5;
        private int _charPixelHeight = 6;
        static private IMSFont IMSFont = new IMSFont();

        #endregion Private Field

        #region Public Constructors

        public M200Farsight()
        {
        }

        #endregion Public Constructors
    }
}
