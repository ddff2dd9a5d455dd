// The error codes that ErrorStatus.GetErrorCode packs into one number: the module
// (16 bits), the operation (16 bits) and the error (24 bits) where a status was raised.
namespace DorroVik.StatusServices
{
    public static class ErrorCodes
    {
        /// <summary>The part of the program that raised the status.</summary>
        public enum Modules
        {
            Alarms = 1,
            Automation = 2,
            Charts = 3,
            Closures = 4,
            EquipmentList = 5,
            Erases = 6,
            Events = 7,
            Holidays = 8,
            Log = 9,
            MainWindow = 10,
            NetworkList = 11,
            Online = 12,
            Outputs = 13,
            Parameterization = 14,
            Reports = 15,
            Tables = 16,
            TimeOfUse = 17,
            Utils = 18,
            Validation = 19
        }

        /// <summary>What that part was doing.</summary>
        public enum Operations
        {
            ConnectEquip = 1,
            Cryptograph = 2,
            Deserialize = 3,
            DisconnectEquip = 4,
            DownloadFromEquip = 5,
            GraphicManipulation = 6,
            ImportFile = 7,
            LoadDefinition = 8,
            LoadFromXML = 9,
            LocalizeEquip = 10,
            LogRecording = 11,
            OpenBlob = 12,
            Parameterize = 13,
            Parse = 14,
            ReadFromEquip = 15,
            ReadHarmonics = 16,
            ReportManipulation = 17,
            Serialize = 18,
            WriteToEquip = 19
        }

        /// <summary>What went wrong.</summary>
        public enum Error
        {
            None = 0,
            ArgumentNull = 1,
            BadProtocolParameter = 2,
            CommFail = 3,
            Communication = 4,
            CommunicationError = 5,
            CommunicationFail = 6,
            CommunicationNotSuported = 7,
            CommunicationTimeout = 8,
            ConnectionLost = 9,
            ConnectionRefused = 10,
            ConnectionTimedOut = 11,
            CryptographicError = 12,
            ElementNull = 13,
            EquipNotFound = 14,
            ErroComunicacaoSerial = 15,
            ErroModbus = 16,
            ErroTimeOut = 17,
            ErroTransmissao = 18,
            ErrorCodeReturned = 19,
            Exception = 20,
            FileNotFound = 21,
            FormatError = 22,
            IOError = 23,
            InvalidOperation = 24,
            InvalidParameters = 25,
            InvalidProtocolConfig = 26,
            MemoryError = 27,
            Modbus = 28,
            ModbusAppRelatedException = 29,
            ModbusError = 30,
            ModbusException = 31,
            ModbusProtocolError = 32,
            NetworkError = 33,
            NoCommunication = 34,
            NoDevice = 35,
            NoPortAvailable = 36,
            NoProtocolAnswer = 37,
            NoResponse = 38,
            NoSignal = 39,
            NotSpecified = 40,
            NullReference = 41,
            OperationFailed = 42,
            Overflow = 43,
            ParseError = 44,
            PhysicalLayer = 45,
            PnPALDefaultError = 46,
            ProtocolFailure = 47,
            ReadTimeOut = 48,
            ReadTimeout = 49,
            SerialPort = 50,
            SerialPortException = 51,
            SerialPortReadFail = 52,
            SerialportError = 53,
            StandardError = 54,
            TCPNotAvailable = 55,
            TargetInvocation = 56,
            Timeout = 57,
            UnexpectedDisconnectModbus = 58,
            UnknownError = 59,
            VersionError = 60,
            WrongData = 61,
            serialTimeout = 62
        }
    }
}
