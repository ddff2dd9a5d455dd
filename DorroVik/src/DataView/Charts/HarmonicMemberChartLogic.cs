using OxyPlot;
using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorroVik.Log.Quantities;
using System.Collections.ObjectModel;

namespace DorroVik.DataView.Charts
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Classe abstrata que aglutina as funcionalidades em comum dos graficos de harmonicos e interharmonicos.
    /// </summary>
    public abstract class HarmonicMemberChartLogic
    {
        protected const string FUNDAMENTAL = "1";
        private bool _showTotalDistortion;
        #region Abstract Methods
        protected abstract void ValidateDataSource();
        protected abstract void AssignDefault();
        protected abstract void GetHeaders(HarmonicType type);
        internal abstract bool HasValueType(tagvaluetype type);
        internal abstract void AddOrder(int index, Collection<HarmonicLevel> newData);
        #endregion

        #region Getters and Setters
        public SuperBlob DataSource { get; set; }
        protected ObservationBase Observation { get; set; }
        protected Header[,] Headers { get; set; }
        public int NumberOfPhases 
        {
            get
            {
                // Counts the distinct A, B and C phase-to-neutral channels, so the result is 0 to
                // 3.
                return Observation.Headers
                    .Where(x => x.Phase == tagphase.ID_PHASE_AN || x.Phase == tagphase.ID_PHASE_BN || x.Phase == tagphase.ID_PHASE_CN)
                    .Select(x => x.Phase)
                    .Distinct()
                    .Count();
            }
        }
        public bool ShowTotalDistortion
        {
            get
            {
                return _showTotalDistortion;
            }
            set
            {
                _showTotalDistortion = value;
                // Requires an entry with IndexHarmonic 0 in DataCollection, otherwise First
                // throws.
                DataCollection.First(x => x.IndexHarmonic == 0).IsVisible = value;
            }
        }
        public int TotalHarmonics { get; set; }
        public int MaxHarmonic { get; set; }
        protected List<int> Orders { get; set; }
        public Collection<HarmonicLevel> DataCollection { get; set; }
        public Dictionary<string, int> Quantities { get; set; }
        public int CurrentMaxValue { get; set; }
        public int CurrentMinValue { get; set; }
        public Parity CurrentParity { get; set; }
        public DateTime CurrentDate { get; set; }
        public HarmonicType CurrentType { get; set; }
        public ChartType SelectedChartType { get; set; }
        public int SelectedValueType { get; set; }
        protected tagvaluetype _valueType
        {
            get
            {
                // 1 selects the average values; every other value selects the instantaneous ones.
                if (SelectedValueType == 1)
                {
                    return tagvaluetype.ID_SERIES_VALUE_TYPE_AVG;
                }
                else
                {
                    return tagvaluetype.ID_SERIES_VALUE_TYPE_VAL;
                }
            }
        }
        public string NameType
        {
            get
            {
                return ChartTypeName() + " - " + SeriesType;
            }
        }
        private string ChartTypeName()
        {
            if (SelectedChartType == ChartType.HarmonicsChart && CurrentType == HarmonicType.Voltage)
            {
                return Utils.StringLocalizavel("GRAFICO_HarmonicosTensao");
            }
            else if (SelectedChartType == ChartType.HarmonicsChart && CurrentType == HarmonicType.Current)
            {
                return Utils.StringLocalizavel("GRAFICO_HarmonicosCorrente");
            }
            else if (SelectedChartType == ChartType.InterharmonicsChart && CurrentType == HarmonicType.Voltage)
            {
                return Utils.StringLocalizavel("VoltageInterharmonics");
            }
            else if (SelectedChartType == ChartType.InterharmonicsChart && CurrentType == HarmonicType.Current)
            {
                return Utils.StringLocalizavel("CurrentInterharmonics");
            }
            else
            {
                // Other combinations give an empty name, so NameType starts with " - ".
                return "";
            }
        }
        public string SeriesType
        {
            get
            {
                return string.Format("{0}-{1}", _valueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL ? STR_INSTANTANEA : STR_ESTATISTICO, CurrentDate);
            }
        }
        public DateTime FirstRecord { get; private set; }
        public DateTime LastRecord { get; private set; }
        public float LogInterval { get; private set;}
        #endregion
        #region Initialization Functions
        protected readonly string STR_INSTANTANEA = Utils.StringLocalizavel("HARMONICS_Instantaneous");
        protected readonly string STR_ESTATISTICO = Utils.StringLocalizavel("HARMONICS_Statistics");
        /// <summary>
        /// Construtor basico. Recebe os dados e o tipo de grafico.
        /// </summary>
        /// <param name="blob"></param>
        /// <param name="chartType"></param>
        public HarmonicMemberChartLogic(SuperBlob blob, ChartType chartType)
        {
            Orders = new List<int>();
            Quantities = new Dictionary<string, int>();
            DataCollection = new Collection<HarmonicLevel>();
            DataSource = blob;
            ValidateDataSource();
            FirstRecord = Observation.Records.First().TimeStamp;
            LastRecord = Observation.Records.Last().TimeStamp;
            LogInterval = Observation.LogInterval;
            SelectedChartType = chartType;
        }

        #endregion

        #region Chart Lines

        #region ORDERING METHODS
        /// <summary>
        /// Informs if a given Order is valid (i.e. exists in data).
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        internal bool IsOrderValid(int order)
        {
            // The first and last entries serve as the bounds, so DataCollection must be in
            // ascending order and not empty. Order 0 counts as valid.
            return order >= DataCollection.First().IndexHarmonic && order <= DataCollection.Last().IndexHarmonic;
        }
        /// <summary>
        /// Retorna as ordens que estão marcadas como visiveis e que estao presentes no array Orders.
        /// </summary>
        /// <returns></returns>
        internal List<int> GetVisibleOrders()
        {
            return DataCollection
                .Where(x => x.IsVisible && Orders.Exists(y => y == x.IndexHarmonic))
                .Select(x => x.IndexHarmonic)
                .ToList();

        }
        /// <summary>
        /// Returns the live Orders list, not a copy.
        /// </summary>
        internal List<int> GetAllOrders()
        {
            return Orders;
        }
        /// <summary>
        /// Marca como visivel as ordens contidas no array de entrada.
        /// </summary>
        /// <param name="values"></param>
        internal void SetOrders(List<int> values)
        {
            // Adds 0 to the caller's list and keeps that same list as Orders. Example: [3, 5]
            // becomes [3, 5, 0] while the total distortion is shown.
            if (ShowTotalDistortion && !values.Contains(0))
            {
                values.Add(0);
            }
            Orders = values;
            SetOrdersVisible(values);
        }
        /// <summary>
        /// Torna visiveis as ordens contidas no array de entrada e ocultas as que nao estao presentes.
        /// </summary>
        /// <param name="orders"></param>
        internal void SetOrdersVisible(List<int> orders)
        {
            foreach (var level in DataCollection)
            {
                level.IsVisible = false;
            }
            // Every requested order must exist in DataCollection, otherwise First throws.
            orders.ForEach(order => DataCollection.First(x => x.IndexHarmonic == order).IsVisible = true);
        }
        /// <summary>
        /// Filtra as ordens com base na paridade, exibindo apenas as ordens visiveis dessa paridade.
        /// </summary>
        /// <param name="parity"></param>
        internal void SetOrdersVisibleByParity(Parity parity)
        {
            var visible = new List<HarmonicLevel>();
            var hidden = new List<HarmonicLevel>();
            switch (parity)
            {            
                case Parity.Even:
                    visible.AddRange(DataCollection.Where(x => x.IndexHarmonic > 0 && x.Parity == Parity.Even && Orders.Exists(y => y == x.IndexHarmonic)));
                    // Orders above 0 of the other parity or missing from Orders are hidden too;
                    // order 0 is handled below.
                    hidden.AddRange(DataCollection.Where(x => x.IndexHarmonic > 0 && (x.Parity == Parity.Odd || !Orders.Exists(y => y == x.IndexHarmonic))));
                    break;
                case Parity.Odd:
                    visible.AddRange(DataCollection.Where(x => x.IndexHarmonic > 0 && x.Parity == Parity.Odd && Orders.Exists(y => y == x.IndexHarmonic)));
                    hidden.AddRange(DataCollection.Where(x => x.IndexHarmonic > 0 && (x.Parity == Parity.Even || !Orders.Exists(y => y == x.IndexHarmonic))));                    
                    break;
                case Parity.Both:
                    visible.AddRange(DataCollection.Where(x => x.IndexHarmonic > 0 && Orders.Exists(y => y == x.IndexHarmonic)));
                    break;
            }
            if (ShowTotalDistortion)
            {
                visible.Add(DataCollection.First(x => x.IndexHarmonic == 0));
            }
            else
            {
                hidden.Add(DataCollection.First(x => x.IndexHarmonic == 0));
            }
            // Hidden is applied after visible, so an entry in both lists ends up hidden.
            visible.ForEach(x => x.IsVisible = true);
            hidden.ForEach(x => x.IsVisible = false);
            CurrentParity = parity;
        }
        #endregion
        /// <summary>
        /// Simplificacao da chamada de funcoes para visualizacao de todas as ordens disponiveis nos dados.
        /// </summary>
        internal void AddAllOrders()
        {
            DataCollection.Clear();

            // Calls AddOrder for 0 through TotalHarmonics, so TotalHarmonics 50 gives 51 calls.
            for (int i = 0; i < TotalHarmonics + 1; i++)
            {
                AddOrder(i, DataCollection);
            }
            // Orders is filled only when empty, so an earlier selection survives a rebuild.
            if (!Orders.Any())
            {
                Orders.AddRange(DataCollection.Select(x => x.IndexHarmonic));
            }
        }
        #region Información para LeadingMessage
        /// <summary>
        /// Gera uma string que representa as ordens disponiveis. o formato da saida é "Min-Max", e é usado em mensagens de aviso.
        /// </summary>
        /// <returns></returns>
        internal string GetOrderRange()
        {
            // Skips order 0. Example: orders 0–50 give "1-50". Throws when no order above 0
            // exists.
            return string.Format("{0}-{1}", DataCollection.First(x => x.IndexHarmonic > 0).IndexHarmonic, DataCollection.Last().IndexHarmonic);
        }
        #endregion
        /// <summary>
        /// Retorna uma cópia da coluna DataCollection, excluindo as ordens ocultas. Esse metodo e tipicamente usado no update do grafico.
        /// </summary>
        /// <returns></returns>
        internal Collection<HarmonicLevel> GetVisibleDataCollection()
        {
            // The collection is new, but it holds the same HarmonicLevel objects.
            return DataCollection.Where(x => x.IsVisible).ToObservableCollection();
        }
        #endregion

        #region DATA MANIPULATING
        /// <summary>
        /// Cria o headaer de harmônicos para Data collection.
        /// </summary>
        /// <param name="Type"></param>
        public void CreateHeaders(HarmonicType Type)
        {
            CurrentType = Type;
            Quantities.Clear();
            switch (CurrentType)
            {
                case HarmonicType.Current:
                    Quantities.Add("IA", 0);
                    Quantities.Add("IB", 1);
                    Quantities.Add("IC", 2);
                    break;
                case HarmonicType.Voltage:
                    Quantities.Add("VA", 0);
                    Quantities.Add("VB", 1);
                    Quantities.Add("VC", 2);
                    break;
                // Any other type returns with Quantities empty, and GetHeaders is not called.
                default:
                    return;
            }
            GetHeaders(CurrentType);
        }

        #region Movimentação no tempo
        /// <summary>
        /// Informa se existe algum record no futuro em relação ao record atual.
        /// </summary>
        /// <returns></returns>
        public bool CanAdvance()
        {
            return CurrentDate < LastRecord;
        }
        /// <summary>
        /// Informa se existe algum record no passado em relação ao record atual.
        /// </summary>
        /// <returns></returns>
        public bool CanRecede()
        {
            return CurrentDate > FirstRecord;
        }
        #endregion
        /// <summary>
        /// Informa o maior valor do canal A na lista de ordens. 
        /// Serve para indicar a amplitude do sinal durante o intervalo. 
        /// </summary>
        /// <returns></returns>
        internal double MaxChannelA()
        {
            // Throws when DataCollection is empty.
            return DataCollection.Select(x => x.ChannelA).Max();
        }
        /// <summary>
        /// Retorna o conjunto de quantidades registradas para o tipo de harmonico atualmente selecionado.
        /// </summary>
        /// <returns></returns>
        internal List<string> GetQuantities()
        {
            List<string> list = Quantities.Select(x => x.Key).ToList();
            int i_N = Headers.GetLength(0);
            for (int i_C = 0; i_C < 3; i_C++)
            {
                bool found = false;
                // A column (0 = A, 1 = B, 2 = C) with no header in any row gets null in its slot.
                // This assumes three quantities and at least three columns.
                for (int i_H = 0; !found && i_H < i_N; i_H++)
                {
                    if (Headers[i_H, i_C] != null)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    list[i_C] = null;
                }
            }
            return list;
        }
        /// <summary>
        /// Valida a expressao de entrada, interpretando os valores contidos na mesma como uma coleção de inteiros, respeitando sequencias.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        internal List<int> StringRangeToInt(string range)
        {
            List<int> newValues = Utils.SelectRange(range);

            if (newValues != null)
            {
                // Out-of-range orders are dropped. Example: [2, 5, 99] with orders up to 50 keeps
                // [2, 5], min 2, max 5. When nothing remains, state is left untouched and null is
                // returned.
                newValues = newValues.Where(x => IsOrderValid(x)).ToList();
                if (newValues.Count > 0)
                {
                    CurrentMaxValue = newValues.Max();
                    CurrentMinValue = newValues.Min();
                    SetOrders(newValues);
                    return newValues;
                }
            }

            return null;
        }
        /// <summary>
        /// Avança no tempo até o record referente ao destino. 
        /// </summary>
        /// <param name="destination"></param>
        internal void AdvanceInTime(DateTime destination)
        {
            //INTENCIONAL. Verifica se o Current Date mudou, caso mude, exec.
            if (destination != CurrentDate)
            {
                IEnumerable<DateTime> records = Observation.Records.Select(x => x.TimeStamp);
                if (records.Contains(destination))
                {
                    CurrentDate = destination;
                }
                else
                {
                    float intervalo = Observation.LogInterval;
                    int nominalFrequency = GetNominalFrequency();
                    float timeMultiplier = nominalFrequency * 0.85f;
                    int indexOffset = nominalFrequency == 60 ? 12 : 10;
                    // Example at 60 Hz: the multiplier is 51, delta is 1/51 ≈ 0.020 s and
                    // minVariation is 12/51 ≈ 0.235 s. A 1 s log interval gives maxVariation ≈
                    // 0.980 s. At 50 Hz the multiplier is 42.5 and minVariation is 10/42.5, also ≈
                    // 0.235 s.
                    TimeSpan maxVariation = TimeSpan.FromSeconds(intervalo - 1 / (timeMultiplier));
                    TimeSpan minVariation = TimeSpan.FromSeconds(indexOffset / timeMultiplier);
                    TimeSpan delta = TimeSpan.FromSeconds(1 / timeMultiplier);
                    bool isShortInterval = intervalo < 1;


                    // When destination is not an exact record, its position relative to
                    // CurrentDate picks the search direction. Forward takes the first record in
                    // the tolerance window, backward the last. With intervals below 60.1 s the
                    // window is ±maxVariation and must lie strictly past CurrentDate. No match, or
                    // no room to move, yields default(DateTime), which leaves CurrentDate
                    // unchanged.
                    DateTime nextDate = (isShortInterval ? destination > CurrentDate - delta : destination > CurrentDate - minVariation) ?
                                        (CanAdvance() ? (intervalo < 60.1 ? records.FirstOrDefault(x => x >= destination - maxVariation && x <= destination + maxVariation && x > CurrentDate) : records.FirstOrDefault(x => x >= destination - minVariation && x <= destination + minVariation)) : new DateTime()) :
                                        (CanRecede() ? (intervalo < 60.1 ? records.LastOrDefault(x => x >= destination - maxVariation && x <= destination + maxVariation && x < CurrentDate) : records.LastOrDefault(x => x >= destination - minVariation && x <= destination + minVariation)) : new DateTime());
                    if (nextDate != default(DateTime))
                    {
                        CurrentDate = nextDate;
                    }
                }
            }
        }
        /// <summary>
        /// Itera no registro de tempo, indo para uma determinada direção (Positiva ou Negativa).
        /// </summary>
        /// <param name="direction"></param>
        internal void AdvanceInTime(Direction direction)
        {
            int? locationInRecord = Observation.PositionInRecord(CurrentDate, null);
            if (locationInRecord != null)
            {
                // A header named "tsNow" must exist, otherwise First throws.
                Header tsNow = Observation.Headers.First(x => x.Name == "tsNow");
                // The step is one record position either way. At either end it equals the current
                // position and nothing moves.
                int step = direction == Direction.Positive && CanAdvance() ? (int)locationInRecord + 1 : ((direction == Direction.Negative && CanRecede()) ? (int)locationInRecord - 1 : (int)locationInRecord);
                if (step != (int)locationInRecord)
                {
                    AdvanceInTime(Convert.ToDateTime(Observation.GetObject(tsNow, step)));
                }
            }
        }
        #endregion

        #region Information Related Methods
        internal string GetAreaName()
        {
            return DataSource.AreaName;
        }
        /// <summary>
        /// Informa se os dados trazem o conteúdo com a Frequencia Fundamental.
        /// </summary>
        /// <returns></returns>
        internal bool HasFundamental()
        {
            return Observation.Headers.Exists(x => x.ChannelFrequency == tagchannelfrequency.ID_HARM_1);
        }
        internal int GetNominalFrequency()
        {
            var prodHeader = DataSource.GetProductAreaHeader(ProductHeaderType.NominalFreq);
            // Gives 50 only when the header exists and says 50 Hz; otherwise 60.
            return prodHeader != null && (DorroVik.Log.Quantities.Quantities.NominalFrequency)prodHeader.Data == DorroVik.Log.Quantities.Quantities.NominalFrequency._50Hertz ? 50 : 60;
        }
        #endregion
    }
}
