using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Properties;

namespace DorroVik.DataView.Tables
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Lógica da tabela de uma observação de um BLB: a tabela de dados (uma coluna por cabeçalho,
    /// na ordem das posições; uma linha por registro visível), os filtros de linhas, as
    /// descontinuidades e as exportações para texto.
    /// </summary>
    public class TableLogic
    {
        /// <summary>Intervalos (s) para os quais uma observação pode ser convertida, com seus nomes.</summary>
        private static readonly Dictionary<float, string> ConversionIntervals = new Dictionary<float, string>
        {
            { 0.2f, "200 ms" }, { 3f, "3 s" }, { 60f, "1 min" }, { 300f, "5 min" }, { 600f, "10 min" },
            { 900f, "15 min" }, { 3600f, "1 h" }, { 7200f, "2 h" }
        };

        private ObservationBase _currentObservation;
        private DataTable _table = new DataTable();
        private readonly List<DataRow> _discontinuityRows = new List<DataRow>();

        public TableLogic(SuperBlob source)
        {
            DataSource = source;
            _currentObservation = source.GetCurrentObservation();
            TableDiscontinuities = new List<TableDiscontinuity>();
        }

        public SuperBlob DataSource { get; private set; }

        public DataRowCollection Rows { get { return _table.Rows; } }

        public System.Data.DataView DefaultView { get { return _table.DefaultView; } }

        /// <summary>Saltos de tempo entre registros visíveis, na ordem das linhas.</summary>
        public List<TableDiscontinuity> TableDiscontinuities { get; private set; }

        public TableInfo Info
        {
            get
            {
                var obs = GetCurrentObservation();
                return new TableInfo
                {
                    FileName = DataSource.GetPath(),
                    AreaName = DataSource.AreaName,
                    AreaDescription = DataSource.Description,
                    Description = DataSource.Description,
                    EquipmentDescriptor = DataSource.EquipmentDescription?.Equipamento?.Name,
                    ObservationSize = obs.ObservationSize.ToString(),
                    RecordTotal = obs.Records.Count(x => x.IsVisible).ToString(),
                    Interval = obs.LogInterval.ToString(),
                    ObservationName = obs.ObservationType.ToString(),
                    SerialNumber = DataSource.SerialNumber,
                    FirstRegister = obs.FirstRegister,
                    LastRegister = obs.LastRegister
                };
            }
        }

        public ObservationBase GetCurrentObservation()
        {
            return _currentObservation;
        }

        public void SetCurrentObservation(ObservationBase obs)
        {
            _currentObservation = obs;
            DataSource.Select(obs.ObservationType);
        }

        public ObservationType GetObservationTypes()
        {
            return DataSource.AvailableObservations;
        }

        public Header GetHeaderByName(string name)
        {
            return _currentObservation.GetHeaderByName(name);
        }

        /// <summary>Conversor da célula de uma coluna: os números com as casas decimais escolhidas.</summary>
        public IValueConverter GetConverter(Header header)
        {
            return header.Type == typeof(float) ? new FloatConverter() : null;
        }

        /// <summary>
        /// Monta a tabela da observação corrente e procura suas descontinuidades.
        /// </summary>
        public void CreateTable()
        {
            var headers = _currentObservation.Headers.OrderBy(x => x.Position).ToList();
            var table = new DataTable(_currentObservation.ObservationType.ToString()) { CaseSensitive = true };
            foreach (Header header in headers)
                table.Columns.Add(header.Name, typeof(object));

            _table = table;
            FillRows();
        }

        /// <summary>
        /// (Re)preenche a tabela com os registros visíveis; a tabela mostrada continua a mesma.
        /// </summary>
        private void FillRows()
        {
            var headers = _currentObservation.Headers.OrderBy(x => x.Position).ToList();
            _table.BeginLoadData();
            _table.Rows.Clear();
            foreach (LogRecord record in _currentObservation.Records.Where(x => x.IsVisible))
                _table.Rows.Add(headers.Select(h => record.Data[h.PositionInRawData]).ToArray());
            _table.EndLoadData();

            _discontinuityRows.Clear();
            FindDiscontinuities(headers);
        }

        public void ClearTable()
        {
            _table.Clear();
            _discontinuityRows.Clear();
        }

        private void FindDiscontinuities(List<Header> headers)
        {
            TableDiscontinuities = new List<TableDiscontinuity>();
            var records = _currentObservation.Records.Where(x => x.IsVisible).ToList();
            int timeColumn = headers.FindIndex(x => x.Name == "tsNow");
            float interval = _currentObservation.LogInterval;
            if (timeColumn < 0 || interval <= 0)
                return;

            for (int i = 1; i < records.Count; i++)
            {
                DateTime expected = records[i - 1].TimeStamp.AddSeconds(interval);
                if (records[i].TimeStamp > expected)
                {
                    var rawData = new object[headers.Count];
                    rawData[timeColumn] = expected;
                    TableDiscontinuities.Add(new TableDiscontinuity(i, rawData));
                }
            }
        }

        /// <summary>
        /// Insere a linha de uma descontinuidade; seu RowError marca a linha para o estilo da tabela.
        /// </summary>
        public void AddDiscontinuity(int index, object[] rawData)
        {
            DataRow row = _table.NewRow();
            row.ItemArray = rawData;
            row.RowError = index.ToString();
            _table.Rows.InsertAt(row, index);
            _discontinuityRows.Add(row);
        }

        public void RemoveDiscontinuities()
        {
            foreach (DataRow row in _discontinuityRows)
                _table.Rows.Remove(row);
            _discontinuityRows.Clear();
        }

        /// <summary>
        /// Mostra só os registros válidos, ou todos. Retorna se algum registro mudou.
        /// </summary>
        public bool FilterLines(bool showOnlyValids)
        {
            return Filter(x => !showOnlyValids || x.IsValid);
        }

        /// <summary>
        /// Mostra só os registros entre as duas datas. Retorna se algum registro mudou.
        /// </summary>
        public bool FilterLines(DateTime dtBegin, DateTime dtEnd)
        {
            return Filter(x => x.TimeStamp >= dtBegin && x.TimeStamp <= dtEnd);
        }

        private bool Filter(Func<LogRecord, bool> visible)
        {
            bool modified = false;
            foreach (LogRecord record in _currentObservation.Records)
            {
                bool show = visible(record);
                if (record.IsVisible != show)
                {
                    record.IsVisible = show;
                    modified = true;
                }
            }

            if (modified)
                FillRows();
            return modified;
        }

        /// <summary>
        /// Intervalos para os quais a observação pode ser convertida: múltiplos do intervalo
        /// original, diferentes do atual.
        /// </summary>
        public Dictionary<float, string> GetPossibleConversions()
        {
            var obs = _currentObservation;
            float first = obs.FirstLogInterval > 0 ? obs.FirstLogInterval : obs.LogInterval;
            if (first <= 0)
                return new Dictionary<float, string>();

            return ConversionIntervals
                .Where(x => x.Key >= first && x.Key != obs.LogInterval && (decimal)x.Key % (decimal)first == 0)
                .ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// O exportador do modo de exportação escolhido nas preferências.
        /// </summary>
        private TextExportModeAny GetExporter(char separator)
        {
            switch (Settings.Default.TXTExportMode)
            {
                case 2: return new TextExportModeTwo(this, separator);
                case 3: return new TextExportModeThree(this, separator);
                case 4: return new TextExportModeFour(this, separator);
                case 5: return new TextExportModeFive(this, separator);
                case 6: return new TextExportModeSix(this, separator);
                case 7: return new TextExportModeSeven(this, separator);
                case 8: return new TextExportModeEight(this, separator);
                case 9: return new TextExportModeNine(this, separator);
                default: return new TextExportModeAny(this, separator);
            }
        }

        /// <summary>Separador do CSV; 't' é o código da tabulação e 'e' o do espaço.</summary>
        private static char CsvSeparator
        {
            get { return Settings.Default.CSVSeparador == 't' ? '\t' : Settings.Default.CSVSeparador == 'e' ? ' ' : Settings.Default.CSVSeparador; }
        }

        public string[] ExportTXT()
        {
            return GetExporter('\t').ExportToTxt();
        }

        public string[] ExportCSV()
        {
            return GetExporter(CsvSeparator).ExportToTxt();
        }

        public Task<string[]> ExportTXTAsync(Action<int> uiUpdate)
        {
            return ExportAsync('\t', uiUpdate);
        }

        public Task<string[]> ExportCSVAsync(Action<int> uiUpdate)
        {
            return ExportAsync(CsvSeparator, uiUpdate);
        }

        private Task<string[]> ExportAsync(char separator, Action<int> uiUpdate)
        {
            var exporter = GetExporter(separator);
            exporter.Progress = uiUpdate;
            return Task.Run(() => exporter.ExportToTxt());
        }
    }

    /// <summary>
    /// Salto de tempo na tabela: a linha antes da qual ele fica e a linha que o mostra.
    /// </summary>
    public class TableDiscontinuity
    {
        public TableDiscontinuity(int index, object[] rawData)
        {
            Index = index;
            RawData = rawData;
        }

        public int Index { get; private set; }

        public object[] RawData { get; private set; }
    }
}
