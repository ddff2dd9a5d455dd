/*
 * Builds power-factor chart series from the measures observation of a SuperBlob, and simulates how
 * they would change if a reactive-power value were subtracted. The constructor checks the blob and
 * picks the first measures observation into _obs. InitializeLogic then walks HEADER_NAMES and
 * creates one SeriesChartData in Data for each value header that exists, filling its timestamps,
 * values and inductive/capacitive type. SimulateKVAr reads the P and Q headers of the first eight
 * rows and returns new "_sim" series, leaving Data unchanged. The ShowConsumption and
 * ShowGeneration flags decide whether simulation is offered.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using OxyPlot;


namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public class PFChartLogic : DorroVik.Data.IDataSource
    {
        public const int ITEM_HEIGHT = 22;

        public const int ITEM_WIDTH = 70;
        public const int ADITIONAL_WIDTH = 30;
        public const int ITEM_MAX_WIDTH = 12;

        /// <summary>
        /// One chart series. Points stays null until SetDatePoints or SetValuePoints is first
        /// called; whichever runs first creates the list, and the other must then supply a list of
        /// exactly the same length.
        /// </summary>
        internal class SeriesChartData
        {
            public SeriesChartData(string name, string label, bool canSimulate)
            {
                Name = name;
                Label = label;
                CanSimulate = canSimulate;
            }

            internal string Name { get; private set; }
            internal string Label { get; private set; }
            internal bool CanSimulate { get; private set; }

            internal OxyColor Color { get; set; }

            internal class Point
            {
                public DateTime TimeStamp { get; set; }

                public double Value { get; set; }

                /// <summary>
                /// Marks the point as inductive, capacitive or resistive; Value then holds the
                /// magnitude only.
                /// </summary>
                public MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500 Type { get; set; }
            }

            internal List<Point> Points { get; set; }

            /// <summary>
            /// On first call creates one point per value with TimeStamp left at DateTime.MinValue;
            /// later calls only overwrite Value at each index, leave Type as it was, and ignore
            /// isSimulation.
            /// </summary>
            internal void SetValuePoints(List<double> values, bool isSimulation)
            {
                if (Points == null)
                {
                    Points = new List<Point>();
                    foreach (var val in values)
                    {
                        // A simulated value carries its sign: -0.8 becomes CAP with Value 0.8, 0.8
                        // becomes IND 0.8. NaN is not below zero, so it is stored as IND with a
                        // NaN value.
                        if (isSimulation)
                        {
                            if (val < 0)
                                Points.Add(new Point() { Value = -val, TimeStamp = DateTime.MinValue, Type = MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500.CAP });
                            else
                                Points.Add(new Point() { Value = val, TimeStamp = DateTime.MinValue, Type = MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500.IND });
                        }
                        else
                            Points.Add(new Point() { Value = val, TimeStamp = DateTime.MinValue });
                    }
                }
                else
                {
                    // Values are matched to existing points by index, so the counts must agree.
                    if (values.Count != Points.Count)
                        throw new ArgumentOutOfRangeException("Time header size is different than data header size");

                    for (int i = 0; i < Points.Count; i++)
                    {
                        Points[i].Value = values[i];
                    }
                }
            }

            /// <summary>
            /// Points must already exist here; afterwards the next Set call rebuilds the list from
            /// scratch.
            /// </summary>
            internal void Clear()
            {
                Points.Clear();
                Points = null;
            }

            /// <summary>
            /// On first call every point gets a NaN value, which SetValuePoints later replaces.
            /// </summary>
            internal void SetDatePoints(List<DateTime> timeStamps)
            {
                if (Points == null)
                {
                    Points = new List<Point>();
                    timeStamps.ForEach(date => Points.Add(new Point() { TimeStamp = date, Value = Double.NaN }));
                }
                else
                {
                    if (timeStamps.Count != Points.Count)
                        throw new ArgumentOutOfRangeException("Time header size is different than data header size");

                    for (int i = 0; i < Points.Count; i++)
                    {
                        Points[i].TimeStamp = timeStamps[i];
                    }
                }
            }

            /// <summary>
            /// Needs Points to exist and one entry per point, in the same order.
            /// </summary>
            internal void SignValues(List<MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500> list)
            {
                if (list.Count != Points.Count)
                    throw new ArgumentOutOfRangeException("Sign list size is different than data header size");

                for (int i = 0; i < Points.Count; i++)
                {
                    Points[i].Type = list[i];
                }
            }

            /// <summary>
            /// Used when no sign header exists, so the sign comes from the stored value: -0.9
            /// becomes CAP with Value 0.9, 0.9 becomes IND.
            /// </summary>
            internal void SignValues_OldEquipment()
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    // NaN fails both comparisons and falls through to the IsNaN test, so it is
                    // marked RES with its value kept as NaN.
                    if (Points[i].Value >= 0)
                        Points[i].Type = MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500.IND;
                    else if (Points[i].Value < 0)
                    {
                        Points[i].Type = MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500.CAP;
                        Points[i].Value *= (-1);
                    }
                    else if (Double.IsNaN(Points[i].Value))
                        Points[i].Type = MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500.RES;
                }
            }
        }

        /// <summary>
        /// Each row holds the value header, its sign header, and the P and Q headers used for
        /// simulation. The four DPF rows have no P/Q headers, and their row order also fixes each
        /// series' palette color.
        /// </summary>
        private static readonly string[][] HEADER_NAMES = new string[][]
        {
            new string[]{ AVG_PF_PHASE_AVG_NAME, "AvgLC", "Pavg", "Qavg"},
            new string[]{ AVG_PF_PHASE_A_NAME, "AvgLCa", "PanAvg", "QanAvg"},
            new string[]{ AVG_PF_PHASE_B_NAME, "AvgLCb", "PbnAvg", "QbnAvg"},
            new string[]{ AVG_PF_PHASE_C_NAME, "AvgLCc", "PcnAvg", "QcnAvg"},
            new string[]{ PF_PHASE_AVG_NAME, "LC", "P", "Q"},
            new string[]{ PF_PHASE_A_NAME, "LCa", "Pan", "Qan"},
            new string[]{ PF_PHASE_B_NAME, "LCb", "Pbn", "Qbn"},
            new string[]{ PF_PHASE_C_NAME, "LCc", "Pcn", "Qcn"},
            new string[]{ AVG_DPF_PHASE_AVG_NAME, "AvgCaracDPF", "", ""},
            new string[]{ AVG_DPF_PHASE_A_NAME, "AvgCaracDPFa", "", ""},
            new string[]{ AVG_DPF_PHASE_B_NAME, "AvgCaracDPFb", "", ""},
            new string[]{ AVG_DPF_PHASE_C_NAME, "AvgCaracDPFc", "", ""}
        };

        public const string AVG_PF_PHASE_A_NAME = "AvgPFa";
        public const string AVG_PF_PHASE_B_NAME = "AvgPFb";
        public const string AVG_PF_PHASE_C_NAME = "AvgPFc";
        public const string AVG_PF_PHASE_AVG_NAME = "AvgPF";
        public const string AVG_DPF_PHASE_A_NAME = "AvgDPFa";
        public const string AVG_DPF_PHASE_B_NAME = "AvgDPFb";
        public const string AVG_DPF_PHASE_C_NAME = "AvgDPFc";
        public const string AVG_DPF_PHASE_AVG_NAME = "AvgDPF";
        public const string time = "tsNow";

        /// <summary>
        /// The last four HEADER_NAMES rows, which SimulateKVAr skips: 12 - 4 = 8 rows are
        /// simulated.
        /// </summary>
        public const int DPF_HDR_COUNT = 4;

        public const string PF_PHASE_A_NAME = "PFa";
        public const string PF_PHASE_B_NAME = "PFb";
        public const string PF_PHASE_C_NAME = "PFc";
        public const string PF_PHASE_AVG_NAME = "PF";

        /// <summary>
        /// Appended to both the name and the label of a simulated series, so "AvgPF" becomes
        /// "AvgPF_sim".
        /// </summary>
        public const string SIMULATED_ENDING = "_sim";

        /// <summary>
        /// The first measures observation found at construction; all series data is read from it,
        /// not from the Observation property.
        /// </summary>
        private DorroVik.Data.ObservationBase _obs;

        public DorroVik.Data.SuperBlob DataSource { get; set; }




        internal List<SeriesChartData> Data { get; private set; }
        private bool _showConsumption = true;
        /// <summary>
        /// The setter also copies the value into PFAxis.ShowConsumption, so the axis and this logic
        /// stay in step.
        /// </summary>
        public bool ShowConsumption
        {
            get
            {
                return _showConsumption;
            }
            set
            {
                _showConsumption = value;
                PFAxis.ShowConsumption = value;
            }
        }

        private bool _showGeneration = false;
        public bool ShowGeneration
        {
            get
            {
                return _showGeneration;
            }
            set
            {
                _showGeneration = value;
                PFAxis.ShowGeneration = value;
            }
        }

        /// <summary>
        /// True only while consumption is shown and generation is not.
        /// </summary>
        public bool EnableSimulation
        {
            get
            {
                return _showConsumption && !_showGeneration;
            }
        }

        /// <summary>
        /// Mostra o botão de simulação apenas se a fase existe e se está no quadrante correto (HABILITAÇÃO VIA QUADRANTE Q1/Q3 PARA GERAÇÃO e CONSUMO) 
        /// </summary>
        internal bool CanSimulatePowerFactorPhase(string headerName)
        {
            // Returns false for a name not found in Data, and otherwise the series' CanSimulate,
            // unless the display flags rule simulation out.
            SeriesChartData series = Data.Where(x => x.Name == headerName).FirstOrDefault();
            if (series != null)
            {
                if (!(_showConsumption) || (_showGeneration))
                    return false;
                return (series.CanSimulate);
            }
            return false;
        }

        /// <summary>
        /// Gets the last observation register datetime
        /// </summary>
        internal DateTime GetLastRegister()
        {
            // Reads DataSource.GetCurrentObservation() at call time, which need not be the
            // observation held in _obs.
            return Observation.Records.Last().TimeStamp;
        }

        internal DateTime GetFirstRegister()
        {
            return Observation.Records.First().TimeStamp;
        }

        public PFChartLogic(DorroVik.Data.SuperBlob blob)
        {
            DataSource = blob;
            // Needs a measures observation and a blob in the OK state.
            if (((DataSource.AvailableObservations & DorroVik.Data.ObservationType.Measures) != DorroVik.Data.ObservationType.Measures) || (blob.State != DorroVik.Data.ObservationBase.STATE.OK))
                throw new FormatException("Invalid Observation");

            // The blob must have the Measures flag and be in the OK state, or a FormatException is
            // thrown before this line.
            _obs = DataSource.Observations.Where(x => (x.ObservationType & DorroVik.Data.ObservationType.Measures) == DorroVik.Data.ObservationType.Measures).First();

            InitializeLogic();
        }



        public DorroVik.Data.ObservationBase Observation
        {
            get
            {
                return DataSource.GetCurrentObservation();
            }
        }

        /// <summary>
        /// Returns 100 if any string has 12 or more characters, else 70. For example, "AvgPFa"
        /// gives 70, while a 12-character label gives 100. An empty list gives 70.
        /// </summary>
        internal static int ResizeButtons(List<string> s)
        {
            if (s.Where(y => y.Length >= ITEM_MAX_WIDTH).FirstOrDefault() != null)
                return 100;
            return ITEM_WIDTH;
        }

        private void InitializeLogic()
        {
            ColorSeries colorPalette = new ColorSeries();
            Data = new List<SeriesChartData>();

            Log.Header pfHeader = null;
            Log.Header timeHeader = _obs.GetHeaderByName(time);

            if (timeHeader == null)
                throw new ArgumentNullException("Time header not found");

            // A color is taken for every row, even when its header is missing, so each header name
            // keeps the same palette slot from file to file.
            for (int i = 0; i < HEADER_NAMES.GetLength(0); i++)
            {
                string headerName = HEADER_NAMES[i][0];
                pfHeader = _obs.GetHeaderByName(headerName);
                SeriesChartData chartData;
                OxyColor color = colorPalette.NextColor();
                // A series can be simulated only if its value header and both its P and Q headers
                // exist.
                if (pfHeader != null)
                {
                    //simulação só é aplicada aos elementos que possuem aPnAvg, aQnAvg
                    chartData = new SeriesChartData(headerName, pfHeader.Label, ((_obs.GetHeaderByName(HEADER_NAMES[i][0]) != null) && (_obs.GetHeaderByName(HEADER_NAMES[i][2]) != null) && (_obs.GetHeaderByName(HEADER_NAMES[i][3]) != null)));
                    chartData.Color = color;
                    // Timestamps go in first and create the points. The stored values must be
                    // boxed floats, since they are unboxed as float before being widened to
                    // double.
                    chartData.SetDatePoints(_obs.GetAllObjects(timeHeader).ConvertAll(date => (DateTime)date));
                    chartData.SetValuePoints(_obs.GetAllObjects(pfHeader).ConvertAll(val => (double)(float)val), false);
                    // Sign values are Utils.EnumObject items whose Valor is cast to int and then
                    // to CaracteristicaFPM500.
                    Log.Header pfSignHeader = _obs.GetHeaderByName(HEADER_NAMES[i][1]);
                    if (pfSignHeader != null)
                        chartData.SignValues(_obs.GetAllObjects(pfSignHeader).ConvertAll(val => (MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500)(int)((Utils.EnumObject)val).Valor));
                    else
                        chartData.SignValues_OldEquipment();

                    Data.Add(chartData);
                }
            }

            // The time header alone is not enough; at least one power-factor header must exist.
            if (Data.Count == 0)
                throw new FormatException("Observation does not contain required information");
        }

        /// <summary>
        /// For each of the first eight rows that has value, P and Q headers, computes the power
        /// factor after subtracting kvarValue * 1000 from Q. Returns the new series, or null if
        /// none could be built.
        /// </summary>
        internal List<SeriesChartData> SimulateKVAr(double kvarValue)
        {
            List<SeriesChartData> seriesList = new List<SeriesChartData>();
            // Skips eight colors first, so simulated series i is drawn with the palette color at
            // index 8 + i.
            ColorSeries colorPalette = new ColorSeries();
            //coloca a cor apartir do ponteiro
            for (int i = 0; i < HEADER_NAMES.GetLength(0) - DPF_HDR_COUNT; i++)
                colorPalette.NextColor();

            for (int i = 0; i < HEADER_NAMES.GetLength(0) - DPF_HDR_COUNT; i++)
            {
                OxyColor color = colorPalette.NextColor();
                if ((_obs.GetHeaderByName(HEADER_NAMES[i][0]) != null) && (_obs.GetHeaderByName(HEADER_NAMES[i][2]) != null) && (_obs.GetHeaderByName(HEADER_NAMES[i][3]) != null))
                {
                    SeriesChartData serieSimulation = new SeriesChartData(_obs.GetHeaderByName(HEADER_NAMES[i][0]).Name + SIMULATED_ENDING, _obs.GetHeaderByName(HEADER_NAMES[i][0]).Label + SIMULATED_ENDING, true);
                    Log.Header timeHeader = _obs.GetHeaderByName(time);
                    Log.Header pfNewSeg1Header = _obs.GetHeaderByName(HEADER_NAMES[i][2]);
                    Log.Header pfNewSeg2Header = _obs.GetHeaderByName(HEADER_NAMES[i][3]);
                    List<float> newPfSeg1 = _obs.GetAllObjects(pfNewSeg1Header).ConvertAll(val => (float)val);
                    List<float> newPfSeg2 = _obs.GetAllObjects(pfNewSeg2Header).ConvertAll(val => (float)val);
                    List<double> newListCos = new List<double>();//lista gerada pela simulacao

                    for (int j = 0; j < newPfSeg1.Count; j++)
                    {
                        // A P of zero gives no defined angle, so the point becomes NaN.
                        if (newPfSeg1[j] == 0)
                            newListCos.Add(Double.NaN);
                        else if (newPfSeg1[j] > 0)
                        {
                            // The sign follows the adjusted Q. For example, P = 1000, Q = 2000 and
                            // kvarValue = 1 give Q' = 1000, so the ratio is 1, atan = π/4 and cos
                            // ≈ 0.7071, kept positive (IND). With kvarValue = 3, Q' = -1000 and
                            // the result is -0.7071 (CAP 0.7071). A Q' of exactly zero gives -1
                            // here.
                            if (((newPfSeg1[j]) * ((newPfSeg2[j]) - (kvarValue * 1000))) > 0)//verificação de sinal aritmétrico -> 1∙1=1 ; -1∙-1=1; 1∙-1=-1
                                newListCos.Add(Math.Cos(Math.Atan((newPfSeg2[j] - (kvarValue * 1000)) / newPfSeg1[j])));
                            else
                                newListCos.Add(-Math.Cos(Math.Atan((newPfSeg2[j] - (kvarValue * 1000)) / newPfSeg1[j])));
                        }
                        else
                        {
                            // With P negative the signs are swapped: Q' below zero gives a
                            // negative cosine, and Q' zero or above gives a positive one.
                            if (((newPfSeg1[j]) * ((newPfSeg2[j]) - (kvarValue * 1000))) > 0)//verificação de sinal aritmétrico -> 1∙1=1 ; -1∙-1=1; 1∙-1=-1
                                newListCos.Add(-Math.Cos(Math.Atan((newPfSeg2[j] - (kvarValue * 1000)) / newPfSeg1[j])));
                            else
                                newListCos.Add(Math.Cos(Math.Atan((newPfSeg2[j] - (kvarValue * 1000)) / newPfSeg1[j])));
                        }
                    }

                    // Values go in first with isSimulation true, so the sign becomes IND/CAP;
                    // SetDatePoints then fills timestamps into the same points and needs the same
                    // count.
                    serieSimulation.Color = color;
                    serieSimulation.SetValuePoints(newListCos, true);
                    serieSimulation.SetDatePoints(_obs.GetAllObjects(timeHeader).ConvertAll(date => (DateTime)date));
                    seriesList.Add(serieSimulation);
                }
            }

            if (seriesList.Count == 0)
                seriesList = null;

            return seriesList;
        }
    }
}
