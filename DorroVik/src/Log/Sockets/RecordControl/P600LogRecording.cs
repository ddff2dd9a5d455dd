/*
 * Controls log recording on legacy meters through named registers, reading single bytes out of the
 * raw register responses. Start writes the current area count to IniciarLog, while Stop and Format
 * write 0xff00 to PararLog and LimpaMemoria. Status reads the device only for the P300, P600 and
 * SMCM families; for the others it returns whatever was last assigned. Start, Pause and Stop raise
 * PropertyChanged for Status so bound commands query the converter again; the converter's matrix
 * covers status codes 0 to 2.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using DorroVik.Core;
using DorroVik.StatusServices;
using EquipmentCore;
using PnPAL.Register;
using RegIMSLegacy = PnPAL.Register.RegVELLENOLegacy;

namespace DorroVik.Log.Sockets.RecordControl
{
    internal class P600LogRecording : ILogRecording, INotifyPropertyChanged
    {
        private const string StatusRegName = "LOG_STATUS";
        private const string PararLog = "PararLog";
        private const string IniciarLog = "IniciarLog";
        private const string QuantAreas = "QuantAreas";
        private const string FormatarMem = "LimpaMemoria";

        /// <summary>
        /// Holds the byte last read for the supported families or the value last assigned;
        /// assigning Status only updates this field and sends nothing to the device.
        /// </summary>
        private int _status;

        public IValueConverter NameConverter
        {
            get { return null; } // Not currently supported
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Status
        {
            get
            {
                // Loads LOG_STATUS on every read and takes byte 4 of the raw response as the
                // status code.
                if (Equipamento.EquipFamily == EquipmentUtils.P300 || Equipamento.EquipFamily == EquipmentUtils.P600 || Equipamento.EquipFamily == EquipmentUtils.SMCM)
                //P240 or P250 or P3T3P4
                {
                    Equipamento.Protocol.LoadRegister(Equipamento.Registers[StatusRegName]);
                    byte[] registerImageStatus = ((RegIMSLegacy)Equipamento.Registers[StatusRegName]).Response;
                    _status = registerImageStatus[4];
                }
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        public const string Func30Address3 = "QuantAreas";

        private Meter Equipamento
        {
            get;
            set;
        }

        private IMultiValueConverter _converter = new StatusGravacaoIMSLegacy();

        public P600LogRecording(Meter CurrentEquipment)
        {
            Equipamento = CurrentEquipment;
        }

        public void Start(string areaname)
        {
            // Skipped while the status is Recording (1) or Synchronizing (2), though the
            // notification below still fires; each Status check here is a separate read.
            if (Status != (int)P600LogRecordStatus.Recording && Status != (int)P600LogRecordStatus.Synchronizing)
            {
                Equipamento.Registers[IniciarLog].Invalidate();
                Equipamento.Protocol.LoadRegister(Equipamento.Registers["QuantAreas"]);
                int num = 0;
                if (Equipamento.EquipFamily == EquipmentUtils.P300 || Equipamento.EquipFamily == EquipmentUtils.P600 || Equipamento.EquipFamily == EquipmentUtils.SMCM)
                //P240 or P250 or P3T3P4
                {
                    byte[] areaCNT = ((RegIMSLegacy)Equipamento.Registers["QuantAreas"]).Response;
                    // Bytes 3 and 4 form a big-endian 16-bit area count, which is written to
                    // IniciarLog. For example, 0x01 and 0x2C give 256 + 44 = 300. Other families
                    // write 0.
                    num = (areaCNT[3] << 8) + areaCNT[4];
                }
                Equipamento.Registers[IniciarLog].Value = num;
            }
            OnPropertyChanged("Status");
        }

        public void Pause()
        {
            // Sends no device command; it only announces a Status change, and the converter's
            // Pause row is false for every status.
            OnPropertyChanged("Status");
        }

        public void Stop()
        {
            Equipamento.Registers[PararLog].Invalidate();
            // Writes the fixed value 0xff00 to PararLog; the status is not read or set here.
            Equipamento.Registers[PararLog].Value = 0xff00;
            OnPropertyChanged("Status");
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void Format()
        {
            // Uses the same guard as Start. The format writes 0xff00 to LimpaMemoria and posts an
            // info message without reading back the result.
            if (Status != (int)P600LogRecordStatus.Recording && Status != (int)P600LogRecordStatus.Synchronizing)
            {
                Equipamento.Registers[FormatarMem].Invalidate();
                Equipamento.Registers[FormatarMem].Value = 0xff00;
                StatusHandler.Default.Status = new InfoStatus()
                {
                    Title = "MENSAGEM_MemoriaMassaFoiFormatada",
                    Description = "MENSAGEM_MemoriaMassaFoiFormatada",
                };

            }
            else
            {
                // Announces Status before posting the error so that bound commands refresh.
                OnPropertyChanged("Status");
                StatusHandler.Default.Status = new ErrorStatus()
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

        public bool CanFormat
        {
            get
            {
                return true;
            }
        }

        public bool FormatSuccessful()
        {
            Equipamento.Protocol.LoadRegister(Equipamento.Registers["QuantAreas"]);
            // True when byte 4 of the raw QuantAreas response is zero. This loads the register
            // regardless of equipment family, and the cast requires a legacy register type.
            return ((RegIMSLegacy)Equipamento.Registers["QuantAreas"]).Response.ElementAt(4) == 0;
        }

        public bool RequestAreaName
        {
            get { return false; }
        }
        private class StatusGravacaoIMSLegacy : IMultiValueConverter
        {
            /// <summary>
            /// Columns are status codes 0 to 2, so any status outside that range makes the lookup
            /// throw. Stop (0) enables only Start, Recording (1) and Synchronizing (2) enable only
            /// Stop, and Pause is false in every column.
            /// </summary>
            private bool[,] StatusMatrix =
            {
                //0    1    2    
                {true,false,false},//Start
                {false,false,false},//Pause
                {false,true,true},//Stop
                {true,false,false}
            };

            public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                int s = (int)value[0];
                bool IsOpen = (bool)value[1];

                if (IsOpen)
                    return false;

                // If IsOpen is true, no commands should be available.
                int comando;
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

                    default:
                        return null;
                }
                return StatusMatrix[comando, s];
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }

        /// <summary>
        /// Values match the byte read by Status and index the converter's matrix columns.
        /// </summary>
        private enum P600LogRecordStatus
        {
            Stop = 0,
            Recording, // Area started but is not complete
            Synchronizing // Area complete, generating SER file
        }
    }
}
