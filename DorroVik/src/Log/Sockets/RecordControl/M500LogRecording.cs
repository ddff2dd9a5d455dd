/*
 * Drives a meter's log recording through its LOG_STATUS register. Each read of Status invalidates
 * the register and reads it again, retrying on timeouts. Each write pushes the new value, waits
 * briefly and raises PropertyChanged. Start, Pause and Stop are carried out as status writes.
 * Format writes either LOG_STATUS or the formatMemory register, depending on the equipment family,
 * and FormatSuccessful checks the device's area count. Two static converters turn the status into
 * button enablement and a start caption for WPF bindings. The constructor sets Equipment before
 * its first Status read, because every member that talks to the device needs it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using DorroVik.Core;
using DorroVik.StatusServices;
using EquipmentCore;
using PnPAL;

namespace DorroVik.Log.Sockets.RecordControl
{
    internal class M500LogRecording : ILogRecording, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared converter that maps a status value to the caption of the start command, as done
        /// by M500StartContinueConverter below.
        /// </summary>
        public IValueConverter NameConverter
        {
            get { return _nameConverter; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Register read and written by Status, and also written directly by Format for the
        /// families listed there.
        /// </summary>
        protected const string StatusRegName = "LOG_STATUS";
        protected const string FormatMemory = "formatMemory";

        /// <summary>
        /// Cache of the last status read or written; the Status getter overwrites it before
        /// returning.
        /// </summary>
        protected int _status;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public virtual int Status
        {
            get
            {
                // Invalidated before each read, so callers that compare Status several times in a
                // row, as Start and Format do, trigger a new read each time.
                Equipment.Registers[StatusRegName].Invalidate();
                // Retry budget: count runs 5, 4, ... 0, so up to six reads are tried. A successful
                // read sets count to -2, which ends the loop and marks success; six timeouts leave
                // count at -1.
                int count = 5;
                while (count >= 0)
                {
                    try
                    {
                        _status = (int)Equipment.Registers[StatusRegName];
                        count = -2;
                    }
                    catch (System.TimeoutException)
                    {
                        count -= 1;
                    }
                }
                // Reached only with count -1, after every attempt timed out; the caught exceptions
                // are dropped and a new TimeoutException without detail is thrown.
                if (count != -2)
                {
                    throw new TimeoutException();
                }
                return _status;
            }
            set
            {
                Equipment.Registers[StatusRegName].Invalidate();
                // These families get a physical-layer timeout of 10000 for the write. MQ700 gets
                // it only when its current timeout is lower, because otherwise it is already at
                // least that long.
                if (Equipment.EquipFamily == EquipmentUtils.PQ600
                    || Equipment.EquipFamily == EquipmentUtils.PQ300
                    || Equipment.EquipFamily == EquipmentUtils.PQ700
                    || Equipment.EquipFamily == EquipmentUtils.PQA700
                    || (Equipment.EquipFamily == EquipmentUtils.MQ700 && Equipment.Protocol.PhysicalLayer.Timeout < 10000)) // K47x takes up to 5000 ms to answer after LOG_STATUS is set to Init
                {
                    int timeout = Equipment.Protocol.PhysicalLayer.Timeout;
                    Equipment.Protocol.PhysicalLayer.Timeout = 10000;
                    Equipment.Registers[StatusRegName].Value = value;
                    // Restores the caller's timeout so later register traffic uses the normal
                    // value again.
                    Equipment.Protocol.PhysicalLayer.Timeout = timeout;
                }
                else
                {
                    Equipment.Registers[StatusRegName].Value = value;
                }
                // Cached only after the write returns; if the write throws, the old value stays
                // and no notification is raised.
                _status = value;

                Thread.Sleep(30); // Accounting for slowness in setting command

                OnPropertyChanged("Status");
            }
        }

        public Meter Equipment
        {
            get;
            set;
        }

        /// <summary>
        /// Reading Status here contacts the device, so construction throws TimeoutException if the
        /// meter does not answer within six attempts.
        /// </summary>
        public M500LogRecording(Meter CurrentEquipment)
        {
            Equipment = CurrentEquipment;
            _status = Status;
        }

        /// <summary>
        /// Each Status comparison below is a separate device read. An Error status is first cleared
        /// by writing Stop. If the device then reports Paused (7), Pause (2) is written; otherwise
        /// Start (1) is written. Example: a read of 8 writes 0, a read of 0 writes 1, and a
        /// read-back of 5 returns normally.
        /// </summary>
        public void Start(string areaname)
        {
            if (Status == (int)M500LogRecordingStatus.Error)
                Status = (int)M500LogRecordingStatus.Stop;

            if (Status == (int)M500LogRecordingStatus.Paused)
                Status = (int)M500LogRecordingStatus.Pause;
            else
                Status = (int)M500LogRecordingStatus.Start;

            // Reads the status again after the command; only an Error value at this point makes
            // Start throw.
            if (Status == (int)M500LogRecordingStatus.Error)
                throw new PnPALException("Error trying to record log");
        }

        public void Pause()
        {
            Status = (int)M500LogRecordingStatus.Pause;
        }

        public void Stop()
        {
            Status = (int)M500LogRecordingStatus.Stop;
        }

        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied so an unsubscribe between the null check and the call cannot
            // lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void Format()
        {
            StatusHandler handler = StatusHandler.Default;
            // Formatting is refused while the device reports Recording (5), Paused (7) or
            // Synchronizing (4); each comparison re-reads Status, so this can take up to three
            // device reads.
            if (this.Status != (int)M500LogRecordingStatus.Recording
                && this.Status != (int)M500LogRecordingStatus.Paused
                && this.Status != (int)M500LogRecordingStatus.Synchronizing)
            {
                // These families request a format by writing 3 straight to LOG_STATUS. That
                // bypasses the Status setter, so there is no timeout widening, no delay and no
                // PropertyChanged. Other families write 1 to formatMemory instead.
                if (Equipment.EquipFamily == EquipmentUtils.PQA700
                    || Equipment.EquipFamily == EquipmentUtils.PQ600
                    || Equipment.EquipFamily == EquipmentUtils.PQ700
                    || Equipment.EquipFamily == EquipmentUtils.PQ300
                    || Equipment.EquipFamily == EquipmentUtils.MQ700
                    || Equipment.EquipFamily == EquipmentUtils.M200
                    || Equipment.EquipFamily == EquipmentUtils.M300
                    || Equipment.EquipFamily == EquipmentUtils.C300
                    || Equipment.EquipFamily == EquipmentUtils.P300_2
                    || Equipment.EquipFamily == EquipmentUtils.P600_2
                    || Equipment.EquipFamily == EquipmentUtils.L300
                    || Equipment.EquipFamily == EquipmentUtils.L600
                    || Equipment.EquipFamily == EquipmentUtils.P700
                    || Equipment.EquipFamily == EquipmentUtils.T500_2)
                {
                    Equipment.Registers[StatusRegName].Invalidate();
                    Equipment.Registers[StatusRegName].Value = 3;
                }
                else
                {
                    Equipment.Registers[FormatMemory].Invalidate();
                    Equipment.Registers[FormatMemory].Value = 1;
                }
                // Posted as soon as the write returns; this method does not read back the result,
                // which FormatSuccessful does through the area count.
                handler.Status = new InfoStatus("MENSAGEM_MemoriaMassaFoiFormatada", "MENSAGEM_MemoriaMassaFoiFormatada");

            }
            else
            {
                // A refusal is reported through the shared StatusHandler with Expected severity
                // rather than by throwing, so the caller sees no exception.
                handler.Status = new ErrorStatus()
                {
                    Title = "ERROR_InvalidOperation",
                    Description = "ERROR_FormatarMemoria",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.WriteToEquip, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        public IMultiValueConverter Converter
        {
            get { return _converter; }
        }

        /// <summary>
        /// Both converters are static and shared by every instance.
        /// </summary>
        private static readonly IMultiValueConverter _converter = new RecordingStatusMultiConverter();
        private static readonly IValueConverter _nameConverter = new M500StartContinueConverter();
        /// <summary>
        /// Values are the raw LOG_STATUS codes and are not declared in numeric order. Start writes
        /// Start or Pause and compares reads against Paused, Recording and the others.
        /// </summary>
        public enum M500LogRecordingStatus
        {
            Stop = 0,
            Start = 1,
            Pause = 2,
            Synchronizing = 4,
            Waiting = 3,
            Recording = 5,
            End = 6,
            Paused = 7,
            Error = 8
        }
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public bool CanFormat
        {
            get { return true; }
        }

        protected const string AreaCountRegister = "u16TotalAreas";
        /// <summary>
        /// Uses the same six-attempt retry as Status, on u16TotalAreas. Returns true only when the
        /// register reads zero areas; six timeouts throw TimeoutException.
        /// </summary>
        public virtual bool FormatSuccessful()
        {
            bool EmptyAreaCount = false;
            int count = 5;
            while (count >= 0)
            {
                try
                {
                    Equipment.Registers[AreaCountRegister].Invalidate();
                    EmptyAreaCount = (int)Equipment.Registers[AreaCountRegister] == 0;
                    count = -2;
                }
                catch (System.TimeoutException)
                {
                    count -= 1;
                }
            }
            if (count != -2)
            {
                throw new TimeoutException();
            }
            return EmptyAreaCount;
        }

        public bool RequestAreaName
        {
            get
            {
                return false;
            }
        }

        private class M500StartContinueConverter : IValueConverter
        {
            /// <summary>
            /// Expects a boxed int, so the cast throws for any other value. Status 7 gives the
            /// MASSA_Continuar string and every other status gives MASSA_Iniciar.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if ((int)value == (int)M500LogRecordingStatus.Paused)
                    return Utils.StringLocalizavel("MASSA_Continuar");
                else
                    return Utils.StringLocalizavel("MASSA_Iniciar");
            }
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Rows are commands and columns are status codes 0 to 8; a cell is true when that command
        /// is enabled. Examples: status 5 enables Pause and Stop, status 7 enables Start and Stop,
        /// and status 8 enables Start and Format.
        /// </summary>
        private class RecordingStatusMultiConverter : IMultiValueConverter
        {
            // The status count can't be bigger than the StatusMatrix columns
            private bool[,] StatusMatrix =
            {
                //0,    1,     2,     3,     4,     5,    6,    7,     8
                {false,true ,false, false, false, false, false, true, true },//Start
                {false,false,false, true, false, true, false, false, false},//Pause
                {false,false,false, true, true, true, false, true, false},//Stop
                {false,true ,false, false, false, false, false, false, false},
                {false,true ,false, false, false, false, false, false,true}   //Format
            };
            /// <summary>
            /// Converts the log status into the buttons state
            /// </summary>
            /// <param name="value">[0] = Status ; [1] = isOpen </param>
            /// <param name="targetType"></param>
            /// <param name="parameter">The state of the command. Possibilities are "Start","Pause","Stop", "Format"</param>
            /// <param name="culture"></param>
            /// <returns></returns>
            public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Returns false, keeping the command disabled, until the binding supplies both
                // values.
                if (value.Count() < 2 || value[0] == DependencyProperty.UnsetValue || value[1] == DependencyProperty.UnsetValue)
                {
                    return false;
                }
                int s = (int)value[0];
                bool IsOpen = (bool)value[1];

                if (IsOpen)
                    return false;

                // If IsOpen is true, no commands should be available.
                int comando;
                // "Format" selects row 4 of the matrix; any other unknown parameter returns null
                // instead of a bool.
                switch ((string)parameter)
                {
                    case "Start":
                        comando = 0;
                        break;
                    case "Pause":
                        comando = 1;
                        break;
                    case "Stop":
                        comando = 2;
                        break;
                    case "Format":
                        comando = 4;
                        break;

                    default:
                        return null;
                }
                // For example, s = 5 with "Pause" reads StatusMatrix[1,5], which is true, while s
                // = 7 with "Pause" gives false.
                return StatusMatrix[comando, s];
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }
    }
}
