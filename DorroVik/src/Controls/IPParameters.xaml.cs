/*
 * Code-behind for a WPF user control that carries IP settings. The address, netmask and gateway
 * are plain auto-properties. DHCPEnabled, StaticFallback and the three Lb-prefixed strings are
 * dependency properties, so only those can be targets of XAML bindings or styles. The constructor
 * loads the XAML part of the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Controls
{
	/// <summary>
	/// Interaction logic for IPParameters.xaml
	/// </summary>
	public partial class IPParameters : UserControl
	{
		#region Dependency properties and control properties

		/// <summary>
		/// Plain CLR properties, not dependency properties. WPF cannot bind to them as targets, and
		/// nothing here raises a change notification when they are set.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming")]
        public string IPAddress { get; set; }
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public string IPNetmask { get; set; }
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public string IPGateway { get; set; }

        /// <summary>
        /// An int? wrapper over DHCPEnabledProperty. Null can be stored, and an unset value reads
        /// as 0 because of the metadata default.
        /// </summary>
        public int? DHCPEnabled
        {
            get { return (int?)GetValue(DHCPEnabledProperty); }
            set { SetValue(DHCPEnabledProperty, value); }
        }
        public static readonly DependencyProperty DHCPEnabledProperty =
            DependencyProperty.Register("DHCPEnabled", typeof(int?), typeof(IPParameters), new PropertyMetadata(0));

        /// <summary>
        /// Same pattern as DHCPEnabled: an int? that reads 0 until it is set.
        /// </summary>
        public int? StaticFallback
        {
            get { return (int?)GetValue(StaticFallbackProperty); }
            set { SetValue(StaticFallbackProperty, value); }
        }
        public static readonly DependencyProperty StaticFallbackProperty =
            DependencyProperty.Register("StaticFallback", typeof(int?), typeof(IPParameters), new PropertyMetadata(0));

        /// <summary>
        /// Reads as an empty string, not null, until set, because of the metadata default.
        /// </summary>
        public string LbIPAddress
        {
            get { return (string)GetValue(LbIPAddressProperty); }
            set { SetValue(LbIPAddressProperty, value); }
        }
        public static readonly DependencyProperty LbIPAddressProperty =
            DependencyProperty.Register("LbIPAddress", typeof(string), typeof(IPParameters), new PropertyMetadata(string.Empty));

        public string LbIPNetmask
        {
            get { return (string)GetValue(LbIPNetmaskProperty); }
            set { SetValue(LbIPNetmaskProperty, value); }
        }
        public static readonly DependencyProperty LbIPNetmaskProperty =
            DependencyProperty.Register("LbIPNetmask", typeof(string), typeof(IPParameters), new PropertyMetadata(string.Empty));

        public string LbIPGateway
        {
            get { return (string)GetValue(LbIPGatewayProperty); }
            set { SetValue(LbIPGatewayProperty, value); }
        }
        public static readonly DependencyProperty LbIPGatewayProperty =
            DependencyProperty.Register("LbIPGateway", typeof(string), typeof(IPParameters), new PropertyMetadata(string.Empty));

		#endregion

		public IPParameters()
        {
            InitializeComponent();
        }
    }
}
