/*
 * Reads and writes a meter's holiday table through a window of registers. Writing the select
 * register picks a slot, whose day, month, year and optional name registers are then read or
 * written. Read runs Fetch, which copies the valid slots into Feriados, and then ConvertOut, which
 * turns them into Holiday objects. Write runs ConvertIn, which rebuilds Feriados from the caller's
 * holidays, and then Commit, which writes entries of type Other from slot 0 and Holiday entries
 * from slot 5. Definition must be set first, and every failure becomes a status and a false
 * return.
 */
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;
using PnPAL;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.TimeOfUse.IMS
{
    public class HolidayIMS : IHolidayHandler
    {

        // Feriado M500 atributes
        private static readonly string HolidaySelect = "u16FeriadoSelect";
        private static readonly string HolidayDay = "u16FeriadoDia";
        private static readonly string HolidayMonth = "u16FeriadoMes";
        private static readonly string HolidayYear = "u16FeriadoAno";
        /// <summary>
        /// Builds the sixteen name register keys u16FeriadoNome1 to u16FeriadoNome16; Commit pads
        /// or cuts every encoded name to exactly this count.
        /// </summary>
        private static readonly string[] HolidayName = (
            from o in Enumerable.Range(1, 16)
            select string.Format("u16FeriadoNome{0}", o)
        ).ToArray();


        /// <summary>
        /// One table slot as raw day, month and year numbers plus its slot Index, Type and Name.
        /// The parameterless constructor gives an all-zero entry, which IsValid rejects and which
        /// Commit writes to clear unused slots.
        /// </summary>
        public class FeriadoM500
        {
            public int Day { get; set; }
            public int Month { get; set; }
            public int Year { get; set; }
            public uint Index { get; set; }
            public HolidayType Type { get; set; }
            public string Name { get; set; }
            public FeriadoM500()
            {
                Name = String.Empty;
            }
            /// <summary>
            /// Name is not set here; ConvertIn supplies it through an initializer.
            /// </summary>
            public FeriadoM500(int Day, int Month, int Year, HolidayType Type)
            {
                this.Day = Day;
                this.Month = Month;
                this.Year = Year;
                this.Type = Type;
            }
            public DateTime GetDateTime()
            {
                // Throws ArgumentOutOfRangeException for impossible dates, and IsValid catches it.
                return new DateTime(Year, Month, Day);
            }
            public bool IsValid
            {
                get
                {
                    // A zero in any field marks an empty slot and is rejected before any date is
                    // built. For example, 29/2/2023 fails below while 29/2/2024 is valid.
                    if (Day == 0 || Month == 0 || Year == 0)
                        return false;
                    try
                    {
                        DateTime tmp = GetDateTime();
                        if (tmp.Year != Year || Month != tmp.Month || Day != tmp.Day)
                            return false;

                        return true;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Shared working list. Fetch fills it for ConvertOut, and ConvertIn replaces it for
        /// Commit, so Read and Write on one instance overwrite each other's contents.
        /// </summary>
        private List<FeriadoM500> Feriados;
        public HolidayIMS()
        {
            Feriados = new List<FeriadoM500>();
        }
        private void Fetch(Meter equip)
        {
            Feriados.Clear();
            RegisterBase RegFeriadoSelect = equip.Registers[HolidaySelect];
            RegisterBase RegFeriadoDia = equip.Registers[HolidayDay];
            RegisterBase RegFeriadoMes = equip.Registers[HolidayMonth];
            RegisterBase RegFeriadoAno = equip.Registers[HolidayYear];
            RegisterBase[] RegFeriadoNome = (
                from o in HolidayName
                select equip.Registers[o]
                ).ToArray();

            RegFeriadoSelect.Invalidate();

            // Scans slots 0 to TotalSuportado-1. After each select write, the date registers are
            // invalidated, so the values read belong to the newly selected slot.
            for (int x = 0; x < Definition.TotalSuportado; x++)
            {
                RegFeriadoSelect.Value = x;
                RegFeriadoDia.Invalidate();
                RegFeriadoMes.Invalidate();
                RegFeriadoAno.Invalidate();
                FeriadoM500 Feriado = new FeriadoM500();


                Feriado.Day = (int)RegFeriadoDia.Value;
                Feriado.Month = (int)RegFeriadoMes.Value;
                Feriado.Year = (int)RegFeriadoAno.Value;
                // Index is read back from the select register, so it holds the slot number.
                Feriado.Index = (uint)RegFeriadoSelect.Value;

                if (Definition.NamedHoliday)
                {
                    string name = "";
                    // All name registers are loaded in one call, then each is converted with
                    // HexToString(value, 2) and appended in register order.
                    equip.Protocol.LoadRegisters(RegFeriadoNome);

                    foreach (var reg in RegFeriadoNome)
                    {
                        string letra = DataConversionHub.HexToString(reg.Value, 2);

                        name += letra;
                    }

                    Feriado.Name = name;
                }

                // Empty and impossible dates are dropped, so only a slot's Index records where it
                // came from.
                if (Feriado.IsValid)
                    Feriados.Add(Feriado);
            }
        }
        private void ConvertOut(ICollection<Holiday> Holiday)
        {
            foreach (FeriadoM500 Feriado in Feriados)
            {
                if (Feriado.IsValid)
                {
                    Holiday h = new Holiday();
                    h.Day = Feriado.GetDateTime();
                    // A slot index above 4 becomes Holiday, and 0 to 4 become Other. So slot 5 is
                    // a Holiday and slot 3 is Other, matching Commit's slot 5 start for holidays.
                    h.Type = Feriado.Index > 4 ? HolidayType.Holiday : HolidayType.Other;
                    h.Index = Feriado.Index;
                    // Entries with no name get the localized default, and that includes every
                    // entry when NamedHoliday is off.
                    if (String.IsNullOrEmpty(Feriado.Name))
                        h.Name = Utils.StringLocalizavel("HOLIDAY_NewHoliday");
                    else
                        h.Name = Feriado.Name;

                    Holiday.Add(h);
                }
            }
        }
        private void Commit(Meter equip)
        {
            RegisterBase RegFeriadoSelect = equip.Registers[HolidaySelect];
            RegisterBase RegFeriadoDia = equip.Registers[HolidayDay];
            RegisterBase RegFeriadoMes = equip.Registers[HolidayMonth];
            RegisterBase RegFeriadoAno = equip.Registers[HolidayYear];
            RegisterBase[] RegFeriadoNome = (
                from o in HolidayName
                select equip.Registers[o]
                ).ToArray();

            // Entries are split by Type. Within each type, list order alone decides the slot;
            // Commit never reads Index.
            List<FeriadoM500> DSD = (from o in Feriados where o.Type == HolidayType.Other select o).ToList();
            List<FeriadoM500> FER = (from o in Feriados where o.Type == HolidayType.Holiday select o).ToList();

            // Each list is padded with all-zero entries up to its supported count, so every slot
            // is written and slots no longer used are zeroed. Entries beyond the supported count
            // are never written, because the write loops stop at that count.
            for (int x = DSD.Count; x < Definition.DiaSemDistincaoSuportados; x++)
            {
                DSD.Add(new FeriadoM500());
            }

            for (int x = FER.Count; x < Definition.FeriadosSuportados; x++)
            {
                FER.Add(new FeriadoM500());
            }

            RegFeriadoSelect.Invalidate();

            // Other entries fill slots 0 to DiaSemDistincaoSuportados-1 in list order; with 5
            // supported, that is slots 0 to 4.
            for (int x = 0; x < Definition.DiaSemDistincaoSuportados; x++)
            {
                RegFeriadoSelect.Value = x;
                RegFeriadoDia.Invalidate();
                RegFeriadoMes.Invalidate();
                RegFeriadoAno.Invalidate();
                FeriadoM500 Feriado = DSD[x];

                RegFeriadoDia.Value = Feriado.Day;
                RegFeriadoMes.Value = Feriado.Month;
                RegFeriadoAno.Value = Feriado.Year;

                if (Definition.NamedHoliday)
                {
                    // Encodes the name with StringToHex(name, 2), then pads it with zeros or cuts
                    // it to exactly 16 values. For example, 6 values gain 10 zeros, and 20 keep
                    // only the first 16.
                    int[] ints = DataConversionHub.StringToHex(Feriado.Name, 2);
                    if (ints.Length < RegFeriadoNome.Length)
                    {
                        ints = ints.Concat(Enumerable.Repeat(0x0, RegFeriadoNome.Length - ints.Length)).ToArray();
                    }
                    else
                    {
                        ints = ints.Take(RegFeriadoNome.Length).ToArray();
                    }

                    // Written while the select register still holds this slot.
                    equip.Protocol.WriteRegisters(HolidayName, ints, false);
                }
            }

            // Holidays fill slots from 5 in list order, with z indexing FER. For example, if
            // FeriadosSuportados is 20, slots 5 to 24 receive FER[0] to FER[19].
            int z = 0;
            for (int x = 5; x < 5 + Definition.FeriadosSuportados; x++)
            {
                RegFeriadoSelect.Value = x;
                RegFeriadoDia.Invalidate();
                RegFeriadoMes.Invalidate();
                RegFeriadoAno.Invalidate();
                FeriadoM500 Feriado = FER[z];

                RegFeriadoDia.Value = Feriado.Day;
                RegFeriadoMes.Value = Feriado.Month;
                RegFeriadoAno.Value = Feriado.Year;

                if (Definition.NamedHoliday)
                {
                    int[] ints = DataConversionHub.StringToHex(Feriado.Name, 2);
                    if (ints.Length < RegFeriadoNome.Length)
                    {
                        ints = ints.Concat(Enumerable.Repeat(0x0, RegFeriadoNome.Length - ints.Length)).ToArray();
                    }
                    else
                    {
                        ints = ints.Take(RegFeriadoNome.Length).ToArray();
                    }

                    equip.Protocol.WriteRegisters(HolidayName, ints, false);
                }
                z++;
            }
        }

        private void ConvertIn(ICollection<Holiday> Holiday)
        {
            Feriados.Clear();
            foreach (Holiday h in Holiday)
            {
                // Each Holiday is split into day, month and year, keeping its Type and Name. Its
                // Index is not carried over, because Commit places entries by order.
                FeriadoM500 Feriado = new FeriadoM500(h.Day.Day, h.Day.Month, h.Day.Year, h.Type) { Name = h.Name };
                Feriados.Add(Feriado);
            }
        }

        /// <summary>
        /// Adds to the caller's collection without clearing it first. Returns false after reporting
        /// any exception.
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
                // Communication failures pick an error code in this order: ModbusException, then
                // TimeoutException, then SerialPortException, and otherwise ErroTransmissao. An
                // IOException that is none of these gets ErroTransmissao, and any other exception
                // gets the generic InvalidOperation status.
                if (ex is PnPALException || ex is TimeoutException || ex is System.IO.IOException)
                {
                    ErrorStatus es = new ErrorStatus();

                    ErrorCodes.Error Erro = ex is ModbusException ? ErrorCodes.Error.ErroModbus : ex is TimeoutException ? ErrorCodes.Error.ErroTimeOut : ex is PnPAL.Physical.Layers.SerialPortException ? ErrorCodes.Error.ErroComunicacaoSerial : ErrorCodes.Error.ErroTransmissao;
                    ErrorCodes.Modules Modules = ErrorCodes.Modules.Holidays;
                    ErrorCodes.Operations Operations = ErrorCodes.Operations.ReadFromEquip;
                    ErrorStatus.ErrorSeverity Severity = ErrorStatus.ErrorSeverity.Expected;
                    es.ErrorCode = ErrorStatus.GetErrorCode(Modules, Operations, Erro, Severity);
                    Utils.ShowErrorModbus(ex, es);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = (LocalizedString)"ERROR_ModbusException",
                        Description = (LocalizedString)"ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Holidays, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Replaces Feriados with the caller's holidays before committing them. Errors are reported
        /// as in Read, but tagged WriteToEquip.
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
                if (ex is PnPALException || ex is TimeoutException || ex is System.IO.IOException)
                {
                    ErrorStatus es = new ErrorStatus();

                    ErrorCodes.Error Erro = ex is ModbusException ? ErrorCodes.Error.ErroModbus : ex is TimeoutException ? ErrorCodes.Error.ErroTimeOut : ex is PnPAL.Physical.Layers.SerialPortException ? ErrorCodes.Error.ErroComunicacaoSerial : ErrorCodes.Error.ErroTransmissao;
                    ErrorCodes.Modules Modules = ErrorCodes.Modules.Holidays;
                    ErrorCodes.Operations Operations = ErrorCodes.Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity Severity = ErrorStatus.ErrorSeverity.Expected;
                    es.ErrorCode = ErrorStatus.GetErrorCode(Modules, Operations, Erro, Severity);
                    Utils.ShowErrorModbus(ex, es);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = (LocalizedString)"ERROR_ModbusException",
                        Description = (LocalizedString)"ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Holidays, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Supplies the slot counts TotalSuportado, DiaSemDistincaoSuportados and
        /// FeriadosSuportados and the NamedHoliday flag. Fetch and Commit use it without a check,
        /// so it must be set before Read or Write.
        /// </summary>
        public TimeOfUseEquipDefinition.HolidayDefinition Definition { get; set; }
    }
}
