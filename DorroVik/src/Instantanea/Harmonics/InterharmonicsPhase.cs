/*
 * Base type for one phase's interharmonic data as configured in XML, holding register addresses
 * and the latest readings. Derived types fill Values and TIDValue in UpdateTargets. XmlInclude
 * lets the serializer create InterharmonicsPhaseTest from XML in place of this abstract type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using DorroVik.Core;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using DorroVik.StatusServices;

namespace DorroVik.Instantanea.Harmonics
{
    [XmlInclude(typeof(InterharmonicsPhaseTest))]
	public abstract class InterharmonicsPhase
	{
        [XmlAttribute("LocalizedName")]
        public string LocalizedName { get; set; }
        public string TIDAddress { get; set; }
        public bool LegacyMode { get; set; }
        public int LegacyDivisor { get; set; }
        public string StartingAddress { get; set; }
        public int Length { get; set; }
        public OxyPlotColor ColumnColor { get; set; }
        /// <summary>
        /// Guards Values between the polling thread, which replaces it in UpdateTargets, and
        /// readers of FilteredValues.
        /// </summary>
        protected object syncLock = new object();

        [XmlIgnore]
        public ObservableCollection<InterharmonicsValue> Values { get; set; }
        [XmlIgnore]
        public InterharmonicsValue TIDValue { get; set; }
        [XmlIgnore]
        public List<int> AvailableOrders { get; set; }
        [XmlIgnore]
        public ObservableCollection<InterharmonicsValue> FilteredValues
        {
            get
            {
                // The copy is taken under the lock, so readers get a snapshot and never a list
                // that is half refilled. AvailableOrders must be set whenever Values is, or the
                // filter throws.
                var ValCopy = new List<InterharmonicsValue>();
                if (Values != null)
                {
                    lock (syncLock)
                        ValCopy.AddRange(Values);

                    ValCopy = ValCopy.Where(x => AvailableOrders.Contains(x.Index)).ToList();
                    return ValCopy.ToObservableCollection();
                }
                return null;
            }
        }

        public InterharmonicsPhase()
        {
            LegacyMode = false;
            LegacyDivisor = 10;
        }
        public InterharmonicsValue EvaluateTID(RegisterBase TIDReg)
        {
            TIDReg.Invalidate();
            // In legacy mode the raw register value is divided by LegacyDivisor; for example, a
            // raw 57 with the default 10 gives 5.7. Otherwise the register is read as a float. The
            // TID value is always stored at index 0.
            if (LegacyMode)
                return new InterharmonicsValue(0, (double)TIDReg.Value.Value / LegacyDivisor);
            else
                return new InterharmonicsValue(0, (float)TIDReg);
        }

        public abstract void UpdateTargets(Meter Equip, int MinHarmonic);
    }
}
