/*
 * Panel for editing the proxy settings kept in Settings.Default. The constructor loads the option,
 * the credentials flag, address, port, user and the decrypted password into the controls. It then
 * sets _hasInitialized, so that later edits from the radio buttons, checkbox, text boxes and
 * system-settings button mark the panel dirty and raise the bubbling SettingsChanged event. Save
 * writes the controls back, with the password encrypted by the shared XMLCrypto instance, but only
 * when something changed since loading or the last save. ProxyWindow calls Save from its OK
 * button.
 */
using IMS.Crypto;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik
{
	/// <summary>
	/// Lógica interna para ProxyGrid.xaml
	/// </summary>
	public partial class ProxyGrid : Grid, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// A bubbling routed event, so a containing window can react to edits without holding a
		/// reference to this grid.
		/// </summary>
		public static readonly RoutedEvent SettingsChangedEvent = EventManager.RegisterRoutedEvent(nameof(SettingsChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProxyGrid));

		public event RoutedEventHandler SettingsChanged
		{
			add => AddHandler(SettingsChangedEvent, value);
			remove => RemoveHandler(SettingsChangedEvent, value);
		}

		/// <summary>
		/// This does nothing until the constructor has finished, so loading stored values into the
		/// controls is not treated as an edit. After that, it marks the panel dirty for Save and
		/// raises SettingsChanged.
		/// </summary>
		private void RaiseSettingsChangedEvent()
        {
            if (_hasInitialized)
            {
                _hasSettingsChanged = true;
                var newEventArgs = new RoutedEventArgs(ProxyGrid.SettingsChangedEvent);
                RaiseEvent(newEventArgs);
            }
        }

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region PROPERTY

		/// <summary>
		/// Save reads this dirty flag and clears it.
		/// </summary>
		private bool _hasSettingsChanged;
        private bool _hasInitialized = false;
		private ProxyManager.PROXY_OPTION _currentOption;
		[System.Reflection.Obfuscation(Feature = "renaming")]
		public ProxyManager.PROXY_OPTION CurrentOption
		{
			get { return _currentOption; }
			set
			{
				// Raises PropertyChanged for bindings first and then SettingsChanged. During
				// construction, SettingsChanged is suppressed.
				_currentOption = value;
				NotifyPropertyChanged("CurrentOption");
				RaiseSettingsChangedEvent();
			}
		}

        /// <summary>
        /// One XMLCrypto instance, built from Utils.ImageConverterData() and shared by every grid.
        /// Its DecData must reverse the EncData used in Save, or stored passwords will not load.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming")]
        private static XMLCrypto xml = new XMLCrypto(DorroVik.Utils.ImageConverterData());
		/// <summary>
		/// Decrypts the stored setting again on every read.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
		public static string ProxyPassword => xml.DecData(DorroVik.Properties.Settings.Default.ProxyPass);

        #endregion

        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
		public void DefinePassword()
        {
            try
            {
                // An empty stored value skips decryption. Any exception from DecData leaves the
                // box empty instead of failing construction.
                txtPassword.Password = string.IsNullOrEmpty(DorroVik.Properties.Settings.Default.ProxyPass) ? string.Empty : xml.DecData(DorroVik.Properties.Settings.Default.ProxyPass);
            }
            catch
            {
                txtPassword.Password = string.Empty;
            }
        }

        public ProxyGrid() : base()
        {
			// Assigned before InitializeComponent, while _hasInitialized is still false, so no
			// SettingsChanged event is raised.
			CurrentOption = DorroVik.Properties.Settings.Default.ProxyOption;

			// If checking a radio button runs rbProxyOption_Checked here, it assigns the same
			// option, and no event is raised because initialisation is not finished.
			InitializeComponent();
			(CurrentOption == ProxyManager.PROXY_OPTION.MANUAL_PROXY ? rbManualProxy : CurrentOption == ProxyManager.PROXY_OPTION.SYSTEM_PROXY ? rbSystemProxy : rbNoProxy).IsChecked = true;

			chkUseSystemCredentials.IsChecked = DorroVik.Properties.Settings.Default.ProxyUseSystemCredentials;
            txtAddress.Text = DorroVik.Properties.Settings.Default.ProxyAddress;
            txtPort.Text = DorroVik.Properties.Settings.Default.ProxyPort.ToString();
            txtUsername.Text = DorroVik.Properties.Settings.Default.ProxyUser;
            DefinePassword();

			// liberar comportamento do botão Save
			_hasInitialized = true;
        }

		[System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
		public void Save()
		{
			if (_hasSettingsChanged)
			{
                // A port that is not an integer is stored as 0, because TryParse sets port to 0 on
                // failure.
                int.TryParse(txtPort.Text, out int port);
				DorroVik.Properties.Settings.Default.ProxyOption = CurrentOption;
				DorroVik.Properties.Settings.Default.ProxyUseSystemCredentials = chkUseSystemCredentials.IsChecked.GetValueOrDefault();
                DorroVik.Properties.Settings.Default.ProxyAddress = txtAddress.Text;
                DorroVik.Properties.Settings.Default.ProxyUser = txtUsername.Text;
                DorroVik.Properties.Settings.Default.ProxyPort = port;
                // The password is re-encrypted and written on every save, even when only another
                // field changed.
                DorroVik.Properties.Settings.Default.ProxyPass = xml.EncData(txtPassword.Password);
				DorroVik.Properties.Settings.Default.Save();
				// Cleared only after Settings.Default.Save returns, so an exception during saving
				// leaves the panel dirty.
				_hasSettingsChanged = false;
			}
		}

		private void btnProxySettings_Click(object sender, RoutedEventArgs e)
		{
			using (new StackedCursorOverride(false))
			{
				// Opening the system proxy dialog counts as a change, so the next Save writes the
				// settings.
				ProxyManager.OpenSystemProxySettings();
				RaiseSettingsChangedEvent();
			}
		}

		public void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		private void rbProxyOption_Checked(object sender, RoutedEventArgs e)
		{
			// Maps the radio button that raised Checked to its option. Any sender other than the
			// manual and system buttons gives NO_PROXY.
			CurrentOption = sender == rbManualProxy ? ProxyManager.PROXY_OPTION.MANUAL_PROXY : sender == rbSystemProxy ? ProxyManager.PROXY_OPTION.SYSTEM_PROXY : ProxyManager.PROXY_OPTION.NO_PROXY;
		}

		private void SettingsChanged_Checked(object sender, RoutedEventArgs e)
		{
			RaiseSettingsChangedEvent();
		}
		private void SettingsChanged_TextChanged(object sender, TextChangedEventArgs e)
		{
			RaiseSettingsChangedEvent();
		}
	}
}
