using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class BlocoEnergiaShark : Bloco
    {
        /// <summary>
        /// Values are decimal exponents: the raw reading is multiplied by 10 to that power.
        /// </summary>
        internal enum SharkScale
        {
            Minus4 = -4,
            Mili = -3,
            Centi = -2,
            Deci = -1,
            Unit = 0,
            Deca = 1,
            Hecto = 2,
            Kilo = 3,
            Plus4 = 4,
            Mega = 6,
            Auto = 8
        }

        //for some reason, the schneider Shark avoids showing some values that should appear as 0.
        //the complete solution for this requires a refactoring on the way FloatToHex method works, there's no reason
        //for the Energy field to be different from the normal one; on integers, the equipment just returns something
        //close to this; the equipment is returning negative numbers as not a number. As we cannot change the equipment
        //values, we'll have to live with this mess.
        public uint? SchneiderMode { get; set; }

        [XmlAttribute("ScaleBinding")]
        public string ScaleBinding { get; set; }

        [XmlAttribute("DigitsAfterDecimalPointBinding")]
        public string DigitsAfterDecimalPointBinding { get; set; }

        [XmlAttribute("NumberEnergyDigitsBinding")]
        public string NumberEnergyDigitsBinding { get; set; }

        public override void UpdateTargets(Meter equip)
        {
            // Without a binding, decimals default to 0 and digit count to 0, which disables
            // truncation. The digit count is the register value plus 5.
            int digitsAfterDecimalPoint = DigitsAfterDecimalPointBinding != null ? equip.Registers[DigitsAfterDecimalPointBinding] : 0;
            int numberDigits = NumberEnergyDigitsBinding != null ? equip.Registers[NumberEnergyDigitsBinding] + 5 : 0;
            SharkScale scale = (SharkScale)(short)(int)(equip.Registers[ScaleBinding]);

            int count = this.Grandeza.Count();
            
            RegisterBase[] regs = equip.Protocol.GetRegisters(StartBinding, count);
            foreach (var reg in regs) reg.Invalidate();

            equip.Protocol.LoadRegisters(StartBinding, null, count);

            for (int i = 0; i < count; i++)
            {
                // Keeps only the low numberDigits digits; register 3 gives 8 digits, so 123456789
                // becomes 23456789. A raw value equal to SchneiderMode becomes NaN; a null
                // SchneiderMode matches nothing.
                int hex = (numberDigits != 0) ? regs[i].Value.Value % (int)Math.Pow(10, numberDigits) : regs[i].Value.Value;

                //leave this as float to ease compare, for some reason the schneider shark equipments return something that looks
                //like int.Max or outside the scale for the equipment, so the conversion it's attempt indefinetely, throwing
                //an exception as current value was out of the int range.
                float val = SchneiderMode == hex ? float.NaN : hex;

                //Shov all the decimal places (if any) to put the point on the correct place
                //multiplies by the power of scale to get the correct value and divides by the power of (10 ^ digits after the
                //decimal point) to get the correct precision.
                val *= (float)Math.Pow(10, (int)scale);
                // Example: raw 12345, scale Kilo and 2 decimals gives 12345 × 1000 / 100 = 123450.
                // As float, only about 7 significant digits survive.
                val /= (float)Math.Pow(10, digitsAfterDecimalPoint);

                // NaN passes through the scaling unchanged.
                this.Grandeza[i].UpdateValue(DataConversionHub.FloatToHex(val));
            }
        }
    }
}
