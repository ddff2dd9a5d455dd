/*
 * Drives the time-of-use download screen for one meter: it fills a WPF grid with a monitoring
 * view, starts and stops periodic reading, and exports the read values as CSV lines. The meter's
 * full time-of-use definition, looked up in the constructor, supplies the rate list and the
 * download handler whose monitorable groups feed a lazily built RealTimeHandler. Start must run
 * before ExportToCSV, because it fills the rate collection the export uses to shape its table.
 * DownloadAll is a separate console path that downloads a fixed column selection.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using DorroVik.TimeOfUse;
using DorroVik.Core;
using System.IO;
using DorroVik.TOUDownload.Data;
using System.Collections.ObjectModel;
using DorroVik.Instantanea;
using System.Globalization;
using DorroVik.TimeOfUse.Serialization;

namespace DorroVik.TOUDownload {
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class TimeOfUseDownloadUI : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string name) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// EquipDefinition is only loaded when a meter is given, so a non-null meter is needed for
        /// everything except Show and Hide.
        /// </summary>
        public TimeOfUseDownloadUI(Grid g, Meter e) : base() {
            this.mainGrid = g;
            this.CurrentEquip = e;

            if (CurrentEquip != null) {
                this.EquipDefinition = TimeOfUseEquipDefinition.TimeOfUseFullDescriptionForEquip(CurrentEquip);
            }
        }

        Grid mainGrid;
        Meter CurrentEquip;
        TimeOfUseEquipDefinition EquipDefinition;


        // Monitoring-specific APIs 
        // ------------------------

        bool _IsMonitoring;
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public bool IsMonitoring {
            get { return this._IsMonitoring; }
            // Raises PropertyChanged only when the value actually changes, so bound controls are
            // not refreshed by repeated sets.
            set {
                if (value != this._IsMonitoring) {
                    this._IsMonitoring = value;
                    this.NotifyPropertyChanged("IsMonitoring");
                }
            }
        }

        RealTimeHandler rth;
        internal RealTimeHandler RealTimeHandler {
            // Built on first access and then reused, so the monitorable groups are loaded once per
            // instance.
            get { return rth ?? (rth = InitializeRealTimeHandler()); }
        }

        internal void StartMonitoring() {
            this.IsMonitoring = true;
            this.RealTimeHandler.StartTimer(1000);
        }

        RealTimeHandler InitializeRealTimeHandler() {
            // Load Grupos
            List<Grupo> Grupos = EquipDefinition.GetDownloadHandler().LoadMonitorableGroups();

            return new RealTimeHandler(CurrentEquip, Grupos);
        }

        internal void StopMonitoring() {
            this.IsMonitoring = false;
            this.RealTimeHandler.StopTimer();
        }
        
        Collection<Rate> rateCol;
        TOUDownloadMonitoringGrid monitoringGrid;

        public void Start() {
            this.mainGrid.Children.Clear();
            
            rateCol = new Collection<Rate>();

            // QuickFetchRates fills rateCol in place; its count and names then size the grid
            // columns here and the CSV table in ExportToCSV.
            EquipDefinition.TimeOfUse.GetHandler()
                .QuickFetchRates(this.RealTimeHandler.Equipamento, rateCol);

            // The measure count and localized names come from the definition's AvailableMeasures,
            // in list order.
            monitoringGrid = new TOUDownloadMonitoringGrid(
                RealTimeHandler, 
                EquipDefinition.Download.AvailableMeasures.Count,
                EquipDefinition.Download.AvailableMeasures.Select(x => Utils.StringLocalizavel(TOUDownloadEnumExtensions.LocalizedNameMappingDict[x])),
                rateCol.Select(x => x.Name)
            );

            this.mainGrid.Children.Add(monitoringGrid);
        }

        /// <summary>
        /// Builds a fixed two-column request (rate FPi, current and last period, the same five
        /// energy measures), validates it with CheckConfig, then downloads and prints each value to
        /// the console. A null result prints READING EXCEPTION and a failed check prints BAD RATES.
        /// </summary>
        public void DownloadAll() {
            Console.WriteLine(" TESTING TOU DOWNLOAD ");

            DownloadConfig Config = new DownloadConfig();

            DownloadColumns DColumn1 = new DownloadColumns();
            DColumn1.Rate = "FPi";
            DColumn1.Period = TimeOfUsePeriods.Current;
            DColumn1.Measures.Add(TimeOfUseMeasures.Phfwd);
            DColumn1.Measures.Add(TimeOfUseMeasures.Ph);
            DColumn1.Measures.Add(TimeOfUseMeasures.Phrev);
            DColumn1.Measures.Add(TimeOfUseMeasures.Qhfwd);
            DColumn1.Measures.Add(TimeOfUseMeasures.Qhrev);

            DownloadColumns DColumn2 = new DownloadColumns();
            DColumn2.Rate = "FPi";
            DColumn2.Period = TimeOfUsePeriods.Last;
            DColumn2.Measures.Add(TimeOfUseMeasures.Phfwd);
            DColumn2.Measures.Add(TimeOfUseMeasures.Ph);
            DColumn2.Measures.Add(TimeOfUseMeasures.Phrev);
            DColumn2.Measures.Add(TimeOfUseMeasures.Qhfwd);
            DColumn2.Measures.Add(TimeOfUseMeasures.Qhrev);

            Config.MeasureColumns.Add(DColumn1);
            Config.MeasureColumns.Add(DColumn2);

            var handler = TimeOfUseEquipDefinition.TimeOfUseFullDescriptionForEquip(CurrentEquip).GetDownloadHandler();

            if (handler.CheckConfig(CurrentEquip, Config)) {
                var valores = handler.Download(CurrentEquip, Config);

                if (valores != null) {
                    foreach (var i in valores) {
                        // Items that are not floats, nulls included, are printed as XXX.
                        if (i as float? != null)
                            Console.WriteLine(i as float?);
                        else
                            Console.WriteLine("XXX");
                    }
                }

                else
                {
                    Console.WriteLine("READING EXCEPTION");
                }
            }
            else Console.WriteLine("BAD RATES");
        }

        /// <summary>
        /// Scales a value into one of three ranges and appends a range code after a pipe, always
        /// with an en-US dot as decimal separator. For example 0.25 gives 250.000|1, 12.5 gives
        /// 12.500|2 and 1500 gives 1.500|3; exactly 999 falls to the last branch and gives 0.999|3.
        /// </summary>
        string FormataValor(float Valor) {
            string aux = "";

            if (Math.Abs(Valor) < 1) {
                aux = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:f3}|{1}", Valor * 1000, 1);
            }
            else if (Math.Abs(Valor) >= 1 && Math.Abs(Valor) < 999) {
                aux = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:f3}|{1}", Valor, 2);
            }
            else {
                aux = string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:f3}|{1}", Valor / 1000, 3);
            }
            return aux;
        }

        void SalvarArquivo(List<string> Arquivo, TouArquivo Ext, string path, string def) {
            string sArquivo = path;
            string nomeDefault = def;

            // The name is path\def followed by the current time as yyyyMMdd_HHmmss and the enum
            // name as extension, such as a name ending in _HHmmss.P1.
            string sFilePath = string.Format("{0}\\{1}{2}{3:d2}{4:d2}_{5:d2}{6:d2}{7:d2}.{8}", sArquivo, nomeDefault, 
                DateTime.Now.Year, 
                DateTime.Now.Month,
                DateTime.Now.Day,
                DateTime.Now.Hour,
                DateTime.Now.Minute,
                DateTime.Now.Second,
                Ext.ToString());
            
            StreamWriter FileWriter = null;
            // StreamWriter overwrites any existing file at that path.
            FileWriter = new StreamWriter(sFilePath);

            foreach (string linha in Arquivo) {
                FileWriter.WriteLine(linha);
            }

            FileWriter.Close();
        }

        enum TouArquivo {
            P1,
            P2,
            PED
        }

        internal void Show() {
            this.mainGrid.Visibility = Visibility.Visible;
        }

        internal void Hide() {
            this.mainGrid.Visibility = Visibility.Collapsed;
        }

        internal string[] ExportToCSV() {
            var retval = new List<string>();


            retval.Add(string.Format("{0}", Utils.StringLocalizavel("TOUDOWNLOAD_TituloCSVDownloadTOU")));
            retval.Add(string.Format("{0}: {1}", Utils.StringLocalizavel("HOROSAZONAL_Data"), DateTime.Now));
            retval.Add(string.Empty);

            // Holds the lock on Grupos for the whole export, so code locking the same list cannot
            // change it between rows.
            lock (RealTimeHandler.Grupos) {
                foreach (Instantanea.Grupo g in RealTimeHandler.Grupos) {

                    retval.Add(string.Format("{0}: {1}", Utils.StringLocalizavel("MAP_Block"), g.Name));

                    // The leading space-semicolon cell leaves the first column free for the row
                    // labels.
                    retval.Add(string.Format(" ; {0}", string.Join(";",
                        rateCol.Select(x => x.Name))));

                    // A group's children are treated as one block per rate, so 3 rates and 12
                    // children give 4 rows; leftover children from an uneven count are dropped,
                    // and no rates gives no rows.
                    var rowCount = rateCol.Count == 0 ? 0 : g.Filhos.Count() / rateCol.Count;
                    var columnCount = rateCol.Count;


                    var quant = new string[rowCount, columnCount];

                    for (int i = 0; i < rowCount; i++) {
                        for (int j = 0; j < columnCount; j++) {
                            // Children are stored column by column: with 4 rows, rate 2 row 1
                            // reads child 2*4+1 = 9. The hex value becomes a float and then text
                            // in the current culture.
                            quant[i, j] = PnPAL.DataConversionHub.HexToFloat(g.Filhos[j * rowCount + i].ValueAsHex).ToString();
                        }
                    }

                    for(int i = 0; i < rowCount; i++) {
                        // Row labels come from the first rate block's children, indexes 0 to
                        // rowCount-1.
                        retval.Add(string.Format("{0};{1}",
                            g.Filhos[i].LocalizedName,
                            string.Join(";",
                                Enumerable.Range(0, columnCount).Select(j => quant[i, j]))
                       ));
                    }

                    retval.Add(string.Empty);
                }
            }
            
            return retval.ToArray();
        }
    }
}
