/*
 * Turns a binary IMS log file into a SuperBlob of observations. The constructor loads the whole
 * file into Buffer and finds where the comment text ends, and IndicesCabecalho computes every
 * header offset relative to that point. GerarBlb() calls GerarBlb(Observacao) once each for
 * measurements, harmonics and disturbances, and keeps each one that does not throw. It then copies
 * header values that those calls left in fields into the SuperBlob. Each observation gets a header
 * list taken from a per-device CSV template and an object[,] of record values whose columns must
 * match those headers in order and count. The Inserir* methods fill that array by walking each
 * record's bytes through the shared BufferPos cursor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using DorroVik.Data;
using DorroVik.Log;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;

using PnPAL;
using PnPAL.Protocol;
using EquipmentCore;

namespace DorroVik
{
	class BlobFromIMS
	{
		/// <summary>
		/// P3x5x has no case in RetornaTipo, IndicesCabecalho or LeHeaderCSV, so those fall through
		/// to their defaults or leave offsets unset; DescEquipamento names it "IMSLegacy".
		/// </summary>
		public enum Target
		{
			SMCM,
			P300,
			P600,
			P3x5x
		}
        /// <summary>
        /// Obs0 builds a MeasureObservation, Obs1 a HarmonicsObservation and Obs3 a
        /// DisturbancesObservation in GerarBlb(Observacao).
        /// </summary>
        public enum Observacao {
            Obs0,
            Obs1,
            Obs3
        }

        #region Atributos

        /// <summary>
        /// Each GerarBlb(Observacao) call writes Description, EquipmentName, EquipmentID, AreaName
        /// and SerialNumber, and GerarBlb() copies them into the SuperBlob. They hold the values
        /// from the last call that got that far.
        /// </summary>
        private string Description;
		public SuperBlob Blob { get; set; }
		private const int ESTRELA = 0;
		private int Alicate;
		private Memoria BlocoReg;
		/// <summary>
		/// Zero offset with no daylight saving; passed to AddRecords so record timestamps are taken
		/// as they are stored.
		/// </summary>
		private DorroVik.Log.TimeZoneInfo tzInfo = new DorroVik.Log.TimeZoneInfo { IsDaylightTime = false, TimeOffset = new TimeSpan(0) };
		/// <summary>
		/// The entire file contents, filled once by the constructor; every Get* and Convert* reader
		/// indexes into it.
		/// </summary>
		private byte[] Buffer;
		private Target Equipamento;
		private int Escala;
		private string FileName = "";
		/// <summary>
		/// Absolute byte offsets into Buffer, set by IndicesCabecalho. They are all relative to
		/// TamanhoComentarios, so they must be recomputed whenever that value changes.
		/// </summary>
		private int idxAlicate;
		private int idxEscala;
		private int idxIntervalo;
		private int idxLigacao;
		private int idxNomeArea;
		private int idxNSerie;
		private int idxNumElementos;
		private int idxRegInfo;
		private int idxRegistros;
		private int idxRegSize;
		private int idxRTC;
		private int idxRTP;
		private int idxTensaoValida;
		private int idxTotalRegistros;

		/// <summary>
		/// Shared read cursor. ConvertRawData sets it to the start of a record, and each Inserir*
		/// method stores its advanced position here so the next method in the chain continues from
		/// there.
		/// </summary>
		private int BufferPos;
		/// <summary>
		/// Column reserved by InserirPF for the total power factor, which InserirPotencia fills in
		/// afterwards; -1 means the PF block is disabled and nothing is written.
		/// </summary>
		private int ColPFTotal;
		private string EquipmentName;
		private int EquipmentID;
		private string AreaName;
		private int Ligacao;
		private int NumElementos;
		private int RegInfo;
		private int RegSize;
		private float RTC;
		private float RTP;
		/// <summary>
		/// Index of the first 0x0A byte past the first 171 bytes, so it marks the end of the
		/// free-text comment area; see CalculaTamanhoComentarios.
		/// </summary>
		private int TamanhoComentarios;
		private int TensaoValida;
		private int SerialNumber;
		/// <summary>
		/// Set by every ConvertDate call and read by ConvertRawData straight after, so no other
		/// date read may happen between the two.
		/// </summary>
		private bool InvalidRow;
		/// <summary>
		/// Record count from the file header, capped to what fits in Buffer. ConvertRawData may
		/// lower it when a record runs past the end.
		/// </summary>
		private int TotalRegistros;
        #endregion

        /// <summary>
        /// Reads the file immediately, so a missing or unreadable file throws here.
        /// TamanhoComentarios is computed once, and every later offset depends on it.
        /// </summary>
        public BlobFromIMS(Target Equipamento, string FileName)
		{
			this.FileName = FileName;
			this.Equipamento = Equipamento;

			Buffer = this.LerArquivo();

			this.TamanhoComentarios = this.CalculaTamanhoComentarios(this.Buffer);
		}
		public BlobFromIMS()
		{

		}

        /// <summary>
        ///  Utiliza o método GerarBlb(Observacao SelecObs) para converter os arquivos do IMS e os adiciona no vetor que compõe o superblob
        /// </summary>
		public void GerarBlb()
        {
            // The three attempts are independent: an exception in one, such as a too-short buffer
            // or a rejected column count, only drops that observation.
            List<ObservationBase> vetorObs = new List<ObservationBase>();
            bool ObsExistente = false;
            try
            {
                vetorObs.Add(GerarBlb(Observacao.Obs0));
                ObsExistente = true;
            }
            catch { }
            try
            {
                vetorObs.Add(GerarBlb(Observacao.Obs1));
                ObsExistente = true;
            }
            catch { }
            try
            {
                vetorObs.Add(GerarBlb(Observacao.Obs3));
                ObsExistente = true;
            }
            catch { }
            // No observation could be built, so Blob is cleared rather than left holding a result
            // from an earlier call.
            if (!ObsExistente)
            {
                Blob = null;
                return;
            }


            // The ObservationType flags of all kept observations are OR-ed together, so the
            // SuperBlob advertises exactly the kinds it contains.
            ObservationType obsType = 0;
            vetorObs.ForEach(obs => obsType |= obs.ObservationType);

            Blob = new SuperBlob(obsType);

            Blob.SoftwareVersion = Publish.VersaoPowerManager;
            Blob.Description = this.Description;
            Blob.EquipmentDescription.Equipamento.Name = this.EquipmentName;
            Blob.EquipmentDescription.Equipamento.ID = this.EquipmentID;
            Blob.AreaName = this.AreaName;
            Blob.SerialNumber = this.SerialNumber;
            Blob.Observations.AddRange(vetorObs);
        }

        /// <summary>
        /// Processa os dados referentes à observação desejada e os retorna
        /// </summary>
        /// <param name="SelecObs"></param>
        /// <returns></returns>
        public ObservationBase GerarBlb(Observacao SelecObs)
		{
            // Offsets must be set before any header value is read, since every read below uses
            // them.
            IndicesCabecalho(Equipamento);           
			RTC = GetRTC();
			RTP = GetFloat(idxRTP);
			RegInfo = GetInt16(idxRegInfo);
			// The stored record size is one less than the real stride between records, so a stored
			// 99 gives records 100 bytes apart.
			RegSize = GetInt16(idxRegSize) + 1;
			BlocoReg = new Memoria(RegInfo, Equipamento);
			NumElementos = Buffer[idxNumElementos];
			TensaoValida = Buffer[idxTensaoValida];
			TotalRegistros = GetTotalRegistros();
			// Caps the header's record count to the whole records left after idxRegistros. For
			// example, 10000 bytes with idxRegistros 210 and RegSize 100 gives 97. Math.Max(1,
			// RegSize) avoids division by zero when the stored size is -1, and the outer Math.Max
			// keeps the cap from going negative.
			int maxRegistros = Math.Max(0, (Buffer.Length - idxRegistros) / Math.Max(1, RegSize));
			if (TotalRegistros > maxRegistros)
			{
				TotalRegistros = maxRegistros;
			}

			int totalColunas = this.GetColumns(SelecObs);
            

            // Connection type and, on P600, the clamp and scale values are read per device from
            // different offsets and widths; Alicate later picks the current divisor in ConvertAmp.
            if (Equipamento == Target.P600)
            {
                Alicate = GetInt16(idxAlicate);
                Escala = GetInt16(idxEscala);
                Ligacao = GetInt16(idxLigacao);
            }
            else if (Equipamento == Target.P300)
            {
                Ligacao = Buffer[idxLigacao];
                // On P300 with a non-zero connection and both voltage and power enabled, the power
                // block yields no columns (see InserirPotencia and InsereHeaders), so its four
                // columns are removed from the count.
                if(Ligacao > 0 && BlocoReg.Tensao.IsEnabled && BlocoReg.Potencia.IsEnabled && SelecObs == Observacao.Obs0)
                    {
                        totalColunas = totalColunas - 4;
                    }
            }
            else if (Equipamento == Target.SMCM)
            {
                Ligacao = GetInt16(idxLigacao);
            }

            // A count of exactly one is rejected with an exception, which GerarBlb() catches, so
            // this observation is left out.
            if(totalColunas == 1)
            {
                throw new Exception();
            }
			
			ObservationBase obs;

			switch (SelecObs)
			{
				case Observacao.Obs0:
					obs = new MeasureObservation();
					break;
				case Observacao.Obs1:
					obs = new HarmonicsObservation();
					break;
				case Observacao.Obs3:
					obs = new DisturbancesObservation();
					break;
				default:
					throw new ProtocolException("Observation type not supported");
			}

			// The description is the ASCII text before offset TamanhoComentarios-8, which stops
			// short of the 7 serial-number bytes that end at the comment boundary.
			this.Description = this.GetString(0, TamanhoComentarios-8).Trim().Replace("\0", "");
			this.EquipmentName = DescEquipamento(Equipamento);
			this.EquipmentID = RetornaTipo(Equipamento);
			this.AreaName = this.GetString(idxNomeArea, 8);
			this.SerialNumber = this.GetNumSerie();
			obs.LogInterval = this.GetIntervalo();
			obs.FirstLogInterval = obs.LogInterval;

			obs.ColumnsCount = totalColunas;
			obs.RowsCount = TotalRegistros;

			// Each template header is copied into a new DorroVik.Log.Header before being added to
			// obs.Headers.
			InsereHeaders(BlocoReg, Ligacao, SelecObs,obs).ForEach(oheader =>
			{
				DorroVik.Log.Header newHeader = new DorroVik.Log.Header();
				newHeader.HexValue = oheader.HexValue;
				newHeader.Type = oheader.Type;
				newHeader.Position = oheader.Position;
				newHeader.PositionInRawData = oheader.PositionInRawData;
				newHeader.Name = oheader.Name;
				newHeader.Label = oheader.Label;
				newHeader.IsVisible = oheader.IsVisible;
				obs.Headers.Add(newHeader);
			});
			obs.RecordSize = RegSize;
            
			object[,] RawData = this.ConvertRawData(this.TotalRegistros, totalColunas, SelecObs,obs);

            // If AddRecords fails part-way, the records already added are kept and RowsCount keeps
            // the earlier value; the failure propagates only when no record was added.
            try
            {
                obs.AddRecords(RawData, tzInfo);
                obs.RowsCount = obs.Records.Count;
            }
            catch (Exception ex)
            {
                if(obs.Records.Count == 0)
                {
                    throw;
                }
            }
			// For example, 10 headers and 96 records give 2 * 10 * 96 = 1920.
			obs.ObservationSize = 2 * obs.Headers.Count * obs.Records.Count;

			return obs;

		}

		/// <summary>
		/// Obs3 returns 0 here; its real column count of 5 is set inside ConvertRawData.
		/// </summary>
		private int GetColumns(Observacao SelecObs)
		{
			switch (SelecObs)
			{
				case Observacao.Obs0:
					return this.BlocoReg.TotalFieldsObs0;
				case Observacao.Obs1:
					return this.BlocoReg.TotalFieldsObs1;
				default:
					return 0;
			}
		}

		private int RetornaTipo(Target target)
		{
			switch (target)
			{
				case Target.SMCM:
					return EquipmentUtils.SMCM;
				case Target.P300:
					return EquipmentUtils.P300;
				case Target.P600:
					return EquipmentUtils.P600;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Counts bytes up to the first 0x0A that appears after at least 171 bytes have been
		/// counted; earlier 0x0A bytes are part of the comment. A newline at index 200 gives 200.
		/// With no such byte, the result is the buffer length.
		/// </summary>
		private int CalculaTamanhoComentarios(byte[] Buffer)
		{
			var tam = 0;
			foreach (var b in Buffer)
			{
				// tam > 170 means the current byte is at index 171 or later.
				if ((b == 0x0A) && (tam > 170))
				{
					break;
				}
				tam++;
			}
			return tam;
		}

		private string DescEquipamento(Target Equip)
		{
			switch (Equip)
			{
				case Target.SMCM:
					return "Smart METER";
				case Target.P300:
					return "PowerNET P-300";
				case Target.P600:
					return "PowerNET P-600";
				default:
					return "IMSLegacy";
			}
		}

		/// <summary>
		/// Returns a row per record for Obs0 and Obs1, or a row per power-failure event for Obs3.
		/// It also sets obs.FirstRegister and obs.LastRegister from the timestamps it reads.
		/// </summary>
		private object[,] ConvertRawData(int Rows, int Columns, Observacao SelecObs, ObservationBase obs)
		{
			object[,] RawData;
			
			int col = 0;
            if(SelecObs != Observacao.Obs3)
            {
                RawData = new object[Rows, Columns];
                for (int row = 0; row < TotalRegistros; row++)
                {
                    try
                    {
                        col = 0;
                        // Each record starts at idxRegistros plus a whole number of RegSize
                        // strides, so one record misread never shifts the next.
                        BufferPos = idxRegistros + (RegSize * row);
                        // A date that DateTime rejects, such as month 13, skips the row and leaves
                        // its cells null.
                        try
                        {
                            RawData[row, col++] = ConvertDate(BufferPos);
                        }
                        catch
                        {
                            continue;
                        }
                        // A zero day marks an empty record; its timestamp cell has already been
                        // written, but its data cells stay null.
                        if (InvalidRow) continue;
                        if (row == 0)
                        {
                            obs.FirstRegister = PnPAL.DataConversionHub.LongHexToDateTime(ConvertDate(BufferPos));
                        }
                        if (row == TotalRegistros - 1)
                        {
                            obs.LastRegister = PnPAL.DataConversionHub.LongHexToDateTime(ConvertDate(BufferPos));
                        }

                        // The 7 date bytes plus 3 more precede the data fields of each record.
                        BufferPos +=  10;
                        // The call order must follow the byte layout of a record, because each
                        // method continues from the BufferPos left by the previous one. InserirPF
                        // must also come before InserirPotencia, which writes the PF column that
                        // InserirPF reserved.
                        if (SelecObs == Observacao.Obs0)
                        {
                            col = InserirTensao(RawData, row, col, BufferPos);
                            col = InserirMinMaxTensao(RawData, row, col, BufferPos);

                            col = InserirCorrente(RawData, row, col, BufferPos);
                            col = InserirMinMaxCorrente(RawData, row, col, BufferPos);

                            col = InserirPF(RawData, row, col, BufferPos);
                            col = InserirMinMaxPF(RawData, row, col, BufferPos);

                            col = InserirPotencia(RawData, row, col, BufferPos);

                            col = this.InserirEnergia(RawData, row, col, BufferPos);
                        }
                        if (SelecObs == Observacao.Obs1)
                        {
                            // Harmonic data follows the measurement fields, so their enabled sizes
                            // are skipped first.
                            BufferPos = this.OffsetObs0(this.BufferPos);

                            col = this.InserirTHDTensao(RawData, row, col, BufferPos);
                            col = this.InserirTHDCorrente(RawData, row, col, BufferPos);

                            col = this.InserirHarmTensao(RawData, row, col, BufferPos);
                            col = this.InserirHarmCorrente(RawData, row, col, BufferPos);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reading past the end of Buffer stops the conversion at this row.
                        // TotalRegistros becomes row + 1 and the last timestamp comes from the
                        // previous row. Cells of this and later rows stay null, and the array
                        // keeps its full size. A failure on row 0 propagates.
                        if(ex is ArgumentOutOfRangeException || ex is IndexOutOfRangeException)
                        {
                            if(row != 0)
                            {
                                obs.LastRegister = PnPAL.DataConversionHub.LongHexToDateTime((long)RawData[row - 1, 0]);
                                TotalRegistros = row + 1;
                                return RawData;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        throw;
                    }
                }
            }
            else
            {
                // The disturbance events carry no year, so the year of the first measurement
                // record is used for all of them.
                BufferPos = idxRegistros;
                long headerRegisterStart = ConvertDate(BufferPos);
                int headerBlockYear = PnPAL.DataConversionHub.LongHexToDateTime(headerRegisterStart).Year;
                // Events are stored right after the Rows records, in 10-byte slots.
                BufferPos = idxRegistros + (RegSize * Rows);
                int totalRowFaltaEnergia = CalculaTotalFaltas(BufferPos);
                int colFaltaEnergia = 5;
                RawData = new object[totalRowFaltaEnergia, colFaltaEnergia];
                // Overrides the row and column counts that GerarBlb(Observacao) set from the
                // measurement header.
                obs.RowsCount = totalRowFaltaEnergia;
                obs.ColumnsCount = colFaltaEnergia;

                for (int row = 0; row < totalRowFaltaEnergia; row++)
                {
                    col = 0;
                    InserirFaltaDeEnergia(RawData, row, col, BufferPos, headerBlockYear);
                    BufferPos += 10;
                    // Row 0 sets LastRegister and the final row sets FirstRegister, so the code
                    // takes the events as stored newest first.
                    if (row == 0)
                    {
                        obs.LastRegister = PnPAL.DataConversionHub.LongHexToDateTime((long)RawData[row,0]);
                    }
                    if (row == totalRowFaltaEnergia - 1)
                    {
                        obs.FirstRegister = PnPAL.DataConversionHub.LongHexToDateTime((long)RawData[row, 0]);
                    }
                }
            }
			
			

			return RawData;
		}
		/// <summary>
		/// Looks at 20 fixed 10-byte slots and counts those whose first byte is non-zero. It reads
		/// up to 190 bytes past BufferPos, so a shorter buffer throws and the Obs3 observation is
		/// dropped.
		/// </summary>
		private int CalculaTotalFaltas(int BufferPos)
		{
			int totalFalta = 0;
			for (int i = 0; i < 20; i++)
			{
				if ((this.Buffer[BufferPos + (10 * i)] > 0x00) /*última data = 0 (limite)*/)
				{
					totalFalta++;	
				}
			}
			return totalFalta;
		}

		private int OffsetObs1(int BufferPos)
		{
			if (this.BlocoReg.THDTensao.IsEnabled)
			{
				BufferPos += 8; //Tamanho faixa tensao
			}
			if (this.BlocoReg.THDCorrente.IsEnabled)
			{
				BufferPos += 8; // Tamanho faixa corrente
			}
			if (this.BlocoReg.HarmTensao.IsEnabled)
			{
				BufferPos += 170;
			}
			if (this.BlocoReg.HarmCorrente.IsEnabled)
			{
				BufferPos += 170;
			}
			return BufferPos;
		}

		/// <summary>
		/// Returns BufferPos advanced past every enabled measurement block. Each size must equal
		/// what the matching Inserir* method consumes: voltage 10, voltage min/max 14, current 10,
		/// current min/max 14, PF 8, PF min/max 14, power 26 (P600, SMCM) or 8 (P300), energy 26.
		/// </summary>
		private int OffsetObs0(int BufferPos)
		{
			if (this.BlocoReg.Tensao.IsEnabled)
			{
				BufferPos += 10;
			}
			if (this.BlocoReg.TensaoMinMax.IsEnabled)
			{
				BufferPos += 14;
			}
			if (this.BlocoReg.Corrente.IsEnabled)
			{
				BufferPos += 10;
			}
			if (this.BlocoReg.CorrenteMinMax.IsEnabled)
			{
				BufferPos += 14;
			}
			if (this.BlocoReg.PF.IsEnabled)
			{
				BufferPos += 8;
			}
			if (this.BlocoReg.PFMinMax.IsEnabled)
			{
				BufferPos += 14;
			}
			if (this.BlocoReg.Potencia.IsEnabled)
			{
				if ((this.Equipamento == Target.P600)|| (this.Equipamento == Target.SMCM))
				{
					BufferPos += 26;
				}
				else if (this.Equipamento == Target.P300)
				{
					BufferPos += 8;
				}
			}
			if (this.BlocoReg.Energia.IsEnabled)
			{
				BufferPos += 26;
			}
			return BufferPos;
		}

		/// <summary>
		/// Builds the headers in the same order and count as the columns that ConvertRawData
		/// writes. Each header's Position and PositionInRawData are set to its column, which is col
		/// + 1 because column 0 is the timestamp. The numbers passed to ElementAt are list indices
		/// into the CSV template, not positions.
		/// </summary>
		private List<Header> InsereHeaders(Memoria BlocoReg, int Ligacao, Observacao SelecObs,ObservationBase obs)
		{
			List<Header> listH = new List<Header>();

			// A fresh template list is read on every call, so the headers changed below do not
			// carry over to another observation.
			List<Header> HeaderOriginal = LeHeaderCSV();
			Header h;
			int col = 0;

			listH.Add(HeaderOriginal.ElementAt(0));	// Raw data 
			
			int start = 0;
			if (SelecObs == Observacao.Obs0)
			{
				// Six columns, matching InserirTensao: four template voltage headers (wye or delta
				// set), the frequency header at 21, then a per-device status header typed as
				// ValidRecord.
				if (BlocoReg.Tensao.IsEnabled) // tensao
				{
					if (Ligacao == 0) //estrela
					{
						start = 1; //inicio do bloco de tensao estrela no csv
						for (int i = start; i < start + 4; i++, col++)
						{
							h = HeaderOriginal.ElementAt(i);
							h.PositionInRawData = col+1; // +1 pq coluna 0 é sempre timestamp
							h.Position = col+1;
							listH.Add(h);
						}
                        h = HeaderOriginal.ElementAt(21);
						h.PositionInRawData = col + 1;
						h.Position = col + 1;
						listH.Add(h);
                        col++;
                        if (Equipamento == Target.SMCM)
                            h = HeaderOriginal.ElementAt(161);
                        else if (Equipamento == Target.P600)
                            h = HeaderOriginal.ElementAt(311);
                        else if (Equipamento == Target.P300) //não testado
                            h = HeaderOriginal.ElementAt(149);
                        h.PositionInRawData = col + 1;
						h.Position = col + 1;
						h.Type = typeof(ValidRecord);
						listH.Add(h);
						col++;
					}
					else //triangulo/delta
					{
						start = 11; //inicio do bloco de tensao triangulo/delta no csv
						for (int i = start; i < start + 4; i++, col++)
						{
							h = HeaderOriginal.ElementAt(i);
							h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
							h.Position = col + 1;
							listH.Add(h);
						}
                        h = HeaderOriginal.ElementAt(21);
						h.PositionInRawData = col + 1;
						h.Position = col + 1;
						listH.Add(h);
						col++;
                        if (Equipamento == Target.SMCM)
                            h = HeaderOriginal.ElementAt(161);
                        else if (Equipamento == Target.P600)
                            h = HeaderOriginal.ElementAt(311);
                        else if (Equipamento == Target.P300) //não testado
                            h = HeaderOriginal.ElementAt(149);
						h.PositionInRawData = col + 1;
						h.Position = col + 1;
						h.Type = typeof(ValidRecord);
						listH.Add(h);
						col++;
					}
				}

				// Six headers, matching the six values of InserirMinMaxTensao; the wye set starts
				// at 5 and the delta set at 15.
				if (BlocoReg.TensaoMinMax.IsEnabled)
				{
					if (Ligacao == 0) //estrela
					{
						start = 5;
						for (int i = start; i < start + 6; i++, col++)
						{
							h = HeaderOriginal.ElementAt(i);
							h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
							h.Position = col + 1;
							listH.Add(h); //tensao min, max e average em faixa de 3 colunas
						}
					}
					else
					{
						start = 15; //triangulo/delta
						for (int i = start; i < start + 6; i++, col++)
						{
							h = HeaderOriginal.ElementAt(i);
							h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
							h.Position = col + 1;
							listH.Add(h); //tensao min, max e average em faixa de 3 colunas
						}
					}
				}
				// Five current headers match the four currents plus their average in
				// InserirCorrente; the min/max block adds six.
				if (BlocoReg.Corrente.IsEnabled)
				{
					start = 22;
					for (int i = start; i < start + 5; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
						h.Position = col + 1;
						listH.Add(h);
                    }
				}
				if (BlocoReg.CorrenteMinMax.IsEnabled)
				{
					start = 27;
					for (int i = start; i < start + 6; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
						h.Position = col + 1;
						listH.Add(h);
					}
				}
				// Four headers cover the three phase PF values plus the total-PF column that
				// InserirPF reserves.
				if (BlocoReg.PF.IsEnabled)
				{
					start = 33;
					for (int i = start; i < start + 4; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
						h.Position = col + 1;
						listH.Add(h);
					}
				}
				if (BlocoReg.PFMinMax.IsEnabled)
				{
					start = 37;
					for (int i = start; i < start + 6; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
						h.Position = col + 1;
						listH.Add(h);
					}
				}
                // P600 and SMCM take 12 headers for real, reactive, apparent and total power. P300
                // takes 4 voltage headers only when InserirPotencia actually writes columns, under
                // the same condition it checks.
                if (BlocoReg.Potencia.IsEnabled)
                {
                    if((Equipamento == Target.P600)|| (Equipamento == Target.SMCM))
                    {
                        start = 43;
                        for (int i = start; i < start + 12; i++, col++)
                        {
                            h = HeaderOriginal.ElementAt(i);
                            h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
                            h.Position = col + 1;
                            listH.Add(h);
                        }
                    }
                    else if(Equipamento == Target.P300)
                    {
                        if ((this.BlocoReg.Tensao.IsEnabled == false) || (this.Ligacao == 0))
                        {
                            start = 11;
                            for (int i = start; i < start + 4; i++, col++)
                            {
                                h = HeaderOriginal.ElementAt(i);
                                h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
                                h.Position = col + 1;
                                listH.Add(h);
                            }
                        }
                    }
                    
                }

                // Six headers for the six values written by InserirEnergia.
                if (BlocoReg.Energia.IsEnabled)
				{
					start = 55;
					for (int i = start; i < start + 6; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
							h.Position = col + 1;
							listH.Add(h);
					}
				}
			}
			if (SelecObs == Observacao.Obs1)
			{
				int harmonicHeaderCount;
                // Must equal the columns written by InserirHarmTensao and InserirHarmCorrente: 3
                // phases x 15 = 45 on SMCM, 3 x 40 = 120 otherwise.
                if (Equipamento == Target.SMCM)
					harmonicHeaderCount = 45; //15*3 (3 bytes) tensão
                else
					harmonicHeaderCount = 45+75;

				if (this.BlocoReg.THDTensao.IsEnabled)
				{
					if (this.Equipamento == Target.P300)
					{
						start = 22; //offset bateria
					}
					else
					{
						start = 61; //offset bateria
					}
					
					for (int i = start; i < start + 3; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
						h.Position = col + 1;
						listH.Add(h);
					}
				}
				if (this.BlocoReg.THDCorrente.IsEnabled)
				{
					start = 64; //offset bateria

					for (int i = start; i < start + 3; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
						h.Position = col + 1;
						listH.Add(h);
					}
				}
				if (this.BlocoReg.HarmTensao.IsEnabled)
				{
					if (this.Equipamento == Target.P300)
					{
						start = 25; //offset bateria 
			        }
			        else
			        {
						start = 67; //offset bateria 
			        }

			        for (int i = start; i < start + harmonicHeaderCount; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
						h.Position = col + 1;
						listH.Add(h);
					}
				}
				if (this.BlocoReg.HarmCorrente.IsEnabled)
				{
					if (Equipamento == Target.SMCM)
						start = 112; //offset bateria
					else
						start = 187; //offset bateria

					for (int i = start; i < start + harmonicHeaderCount; i++, col++)
					{
						h = HeaderOriginal.ElementAt(i);
						h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
							h.Position = col + 1;
							listH.Add(h);
					}
				}
			}
			// Four headers after the timestamp, typed to match the four columns after column 0 in
			// InserirFaltaDeEnergia: start as DateTime, a zero int, duration as float and a code
			// as DisturbiosPQ600.
			if (SelecObs == Observacao.Obs3)
			{
				if (Equipamento == Target.SMCM)
				{
					h = HeaderOriginal.ElementAt(158);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(DateTime);
				}
				else if (Equipamento == Target.P300)
				{
					h = HeaderOriginal.ElementAt(146);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(DateTime);
				}
				else
				{
					h = HeaderOriginal.ElementAt(308);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(DateTime);
				}
				listH.Add(h);
				col++;
				if (Equipamento == Target.SMCM)
				{
					h = HeaderOriginal.ElementAt(160);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(int);
				}
				else if (Equipamento == Target.P300)
				{
					h = HeaderOriginal.ElementAt(148);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(int);
				}
				else
				{
					h = HeaderOriginal.ElementAt(310);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(int);
				}
				listH.Add(h);
				col++;

				if (Equipamento == Target.SMCM)
				{
					h = HeaderOriginal.ElementAt(157);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(float);
				}
				else if (Equipamento == Target.P300)
				{
					h = HeaderOriginal.ElementAt(145);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(float);
				}
				else
				{
					h = HeaderOriginal.ElementAt(307);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(float);
				}
				listH.Add(h);
				col++;

				if (Equipamento == Target.SMCM)
				{
					h = HeaderOriginal.ElementAt(159);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(DisturbiosPQ600);
				}
				else if (Equipamento == Target.P300)
				{
					h = HeaderOriginal.ElementAt(147);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(DisturbiosPQ600);
				}
				else
				{
					h = HeaderOriginal.ElementAt(309);
					h.PositionInRawData = col + 1; // +1 pq coluna 0 é sempre timestamp
					h.Position = col + 1;
					h.Type = typeof(DisturbiosPQ600);
				}
				listH.Add(h);
			}

			return listH;
		}

		/// <summary>
		/// Loads the device's embedded CSV template. Each line is split on commas into position, a
		/// hex value with a two-character prefix, label and name, and lines whose first field
		/// starts with "I" are skipped. Position 0 is typed DateTime and any other position float.
		/// </summary>
		private List<Header> LeHeaderCSV()
		{
			List<Header> vetorHeader = new List<Header>();

			var path = AppDomain.CurrentDomain.BaseDirectory;

			StreamReader oSR = null;

			if (Equipamento == Target.SMCM)
			{
				oSR = new StreamReader(Utils.LoadXMLFile.GetStream(Utils.EnderecoMemoriaSMCM), true);
			}
			else if (Equipamento == Target.P600)
			{
				oSR = new StreamReader(Utils.LoadXMLFile.GetStream(Utils.EnderecoMemoriaP600), true);
			}
			else if (Equipamento == Target.P300)
			{
				oSR = new StreamReader(Utils.LoadXMLFile.GetStream(Utils.EnderecoMemoriaP300), true);
			}

			while (!oSR.EndOfStream)
			{
				string[] ssp = oSR.ReadLine().Split(new char[] { ',' });
				string str = ssp[0];
				if (str.Substring(0, 1) != "I")
				{
				    Type tp;
					if (Convert.ToInt32(ssp[0]) == 0)
					{
						tp = typeof (DateTime);
					}
				    else
				    {
				        tp = typeof (float);
				    }
					vetorHeader.Add(new Header
					{
						HexValue = (ulong)Convert.ToInt64(ssp[1].Substring(2), 16),
						Label = ssp[2],
						Name = ssp[3],
						Position = Convert.ToInt32(ssp[0]),
						PositionInRawData = Convert.ToInt32(ssp[0]),
						Type = tp,
						IsVisible = true
					});
				}
			}

			return vetorHeader;
		}

		/// <summary>
		/// Reads 7 bytes in the order hour, minute, second, day, month, year since 2000, and
		/// quarter seconds. A last byte of 2 adds 500 ms, while a value of 4 or more gives 1000 ms
		/// or more, which DateTime rejects with ArgumentOutOfRangeException.
		/// </summary>
		private long ConvertDate(int idx) // busca hora, min, s, dia, mês, ano; converte para hex
		{
			uint Hora = (uint)this.Buffer[idx++];
			uint Minuto = (uint)this.Buffer[idx++];
			uint Segundo = (uint)this.Buffer[idx++];

			uint Dia = this.Buffer[idx++];
			uint Mes = (uint)this.Buffer[idx++];
			uint Ano = (uint)this.Buffer[idx++];
			uint Ms = (uint)this.Buffer[idx];
			DateTime t;
			// A zero day means an empty slot: it yields the default DateTime and flags the row as
			// invalid.
			if (Dia > 0)
			{
				t =  new DateTime(2000 + (int)Ano, (int)Mes, (int)Dia, (int)Hora, (int)Minuto, (int)Segundo,(int)Ms*250);
				InvalidRow = false;
			}
			else
			{
				t = new DateTime();
				InvalidRow = true;
			}
			return PnPAL.DataConversionHub.DateTimeToLongHex(t);
		}

		/// <summary> 
		/// Busca as informações de tensão e converte para float, calcula a média e adiciona aos dados do registro
		/// </summary>
		private int InserirTensao(object[,] RawData, int row, int column, int Pos)
		{
			
			if (this.BlocoReg.Tensao.IsEnabled)
			{
				float average = 0;
				for (int i = 0; i < 3; i++)
				{
					var tensao = this.ConvertVolt(Pos, this.RTP);
					RawData[row, column++] = tensao;
					average += (float)PnPAL.DataConversionHub.HexToFloat((int)tensao);
					Pos += 2;
				}

				// The average is taken from the three scaled phase values, decoded back to float
				// before summing.
				RawData[row, column++] = (uint) (average / 3).FloatToHex();
				// Frequency and status come from the same 2-byte word: the low 15 bits over 100
				// give the frequency and the top bit gives the status. For example, 0x9770 gives
				// 60.00 and status 1.
				RawData[row, column++] = this.ConvertFreq(Pos);
				RawData[row, column++] = this.ConvertStatus(Pos);
				// Skips the shared frequency/status word and two more bytes, so the block uses 10
				// bytes in all.
				Pos += 4;
			}
			this.BufferPos = Pos;
			return column;
		}

		/// <summary>
		/// Six scaled voltages of 2 bytes each plus 2 trailing bytes, 14 bytes in all.
		/// </summary>
		private int InserirMinMaxTensao(object[,] RawData, int row, int column, int Pos)
		{
			if (BlocoReg.TensaoMinMax.IsEnabled)
			{
				for (int i = 0; i < 6; i++)
				{
					uint tensao = this.ConvertVolt(Pos, this.RTP);
					RawData[row, column++] = tensao;
					Pos += 2;

				}
				Pos += 2;
			}
			this.BufferPos = Pos;
			return column;
		}
		private int InserirCorrente(object[,] RawData, int row, int column, int Pos)
		{
			uint corrente = 0;
			if (BlocoReg.Corrente.IsEnabled)
			{
                float average = 0;
				for (int i = 0; i < 4; i++)
				{
					corrente = this.ConvertAmp(Pos, this.RTC);
					RawData[row, column++] = corrente;
                    // Only the first three currents enter the average; the fourth is written but
                    // not averaged. The block uses 4 x 2 + 2 = 10 bytes.
                    if (i < 3)
                        average += (float)PnPAL.DataConversionHub.HexToFloat((int)corrente);
                    Pos += 2;
				}
                RawData[row, column++] = (uint)(average / 3).FloatToHex();

                Pos += 2;
			}
			
			this.BufferPos = Pos;
			return column;
		}

		/// <summary>
		/// Six scaled currents plus 2 trailing bytes, 14 bytes in all.
		/// </summary>
		private int InserirMinMaxCorrente(object[,] RawData, int row, int column, int Pos)
		{
			uint Corrente = 0;
			if (BlocoReg.CorrenteMinMax.IsEnabled)
			{
				for (int i = 0; i < 6; i++)
				{
					Corrente = this.ConvertAmp(Pos, this.RTC);
                    RawData[row, column++] = Corrente;
					Pos += 2;
				}
				Pos += 2;
			}
			this.BufferPos = Pos;
			return column;
		}

		private int InserirPF(object[,] RawData, int row, int column, int Pos)
		{
			if (BlocoReg.PF.IsEnabled)
			{
				for (int i = 0; i < 3; i++)
				{
					var pf = (uint)this.ConvertPF(Pos).FloatToHex();
					RawData[row, column++] = pf;
					Pos += 2;
				}
				// Reserves the next column and remembers its index, and column++ skips past it.
				// InserirPotencia fills it with the total power factor later in the same row.
				this.ColPFTotal = column++;
				Pos += 2;
			}
			else
			{
				ColPFTotal = -1;
			}
			this.BufferPos = Pos;
			return column;
		}
		
		/// <summary>
		/// Six power-factor values plus 2 trailing bytes, 14 bytes in all.
		/// </summary>
		private int InserirMinMaxPF(object[,] RawData, int row, int column, int Pos)
		{
			if (BlocoReg.PFMinMax.IsEnabled)
			{
				for (int i = 0; i < 6; i++)
				{
					var pf = (uint)this.ConvertPF(Pos).FloatToHex();
					RawData[row, column++] = pf;
					Pos += 2;
				}
				Pos += 2;
			}
			this.BufferPos = Pos;
			return column;
		}

		private int InserirPotencia(object[,] RawData, int row, int column, int Pos)
		{
			if ((Equipamento == Target.P600) || (Equipamento == Target.SMCM))
			{
				float[] Preal = new float[3];
				float[] Preativa = new float[3];
				float[] Paparente = new float[3];

				float SumP = 0;
				float SumQ = 0;
				float SumS = 0;

				if (this.BlocoReg.Potencia.IsEnabled)
				{
					// Three real and then three reactive big-endian floats, each multiplied by
					// 1000. Apparent power per phase is sqrt(P^2 + Q^2), so P 300 and Q 400 give S
					// 500. The block uses 6 x 4 + 2 = 26 bytes.
					for (int i = 0; i < 3; i++)
					{
						Preal[i] = GetFloat(Pos) * 1000;
						SumP = SumP + Preal[i];
						RawData[row, column++] = (uint)Preal[i].FloatToHex();
						Pos += 4;
					}
					for (int t = 0; t < 3; t++)
					{
						Preativa[t] = GetFloat(Pos) * 1000;
						SumQ = SumQ + Preativa[t];
						RawData[row, column++] = (uint)Preativa[t].FloatToHex();
						Pos += 4;
					}
					for (int p = 0; p < 3; p++)
					{
						Paparente[p] = (float)System.Math.Sqrt((System.Math.Pow(Preal[p], 2)) + (System.Math.Pow(Preativa[p], 2)));
						SumS = SumS + Paparente[p];
						RawData[row, column++] = (uint)Paparente[p].FloatToHex();
					}
					RawData[row, column++] = (uint)SumP.FloatToHex();
					RawData[row, column++] = (uint)SumQ.FloatToHex();
					RawData[row, column++] = (uint)SumS.FloatToHex();

					float totalPf = this.CalculaPFTotal(SumP, SumQ, SumS);

					// Writes back into the column that InserirPF reserved earlier in this row.
					if (this.ColPFTotal >= 0)
						RawData[row, this.ColPFTotal] = (uint)totalPf.FloatToHex();
					Pos += 2;
				}
				this.BufferPos = Pos;
			}
			else if (this.Equipamento == Target.P300)
			{
				//Equipamento bugado. O primeiro registro da potencia é a tensao, o segundo é a potencia. 
				//Outros registros são a potencia.
				if ((this.BlocoReg.Tensao.IsEnabled) && (this.Ligacao > 0) && (this.BlocoReg.Potencia.IsEnabled))
				{
					// This case writes no columns, which matches the four columns removed in
					// GerarBlb and the missing P300 headers in InsereHeaders.
					Pos += 8;
					this.BufferPos = Pos;
				}
				else
				{
					// Skips the THD (8 bytes) and harmonic (170 bytes) voltage blocks when
					// enabled, then reads three scaled voltages and their average.
					if (this.BlocoReg.Potencia.IsEnabled)
					{
						if (this.BlocoReg.THDTensao.IsEnabled)
						{
							Pos += 8;
						}
						if (this.BlocoReg.HarmTensao.IsEnabled)
						{
							Pos += 170;
						}
						float average = 0;
						for (int i = 0; i < 3; i++)
						{
							uint tensao = this.ConvertVolt(Pos, this.RTP);
							RawData[row, column++] = tensao;
							average += (float)PnPAL.DataConversionHub.HexToFloat((int)tensao);
							Pos += 2;
						}
						RawData[row, column++] = (uint)(average / 3).FloatToHex();

						Pos += 2;
						this.BufferPos = Pos;

					}
				}
			}

			return column;
		}

        /// <summary>
        /// Power factor is |SumP / SumS|, capped at 1, and made negative when P and Q have opposite
        /// signs. For example, SumP 300, SumQ -400 and SumS 500 give -0.6.
        /// </summary>
        private float CalculaPFTotal(float SumP, float SumQ, float SumS)
		{
			var valor = SumP / SumS;
			
			float pfTotal = System.Math.Abs(valor);

			if (pfTotal > 1)
				pfTotal = 1;
			
			if (SumP * SumQ < 0)
			{
				pfTotal *= -1;
			}

			return pfTotal;
		}

		/// <summary>
		/// Six big-endian floats, each divided by 1000, plus 2 trailing bytes, 26 bytes in all.
		/// </summary>
		private int InserirEnergia(object[,] RawData, int row, int column, int Pos)
		{
			if (this.BlocoReg.Energia.IsEnabled)
			{
				for (int i = 0; i < 6; i++)
				{
					var energia = (uint)(this.GetFloat(Pos) / 1000).FloatToHex();
					RawData[row, column++] = energia;
					Pos += 4;
				}

				
				Pos += 2;
			}
			this.BufferPos = Pos;
			return column;
		}
		/// <summary>
		/// Three THD values of 2 bytes each, plus 2 more bytes except on SMCM, so the block uses 8
		/// bytes, or 6 on SMCM.
		/// </summary>
		private int InserirTHDTensao(object[,] RawData, int row, int column, int Pos)
		{
			if (this.BlocoReg.THDTensao.IsEnabled)
			{
				// On P300 with power enabled, this block is read starting 8 bytes before the
				// position left by OffsetObs0.
				if ((this.Equipamento == Target.P300)&&(this.BlocoReg.Potencia.IsEnabled))
				{
					Pos -= 8;
				}
				for (int i = 0; i < 3; i++)
				{
					var thd = (uint)(this.ConvertTHD(Pos)).FloatToHex();
					RawData[row, column++] = thd;
					Pos += 2;
				}
				if (Equipamento != Target.SMCM)
					Pos +=2;
			}
			this.BufferPos = Pos;
			return column;
		}
		/// <summary>
		/// Three THD values plus 2 trailing bytes, 8 bytes in all, on every device.
		/// </summary>
		private int InserirTHDCorrente(object[,] RawData, int row, int column, int Pos)
		{
			if (this.BlocoReg.THDCorrente.IsEnabled)
			{
				for (int i = 0; i < 3; i++)
				{
					var thd = (uint)(this.ConvertTHD(Pos)).FloatToHex();
					RawData[row, column++] = thd;
					Pos += 2;
				}
				Pos += 2;
			}
			this.BufferPos = Pos;
			return column;
		}
		/// <summary>
		/// Each phase has 5 groups of three values on SMCM. On the other models it has 14 groups,
		/// and the last group holds one value. That gives 15 or 40 columns per phase, and 45 or 120
		/// (45+75) over three phases, which must equal harmonicHeaderCount in InsereHeaders.
		/// </summary>
		private int InserirHarmTensao(object[,] RawData, int row, int column, int Pos)
		{
			int Harmonica = 0;

			if (this.Equipamento == Target.SMCM)
			{
				Harmonica = 5;
			}
			else
			{
				Harmonica = 14;
			}

			if (this.BlocoReg.HarmTensao.IsEnabled)
			{
				for (int i = 0; i < 3; i++)// for para extrair as 3 fases
				{
					for (int j = 0; j < Harmonica; j++) //for para extrair os grupos de harmonicas da fase
					{
						// Each group is one 4-byte integer holding three values; in the last group
						// of the non-SMCM layout, only the first is kept.
						var harmonicas = this.ConvertHarmonicos(Pos);
						var harmonicasHex = new uint[3];
						int tam = 0;
						if (this.Equipamento == Target.SMCM)
						{
							tam = 3;
						}
						else
						{
							if (j < (Harmonica - 1))
							{
								tam = 3;
							}
							else
							{
								tam = 1; //no último grupo só é guardado um valor
							}
						}

						for (int k = 0; k < tam; k++)// for para inserir as harmonicas em hex
						{
							harmonicasHex[k] = (uint)(harmonicas[k]).FloatToHex();
							RawData[row, column++] = harmonicasHex[k];
						}
						Pos += 4;
					}
				}
				// On non-SMCM devices the block is 3 x 14 x 4 + 2 = 170 bytes, the size the P300
				// power branch skips; on SMCM it is 60 bytes.
				if (this.Equipamento != Target.SMCM)
				{
					Pos += 2;
				}
			}
			this.BufferPos = Pos;
			return column;
		}

		/// <summary>
		/// Same group layout as InserirHarmTensao, but the 2 trailing bytes are skipped on every
		/// device, so SMCM uses 62 bytes and the others 170.
		/// </summary>
		private int InserirHarmCorrente(object[,] RawData, int row, int column, int Pos)
		{
			int Harmonica = 0;

			if (this.Equipamento == Target.SMCM)
			{
				Harmonica = 5;
			}
			else
			{
				Harmonica = 14;
			}

			if (this.BlocoReg.HarmCorrente.IsEnabled)
			{
				for (int i = 0; i < 3; i++)// for para extrair as 3 fases
				{
					for (int j = 0; j < Harmonica; j++) //for para extrair os grupos de harmonicas da fase
					{
						var harmonicas = ConvertHarmonicos(Pos);
						var harmonicasHex = new uint[3];
						int tam = 0;
						if (Equipamento == Target.SMCM)
						{
							tam = 3;
						}
						else
						{
							if (j < (Harmonica - 1))
							{
								tam = 3;
							}
							else
							{
								tam = 1; //no último grupo só é guardado um valor
							}
						}

						for (int k = 0; k < tam; k++)// for para inserir as harmonicas em hex
						{
							harmonicasHex[k] = (uint)(harmonicas[k]).FloatToHex();
							RawData[row, column++] = harmonicasHex[k];
						}
						Pos += 4;
					}
				}
				Pos += 2;
			}
			this.BufferPos = Pos;
			return column;
		}

		private void InserirFaltaDeEnergia(object[,] RawData, int row, int column, int BufferPos, int Year)
		{
			// C# evaluates the arguments left to right. Each 5-byte half is day, month, hour,
			// minute, second, with Year inserted third. The text is parsed as day/month/year
			// regardless of the current culture.
			DateTime startTime = DateTime.ParseExact(String.Format("{0:d2}/{1:d2}/{2:d2} {3:d2}:{4:d2}:{5:d2}", Buffer[BufferPos++], Buffer[BufferPos++], Year, Buffer[BufferPos++], Buffer[BufferPos++], Buffer[BufferPos++]), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
			DateTime endTime = DateTime.ParseExact(String.Format("{0:d2}/{1:d2}/{2:d2} {3:d2}:{4:d2}:{5:d2}", Buffer[BufferPos++], Buffer[BufferPos++], Year, Buffer[BufferPos++], Buffer[BufferPos++], Buffer[BufferPos++]), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

			// The columns are the start time in long hex and in short hex, a zero, the duration in
			// seconds as float, and code 4. A start of 10:00:00 and an end of 10:02:30 give 150.
			RawData[row, column++] = startTime.DateTimeToLongHex();
			RawData[row, column++] = (uint)startTime.DateTimeToHex();
			RawData[row, column++] = (uint)0x00000000;
			RawData[row, column++] = (uint)((float)endTime.Subtract(startTime).TotalSeconds).FloatToHex();
			RawData[row, column++] = (uint)0x00000004;
		}

		/// <summary>
		/// Splits a big-endian int into three decimal groups of three digits, each divided by 10:
		/// 123456789 gives 12.3, 45.6 and 78.9.
		/// </summary>
		private float[] ConvertHarmonicos(int Pos)
		{
			int hexDecimal = this.GetInt32(Pos);
			
			// Integer division runs before the float assignment, so only the top digits remain.
			float h = hexDecimal /1000000;
			var h1 = (float)(h / 10);

			h = (hexDecimal / 1000) % 1000;
			var h2 = (float)(h / 10);

			h = hexDecimal % 1000;
			var h3 = (float)(h / 10);
			
			return new[] {h1, h2, h3};
		}

		/// <summary>
		/// Value in tenths, so 57 gives 5.7; negative raw values become 0.
		/// </summary>
		private float ConvertTHD(int Pos)
		{
			int thd = this.GetInt16(Pos);
			if (thd >= 0)
				return (float)(thd / 10.0);
			return (float)0.0;
		}

		/// <summary>
		/// Raw tenths times the RTP multiplier, returned as float bits in a uint: 2200 with RTP 1
		/// gives 220.0.
		/// </summary>
		private uint ConvertVolt(int Pos, float Multiplicador)
		{
			uint Tensao = (uint)this.GetInt16(Pos);
			float AuxTensao = (float)Tensao / 10;
			return (uint)((AuxTensao * Multiplicador).FloatToHex());
		}

		/// <summary>
		/// SMCM stores thousandths, and other devices store tenths when Alicate exceeds 500,
		/// hundredths otherwise. Alicate is read only for P600 and keeps its last value on other
		/// devices. Raw 1234 with RTC 1 gives 123.4 when Alicate is 1000 and 12.34 when it is 200.
		/// </summary>
		private uint ConvertAmp(int Pos, float Multiplicador)
		{
			uint Corrente = (uint)this.GetInt16(Pos);
			float AuxCorrente;
			if (this.Equipamento == Target.SMCM)
			{
				AuxCorrente = Corrente / 1000.0f;
			}
			else if (this.Alicate > 500)
			{
				AuxCorrente = (float)Corrente / 10; ; //Ct 2500 -> CT primario/ct secundario = 250. O valor não está sendo armazenado da forma correta
			}
			else
			{
				AuxCorrente = (float)Corrente / 100; ;
			}
			return (uint)((AuxCorrente * Multiplicador).FloatToHex());
		}

		private uint ConvertFreq(int Pos)
		{
			uint FreqH = (uint)this.GetInt16(Pos);
			float Freq = (float)(FreqH & 0x7FFF) / 100;
			return (uint)Freq.FloatToHex();
		}

		/// <summary>
		/// Returns 1 when the top bit of the frequency word is set, otherwise 0.
		/// </summary>
		private uint ConvertStatus(int Pos)
		{
			uint Status = 0;
			uint Aux = (uint)this.GetInt16(Pos);
			if ((0x8000 & Aux) != 0)
				Status = 1;
			else
				Status = (uint)0x00;
			return Status;
		}

		/// <summary>
		/// Raw values above 1000 wrap to negatives: 950 gives 0.95, and 1050 gives -950, which is
		/// -0.95.
		/// </summary>
		private float ConvertPF(int Pos)
		{
			int pf = this.GetInt16(Pos);
		    if (pf > 1000)
		        pf = pf - 2000;
            return pf/1000f;
		}

		/// <summary>
		/// Any read past the end of Buffer surfaces here as IndexOutOfRangeException, which
		/// ConvertRawData uses to truncate the rows.
		/// </summary>
		private byte[] ExtraiParteBuffer(int Start, int Count)
		{
			var bytes = new byte[Count];

			for (var i = 0; i < Count; i++)
			{
				bytes[i] = this.Buffer[Start + i];
			}

			return bytes;
		}

		/// <summary>
		/// File values are big-endian, so the bytes are reversed on little-endian hosts before
		/// BitConverter decodes them. The same holds for GetInt16, GetInt32 and GetTotalRegistros.
		/// </summary>
		private float GetFloat(int idx)
		{
			float fret = 0;
			var bytes = this.ExtraiParteBuffer(idx, 4);
			if (BitConverter.IsLittleEndian)
			{
				fret = BitConverter.ToSingle(bytes.Reverse().ToArray(), 0);
			}
			else
			{
				fret = BitConverter.ToSingle(bytes, 0);
			}
			return fret;
		}

		/// <summary>
		/// Sign-extends a 16-bit value: bytes 0x01 0x2C give 300 and 0xFF 0xFF give -1.
		/// </summary>
		private int GetInt16(int idx)
		{
			var iret = 0;
			var bytes = ExtraiParteBuffer(idx, 2);
			if (BitConverter.IsLittleEndian)
			{
				iret = BitConverter.ToInt16(bytes.Reverse().ToArray(), 0);
			}
			else
			{
				iret = BitConverter.ToInt16(bytes, 0);
			}
			return iret;
		}

		private int GetInt32(int idx)
		{
			int iret = 0;
			var bytes = ExtraiParteBuffer(idx, 4);
            
             if (BitConverter.IsLittleEndian)
			{
				iret = BitConverter.ToInt32(bytes.Reverse().ToArray(), 0);
			}
			else
			{
				iret = BitConverter.ToInt32(bytes, 0);
			}
			return iret;
		}

		/// <summary>
		/// Both branches give the raw value divided by 4: raw 60 gives 15 and raw 2 gives 0.5.
		/// </summary>
		private float GetIntervalo()
		{
			float Intervalo = 0;
			int sIntervalo = 0;
			
			sIntervalo = this.GetInt16(idxIntervalo);
			if (sIntervalo >= 4)
			{
				Intervalo = (float)(sIntervalo / 4.0);
			}
			else
			{
				Intervalo = (float)sIntervalo * 15 / 60;
			}

			return Intervalo;
		}

		/// <summary>
		/// If the decoded ASCII is not a valid integer, TryParse sets NumSerie to 0, so 0 is
		/// returned.
		/// </summary>
		private int GetNumSerie()
		{
			int NumSerie = 0; ;

			int len = 7; //Numero de series tem 7 bytes
			byte xorPad = 0xA5; //segundo manual esse é o pad usado, mas foi descoberto que soma 0xa5 referente a existencia de um status register logo apos o CRC-16
			byte[] buffer = new byte[len];
			for (int i = 0; i < len; i++)
			{
				
                buffer[i] = (byte)(this.Buffer[this.idxNSerie + i] ^ xorPad); //operacao xor por bit inicialmente utilizada + ascii para extrair o serial correto unico do equipamento
			}

			int.TryParse(Encoding.ASCII.GetString(buffer), out NumSerie); 

			return NumSerie;
		}

		/// <summary>
		/// Stored in tenths: raw 50 gives an RTC of 5.0.
		/// </summary>
		private float GetRTC()
		{
			return (float)(this.GetInt16(this.idxRTC)) / 10;
		}

		/// <summary>
		/// ASCII decoding turns bytes above 0x7F into '?'.
		/// </summary>
		private string GetString(int Start, int Count)
		{
			return Encoding.ASCII.GetString(this.Buffer, Start, Count);
		}

		private int GetTotalRegistros()
		{
			int Total = 0;
			var bytes = ExtraiParteBuffer(idxTotalRegistros, 4);
			if (BitConverter.IsLittleEndian)
			{
				Total = BitConverter.ToInt32(bytes.Reverse().ToArray(), 0);
			}
			else
			{
				Total = BitConverter.ToInt32(bytes, 0);
			}
			return Total;
		}

		/// <summary>
		/// Serial number, record count and interval sit at the same offsets from the comment end on
		/// every device. With TamanhoComentarios 200, the serial is at 193-199, the total at
		/// 201-204 and the interval at 205-206. The other offsets differ per device.
		/// </summary>
		private void IndicesCabecalho(Target Equipamento)
		{
			idxNSerie = this.TamanhoComentarios - 7;

			idxTotalRegistros = this.TamanhoComentarios + 1;
			idxIntervalo = this.TamanhoComentarios + 5;

			switch (Equipamento)
			{
				case Target.P300:
					idxRTC = this.TamanhoComentarios + 7;
					idxRTP = this.TamanhoComentarios + 9;
					idxRegSize = this.TamanhoComentarios + 13;
					idxRegInfo = this.TamanhoComentarios + 15;
					idxNomeArea = this.TamanhoComentarios + 17;
					idxNumElementos = this.TamanhoComentarios + 29;
					idxLigacao = this.TamanhoComentarios + 30;
					idxRegistros = this.TamanhoComentarios + 32;
					break;

				case Target.SMCM:
					idxRTC = this.TamanhoComentarios + 7;
					idxRTP = this.TamanhoComentarios + 9;
					idxRegSize = this.TamanhoComentarios + 13;
					idxRegInfo = this.TamanhoComentarios + 15;
					idxNomeArea = this.TamanhoComentarios + 17;
					idxLigacao = this.TamanhoComentarios + 29;
					idxRegistros = this.TamanhoComentarios + 34;
					break;

				case Target.P600:
					idxRTC = this.TamanhoComentarios + 7;
					idxRTP = this.TamanhoComentarios + 9;
					idxRegSize = this.TamanhoComentarios + 13;
					idxRegInfo = this.TamanhoComentarios + 15;
					idxNomeArea = this.TamanhoComentarios + 17;
					idxAlicate = this.TamanhoComentarios + 29;
					idxEscala = this.TamanhoComentarios + 31;
					idxLigacao = this.TamanhoComentarios + 33;
					idxNumElementos = this.TamanhoComentarios + 35;
					idxTensaoValida = this.TamanhoComentarios + 36;
					idxRegistros = this.TamanhoComentarios + 38;
					break;
			}

		}

		/// <summary>
		/// Reads byte by byte until EndOfStreamException signals the end, closing the reader there.
		/// Errors from opening the file propagate to the constructor.
		/// </summary>
		private byte[] LerArquivo()
		{
			var reader = new BinaryReader(new FileStream(FileName, FileMode.Open, FileAccess.Read));

			var listAux = new List<byte>();
			try
			{
				while (true)
				{
					listAux.Add(reader.ReadByte());
				}
			}
			catch (EndOfStreamException)
			{
				reader.Close();

			}
			return listAux.ToArray();

		}


    }
}
