/*
 * Four equipment models with a 20 by 4 character display and a 15-bit key mask: P600Farsight,
 * PQ600Farsight, MQ700Farsight and PQA700Farsight. P600 and PQ600 carry identical values,
 * including the image path. MQ700 and PQA700 use a nine-entry round-key list and differ only in
 * key positions, image and display top. Each class keeps its own static key list and font, and
 * none names a cursor register.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace PluginFarSight
{
    internal class P600Farsight : FarSightEquipmentBase
    {
        #region Private Fields

        /// <summary>
        /// Eight keys: three 80-pixel square keys on D1 to D3 with values 64, 128 and 16, a larger
        /// 110-pixel round Return key, and a round arrow cross surrounding it. Values 64 and 128
        /// lie above the low seven bits, and the 15-bit mask below covers them.
        /// </summary>
        private static List<ActionKey> keys = new List<ActionKey>
        {
            new ActionKey() { X = 117, Y = 613, Height = 80, Width = 80, KeyValue = 64 ,KeyboardShortcut = Key.D1},
            new ActionKey() { X = 251, Y = 613, Height = 80, Width = 80, KeyValue = 128 ,KeyboardShortcut = Key.D2},
            new ActionKey() { X = 382, Y = 613, Height = 80, Width = 80, KeyValue = 16 ,KeyboardShortcut = Key.D3},
            new ActionKey() { X = 580, Y = 595, Height = 110, Width = 110, KeyValue = 32 ,KeyboardShortcut = Key.Return,  Shape = KeyShape.Round },
            new ActionKey() { X = 611, Y = 530, Height = 60, Width = 60, KeyValue = 2 ,KeyboardShortcut = Key.Up,  Shape = KeyShape.Round },
            new ActionKey() { X = 611, Y = 720, Height = 60, Width = 60, KeyValue = 1 ,KeyboardShortcut = Key.Down,  Shape = KeyShape.Round },
            new ActionKey() { X = 516, Y = 622, Height = 60, Width = 60, KeyValue = 4 ,KeyboardShortcut = Key.Left,  Shape = KeyShape.Round },
            new ActionKey() { X = 706, Y = 622, Height = 60, Width = 60, KeyValue = 8 ,KeyboardShortcut = Key.Right,  Shape = KeyShape.Round }
        };

        private int _charPixelWidth = 4;
        private int _charPixelHeight = 5;
        static private IMSFont IMSFont = new IMSFont();

        #endregion Private Fields

        #region Public FarSightEquipmentBase

        /// <summary>
        /// BitSetMask keeps bits 0 to 14 (0x7FFF) and HoldValue is bit 15 (0x8000), so together
        /// they span 16 bits; every key value here, at most 128, lies inside the mask.
        /// </summary>
        public override int BitSetMask => 0b0111_1111_1111_1111;
        public override int HoldValue => 0b1000_0000_0000_0000;
        public override int HoldTime => 1;
        public override List<ActionKey> Keys => keys;
        public override string ImagePath => "img/P600.png";
        public override int EquipmentWidth => 812;
        public override int EquipmentHeight => 810;
        public override int DisplayX => 85;
        public override int DisplayY => 210;
        /// <summary>
        /// Worked values: 20 × (5 × 4 + 9) = 580 pixels wide and 4 × (8 × 5 + 9) = 196 pixels high,
        /// drawn from DisplayX 85 and DisplayY 210 on the 812 by 810 image.
        /// </summary>
        public override int DisplayWidth { get => CharactersPerLine * (5 * _charPixelWidth + (2 * 4 + 1)); }
        public override int DisplayHeight { get => LineCount * (8 * _charPixelHeight + (2 * 4 + 1)); }
        public override int CharactersPerLine => 20;
        public override Font Font => IMSFont;
        public override int LineCount => 4;
        public override int CharactersPerRegister => 4;
        /// <summary>
        /// 20 registers of 4 characters hold 80 characters, exactly 4 lines of 20.
        /// </summary>
        public override int ScreenRegisterAmount => 20;
        public override string KeyboardRegister => "Teclado";
        public override string ScreenStartingRegister => "LCD[0]";
        /// <summary>
        /// Returns null for the cursor register name, unlike the M200 and M300 models, which name
        /// LCD[16].
        /// </summary>
        public override string CursorRegister => null;


        #endregion Public FarSightEquipmentBase

        #region Public Constructors

        public P600Farsight()
        {
        }

        #endregion Public Constructors
    }

    internal class PQ600Farsight : FarSightEquipmentBase
    {
        #region Private Fields

        /// <summary>
        /// Same positions, values and shortcuts as the P600 list, but held in a separate static
        /// list, so each class owns its own ActionKey objects.
        /// </summary>
        private static List<ActionKey> keys = new List<ActionKey>
        {
            new ActionKey() { X = 117, Y = 613, Height = 80, Width = 80, KeyValue = 64,KeyboardShortcut = Key.D1 },
            new ActionKey() { X = 251, Y = 613, Height = 80, Width = 80, KeyValue = 128,KeyboardShortcut = Key.D2 },
            new ActionKey() { X = 382, Y = 613, Height = 80, Width = 80, KeyValue = 16,KeyboardShortcut = Key.D3 },
            new ActionKey() { X = 580, Y = 595, Height = 110, Width = 110, KeyValue = 32,KeyboardShortcut = Key.Return,  Shape = KeyShape.Round },
            new ActionKey() { X = 611, Y = 530, Height = 60, Width = 60, KeyValue = 2 ,KeyboardShortcut = Key.Up,  Shape = KeyShape.Round },
            new ActionKey() { X = 611, Y = 720, Height = 60, Width = 60, KeyValue = 1 ,KeyboardShortcut = Key.Down,  Shape = KeyShape.Round },
            new ActionKey() { X = 516, Y = 622, Height = 60, Width = 60, KeyValue = 4 ,KeyboardShortcut = Key.Left,  Shape = KeyShape.Round },
            new ActionKey() { X = 706, Y = 622, Height = 60, Width = 60, KeyValue = 8 ,KeyboardShortcut = Key.Right,  Shape = KeyShape.Round }
        };

        private int _charPixelWidth = 4;
        private int _charPixelHeight = 5;
        static private IMSFont IMSFont = new IMSFont();
        #endregion Private Fields

        #region Public FarSightEquipmentBase

        public override int BitSetMask => 0b0111_1111_1111_1111;
        public override int HoldValue => 0b1000_0000_0000_0000;
        public override int HoldTime => 1;
        public override List<ActionKey> Keys => keys;
        /// <summary>
        /// Shares the P600 image; none of this class's values differs from P600Farsight.
        /// </summary>
        public override string ImagePath => "img/P600.png";
        public override int EquipmentWidth => 812;
        public override int EquipmentHeight => 810;
        public override int DisplayX => 85;
        public override int DisplayY => 210;
        /// <summary>
        /// The same 580 by 196 pixel display as the P600, since the pixel fields are identical.
        /// </summary>
        public override int DisplayWidth { get => CharactersPerLine * (5 * _charPixelWidth + (2 * 4 + 1)); }
        public override int DisplayHeight { get => LineCount * (8 * _charPixelHeight + (2 * 4 + 1)); }
        public override int CharactersPerLine => 20;
        public override Font Font => IMSFont;
        public override int LineCount => 4;
        public override int CharactersPerRegister => 4;
        public override int ScreenRegisterAmount => 20;
        public override string KeyboardRegister => "Teclado";
        public override string ScreenStartingRegister => "LCD[0]";
        public override string CursorRegister => null;


        #endregion Public FarSightEquipmentBase

        #region Public Constructors

        public PQ600Farsight()
        {
        }

        #endregion Public Constructors
    }

    internal class MQ700Farsight : FarSightEquipmentBase
    {
        #region Private Fields

        /// <summary>
        /// Nine entries for eight physical spots: D3 and Escape share X 625, Y 548 and value 16, so
        /// either shortcut gives the same key value at the same place. The arrow cross is centered
        /// on X 375, with Up 55 pixels above the row and Down 57 pixels below it.
        /// </summary>
        private static List<ActionKey> keys = new List<ActionKey>
        {
            new ActionKey() { X = 130, Y = 548, Height = 60, Width = 60, KeyValue = 64 ,KeyboardShortcut = Key.D1, Shape = KeyShape.Round},
            new ActionKey() { X = 220, Y = 548, Height = 60, Width = 60, KeyValue = 128 ,KeyboardShortcut = Key.D2, Shape = KeyShape.Round},
            new ActionKey() { X = 625, Y = 548, Height = 60, Width = 60, KeyValue = 16 ,KeyboardShortcut = Key.D3, Shape = KeyShape.Round},
            new ActionKey() { X = 625, Y = 548, Height = 60, Width = 60, KeyValue = 16 ,KeyboardShortcut = Key.Escape, Shape = KeyShape.Round},
            new ActionKey() { X = 535, Y = 548, Height = 60, Width = 60, KeyValue = 32 ,KeyboardShortcut = Key.Return, Shape = KeyShape.Round},
            new ActionKey() { X = 375, Y = 493, Height = 60, Width = 60, KeyValue = 2 ,KeyboardShortcut = Key.Up, Shape = KeyShape.Round},
            new ActionKey() { X = 375, Y = 605, Height = 60, Width = 60, KeyValue = 1 ,KeyboardShortcut = Key.Down, Shape = KeyShape.Round},
            new ActionKey() { X = 320, Y = 548, Height = 60, Width = 60, KeyValue = 4 ,KeyboardShortcut = Key.Left, Shape = KeyShape.Round},
            new ActionKey() { X = 435, Y = 548, Height = 60, Width = 60, KeyValue = 8 ,KeyboardShortcut = Key.Right, Shape = KeyShape.Round}
        };

        #endregion Private Fields

        #region Public FarSightEquipmentBase

        /// <summary>
        /// Same mask and hold bit as the P600; the largest key value, 128, is bit 7, well inside
        /// the 15-bit mask.
        /// </summary>
        public override int BitSetMask => 0b0111_1111_1111_1111;
        public override int HoldValue => 0b1000_0000_0000_0000;
        public override int HoldTime => 1;
        public override List<ActionKey> Keys => keys;
        public override string ImagePath => "img/mq700.png";
        public override int EquipmentWidth => 812;
        public override int EquipmentHeight => 810;
        public override int DisplayX => 85;
        /// <summary>
        /// The display starts 100 pixels lower than on the P600, PQ600 and PQA700 images.
        /// </summary>
        public override int DisplayY => 310;
        /// <summary>
        /// These read _charPixelWidth and _charPixelHeight, which are declared further down; field
        /// initializers run at construction, before any property call, so the values 4 and 5 are in
        /// place and the display is 580 by 196, as on the P600.
        /// </summary>
        public override int DisplayWidth { get => CharactersPerLine * (5 * _charPixelWidth + (2 * 4 + 1)); }
        public override int DisplayHeight { get => LineCount * (8 * _charPixelHeight + (2 * 4 + 1)); }
        public override int CharactersPerLine => 20;
        public override Font Font => IMSFont;
        public override int LineCount => 4;
        public override int CharactersPerRegister => 4;
        public override int ScreenRegisterAmount => 20;
        public override string KeyboardRegister => "Teclado";
        public override string ScreenStartingRegister => "LCD[0]";
        /// <summary>
        /// No cursor register name, as for the other models in this file.
        /// </summary>
        public override string CursorRegister => null;


        #endregion Public FarSightEquipmentBase

        #region Private Field

        private int _charPixelWidth = 4;
        private int _charPixelHeight = 5;
        static private IMSFont IMSFont = new IMSFont();
        #endregion Private Field

        #region Public Constructors

        public MQ700Farsight()
        {
        }

        #endregion Public Constructors
    }

    internal class PQA700Farsight : FarSightEquipmentBase
    {
        #region Private Fields

        /// <summary>
        /// Same structure as the MQ700 list with different X positions: D3 and Escape again share
        /// one spot and value 16, and the arrow cross is centered on X 385.
        /// </summary>
        private static List<ActionKey> keys = new List<ActionKey>
        {
            new ActionKey() { X = 110, Y = 548, Height = 60, Width = 60, KeyValue = 64,KeyboardShortcut = Key.D1, Shape = KeyShape.Round },
            new ActionKey() { X = 210, Y = 548, Height = 60, Width = 60, KeyValue = 128,KeyboardShortcut = Key.D2, Shape = KeyShape.Round },
            new ActionKey() { X = 660, Y = 548, Height = 60, Width = 60, KeyValue = 16,KeyboardShortcut = Key.D3, Shape = KeyShape.Round },
            new ActionKey() { X = 660, Y = 548, Height = 60, Width = 60, KeyValue = 16,KeyboardShortcut = Key.Escape, Shape = KeyShape.Round },
            new ActionKey() { X = 560, Y = 548, Height = 60, Width = 60, KeyValue = 32,KeyboardShortcut = Key.Return, Shape = KeyShape.Round },
            new ActionKey() { X = 385, Y = 493, Height = 60, Width = 60, KeyValue = 2 ,KeyboardShortcut = Key.Up,  Shape = KeyShape.Round },
            new ActionKey() { X = 385, Y = 605, Height = 60, Width = 60, KeyValue = 1 ,KeyboardShortcut = Key.Down,  Shape = KeyShape.Round },
            new ActionKey() { X = 330, Y = 548, Height = 60, Width = 60, KeyValue = 4 ,KeyboardShortcut = Key.Left,  Shape = KeyShape.Round },
            new ActionKey() { X = 445, Y = 548, Height = 60, Width = 60, KeyValue = 8 ,KeyboardShortcut = Key.Right,  Shape = KeyShape.Round }
        };

        #endregion Private Fields

        #region Public FarSightEquipmentBase

        public override int BitSetMask => 0b0111_1111_1111_1111;
        public override int HoldValue => 0b1000_0000_0000_0000;
        public override int HoldTime => 1;
        public override List<ActionKey> Keys => keys;
        /// <summary>
        /// Has its own image, while PQ600 reuses the P600 image.
        /// </summary>
        public override string ImagePath => "img/PQA700.png";
        public override int EquipmentWidth => 812;
        public override int EquipmentHeight => 810;
        public override int DisplayX => 85;
        /// <summary>
        /// Keeps DisplayY 210 as on the P600, while the MQ700 uses 310.
        /// </summary>
        public override int DisplayY => 210;
        public override int DisplayWidth { get => CharactersPerLine * (5 * _charPixelWidth + (2 * 4 + 1)); }
        public override int DisplayHeight { get => LineCount * (8 * _charPixelHeight + (2 * 4 + 1)); }
        public override int CharactersPerLine => 20;
        public override Font Font => IMSFont;
        public override int LineCount => 4;
        public override int CharactersPerRegister => 4;
        public override int ScreenRegisterAmount => 20;
        public override string KeyboardRegister => "Teclado";
        public override string ScreenStartingRegister => "LCD[0]";
        public override string CursorRegister => null;


        #endregion Public FarSightEquipmentBase

        #region Private Field

        private int _charPixelWidth = 4;
        private int _charPixelHeight = 5;
        static private IMSFont IMSFont = new IMSFont();
        #endregion Private Field

        #region Public Constructors

        public PQA700Farsight()
        {
        }

        #endregion Public Constructors
    }
}
