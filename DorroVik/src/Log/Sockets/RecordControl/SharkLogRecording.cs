/*
 * Offers log control for meters that can only clear their historical logs. Format writes the
 * EquipShark200 standard password constant to three reset registers in turn, while Start, Pause
 * and Stop throw NotSupportedException. Status is a plain property with no link to the device,
 * FormatSuccessful always returns false, and the converter disables every command.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using DorroVik.Core;

namespace DorroVik.Log.Sockets.RecordControl
{
    internal class SharkLogRecording : ILogRecording
    {
        private Meter _equip;
        private const string mbResetLog1 = "ResetHistoricalLog1";
        private const string mbResetLog2 = "ResetHistoricalLog2";
        private const string mbResetLog3 = "ResetHistoricalLog3";
        public SharkLogRecording(Meter CurrentEquipment)
        {
            _equip = CurrentEquipment;
        }

        /// <summary>
        /// Auto-property with no device access; it stays 0 unless a caller assigns it.
        /// </summary>
        public int Status
        {
            get;
            set;
        }

        public void Start(string areaname)
        {
            throw new NotSupportedException();
        }

        public void Pause()
        {
            throw new NotSupportedException();
        }

        public void Stop()
        {
            throw new NotSupportedException();
        }

        public void Format()
        {
            // Each reset register is invalidated and then written in turn; if one write throws,
            // the registers after it are not written.
            _equip.Registers[mbResetLog1].Invalidate();
            _equip.Registers[mbResetLog1].Value = DorroVik.Core.EquipShark200.SharkStandardPassword;

            _equip.Registers[mbResetLog2].Invalidate();
            _equip.Registers[mbResetLog2].Value = DorroVik.Core.EquipShark200.SharkStandardPassword;

            _equip.Registers[mbResetLog3].Invalidate();
            _equip.Registers[mbResetLog3].Value = DorroVik.Core.EquipShark200.SharkStandardPassword;

        }

        /// <summary>
        /// Shared stateless converter; because it returns false for every command, all recording
        /// buttons stay disabled.
        /// </summary>
        private static SharkRecordingStatusConverter _converter = new SharkRecordingStatusConverter();
        public IMultiValueConverter Converter
        {
            get { return _converter; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool CanFormat
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always false, so a caller checking the format result never sees success for this
        /// equipment.
        /// </summary>
        public bool FormatSuccessful()
        {
            return false;
        }
        #region Not Supported in old equipments
        public IValueConverter NameConverter
        {
            get { return null; }
        }

        public bool RequestAreaName
        {
            get { return false; }
        }
        #endregion

        private class SharkRecordingStatusConverter : IMultiValueConverter
        {
            public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return false;
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }
    }
}
