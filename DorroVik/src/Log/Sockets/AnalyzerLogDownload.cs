using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
namespace DorroVik.Log.Sockets;
/// <summary>
/// Taken as basis for process downlading and parsing from A8500/M500 log.
/// </summary>
public class AnalyzerLogDownload : M500LogDownload
{
    /// <summary>
    /// Chamado para atualizar e concatenar os headers, haja vista que em alguns produtos o equipamento retorna os valores dessa
    /// forma, em vez de disponibilizar os 2 headers, tem um header que indica a parte em milisegundos, como o programa consome os headers como se eles estivessem separados,
    /// e é mais adequado concatenar os campos em um único campo, aproveitando a unidade bruta para montar um DateTime.
    /// </summary>
    /// <param name="obs"></param>
    protected override void UpdateObservation(ObservationBase obs)
    {
        // The seconds header is found by name, but the fraction header only by unit and prefix, so
        // the first millisecond timestamp column wins. A microsecond column is used only when no
        // millisecond one exists.
        var tsHeader = obs.GetHeaderByName("tsNow");
        var msHeader = obs.Headers.FirstOrDefault(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MILLI);
        bool isMilli = true;
        if (msHeader == null)
        {
            msHeader = obs.Headers.FirstOrDefault(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MICRO);
            isMilli = false;
        }
        ConcatenateTimeHeaders(obs, tsHeader, msHeader, isMilli);
        if (obs is DisturbancesObservation)
        {
            // Disturbance logs use one of two naming schemes. Each name is resolved on its own,
            // and nothing is merged unless both parts are found.
            var otherTsHeader = obs.GetHeaderByName("TsDistStart") ?? obs.GetHeaderByName("DistStartTime");
            var otherMsHeader = obs.GetHeaderByName("TsDistStartMilli") ?? obs.GetHeaderByName("DistStartTimeMs");
            ConcatenateTimeHeaders(obs, otherTsHeader, otherMsHeader,true);
        }
        else if (obs is InrushObservation)
        {
            var otherTsHeader = obs.GetHeaderByName("TsInrushStart");
            var otherMsHeader = obs.GetHeaderByName("TsInrushStartMilli");
            ConcatenateTimeHeaders(obs, otherTsHeader, otherMsHeader,true);
        }
        else if (obs is RVCObservation)
        {
            var otherTsHeader = obs.GetHeaderByName("TsRVCStart");
            var otherMsHeader = obs.GetHeaderByName("TsRVCStartMilli");
            ConcatenateTimeHeaders(obs, otherTsHeader, otherMsHeader, true);
        }
        else if (obs is MainsSignalling200msObservation)
        {
            var validHeader = obs.GetHeaderByName("RecordValidationMsv");
            if (validHeader == null)
                validHeader = obs.GetHeaderByName("RecordValidationMsr");

            // Records already judged invalid get their validation column replaced by the Invalid
            // enum object, whatever raw code the device sent.
            foreach (var record in obs.Records.Where(x => !x.IsValid))
            {
                record.Data[validHeader.PositionInRawData] = new Utils.EnumObject()
                {
                    Tipo = typeof(ValidRecord),
                    NomeEnumeracao = Enum.GetName(typeof(ValidRecord), ValidRecord.Invalid),
                    NomeLocalizacao = Utils.StringLocalizavel("ENUM_" + Enum.GetName(typeof(ValidRecord), ValidRecord.Invalid)),
                    Valor = (uint)ValidRecord.Invalid,
                };
            }
        }
    }
    /// <summary>
    /// Faz a concatentação dos dois headers de tempo em um único header, para que possa montar instâncias de DateTime.
    /// </summary>
    /// <param name="obs"></param>
    /// <param name="tsHeader"></param>
    /// <param name="msHeader"></param>
    private void ConcatenateTimeHeaders(ObservationBase obs, Header tsHeader, Header msHeader,bool hasMsHeader)
    {
        if (tsHeader != null && msHeader != null)
        {
            tsHeader.HexValue = msHeader.HexValue;
            obs.Headers.Remove(msHeader);
            obs.ColumnsCount--;
            // Both positions are taken before the shift below, while the records still hold the
            // old layout, so these old indexes are the right ones for reading rec.Data.
            var tsPos = tsHeader.PositionInRawData;
            var msPos = msHeader.PositionInRawData;
            foreach (var header in obs.Headers)
            {
                if (header.PositionInRawData > msPos)
                {
                    header.PositionInRawData--;
                    header.Position = header.PositionInRawData;
                }
            }
            foreach (var rec in obs.Records)
            {
                var tsValue = (System.DateTime)rec.Data[tsPos];
                int offset = (int)rec.Data[msPos];
                // A false flag means the fraction is in microseconds, added as 100 ns ticks: 250
                // becomes 2500 ticks, which is 0.25 ms.
                tsValue = hasMsHeader ? tsValue.AddMilliseconds(offset) : tsValue.AddTicks(offset * 10L);
                rec.Data[tsPos] = tsValue;
                // Only the main timestamp sets the record's TimeStamp; merged event start times
                // leave it as is.
                if(tsHeader.Name == "tsNow")
                {
                    rec.TimeStamp = tsValue;
                }
                // Removing the fraction column moves every later value down by one, matching the
                // header positions shifted above. The seconds value was written first, so it moves
                // with them if it lay after the fraction.
                var list = rec.Data.ToList();
                list.RemoveAt(msPos);
                rec.Data = list.ToArray();
            }
        }
    }
    public AnalyzerLogDownload(LogSettings settings): base(settings)
    {

    }
    /// <summary>
    /// Quantidade de linhas no log, endereco proprio do M500.
    /// </summary>
    protected override string RecordCountRegister
    {
        get
        {
            return "u32TotalLinhas";
        }
    }
    /// <summary>
    /// Indice do atual bloco de leitura do log, endereco proprio do M500.
    /// </summary>
    protected override string RowIndexRegister
    {
        get
        {
            return "u32IndiceLinhas";
        }
    }
    public override string AreaName
    {
        get
        {
            // Each read of this property loads the description registers from the equipment again.
            var name = base.AreaName;
            if (Settings != null && Settings.AreaDescription != null)
            {
                var AreaDescriptionRegisters = Equipment.Protocol.GetRegisters(Settings.AreaDescription.RegisterBase, Settings.AreaDescription.Length);
                Equipment.Protocol.LoadRegisters(AreaDescriptionRegisters);
                StringBuilder sb = new StringBuilder();
                foreach (var reg in AreaDescriptionRegisters)
                {
                    sb.Append((string)reg);
                }
                name += string.Format(" -  {0}", sb);
            }
            return name;
        }
    }
}
