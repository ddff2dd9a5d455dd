/*
 * Quick connection panel that turns the selected protocol and its inputs into an address and a
 * NetworkData object. GetAddress, GetNetworkData and IsConfigurationValid each switch on the
 * protocol selected in cbxProtocol. Many of their values come from Settings.Default, and others
 * are read straight from text boxes, combo boxes and spinners. Dependency properties give the
 * view's bindings a background brush and three flags. IsMultiConnect is also read in code, to
 * choose how GetAddressRange reads its address.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PnPAL.Physical.Layers;
using DorroVik.Projects.Networks;
using PnPAL.Protocol;
using Protocol = PnPAL.Protocol;

namespace DorroVik
{
	/// <summary>
	/// Lógica interna para QuickConnectView.xaml
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming")]
	public partial class QuickConnectView : StackPanel
    {
        #region PROPERTY
        /// <summary>
        /// Registers this type's own Background property, which defaults to WhiteSmoke. The CLR
        /// property hides the one inherited from Panel.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(QuickConnectView), new PropertyMetadata(Brushes.WhiteSmoke));
		public Brush Background
		{
			get { return (Brush)GetValue(BackgroundProperty); }
			set { SetValue(BackgroundProperty, value); }
		}

        public static readonly DependencyProperty IsSerialConfigEnabledProperty = DependencyProperty.Register("IsSerialConfigEnabled", typeof(bool), typeof(QuickConnectView), new PropertyMetadata(true));
		public bool IsSerialConfigEnabled
		{
			get { return (bool)GetValue(IsSerialConfigEnabledProperty); }
			set { SetValue(IsSerialConfigEnabledProperty, value); }
		}

        public static readonly DependencyProperty IsEquipmentConfigurationProperty = DependencyProperty.Register("IsEquipmentConfiguration", typeof(bool), typeof(QuickConnectView), new PropertyMetadata(true));
		public bool IsEquipmentConfiguration
		{
			get { return (bool)GetValue(IsEquipmentConfigurationProperty); }
			set { SetValue(IsEquipmentConfigurationProperty, value); }
		}

        /// <summary>
        /// When this is false, GetAddressRange returns the single value from spinSerialPortAddress.
        /// </summary>
        public static readonly DependencyProperty IsMultiConnectProperty = DependencyProperty.Register("IsMultiConnect", typeof(bool), typeof(QuickConnectView), new PropertyMetadata(false));
		public bool IsMultiConnect
        {
			get { return (bool)GetValue(IsMultiConnectProperty); }
			set { SetValue(IsMultiConnectProperty, value); }
		}

        #endregion
        public QuickConnectView() : base()
		{
			InitializeComponent();

			// Restores the saved Optisense password. The PasswordChanged handler writes later
			// edits back to the same setting.
			txtPasswordOpti.Password = DorroVik.Properties.Settings.Default.QuickConnectOptiPassword;
		}

		/// <summary>
		/// Returns a boxed value whose type depends on the input mode. Outside multi-connect it is
		/// the single spinner value. In multi-connect it is the PRO spinner value while that
		/// spinner is visible, and otherwise whatever Utils.SelectRange parses from txtAddress.
		/// </summary>
		internal object GetAddressRange()
		{
			if (IsMultiConnect)
			{
				if (spinSerialPortAddressPRO.Visibility == Visibility.Visible)
				{
					return spinSerialPortAddressPRO.Value.Value;
				}
				else
				{
					var list = DorroVik.Utils.SelectRange(txtAddress.Text);
					// When the text gives no list, the box is reset to "1", but the null list is
					// still returned to the caller.
					if (list == null)
                    {
						txtAddress.Text = "1";
					}
					return list;
				}
			}

			return spinSerialPortAddress.Value.Value;
		}

        /// <summary>
        /// The result type depends on the protocol. ModbusRTU gives GetAddressRange's result.
        /// ModbusTCP and RTU over TCP give text box contents. OptisenseCLI gives a COM port name or
        /// an SSH host. ModbusPV gives the stored AddressQuick setting.
        /// </summary>
        internal object GetAddress()
        {
			switch ((Protocol.Protocols)cbxProtocol.SelectedValue)
			{
				case Protocol.Protocols.ModbusRTU:
					return GetAddressRange();
				case Protocol.Protocols.ModbusTCP:
					return txtAddrIPTCP.Text;
				case Protocol.Protocols.OptisenseCLI:
					switch (cbxPhysicalConnectionSelection.SelectedValue as string)
					{
						case "Serial":
							// The physical-layer selection is compared as the strings "Serial" and
							// "SSH". Any other value, including null, throws ProtocolException.
							return (cbxListSerialPortsQuickConnectionOptisenseConsole.SelectedItem as COMPortInfo).Name;
						case "SSH":
							return txtIPSSH.Text;
						default:
							throw new ProtocolException("Invalid selection on Optisense physical layer");
					}
				case Protocol.Protocols.ModbusPV:
					return DorroVik.Properties.Settings.Default.AddressQuick;
				case Protocol.Protocols.ModbusRTUOverTCP:
					return RTU_TCP_ModbusAddress.Text;
				default:
					throw new ProtocolException("Protocol is not implemented: " + cbxProtocol.SelectedValue.ToString());
			}
		}

		/// <summary>
		/// OptisenseCLI has no case here, so it falls to the default branch and throws
		/// ProtocolException.
		/// </summary>
		internal NetworkData GetNetworkData()
		{
			Protocol.Protocols protocol = (Protocol.Protocols)cbxProtocol.SelectedValue;
			switch ((Protocol.Protocols)cbxProtocol.SelectedValue)
			{
				case Protocol.Protocols.ModbusRTU:
					// FormatQuick is split on '-' into data bits, a parity key and a stop-bits
					// key. A value such as "8-N-1" gives DataBits 8 and looks up "N" and "1" in
					// the Utils dictionaries. A key missing from those dictionaries throws. The
					// baud rate comes from the combo box, while IsConfigurationValid checks
					// BaudRateQuick. An empty timeout spinner gives 1000 and an empty delay
					// spinner gives 0.
					string[] format = DorroVik.Properties.Settings.Default.FormatQuick.Split('-');
					return new SerialNetworkData
					{
						Protocol = protocol,
						PortName = DorroVik.Properties.Settings.Default.SerialPortQuick,
						BaudRate = (int)cbxSerialPortBaudRate.SelectedValue,
						DataBits = int.Parse(format[0]),
						Parity = DorroVik.Utils.SerialParidadeDict[format[1]],
						StopBits = DorroVik.Utils.SerialStopBitsDict[format[2]],
						TimeOut = spinSerialPortTimeout.Value.GetValueOrDefault(1000),
						Delay = spinSerialPortDelay.Value.GetValueOrDefault(0),
						ID = DorroVik.Properties.Settings.Default.SerialPortQuickID
					};
				case Protocol.Protocols.ModbusTCP:
					return new EthernetNetworkData
					{
						PortNumber = DorroVik.Properties.Settings.Default.QuickConnectionTCPPort,
						Protocol = protocol
					};
				// Name here is this control's own element name, not a stored setting.
				case Protocol.Protocols.ModbusPV:
					return new PVCommunicationNetworkData
					{
						ID = 0,
						Name = Name,
						Protocol = protocol,
						ServerPort = DorroVik.Properties.Settings.Default.QuickConnectionServerPort,
						ServerAddress = DorroVik.Properties.Settings.Default.QuickConnectionServerAddress,
						ServiceName = "PVCommunicationServer"
					};
				case Protocol.Protocols.ModbusRTUOverTCP:
					// int.Parse throws on a non-numeric port. IsConfigurationValid checks the same
					// text with TryParse and IsPortValid.
					return new SerialOverEthernetNetworkData
					{
						IP = txtRTU_TCP_IPAdress.Text,
						PortNumber = int.Parse(txtRTU_TCP_Port.Text)
					};
				default:
					throw new ProtocolException("Protocol is not implemented: " + cbxProtocol.SelectedValue.ToString());
			}
		}

		/// <summary>
		/// Validates the stored settings rather than the controls, apart from the protocol and
		/// Optisense selections and the RTU over TCP address and port, which GetNetworkData reads
		/// from their text boxes. It returns false when no protocol is selected and throws for an
		/// unrecognised Optisense selection or protocol.
		/// </summary>
		internal bool IsConfigurationValid()
        {
			if (cbxProtocol.SelectedValue == null)
            {
				return false;
            }

			switch ((Protocol.Protocols)cbxProtocol.SelectedValue)
			{
				case Protocol.Protocols.ModbusRTU:
					// Checks presence only: the format must be non-null, the stored baud rate and
					// timeout non-zero, and the port name non-empty.
					return DorroVik.Properties.Settings.Default.FormatQuick != null &&
						DorroVik.Properties.Settings.Default.BaudRateQuick != 0 &&
						!string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.SerialPortQuick) &&
						DorroVik.Properties.Settings.Default.TimeoutQuick != 0;
				// Validates the stored IP and port settings. GetAddress, by contrast, returns the
				// text of txtAddrIPTCP.
				case Protocol.Protocols.ModbusTCP:
					return DorroVik.Utils.IsIPValid(DorroVik.Properties.Settings.Default.QuickConnectionAddrIP) &&
						DorroVik.Utils.IsPortValid(DorroVik.Properties.Settings.Default.QuickConnectionTCPPort);
				case Protocol.Protocols.OptisenseCLI:
					switch (cbxPhysicalConnectionSelection.SelectedValue as string)
					{
						case "Serial":
							return !string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.QuickConnectOptiUser) &&
									!string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.QuickConnectOptiPassword) &&
									!string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.SerialPortOptiQuick);
						case "SSH":
							return !string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.QuickConnectionSSHIP) &&
									!string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.QuickConnectOptiUser) &&
									!string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.QuickConnectOptiPassword);
						default:
							throw new ProtocolException("Invalid selection on Optisense physical layer");
					}
				case Protocol.Protocols.ModbusPV:
					return !string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.QuickConnectionServerAddress);
				case Protocol.Protocols.ModbusRTUOverTCP:
					return DorroVik.Utils.IsIPValid(txtRTU_TCP_IPAdress.Text) &&
						int.TryParse(txtRTU_TCP_Port.Text, out int rtuTcpPort) && DorroVik.Utils.IsPortValid(rtuTcpPort);
				default:
					throw new ProtocolException("Protocol is not implemented: " + cbxProtocol.SelectedValue.ToString());
			}
		}

        #region EVENT HANDLERS

		/// <summary>
		/// Updates the in-memory setting on each change, and IsConfigurationValid reads that
		/// setting for both Optisense cases.
		/// </summary>
		private void txtPasswordOpti_PasswordChanged_1(object sender, RoutedEventArgs e)
		{
			DorroVik.Properties.Settings.Default.QuickConnectOptiPassword = (sender as PasswordBox).Password;
		}

		/// <summary>
		/// Swaps between the free-text address box and the PRO spinner by giving the spinner the
		/// box's previous visibility. Example: box Visible becomes box Collapsed and spinner
		/// Visible. GetAddressRange picks its source from the spinner's visibility.
		/// </summary>
		private void btnChangeAddressControl_Click_1(object sender, RoutedEventArgs e)
		{
			var prevVisibility = txtAddress.Visibility;
			txtAddress.Visibility = prevVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
			spinSerialPortAddressPRO.Visibility = prevVisibility;
		}
		#endregion
	}
}
