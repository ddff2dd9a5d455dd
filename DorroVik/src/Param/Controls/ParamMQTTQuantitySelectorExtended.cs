/*
 * Same quantity selector as the 64-bit version, but the mask is 128 bits wide and spread over four
 * 32-bit registers, held in a BigInteger. The register order from high to low is RegValueHighHigh,
 * RegValueHighLow, RegValueLowHigh, RegValueLowLow. GetRegValue invalidates all four registers
 * before reading them and joins them into the mask used to seed and refresh the view.
 * CommitRegister splits the checked items' mask back into four words.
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
using System.Numerics;

namespace DorroVik.Param.Controls
{
    public class ParamMQTTQuantitySelectorExtended : ParamControl
    {
        [XmlIgnore]
        public override Control Control
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore]
        private Meter Equip { get; set; }

        public string RegValueHighHigh { get; set; }
        public string RegValueHighLow { get; set; }
        public string RegValueLowHigh { get; set; }
        public string RegValueLowLow { get; set; }

        public int MaxQuantitiesAllowed { get; set; }

        public List<MQTTQuantitiesItem> Quantities { get; set; }

        public override event EventHandler ParameterValueChanged;

        public override void BuildControl(Meter e)
        {
            Equip = e;
            Control = new ParamMQTTQuantitySelectorView(Quantities, this.GetRegValue(), MaxQuantitiesAllowed, this.ParameterValueChanged);
            (Control as ParamMQTTQuantitySelectorView).QuantitySelectionChanged += QuantitySelectionChanged;
            Control.Height = 200;
        }

        private BigInteger GetRegValue()
        {
            Equip.Registers[RegValueHighHigh].Invalidate();
            Equip.Registers[RegValueHighLow].Invalidate();
            Equip.Registers[RegValueLowHigh].Invalidate();
            Equip.Registers[RegValueLowLow].Invalidate();

            // Each word is zero-extended through uint, so the result is HighHigh shifted by 96,
            // HighLow by 64, LowHigh by 32 and LowLow unshifted, all ORed together.
            ulong a = (uint)DataConversionHub.HexToInt(Equip.Registers[RegValueHighHigh].Value);
            ulong b = (uint)DataConversionHub.HexToInt(Equip.Registers[RegValueHighLow].Value);
            ulong hv = (a << 32) | b;

            ulong c = (uint)DataConversionHub.HexToInt(Equip.Registers[RegValueLowHigh].Value);
            ulong d = (uint)DataConversionHub.HexToInt(Equip.Registers[RegValueLowLow].Value);
            ulong lv = (c << 32) | d;

            return ((BigInteger)hv << 64) | ((BigInteger)lv);
        }

        private void QuantitySelectionChanged(object sender, EventArgs e)
        {
            ParameterValueChanged?.Invoke(this, e);
        }

        public override void CommitRegister()
        {
            List<MQTTQuantitiesGroup> groups = (Control as ParamMQTTQuantitySelectorView).Groups;

            BigInteger value = 0;
            // The BigInteger shift lets positions go past 63; position 70 lands in bit 6 of the
            // upper half and so in bit 6 of RegValueHighLow.
            foreach (MQTTQuantitiesItem q in groups.Select(x => x.Quantities).SelectMany(y => y).Where(z => z.State))
                value |= ((BigInteger)0x1uL) << q.BitPosition;

            // The explicit ulong conversion throws OverflowException when the shifted value does
            // not fit, so every BitPosition must stay below 128.
            ulong hv = (ulong)(value >> 64);
            ulong lv = (ulong)(value & 0xFFFFFFFFFFFFFFFF);

            // Each word is cut to 32 bits and cast to Int32; a word of 0x80000000 is stored as
            // -2147483648 when arithmetic is unchecked.
            Equip.Registers[RegValueHighHigh].Value = (Int32)(hv >> 32);
            Equip.Registers[RegValueHighLow].Value = (Int32)(hv & 0xFFFFFFFF);
            Equip.Registers[RegValueLowHigh].Value = (Int32)(lv >> 32);
            Equip.Registers[RegValueLowLow].Value = (Int32)(lv & 0xFFFFFFFF);
        }

        /// <summary>
        /// The view's refresh rereads the registers through GetRegValue, which invalidates them
        /// first.
        /// </summary>
        public override void UpdateTarget()
        {
            (Control as ParamMQTTQuantitySelectorView).UpdateSelection(GetRegValue());
        }

        /// <summary>
        /// Only the four mask registers are reported, replacing the base list.
        /// </summary>
        public override List<string> EquipmentRegisters(Meter e)
        {
            return new List<string> { RegValueHighHigh, RegValueHighLow, RegValueLowHigh, RegValueLowLow };
        }
    }

    
}
