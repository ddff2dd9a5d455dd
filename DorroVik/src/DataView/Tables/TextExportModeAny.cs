using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using DorroVik.Data;
using DorroVik.Log.Quantities;
using DorroVik.tools.applications;
using Properties = DorroVik.Properties;

namespace DorroVik.DataView.Tables
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Exportação de uma tabela para texto: as colunas visíveis, na ordem das posições, com os
    /// rótulos como títulos. Os formatos numerados herdam dela e trocam o que lhes é próprio.
    /// </summary>
    public class TextExportModeAny
    {
        public TextExportModeAny(TableLogic logic, char separator)
        {
            Logic = logic;
            SeparatorTXT = separator;
            CurrentObservation = logic.GetCurrentObservation();
            Rows = new List<string>();
            HeaderRow = new StringBuilder();
            Indices = new List<int>();
        }

        /// <summary>Lógica da tabela exportada; a fonte de dados é Logic.DataSource.</summary>
        protected TableLogic Logic { get; private set; }

        /// <summary>Linhas do texto exportado, na ordem em que são escritas.</summary>
        protected List<string> Rows { get; private set; }

        /// <summary>Linha dos títulos das colunas.</summary>
        protected StringBuilder HeaderRow { get; private set; }

        /// <summary>Posições, na linha da tabela, das colunas exportadas, na ordem dos títulos.</summary>
        protected List<int> Indices { get; private set; }

        protected char SeparatorTXT { get; set; }

        protected ObservationBase CurrentObservation { get; set; }

        /// <summary>Recebe o andamento da exportação, de 0 a 100, quando atribuído.</summary>
        public Action<int> Progress { get; set; }

        protected string SerialNumber
        {
            get { return Logic.DataSource.ExtendedSerialNumber ?? Logic.DataSource.SerialNumber.ToString(); }
        }

        /// <summary>Relação do TP, ou null sem o cabeçalho.</summary>
        protected string RTP
        {
            get { return Logic.DataSource.GetProductAreaHeader(ProductHeaderType.PTRatio)?.Data?.ToString(); }
        }

        /// <summary>Relação do TC, ou null sem o cabeçalho.</summary>
        protected string RTC
        {
            get { return Logic.DataSource.GetProductAreaHeader(ProductHeaderType.CTRatio)?.Data?.ToString(); }
        }

        /// <summary>Tipo de ligação localizado, ou null sem o cabeçalho.</summary>
        protected string ConnectionType
        {
            get
            {
                var sysConn = GetSysConn();
                return sysConn == null ? null : StringEnum.GetStringValue(sysConn.Value);
            }
        }

        protected Quantities.SysConn? GetSysConn()
        {
            return Logic.DataSource.GetSysConn();
        }

        /// <summary>
        /// Exporta as colunas visíveis da observação corrente.
        /// </summary>
        public virtual string[] ExportToTxt()
        {
            var headers = CurrentObservation.Headers.Where(x => x.IsVisible).OrderBy(x => x.Position).ToList();
            Rows.Add(GetHeaderRow(headers, new Dictionary<string, string>(), SeparatorTXT));

            int count = Logic.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                Rows.Add(GetRow(Logic.Rows[i], headers, Indices));
                Progress?.Invoke((i + 1) * 100 / count);
            }

            return Rows.ToArray();
        }

        /// <summary>
        /// Escreve os títulos das colunas (o nome dado em format, ou o rótulo) e guarda a posição
        /// de cada uma em Indices.
        /// </summary>
        protected string GetHeaderRow(IEnumerable<Header> headers, Dictionary<string, string> format, char separator)
        {
            foreach (Header header in headers)
            {
                Indices.Add(header.Position);
                AppendWithSeparator(HeaderRow, format.ContainsKey(header.Name) ? format[header.Name] : header.Label, separator);
            }

            return HeaderRow.ToString();
        }

        /// <summary>
        /// Escreve uma linha da tabela com as colunas dadas, lidas nas posições de indices (ou na
        /// ordem das colunas, com useAllColumns).
        /// </summary>
        protected virtual string GetRow(DataRow dataRow, IEnumerable<Header> visibleAndOrderedHeaders, List<int> indices, bool useAllColumns = false)
        {
            StringBuilder rowBuilder = new StringBuilder();
            for (int i = 0, n = visibleAndOrderedHeaders.Count(); i < n; i++)
            {
                int index = useAllColumns ? i : indices[i];
                AppendWithSeparator(rowBuilder, DataToString(dataRow.ItemArray[index], index), SeparatorTXT);
            }

            return rowBuilder.ToString();
        }

        /// <summary>
        /// Texto de um valor da tabela: datas, números e enumerações pelo formato de exportação.
        /// </summary>
        protected string DataToString(object data, int? index = null)
        {
            if (data == null || data is DBNull)
                return string.Empty;
            if (data is DateTime)
                return DateTimeToString((DateTime)data, index);
            if (data is float)
                return FormatFloat((float)data);
            if (data is double)
                return FormatFloat((float)(double)data);
            if (data is Utils.EnumObject)
                return EnumObjectToString((Utils.EnumObject)data);
            return data.ToString();
        }

        protected virtual string DateTimeToString(DateTime timestamp, int? index = null)
        {
            return timestamp.ToString("dd/MM/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        protected virtual string EnumObjectToString(Utils.EnumObject enumObj)
        {
            return enumObj.ToString();
        }

        /// <summary>
        /// Número com as casas decimais e o separador decimal da exportação.
        /// </summary>
        protected string FormatFloat(float value)
        {
            return value.ToString("F" + Properties.Settings.Default.NumCasasDecimaisExport, CultureInfo.InvariantCulture)
                .Replace('.', Properties.Settings.Default.CSVDecimal);
        }

        /// <summary>Intervalo em segundos no formato hh:mm:ss:ff.</summary>
        protected string FormatTimeSpan(float seconds)
        {
            return SecondsToTimeSpan(seconds).ToString(@"hh\:mm\:ss\:ff");
        }

        protected static TimeSpan SecondsToTimeSpan(float seconds)
        {
            return TimeSpan.FromMilliseconds(Math.Round(seconds * 1000.0));
        }

        /// <summary>O nome do cabeçalho, se a observação o tiver, ou o nome alternativo.</summary>
        protected string GetHeader(ObservationBase observation, string name, string alternative)
        {
            return observation.HasHeader(name, true) ? name : alternative;
        }

        /// <summary>
        /// Aplica calculation aos valores de uma coluna; o valor padrão de T se ela não existir.
        /// </summary>
        protected T Calculate<T>(ObservationBase observation, string headerName, Func<IEnumerable<T>, T> calculation)
        {
            Header header = observation.GetHeaderByName(headerName);
            if (header == null)
                return default(T);

            return calculation(observation.Records.Where(x => x.IsVisible).Select(x => x.Data[header.PositionInRawData]).OfType<T>());
        }

        protected static void AppendWithSeparator(StringBuilder builder, string value, char separator)
        {
            TableExport.AppendWithSeparator(builder, value, separator);
        }
    }
}
