/*
 * Presents a checklist of MQTT quantities whose selection is a 64-bit mask split across two 32-bit
 * registers. GetRegValue joins the high and low registers into one mask that seeds the view and
 * refreshes it on UpdateTarget. CommitRegister rebuilds the mask from each checked item's
 * BitPosition and writes both halves back. View selection changes are raised again as
 * ParameterValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Controls;
using System.Windows.Controls;
using System.Windows;
using DorroVik.Core;
using System.Xml.Serialization;
using DorroVik.tools.param;
using PnPAL;

namespace DorroVik.Param.Controls
{
    public class ParamMQTTQuantitySelector : ParamControl
    {
        [XmlIgnore]
        public override Control Control
        {
            get;
            set;
        }
        [System.Xml.Serialization.XmlIgnore]
        private Meter Equip { get; set; }

        public string RegValueHigh { get; set; }

        public string RegValueLow { get; set; }

        public int MaxQuantitiesAllowed { get; set; }

        public List<MQTTQuantitiesItem> Quantities { get; set; }


        public override event EventHandler ParameterValueChanged;

        public override void BuildControl(Meter e)
        {
            Equip = e;
            // The ParameterValueChanged delegate is passed as it is at build time, so handlers
            // added later are not seen through this argument; QuantitySelectionChanged raises the
            // event with the current handlers.
            Control = new ParamMQTTQuantitySelectorView(Quantities, this.GetRegValue(), MaxQuantitiesAllowed, this.ParameterValueChanged);
            (Control as ParamMQTTQuantitySelectorView).QuantitySelectionChanged += QuantitySelectionChanged;
            Control.Height = 200;
        }

        private ulong GetRegValue()
        {
            // Going through uint zero-extends each half, so a low word of 0x80000000 stays in bits
            // 0 to 31; high 1 and low 0x80000000 give 0x0000000180000000.
            ulong a = (uint)DataConversionHub.HexToInt(Equip.Registers[RegValueHigh].Value);
            ulong b = (uint)DataConversionHub.HexToInt(Equip.Registers[RegValueLow].Value);
            return (a << 32) | b;
        }

        private void QuantitySelectionChanged(object sender, EventArgs e)
        {
            ParameterValueChanged?.Invoke(this, e);
        }

        public override void CommitRegister()
        {
            List<MQTTQuantitiesGroup> groups = (Control as ParamMQTTQuantitySelectorView).Groups;

            ulong value = 0x00000000;
            // Each checked item sets the bit at its BitPosition; checking bits 0 and 33 gives
            // 0x200000001, which stores 2 in the high register and 1 in the low.
            foreach (MQTTQuantitiesItem q in groups.Select(x => x.Quantities).SelectMany(y => y).Where(z => z.State))
                value |= 0x1uL << q.BitPosition;

            Equip.Registers[RegValueHigh].Invalidate();
            Equip.Registers[RegValueLow].Invalidate();
            Equip.Registers[RegValueHigh].Value = (Int32)(value >> 32);
            Equip.Registers[RegValueLow].Value = (Int32)value;
        }

        public override void UpdateTarget()
        {
            (Control as ParamMQTTQuantitySelectorView).UpdateSelection(GetRegValue());
        }

        /// <summary>
        /// Only the two mask registers are reported, replacing the base list rather than adding to
        /// it.
        /// </summary>
        public override List<string> EquipmentRegisters(Meter e)
        {
            return new List<string> { RegValueLow, RegValueHigh};
        }
    }
}
