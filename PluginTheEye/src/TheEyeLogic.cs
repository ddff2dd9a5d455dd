/*
 * Keeps a set of selected meter registers (DataEntry objects), refreshes their values from the
 * equipment and saves that selection to an XML settings file. LoadData reads the file, takes its
 * Entries as SelectedPoints, then calls LoadNeededData. LoadNeededData builds Registers and
 * AnalogPoints from either every equipment register key or the instantaneous layout in
 * CurrentData, and drops selected entries whose names are not in Registers. AddPoint and
 * RemovePoint check names against Registers, so LoadData must run first. FetchSelectedPoints
 * invalidates and reloads the selected registers through the protocol, then has each entry fetch,
 * and reports the outcome through the StartedAq, EndedAq and Error events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PnPAL.Register;
using DorroVik;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using DorroVik.Instantanea;
using DorroVik.Themes;

namespace PluginTheEye
{
    public class TheEyeLogic
    {
        public TheEyeLogic()
        {
            // The selection starts empty so locking and enumerating it work before LoadData, which
            // may replace this collection with the loaded Entries.
            SelectedPoints = new ObservableCollection<DataEntry>();
        }

        /// <summary>
        /// Cache file name 
        /// </summary>
        static string DataSettingsPath = "DataSettings";

        /// <summary>
        /// Complete Path to the DataSettings File
        /// </summary>
        static string CompleteCachePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ThemeLoader.pathToProfiles + @"\VisualSettings\", DataSettingsPath);

        /// <summary>
        /// Backing field for Equipment; assigning through the property also refreshes CurrentData.
        /// </summary>
        private Meter myEquipment;

        #region Properties definition

        /// <summary>
        /// Names the user may select; built by LoadNeededData, and AddPoint and RemovePoint reject
        /// any name not listed here.
        /// </summary>
        public List<string> Registers { get; private set; }
        public ObservableCollection<DataEntry> SelectedPoints { get; private set; }
        /// <summary>
        /// Guards FetchSelectedPoints: a call made while a fetch is running raises Error and does
        /// nothing else.
        /// </summary>
        public bool IsBusy { get; private set; }
        /// <summary>
        /// Delegate fields behind the public events; the custom accessors below update them with
        /// compare-and-swap.
        /// </summary>
        private event EventHandler StartedAqEvent;
        private event EventHandler EndedAqEvent;
        private event EventHandler ErrorAqEvent;

        /// <summary>
        /// Subscribing reads the current delegate and builds the combined one. CompareExchange
        /// stores it only if the field still holds that value, and otherwise the loop retries with
        /// the newer value, so concurrent subscriptions are not lost.
        /// </summary>
        public event EventHandler StartedAq
        {
            add
            {
                EventHandler prev;
                EventHandler current = this.StartedAqEvent;

                do
                {
                    prev = current;
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.StartedAqEvent, prev + value, prev);
                }
                while (current != prev);
            }

            // Same retry loop as add, removing the handler instead of combining it.
            remove
            {
                EventHandler prev;
                EventHandler current = this.StartedAqEvent;

                do
                {
                    prev = current;
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.StartedAqEvent, prev - value, prev);
                }
                while (current != prev);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as StartedAq, applied to EndedAqEvent.
        /// </summary>
        public event EventHandler EndedAq
        {
            add
            {
                EventHandler prev;
                EventHandler current = this.EndedAqEvent;

                do
                {
                    prev = current;
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.EndedAqEvent, prev + value, prev);
                }
                while (current != prev);
            }

            remove
            {
                EventHandler prev;
                EventHandler current = this.EndedAqEvent;

                do
                {
                    prev = current;
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.EndedAqEvent, prev - value, prev);
                }
                while (current != prev);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as StartedAq, applied to ErrorAqEvent.
        /// </summary>
        public event EventHandler Error
        {
            add
            {
                EventHandler prev;
                EventHandler current = this.ErrorAqEvent;

                do
                {
                    prev = current;
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.ErrorAqEvent, prev + value, prev);
                }
                while (current != prev);
            }

            remove
            {
                EventHandler prev;
                EventHandler current = this.ErrorAqEvent;

                do
                {
                    prev = current;
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.ErrorAqEvent, prev - value, prev);
                }
                while (current != prev);
            }
        }

        /// <summary>
        /// Passed to DataEntry.Fetch for every selected point.
        /// </summary>
        public int Resolution { get; set; }
        /// <summary>
        /// Instantaneous layout of groups (Grupo) and blocks (Bloco), read from the equipment's
        /// Online capability file; LoadNeededData walks it in InstantaneousRegisters mode.
        /// </summary>
        public Instantaneas CurrentData { get; set; }
        public List<AnalogPoint> AnalogPoints { get; set; }
        public Meter Equipment
        {
            get
            {
                return this.myEquipment;
            }
            set
            {
                // CurrentData is replaced only when the new equipment is non-null and has the
                // Online capability; otherwise the previous layout stays.
                this.myEquipment = value;
                if (this.myEquipment != null)
                {
                    if (this.myEquipment.HasCapability(EquipmentCapability.Online))
                    {
                        Instantaneas data = (DorroVik.Utils.GetDeserializedXML(this.myEquipment.GetCapabilityFullPath(EquipmentCapability.Online), typeof(Instantaneas)) as Instantaneas);
                        CurrentData = data;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Always returns true. Success or failure is reported only through the events, and IsBusy
        /// is cleared afterwards whether or not the fetch succeeded.
        /// </summary>
        internal bool FetchSelectedPoints()
        {
            if (!IsBusy)
            {
                IsBusy = true;

                if (Equipment != null)
                {
                    try
                    {
                        OnStartedAq();

                        lock (SelectedPoints)
                        {
                            // Registers are looked up by BindingName, so a name absent from
                            // Equipment.Registers throws and ends up in the catch below as an
                            // Error.
                            var registersOfInterest = SelectedPoints.Select(GetRegisterFromName).ToList();
                            registersOfInterest.ForEach(e => e.Invalidate());
                            // All selected registers are read in one protocol call before any
                            // entry fetches its value.
                            Equipment.Protocol.LoadRegisters(registersOfInterest);

                            foreach (var point in SelectedPoints)
                                point.Fetch(Resolution);
                        }

                        OnEndedAq();
                    }
                    catch (Exception x)
                    {
                        System.Console.WriteLine(x.Message);
                        OnError();
                    }
                }
                else
                {
                    // Without equipment there is nothing to read, so the attempt is reported as an
                    // error.
                    OnError();
                }

                IsBusy = false;
            }
            else
            {
                OnError();
            }

            return true;
        }

        /// <summary>
        /// Handlers receive this instance as sender and null EventArgs; the null check skips
        /// raising when there are no subscribers.
        /// </summary>
        private void OnError()
        {
            if (this.ErrorAqEvent != null)
                this.ErrorAqEvent(this, null);
        }

        private void OnStartedAq()
        {
            if (this.StartedAqEvent != null)
                this.StartedAqEvent(this, null);
        }

        private void OnEndedAq()
        {
            if (this.EndedAqEvent != null)
                this.EndedAqEvent(this, null);
        }

        /// <summary>
        /// Adds a name only if it is in Registers and not already selected. The new entry gets the
        /// lowest Index that no selected entry uses, and its analog point may be null when
        /// AnalogPoints has no match.
        /// </summary>
        internal bool AddPoint(string name)
        {
            if (this.Registers.Contains(name))
            {
                lock (SelectedPoints)
                {
                    if (SelectedPoints.FirstOrDefault(e => e.Name == name) == null)
                    {
                        var entry = new DataEntry(name,
                            this.Equipment,
                            this.AnalogPoints.FirstOrDefault(e => e.BindingRegister == name));
                        int idx = 0;
                        bool inserted = false;

                        // Example: with Indexes 0, 1 and 3 in use, idx is tested as 0, 1 and 2,
                        // and the entry gets 2.
                        do
                        {
                            if (SelectedPoints.FirstOrDefault(e => e.Index == idx) == null)
                            {
                                entry.Index = idx;
                                inserted = true;
                            }
                            idx++;
                        }
                        while (!inserted);

                        SelectedPoints.Add(entry);

                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when the name is not in Registers or is not currently selected.
        /// </summary>
        internal bool RemovePoint(string name)
        {
            if (this.Registers.Contains(name))
            {
                lock (SelectedPoints)
                {
                    var entry = SelectedPoints.FirstOrDefault(e => e.Name == name);
                    if (entry != null)
                    {
                        SelectedPoints.Remove(entry);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Clears each entry's data but keeps every entry in the selection.
        /// </summary>
        internal void ClearSelection()
        {
            lock(SelectedPoints)
            {
                foreach (var dataEntry in SelectedPoints)
                {
                    dataEntry.Clear();
                }
            }
        }

        /// <summary>
        /// Creates the settings folder if needed and overwrites the file with info as XML. Any
        /// failure is swallowed, so the caller gets no sign that saving failed.
        /// </summary>
        internal void SaveData(DataInfo info)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(CompleteCachePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(CompleteCachePath));
                }

                using (var writer = new StreamWriter(CompleteCachePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DataInfo));
                    serializer.Serialize(writer, info);
                    writer.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// With no settings file, ret stays null, SelectedPoints is unchanged and null is returned.
        /// A read or parse failure yields defaults instead. LoadNeededData runs in every case.
        /// </summary>
        internal DataInfo LoadData(LoadingMode mode)
        {
            DataInfo ret = null;
            try
            {

                if (File.Exists(CompleteCachePath))
                {
                    using (var reader = new StreamReader(CompleteCachePath))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(DataInfo));
                        ret = (deserializer.Deserialize(reader) as DataInfo);

                        reader.Close();
                    }
                }
            }
            catch
            {
                // Defaults: Interval 200, Resolution 3, DataPoints 100 and an empty selection.
                ret = new DataInfo();
                ret.Interval = 200;
                ret.Resolution = 3;
                ret.DataPoints = 100;
                ret.Entries = new ObservableCollection<DataEntry>();
            }

            if (ret != null)
                SelectedPoints = ret.Entries;

            LoadNeededData(mode);

            return ret;
        }

        /// <summary>
        /// Rebuilds Registers and AnalogPoints for the chosen mode when equipment is set, then
        /// reloads or prunes the selected entries.
        /// </summary>
        private void LoadNeededData(LoadingMode toLoad)
        {
            if (this.Equipment != null)
            {
                Headers headers = null;

                if (Equipment.HasCapability(EquipmentCapability.DatalogHeaders))
                {
                    try
                    {
                        // Datalog headers are optional; if reading them fails, the labels fall
                        // back to each quantity's localized name.
                        headers = (DorroVik.Utils.GetDeserializedXML(Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders), typeof(Headers)) as Headers);
                    }
                    catch
                    {
                        headers = null;
                    }
                }

                if (toLoad == LoadingMode.InstantaneousRegisters)
                {
                    this.Registers = new List<string>();
                    this.AnalogPoints = new List<AnalogPoint>();

                    // A block's quantities map to consecutive keys in this list, starting at the
                    // position of its StartBinding.
                    var addr = Equipment.Registers.Keys.ToList();
                    foreach (var group in this.CurrentData.Grupo)
                        foreach (var item in group.Bloco)
                        {
                            // A date/time block always yields three points from Grandeza[0..2]:
                            // the start binding as seconds, then the timezone and daylight-saving
                            // bindings as integers.
                            if (item is BlocoDateTimeWithZone)
                            {
                                var datasHora = item as BlocoDateTimeWithZone;

                                this.Registers.Add(item.StartBinding);
                                this.AnalogPoints.Add(new AnalogPoint(item.Grandeza[0].LocalizedName, item.Grandeza[0].LocalizedName, item.StartBinding, item.Grandeza[0].Unit, RenderType.seconds));

                                this.Registers.Add(datasHora.TimezoneBinding);
                                this.AnalogPoints.Add(new AnalogPoint(item.Grandeza[1].LocalizedName, item.Grandeza[1].LocalizedName, datasHora.TimezoneBinding, item.Grandeza[1].Unit, RenderType.integer));

                                this.Registers.Add(datasHora.DaylightSavingBinding);
                                this.AnalogPoints.Add(new AnalogPoint(item.Grandeza[2].LocalizedName, item.Grandeza[2].LocalizedName, datasHora.DaylightSavingBinding, item.Grandeza[2].Unit, RenderType.integer));

                                continue;
                            }
                            // Example: if StartBinding is at position 10 in addr and the block has
                            // three quantities, the registers added are addr[10], addr[11] and
                            // addr[12].
                            var actualId = addr.IndexOf(item.StartBinding);
                            var offset = 0;
                            foreach (var gdz in item.Grandeza)
                            {
                                this.Registers.Add(addr.ElementAt(actualId + offset));
                                if (headers == null)
                                {
                                    this.AnalogPoints.Add(new AnalogPoint(gdz.LocalizedName, gdz.LocalizedName, addr.ElementAt(actualId + offset), gdz.Unit, GetRender(gdz.GetType())));
                                }
                                else
                                {
                                    // A header whose Name matches the register supplies the
                                    // display label, and the localized name is kept as the second
                                    // value.
                                    var value = headers.Values.FirstOrDefault(e => e.Name == addr.ElementAt(actualId + offset));
                                    if (value != null)
                                        this.AnalogPoints.Add(new AnalogPoint(value.Label, gdz.LocalizedName, addr.ElementAt(actualId + offset), gdz.Unit, GetRender(gdz.GetType())));
                                    else
                                        this.AnalogPoints.Add(new AnalogPoint(gdz.LocalizedName, gdz.LocalizedName, addr.ElementAt(actualId + offset), gdz.Unit, GetRender(gdz.GetType())));
                                }

                                offset++;
                            }
                        }

                    //Mark the analog points of the selected entries
                    foreach (var entry in this.SelectedPoints)
                    {
                        // Points already in the selection are flagged so the list shows them as
                        // chosen.
                        if (this.AnalogPoints.Exists(e => e.BindingRegister == entry.Name))
                            this.AnalogPoints.First(e => e.BindingRegister == entry.Name).IsSelected = true;
                    }
                }
                else if (toLoad == LoadingMode.AllRegisters)
                {
                    //Add All Registers
                    this.Registers = Equipment.Registers.Keys.OrderBy(e => e).ToList();
                    // All-registers mode builds no analog points, so selected entries are later
                    // loaded with a null analog point.
                    this.AnalogPoints = new List<AnalogPoint>();
                }
            }

            //Load Values
            {
                // Entries whose names are in Registers are reloaded and the rest are dropped.
                // Removals are collected first and the loop runs over a copy, so the selection is
                // not changed while it is enumerated.
                List<DataEntry> toRemove = new List<DataEntry>();
                foreach (var entry in this.SelectedPoints.ToList())
                {
                    if (this.Registers.Contains(entry.Name))
                        entry.InternalLoad(this.Equipment, this.AnalogPoints.FirstOrDefault(e => e.BindingRegister == entry.Name));
                    else
                        toRemove.Add(entry);
                }

                foreach (var remove in toRemove)
                    this.SelectedPoints.Remove(remove);
            }
        }

        /// <summary>
        /// Chooses how a quantity's value is shown from its runtime type name: the date type as
        /// integer, a second type name from resource strings as seconds, and every other type as
        /// floating.
        /// </summary>
        private RenderType GetRender(Type type)
        {
            if (type.Name == "GrandezaDate")
                return RenderType.integer;
            else if (type.Name == ResourceStrings.GetString(-764580320))
                return RenderType.seconds;
            else
                return RenderType.floating;

        }

        /// <summary>
        /// Looks up by BindingName, not Name; a missing key throws.
        /// </summary>
        private RegisterBase GetRegisterFromName(DataEntry entry)
        {
            return this.Equipment.Registers[entry.BindingName];
        }

        /// <summary>
        /// Chooses whether LoadNeededData lists every equipment register or only those in the
        /// instantaneous layout.
        /// </summary>
        public enum LoadingMode
        {
            AllRegisters = 0,
            InstantaneousRegisters = 1,
        }
    }

}
