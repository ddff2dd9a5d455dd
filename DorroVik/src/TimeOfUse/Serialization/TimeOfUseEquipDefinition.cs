/*
 * Describes, as read from a meter's XML capability file, what its time-of-use, holiday and
 * download support allows: limits on rates, ranges, seasons and holidays, fixed rates and day
 * definitions, and which handler implementation applies. The static lookups load the whole
 * description for a Meter and return one section. The handler getters turn each section's
 * HandlerType into a new handler object that keeps a reference back to the section it came from,
 * and the download handler is built on top of a fresh time-of-use handler.
 */
using DorroVik.TOUDownload;
using DorroVik.TOUDownload.Data;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.TimeOfUse.Serialization
{
    public class TimeOfUseEquipDefinition
    {
        public class Seasons
        {
            public int SeasonNameSize { get; set; }
            public int SeasonCharsPerRegister { get; set; }
            public int MaxSeasons { get; set; }
        }

        public class FixedRate
        {
            public int ID { get; set; }
            public string Name { get; set; }
        }

        public class TimeOfUseDefinition
        {
            public List<FixedRate> FixedRates { get; set; }
            public Seasons Seasons { get; set; }

            /// <summary>
            /// XmlSerializer runs this constructor before reading elements, so lists left out of
            /// the file stay empty rather than null.
            /// </summary>
            public TimeOfUseDefinition()
            {
                this.FixedRates = new List<FixedRate>();
                this.FixedDayDefinitions = new List<DayDefinition>();
            }

            /// <summary>
            /// Derived from FixedRates and kept out of the XML.
            /// </summary>
            [XmlIgnore]
            public bool HasFixedRates { get { return FixedRates.Count != 0; } }
            public bool CanEditColor { get; set; }
            public bool NamedRates { get; set; }
            public int? RateNameSize { get; set; }
            /// <summary>
            /// Maximum number of rates supported by the equipment
            /// </summary>
            public int MaxRates { get; set; }
            /// <summary>
            /// The minimum number of rates that are required by the equipament
            /// </summary>
            public int MinRates { get; set; }
            public bool CanAddDayDefinitions { get; set; }
            public bool CanEditDayDefinitions { get; set; }
            public bool ColoredRates { get; set; }
            public List<DayDefinition> FixedDayDefinitions { get; set; }
            public int MaxRanges { get; set; }
            public int MinRanges { get; set; }

            public TimeOfUseHandlers HandlerType { get; set; }

            /// <summary>
            /// Creates a new handler on every call and sets its Definition to this section; an
            /// unknown HandlerType throws NotImplementedException.
            /// </summary>
            public ITimeOfuseHandler GetHandler()
            {
                ITimeOfuseHandler h;
                switch (HandlerType)
                {
                    case TimeOfUseHandlers.IMS:
                        h = new IMS.TimeOfUseIMS();
                        break;
                    case TimeOfUseHandlers.BRAVAZO:
                        h = new BRAVAZO.TimeOfUseBRAVAZO();
                        break;
                    case TimeOfUseHandlers.IMST500:
                        h = new IMST500.TimeOfUseT500();
                        break;
                    default:
                        throw new System.NotImplementedException();
                }
                h.Definition = this;
                return h;
            }
        }

        public class HolidayDefinition
        {
            public int TotalSuportado { get; set; }
            public int FeriadosSuportados { get; set; }
            public int DiaSemDistincaoSuportados { get; set; }

            public HolidayHandlers HandlerType { get; set; }

            public bool NamedHoliday { get; set; }
            public bool? Ano { get; set; }
            public string FeriadoLocalizedName { get; set; }
            public string DiaSemDistincaoLocalizedName { get; set; }

            /// <summary>
            /// Same pattern as the time-of-use handler: a new holiday handler per call, linked back
            /// to this section, and NotImplementedException for unknown types.
            /// </summary>
            public IHolidayHandler GetHandler()
            {
                IHolidayHandler h;
                switch(HandlerType)
                {
                    case HolidayHandlers.IMS:
                        h = new IMS.HolidayIMS();
                        break;
                    case HolidayHandlers.BRAVAZO:
                        h = new BRAVAZO.HolidaysBRAVAZO();
                        break;
                    case HolidayHandlers.IMST500:
                        h = new IMST500.HolidayIMST500();
                        break;
                    default:
                        throw new System.NotImplementedException();
                }
                h.Definition = this;
                return h;
            }
        }

        public TimeOfUseEquipDefinition.TimeOfUseDefinition TimeOfUse { get; set; }
        public TimeOfUseEquipDefinition.HolidayDefinition Holiday { get; set; }
        public DownloadDefinition Download { get; set; }

        /// <summary>
        /// Sections are non-null by default, so a file that omits one still yields an object with
        /// default values.
        /// </summary>
        public TimeOfUseEquipDefinition()
        {
            TimeOfUse = new TimeOfUseDefinition();
            Holiday = new HolidayDefinition();
            Download = new DownloadDefinition();
        }

        /// <summary>
        /// Throws NotSupportedException for meters without the time-of-use capability; otherwise
        /// deserializes the capability file on every call, and the as cast yields null if the
        /// result is not this type.
        /// </summary>
        public static TimeOfUseEquipDefinition TimeOfUseFullDescriptionForEquip(DorroVik.Core.Meter e)
        {
            if (!e.HasCapability(DefEquipamentos.EquipmentCapability.TimeOfUse))
                throw new System.NotSupportedException("Equipment does not support TimeOfUse");

            return (DorroVik.Utils.LoadXMLFile.GetDeserializedXML(e.GetCapabilityFullPath(DefEquipamentos.EquipmentCapability.TimeOfUse), typeof(TimeOfUseEquipDefinition)) as TimeOfUseEquipDefinition);
        }

        /// <summary>
        /// This and the other section lookups reload the full description each time and return null
        /// if it could not be read as this type.
        /// </summary>
        public static TimeOfUseEquipDefinition.TimeOfUseDefinition TimeOfUseForEquip(DorroVik.Core.Meter e)
        {
            return TimeOfUseFullDescriptionForEquip(e)?.TimeOfUse;
        }

        public static TimeOfUseEquipDefinition.HolidayDefinition TimeOfUseForEquipHoliday(DorroVik.Core.Meter e)
        {
            return TimeOfUseFullDescriptionForEquip(e)?.Holiday;
        }

        public static DownloadDefinition TimeOfUseDownloadForEquip(DorroVik.Core.Meter e)
        {
            return TimeOfUseFullDescriptionForEquip(e)?.Download;
        }

        public ITimeOfuseHandler GetTimeOfUseHandler()
        {
            return this.TimeOfUse.GetHandler();
        }

        public IHolidayHandler GetHolidayHandler()
        {
            return this.Holiday.GetHandler();
        }

        /// <summary>
        /// Builds a new time-of-use handler and passes it to the download section's GetHandler.
        /// </summary>
        public ITOUDownloadHandler GetDownloadHandler()
        {
            return Download.GetHandler(this.GetTimeOfUseHandler());
        }
    }
}
