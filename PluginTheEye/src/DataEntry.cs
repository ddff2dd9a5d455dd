/*
 * Records a time series of readings from one meter register and formats the latest one for
 * display. A DataEntry gets its register name first, then InternalLoad binds the register from the
 * meter and copies the axis, display name and render type from the analog point. Each Fetch reads
 * the raw integer and converts it by render type. It can then turn the result into a relative
 * error before appending a timestamped RegEntry, keeping at most MaxSamples. PrettyValue and
 * LastGoodVal format the newest sample with a precision that all instances share.
 */
using DorroVik;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using PnPAL.Register;
using PnPAL;
using System.Xml.Serialization;

namespace PluginTheEye
{
    public class DataEntry
    {
        string friendlyName;
        string name;
        RegisterBase register;

        public DataEntry()
        {
            Samples = new List<RegEntry>();
            this.Type = RenderType.floating;
            this.RelativeError = false;
            this.ReferenceValue = 0;
        }

        /// <summary>
        /// Name must be set before InternalLoad, which looks the register up by it.
        /// </summary>
        public DataEntry(string reg, Meter equip, AnalogPoint ap):this()
        {
            this.name = reg;
            
            this.InternalLoad(equip, ap);
        }

        bool relativeError = false;
        double referenceValue = 0;

        /// <summary>
        /// Text shown when there is no sample, when the value is NaN, or when formatting fails.
        /// </summary>
        static readonly string NA = "-";

        static readonly int MaxSamples = 10000;

        /// <summary>
        /// Static, so it is shared by all entries: every Fetch overwrites it, and formatting
        /// follows the resolution most recently passed to any entry; 2 gives "{0:N2}".
        /// </summary>
        static int _precision = 2;
        static string _FormatString () => $"{{0:N{_precision}}}";

        public string BindingName
        {
            get { return register.Key; }
        }

        List<RegEntry> samples;

        [XmlIgnore]
        public List<RegEntry> Samples
        {
            get { return samples; }
            private set { samples = value; }
        }
            

        [XmlIgnore]
        public bool IsEmpty
        {
            get
            {
                return Samples.Count == 0;
            }
        }

        public bool RelativeError { get => relativeError; set => relativeError = value; }
        public double ReferenceValue { get => referenceValue; set => referenceValue = value; }
        [XmlIgnore]
        public string FriendlyName { get => friendlyName; set => friendlyName = value; }

        /// <summary>
        /// Any exception thrown by PrettyValue is turned into "-".
        /// </summary>
        [XmlIgnore]
        public string LastGoodVal
        {
            get
            {
                try
                {
                    return this.PrettyValue();
                }
                catch
                {
                    return NA;
                }
            }
        }

        public int Index { get; set; }

        public string Name { get => name; set => name = value; }

        string axis = null;
        public string Axis { get => axis; set => axis = value; }
        
        RenderType renderType;
        public RenderType Type { get => renderType; set => renderType = value; }

        /// <summary>
        /// Sets the register that Fetch reads and that BindingName takes its key from.
        /// </summary>
        public void InternalLoad(Meter equip, AnalogPoint ap)
        {
            this.register = equip.Registers[this.Name];
            this.Axis = ap.Axis;
            this.friendlyName = ap != null ? ap.Name : name;
            this.Type = ap.Type;
        }

        public RegEntry LastEntry()
        {
            if (IsEmpty) return null;
            else
                return Samples.Last();
        }

        public void Fetch(int resolution)
        {
            _precision = resolution;

            int? regVal = null;

            // A read that throws is treated like a missing register: regVal stays null and Fetch
            // adds no sample.
            try
            {
                if (register != null)
                    regVal = register.Value;
            }
            catch
            {
                
            }

            if (regVal != null)
            {
                double res, res2;
                if (Type == RenderType.floating)
                {
                    res = DataConversionHub.HexToFloat((int)regVal);
                    // NaN is kept unrounded so PrettyValue can show it as "-".
                    if (!double.IsNaN(res))
                        res = DorroVik.Utils.Round(res, resolution);
                    res2 = res;
                }
        
                else if (Type == RenderType.integer)
                {
                    res = DataConversionHub.HexToInt((int)regVal);
                    res2 = res;
                }
                else if (Type == RenderType.seconds)
                {
                    // Wraps the integer at ReferenceValue, or at 60 when ReferenceValue is zero:
                    // raw 135 with reference 0 gives 15.
                    res = DataConversionHub.HexToInt((int)regVal) % (ReferenceValue != 0 ? ReferenceValue : 60);
                    res2 = res;
                }
                else if (Type == RenderType.d_float)
                {
                    // For delta types, Value is the change from the previous sample's ReadValue,
                    // while ReadValue keeps the absolute reading. For example, previous 10 and
                    // current 13 store Value 3 and ReadValue 13; the first sample's Value is 0.
                    var last = LastEntry();
                    res = DataConversionHub.HexToFloat((int)regVal);
                    res2 = res;
                    if(last != null)
                        res -= last.ReadValue;
                    else
                        res = 0;
                }
                else if (Type == RenderType.d_integer)
                {
                    var last = LastEntry();
                    res = DataConversionHub.HexToInt((int)regVal);
                    res2 = res;
                    if (last != null)
                        res -= last.ReadValue;
                    else
                        res = 0;
                }
                else
                    throw new NotSupportedException();

                // With reading 102 and reference 100, (102 - 100) / 100 * 100 stores 2, shown as
                // "2.00%" at precision 2; with reference 0 only the subtraction is applied.
                if (RelativeError)
                {
                    res -= this.ReferenceValue;

                    if (ReferenceValue != 0)
                    {
                        res /= ReferenceValue;
                        res *= 100;
                    }
                }

                // Samples is the lock object for both adding and clearing; once the list exceeds
                // 10000, the oldest sample is dropped so the count stays at MaxSamples.
                lock (Samples)
                {
                    var entry = new RegEntry { Value = res, Moment = DateTime.Now, ReadValue = res2 };
                    Samples.Add(entry);
                    if (Samples.Count > MaxSamples)
                        Samples.RemoveAt(0);
                }
            }
        }

        public void Clear()
        {
            lock (Samples)
                Samples.Clear();
        }
        
        public string PrettyValue()
        {
            if (IsEmpty)
                return NA;
            var itemVal = LastEntry() == null ? Double.NaN : LastEntry().Value;

            if (double.IsNaN(itemVal))
                return NA;


            // Relative values get "%" when the reference is non-zero and "/-" when it is zero,
            // because the division was skipped.
            if (RelativeError)
            {
                string s = _FormatString();
                if (ReferenceValue != 0)
                    s += "%";
                else
                    s += "/-";

                return string.Format(s, itemVal);
            }
            else if (Type == RenderType.integer)
                return String.Format("{0}", (int)itemVal);
            else
                return String.Format(_FormatString(), itemVal);
        }


    }
}
