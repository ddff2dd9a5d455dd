using System;
using System.Collections.Generic;
using DorroVik.Data;
using DorroVik.Log;
using ProtoBuf.Meta;

namespace DorroVik.Tests.Base
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Observations as a download leaves them: a time column, a float column and the record
    /// validity column, two rows (the second invalid). The protobuf surrogates are registered as
    /// MainWindow registers them before the first BLB is read or written.
    /// </summary>
    internal static class BlobFixture
    {
        internal static readonly Type ValidRecordType = typeof(SuperBlob).Assembly.GetType("DorroVik.Data.ValidRecord");

        internal static readonly DateTime First = new DateTime(2024, 3, 1, 10, 0, 0);

        static BlobFixture()
        {
            RuntimeTypeModel.Default.Add(typeof(ObservationBase), false).SetSurrogate(typeof(ObservationBaseSurrogate));
            RuntimeTypeModel.Default.Add(typeof(ProductHeaderData), false).SetSurrogate(typeof(ProductHeaderDataSurrogate));
        }

        internal static ObservationBase Build(Type kind)
        {
            var obs = (ObservationBase)Activator.CreateInstance(kind);
            obs.Headers.Add(new Header { Name = "tsNow", Label = "time", Type = typeof(DateTime), Position = 0, PositionInRawData = 0 });
            obs.Headers.Add(new Header { Name = "Va", Label = "Va", Type = typeof(float), Position = 1, PositionInRawData = 1 });
            obs.Headers.Add(new Header { Name = "valid", Label = "valid", Type = ValidRecordType, Position = 2, PositionInRawData = 2 });
            obs.Records.AddRange(new List<LogRecord>
            {
                Row(First, 230.5f, "Valid", 0u),
                Row(First.AddMinutes(1), 229.25f, "Invalid", 1u),
            });
            obs.ColumnsCount = 3;
            obs.RowsCount = 2;
            obs.LogInterval = 60;
            return obs;
        }

        static LogRecord Row(DateTime time, float value, string validity, uint code)
        {
            var valid = new Utils.EnumObject { Tipo = ValidRecordType, NomeEnumeracao = validity, NomeLocalizacao = validity, Valor = code };
            return new LogRecord { TimeStamp = time, IsValid = code == 0, Data = new object[] { time, value, valid } };
        }

        internal static void AssertRows(ObservationBase obs)
        {
            Xunit.Assert.Equal(2, obs.Records.Count);
            Xunit.Assert.Equal(new[] { First, First.AddMinutes(1) }, new[] { obs.Records[0].TimeStamp, obs.Records[1].TimeStamp });
            Xunit.Assert.Equal(new object[] { 230.5f, 229.25f }, new[] { obs.Records[0].Data[1], obs.Records[1].Data[1] });
            Xunit.Assert.Equal(new[] { true, false }, new[] { obs.Records[0].IsValid, obs.Records[1].IsValid });
            var validity = (Utils.EnumObject)obs.Records[1].Data[2];
            Xunit.Assert.Equal(ValidRecordType, validity.Tipo);
            Xunit.Assert.Equal(1u, validity.Valor);
        }
    }
}
