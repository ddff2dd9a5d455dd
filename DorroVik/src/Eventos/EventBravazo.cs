/*
 * Reads and writes a meter's schedule of timed events, translating between raw register values and
 * the Event items the UI edits. Read runs Fetch, which loads each register block named in
 * Definition and keeps the non-empty slots in lstValores, then ConvertOut, which turns that list
 * into Event items. Write runs the reverse: ConvertIn rebuilds lstValores from the UI collection
 * and Commit lays it out over the same blocks. lstValores is the only state the two halves share,
 * so each pair must run in that order.
 */
namespace DorroVik.Eventos
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using DorroVik.Core;
    using DorroVik.StatusServices;
    using PnPAL.Protocol.Modbus;
    #endregion
    /// <summary>
    /// Implements the Events API for Bravazo equipments.
    /// </summary>
    public class EventBravazo : IEventHandler
    {

        public class EventoBravazo
        {
            public DiasDaSemana Dia { get; set; }
            public int Hora { get; set; }
            public int Minutos { get; set; }
            public TypeAction Acao { get; set; }
            public int Index { get; set; }
            public EventoBravazo()
            {
            }
            /// <summary>
            /// A null argument throws InvalidOperationException at .Value, and a decoded day or
            /// action missing from dicDiasOut or dicAcaoOut throws KeyNotFoundException; either one
            /// ends the read in Read's catch block.
            /// </summary>
            public EventoBravazo(int? Day, int? Hour, int? Minutes, int? Action, int Idx)
            {
                this.Acao = dicAcaoOut[PnPAL.DataConversionHub.ConvertFromBCD(Action.Value)];
                this.Dia = dicDiasOut[PnPAL.DataConversionHub.ConvertFromBCD(Day.Value)];
                this.Hora = PnPAL.DataConversionHub.ConvertFromBCD(Hour.Value);
                this.Minutos = PnPAL.DataConversionHub.ConvertFromBCD(Minutes.Value);
                Index = Idx;
            }
        }
        #region Definitions

        /// <summary>
        /// Maps decoded day codes to DiasDaSemana; dicDiasIn is its inverse, and the two must stay
        /// mirror images so that a read followed by a write returns the same codes.
        /// </summary>
        private static readonly Dictionary<int?, DiasDaSemana> dicDiasOut = new Dictionary<int?, DiasDaSemana>()
        {
            { 1, DiasDaSemana.Domingo },
            { 2 , DiasDaSemana.Segunda },
            { 3 , DiasDaSemana.Terca },
            { 4 , DiasDaSemana.Quarta },
            { 5 , DiasDaSemana.Quinta },
            { 6 , DiasDaSemana.Sexta },
            { 7 , DiasDaSemana.Sabado },
            { 8 , DiasDaSemana.Diariamente },
        };

        /// <summary>
        /// Only these two action codes are accepted, so a slot holding any other decoded code
        /// aborts the read; dicAcaoIn is the inverse used by Commit.
        /// </summary>
        private static readonly Dictionary<int?, TypeAction> dicAcaoOut = new Dictionary<int?, TypeAction>()
        {            
            { 0x0b , TypeAction.Fechar },
            { 0x0a , TypeAction.Abrir },
        };


        private static readonly Dictionary<DiasDaSemana, int> dicDiasIn = new Dictionary<DiasDaSemana, int>()
        {
            { DiasDaSemana.Domingo, 1 },
            { DiasDaSemana.Segunda, 2 },
            { DiasDaSemana.Terca, 3 },
            { DiasDaSemana.Quarta, 4 },
            { DiasDaSemana.Quinta, 5 },
            { DiasDaSemana.Sexta, 6 },
            { DiasDaSemana.Sabado, 7 },
            { DiasDaSemana.Diariamente, 8 },
        };

        private static readonly Dictionary<TypeAction, int> dicAcaoIn = new Dictionary<TypeAction, int>()
        {
            { TypeAction.Fechar, 0x0b },
            { TypeAction.Abrir, 0x0a },
        };
        #endregion
       #region Properties
        /// <summary>
        /// Gets/Sets the event records definition.
        /// </summary>
        public EventSerialization.EventDefinitions Definition { get; set; }

        #endregion

        /// <summary>
        /// Holds events between the read and write halves; Fetch and ConvertIn clear it first, so
        /// it reflects only the latest read or the latest UI collection.
        /// </summary>
        private List<EventoBravazo> lstValores=new List<EventoBravazo>();
        /// <summary>
        /// Reads from the equipment.
        /// </summary>
        /// <param name="equip">A valid equipment reference.</param>
        public void Fetch(Core.Meter equip)
        {
            // Day and hour live in part 1 of a slot, and minute and action in part 2; Commit
            // builds names with the same pattern, so both must change together.
            string FormatPattern = "Evt{0}Parte{1}/{2}";
            int Inicio, Termino;
            string RegPrimeiro, RegUltimo;
            TypeStatus status = TypeStatus.Success;
            lstValores.Clear();

            
            for (int i = 0; i < Definition.Blocos.Count; i++)
            {
                Inicio = Definition.Blocos[i].ValorRegPrimeiro;
                Termino = Definition.Blocos[i].ValorRegUltimo;
                RegPrimeiro = Definition.Blocos[i].RegPrimeiro;
                RegUltimo = Definition.Blocos[i].RegUltimo;
                // When LoadRegisters returns false, the whole block is passed over and none of its
                // slots are added.
                if (equip.Protocol.LoadRegisters(RegPrimeiro, RegUltimo))
                {
                    // Slot numbers are inclusive at both ends: a block from 1 to 3 reads Evt1,
                    // Evt2 and Evt3.
                    for (int j = Inicio; j <= Termino; j++)
                    {
                        var reg1 = equip.Registers[string.Format(FormatPattern, j, 1, "Dia")];
                        var reg2 = equip.Registers[string.Format(FormatPattern, j, 1, "Hora")];
                        var reg3 = equip.Registers[string.Format(FormatPattern, j, 2, "Minuto")];
                        var reg4 = equip.Registers[string.Format(FormatPattern, j, 2, "Acao")];
                        // A slot is kept only when none of its four registers reads 255; one such
                        // field drops the whole slot.
                        if (reg1.Value != 255 && reg2.Value != 255 && reg3.Value != 255 && reg4.Value != 255)
                        {
                            // Index counts kept slots, not slot numbers: if slots 1 and 3 are kept
                            // and slot 2 is skipped, they get Index 1 and 2.
                            EventoBravazo evento = new EventoBravazo(reg1.Value, reg2.Value, reg3.Value, reg4.Value, lstValores.Count+1);
                            lstValores.Add(evento);
                        }
                    }
                }
            }
            if (status == TypeStatus.Success)
                StatusHandler.Default.Status = new SuccessStatus() { Title = "EVENTOS_Carregado", Description = "EVENTOS_Carregado" };
            else
                StatusHandler.Default.Status = new ErrorStatus() { Title = "EVENTOS_ErrorLoad", Description = "MESSAGE_ErrorComm", InnerException = null, Severity = ErrorStatus.ErrorSeverity.Expected, ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationFail, ErrorStatus.ErrorSeverity.Expected) };
         }

        /// <summary>
        /// Appends without clearing the target collection; each name is the localized EVENT_Evento
        /// text plus the 1-based Index set in Fetch.
        /// </summary>
        public void ConvertOut(ObservableCollection<Event> Event)
        {
            foreach (EventoBravazo ca in lstValores)
            {
                Event E = new Event();
                E.Acao = ca.Acao;
                E.Dia = ca.Dia;
                E.Time = new TimeSpan(ca.Hora, ca.Minutos, 0);
                E.Name = Utils.StringLocalizavel("EVENT_Evento") + ca.Index.ToString();
                // Every event gets the full relay list from the definition.
                foreach (ReleType single in Definition.Reles)
                {
                    E.RelayDefinitions.Add(single);
                    
                }
                Event.Add(E);                
            }
        }
   
        /// <summary>
        /// Keeps the UI collection's order, which is the order in which Commit assigns slots.
        /// </summary>
        public void ConvertIn(ObservableCollection<Event> Event)
        {
            this.lstValores.Clear();
            foreach (Event e in Event)
            {
                EventBravazo.EventoBravazo evento = new EventBravazo.EventoBravazo();
                evento.Acao = e.Acao;
                evento.Dia = e.Dia;
                // TimeSpan.Hours and Minutes are negative for a negative span, so they are
                // wrapped: minus one hour gives Hours -1 and stores 23, and Minutes -30 stores 30.
                // Hours excludes whole days, so 1 day 5 hours stores 5.
                evento.Hora = e.Time.Hours>-1?e.Time.Hours: 24 - Math.Abs(e.Time.Hours);
                evento.Minutos = e.Time.Minutes > -1 ? e.Time.Minutes : 60-Math.Abs(e.Time.Minutes);
                lstValores.Add(evento);
            }
        }

        public void Commit(Core.Meter equip)
        {
            string FormatPattern = "Evt{0}Parte{1}/{2}";
            int Inicio;            
            TypeStatus status = TypeStatus.Success;

            for (int i = 0; i < Definition.Blocos.Count; i++)
            {
                Inicio = Definition.Blocos[i].ValorRegPrimeiro;
                // Each block holds four registers per slot, and H below is the zero-based list
                // position of the slot being written. With ValorRegPrimeiro 4 and ValorRegUltimo
                // 5, Quantidade is 8. Then j = 0 gives H = 3, which is written to Evt4, and j = 4
                // gives H = 4, which is written to Evt5.
                int Quantidade = (Definition.Blocos[i].ValorRegUltimo - Inicio + 1)*4;
                string [] registers = new string [Quantidade];
                int[] regValues = new int[Quantidade];
                for (int j = 0; j < Quantidade; j += 4)
                {
                    int H = (j / 4) + Inicio-1;
                    // Slots past the end of the list get Definition.ValorInvalido in all four
                    // registers, so removing events in the UI overwrites their old slots on the
                    // device.
                    if (H < lstValores.Count)
                    {
                        EventoBravazo ca = lstValores[H];
                        // A day or action missing from the In tables throws KeyNotFoundException
                        // before this block is written; earlier blocks have already been sent.
                        int Dias = dicDiasIn[ca.Dia];
                        int Acao = dicAcaoIn[ca.Acao];
                        regValues[j] = PnPAL.DataConversionHub.ConvertToBCD(Dias);
                        regValues[j+1] = PnPAL.DataConversionHub.ConvertToBCD(ca.Hora);
                        regValues[j+2] = PnPAL.DataConversionHub.ConvertToBCD(ca.Minutos);
                        regValues[j+3] = PnPAL.DataConversionHub.ConvertToBCD(Acao);
                    }
                    else
                    {
                        regValues[j] = Definition.ValorInvalido;
                        regValues[j + 1] = Definition.ValorInvalido;
                        regValues[j + 2] = Definition.ValorInvalido;
                        regValues[j + 3] = Definition.ValorInvalido;
                    }
                    // Names are set for filled and unfilled slots alike, keeping the name and
                    // value arrays aligned index for index for WriteRegisters.
                    registers[j] = string.Format(FormatPattern, H + 1, 1, "Dia");
                    registers[j + 1] = string.Format(FormatPattern, H + 1, 1, "Hora");
                    registers[j + 2] = string.Format(FormatPattern, H + 1, 2, "Minuto");
                    registers[j + 3] = string.Format(FormatPattern, H + 1, 2, "Acao");
                }
                equip.Protocol.WriteRegisters(registers, regValues, false);
            }
            if (status == TypeStatus.Success)
                StatusHandler.Default.Status = new SuccessStatus() { Title = "EVENTOS_Salvo", Description = "EVENTOS_Salvo" };

        }
        /// <summary>
        /// Returns true only when Fetch and ConvertOut both finish; any exception sets an error
        /// status and returns false.
        /// </summary>
        public bool Read(Core.Meter equip, ObservableCollection<Event> Event)
        {
            try
            {
                Fetch(equip);
                ConvertOut(Event);
            }
            catch (Exception e)
            {
                // Communication exceptions get a specific code and go to Utils.ShowErrorModbus;
                // anything else, such as a failed dictionary lookup, becomes a generic status
                // carrying the exception.
                if (
                      e is PnPAL.PnPALException
                   || e is TimeoutException
                   || e is System.IO.IOException)
                {
                    var errorStatus = new ErrorStatus();
                    // The conditions are tested in order and the first match wins; a
                    // PnPALException or IOException that matches none of the first three maps to
                    // TCPNotAvailable.
                    ErrorCodes.Error errorNumber =
                        e is PnPAL.Protocol.Modbus.ModbusException ? ErrorCodes.Error.ErrorCodeReturned
                        : e is TimeoutException ? ErrorCodes.Error.ReadTimeOut
                        : e is PnPAL.Physical.Layers.SerialPortException ? ErrorCodes.Error.SerialPortReadFail
                        : ErrorCodes.Error.TCPNotAvailable;
                    ErrorCodes.Modules module = ErrorCodes.Modules.Events;
                    ErrorCodes.Operations operation = ErrorCodes.Operations.ReadFromEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(module, operation, errorNumber, severity);
                    Utils.ShowErrorModbus(e, errorStatus);
                }
                else
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = e,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };

                Console.WriteLine(" BRAVAZO Evt read Exception: {0}", e);                
                return false;
            }
            return true;
        }
        public bool Write(Core.Meter equip, ObservableCollection<Event> Event)
        {
            try
            {
                ConvertIn(Event);
                Commit(equip);
            }
            catch (Exception e)
            {
                // IOException is not in this group, so it gets the generic status; a
                // PnPALException that is not a ModbusException maps to SerialPortReadFail.
                if (
                      e is PnPAL.PnPALException
                   || e is TimeoutException)
                {
                    var errorStatus = new ErrorStatus();
                    ErrorCodes.Error errorNumber =
                        e is PnPAL.Protocol.Modbus.ModbusException ? ErrorCodes.Error.ErrorCodeReturned
                        : e is TimeoutException ? ErrorCodes.Error.ReadTimeOut
                        : ErrorCodes.Error.SerialPortReadFail;
                    ErrorCodes.Modules module = ErrorCodes.Modules.Events;
                    ErrorCodes.Operations operation = ErrorCodes.Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(module, operation, errorNumber, severity);
                    Utils.ShowErrorModbus(e, errorStatus);
                }
                else
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_WriteToEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = e,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };

                Console.WriteLine("BRAVAZO Evt write Exception: {0}", e);
                return false;
            }
            return true;
        }

         
    }
}
