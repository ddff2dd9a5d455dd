/*
 * Holds the export settings that the XML exporters use for file names, the output folder and the
 * default parameters. All values are set once through the constructor and are read-only
 * afterwards.
 */
using System;
using QEE761;

namespace DorroVik.Applications{
    public class XMLFileExportInfo{
        public string CompanyName { get; private set; }
        public string InstallationCode { get; private set; }
        public string SetCode { get; private set; }
        public string Path { get; private set; }
        public string CompanyCode { get; private set; }
        public bool ValidRegExport { get; private set; }
        public TipoDeMedicao MeasureType { get; private set; }

        public XMLFileExportInfo(string companyName, string installationCode, string setCode, string path,
                                 string companyCode, bool validRegExport, TipoDeMedicao measureType){
            // The five string settings must not be null, empty or whitespace, or construction
            // fails with FormatException. validRegExport and measureType are stored without any
            // check.
            if (string.IsNullOrWhiteSpace(companyName) || string.IsNullOrWhiteSpace(installationCode) ||
                string.IsNullOrWhiteSpace(setCode) || string.IsNullOrWhiteSpace(path) ||
                string.IsNullOrWhiteSpace(companyCode))
                throw new FormatException("Invalid names");

            CompanyName = companyName;
            InstallationCode = installationCode;
            SetCode = setCode;
            Path = path;
            CompanyCode = companyCode;
            MeasureType = measureType;
            ValidRegExport = validRegExport;
        }
    }
}
