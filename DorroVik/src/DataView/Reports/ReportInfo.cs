/*
 * Holds the summary printed at the head of a report and builds it from a SuperBlob's current
 * observation: area name, equipment line, short and long interval labels, valid record count and
 * the first and last register times.
 */
using System;
using System.Linq;
using DorroVik.Data;
using DorroVik.Log.Quantities;

namespace DorroVik.DataView.Reports
{
    public class ReportInfo
    {
        /// <summary>
        /// Shown in place of a model or equipment name that is missing.
        /// </summary>
        private const string INVALID_DATA = "Não disponível";
        public string AreaName { get; set; }
        public string EquipName { get; set; }
        public string TShort { get; set; }
        public string TLong { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int TotalRegisterCount { get; set; }

        /// <summary>
        /// Both dates use DateTime's default text for the current culture, joined by a localized
        /// preposition.
        /// </summary>
        public string LongDateString
        {
            get { return StartDate + " " + Utils.StringLocalizavel("Faltas_PreposicaoAte") + " " + EndDate; }
        }

        public static ReportInfo GetInfo(SuperBlob DataSource)
        {
            var info = new ReportInfo();

            string model = DataSource.EquipmentDescription.Modelo == null ? INVALID_DATA : DataSource.EquipmentDescription.Modelo.Name;
            string name = DataSource.EquipmentDescription.Equipamento == null ? INVALID_DATA : DataSource.EquipmentDescription.Equipamento.Name;

            string serial = DataSource.ExtendedSerialNumber;

            var observation = DataSource.GetCurrentObservation();
            DateTime s = observation.FirstRegister;
            DateTime e = observation.LastRegister;
            // Only valid records are counted, while the dates come from the observation's first
            // and last register, whatever their validity.
            int count = observation.Records.Where(x => x.IsValid).Count();

            if (DataSource.ProductAreaHeaders != null)
            {
                var header = DataSource.GetProductAreaHeader(ProductHeaderType.AreaDescription);
                // The product area description wins when it holds text; a missing header or empty
                // text falls back to the blob's area name.
                info.AreaName = header == null || string.IsNullOrEmpty((string)header.Data) ? DataSource.AreaName : (string)header.Data;
            }
            else
            {
                info.AreaName = DataSource.AreaName;
            }
                       
            // A null ExtendedSerialNumber leaves nothing after "NS:".
            info.EquipName = $"{name} {model} / NS: {serial}";
            // LogInterval is compared to 600 exactly; 600.5 takes the numeric branch and prints
            // "600.5 s".
            if (observation.LogInterval == 600f)
            {
                info.TShort = Utils.StringLocalizavel("MAP_10_Minutos");
                info.TLong = Utils.StringLocalizavel("MAP_2_Horas");
            }
            else
            {
                info.TShort = observation.LogInterval.ToString("0.##") + " s";
                // The long period is always 12 times the short interval, in seconds, as 2 hours
                // is to 10 minutes.
                info.TLong = (observation.LogInterval * 12).ToString("0.##") + " s";
            }

            info.TotalRegisterCount = count;
            info.StartDate = s;
            info.EndDate = e;

            return info;
        }
    }
}
