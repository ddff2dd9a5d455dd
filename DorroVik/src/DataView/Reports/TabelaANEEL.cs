using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// A table of the voltage limits of the conformity report (csv\TabANEEL_pt.csv, one table a line): adequate,
    /// precarious below and above, and critical ranges around the nominal voltage, in volts or in percent of it.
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

        /// <summary>
        /// The tables of csv\TabANEEL_pt.csv beside the program, one a line of 12 ';'-separated fields in the order
        /// of the properties; numbers and booleans in the current culture.
        /// </summary>
        public static List<TabelaANEEL> LoadTables()
        {
            return File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "csv", "TabANEEL_pt.csv"))
                .Select(line => line.Split(';'))
                .Select(values => new TabelaANEEL
                {
                    Index = int.Parse(values[0]),
                    Name = values[1],
                    TensaoNominal = float.Parse(values[2]),
                    LimAdequadoInf = float.Parse(values[3]),
                    LimAdequadoSup = float.Parse(values[4]),
                    LimPrecarioBaixoInf = float.Parse(values[5]),
                    LimPrecarioBaixoSup = float.Parse(values[6]),
                    LimPrecarioAltoInf = float.Parse(values[7]),
                    LimPrecarioAltoSup = float.Parse(values[8]),
                    LimCriticoInf = float.Parse(values[9]),
                    LimCriticoSup = float.Parse(values[10]),
                    IsPercentualValue = bool.Parse(values[11])
                })
                .ToList();
        }

        /// <summary>The table of that Index in the file; null when there is none.</summary>
        public static TabelaANEEL RetrieveSelectedTable(int index)
        {
            return LoadTables().FirstOrDefault(table => table.Index == index);
        }
    }
}
