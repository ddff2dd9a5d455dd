/*
 * Edits an IP address, netmask and gateway, each held as an integer in its own register and shown
 * in dotted form through this control's Convert and ConvertBack. The DHCP and static-fallback
 * flags are shown read-only. GetTextValue packs all five into one semicolon-separated string,
 * while SetTextValue restores only the three addresses.
 */
using DorroVik.Core;
using DorroVik.Param.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik.Param;

namespace DorroVik.Controls
{
    public class BindIPParameters : IPParameters, IBindableField, IValueConverter
    {
        public BindingExpressionBase bindExpression { get; set; }

        public object ValueAsObject
        {
            get
            {
                return GetTextValue();
            }
            set
            {
                // The value can only be read, as text; setting it throws, so callers must use
                // SetTextValue.
                throw new NotSupportedException();
            }
        }

        public string GetTextValue()
        {
            return $"{txtIPAddress.Text};{txtIPNetmask.Text};{txtIPGateway.Text};{DHCPEnabled};{StaticFallback}";
        }

        public void SetTextValue(string value)
        {
            // Expects at least three parts; the two flag parts are ignored because the flags only
            // follow their registers.
            string[] parts = value.Split(';');
            txtIPAddress.Text = parts[0];
            txtIPNetmask.Text = parts[1];
            txtIPGateway.Text = parts[2];
        }

        public BindIPParameters(Meter e, List<ParamIPConfig.IPValuePair> regList, UpdateSourceTrigger u)
        {

            // regList must hold at least five entries in the order address, netmask, gateway, DHCP
            // flag, static fallback flag.
            LbIPAddress = regList[0].LocalizedName.Localized;
            LbIPNetmask = regList[1].LocalizedName.Localized;
            LbIPGateway = regList[2].LocalizedName.Localized;

            txtIPAddress.SetBinding(TextBox.TextProperty, new Binding()
            {
                Source = e.Registers[regList[0].BindingRegister],
                Path = new PropertyPath(Utils.ValuePath),
                UpdateSourceTrigger = u,
                Converter = this
            });

            txtIPNetmask.SetBinding(TextBox.TextProperty, new Binding()
            {
                Source = e.Registers[regList[1].BindingRegister],
                Path = new PropertyPath(Utils.ValuePath),
                UpdateSourceTrigger = u,
                Converter = this
            });

            txtIPGateway.SetBinding(TextBox.TextProperty, new Binding()
            {
                Source = e.Registers[regList[2].BindingRegister],
                Path = new PropertyPath(Utils.ValuePath),
                UpdateSourceTrigger = u,
                Converter = this
            });

            // The flags are bound one-way, so this control never writes them back to their
            // registers.
            SetBinding(DHCPEnabledProperty, new Binding()
            {
                Source = e.Registers[regList[3].BindingRegister],
                Path = new PropertyPath(Utils.ValuePath),
                Mode = BindingMode.OneWay
            });

            SetBinding(StaticFallbackProperty, new Binding()
            {
                Source = e.Registers[regList[4].BindingRegister],
                Path = new PropertyPath(Utils.ValuePath),
                Mode = BindingMode.OneWay
            });
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A zero address, or a register not read yet (null), is shown as an empty box.
            if (value == null || (int)value == 0) return string.Empty;
            return string.Join(".", BitConverter.GetBytes((int)value).Select(x => x.ToString()));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Reads the dotted parts back in the same byte order, using the first four. Any
                // part that is not a byte, or fewer than four parts, gives 0, which Convert shows
                // as an empty box again.
                return BitConverter.ToInt32(((string)value).Split('.').Select(x => byte.Parse(x)).ToArray(), 0);
            }
            catch
            {
                return 0;
            }
        }

    }
}
