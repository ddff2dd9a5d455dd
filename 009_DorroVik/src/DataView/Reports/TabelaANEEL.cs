using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// One PRODIST voltage table: the nominal voltage and the limits of the adequate, precarious
    /// and critical ranges, in volts or, with IsPercentualValue, in percent of the nominal voltage.
    /// The tables are the lines of csv\TabANEEL_pt.csv beside the program.
    /// </summary>
    public class TabelaANEEL
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public float TensaoNominal { get; set; }
        public float LimAdequadoInf { get; set; }
        public float LimAdequadoSup { get; set; }
        public float LimPrecarioBaixoInf { get; set; }
        public float LimPrecarioBaixoSup { get; set; }
        public float LimPrecarioAltoInf { get; set; }
        public float LimPrecarioAltoSup { get; set; }
        public float LimCriticoInf { get; set; }
        public float LimCriticoSup { get; set; }
        public bool IsPercentualValue { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The table whose Index is index; an index that no line holds throws
        /// InvalidOperationException.
        /// </summary>
        public static TabelaANEEL RetrieveSelectedTable(int index)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "csv", "TabANEEL_pt.csv");
            return File.ReadAllLines(path).Where(x => x.Trim().Length > 0).Select(Parse).First(x => x.Index == index);
        }

        private static TabelaANEEL Parse(string line)
        {
            var values = line.Split(';');
            Func<int, float> number = i => float.Parse(values[i], CultureInfo.InvariantCulture);
            return new TabelaANEEL
            {
                Index = int.Parse(values[0], CultureInfo.InvariantCulture),
                Name = values[1],
                TensaoNominal = number(2),
                LimAdequadoInf = number(3),
                LimAdequadoSup = number(4),
                LimPrecarioBaixoInf = number(5),
                LimPrecarioBaixoSup = number(6),
                LimPrecarioAltoInf = number(7),
                LimPrecarioAltoSup = number(8),
                LimCriticoInf = number(9),
                LimCriticoSup = number(10),
                IsPercentualValue = bool.Parse(values[11])
            };
        }
    }
}
