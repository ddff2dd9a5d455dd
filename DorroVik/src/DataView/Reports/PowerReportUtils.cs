/*
 * Provides shared page defaults for reports, picks header and watermark images from application
 * settings, and builds the area information table. The image methods compare
 * CustomReportImageHeader with the built-in pack URI and check DefaultWatermark to choose between
 * the custom picture and the built-in one. A custom header that fails to load in the header
 * methods resets the setting, so later calls skip it. Both CreateAreaInfo overloads read the
 * blob's current observation, can keep only valid records, limit the record range, and return a
 * one-column table of five labelled rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PowerReport.Pages;
using PowerReport.Data;
using DorroVik.Data;
using DorroVik.DataView;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
    public class PowerReportUtils
    {
        /// <summary>
        /// The defaults are A4, vertical orientation, quarter-inch margins and a watermark opacity
        /// of .10.
        /// </summary>
        internal static PageSize DefaultPageSize = PageSize.A4;
        internal static PageOrientation DefaultPageOrientation = PageOrientation.Vertical;
        internal static PageMargins DefaultPageMargins = PageMargins.QuartInchMargin;
        internal static Double DefaultWatermarkOpacity = .10;

        /// <summary>
        /// Returns an Image control holding the custom header logo or the built-in watermark. If
        /// both fail to load, the Image has a null source.
        /// </summary>
        internal static System.Windows.Controls.Image HeaderLeftImage()
        {
            System.Windows.Media.Imaging.BitmapImage logo = null;

            // The custom image is tried only when the setting differs from the built-in URI and
            // DefaultWatermark is off.
            if (DorroVik.Properties.Settings.Default.CustomReportImageHeader != "pack://application:,,,/img/theme/watermark.png"
                && !DorroVik.Properties.Settings.Default.DefaultWatermark)
            {
                try
                {
                    logo = new BitmapImage(new Uri(DorroVik.Properties.Settings.Default.CustomReportImageHeader, UriKind.Absolute));
                }
                catch (Exception)
                {
                    // Writing the built-in URI back into the setting makes later calls skip this
                    // branch. The replacement image from ReportImageHeader loads outside the try,
                    // so a failure there reaches the caller.
                    DorroVik.Properties.Settings.Default.CustomReportImageHeader = "pack://application:,,,/img/theme/watermark.png";
                    logo = new BitmapImage(new Uri(DorroVik.Properties.Settings.Default.ReportImageHeader, UriKind.Absolute));
                }
            }

            // logo is null here only when the custom branch was skipped. A failure to load the
            // built-in image is swallowed.
            if (logo == null)
            {
                try
                {
                    logo = new BitmapImage(new Uri("pack://application:,,,/img/theme/watermark.png", UriKind.Absolute));
                }
                catch { }
            }

            System.Windows.Controls.Image img = new Image()
            {
                Source = logo
            };
            return img;
        }

        /// <summary>
        /// Tries the custom header URI in the same way as HeaderLeftImage, resetting the setting
        /// when the load fails. The method returns null.
        /// </summary>
        internal static System.Windows.Controls.Image HeaderRightImage()
        {
            if (DorroVik.Properties.Settings.Default.CustomReportImageHeader != "pack://application:,,,/img/theme/watermark.png")
            {
                try
                {
                    BitmapImage logo = new BitmapImage(new Uri(DorroVik.Properties.Settings.Default.CustomReportImageHeader, UriKind.Absolute));
                }
                catch (Exception)
                {
                    DorroVik.Properties.Settings.Default.CustomReportImageHeader = "pack://application:,,,/img/theme/watermark.png";
                    BitmapImage logo = new BitmapImage(new Uri(DorroVik.Properties.Settings.Default.ReportImageHeader, UriKind.Absolute));
                }
            }

            return null;
        }


        /// <summary>
        /// Returns null when UseWatermark is off. Otherwise it uses the same custom-or-built-in
        /// choice as HeaderLeftImage, and load exceptions reach the caller.
        /// </summary>
        internal static System.Windows.Controls.Image ReportWatermark()
        {
            if (DorroVik.Properties.Settings.Default.UseWatermark)
            {
                if (DorroVik.Properties.Settings.Default.CustomReportImageHeader != "pack://application:,,,/img/theme/watermark.png"
                    && !DorroVik.Properties.Settings.Default.DefaultWatermark)
                {
                    BitmapImage logo = new BitmapImage(new Uri(DorroVik.Properties.Settings.Default.CustomReportImageHeader,
                        UriKind.Absolute));

                    System.Windows.Controls.Image img = new Image()
                    {
                        Source = logo
                    };

                    return img;
                }
                else
                {
                    BitmapImage logo = new BitmapImage(new Uri("pack://application:,,,/img/theme/watermark.png", UriKind.Absolute));
                    System.Windows.Controls.Image img = new Image()
                    {
                        Source = logo
                    };

                    return img;
                }
            }
            return null;
        }


        /// <summary>
        /// Builds the area table for a window of the current observation's records: area name,
        /// equipment, period, log interval and record count.
        /// </summary>
        internal static Table CreateAreaInfo(SuperBlob blob, int startRecordIndex, int MaxCount = -1, bool onlyValidRecords = false)
        {
            // No current observation means there is nothing to describe, so the method throws
            // FormatException before reading anything.
            if (blob.GetCurrentObservation() == null)
                throw new FormatException("Current observation cannot be null");

            ObservationBase obs = blob.GetCurrentObservation();
            // The last label becomes the valid-records text only when filtering is requested and
            // the equipment is known to be an analyzer. The count row reflects the filtering
            // either way.
            string[] columnHeaders = new string[] {
                Utils.StringLocalizavel("REPORTE_NomeArea"),
                Utils.StringLocalizavel("REPORT_Equipo"),
                Utils.StringLocalizavel("REPORT_Periodo"),
                Utils.StringLocalizavel("REPORT_IntervaloRegistros"),
                onlyValidRecords && blob.EquipmentDescription.Equipamento != null && ConnectionUtils.IsAnalyzerEquipment(blob.EquipmentDescription.Equipamento.ID) ?
                    Utils.StringLocalizavel("HEADER_ValidRecords") : Utils.StringLocalizavel("REPORT_TotalRecords")
            };


            string equipmentName = blob.EquipmentDescription.Equipamento != null ?
                blob.EquipmentDescription.Equipamento.Name : Utils.StringLocalizavel("REPORT_DadosNaoDisponiveis");

            string equipmentModel = blob.EquipmentDescription.Modelo != null ?
                blob.EquipmentDescription.Modelo.Name : string.Empty;

            string equipmentSerial = string.IsNullOrEmpty(blob.ExtendedSerialNumber) ?
                blob.SerialNumber.ToString() ?? "-" : blob.ExtendedSerialNumber;

            // Filtering is lazy, so the Where runs again each time First, Last and Count enumerate
            // records below.
            IEnumerable<DorroVik.Log.LogRecord> records = !onlyValidRecords ?
                obs.Records :
                obs.Records.Where((x) => x.IsValid);

            // For example, startRecordIndex 100 with MaxCount 50 covers records 100 to 149 of the
            // possibly filtered sequence. With -1 and MaxCount 50, it covers the first 50.
            if (startRecordIndex != -1)
            {
                records = records.Skip(startRecordIndex).Take(MaxCount);
            }
            else if (MaxCount != -1)
            {
                records = MaxCount != -1 ? records.Take(MaxCount) : records;
            }

            // The order must match columnHeaders, because the rows pair the two by index. The
            // period puts the localized preposition between the first and last timestamps, and
            // First throws InvalidOperationException when the window is empty.
            string[] data = new string[]{
                blob.AreaName,
                equipmentName + " " + equipmentModel + " " + equipmentSerial,
                string.Format("{0} {2} {1}", records.First().TimeStamp, records.Last().TimeStamp,
                    Utils.StringLocalizavel("REPORT_PreposicaoA")),
                string.Format("{0}", blob.GetCurrentObservation().LogInterval),
                records.Count().ToString()
            };

            // The single Columns entry stands for the one value column. Rows is a lazy query that
            // yields one TableRow per header.
            return new Table()
            {
                Columns = new string[1],

                Rows = from x in Enumerable.Range(0, columnHeaders.Count())
                       select new TableRow()
                       {
                           HeaderRow = columnHeaders[x],
                           Values = new []{data[x]}
                       }
            };
        }

        /// <summary>
        /// Builds the same table as the other overload, but always starts at the first record.
        /// </summary>
        internal static Table CreateAreaInfo(SuperBlob blob, int MaxCount = -1, bool onlyValidRecords = false)
        {
            if (blob.GetCurrentObservation() == null)
                throw new FormatException("Current observation cannot be null");

            ObservationBase obs = blob.GetCurrentObservation();
            string[] columnHeaders = new string[] {
                Utils.StringLocalizavel("REPORTE_NomeArea"),
                Utils.StringLocalizavel("REPORT_Equipo"),
                Utils.StringLocalizavel("REPORT_Periodo"),
                Utils.StringLocalizavel("REPORT_IntervaloRegistros"),
                onlyValidRecords && blob.EquipmentDescription.Equipamento != null && ConnectionUtils.IsAnalyzerEquipment(blob.EquipmentDescription.Equipamento.ID) ? 
                    Utils.StringLocalizavel("HEADER_ValidRecords") : Utils.StringLocalizavel("REPORT_TotalRecords")
            };


            string equipmentName = blob.EquipmentDescription.Equipamento != null ? 
                blob.EquipmentDescription.Equipamento.Name : Utils.StringLocalizavel("REPORT_DadosNaoDisponiveis");
            
            string equipmentModel = blob.EquipmentDescription.Modelo != null ? 
                blob.EquipmentDescription.Modelo.Name : string.Empty;
            
            string equipmentSerial = string.IsNullOrEmpty(blob.ExtendedSerialNumber) ?
                blob.SerialNumber.ToString() ?? "-" : blob.ExtendedSerialNumber;

            IEnumerable<DorroVik.Log.LogRecord> records = !onlyValidRecords ? 
                obs.Records : 
                obs.Records.Where((x) => x.IsValid);
            
            // For example, MaxCount 10 on 25 records keeps the first 10, so the period ends at the
            // tenth timestamp and the count row shows 10.
            records = MaxCount != -1 ? 
                records.Take(MaxCount) : records;
            
            string[] data = new string[]{
                blob.AreaName,
                equipmentName + " " + equipmentModel + " " + equipmentSerial,
                string.Format("{0} {2} {1}", records.First().TimeStamp, records.Last().TimeStamp, 
                    Utils.StringLocalizavel("REPORT_PreposicaoA")),
                string.Format("{0}", blob.GetCurrentObservation().LogInterval),
                records.Count().ToString()
            };

            return new Table()
            {
                Columns = new string[1],
                
                Rows = from x in Enumerable.Range(0, columnHeaders.Count())
                       select new TableRow()
                       {
                           HeaderRow = columnHeaders[x],
                           Values = new[] { data[x] }
                       }
            };
        }
    }
}
