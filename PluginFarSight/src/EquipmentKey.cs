/*
 * Key data for the simulated equipment: EquipmentKey pairs a numeric key value with a keyboard
 * shortcut, and ActionKey adds an on-image rectangle, a shape and the button bound to it.
 */
using System.Windows.Input;

namespace PluginFarSight
{
    public class EquipmentKey
    {
        #region Public Properties
        public int KeyValue { get; set; }
        public Key KeyboardShortcut { get; set; }
        #endregion Public Properties
    }
    public class ActionKey: EquipmentKey
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public KeyShape Shape { get; set; }
        public System.Windows.Controls.Button Button { get; set; }
        public ActionKey() { }
    }
}
