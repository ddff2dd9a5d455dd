/*
 * Turns the raw header fields of a downloaded log into readable values through two lookups. Types
 * maps each numeric header identifier to a ProductHeaderType, and Functions maps that type to a
 * decoder that takes the header's bytes and returns a boxed object. The decoders come in a few
 * shapes: enum casts of the first two bytes, integers sized by array length, floats and dates
 * built from that integer through DataConversionHub, NUL-stripped strings, a dotted firmware
 * string and localized yes/no text. Both tables are public static fields filled by static
 * initializers, so every caller shares the same instances. Two identifiers lead to
 * DisturbanceUdin, and CaptureType is in Types but has no decoder, so indexing Functions with it
 * throws KeyNotFoundException.
 */
using PnPAL;
using static DorroVik.Log.Quantities.Quantities;
using System;
using System.Collections.Generic;
using System.Linq;
namespace DorroVik.Log.Quantities;
/// <summary>
/// Classe d que contem o dicionário de headers recebidos em um log, podendo devolver função de cada header
/// </summary>
public class ProductAreaHeaderHandlers
{
    /// <summary>
    /// Dicionário dos tipos dos headers recebidos no log, apenas os que existem
    /// </summary>
    public static Dictionary<ulong, ProductHeaderType> Types = new Dictionary<ulong, ProductHeaderType>()
    {
         {9223372041151971488UL,ProductHeaderType.ValidRecords},
         {9223372094302191776UL,ProductHeaderType.ValidRecordsPQ},
         {9223372039071465632UL,ProductHeaderType.Firmware},
         {9223372038534610122UL,ProductHeaderType.EquipName},
         {9223372039541227680UL,ProductHeaderType.SerialNo},
         {9223372040145207882UL,ProductHeaderType.TableID},
         {9223372040614969504UL,ProductHeaderType.ModelID},
         {9223372097590395040UL,ProductHeaderType.ModelNumber},
         {9223512795282276512UL,ProductHeaderType.BatteryTime},
         {9223970191080292520UL,ProductHeaderType.Latitude},
         {9223970191617163432UL,ProductHeaderType.Longitude},
         {9223372054674407583UL,ProductHeaderType.TimeZone},
         {9223372055211278495UL,ProductHeaderType.DaylightSavingTime},
         {9223372061082263626UL,ProductHeaderType.AreaDescription},
         {9223407240018526368UL,ProductHeaderType.LogStarted},
         {9223407240555397280UL,ProductHeaderType.LogStopped},
         {9224040567877533864UL,ProductHeaderType.DRPPhase1},
         {9224040568951275688UL,ProductHeaderType.DRPPhase2},
         {9224040568414404776UL,ProductHeaderType.DRPPhase3},
         {9224040570561888424UL,ProductHeaderType.DRCPhase1},
         {9224040569488146600UL,ProductHeaderType.DRCPhase2},
         {9224040570025017512UL,ProductHeaderType.DRCPhase3},
         {9223372041787408543UL,ProductHeaderType.SysConn},
         {9223372082052726943UL,ProductHeaderType.SysConn6f},
         {9223899803610644639UL,ProductHeaderType.NominalFreq},
         {9223899866357432488UL,ProductHeaderType.Fdin},
         {9223372085810823327UL,ProductHeaderType.NeutralCurrentMode},
         {9223583148993020064UL,ProductHeaderType.PTPrimary},
         {9223583149529890976UL,ProductHeaderType.PTSecondary},
         {9223372042257170600UL,ProductHeaderType.PTRatio},
         {9223618352692461728UL,ProductHeaderType.CTPrimary},
         {9223618353229332640UL,ProductHeaderType.CTSecondary},
         {9223372063195136168UL,ProductHeaderType.CTRatio},
         {9223372063765569610UL,ProductHeaderType.CurrentSensor},
         {9223372043934892191UL,ProductHeaderType.CTInvertPhase1},
         {9223372044471763103UL,ProductHeaderType.CTInvertPhase2},
         {9223372045008634015UL,ProductHeaderType.CTInvertPhase3},
         {9223372100306337951UL,ProductHeaderType.CTInvertPhaseN},
         {9223372045545504927UL,ProductHeaderType.PowerSumMode},
         {9223372070140903583UL,ProductHeaderType.PowerFactorSign},
         {9223512783570731167UL,ProductHeaderType.DemandInterval},
         {9223512784006938783UL,ProductHeaderType.DemandSync},
         {9223372047156117663UL,ProductHeaderType.HarmonicGroupMode},
         {9223372047592325279UL,ProductHeaderType.HarmonicTHDOrder},
         {9223372086783901855UL,ProductHeaderType.HarmonicKFactorOrder},
         {9223372087320772767UL,ProductHeaderType.HarmonicTHDCalcMode},
         {9223372087857643679UL,ProductHeaderType.HarmonicTHDCalcMode3},
         {9223512785617551519UL,ProductHeaderType.FlickerTShort},
         {9223372048666067103UL,ProductHeaderType.FlickerTLong},
         {9223583155536134303UL,ProductHeaderType.FlickerSystem},
         {9223583167783501983UL,ProductHeaderType.DisturbanceUdin},
         {9223583167783501984UL,ProductHeaderType.DisturbanceUdin},
         {9223372060577890463UL,ProductHeaderType.DisturbanceMode},
         {9223372080443162783UL,ProductHeaderType.LogInvalidateChannelA},
         {9223372081516904607UL,ProductHeaderType.LogInvalidateChannelB},
         {9223372080980033695UL,ProductHeaderType.LogInvalidateChannelC},
         {9223442451803537576UL,ProductHeaderType.DistTimeLongterm},
         {9223442452340408488UL,ProductHeaderType.DistTimeTemporary},
         {9223442451266666664UL,ProductHeaderType.DistTimeMomentary},
         {9224040552809496735UL,ProductHeaderType.PQSwellLevel},
         {9224040554420109471UL,ProductHeaderType.PQSwellHysteresis},
         {9224040553883238559UL,ProductHeaderType.PQSagLevel},
         {9224040553346367647UL,ProductHeaderType.PQSagHysteresis},
         {9224040555493851295UL,ProductHeaderType.PQInterruptionLevel},
         {9224040554956980383UL,ProductHeaderType.PQInterruptionHysteresis},
         {9223618379032690856UL,ProductHeaderType.InrushIdin},
         {9224040592001073311UL,ProductHeaderType.InrushLevel},
         {9224040592537944223UL,ProductHeaderType.InrushHysteresis},
         {9223372104602353823UL,ProductHeaderType.LogAreaMaxSize},
         {9223372104065482901UL,ProductHeaderType.LogMemFullAct},
         {9223372099233644703UL,ProductHeaderType.LogStartMode},
         {9223407285652553888UL,ProductHeaderType.LogStartTime},
         {9223372099770515615UL,ProductHeaderType.LogStopMode},
         {9223407286189424800UL,ProductHeaderType.LogStopTime},
         {9223442471098384544UL,ProductHeaderType.LogStopTimer},
         {9223372102891077792UL,ProductHeaderType.LogStopCounter},
         {9223372103528611999UL,ProductHeaderType.LogCountValidOnly},
         {9223442458750353567UL,ProductHeaderType.LogSamplesDuration},
         {9224110970510639263UL,ProductHeaderType.LogSamplesRate},
         {9223372090543046815UL,ProductHeaderType.LogSamplesTrigger},
         {9223372091079917727UL,ProductHeaderType.LogSamplesVChannelA},
         {9223372091616788639UL,ProductHeaderType.LogSamplesVChannelB},
         {9223372092153659551UL,ProductHeaderType.LogSamplesVChannelC},
         {9223372093764272287UL,ProductHeaderType.LogSamplesIChannelA},
         {9223372093227401375UL,ProductHeaderType.LogSamplesIChannelB},
         {9223372092690530463UL,ProductHeaderType.LogSamplesIChannelC},
         {9223372098059239583UL,ProductHeaderType.LogSamplesIChannelN},
         {9223372085275000991UL,ProductHeaderType.LogDistInvalidateSwell},
         {9223372084738130079UL,ProductHeaderType.LogDistInvalidateSag},
         {9223372084201259167UL,ProductHeaderType.LogDistInvalidateInterruption},
         {9223372096012419231UL,ProductHeaderType.LogDistInvalidateSwell1},
         {9223372095475548319UL,ProductHeaderType.LogDistInvalidateSag1},
         {9223372094938677407UL,ProductHeaderType.LogDistInvalidateInterruption1},
         {9223442428685582495UL,ProductHeaderType.LogFlaggingConditionalTime},
         {9223372058431455391UL,ProductHeaderType.IsLogFlaggingSwell},
         {9223372058968326303UL,ProductHeaderType.IsLogFlaggingSag},
         {9223372059505197215UL,ProductHeaderType.IsLogFlaggingInt},
         {9223372053062746271UL,ProductHeaderType.IsLogBindedStatistics},
         {9223372053599617183UL,ProductHeaderType.IsLogBindedEnergy},
         {9223372054136488095UL,ProductHeaderType.IsLogFirstRegister},
         {9223583174797426856UL,ProductHeaderType.LogAdUpper},
         {9223583174260555944UL,ProductHeaderType.LogAdLower},
         {9223583175871168680UL,ProductHeaderType.LogPrUpper},
         {9223583175334297768UL,ProductHeaderType.LogPrLower},
         {9223372036938661888UL,ProductHeaderType.TriggerIndex},
         {9223372036938661889UL,ProductHeaderType.TriggerInstant},
         { 9223372036938661890UL, ProductHeaderType.CaptureType },
         { 9223477649564893344UL, ProductHeaderType.LogEventPreCycle },
         {  9223477650101764256UL, ProductHeaderType.LogEventPostCycle }
    };
    /// <summary>
    /// Função para o evaluate de um dado header
    /// </summary>
    public static Dictionary<ProductHeaderType, Func<byte[], object>> Functions = new Dictionary<ProductHeaderType, Func<byte[], object>>()
    {
        { ProductHeaderType.Firmware,EvaluateFirmware},
        { ProductHeaderType.EquipName,EvaluateString},
        { ProductHeaderType.SerialNo,EvaluateInteger},
        { ProductHeaderType.TableID, EvaluateString},
        { ProductHeaderType.ModelID, EvaluateInteger},
        { ProductHeaderType.ModelNumber, EvaluateInteger},
        { ProductHeaderType.NominalFreq, EvaluateNominalFrequency},
        { ProductHeaderType.Fdin, EvaluateFloat},
        { ProductHeaderType.ValidRecords, EvaluateInteger},
        { ProductHeaderType.ValidRecordsPQ, EvaluateInteger},
        { ProductHeaderType.BatteryTime, EvaluateInteger},
        { ProductHeaderType.Longitude, EvaluateFloat},
        { ProductHeaderType.Latitude, EvaluateFloat},
        { ProductHeaderType.DaylightSavingTime, EvaluateBoolYesNo},
        { ProductHeaderType.TimeZone, EvaluateTimeZone},
        { ProductHeaderType.LogStarted, EvaluateDateTime},
        { ProductHeaderType.LogStopped, EvaluateDateTime},
        { ProductHeaderType.DemandInterval, EvaluateDemandInterval},
        { ProductHeaderType.DemandSync, EvaluateInteger},
        { ProductHeaderType.PTPrimary, EvaluateInteger},
        { ProductHeaderType.PTSecondary, EvaluateInteger},
        { ProductHeaderType.PTRatio, EvaluateFloat},
        { ProductHeaderType.CTPrimary, EvaluateInteger},
        { ProductHeaderType.CTSecondary, EvaluateInteger},
        { ProductHeaderType.CTRatio, EvaluateFloat},
        { ProductHeaderType.SysConn, EvaluateSysConn},
        { ProductHeaderType.SysConn6f, EvaluateSysConn6f},
        { ProductHeaderType.AreaDescription, EvaluateString},
        { ProductHeaderType.DisturbanceMode, EvaluateDisturbanceMode},
        { ProductHeaderType.LogFlaggingConditionalTime, EvaluateInteger},
        { ProductHeaderType.IsLogFlaggingSwell, EvaluateMarking},
        { ProductHeaderType.IsLogFlaggingSag, EvaluateMarking},
        { ProductHeaderType.IsLogFlaggingInt, EvaluateMarking},
        { ProductHeaderType.IsLogBindedStatistics, EvaluateBoolYesNo},
        { ProductHeaderType.IsLogBindedEnergy, EvaluateBoolYesNo},
        { ProductHeaderType.IsLogFirstRegister, EvaluateBoolYesNo},
        { ProductHeaderType.PQInterruptionLevel,EvaluateInteger},
        { ProductHeaderType.PQInterruptionHysteresis,EvaluateInteger},
        { ProductHeaderType.PQSagLevel,EvaluateInteger},
        { ProductHeaderType.PQSagHysteresis,EvaluateInteger},
        { ProductHeaderType.PQSwellLevel,EvaluateInteger},
        { ProductHeaderType.PQSwellHysteresis,EvaluateInteger},
        { ProductHeaderType.FlickerTShort,EvaluateInteger},
        { ProductHeaderType.FlickerTLong,EvaluateInteger},
        { ProductHeaderType.FlickerSystem,EvaluateFlickerSystem},
        { ProductHeaderType.HarmonicTHDOrder, EvaluateInteger},
        { ProductHeaderType.HarmonicGroupMode, EvaluateHarmonicGroupMode},
        { ProductHeaderType.PowerSumMode, EvaluatePowerSumMode},
        { ProductHeaderType.CTInvertPhaseN, EvaluateInvert},
        { ProductHeaderType.CTInvertPhase3, EvaluateInvert},
        { ProductHeaderType.CTInvertPhase2, EvaluateInvert},
        { ProductHeaderType.CTInvertPhase1, EvaluateInvert},
        { ProductHeaderType.DisturbanceUdin, EvaluateInteger},       
        { ProductHeaderType.CurrentSensor,EvaluateString},
        { ProductHeaderType.LogAdUpper, EvaluateFloat},
        { ProductHeaderType.LogAdLower, EvaluateFloat},
        { ProductHeaderType.LogPrUpper, EvaluateFloat},
        { ProductHeaderType.LogPrLower, EvaluateFloat},
        { ProductHeaderType.DRCPhase3, EvaluateFloat},
        { ProductHeaderType.DRPPhase3, EvaluateFloat},
        { ProductHeaderType.DRPPhase2, EvaluateFloat},
        { ProductHeaderType.DRCPhase2, EvaluateFloat},
        { ProductHeaderType.DRPPhase1, EvaluateFloat},
        { ProductHeaderType.DRCPhase1, EvaluateFloat},
        { ProductHeaderType.PowerFactorSign,EvaluateBoolYesNo},
        { ProductHeaderType.DistTimeLongterm, EvaluateFloat},
        { ProductHeaderType.DistTimeTemporary, EvaluateFloat},
        { ProductHeaderType.DistTimeMomentary, EvaluateFloat},
        { ProductHeaderType.LogDistInvalidateInterruption, EvaluateMarking},
        { ProductHeaderType.LogDistInvalidateSwell, EvaluateMarking},
        { ProductHeaderType.LogDistInvalidateSag, EvaluateMarking},
        { ProductHeaderType.LogDistInvalidateInterruption1, EvaluateMarking},
        { ProductHeaderType.LogDistInvalidateSwell1, EvaluateMarking},
        { ProductHeaderType.LogDistInvalidateSag1, EvaluateMarking},
        { ProductHeaderType.LogInvalidateChannelA, EvaluateBoolYesNo},
        { ProductHeaderType.LogInvalidateChannelB, EvaluateBoolYesNo},
        { ProductHeaderType.LogInvalidateChannelC, EvaluateBoolYesNo},
        { ProductHeaderType.TriggerIndex, EvaluateInteger},
        { ProductHeaderType.TriggerInstant,EvaluateDateTime},
        { ProductHeaderType.NeutralCurrentMode,EvaluateNeutralCurrent},
        { ProductHeaderType.HarmonicKFactorOrder,EvaluateInteger},
        { ProductHeaderType.HarmonicTHDCalcMode,EvaluateTHDCalcMode},
        { ProductHeaderType.HarmonicTHDCalcMode3,EvaluateBoolYesNo},
        { ProductHeaderType.InrushIdin,EvaluateFloat    },
        { ProductHeaderType.InrushLevel,EvaluateInteger  },
        { ProductHeaderType.InrushHysteresis,EvaluateInteger},
        { ProductHeaderType.LogSamplesDuration,EvaluateDuration},
        { ProductHeaderType.LogSamplesTrigger, EvaluateTrigger },
        { ProductHeaderType.LogSamplesRate, EvaluateSamplesRate },
        { ProductHeaderType.LogSamplesVChannelA,EvaluateBoolYesNo},
        { ProductHeaderType.LogSamplesVChannelB,EvaluateBoolYesNo},
        { ProductHeaderType.LogSamplesVChannelC,EvaluateBoolYesNo},
        { ProductHeaderType.LogSamplesIChannelA,EvaluateBoolYesNo},
        { ProductHeaderType.LogSamplesIChannelB,EvaluateBoolYesNo},
        { ProductHeaderType.LogSamplesIChannelC,EvaluateBoolYesNo},
        { ProductHeaderType.LogSamplesIChannelN,EvaluateBoolYesNo},
        { ProductHeaderType.LogEventPreCycle,EvaluateInteger},
        { ProductHeaderType.LogEventPostCycle,EvaluateInteger},
        { ProductHeaderType.LogStartMode, EvaluateStartMode},
        { ProductHeaderType.LogStopMode, EvaluateStopMode},
        { ProductHeaderType.LogStartTime, EvaluateDateTime},
        { ProductHeaderType.LogStopTime, EvaluateDateTime},
        { ProductHeaderType.LogStopTimer, EvaluateInteger},
        { ProductHeaderType.LogStopCounter, EvaluateInteger},
        { ProductHeaderType.LogCountValidOnly, EvaluateCountValid},
        { ProductHeaderType.LogAreaMaxSize, EvaluateAreaMaxSize},
        { ProductHeaderType.LogMemFullAct, EvaluateMemFullAct},
    };
    /// <summary>
    /// Converte o byte array recebido em um header do produto em seu valor real
    /// </summary>
    private static object EvaluateSamplesRate(byte[] data)
    {
        // BitConverter.ToInt16 reads only the first two bytes, in the host's byte order. On a
        // little-endian machine {3, 0} and {3, 0, 0, 0} both give 3. The enum cast does no range
        // check, so a number with no named member still comes back as a SamplesRate. An array
        // shorter than two bytes makes ToInt16 throw.
        return (SamplesRate)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// Uses the same two-byte enum read. A four-byte field such as {1, 0, 0, 1} still yields 1 on
    /// little-endian hosts, because every byte past the second is ignored.
    /// </summary>
    private static object EvaluateAreaMaxSize(byte[] data)
    {
        return (AreaMaxSize)BitConverter.ToInt16(data, 0);
    }
    private static object EvaluateMemFullAct(byte[] data)
    {
        return (MemFullAct)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// LogCountValidOnly headers come here. The result is boxed as a CountOnlyValid member, not as
    /// the localized yes/no string that EvaluateBoolYesNo returns for the other flag headers.
    /// </summary>
    private static object EvaluateCountValid(byte[] data)
    {
        return (CountOnlyValid)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// LogStartMode and LogStopMode are cast to two separate enums, so the same raw number can land
    /// on different members. The start and stop times are decoded apart through EvaluateDateTime.
    /// </summary>
    private static object EvaluateStartMode(byte[] data)
    {
        return (StartMode)BitConverter.ToInt16(data, 0);
    }
    private static object EvaluateStopMode(byte[] data)
    {
        return (StopMode)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// Only NeutralCurrentMode is decoded here. An out-of-range value is kept as an unnamed
    /// NeutralCurrent value rather than rejected.
    /// </summary>
    private static object EvaluateNeutralCurrent(byte[] data)
    {
        return (NeutralCurrent)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// Only HarmonicTHDCalcMode is mapped to this decoder. HarmonicTHDCalcMode3 goes to
    /// EvaluateBoolYesNo, so the first comes back as an enum and the second as localized text.
    /// </summary>
    private static object EvaluateTHDCalcMode(byte[] data)
    {
        return (THDCalcMode)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// Serves LogSamplesTrigger. The other LogSamples channel headers are read as yes/no text, and
    /// LogSamplesRate uses its own enum.
    /// </summary>
    private static object EvaluateTrigger(byte[] data)
    {
        return (Trigger)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// FlickerSystem is an enum. FlickerTShort and FlickerTLong beside it in Functions are plain
    /// integers from EvaluateInteger.
    /// </summary>
    private static object EvaluateFlickerSystem(byte[] data)
    {
        return (FlickerSystem)BitConverter.ToInt16(data, 0);
    }
    private static object EvaluatePowerSumMode(byte[] data)
    {
        return (PowerSumMode)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// HarmonicGroupMode is cast from two bytes. HarmonicTHDOrder and HarmonicKFactorOrder are read
    /// as integers instead.
    /// </summary>
    private static object EvaluateHarmonicGroupMode(byte[] data)
    {
        return (HarmonicGroupMode)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// Shared by the four CTInvertPhase entries (1, 2, 3 and N). Each header gets its own
    /// InvertMode value from its own bytes.
    /// </summary>
    private static object EvaluateInvert(byte[] data)
    {
        return (InvertMode)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// Serves nine headers: the three IsLogFlagging entries and the six LogDistInvalidate entries.
    /// Each is cast independently to Marking.
    /// </summary>
    private static object EvaluateMarking(byte[] data)
    {
        return (Marking)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// DisturbanceMode is an enum. The DistTime headers are decoded as floats, and DisturbanceUdin
    /// as an integer.
    /// </summary>
    private static object EvaluateDisturbanceMode(byte[] data)
    {
        return (DisturbanceMode)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// The time zone comes back as a SupportedTimeZones member, not as an offset value.
    /// DaylightSavingTime is a separate header, decoded as yes/no text.
    /// </summary>
    private static object EvaluateTimeZone(byte[] data)
    {
        return (SupportedTimeZones)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// SysConn and SysConn6f have separate identifiers and separate enum types. Each decoder casts
    /// only its own header's first two bytes, and nothing here links the two.
    /// </summary>
    private static object EvaluateSysConn(byte[] data)
    {
        return (SysConn)BitConverter.ToInt16(data, 0);
    }
    private static object EvaluateSysConn6f(byte[] data)
    {
        return (SysConn6f)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// DemandInterval is decoded as an enum. DemandSync, its neighbour in Functions, goes through
    /// EvaluateInteger.
    /// </summary>
    private static object EvaluateDemandInterval(byte[] data)
    {
        return (DemandInterval)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// The bytes are first read by EvaluateInteger, which boxes an int for both 2-byte and 4-byte
    /// arrays. HexToFloat then does the conversion, so how the bits become a float is decided in
    /// that call. PT and CT ratios, coordinates, DRP/DRC phases and the Ad/Pr limits all take this
    /// path.
    /// </summary>
    private static object EvaluateFloat(byte[] data)
    {
        return DataConversionHub.HexToFloat(EvaluateInteger(data));
    }
    /// <summary>
    /// Reads the first three bytes in reverse order, so {5, 3, 1} gives "1.3.5". Bytes past the
    /// third are ignored, and a shorter array throws IndexOutOfRangeException.
    /// </summary>
    private static object EvaluateFirmware(byte[] data)
    {
        return $"{data[2]}.{data[1]}.{data[0]}";
    }
    /// <summary>
    /// Follows the same route as EvaluateFloat: the int from EvaluateInteger is handed to
    /// DataConversionHub, here HexToDateTime. LogStarted, LogStopped, TriggerInstant, LogStartTime
    /// and LogStopTime all use this path.
    /// </summary>
    private static object EvaluateDateTime(byte[] data)
    {
        return DataConversionHub.HexToDateTime(EvaluateInteger(data));
    }
    private static object EvaluateString(byte[] data)
    {
        // Each byte becomes the char with the same code (0 to 255). Every NUL is dropped wherever
        // it sits, not only at the end, so {65, 0, 66, 0} gives "AB". An empty array gives an
        // empty string.
        return new string(data.Select(x => (char)x).Where(x => x != '\0').ToArray());
    }
    private static object EvaluateBoolYesNo(byte[] data)
    {
        // Only the first byte is tested, and any non-zero value counts as yes, so {2, 0} and {1}
        // both give the "STRING_Sim" text. The result is a localized string, not a bool. An empty
        // array throws IndexOutOfRangeException.
        return data[0] != 0 ? Utils.StringLocalizavel("STRING_Sim") : Utils.StringLocalizavel("STRING_Nao");
    }
    private static object EvaluateNominalFrequency(byte[] data)
    {
        // NominalFreq comes back as a NominalFrequency member. Fdin is decoded separately as a
        // float through EvaluateFloat.
        return (NominalFrequency)BitConverter.ToInt16(data, 0);
    }
    /// <summary>
    /// The stored value plus one, of the same integer type as EvaluateInteger gives; the caller's
    /// array is left as it is. {4, 0, 0, 0} gives 5 and {255, 0, 0, 0} gives 256.
    /// </summary>
    private static object EvaluateDuration(byte[] data)
    {
        // The (object) cast on the first branch keeps the conditional from converting both
        // branches to int. A 2-byte array therefore comes back boxed as a short, and any other
        // length as an int. The (short) cast is needed because ToInt16 plus 1 is computed as int.
        // LogSamplesDuration is the only entry in Functions that uses this decoder.
        return data.Length == 2 ? (object)(short)(BitConverter.ToInt16(data, 0) + 1) : BitConverter.ToInt32(data, 0) + 1;
    }
    private static object EvaluateInteger(byte[] data)
    {
        // Both branches of this conditional convert to int, so the boxed result is an int even for
        // a 2-byte array. On a little-endian host {255, 255} gives -1 as an int. Any other length
        // reads the first four bytes: arrays of 0, 1 or 3 bytes throw, and bytes past the fourth
        // are ignored.
        return data.Length == 2 ? BitConverter.ToInt16(data, 0) : BitConverter.ToInt32(data, 0);
    }
}
