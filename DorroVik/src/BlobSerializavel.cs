/*
 * Holds one set of measurement records: descriptive metadata plus a two-dimensional table of raw
 * 32-bit codes whose columns are described by Header entries. Custom ISerializable code writes and
 * reads every property under a fixed string key, so the writer and the deserialization constructor
 * must stay in step. Lookup methods find headers by name, locate a row by matching the decoded
 * timestamp in the "tsNow" column, and decode a single cell into float, DateTime or integer
 * according to the header's Type through DataConversionHub.
 */
using PnPAL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace DorroVik
{
    [Serializable]
    public class BlobSerializavel : ISerializable, IDisposable
    {
        public string VersaoSoftware { get; set; }

        public Int32 TipoEquipamento { get; set; }

        public Int32 NumSerie { get; set; }

        public String NomeArea { get; set; }

        [Obfuscation(Feature = "renaming")]
        public enum Obs { Instantanea, Harmonicos, Flicker, Disturbios }

        [Obfuscation(Feature = "renaming")]
        public Obs Observacao { get; set; }

        public Int32 TotalRegistros { get; set; }

        public Int32 TotalColunas { get; set; }

        public float Intervalo { get; set; }
        public DateTime PrimeiroRegistro { get; set; }
        public DateTime UltimoRegistro { get; set; }

        public List<Header> Headers { get; set; }

        /// <summary>
        /// Indexed as [row, column]: the row runs from 0 to TotalRegistros - 1 and the column is a
        /// Header.Position. The row loops below stop at TotalRegistros rather than the array
        /// length, so that count must not exceed the first dimension.
        /// </summary>
        public UInt32[,] RawData { get; set; }

        public string Descricao { get; set; }

        //nome do arquivo em blob
        public string NomeArquivo { get; set; }

        //descricao original do equipamento carregado
        public string DescritorEquipamento { get; set; }

        //versao do sistema de arquivos (blob)
        public Int32 VersaoBlob { get; set; }

        #region ==> CONSTRUTORES

        /// <summary>
        /// Starts with an empty header list so the name lookups work on a fresh instance; the
        /// deserialization constructor replaces it with the stored list.
        /// </summary>
        public BlobSerializavel()
        {
            this.Headers = new List<Header>();
        }

        #endregion

        // Nomes de propriedades
        private static readonly string blbPropVersaoSoftware = "serVersaoSoftware";
        /// <summary>
        /// Keys under which each property is stored. Data already written can only be read back
        /// while these strings stay unchanged, since the constructor below looks each value up by
        /// name.
        /// </summary>
        private static readonly string blbPropTipoEquipamento = "serTipoEquipamento";
        private static readonly string blbPropNumSerie = "serNumSerie";
        private static readonly string blbPropNomeArea = "serNomeArea";
        private static readonly string blbPropObservacao = "serObservacao";
        private static readonly string blbPropIntervalo = "serIntervalo";
        private static readonly string blbPropTotalRegistros = "serTotalRegistros";
        private static readonly string blbPropTotalColunas = "serTotalColunas";
        private static readonly string blbPropHeaders = "serHeaders";
        private static readonly string blbPropRawData = "serRawData";
        private static readonly string blbPropPrimeiroRegistro = "serPrimeiroRegistro";
        private static readonly string blbPropUltimoRegistro = "serUltimoRegistro";
        private static readonly string blbPropDescricao = "serDescricao";
        private static readonly string blbPropNomeArquivo = "serNomeArquivo";
        private static readonly string blbPropDescritorEquipamento = "serDescritorEquipamento";
        private static readonly string blbPropVersaoBlob = "serVersaoBlob";

        /// <summary>
        /// Initializes a new instance of the <see cref="BlobSerializavel"/> class.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="ctxt">The CTXT.</param>
        public BlobSerializavel(SerializationInfo info, StreamingContext ctxt)
        {
            // SerializationInfo.GetValue throws a SerializationException when a key is absent, so
            // a stream lacking any one of these sixteen keys fails as a whole; each cast must also
            // match the type stored by GetObjectData.
            this.VersaoSoftware = (string)info.GetValue(blbPropVersaoSoftware, typeof(string));
            this.TipoEquipamento = (Int32)info.GetValue(blbPropTipoEquipamento, typeof(Int32));
            this.NumSerie = (Int32)info.GetValue(blbPropNumSerie, typeof(Int32));
            this.NomeArea = (String)info.GetValue(blbPropNomeArea, typeof(String));
            this.Observacao = (Obs)info.GetValue(blbPropObservacao, typeof(Obs));
            this.Intervalo = (float)info.GetValue(blbPropIntervalo, typeof(float));
            this.TotalRegistros = (Int32)info.GetValue(blbPropTotalRegistros, typeof(Int32));
            this.TotalColunas = (Int32)info.GetValue(blbPropTotalColunas, typeof(Int32));
            this.Headers = (List<Header>)info.GetValue(blbPropHeaders, typeof(List<Header>));
            this.RawData = (UInt32[,])info.GetValue(blbPropRawData, typeof(UInt32[,]));
            this.PrimeiroRegistro = (DateTime)info.GetValue(blbPropPrimeiroRegistro, typeof(DateTime));
            this.UltimoRegistro = (DateTime)info.GetValue(blbPropUltimoRegistro, typeof(DateTime));
            this.Descricao = (string)info.GetValue(blbPropDescricao, typeof(string));
            this.NomeArquivo = (string)info.GetValue(blbPropNomeArquivo, typeof(string));
            this.DescritorEquipamento = (string)info.GetValue(blbPropDescritorEquipamento, typeof(string));
            this.VersaoBlob = (Int32)info.GetValue(blbPropVersaoBlob, typeof(Int32));
        }

        #region ISerializable Members
        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="ctxt">The CTXT.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // Writes the same sixteen keys the constructor reads. Order does not matter because
            // values are fetched by name, but a key added here must also be read there and vice
            // versa.
            info.AddValue(blbPropVersaoSoftware, this.VersaoSoftware);
            info.AddValue(blbPropTipoEquipamento, this.TipoEquipamento);
            info.AddValue(blbPropNumSerie, this.NumSerie);
            info.AddValue(blbPropNomeArea, this.NomeArea);
            info.AddValue(blbPropObservacao, this.Observacao);
            info.AddValue(blbPropIntervalo, this.Intervalo);
            info.AddValue(blbPropTotalRegistros, this.TotalRegistros);
            info.AddValue(blbPropTotalColunas, this.TotalColunas);
            info.AddValue(blbPropHeaders, this.Headers);
            info.AddValue(blbPropRawData, this.RawData);
            info.AddValue(blbPropPrimeiroRegistro, this.PrimeiroRegistro);
            info.AddValue(blbPropUltimoRegistro, this.UltimoRegistro);
            info.AddValue(blbPropDescricao, this.Descricao);
            info.AddValue(blbPropNomeArquivo, this.NomeArquivo);
            info.AddValue(blbPropDescritorEquipamento, this.DescritorEquipamento);
            info.AddValue(blbPropVersaoBlob, this.VersaoBlob);
        }

        #endregion

        #region ==> MÉTODOS 
        public Header HeaderDeData()
        {
            // Single throws InvalidOperationException if no header, or more than one, is named
            // "tsNow"; visibility is not checked. Both row lookups below depend on this column.
            return this.Headers.Where(x => x.Name == "tsNow").Single();
        }

        public Header HeaderCujoNomeEh(String headerName)
        {
            return this.Headers.Where(x => x.Name == headerName).Single();
        }

        public Boolean ExisteHeaderComNome(String headerName)
        {
            // Counts only visible headers, so for a header with IsVisible false this returns false
            // even though HeaderCujoNomeEh would still find it.
            return (from x in this.Headers where x.Name == headerName && x.IsVisible == true select x).Count() > 0;
        }

        /// <summary>
        /// Interpreta o valor inteiro hexadecimal contido na linha do Blob. Para converter em float, utilizar DataConversionHub.HexToFloat
        /// </summary>
        /// <param name="h"></param>
        /// <param name="positionX"></param>
        /// <returns></returns>
        public Object InterpretarValor(Header h, int positionX)
        {
            // The row comes from positionX and the column from the header's Position. The
            // unchecked cast to Int32 keeps the bits, so a stored 0xFFFFFFFF is passed on as -1.
            var valor = (uint)RawData[positionX, h.Position];
            Object valorFinal;
            // Floats are rounded to four decimals, e.g. 127.123456 becomes 127.1235; any Type
            // other than float or DateTime, including null, falls through to the integer decoding.
            if (h.Type == typeof(float))
                valorFinal = Math.Round(DataConversionHub.HexToFloat((Int32)valor), 4);
            else if (h.Type == typeof(DateTime))
                valorFinal = DataConversionHub.HexToDateTime((Int32)valor);
            else
                valorFinal = DataConversionHub.HexToInt((Int32)valor);

            return valorFinal;
        }

        public Int32? PosicaoNoBlob(DateTime dt)
        {
            Header hData = this.HeaderDeData();
            Int32? pos = null;
            // Linear scan of the timestamp column; the first row whose decoded time equals dt
            // exactly wins, and null is returned when none matches.
            for (int j = 0; j < this.TotalRegistros; j++)
            {
                if (DataConversionHub.HexToDateTime((Int32)RawData[j, hData.Position]) == dt)
                {
                    pos = j;
                    break;
                }
            }

            return pos;
        }

        public Object InterpretarValor(Header h, DateTime dt)
        {
            Header hData = this.HeaderDeData();
            Int32? pos = null;
            for (int j = 0; j < this.TotalRegistros; j++)
            {
                if (DataConversionHub.HexToDateTime((Int32)RawData[j, hData.Position]) == dt)
                {
                    pos = j;
                    break;
                }
            }
            // When no row matches or h is null the result is a boxed double 0.0, which callers
            // cannot tell apart from a decoded zero and whose type differs from the int or
            // DateTime results.
            if (pos != null && h != null)
                return InterpretarValor(h, pos.Value);
            else
                return 0.0d;

        }

        public Obs TipoObservacao()
        {
            return Observacao;
        }

        #endregion

        #region ==> DISPOSE

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Only releases the reference to the raw table; metadata and headers stay, and the
            // decoding and row-lookup methods throw NullReferenceException once they read a cell.
            this.RawData = null;
        }
        #endregion
    }
}
