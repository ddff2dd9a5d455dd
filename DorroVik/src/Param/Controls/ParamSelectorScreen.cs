/*
 * Lets the user pick the meter's display screens. The choice is either a single fixed screen or an
 * ordered list written to RegistersCount registers from BindingName. The fixed-screen register
 * holds the 1-based fixed screen, or 0 when the list is in use. BuildControl stamps each screen
 * with the version and equipment name. UpdateTarget rereads the fixed screen into the selector,
 * and CommitRegister writes whichever mode the selector is in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PnPAL;
using DorroVik.Controls;
using DorroVik.Core;

namespace DorroVik.Param.Controls
{
    public class ParamSelectorScreen : ParamControl
    {
        [XmlIgnore]
        private Meter _equip;

        public List<EquipmentScreen> Screens { get; set; }
        public int RegistersCount { get; set; }

        public override List<string> EquipmentRegisters(DorroVik.Core.Meter e)
        {
            // Puts the fixed-screen register first, followed by the names of the list block.
            List<string> registers = new List<string>() { FixedScreenRegister };
            registers.AddRange(e.Protocol.GetRegisters(this.BindingName, RegistersCount).Select((x) => x.Key));
            return registers;
        }

        public string FixedScreenRegister { get; set; }

        public int ScreensVersion { get; set; }

        public string EquipTarget { get; set; }

        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }

        public override event EventHandler ParameterValueChanged;

        public override void BuildControl(DorroVik.Core.Meter e)
        {
            _equip = e;
            Screens.ForEach((x) => { x.EquipmentVersion = ScreensVersion; x.EquipName = EquipTarget; });

            // Read once here to set the selector's starting state.
            int fixedScreen = (int)_equip.Registers[this.FixedScreenRegister];
            Control=new DorroVik.Controls.BindScreenSelector(e.Protocol.GetRegisters(this.BindingName, RegistersCount), Screens, fixedScreen);
            (Control as ScreenSelector).UpdateParam = () => this.ParameterValueChanged?.Invoke(this, new EventArgs());
        }
        

        public override void InvalidateTarget()
        {
        }

        public override void UpdateTarget()
        {
            // The register is invalidated before it is read, the same order CommitRegister follows
            // before writing.
            _equip.Registers[this.FixedScreenRegister].Invalidate();
            int fixedScreen = (int)_equip.Registers[this.FixedScreenRegister];
            (Control as DorroVik.Controls.BindScreenSelector).UpdateList(fixedScreen);
        }

        public override void CommitRegister()
        {
            if ((Control as DorroVik.Controls.BindScreenSelector).IsFixedScreen)
            {
                _equip.Registers[this.FixedScreenRegister].Invalidate();
                // Screens are 0-based in the selector and 1-based in the register, so index 2 is
                // written as 3. The list block is not written in this mode.
                _equip.Registers[this.FixedScreenRegister].Value = (Control as DorroVik.Controls.BindScreenSelector).SelectedScreen+1;
                return;
            }

            object[] buffer = new object[RegistersCount];
            var screens = (Control as DorroVik.Controls.BindScreenSelector).GetScreens();
            int screenCount = screens.Count;
            // Unused slots get 0. With RegistersCount 4 and screens of ID 0 and 3, the block
            // becomes 1, 4, 0, 0. Screens beyond RegistersCount are dropped.
            for (int i = 0; i < buffer.Count(); i++)
            {
                if (i < screenCount)
                    buffer[i] = screens[i].ID+1;
                else
                    buffer[i] = 0;
            }
            _equip.Registers[this.FixedScreenRegister].Invalidate();
            // Zero in the fixed-screen register selects list mode before the block itself is
            // written.
            _equip.Registers[this.FixedScreenRegister].Value = 0;
            _equip.Protocol.WriteRegisters(_equip.Protocol.GetRegisters(this.BindingName, RegistersCount),buffer,false);
        }
    }
}
