/*
 * Enabling rules decide whether an axis group is shown, based on the meter they are given. The two
 * P600 rules re-read the connection-type register on every query and are enabled for opposite
 * values of it. With equipment set, exactly one of them is enabled.
 */
using DorroVik.Core;
using System.Xml.Serialization;

namespace DorroVik.Oscillography
{
    public class P600EnableWhenTriangleRule : EnablingRule
    {
        private const string mbDeltaTriangleReg = "u16Ligacao";
         
        public override bool IsEnabled
        {
            get
            {
                // Without equipment no register can be read, so the rule reports disabled.
                if (this.Equipment == null)
                {
                    return false;
                }
                // Invalidating first makes the indexer read a fresh value from the meter rather
                // than a cached one.
                Equipment.Registers[mbDeltaTriangleReg].Invalidate();
                // Enabled when the register converts to false.
                return !(bool)Equipment.Registers[mbDeltaTriangleReg];
            }
        }
    }

    public class P600EnableWhenDeltaRule : EnablingRule
    {
        private const string mbDeltaTriangleReg = "u16Ligacao";

        public override bool IsEnabled
        {
            get
            {
                if (this.Equipment == null)
                {
                    return false;
                }
                Equipment.Registers[mbDeltaTriangleReg].Invalidate();
                // Enabled when the register converts to true.
                return (bool)Equipment.Registers[mbDeltaTriangleReg];
            }
        }
    }

    [XmlInclude(typeof(P600EnableWhenTriangleRule))]
    [XmlInclude(typeof(P600EnableWhenDeltaRule))]
    public abstract class EnablingRule
    {
        /// <summary>
        /// Left out of XML and set by OscillographyLogic before IsEnabled is read.
        /// </summary>
        [XmlIgnore]
        public Meter Equipment { get; set; }
        public abstract bool IsEnabled { get;  }
    }
}
