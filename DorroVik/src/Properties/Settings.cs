using System;
using System.Configuration;

// The program's application settings: each entry that the program reads or writes, with the
// default that its callers imply. They are kept per user, in the user.config file of the program.
namespace DorroVik.Properties
{
    /// <summary>General preferences of the program, its quick connection and its exports.</summary>
    public sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

        public static Settings Default => defaultInstance;

        [UserScopedSetting, DefaultSettingValue("1")]
        public int AddressQuick { get { return (int)this["AddressQuick"]; } set { this["AddressQuick"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AlternateRowColor { get { return (bool)this["AlternateRowColor"]; } set { this["AlternateRowColor"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string AnsweredFeedbackQuestions { get { return (string)this["AnsweredFeedbackQuestions"]; } set { this["AnsweredFeedbackQuestions"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool AutomaticAutoFit { get { return (bool)this["AutomaticAutoFit"]; } set { this["AutomaticAutoFit"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int BaudRateQuick { get { return (int)this["BaudRateQuick"]; } set { this["BaudRateQuick"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CC { get { return (string)this["CC"]; } set { this["CC"] = value; } }

        [UserScopedSetting, DefaultSettingValue(",")]
        public char CSVDecimal { get { return (char)this["CSVDecimal"]; } set { this["CSVDecimal"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CSVInsertHeader { get { return (bool)this["CSVInsertHeader"]; } set { this["CSVInsertHeader"] = value; } }

        [UserScopedSetting, DefaultSettingValue(";")]
        public char CSVSeparador { get { return (char)this["CSVSeparador"]; } set { this["CSVSeparador"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CSVSeparateTSNow { get { return (bool)this["CSVSeparateTSNow"]; } set { this["CSVSeparateTSNow"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CasasIlimitadas { get { return (bool)this["CasasIlimitadas"]; } set { this["CasasIlimitadas"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ColumnFilterShowDescription { get { return (bool)this["ColumnFilterShowDescription"]; } set { this["ColumnFilterShowDescription"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigCicloaCiclo { get { return (bool)this["ConfigCicloaCiclo"]; } set { this["ConfigCicloaCiclo"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigDemanda { get { return (bool)this["ConfigDemanda"]; } set { this["ConfigDemanda"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigDisturbioCorrente { get { return (bool)this["ConfigDisturbioCorrente"]; } set { this["ConfigDisturbioCorrente"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigDisturbioTensao { get { return (bool)this["ConfigDisturbioTensao"]; } set { this["ConfigDisturbioTensao"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigFlutuacaoTensao { get { return (bool)this["ConfigFlutuacaoTensao"]; } set { this["ConfigFlutuacaoTensao"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigHarmonicos { get { return (bool)this["ConfigHarmonicos"]; } set { this["ConfigHarmonicos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigInterharmonicos { get { return (bool)this["ConfigInterharmonicos"]; } set { this["ConfigInterharmonicos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigMedidas { get { return (bool)this["ConfigMedidas"]; } set { this["ConfigMedidas"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConfigOscilografia { get { return (bool)this["ConfigOscilografia"]; } set { this["ConfigOscilografia"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool Confirm { get { return (bool)this["Confirm"]; } set { this["Confirm"] = value; } }

        [UserScopedSetting, DefaultSettingValue("00:00:00")]
        public TimeSpan CorrecaoFuso { get { return (TimeSpan)this["CorrecaoFuso"]; } set { this["CorrecaoFuso"] = value; } }

        [UserScopedSetting, DefaultSettingValue("pack://application:,,,/img/theme/watermark.png")]
        public string CustomReportImageHeader { get { return (string)this["CustomReportImageHeader"]; } set { this["CustomReportImageHeader"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DK { get { return (string)this["DK"]; } set { this["DK"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int DS { get { return (int)this["DS"]; } set { this["DS"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DefaultWatermark { get { return (bool)this["DefaultWatermark"]; } set { this["DefaultWatermark"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DisplayRanges { get { return (bool)this["DisplayRanges"]; } set { this["DisplayRanges"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DownloadCompatibilityMode { get { return (bool)this["DownloadCompatibilityMode"]; } set { this["DownloadCompatibilityMode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnableEnergyFareValues { get { return (bool)this["EnableEnergyFareValues"]; } set { this["EnableEnergyFareValues"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool EnablePFGeneration { get { return (bool)this["EnablePFGeneration"]; } set { this["EnablePFGeneration"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public float EnergyConsuptionFareFP { get { return (float)this["EnergyConsuptionFareFP"]; } set { this["EnergyConsuptionFareFP"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public float EnergyConsuptionFareP { get { return (float)this["EnergyConsuptionFareP"]; } set { this["EnergyConsuptionFareP"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public float EnergyDemandFareFP { get { return (float)this["EnergyDemandFareFP"]; } set { this["EnergyDemandFareFP"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public float EnergyDemandFareP { get { return (float)this["EnergyDemandFareP"]; } set { this["EnergyDemandFareP"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0.92")]
        public double FPcapacitivo { get { return (double)this["FPcapacitivo"]; } set { this["FPcapacitivo"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0.92")]
        public double FPindutivo { get { return (double)this["FPindutivo"]; } set { this["FPindutivo"] = value; } }

        /// <summary>Host of the FarSight relay server (sharing and remote support of a meter's front panel).</summary>
        [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string FarSightRelayAddress { get { return (string)this["FarSightRelayAddress"]; } set { this["FarSightRelayAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("8-N-1")]
        public string FormatQuick { get { return (string)this["FormatQuick"]; } set { this["FormatQuick"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int FrequencyUpdate { get { return (int)this["FrequencyUpdate"]; } set { this["FrequencyUpdate"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int HarmonicType { get { return (int)this["HarmonicType"]; } set { this["HarmonicType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int HistogramAxisPreference { get { return (int)this["HistogramAxisPreference"]; } set { this["HistogramAxisPreference"] = value; } }

        [UserScopedSetting, DefaultSettingValue("default")]
        public string Idioma { get { return (string)this["Idioma"]; } set { this["Idioma"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLoginDataSaved { get { return (bool)this["IsLoginDataSaved"]; } set { this["IsLoginDataSaved"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int IsProjectMode { get { return (int)this["IsProjectMode"]; } set { this["IsProjectMode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsQuickProject { get { return (bool)this["IsQuickProject"]; } set { this["IsQuickProject"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsSyncClock { get { return (bool)this["IsSyncClock"]; } set { this["IsSyncClock"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsTurboLogChecked { get { return (bool)this["IsTurboLogChecked"]; } set { this["IsTurboLogChecked"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2000-01-01T00:00:00")]
        public DateTime LastNewsFeedCheck { get { return (DateTime)this["LastNewsFeedCheck"]; } set { this["LastNewsFeedCheck"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int LastPrefTab { get { return (int)this["LastPrefTab"]; } set { this["LastPrefTab"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2000-01-01T00:00:00")]
        public DateTime LastTimeChecked { get { return (DateTime)this["LastTimeChecked"]; } set { this["LastTimeChecked"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1")]
        public int LineChartType { get { return (int)this["LineChartType"]; } set { this["LineChartType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LoginUserName { get { return (string)this["LoginUserName"]; } set { this["LoginUserName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string NS { get { return (string)this["NS"]; } set { this["NS"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool NeedSettingsUpgrade { get { return (bool)this["NeedSettingsUpgrade"]; } set { this["NeedSettingsUpgrade"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2")]
        public int NumCasasDecimais { get { return (int)this["NumCasasDecimais"]; } set { this["NumCasasDecimais"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2")]
        public int NumCasasDecimaisExport { get { return (int)this["NumCasasDecimaisExport"]; } set { this["NumCasasDecimaisExport"] = value; } }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int NumHarmonicos { get { return (int)this["NumHarmonicos"]; } set { this["NumHarmonicos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OpenChart { get { return (bool)this["OpenChart"]; } set { this["OpenChart"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OpenReport { get { return (bool)this["OpenReport"]; } set { this["OpenReport"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool OpenTable { get { return (bool)this["OpenTable"]; } set { this["OpenTable"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public long PVMeterConnectionString { get { return (long)this["PVMeterConnectionString"]; } set { this["PVMeterConnectionString"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PrimaryActiveQuantities { get { return (string)this["PrimaryActiveQuantities"]; } set { this["PrimaryActiveQuantities"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyAddress { get { return (string)this["ProxyAddress"]; } set { this["ProxyAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyPass { get { return (string)this["ProxyPass"]; } set { this["ProxyPass"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int ProxyPort { get { return (int)this["ProxyPort"]; } set { this["ProxyPort"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ProxyUseSystemCredentials { get { return (bool)this["ProxyUseSystemCredentials"]; } set { this["ProxyUseSystemCredentials"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProxyUser { get { return (string)this["ProxyUser"]; } set { this["ProxyUser"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Q2 { get { return (string)this["Q2"]; } set { this["Q2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string QuickConnectOptiPassword { get { return (string)this["QuickConnectOptiPassword"]; } set { this["QuickConnectOptiPassword"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string QuickConnectOptiUser { get { return (string)this["QuickConnectOptiUser"]; } set { this["QuickConnectOptiUser"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string QuickConnectionAddrIP { get { return (string)this["QuickConnectionAddrIP"]; } set { this["QuickConnectionAddrIP"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string QuickConnectionSSHIP { get { return (string)this["QuickConnectionSSHIP"]; } set { this["QuickConnectionSSHIP"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int QuickConnectionSerialNumber { get { return (int)this["QuickConnectionSerialNumber"]; } set { this["QuickConnectionSerialNumber"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string QuickConnectionServerAddress { get { return (string)this["QuickConnectionServerAddress"]; } set { this["QuickConnectionServerAddress"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int QuickConnectionServerPort { get { return (int)this["QuickConnectionServerPort"]; } set { this["QuickConnectionServerPort"] = value; } }

        [UserScopedSetting, DefaultSettingValue("502")]
        public int QuickConnectionTCPPort { get { return (int)this["QuickConnectionTCPPort"]; } set { this["QuickConnectionTCPPort"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string R { get { return (string)this["R"]; } set { this["R"] = value; } }

        [UserScopedSetting, DefaultSettingValue("pack://application:,,,/img/theme/watermark.png")]
        public string ReportImageHeader { get { return (string)this["ReportImageHeader"]; } set { this["ReportImageHeader"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SecondaryActiveQuantities { get { return (string)this["SecondaryActiveQuantities"]; } set { this["SecondaryActiveQuantities"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectFirstColumn { get { return (string)this["SelectFirstColumn"]; } set { this["SelectFirstColumn"] = value; } }

        [UserScopedSetting, DefaultSettingValue("ModbusRTU")]
        public PnPAL.Protocol.Protocols SelectedProtocol { get { return (PnPAL.Protocol.Protocols)this["SelectedProtocol"]; } set { this["SelectedProtocol"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelectedGroupID { get { return (string)this["SelectedGroupID"]; } set { this["SelectedGroupID"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SeparateReports { get { return (bool)this["SeparateReports"]; } set { this["SeparateReports"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SerialPortOptiQuick { get { return (string)this["SerialPortOptiQuick"]; } set { this["SerialPortOptiQuick"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SerialPortQuick { get { return (string)this["SerialPortQuick"]; } set { this["SerialPortQuick"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int SerialPortQuickID { get { return (int)this["SerialPortQuickID"]; } set { this["SerialPortQuickID"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowEnergyAndDemandChartsOnDigestReport { get { return (bool)this["ShowEnergyAndDemandChartsOnDigestReport"]; } set { this["ShowEnergyAndDemandChartsOnDigestReport"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowPowerChartsOnDigestReport { get { return (bool)this["ShowPowerChartsOnDigestReport"]; } set { this["ShowPowerChartsOnDigestReport"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowTHDChartsOnDigestReport { get { return (bool)this["ShowTHDChartsOnDigestReport"]; } set { this["ShowTHDChartsOnDigestReport"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowVoltageChartsOnDigestReport { get { return (bool)this["ShowVoltageChartsOnDigestReport"]; } set { this["ShowVoltageChartsOnDigestReport"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TXTExportMode { get { return (int)this["TXTExportMode"]; } set { this["TXTExportMode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TXTExportUseAllColumns { get { return (bool)this["TXTExportUseAllColumns"]; } set { this["TXTExportUseAllColumns"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TXTExportUseStandardNames { get { return (bool)this["TXTExportUseStandardNames"]; } set { this["TXTExportUseStandardNames"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1000")]
        public int TimeoutQuick { get { return (int)this["TimeoutQuick"]; } set { this["TimeoutQuick"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TipoGrafico { get { return (int)this["TipoGrafico"]; } set { this["TipoGrafico"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TipoRelatorio { get { return (int)this["TipoRelatorio"]; } set { this["TipoRelatorio"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TipoTabela { get { return (int)this["TipoTabela"]; } set { this["TipoTabela"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TxtExport3CompanyName { get { return (string)this["TxtExport3CompanyName"]; } set { this["TxtExport3CompanyName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TxtExport3Identification { get { return (string)this["TxtExport3Identification"]; } set { this["TxtExport3Identification"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string U { get { return (string)this["U"]; } set { this["U"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseWatermark { get { return (bool)this["UseWatermark"]; } set { this["UseWatermark"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string VK { get { return (string)this["VK"]; } set { this["VK"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WeatherCity { get { return (string)this["WeatherCity"]; } set { this["WeatherCity"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WeatherCountry { get { return (string)this["WeatherCountry"]; } set { this["WeatherCountry"] = value; } }

        [UserScopedSetting, DefaultSettingValue("C")]
        public char WeatherDegreeType { get { return (char)this["WeatherDegreeType"]; } set { this["WeatherDegreeType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WeatherFullName { get { return (string)this["WeatherFullName"]; } set { this["WeatherFullName"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double WeatherLatitude { get { return (double)this["WeatherLatitude"]; } set { this["WeatherLatitude"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WeatherLocationCode { get { return (string)this["WeatherLocationCode"]; } set { this["WeatherLocationCode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double WeatherLongitude { get { return (double)this["WeatherLongitude"]; } set { this["WeatherLongitude"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string WeatherState { get { return (string)this["WeatherState"]; } set { this["WeatherState"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int WeatherZipCode { get { return (int)this["WeatherZipCode"]; } set { this["WeatherZipCode"] = value; } }

        // The program's own widgets (WidgetDescriptor), each placed in the first free spot (0:0), until the user moves or closes them.
        [UserScopedSetting, DefaultSettingValue("C:0:0:WidgetWeather;C:0:0:WidgetNewsFeed;C:0:0:WidgetUserFeedback")]
        public string WidgetPosition { get { return (string)this["WidgetPosition"]; } set { this["WidgetPosition"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigCicloaCiclo { get { return (string)this["XMLConfigCicloaCiclo"]; } set { this["XMLConfigCicloaCiclo"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigDemanda { get { return (string)this["XMLConfigDemanda"]; } set { this["XMLConfigDemanda"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigDisturbioCorrente { get { return (string)this["XMLConfigDisturbioCorrente"]; } set { this["XMLConfigDisturbioCorrente"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigDisturbioTensao { get { return (string)this["XMLConfigDisturbioTensao"]; } set { this["XMLConfigDisturbioTensao"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigFlutuacaoTensao { get { return (string)this["XMLConfigFlutuacaoTensao"]; } set { this["XMLConfigFlutuacaoTensao"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigHarmonicos { get { return (string)this["XMLConfigHarmonicos"]; } set { this["XMLConfigHarmonicos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigInterharmonicos { get { return (string)this["XMLConfigInterharmonicos"]; } set { this["XMLConfigInterharmonicos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigMedidas { get { return (string)this["XMLConfigMedidas"]; } set { this["XMLConfigMedidas"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string XMLConfigOscilografia { get { return (string)this["XMLConfigOscilografia"]; } set { this["XMLConfigOscilografia"] = value; } }
    }

    /// <summary>Preferences of the power quality reports (voltage conformity, disturbances, harmonics).</summary>
    public sealed partial class Aneel : ApplicationSettingsBase
    {
        private static Aneel defaultInstance = ((Aneel)(Synchronized(new Aneel())));

        public static Aneel Default => defaultInstance;

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ANEEL1008Records { get { return (bool)this["ANEEL1008Records"]; } set { this["ANEEL1008Records"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ANEEL1008RecordsDate { get { return (bool)this["ANEEL1008RecordsDate"]; } set { this["ANEEL1008RecordsDate"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2000-01-01T00:00:00")]
        public DateTime ANEEL1008Records_StartDate { get { return (DateTime)this["ANEEL1008Records_StartDate"]; } set { this["ANEEL1008Records_StartDate"] = value; } }

        [UserScopedSetting, DefaultSettingValue("105")]
        public double AdequateMaximum { get { return (double)this["AdequateMaximum"]; } set { this["AdequateMaximum"] = value; } }

        [UserScopedSetting, DefaultSettingValue("92")]
        public double AdequateMinimum { get { return (double)this["AdequateMinimum"]; } set { this["AdequateMinimum"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AggregateByPhase { get { return (bool)this["AggregateByPhase"]; } set { this["AggregateByPhase"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AggregateByTime { get { return (bool)this["AggregateByTime"]; } set { this["AggregateByTime"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AllowFilterEventRecords { get { return (bool)this["AllowFilterEventRecords"]; } set { this["AllowFilterEventRecords"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int ConfigureValuesMode { get { return (int)this["ConfigureValuesMode"]; } set { this["ConfigureValuesMode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1")]
        public int ConnectionMode { get { return (int)this["ConnectionMode"]; } set { this["ConnectionMode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConsiderarDisturbiosMaxTresMinutos { get { return (bool)this["ConsiderarDisturbiosMaxTresMinutos"]; } set { this["ConsiderarDisturbiosMaxTresMinutos"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0.5")]
        public float DRC { get { return (float)this["DRC"]; } set { this["DRC"] = value; } }

        [UserScopedSetting, DefaultSettingValue("3")]
        public float DRP { get { return (float)this["DRP"]; } set { this["DRP"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string DefaultTimeOfUse { get { return (string)this["DefaultTimeOfUse"]; } set { this["DefaultTimeOfUse"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int DeliveryPointVoltageDropMode { get { return (int)this["DeliveryPointVoltageDropMode"]; } set { this["DeliveryPointVoltageDropMode"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1")]
        public int DeliveryPointVoltageDropNumberOfWires { get { return (int)this["DeliveryPointVoltageDropNumberOfWires"]; } set { this["DeliveryPointVoltageDropNumberOfWires"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double DeliveryPointVoltageDropValue { get { return (double)this["DeliveryPointVoltageDropValue"]; } set { this["DeliveryPointVoltageDropValue"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1")]
        public double DeliveryPointVoltageDropWireCrossSection { get { return (double)this["DeliveryPointVoltageDropWireCrossSection"]; } set { this["DeliveryPointVoltageDropWireCrossSection"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double DeliveryPointVoltageDropWireLength { get { return (double)this["DeliveryPointVoltageDropWireLength"]; } set { this["DeliveryPointVoltageDropWireLength"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int DeliveryPointVoltageDropWireMaterial { get { return (int)this["DeliveryPointVoltageDropWireMaterial"]; } set { this["DeliveryPointVoltageDropWireMaterial"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double DigestHarmAbove { get { return (double)this["DigestHarmAbove"]; } set { this["DigestHarmAbove"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DigestShowHarmAbove { get { return (bool)this["DigestShowHarmAbove"]; } set { this["DigestShowHarmAbove"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int DisturbancesNominalVoltage { get { return (int)this["DisturbancesNominalVoltage"]; } set { this["DisturbancesNominalVoltage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnergyRegister { get { return (bool)this["EnergyRegister"]; } set { this["EnergyRegister"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FDAutoScale { get { return (bool)this["FDAutoScale"]; } set { this["FDAutoScale"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2")]
        public int FDDecimal { get { return (int)this["FDDecimal"]; } set { this["FDDecimal"] = value; } }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int FDLimitStep { get { return (int)this["FDLimitStep"]; } set { this["FDLimitStep"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FaltasIncluirInterrup { get { return (bool)this["FaltasIncluirInterrup"]; } set { this["FaltasIncluirInterrup"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool Fase1 { get { return (bool)this["Fase1"]; } set { this["Fase1"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool Fase2 { get { return (bool)this["Fase2"]; } set { this["Fase2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool Fase3 { get { return (bool)this["Fase3"]; } set { this["Fase3"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FlickerRegistros { get { return (bool)this["FlickerRegistros"]; } set { this["FlickerRegistros"] = value; } }

        [UserScopedSetting, DefaultSettingValue("2-25")]
        public string HarmonicsRange { get { return (string)this["HarmonicsRange"]; } set { this["HarmonicsRange"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool HistogramGrid { get { return (bool)this["HistogramGrid"]; } set { this["HistogramGrid"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool InterruptionAsSag { get { return (bool)this["InterruptionAsSag"]; } set { this["InterruptionAsSag"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool IsPercentualHistogram { get { return (bool)this["IsPercentualHistogram"]; } set { this["IsPercentualHistogram"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Limit30Days { get { return (bool)this["Limit30Days"]; } set { this["Limit30Days"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ManualVoltage { get { return (bool)this["ManualVoltage"]; } set { this["ManualVoltage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MonthlyReportTemplate { get { return (bool)this["MonthlyReportTemplate"]; } set { this["MonthlyReportTemplate"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string NomeFase1 { get { return (string)this["NomeFase1"]; } set { this["NomeFase1"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string NomeFase2 { get { return (string)this["NomeFase2"]; } set { this["NomeFase2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string NomeFase3 { get { return (string)this["NomeFase3"]; } set { this["NomeFase3"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public float NominalFrequencyPercentage { get { return (float)this["NominalFrequencyPercentage"]; } set { this["NominalFrequencyPercentage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("220")]
        public double NominalVoltage { get { return (double)this["NominalVoltage"]; } set { this["NominalVoltage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PerUnit { get { return (bool)this["PerUnit"]; } set { this["PerUnit"] = value; } }

        [UserScopedSetting, DefaultSettingValue("106")]
        public double PrecariousMaximum { get { return (double)this["PrecariousMaximum"]; } set { this["PrecariousMaximum"] = value; } }

        [UserScopedSetting, DefaultSettingValue("87")]
        public double PrecariousMinimum { get { return (double)this["PrecariousMinimum"]; } set { this["PrecariousMinimum"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool RegioesHabilitadasNoGrafico { get { return (bool)this["RegioesHabilitadasNoGrafico"]; } set { this["RegioesHabilitadasNoGrafico"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int SelectedIndexFilterEventRecord { get { return (int)this["SelectedIndexFilterEventRecord"]; } set { this["SelectedIndexFilterEventRecord"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowCompensation { get { return (bool)this["ShowCompensation"]; } set { this["ShowCompensation"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowHarmonics { get { return (bool)this["ShowHarmonics"]; } set { this["ShowHarmonics"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowKFactor { get { return (bool)this["ShowKFactor"]; } set { this["ShowKFactor"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowMeasures { get { return (bool)this["ShowMeasures"]; } set { this["ShowMeasures"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowOnlyValidRec { get { return (bool)this["ShowOnlyValidRec"]; } set { this["ShowOnlyValidRec"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowOutOfRangeDetails { get { return (bool)this["ShowOutOfRangeDetails"]; } set { this["ShowOutOfRangeDetails"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowTotals { get { return (bool)this["ShowTotals"]; } set { this["ShowTotals"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int SummaryCommentsPositioning { get { return (int)this["SummaryCommentsPositioning"]; } set { this["SummaryCommentsPositioning"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TPVorDelta { get { return (bool)this["TPVorDelta"]; } set { this["TPVorDelta"] = value; } }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TabelaIndex { get { return (int)this["TabelaIndex"]; } set { this["TabelaIndex"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseDefaultTimeOfUse { get { return (bool)this["UseDefaultTimeOfUse"]; } set { this["UseDefaultTimeOfUse"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseValidAndInvalidRecords { get { return (bool)this["UseValidAndInvalidRecords"]; } set { this["UseValidAndInvalidRecords"] = value; } }
    }

    /// <summary>What the program last used: the current project, the chart colours and the recent files.</summary>
    public sealed partial class Recent : ApplicationSettingsBase
    {
        private static Recent defaultInstance = ((Recent)(Synchronized(new Recent())));

        public static Recent Default => defaultInstance;

        [UserScopedSetting, DefaultSettingValue("")]
        public string ChartColors { get { return (string)this["ChartColors"]; } set { this["ChartColors"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CurrentProject { get { return (string)this["CurrentProject"]; } set { this["CurrentProject"] = value; } }

        /// <summary>The backstage's recent projects and BLB files, newest first, joined by ProjectUtils.RecentSeparatorCharacter.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string RecentProjects { get { return (string)this["RecentProjects"]; } set { this["RecentProjects"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string RecentBlbs { get { return (string)this["RecentBlbs"]; } set { this["RecentBlbs"] = value; } }
    }
}
