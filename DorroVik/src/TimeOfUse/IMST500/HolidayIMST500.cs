/*
 * Reads and writes a meter's holiday table through its protocol registers. The table is two rows
 * of slots named by regAlternativeDay: row 0 holds Holiday entries and row 1 holds Other entries.
 * Definition gives the number of slots in each row. Each slot packs the month into the high byte
 * and the day into the low byte, and zero marks an empty slot. Read loads every slot and rebuilds
 * the caller's collection. Write validates the collection, packs it, pads unused slots with zero
 * and writes all slots at once. Communication and data errors are reported through the status
 * services and turned into a false result.
 */
using DorroVik.Core;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using DorroVik.TimeOfUse.Serialization;
using PnPAL;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DorroVik.TimeOfUse.IMST500
{
    public class HolidayIMST500 : IHolidayHandler
    {
        public bool Read(Meter equip, ICollection<Holiday> holidays)
        {
            try
            {
                // Builds the load list with every row 0 slot first, then every row 1 slot.
                List<RegisterBase> registersToLoad = new List<RegisterBase>();

                for (int i = 0; i < Definition.FeriadosSuportados; i++)
                    registersToLoad.Add(equip.Registers[string.Format(regAlternativeDay, 0, i)]);
                for (int i = 0; i < Definition.DiaSemDistincaoSuportados; i++)
                    registersToLoad.Add(equip.Registers[string.Format(regAlternativeDay, 1, i)]);

                registersToLoad.ForEach(x => x.Invalidate());
                equip.Protocol.LoadRegisters(registersToLoad);
                // The collection is cleared only after the load succeeds, so a failed load leaves
                // the caller's previous contents untouched.
                holidays.Clear();

                for (int i = 0; i < Definition.FeriadosSuportados; i++) {
                    int date = (int)equip.Registers[string.Format(regAlternativeDay, 0, i)];
                    // Zero slots are skipped. The register carries no year, so the current year is
                    // applied (to 29 February, the next leap year); for example, 0x0C19 (3097)
                    // gives 25 December.
                    if (date > 0) {
                        holidays.Add(new Holiday()
                        {
                            Index = (uint)(i),
                            Name = string.Empty,
                            Type = HolidayType.Holiday,
                            Day = ToDay(date)
                        });
                    }
                }
                for (int i = 0; i < Definition.DiaSemDistincaoSuportados; i++)
                {
                    int date = (int)equip.Registers[string.Format(regAlternativeDay, 1, i)];
                    if (date > 0)
                    {
                        holidays.Add(new Holiday()
                        {
                            Index = (uint)(i),
                            Name = string.Empty,
                            Type = HolidayType.Other,
                            Day = ToDay(date)
                        });
                    }
                }
            }
            catch (System.Exception e)
            {
                // Transport failures are reported here. The error code is picked in check order:
                // Modbus first, then timeout, then serial port, and OperationFailed for any other
                // match.
                if (e is PnPALException || e is System.TimeoutException || e is System.IO.IOException)
                {
                    ErrorStatus errStatus = new ErrorStatus();
                    Error errorCode = (e is ModbusException) ? Error.ModbusException :
                        (e is System.TimeoutException) ? Error.serialTimeout :
                        (e is PnPAL.Physical.Layers.SerialPortException) ? Error.SerialPortException : Error.OperationFailed;
                    errStatus.ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip,
                            errorCode, ErrorStatus.ErrorSeverity.Expected);
                    Utils.ShowErrorModbus(e, errStatus);
                }
                else if (e is System.IO.InvalidDataException)
                {
                    // ToDay signals a register with an impossible month or day through
                    // ArgumentOutOfRangeException, not InvalidDataException. Such an error reaches
                    // the final branch and is rethrown.
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_NãoSuportado",
                        Description = "ERROR_NãoSuportado_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = e,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip,
                            Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                else
                {
                    Console.WriteLine(e);
                    throw;
                }

                // Every reported failure ends with false rather than an exception.
                return false;
            }

            return true;
        }

        public bool Write(Meter equip, ICollection<Holiday> holidays)
        {            
            // errDesc carries a message key from the validation steps into the catch block. A null
            // value falls back to the generic text.
            string errTitle = null, errDesc = null;
            try
            {
                Dictionary<string, int> registerDictionary = new Dictionary<string, int>();
                int i = 0, j = 0;

                // Validação da exclusividade de uma data em duas categorias
                if (holidays.GroupBy(x => string.Format("{0}|{1}", x.Day.Day, x.Day.Month))
                    .Where(x => x.Select(y => y.Type).Distinct().Count() > 1).Count() > 0)
                {
                    errDesc = "HOROSAZONAL_FeriadosEmCategoriasDiferentes";
                    throw new InvalidDataException();
                }

                // Validação do número de feriados e Dias Sem Distinção                
                foreach (Holiday day in holidays)
                {
                    if (day.Type == HolidayType.Holiday)
                    {
                        // Packs a date as month times 256 plus day, so 7 September becomes (9 <<
                        // 8) + 7 = 2311. Each entry takes the next slot in its row, so the keys
                        // stay unique. Types other than Holiday and Other are dropped.
                        registerDictionary.Add(
                            string.Format(regAlternativeDay, 0, (i++)),
                            (day.Day.Month << 8) + day.Day.Day);
                    }
                    else if (day.Type == HolidayType.Other)
                    {
                        registerDictionary.Add(
                            string.Format(regAlternativeDay, 1, (j++)),
                            (day.Day.Month << 8) + day.Day.Day);
                    }
                }
                


                // This limit is checked before any key is looked up in equip.Registers. Slot names
                // past the row size are therefore never resolved; they only sit in the discarded
                // dictionary.
                if (i > Definition.FeriadosSuportados || j > Definition.DiaSemDistincaoSuportados)
                {
                    errDesc = "HOROSAZONAL_NumeroDeFeriadosExcedeOMaximo";
                    throw new InvalidDataException();
                }

                // Clean unused registers
                while (i < Definition.FeriadosSuportados)
                {
                    registerDictionary.Add(string.Format(regAlternativeDay, 0, i), 0);
                    i++;
                }
                while (j < Definition.DiaSemDistincaoSuportados)
                {
                    registerDictionary.Add(string.Format(regAlternativeDay, 1, j), 0);
                    j++;
                }


                // Every key must name an existing register in equip.Registers.
                registerDictionary.Keys.Select(x => equip.Registers[x]).ToList().ForEach(y => y.Invalidate());

                // A Dictionary's Keys and Values enumerate in matching order, so each name lines
                // up with its packed value. The protocol's own result becomes the return value.
                return equip.Protocol.WriteRegisters(registerDictionary.Keys.ToArray(), registerDictionary.Values.ToArray(), false);
            }
            catch (System.Exception e)
            {
                if (e is PnPALException || e is System.TimeoutException || e is System.IO.IOException)
                {
                    ErrorStatus errStatus = new ErrorStatus();
                    DorroVik.StatusServices.ErrorCodes.Error errorCode = (e is ModbusException) ? Error.ModbusException :
                        (e is System.TimeoutException) ? Error.serialTimeout :
                        (e is PnPAL.Physical.Layers.SerialPortException) ? Error.SerialPortException : Error.OperationFailed;
                    errStatus.ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.WriteToEquip,
                        errorCode, ErrorStatus.ErrorSeverity.Expected);

                    Utils.ShowErrorModbus(e, errStatus);
                }
                else if (e is System.IO.InvalidDataException || e is System.NotSupportedException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = errTitle ?? "ERROR_NãoSuportado",
                        Description = errDesc ?? "ERROR_NãoSuportado_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = e,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip,
                            Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                else
                    throw;

                // As in Read, handled errors end with false.
                return false;
            }
        }

        private static DateTime ToDay(int date)
        {
            // Splits the packed value into its high byte (month) and low byte (day). The year is
            // not stored, so the current one is used.
            int year = DateTime.Now.Year, month = (date >> 8) & 0xff, day = date & 0xff;
            if (month == 2 && day == 29)
                while (!DateTime.IsLeapYear(year)) year++;
            return new DateTime(year, month, day);
        }

        #region Props
        /// <summary>
        /// The first placeholder is the row (0 for Holiday, 1 for Other) and the second is the slot
        /// index.
        /// </summary>
        string regAlternativeDay = "u16TOUAlternativeMonDay[{0}][{1}]";

        /// <summary>
        /// This property must be set before Read or Write is called. Both methods use its two
        /// counts as the row sizes and as the limits for validation.
        /// </summary>
        public TimeOfUseEquipDefinition.HolidayDefinition Definition { get; set; }
        #endregion
    }
}
