/*
 * Base for one phase's harmonic readings. It holds the register addresses loaded from XML, the
 * latest values read by a subclass's UpdateTargets, and the orders to show. Subclasses replace
 * Values under syncLock, and FilteredValues copies Values under the same lock, so readers on other
 * threads get a consistent snapshot.
 */
using PnPAL.Register;
using DorroVik.Core;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.Harmonics
{
    /// <summary>
    /// XmlSerializer needs these to read and write the three concrete phase types in place of the
    /// abstract one.
    /// </summary>
    [XmlInclude(typeof(HarmonicsPhaseM200))]
    [XmlInclude(typeof(HarmonicsPhaseP600))]
    [XmlInclude(typeof(HarmonicsOptisense))]
    public abstract class HarmonicsPhase
    {
        // when the device does not use the float representation and only uses integers.
        public bool LegacyMode { get; set; } 
        public int LegacyDivisor { get; set; } 

        [XmlAttribute("LocalizedName")]
        public string LocalizedName { get; set; }

        public string THDAddress { get; set; }
        public string StartingAddress { get; set; }
        public int Length { get; set; }
        public OxyPlotColor ColumnColor { get; set; }

        [XmlIgnore]
        public ObservableCollection<HarmonicsValue> Values { get; set; }

        [XmlIgnore]
        public HarmonicsValue THDValue { get; set; }

        [XmlIgnore]
        public List<int> AvailableOrders { get; set; }

        [XmlIgnore]
        public ObservableCollection<HarmonicsValue> FilteredValues
        {
            get
            {
                // Copies Values under the lock and keeps only the visible orders, returning a new
                // collection on each call, or null when Values is null. AvailableOrders must be
                // set once Values is.
                List<HarmonicsValue> _hv = new List<HarmonicsValue>();
                if (Values != null)
                {
                    lock (this.syncLock)
                    {
                        _hv.AddRange(Values);
                    }
                    _hv = _hv.Where(x => AvailableOrders.Contains(x.Index)).ToList();
                }

                if (Values != null)
                {
                    return _hv.ToObservableCollection<HarmonicsValue>();
                }

                return null;
            }
        }

        protected object syncLock = new object();

        public HarmonicsPhase()
        {
            LegacyMode = false;
            LegacyDivisor = 10;
        }

        public HarmonicsValue EvaluateTHD(RegisterBase THDReg)
        {
            THDReg.Invalidate();
            // Legacy devices give integers scaled by LegacyDivisor; with the default of 10, a raw
            // 123 becomes 12.3.
            if (LegacyMode)
                return new HarmonicsValue(0, (double)THDReg.Value.Value/(double)LegacyDivisor);

            return new HarmonicsValue(0, (float)THDReg);
        }

        public abstract void UpdateTargets(Meter Equip, int MinHarmonic);
    }
}
