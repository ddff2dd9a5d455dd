/*
 * Moves schedule events between a meter's registers and a UI collection of Event objects, with
 * lstEventos as the buffer shared by both directions. Read runs Fetch and then ConvertOut. Fetch
 * reads the event count, selects each event by writing its number and reads its fields, turning
 * raw integers into enums through the static dictionaries. Write runs ConvertIn and then Commit.
 * Commit deletes the stored events and writes the list back with sequential numbers. Exceptions in
 * either path are reported through StatusHandler or Utils.ShowErrorModbus and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PnPAL.Register;
using System.Windows.Forms;
using DorroVik.StatusServices;
using PnPAL;
using DorroVik.Core;
using PnPAL.Protocol.Modbus;
using PnPAL.Physical.Layers;


namespace DorroVik.Eventos
{
    /// <summary>
    /// Definition must be set before Fetch, ConvertOut or Commit run, because they read
    /// Definition.MaxEventos and Definition.Reles.
    /// </summary>
    public class EventIMS : IEventHandler
    {
        /// <summary>
        /// Keys into equip.Registers; Fetch and Commit both resolve all nine before touching any of
        /// them.
        /// </summary>
        public static readonly string RegNew = "createNewEvent";
        public static readonly string RegNumb = "eventNumber";
        public static readonly string RegSupr = "eventSuppress";
        public static readonly string RegFunc = "eventFunction";
        public static readonly string RegRelay = "eventRelay";
        public static readonly string RegDoW = "eventDoW";
        public static readonly string RegTime = "eventTime";
        public static readonly string RegDelete = "eventDelete";
        public static readonly string RegTotal = "eventTotal";
        #region Conversoes
        /// <summary>
        /// Day mask with one bit per day, from bit 0 (Domingo) to bit 6 (Sabado); 0b01111111 (127)
        /// sets all seven bits and maps to Diariamente. Keys are int? so a register Value can index
        /// the table directly; a mask not listed, such as 0b00000011, throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int?, DiasDaSemana> dicDiasOut = new Dictionary<int?, DiasDaSemana>() { { 0b00000001, DiasDaSemana.Domingo }, { 0b00000010, DiasDaSemana.Segunda }, { 0b00000100, DiasDaSemana.Terca }, { 0b00001000, DiasDaSemana.Quarta }, { 0b00010000, DiasDaSemana.Quinta }, { 0b00100000, DiasDaSemana.Sexta }, { 0b01000000, DiasDaSemana.Sabado }, { 0b01111111, DiasDaSemana.Diariamente } };
        /// <summary>
        /// Raw action code: 1 is Fechar and 0 is Abrir; any other code throws on lookup.
        /// </summary>
        private static readonly Dictionary<int?, TypeAction> dicAcaoOut = new Dictionary<int?, TypeAction>() { { 1, TypeAction.Fechar }, { 0, TypeAction.Abrir } };
        /// <summary>
        /// Inverse of dicDiasOut, used by Commit to write the day mask.
        /// </summary>
        private static readonly Dictionary<DiasDaSemana, int> dicDiasIn = new Dictionary<DiasDaSemana, int>() { { DiasDaSemana.Domingo, 0b00000001 }, { DiasDaSemana.Segunda, 0b00000010 }, { DiasDaSemana.Terca, 0b00000100 }, { DiasDaSemana.Quarta, 0b00001000 }, { DiasDaSemana.Quinta, 0b00010000 }, { DiasDaSemana.Sexta, 0b00100000 }, { DiasDaSemana.Sabado, 0b01000000 }, { DiasDaSemana.Diariamente, 0b01111111 } };
        private static readonly Dictionary<TypeAction, int> dicAcaoIn = new Dictionary<TypeAction, int>() { { TypeAction.Fechar, 1 }, { TypeAction.Abrir, 0 } };
        /// <summary>
        /// Relay codes 1, 2 and 3 (Ambos); CheckRelay's switch uses the same codes.
        /// </summary>
        private static readonly Dictionary<ReleType, int> dicReleIn = new Dictionary<ReleType, int>() { { ReleType.Rele01, 1 }, { ReleType.Rele02, 2 }, { ReleType.Ambos, 3 } };
        /// <summary>
        /// Code 0 has no entry, so Fetch checks for it before this lookup.
        /// </summary>
        private static readonly Dictionary<int?, ReleType> dicReleOut = new Dictionary<int?, ReleType>() { { 1, ReleType.Rele01 }, { 2, ReleType.Rele02 }, { 3, ReleType.Ambos } };
        #endregion

        #region Classes
        /// <summary>
        /// Device-side form of one event, as held in lstEventos between a fetch or convert and the
        /// matching convert or commit.
        /// </summary>
        public class EventoIMS
        {
            public DiasDaSemana Dia { get; set; }
            /// <summary>
            /// Time of day as whole minutes: Fetch builds it from a minute count and Commit writes
            /// TotalMinutes back.
            /// </summary>
            public TimeSpan Tempo { get; set; }
            public TypeAction Acao { get; set; }
            public ReleType Rele { get; set; }
            /// <summary>
            /// Fetch sets this from the loop counter; Commit uses it only to stop at MaxEventos,
            /// not as the device number.
            /// </summary>
            public int Index { get; set; }
            public bool IsEnabled { get; set; }

            public EventoIMS()
            {
            }

            /// <summary>
            /// Builds an event from raw action and day codes through the Out tables; Tempo, Rele
            /// and IsEnabled keep their defaults, and an unlisted code throws.
            /// </summary>
            public EventoIMS(int? Day, int? Action, int Idx)
            {
                Acao = EventIMS.dicAcaoOut[Action];
                Dia = EventIMS.dicDiasOut[Day];
                Index = Idx;
            }
        }
        #endregion

        /// <summary>
        /// Filled by Fetch or ConvertIn (each clears it first) and read by ConvertOut or Commit.
        /// </summary>
        public List<EventoIMS> lstEventos = new List<EventoIMS>();
        private const int DefaultValue = 1;

        /// <summary>
        /// Replaces lstEventos with the device events. The event registers are selected by number, so
        /// the order of steps matters here.
        /// </summary>
        public void Fetch(Meter equip)
        {
            RegisterBase regNew = equip.Registers[RegNew];
            RegisterBase regNumb = equip.Registers[RegNumb];
            RegisterBase regSupr = equip.Registers[RegSupr];
            RegisterBase regFunc = equip.Registers[RegFunc];
            RegisterBase regRelay = equip.Registers[RegRelay];
            RegisterBase regDoW = equip.Registers[RegDoW];
            RegisterBase regTime = equip.Registers[RegTime];
            RegisterBase regDelete = equip.Registers[RegDelete];
            RegisterBase regTotal = equip.Registers[RegTotal];

            // Every register in this class is invalidated before its Value is read or written.
            regTotal.Invalidate();
            int? Total = regTotal.Value;

            TypeStatus TypeStatus = TypeStatus.Success;

            lstEventos.Clear();

            // Runs for i below Total and not above MaxEventos: with Total 5 and MaxEventos 10, i
            // goes 0 to 4. A null Total makes i < Total false, so nothing loads.
            for (int i = 0; i <= Definition.MaxEventos && i < Total; i++)
            {
                EventoIMS evento = new EventoIMS();

                regFunc.Invalidate();
                regDoW.Invalidate();
                regDoW.Invalidate();
                regTime.Invalidate();
                regRelay.Invalidate();
                regSupr.Invalidate();            

                // Writing the event number selects which stored event the reads below return, so
                // it has to come before them.
                regNumb.Value = i;
                evento.Acao = dicAcaoOut[regFunc.Value];
                // A raw day of 0 is read as Diariamente; any other value must be a single day bit
                // or 127.
                evento.Dia = regDoW.Value == 0 ? DiasDaSemana.Diariamente : dicDiasOut[regDoW.Value];
                // Register value is a minute count: 90 gives 01:30:00. Casting a null value throws
                // InvalidOperationException.
                evento.Tempo = new TimeSpan(0, (int)regTime.Value, 0);
                evento.Rele = regRelay.Value == 0 ? default(ReleType) : dicReleOut[regRelay.Value];
                evento.Index = i;
                // Only a raw 1 counts as enabled; 0, any other number and null all give false.
                evento.IsEnabled = regSupr.Value == 1;

                lstEventos.Add(evento);
            }

            // The result is published through the shared StatusHandler.Default rather than
            // returned.
            if (TypeStatus == TypeStatus.Success)
                StatusHandler.Default.Status = new SuccessStatus()
                {
                    Title = "EVENTOS_Carregado",
                    Description = "EVENTOS_Carregado"
                };
            else
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "EVENTOS_ErrorLoad",
                    Description = "MESSAGE_ErrorComm",
                    InnerException = null,
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    ErrorCode = ErrorStatus.GetErrorCode(
                        ErrorCodes.Modules.Events,
                        ErrorCodes.Operations.ReadFromEquip,
                        ErrorCodes.Error.CommunicationFail,
                        ErrorStatus.ErrorSeverity.Expected)
                };
        }

        /// <summary>
        /// Appends to Eventos without clearing it, so calling Read twice on the same collection
        /// adds the events twice.
        /// </summary>
        public void ConvertOut(ObservableCollection<Event> Eventos)
        {
            foreach (EventoIMS x in lstEventos)
            {
                Event ev = new Event();

                ev.Acao = x.Acao;
                ev.Dia = x.Dia;
                ev.Rele = x.Rele;
                ev.Time = x.Tempo;
                ev.Index = x.Index;
                // The display name is 1-based: Index 0 gets the suffix "1".
                ev.Name = Utils.StringLocalizavel("EVENT_Evento") + (x.Index + 1).ToString();
                ev.isEnabled = x.IsEnabled;

                // Each Event gets the full relay list from Definition, independent of its own
                // Rele.
                foreach (ReleType reletype in Definition.Reles)
                    ev.RelayDefinitions.Add(reletype);

                Eventos.Add(ev);
            }
        }

        /// <summary>
        /// Replaces lstEventos with the UI list in the same order, and that order decides the
        /// device numbering in Commit.
        /// </summary>
        public void ConvertIn(ObservableCollection<Event> Eventos)
        {
            lstEventos.Clear();
            foreach (Event x in Eventos)
            {
                EventoIMS ev = new EventoIMS();

                ev.Acao = x.Acao;
                ev.Dia = x.Dia;
                ev.Index = x.Index;
                ev.Rele = x.Rele;
                ev.Tempo = x.Time;
                ev.IsEnabled = x.isEnabled;

                lstEventos.Add(ev);
            }
        }

        /// <summary>
        /// Rewrites the device's whole event table from lstEventos.
        /// </summary>
        public void Commit(Meter equip)
        {
            RegisterBase regNew = equip.Registers[RegNew];
            RegisterBase regNumb = equip.Registers[RegNumb];
            RegisterBase regSupr = equip.Registers[RegSupr];
            RegisterBase regFunc = equip.Registers[RegFunc];
            RegisterBase regRelay = equip.Registers[RegRelay];
            RegisterBase regDoW = equip.Registers[RegDoW];
            RegisterBase regTime = equip.Registers[RegTime];
            RegisterBase regDelete = equip.Registers[RegDelete];
            RegisterBase regTotal = equip.Registers[RegTotal];

            regTotal.Invalidate();
            regNumb.Invalidate();
            int? Total = regTotal.Value;

            TypeStatus TypeStatus = TypeStatus.Success;

            // Repeats the delete on event number 0 once for each event counted in Total before the
            // loop; a null Total skips the loop.
            for (int x = 0; x < Total;x++)
            {
                regDelete.Invalidate();
                regNumb.Invalidate();
                regNumb.Value = 0;
                regDelete.Value = 1;
            }
            int iter = 0;
            foreach (EventoIMS eve in lstEventos)
            {
                // With MaxEventos 10, Index 9 is written and Index 10 ends the loop. Break stops
                // the whole loop, so later events in the list are not written even if their Index
                // is lower.
                if (eve.Index + 1 > Definition.MaxEventos)
                    break;

                // A failed relay check only downgrades the result to Warning; the event is still
                // written. A Rele outside the three mapped values throws here.
                if (!this.CheckRelay(equip, dicReleIn[eve.Rele]))
                    TypeStatus = TypeStatus.Warning;

                regFunc.Invalidate();
                regDoW.Invalidate();
                regTime.Invalidate();
                regRelay.Invalidate();
                regNew.Invalidate();
                regTotal.Invalidate();
                regSupr.Invalidate();

                // Sets the create flag and then the number. iter counts written events rather than
                // using Index, so the device receives numbers 0, 1, 2 in list order.
                regNew.Value = 1;
                regNumb.Invalidate();
                regNumb.Value = iter;
                regFunc.Value = dicAcaoIn[eve.Acao];
                regDoW.Value = dicDiasIn[eve.Dia];
                // The cast drops seconds: 01:30:45 is written as 90.
                regTime.Value = (int)eve.Tempo.TotalMinutes;
                regRelay.Value = dicReleIn[eve.Rele];
                regSupr.Value = eve.IsEnabled ? 1 : 0;

                iter++;
            }

            // Warning here means at least one event's relay failed CheckRelay.
            if (TypeStatus == TypeStatus.Success)
                StatusHandler.Default.Status = new SuccessStatus()
                {
                    Title = "EVENTOS_Salvo",
                    Description = "EVENTOS_Salvo"
                };
            else if (TypeStatus == TypeStatus.Error)
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "EVENTOS_ErrorSave",
                    Description = "MESSAGE_ErrorComm",
                    InnerException = null,
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    ErrorCode = ErrorStatus.GetErrorCode(
                        ErrorCodes.Modules.Events,
                        ErrorCodes.Operations.WriteToEquip,
                        ErrorCodes.Error.CommunicationFail,
                        ErrorStatus.ErrorSeverity.Expected)
                };
            else if (TypeStatus == TypeStatus.Warning)
                StatusHandler.Default.Status = new WarningStatus()
                {
                    Title = "ERROR_ModoEvento",
                    Description = "ERROR_ModoEvento",
                };
        }

        /// <summary>
        /// Returns true only when both Fetch and ConvertOut finish. If Fetch throws, ConvertOut is
        /// not called, so Event is left unchanged.
        /// </summary>
        public bool Read(Meter equip, ObservableCollection<Event> Event)
        {
            try
            {
                Fetch(equip);
                ConvertOut(Event);
            }
            catch (Exception gex)
            {

                // Communication-type exceptions go to ShowErrorModbus with a composed error code;
                // any other exception is set as the status with the exception attached.
                if (gex is PnPALException || gex is TimeoutException || gex is System.IO.IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    // ModbusException is tested first, so it takes priority over the later tests;
                    // the chosen number is cast to ErrorCodes.Error.
                    ErrorCodes.Error Error =
                                    (ErrorCodes.Error)(
                                        gex is ModbusException ? 3 :
                                        gex is TimeoutException ? 0 :
                                        gex is SerialPortException ? 9 :
                                        10);
                    ErrorCodes.Modules Modulo = ErrorCodes.Modules.Events;
                    ErrorCodes.Operations Operacao = ErrorCodes.Operations.ReadFromEquip;
                    ErrorStatus.ErrorSeverity Severidade = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(Modulo, Operacao, Error, Severidade);

                    Utils.ShowErrorModbus(gex, errorStatus);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = gex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false on any exception. If Commit throws partway, the registers already written
        /// stay written, including the deletes that run before any event is added.
        /// </summary>
        public bool Write(Meter equip, ObservableCollection<Event> Event)
        {
            try
            {
                ConvertIn(Event);
                Commit(equip);
            }
            catch (Exception gex)
            {

                if (gex is PnPALException || gex is TimeoutException || gex is System.IO.IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    ErrorCodes.Error Error =
                                    (ErrorCodes.Error)(
                                        gex is ModbusException ? 3 :
                                        gex is TimeoutException ? 0 :
                                        gex is SerialPortException ? 9 :
                                        10);
                    ErrorCodes.Modules Modulo = ErrorCodes.Modules.Events;
                    ErrorCodes.Operations Operacao = ErrorCodes.Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity Severidade = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(Modulo, Operacao, Error, Severidade);

                    Utils.ShowErrorModbus(gex, errorStatus);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_WriteToEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = gex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Relay 1 uses the registers ending in 0 and relay 2 those ending in 1. A relay passes
        /// when its events register reads 0 or 1 and its mode register reads 1. Code 3 needs both
        /// relays to pass, and any other code returns false.
        /// </summary>
        private bool CheckRelay(Meter Equip, int Relay)
        {
            bool b = false;
            string Rele = "u32IORelayEvents0";
            string Rele2 = "u32IORelayEvents1";
            string Mode = "u32IORelayMode0";
            string Mode2 = "u32IORelayMode1";

            Equip.Registers[Mode].Invalidate();
            Equip.Registers[Mode2].Invalidate();
            Equip.Registers[Rele].Invalidate();
            Equip.Registers[Rele2].Invalidate();

            switch (Relay)
            {
                case 1:
                    b = (Equip.Registers[Rele].Value == 0 || Equip.Registers[Rele].Value == 1) && (Equip.Registers[Mode].Value == 1);
                    break;
                case 2:
                    b = (Equip.Registers[Rele2].Value == 0 || Equip.Registers[Rele2].Value == 1) && (Equip.Registers[Mode2].Value == 1);
                    break;
                case 3:
                    b = ((Equip.Registers[Rele].Value == 0 || Equip.Registers[Rele].Value == 1) && (Equip.Registers[Mode].Value == 1)) && ((Equip.Registers[Rele2].Value == 0 || Equip.Registers[Rele2].Value == 1) && (Equip.Registers[Mode2].Value == 1));
                    break;
            }

            return b;
        }

        public EventSerialization.EventDefinitions Definition { get; set; }
    }
}
