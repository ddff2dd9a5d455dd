using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using DorroVik.Data;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using Quantities = DorroVik.Log.Quantities.Quantities;
using ProtoBuf;

namespace DorroVik.Log
{
    /// <summary>
    /// Defines an information record
    /// </summary>
    [Serializable]
    [Obfuscation(Feature = "renaming")]
    [ProtoContract]
    public class Header : INotifyPropertyChanged
    {
        #region Fields (1) 

        /// <summary>
        /// Cache for the Type property. It is filled on the first read or through the setter, and
        /// is not recomputed when HexValue changes later.
        /// </summary>
        [XmlIgnore]
        /// <summary>
        /// Keeps the data type for the suitable serializers 
        /// </summary>
        private Type _type;

        #endregion Fields

        /// <summary>
        /// Headers start visible; callers hide columns afterwards.
        /// </summary>
        public Header()
        {
            this.IsVisible = true;
        }

        #region Properties (14)

        /// <summary>
        /// Holder to the full hex code representation of the header
        /// </summary>
        [XmlIgnore]
        [ProtoMember(1)]
        public ulong HexValue { get; set; }
        /// <summary>
        /// Holder to the original name given by the devices.
        /// </summary>
        [ProtoMember(2)]
        public string Name { get; set; }

        /// <summary>
        /// Index position of this header in a datagrid.
        /// Useful for columns that can be ordered on a datagrid.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(3)]
        public int Position { get; set; }

        /// <summary>
        /// Index position of this header in Raw Data.   
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(4)]
        public int PositionInRawData { get; set; }

        /// <summary>
        /// Flags the header as visible (e.g.: in datagrid)
        /// </summary>
        [XmlIgnore]
        [ProtoMember(5)]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Unit is parsed from this text, so it must be set before Unit is read.
        /// </summary>
        [XmlIgnore]
        [ProtoMember(6)]
        public string Label { get; set; }

        /// <summary>
        /// Property to bind the Visibility of this header to the visibility of the column on the UI.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoIgnore]
        public bool IsVisibleBind
        {
            get { return IsVisible; }
            // Only this setter raises PropertyChanged. Setting IsVisible directly changes the same
            // flag without notifying bound UI. The event fires even when the value is unchanged.
            set
            {
                IsVisible = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsVisibleBind"));
                }
            }
        }

        /// <summary>
        /// Get a value in the header that indicates the Data Type.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(7)]
        public tagphysicaltype PhysicalType { get { return (tagphysicaltype)(HexValue & 63UL); } set { } }


        /// <summary>
        /// Get a value in the header that indicates the Quantity Characteristic.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(8)]
        public tagquantitycharacteristic QuantityCharacteristic { get { return (tagquantitycharacteristic)((HexValue >> 6) & 511UL); } set { } }

        /// <summary>
        /// Get a value in the header that indicates the Quantity Unit.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(9)]
        public tagquantityunits QuantityUnit { get { return (tagquantityunits)((HexValue >> 19) & 63UL); } set { } }

        /// <summary>
        /// Get a value in the header that indicates the Storage Method.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(10)]
        public tagstoragemethod StorageMethod { get { return (tagstoragemethod)((HexValue >> 25) & 7UL); } set { } }

        /// <summary>
        /// Get a value in the header that indicates the Quantity Type.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(11)]
        public tagquantitytype QuantityType { get { return (tagquantitytype)((HexValue >> 28) & 15UL); } set { } }

        /// <summary>
        /// Get a value in the header that indicates the Quantity Measured.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(12)]
        public tagquantitymeasured QuantityMeasured { get { return (tagquantitymeasured)((HexValue >> 38) & 31UL); } set { } }

        /// <summary>
        /// Get a value in the header that indicates the Phase.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(13)]
        public tagphase Phase { get { return (tagphase)((HexValue >> 43) & 63UL); } set { } }

        /// <summary>
        /// Get a value in the header that indicates the Channel Frequency.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(14)]
        public tagchannelfrequency ChannelFrequency { get { return (tagchannelfrequency)((HexValue >> 49) & 63UL); } set { } }

        /// <summary>
        /// Get a value in the header that indicates the Value Type.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(15)]
        public tagvaluetype ValueType { get { return (tagvaluetype)((HexValue >> 32) & 63UL); } set { } }

        /// <summary>
        /// Get a value in the header that indicates the Greek Prefix.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(16)]
        public taghintgreekprefix GreekPrefix { get { return (taghintgreekprefix)((HexValue >> 15) & 15UL); } set { } }

        [XmlIgnore]
        [XmlElement(IsNullable = true)]
        [ProtoIgnore]
        public string Unit
        {
            get
            {
                // Uses the first '[' and first ']'. For example, "Voltage [V]" gives "V". A
                // missing bracket, "[]", or ']' before '[' gives an empty string. A null Label
                // throws here.
                int startBracketPos = Label.IndexOf('[');
                int endBracketPos = Label.IndexOf(']');
                if (startBracketPos == -1 || endBracketPos == -1 || (endBracketPos - startBracketPos) < 2)
                    return string.Empty;
                return Label.Substring(startBracketPos + 1, endBracketPos - startBracketPos - 1);
            }
            // Writes are ignored; the value is always derived from Label.
            set
            {
            }
        }

        /// <summary>
        /// Recomputed on every read from the localization helper; writes are ignored.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        [ProtoIgnore]
        public string Description { get { return Utils.LocalizeHeader(this); } set { } }

        [XmlIgnore]
        [ProtoMember(17)]
        public Type Type
        {
            get
            {
                // Checks run in order and the first match wins, so time headers are recognised
                // before float or the other types. Anything unmatched falls back to int.
                if (_type == null)
                {
                    //Verify timestamp
                    if (Utils.IsHeaderOfTime(this))
                    {
                        // Time headers flagged as precision hold an Int32 count instead of a
                        // DateTime.
                        _type = Utils.IsHeaderOfTimePrecision(this) ? typeof(Int32) : typeof(DateTime);
                    }
                    //Validation
                    else if (Utils.IsHeaderOfValidity(this))
                    {
                        _type = typeof(ValidRecord);
                    }
                    else if (Utils.IsHeaderOfFloat(this))
                    {
                        _type = typeof(float);
                    }
                    else if (Utils.IsHeaderOfPFCharacteristic(this))
                    {
                        _type = typeof(CaracteristicaFPM500);
                    }
                    else if (Utils.IsHeaderOfPhase(this))
                    {
                        _type = typeof(FaseM500);
                    }
                    else if (Utils.IsHeaderOfDisturbanceType(this))
                    {
                        _type = typeof(DisturbiosPQ600);
                    }
                    else if (Utils.IsHeaderOfDisturbancePhase(this))
                    {
                        _type = typeof(FaseDisturbiosPQ600);
                    }
                    else if (Utils.IsHeaderOfDisturbanceDurationType(this))
                    {
                        _type = typeof(RecordVoltageEvents);
                    }
                    else
                    {
                        _type = typeof(int);
                    }
                }
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        #endregion Properties

        #region Methods (1)

        // Public Methods (1) 

        /// <summary>
        /// Outputs a legible description of the header.
        /// </summary>  
        /// <returns><see cref="string"/></returns> 
        public override string ToString()
        {
            // Gives the same text as Description.
            return string.Format("{0}", Utils.LocalizeHeader(this));
        }

        #endregion Methods

        #region Events (1) 

        // Public Events (1) 

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events
    }
}
