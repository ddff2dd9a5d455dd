/*
 * Extends the date-time picker with a clock-sync control that can also write the computer's
 * current time zone into meter registers. The sync control raises TimeZoneUpdated, and
 * UpdateTimeZone answers by looking up a zone code in TimeZoneDefinitions and storing it with a
 * daylight-saving flag. When the IsSyncClock setting is on, CommitRegister forces a sync before
 * the base commit. TimeZoneDefinitions and TimeZoneDefinition are XML-mapped: register names plus
 * a list of code and offset pairs.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;


namespace DorroVik.Param.Controls
{
    public class ParamDateTimePickerWithSync : ParamDateTimePicker
    {
        private RegisterBase _register;

        [XmlIgnore]
        private BindDateTimePickerSync DtPickSync { get; set; }

        [XmlIgnore]
        internal static BitmapImage IMG_Info => new BitmapImage(new Uri(@"..\..\img\Parametrizacao\16_clock_sync.png", UriKind.Relative));

        public bool IsUTC { get; set; }

        public override event EventHandler ParameterValueChanged;

        /// <summary>
        /// _register is set only when there is no Converter, so the time zone is written only in
        /// single-register mode.
        /// </summary>
        private void UpdateTimeZone(object sender, EventArgs e)
        {
            if (_register != null && TimeZones != null)
            {
                // The offset is in minutes, and one hour is removed while daylight saving is in
                // effect to get the standard offset; a zone at UTC+1 observing it reports 120,
                // which becomes 60, while UTC-3 without it stays at -180.
                int _offsetCorrection = (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;

                if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now))
                    _offsetCorrection -= 60;

                // First throws InvalidOperationException if no listed entry has that offset, and
                // with repeated offsets the earliest entry wins.
                int tzCode = TimeZones.TimeZoneList.First(x => x.Offset == _offsetCorrection).Value;

                _equip.Registers[TimeZones.BindingName].Value = tzCode;
                // The daylight register receives 1 while daylight saving is in effect now and 0
                // otherwise.
                _equip.Registers[TimeZones.DaylightBinding].Value = TimeZone.IsDaylightSavingTime(DateTime.Now, TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.Year)) ? (short)1 : (short)0;
            }
        }

        public override void BuildControl(Meter e)
        {
            _equip = e;


            var dp =
            Converter != null ?
                new BindDateTimePickerSync(e, Converter.Bindings.Select(x => e.Registers[x]).ToArray(), System.Windows.Data.UpdateSourceTrigger.Explicit, Converter.ConverterType.AsConverter(), IsUTC) :
                new BindDateTimePickerSync(e, e.Registers[BindingName], System.Windows.Data.UpdateSourceTrigger.Explicit, IsUTC, TimeZones);

            if (Converter == null)
                _register = e.Registers[BindingName];
            // In the converter form _register is still null here, so the sync control gets no
            // register.
            dp.reg = _register;
            dp.TimeZoneUpdated += UpdateTimeZone;
            // The width is a fixed 188 rather than CONTROL_WIDTH.
            dp.Width = 188;
            Control = dp;

            (Control as BindDateTimePickerSync).DateChanged += ParamDateTimePickerWithSync_DateChanged;
        }

        private void ParamDateTimePickerWithSync_DateChanged(object sender, EventArgs e)
        {
        }

        public override void CommitRegister()
        {
            // The sync runs before base.CommitRegister, so it happens ahead of the commit in the
            // same call.
            if (Settings.Default.IsSyncClock)
                ForceSync();

            base.CommitRegister();
        }


        /// <summary>
        /// Calls the sync control's click handler directly with null event args; the
        /// null-conditional makes it do nothing when Control is not a BindDateTimePickerSync.
        /// </summary>
        public void ForceSync() => (Control as BindDateTimePickerSync)?.SyncDtPicker_Click(this, null);
    }

    /// <summary>
    /// UpdateTimeZone matches the computed standard offset against each entry's Offset and writes
    /// that entry's Value to the BindingName register.
    /// </summary>
    public class TimeZoneDefinitions
    {
        /// <summary>
        /// Gets or sets the name of the binding register in which the selected time zone is stored.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("BindingName")]
        public string BindingName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the binding register in which the daylight saving time zone is stored.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("DaylightBinding")]
        public string DaylightBinding
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets TimeZones
        /// </summary>
        [System.Xml.Serialization.XmlElement("TimeZone")]
        public List<TimeZoneDefinition> TimeZoneList
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Offset is compared in minutes with the standard UTC offset, and Value is the code written to
    /// the meter for it.
    /// </summary>
    public class TimeZoneDefinition
    {
        /// <summary>
        /// Gets or sets the Value attribute
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Value")]
        public int Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Offset attribute
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Offset")]
        public int Offset
        {
            get;
            set;
        }
    }
}
