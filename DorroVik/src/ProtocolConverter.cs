/*
 * Value converters for WPF bindings over the PnPAL Protocols enum. ProtocolConverter returns
 * Visible when the bound protocol equals the protocol given as the converter parameter, and
 * Collapsed otherwise, so an element shows only for its own protocol. ValidValuesConverter filters
 * an array of protocol values by the attributes on each enum member. Both converters are one-way,
 * and ConvertBack throws NotSupportedException.
 */
using PnPAL.Protocol;
using Protocol = PnPAL.Protocol;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DorroVik.Projects.Networks;

namespace DorroVik
{
    public class ProtocolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null bound value, such as an empty selection, collapses the element before the
            // unboxing cast below is reached.
            if(value == null)
            {
                return Visibility.Collapsed;
            }
            Protocol.Protocols protocol = (Protocol.Protocols)value;
            // Both value and parameter must be boxed Protocols values for these casts to work.
            // Example: with parameter ModbusTCP, a bound ModbusTCP gives Visible and a bound
            // ModbusRTU gives Collapsed.
            return ((Protocol.Protocols)parameter == protocol) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class ValidValuesConverter : IValueConverter
    {
        private Type _checkType;
        /// <summary>
        /// Maps a NetworkDataType passed as the parameter to the type that a Protocols member must
        /// carry to be offered for that network.
        /// </summary>
        private Dictionary<NetworkDataType, Type> _converter = new Dictionary<NetworkDataType, Type>
        {
            { NetworkDataType.Serial, typeof(SerialAttribute) },
            { NetworkDataType.SerialOverEthernet, typeof(SerialOverEthernetAttribute) },
            { NetworkDataType.Ethernet, typeof(EthernetAttribute) },
            { NetworkDataType.PVCommunication, typeof(PnPAL.Physical.Layers.PVCommunication) }
        };

        /// <summary>
        /// With no check type, only the Disabled and OptiView filters apply, unless the parameter
        /// supplies a NetworkDataType.
        /// </summary>
        public ValidValuesConverter() : base()
        {
            _checkType = null;
        }

        public ValidValuesConverter(Type checkType) : base()
        {
            _checkType = checkType;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is treated as an array of Protocols values. The result is a new array, and
            // the input is not changed.
            Array array = value as Array;
            List<Protocol.Protocols> values = new List<Protocol.Protocols>();
            Type checkType = _checkType;
            foreach (var p in array)
            {
                // Each value is looked up as an enum field by its name, so that the attributes on
                // that member can be read.
                var m = typeof(Protocol.Protocols).GetField(p.ToString());
                DisabledAttribute[] disables = m.GetCustomAttributes(typeof(DisabledAttribute), false) as DisabledAttribute[];
                OptiViewAttribute[] optiView = m.GetCustomAttributes(typeof(OptiViewAttribute), false) as OptiViewAttribute[];
                // A NetworkDataType parameter sets the check type for this call only. A type
                // missing from the map throws KeyNotFoundException.
                if (parameter != null && parameter is NetworkDataType)
                {
                    checkType = _converter[(NetworkDataType)parameter];
                }
                object[] attributes = null;
                if (checkType != null)
                {
                    attributes = m.GetCustomAttributes(checkType, false);
                }
                // A value is kept only if it passes the check-type test and has neither
                // DisabledAttribute nor OptiViewAttribute. Example: with check type
                // SerialAttribute, a member marked SerialAttribute and nothing else is kept, while
                // a member with only EthernetAttribute is dropped.
                if ((checkType == null || attributes.Length > 0) && disables.Length == 0 && optiView.Length == 0)
                {
                    values.Add((Protocol.Protocols)p);
                }
            }
            return values.ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
