/*
 * Moves two tables of special dates between a meter's registers and the application's Holiday
 * list: a block of dtSemDistincao slots and a block of Feriado slots, each slot holding a BCD day
 * and month in one register and BCD years since AnoInicial in another. Reading runs Fetch, which
 * loads the whole register range and keeps only slots that form a real date, then ConvertOut.
 * Writing runs ConvertIn, then Commit, which splits entries by Type and fills every slot of both
 * blocks. ListaFeriado carries the entries between the two steps of each path. Definition supplies
 * the slot counts, so it must be set before either path runs.
 */
using PnPAL;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static DorroVik.TimeOfUse.Serialization.TimeOfUseEquipDefinition;

namespace DorroVik.TimeOfUse.BRAVAZO
{
    public class HolidaysBRAVAZO : IHolidayHandler
    {
        /// <summary>
        /// One date slot: Fetch fills it from registers and IsValid filters it, while ConvertIn
        /// fills it from a Holiday and Commit uses Type to pick the block it is written to.
        /// </summary>
        public class FeriadoBravazo
        {
            public int Day { get; set; }
            public int Month { get; set; }
            public int Year { get; set; }

            /// <summary>
            /// Set only by Fetch: first-block slots get 0 to DiaSemDistincaoSuportados-1, and
            /// Feriado slots continue from there; entries built by ConvertIn keep 0.
            /// </summary>
            public uint Index { get; set; }

            public HolidayType Type { get; set; }
            
            /// <summary>
            /// Leaves Day, Month and Year at 0, which IsValid rejects and which Commit writes out
            /// as padding for unused slots.
            /// </summary>
            public FeriadoBravazo() { }

            public FeriadoBravazo(int Day, int Month, int Year, HolidayType Type)
            {
                this.Day = Day;
                this.Month = Month;
                this.Year = Year;
                this.Type = Type;
            }

            /// <summary>
            /// The DateTime constructor throws ArgumentOutOfRangeException for impossible dates
            /// such as day 0 or 31/4, so check IsValid before calling this.
            /// </summary>
            public DateTime GetDateTime()
            {
                return new DateTime(Year, Month, Day);
            }

            /// <summary>
            /// Rejects the all-zero triple, then rejects anything DateTime refuses or does not
            /// round-trip. Example: an unused slot read back by Fetch becomes 0/0/2000, which is
            /// not all zero, but day 0 makes the constructor throw and the catch returns false.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    if (Day == 0 && Month == 0 && Year == 0) return false;
                    try
                    {
                        var aux3 = GetDateTime();
                        if (aux3.Year != Year || Month != aux3.Month || Day != aux3.Day) return false;
                    }
                    catch
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Shared state: cleared and refilled by Fetch or ConvertIn, then consumed by ConvertOut or
        /// Commit.
        /// </summary>
        public List<FeriadoBravazo> ListaFeriado = new List<FeriadoBravazo>();

        /// <summary>
        /// Years are stored as an offset from this value: 2024 is kept as 24 and written as BCD
        /// 0x24.
        /// </summary>
        private const int AnoInicial = 2000;

        /// <summary>
        /// {0} is the 1-based slot, {1} the register within the slot (1 holds Dia and Mes, 2 holds
        /// Ano) and {2} the field. For example, slot 3's year is "Feriado3[2]/Ano".
        /// </summary>
        private static readonly string MaskFeriado = "Feriado{0}[{1}]/{2}";
        private static readonly string MaskDistincao = "dtSemDistincao{0}[{1}]/{2}";

        /// <summary>
        /// These bound the single LoadRegisters call in Fetch, from the first dtSemDistincao day
        /// register to the year register of Feriado slot 30.
        /// </summary>
        private static readonly string RegPrimeiro = "dtSemDistincao1[1]/Dia";
        private static readonly string RegUltimo = "Feriado30[2]/Ano";


        public void Fetch(Meter equip)
        {
            ProtocolBase protocol = equip.Protocol;
            // Cleared before loading, so a load that returns false leaves an empty list rather
            // than stale dates.
            ListaFeriado.Clear();

            string firstReg = RegPrimeiro;
            string lastReg = RegUltimo;
            //Preenche registradores do range de feriados
            
            if (protocol.LoadRegisters(firstReg, lastReg))
            {

                // Reached only when LoadRegisters returned true; on false nothing is read, and no
                // error is raised here.
                for (int i = 0; i < Definition.DiaSemDistincaoSuportados; i++)
                {
                    FeriadoBravazo day = new FeriadoBravazo();
                    // Each field comes from the register's value decoded from BCD, so raw 0x15
                    // becomes day 15.
                    day.Day = DataConversionHub.ConvertFromBCD(equip.Registers[string.Format(MaskDistincao, i + 1, 1, "Dia")].Value.Value);
                    day.Month = DataConversionHub.ConvertFromBCD(equip.Registers[string.Format(MaskDistincao, i + 1, 1, "Mes")].Value.Value);
                    // Adds AnoInicial back: a stored 0x24 becomes 24, then 2024.
                    day.Year = DataConversionHub.ConvertFromBCD(equip.Registers[string.Format(MaskDistincao, i + 1, 2, "Ano")].Value.Value) + AnoInicial;

                    day.Index = (uint)(i);
                    // A rejected slot is skipped but still consumes its index, so Index values in
                    // the list can have gaps.
                    if (day.IsValid)
                    {
                        ListaFeriado.Add(day);
                    }
                }

                for (int i = 0; i < Definition.FeriadosSuportados; i++)
                {
                    FeriadoBravazo hol = new FeriadoBravazo();
                    hol.Day = DataConversionHub.ConvertFromBCD(equip.Registers[string.Format(MaskFeriado, i + 1, 1, "Dia")].Value.Value);
                    hol.Month = DataConversionHub.ConvertFromBCD(equip.Registers[string.Format(MaskFeriado, i + 1, 1, "Mes")].Value.Value);
                    hol.Year = DataConversionHub.ConvertFromBCD(equip.Registers[string.Format(MaskFeriado, i + 1, 2, "Ano")].Value.Value) + AnoInicial;

                    // Offsets Feriado slots past the first block, so every Index in ListaFeriado
                    // is unique across both blocks.
                    hol.Index = (uint)(i + Definition.DiaSemDistincaoSuportados);
                    if (hol.IsValid)
                    {
                        ListaFeriado.Add(hol);
                    }
                }

            }



        }

        /// <summary>
        /// Appends to Holidays without clearing it, and gives every entry the same localized
        /// placeholder name.
        /// </summary>
        public void ConvertOut(ICollection<Holiday> Holidays)
        {
            foreach (var temp in ListaFeriado)
            {
                Holiday hol = new Holiday();
                hol.Day = temp.GetDateTime();
                // Type is chosen from Index alone: Index 5 and above becomes Holiday, while 0 to 4
                // become Other.
                hol.Type = temp.Index > 4? HolidayType.Holiday : HolidayType.Other;
                hol.Name = Utils.StringLocalizavel("HOLIDAY_NewHoliday");

                Holidays.Add(hol);
            }


        }

        /// <summary>
        /// Replaces the whole list with one entry per Holiday, copying its date and Type; Index
        /// stays 0.
        /// </summary>
        public void ConvertIn(ICollection<Holiday> Holidays)
        {
            ListaFeriado.Clear();
            foreach (var hol in Holidays)
            {
                FeriadoBravazo feriado = new FeriadoBravazo(hol.Day.Day, hol.Day.Month, hol.Day.Year, hol.Type);
                ListaFeriado.Add(feriado);
            }
        }


        /// <summary>
        /// Entries whose Type is neither Other nor Holiday are dropped. Entries beyond the
        /// supported count of their block are not written, because the loops stop at the Definition
        /// counts. Only the Value of each register in equip.Registers is set here.
        /// </summary>
        public void Commit(Meter equip)
        {

            List<FeriadoBravazo> ListaSemDistincao = ListaFeriado.Where(o => o.Type == HolidayType.Other).ToList();
            List<FeriadoBravazo> ListaApenasFeriado = ListaFeriado.Where(o => o.Type == HolidayType.Holiday).ToList();

            // Pads with empty entries so the write loop can index every slot; for example, 2 Other
            // dates with 5 supported slots gives 3 padding entries, whose fields become 0.
            for (int i = ListaSemDistincao.Count; i < Definition.DiaSemDistincaoSuportados; i++)
            {
                ListaSemDistincao.Add(new FeriadoBravazo());
            }

            for (int i = ListaApenasFeriado.Count; i < Definition.FeriadosSuportados; i++)
            {
                ListaApenasFeriado.Add(new FeriadoBravazo());
            }


            for (int i = 0; i < Definition.DiaSemDistincaoSuportados; i++)
            {
                equip.Registers[string.Format(MaskDistincao, i + 1, 1, "Dia")].Value = DataConversionHub.ConvertToBCD(ListaSemDistincao[i].Day);
                equip.Registers[string.Format(MaskDistincao, i + 1, 1, "Mes")].Value = DataConversionHub.ConvertToBCD(ListaSemDistincao[i].Month);

                // Years below AnoInicial, including the 0 of padding entries, are written as 0;
                // 2031 is written as BCD 0x31.
                equip.Registers[string.Format(MaskDistincao, i + 1, 2, "Ano")].Value = ListaSemDistincao[i].Year >= AnoInicial ? DataConversionHub.ConvertToBCD(ListaSemDistincao[i].Year - AnoInicial) : 0;
            }

            for (int i = 0; i < Definition.FeriadosSuportados; i++)
            {
                equip.Registers[string.Format(MaskFeriado, i + 1, 1, "Dia")].Value = DataConversionHub.ConvertToBCD(ListaApenasFeriado[i].Day);
                equip.Registers[string.Format(MaskFeriado, i + 1, 1, "Mes")].Value = DataConversionHub.ConvertToBCD(ListaApenasFeriado[i].Month);
                
                equip.Registers[string.Format(MaskFeriado, i + 1, 2, "Ano")].Value = ListaApenasFeriado[i].Year >= AnoInicial ? DataConversionHub.ConvertToBCD(ListaApenasFeriado[i].Year-AnoInicial) : 0;
            }

        }

        /// <summary>
        /// Returns true in every case; a failure is reported only through the error status set in
        /// the catch.
        /// </summary>
        public bool Read(Meter equip, ICollection<Holiday> Holiday)
        {

            try
            {
                Fetch(equip);

                ConvertOut(Holiday);

            }
            catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus error = new ErrorStatus();

                    // The checks run in order, so a ModbusException maps to Exception even though
                    // it may also match a later test; any other error from the first branch maps
                    // to Communication.
                    ErrorCodes.Error errorCode =
                        ex is PnPAL.Protocol.Modbus.ModbusException ? ErrorCodes.Error.Exception :
                        ex is TimeoutException ? ErrorCodes.Error.Timeout :
                        ex is SerialPortException ? ErrorCodes.Error.SerialportError : ErrorCodes.Error.Communication;

                    ErrorCodes.Modules module = ErrorCodes.Modules.Holidays;
                    ErrorCodes.Operations op = ErrorCodes.Operations.ReadFromEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;

                    error.ErrorCode = ErrorStatus.GetErrorCode(module, op, errorCode, severity);

                    Utils.ShowErrorModbus(ex, error);
                }
                else
                {
                    // Any exception outside the communication types gets an InvalidOperation
                    // status for the read operation.
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Holidays,
                            ErrorCodes.Operations.ReadFromEquip,
                            ErrorCodes.Error.InvalidOperation,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }

            }

            return true;
        }

        /// <summary>
        /// Follows the same pattern as Read for the write direction: it returns true in every case,
        /// and errors are reported through status with the WriteToEquip operation.
        /// </summary>
        public bool Write(Meter equip, ICollection<Holiday> Holiday)
        {
            try
            {
                ConvertIn(Holiday);
                
                Commit(equip);

            }
            catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus error = new ErrorStatus();

                    ErrorCodes.Error errorCode =
                        ex is PnPAL.Protocol.Modbus.ModbusException ? ErrorCodes.Error.Exception :
                        ex is TimeoutException ? ErrorCodes.Error.Timeout :
                        ex is SerialPortException ? ErrorCodes.Error.SerialportError : ErrorCodes.Error.Communication;

                    ErrorCodes.Modules module = ErrorCodes.Modules.Holidays;
                    ErrorCodes.Operations op = ErrorCodes.Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;

                    error.ErrorCode = ErrorStatus.GetErrorCode(module, op, errorCode, severity);

                    Utils.ShowErrorModbus(ex, error);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_WriteToEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Holidays,
                            ErrorCodes.Operations.WriteToEquip,
                            ErrorCodes.Error.InvalidOperation,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }

            }

            return true;

        }


        /// <summary>
        /// Supplies DiaSemDistincaoSuportados and FeriadosSuportados; Fetch and Commit dereference
        /// it, so it must be assigned before they run.
        /// </summary>
        public HolidayDefinition Definition { get; set; }


    }
}
