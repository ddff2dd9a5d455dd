/*
 * Drives a WPF wizard that upgrades equipment firmware, either through a connected meter or
 * through a bootloader reached on a USB serial port. The constructor picks the first page from the
 * mode, and Wizard_Next checks the current page before the wizard advances. Along the way it
 * connects to the bootloader, fetches the online update list after login, downloads the chosen
 * image or reads a local file, and parses its 80-byte header and CRC into a
 * FirmwareUpgradeDescriptor. The descriptor, meter and bootloader held in fields go to upgradeGrid
 * on the check page. upgradeDone records the outcome and reports charges to the selling service,
 * and Wizard_Finish folds the Reconnect choice into Result.
 */
using Fluent;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.SellingSvc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;

namespace DorroVik.Firmware
{
	public partial class LocalFirmwareUpgradeWindow : Window, INotifyPropertyChanged, IComponentConnector
	{
		private string _FilePath;

		private bool? _IsAutomatic;

		private bool _CanUpgradeToFirmwareVersion;

		private bool? _IsManual;

		private FirmwareUpgradeMode _FirmwareUpgradeMode;

		private CustomListViewItem _ConnectedEquipmentCustomListViewItem;

		private FirmwareUpgradeDescriptor _FirmwareUpgradeDescriptor;

		private bool _CanReturnFromCheckInfoPage;

		/// <summary>
		/// Set only after a successful bootloader handshake in Wizard_Next, then handed to
		/// upgradeGrid.Initialize.
		/// </summary>
		private Core.Bootloader _bootloader;

		/// <summary>
		/// The meter being upgraded; null in Bootloader mode and possibly in Restoring mode, so
		/// code that reads it depends on the current mode.
		/// </summary>
		private Meter _equipment;

		/// <summary>
		/// Built from the bootloader's BIDN reply; gives the firmware, family, model and
		/// manufacturer for the update search when there is no meter.
		/// </summary>
		private FirmwareUpgradeDescriptor _bootloaderFwud;

		[Obfuscation(Feature = "renaming")]
		public string FilePath
		{
			get
			{
				return _FilePath;
			}
			set
			{
				if (value != _FilePath)
				{
					_FilePath = value;
					NotifyPropertyChanged("FilePath");
				}
			}
		}

		[Obfuscation(Feature = "renaming")]
		public bool? IsAutomatic
		{
			get
			{
				return _IsAutomatic;
			}
			set
			{
				bool? newValue = value;
				bool? oldValue = _IsAutomatic;
				// Nullable comparison that treats null as distinct from false: null to false
				// raises PropertyChanged, false to false does not.
				if (!(newValue.GetValueOrDefault() == oldValue.GetValueOrDefault() & newValue.HasValue == oldValue.HasValue))
				{
					_IsAutomatic = value;
					NotifyPropertyChanged("IsAutomatic");
				}
			}
		}

		public bool CanUpgradeToFirmwareVersion
		{
			get
			{
				return _CanUpgradeToFirmwareVersion;
			}
			set
			{
				if (value != _CanUpgradeToFirmwareVersion)
				{
					_CanUpgradeToFirmwareVersion = value;
					NotifyPropertyChanged("CanUpgradeToFirmwareVersion");
				}
			}
		}

		[Obfuscation(Feature = "renaming")]
		public bool? IsManual
		{
			get
			{
				return _IsManual;
			}
			set
			{
				bool? newValue = value;
				bool? oldValue = _IsManual;
				if (!(newValue.GetValueOrDefault() == oldValue.GetValueOrDefault() & newValue.HasValue == oldValue.HasValue))
				{
					_IsManual = value;
					NotifyPropertyChanged("IsManual");
				}
			}
		}

		[Obfuscation(Feature = "renaming")]
		public bool? Reconnect { get; set; }


		public FirmwareUpgradeMode FirmwareUpgradeMode
		{
			get
			{
				return _FirmwareUpgradeMode;
			}
			set
			{
				if (value != _FirmwareUpgradeMode)
				{
					_FirmwareUpgradeMode = value;
					NotifyPropertyChanged("FirmwareUpgradeMode");
				}
			}
		}

		[Obfuscation(Feature = "renaming")]
		public string SelectedBootloaderPort { get; set; }

		[Obfuscation(Feature = "renaming")]
		public IEnumerable<COMPortInfo> PortNames
		{
			get
			{
				return COMPortInfo.GetCOMPortsInfo();
			}
		}

		[Obfuscation(Feature = "renaming")]
		public int Timeout { get; set; }


		[Obfuscation(Feature = "renaming")]
		public CustomListViewItem ConnectedEquipmentCustomListViewItem
		{
			get
			{
				return _ConnectedEquipmentCustomListViewItem;
			}
			set
			{
				if (value != _ConnectedEquipmentCustomListViewItem)
				{
					_ConnectedEquipmentCustomListViewItem = value;
					NotifyPropertyChanged("ConnectedEquipmentCustomListViewItem");
				}
			}
		}

		[Obfuscation(Feature = "renaming")]
		public FirmwareUpgradeDescriptor FirmwareUpgradeDescriptor
		{
			get
			{
				return _FirmwareUpgradeDescriptor;
			}
			set
			{
				if (value != _FirmwareUpgradeDescriptor)
				{
					_FirmwareUpgradeDescriptor = value;
					NotifyPropertyChanged("FirmwareUpgradeDescriptor");
				}
			}
		}

		public bool CanReturnFromCheckInfoPage
		{
			get
			{
				return _CanReturnFromCheckInfoPage;
			}
			set
			{
				if (value != _CanReturnFromCheckInfoPage)
				{
					_CanReturnFromCheckInfoPage = value;
					NotifyPropertyChanged("CanReturnFromCheckInfoPage");
				}
			}
		}

		public ObservableCollection<AutomaticFirmwareUpdateInfoWrapper> AutomaticFirmwareUpdateList { get; set; }

		public AutomaticFirmwareUpdateInfoWrapper SelectedAutomaticUpdateFile { get; set; }

		/// <summary>
		/// Set on cancel, on upgrade completion and again on finish, where Success and Failure are
		/// expanded.
		/// </summary>
		public UpgradeOperationResult Result { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Not called by this window; it is forwarded to upgradeGrid before the upgrade starts.
		/// </summary>
		public Func<object, bool, Meter> ConnectToEquipmentHandler { get; set; }

		/// <summary>
		/// Size of the firmware file header: 4 + 4 + 8 + 32 + 16 + 4 + 4 + 8 = 80 bytes, matching
		/// the offsets parsed in CheckDataValidity; the payload follows it.
		/// </summary>
		private int KEYINFO_LENGTH = 80;

		/// <summary>
		/// Sets defaults only, with automatic mode preselected; it does not call
		/// InitializeComponent, which the two-argument constructor does after chaining here.
		/// </summary>
		public LocalFirmwareUpgradeWindow(FirmwareUpgradeMode mode)
		{
			IsAutomatic = true;
			IsManual = false;
			Reconnect = false;
			Timeout = Properties.Settings.Default.TimeoutQuick;
			FirmwareUpgradeMode = mode;
			AutomaticFirmwareUpdateList = new ObservableCollection<AutomaticFirmwareUpdateInfoWrapper>();
		}

		public LocalFirmwareUpgradeWindow(Meter eq, FirmwareUpgradeMode mode)
			: this(mode)
		{
			// The mode decides the first page: Equipment starts at HomePage, Bootloader at
			// BootloaderPage and Restoring at PendingUpgradePage.
			switch (mode)
			{
			case FirmwareUpgradeMode.Equipment:
				_equipment = eq;
				// Unlike the Restoring case, this reads eq.Descriptor with no null check, so
				// Equipment mode requires a meter.
				ConnectedEquipmentCustomListViewItem = (CustomListViewItem)(_equipment.Descriptor as EquipInfo);
				InitializeComponent();
				wizard.CurrentPage = HomePage;
				break;
			case FirmwareUpgradeMode.Bootloader:
				// Bootloader mode ignores eq and uses a fixed 1000 timeout instead of the settings
				// value.
				Timeout = 1000;
				InitializeComponent();
				wizard.CurrentPage = BootloaderPage;
				break;
			case FirmwareUpgradeMode.Restoring:
				_equipment = eq;
				if (_equipment != null)
				{
					ConnectedEquipmentCustomListViewItem = (CustomListViewItem)(_equipment.Descriptor as EquipInfo);
				}
				InitializeComponent();
				wizard.CurrentPage = PendingUpgradePage;
				break;
			}
		}

		/// <summary>
		/// If an automatic firmware has already been prepared and the user is authenticated,
		/// reports the cancellation with code 2, the same code upgradeDone sends on failure.
		/// Service errors are swallowed, so Result is always set to Cancelled.
		/// </summary>
		private void Wizard_Cancel(object sender, RoutedEventArgs e)
		{
			try
			{
				if (FirmwareUpgradeDescriptor != null && FirmwareUpgradeDescriptor.UpgradeMode == UpgradeMode.Automatic && Login.SellingService.IsAuthenticated)
				{
					Login.SellingService.Service.ChargeFirmwareDownload(FirmwareUpgradeDescriptor.FirmwareID, CreditsManager.GetGroupIDFromSettings(), 2);
				}
			}
			catch
			{
			}
			Result = UpgradeOperationResult.Cancelled;
		}

		protected void NotifyPropertyChanged(string name)
		{
			// Copying the handler to a local keeps the null check and the call on the same
			// delegate.
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		private void btnSelectFirmwareFile_Click(object sender, RoutedEventArgs e)
		{
			PowerOpenDialog powerOpenDialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.IED, Utils.StringLocalizavel("ATUALIZACAO_ArquivoFirmware"), false);
			// FilePath changes only when the dialog is confirmed; otherwise the previous path
			// stays.
			if (powerOpenDialog.Execute.Value)
			{
				FilePath = powerOpenDialog.FileName;
			}
		}

		/// <summary>
		/// Called for whatever page is current; setting e.Cancel keeps the wizard on that page when
		/// a check fails. Pages not matched below advance with no checks.
		/// </summary>
		private void Wizard_Next(object sender, CancelRoutedEventArgs e)
		{
			WizardPage currentPage = (sender as Wizard).CurrentPage;
			if (currentPage == BootloaderPage)
			{
				if (!string.IsNullOrEmpty(SelectedBootloaderPort))
				{
					bool bootloaderConnected = false;
					Core.Bootloader bootloader = new Core.Bootloader();
					// Matches the chosen name against the ports present now; only a USB port is
					// accepted, and anything else stops on an error.
					COMPortInfo portInfo = COMPortInfo.GetCOMPortsInfo().FirstOrDefault((COMPortInfo x) => x.Name == SelectedBootloaderPort);
					byte[] array = null;
					if (portInfo != null && portInfo.Type == COMPortType.USB)
					{
						using (WaitCursor.InThisRegion)
						{
							try
							{
								// Opens HDLC over serial at 19200 baud, 8 data bits, no parity and
								// one stop bit.
								bootloader.Protocol = new HDLCProtocol(null, null, typeof(SerialCommunication), SelectedBootloaderPort, 19200, 8, Parity.None, StopBits.One, Timeout);
								// The BIDN reply is kept in array. If its text contains BERR, the
								// result of a BERR call decides the connection; otherwise the
								// bytes are parsed into _bootloaderFwud.
								array = (byte[])bootloader.Protocol.RPCHandler.CallFunction("BIDN", 0uL);
								if (Encoding.Default.GetString(array).Contains("BERR"))
								{
									bootloaderConnected = (bool)bootloader.Protocol.RPCHandler.CallFunction("BERR");
								}
								else
								{
									_bootloaderFwud = new FirmwareUpgradeDescriptor(array);
									ConnectedEquipmentCustomListViewItem = new CustomListViewItem
									{
										Header = Utils.StringLocalizavel("ATUALIZACAO_Bootloader"),
										Image = new System.Windows.Controls.Image
										{
											Source = new BitmapImage(new Uri("..\\img\\32_ims_bootloader.png", UriKind.Relative))
										}
									};
									// Reaching this line means parsing succeeded, so the flag
									// becomes true; any exception above leaves it false.
									bootloaderConnected = (ConnectedEquipmentCustomListViewItem != null);
								}
							}
							catch
							{
								bootloaderConnected = false;
							}
						}
					}
					else
					{
						Utils.ShowError("ATUALIZACAO_PrecisaConectarPortaUSB");
						e.Cancel = true;
						return;
					}
					// The error text depends on the mode: a plain message in Bootloader mode, the
					// critical-state message otherwise.
					if (!bootloaderConnected)
					{
						if (FirmwareUpgradeMode == FirmwareUpgradeMode.Bootloader)
						{
							Utils.ShowError("ATUALIZACAO_NaoFoiPossivelConectarAoBootloader");
						}
						else
						{
							Utils.ShowError("ATUALIZACAO_NaoFoiPossivelConectarAoBootloaderEstadoCritico");
						}
						e.Cancel = true;
					}
					else
					{
						_bootloader = bootloader;
						// Only Restoring continues from here with a reply in hand; every other
						// mode advances as soon as the bootloader is connected.
						if (FirmwareUpgradeMode != FirmwareUpgradeMode.Restoring || array == null)
						{
							return;
						}
						// Reloads the pending descriptor that was saved to the upgrader temp file.
						FirmwareUpgradeDescriptor = (Utils.GetDeserializedXML(FirmwareUpgrader.FirmwareUpgraderTempFilePath, typeof(FirmwareUpgradeDescriptor)) as FirmwareUpgradeDescriptor);
						// Bytes 12 to 15 of the reply form the serial number, most significant
						// byte first; e.g. 00 00 30 39 gives 12345, which is compared as decimal
						// text with EquipmentSerialNumber.
						int num = (array[12] << 24) + (array[13] << 16) + (array[14] << 8) + array[15];
						bool flag2 = false;
						try
						{
							// Manual upgrades need no server call and count as successful;
							// automatic ones call ChargeFirmwareDownload with code 0 and use its
							// answer. An exception leaves flag2 false.
							flag2 = ((FirmwareUpgradeDescriptor.UpgradeMode != UpgradeMode.Automatic) ? true : Login.SellingService.Service.ChargeFirmwareDownload(FirmwareUpgradeDescriptor.FirmwareID, CreditsManager.GetGroupIDFromSettings(), 0));
						}
						catch
						{
						}
						if (!flag2)
						{
							Utils.ShowError("MANAGE_ErroCommServer");
							e.Cancel = true;
						}
						if (num.ToString() != FirmwareUpgradeDescriptor.EquipmentSerialNumber)
						{
							Utils.ShowError("ATUALIZACAO_EsteNaoPareceSerOEquipamentoCorreto", FirmwareUpgradeDescriptor.EquipmentSerialNumber, num);
							e.Cancel = true;
						}
						else
						{
							// A restored upgrade cannot go back from the check page, and the grid
							// receives a pending-upgrade description instead of the meter item.
							CanReturnFromCheckInfoPage = false;
							CanUpgradeToFirmwareVersion = checkInfoPageGrid.Initialize(FirmwareUpgradeDescriptor, new CustomListViewItem
							{
								Description = Utils.StringLocalizavel("ATUALIZACAO_AtualizacaoPendente")
							}, null);
						}
					}
				}
				else
				{
					Utils.ShowError("EXCEPTION_RedeCamposInvalidos");
					e.Cancel = true;
				}
			}
			else if (currentPage == ModeSelectionPage)
			{
				// Only automatic mode does work here; when IsAutomatic is false, nothing is
				// checked.
				if (IsAutomatic.GetValueOrDefault())
				{
					// Prompts for login once; if the user is still not logged in, the page stays.
					if (!Login.Credentials.IsLoggedIn)
					{
						Login.Credentials.PromptLogin();
					}
					if (!Login.Credentials.IsLoggedIn)
					{
						Utils.ShowError("LOGIN_ErroaoAutenticar");
						e.Cancel = true;
						return;
					}
					AutomaticFirmwareUpgrade automaticFirmwareUpgrade = new AutomaticFirmwareUpgrade();
					// Rebuilds the list on each download. Entries with no matching equipment
					// definition are dropped, and a null list is treated as a failed download.
					automaticFirmwareUpgrade.AutomaticFirmwareUpdateListDownloaded = delegate(IEnumerable<FirmwareUpdateInfo> list)
					{
						AutomaticFirmwareUpdateList.Clear();
						if (list != null)
						{
							foreach (FirmwareUpdateInfo item in list)
							{
								EquipInfo equipInfo = Utils.GetAllEquipmentDefinitions().GetBestMatch(item.Factory, item.EquipmentID, item.ModelID, item.Version, false, null);
								if (equipInfo != null)
								{
									AutomaticFirmwareUpdateList.Add(new AutomaticFirmwareUpdateInfoWrapper(equipInfo, item));
								}
							}
						}
						else
						{
							Utils.ShowError("ATUALIZACAO_ErroBaixarListaFirmware");
						}
					};
					// Equipment and Restoring take the current firmware data from the connected
					// meter; Bootloader mode takes it from the bootloader descriptor.
					if (FirmwareUpgradeMode == FirmwareUpgradeMode.Restoring || FirmwareUpgradeMode == FirmwareUpgradeMode.Equipment)
					{
						automaticFirmwareUpgrade.LookForUpdates(_equipment.EquipmentData.equipDef.Firmware, _equipment.EquipFamily, _equipment.Model, _equipment.EquipmentData.equipDef.Fabricante);
					}
					else
					{
						automaticFirmwareUpgrade.LookForUpdates(_bootloaderFwud.Firmware, _bootloaderFwud.Equipamento, _bootloaderFwud.Modelo, _bootloaderFwud.Fabricante);
					}
				}
			}
			else if (currentPage == AutomaticModePage)
			{
				if (SelectedAutomaticUpdateFile == null)
				{
					Utils.ShowError("ATUALIZACAO_PrecisaSelecionarUmFirmware");
					e.Cancel = true;
				}
				else
				{
					AutomaticFirmwareUpgrade automaticFirmwareUpgrade2 = new AutomaticFirmwareUpgrade();
					// Validates the downloaded image with the same header and CRC check used for
					// local files. It then stamps the server ID and Automatic mode on the
					// descriptor, and later charge calls depend on these.
					automaticFirmwareUpgrade2.FirmwareUpdateDownloaded = delegate(Stream stream, int length)
					{
						if (stream != null)
						{
							FirmwareUpgradeDescriptor firmwareUpgradeDescriptor = CheckDataValidity(stream, length);
							if (firmwareUpgradeDescriptor.ErrorCode != null)
							{
								Utils.ShowError(firmwareUpgradeDescriptor.ErrorCode);
								e.Cancel = true;
							}
							else
							{
								firmwareUpgradeDescriptor.FirmwareID = SelectedAutomaticUpdateFile.UpdateInfo.ID;
								firmwareUpgradeDescriptor.UpgradeMode = UpgradeMode.Automatic;
								FirmwareUpgradeDescriptor = firmwareUpgradeDescriptor;
								CanUpgradeToFirmwareVersion = checkInfoPageGrid.Initialize(firmwareUpgradeDescriptor, ConnectedEquipmentCustomListViewItem, null);
								CanReturnFromCheckInfoPage = false;
							}
						}
						else
						{
							Utils.ShowError("ATUALIZACAO_ErroBaixarFirmware");
							e.Cancel = true;
						}
					};
					automaticFirmwareUpgrade2.DownloadFirmwareUpdate(SelectedAutomaticUpdateFile.UpdateInfo.ID);
				}
			}
			else if (currentPage == ManualModePage)
			{
				// Reads the file at FilePath; unlike the automatic and restoring paths, this path
				// lets the user go back from the check page.
				FirmwareUpgradeDescriptor firmwareUpgradeDescriptor = CheckDataValidity();
				if (firmwareUpgradeDescriptor.ErrorCode != null)
				{
					Utils.ShowError(firmwareUpgradeDescriptor.ErrorCode);
					e.Cancel = true;
					return;
				}
				firmwareUpgradeDescriptor.UpgradeMode = UpgradeMode.Manual;
				FirmwareUpgradeDescriptor = firmwareUpgradeDescriptor;
				CanUpgradeToFirmwareVersion = checkInfoPageGrid.Initialize(firmwareUpgradeDescriptor, ConnectedEquipmentCustomListViewItem, null);
				CanReturnFromCheckInfoPage = true;
			}
			else if (currentPage == CheckInfoPage)
			{
				// The handler and the completion callback are assigned before Initialize, so the
				// grid can report through upgradeDone.
				upgradeGrid.ConnectToEquipmentHandler = ConnectToEquipmentHandler;
				upgradeGrid.ReportUpgradeResult = upgradeDone;
				upgradeGrid.Initialize(_equipment, FirmwareUpgradeDescriptor, _bootloader, FirmwareUpgradeMode);
			}
			else if (currentPage == UpgradingPage)
			{
				Result = upgradeGrid.OperationResult;
			}
		}

		/// <summary>
		/// Moves to DoneBootloaderPage on Success and to ErrorPage on any other result. For
		/// automatic upgrades it then reports code 1 on success or 2 otherwise, ignoring service
		/// errors. Finishing is enabled in both cases.
		/// </summary>
		public void upgradeDone(UpgradeOperationResult result)
		{
			Result = result;
			if (result == UpgradeOperationResult.Success)
			{
				wizard.CurrentPage = DoneBootloaderPage;
			}
			else
			{
				wizard.CurrentPage = ErrorPage;
			}
			try
			{
				// Reads FirmwareUpgradeDescriptor without a null check; every path to the upgrade
				// page sets it first.
				if (FirmwareUpgradeDescriptor.UpgradeMode == UpgradeMode.Automatic && Login.SellingService.IsAuthenticated)
				{
					Login.SellingService.Service.ChargeFirmwareDownload(FirmwareUpgradeDescriptor.FirmwareID, CreditsManager.GetGroupIDFromSettings(), (result == UpgradeOperationResult.Success) ? 1 : 2);
				}
			}
			catch
			{
			}
			wizard.CurrentPage.CanFinish = true;
			wizard.CanFinish = true;
		}

		/// <summary>
		/// Copies the whole stream into memory in 2048-byte chunks, then reads the 80-byte header
		/// and takes the next length minus 80 bytes as the payload. The result carries either the
		/// payload or an ErrorCode: a CRC mismatch gives the inconsistency code, and any exception,
		/// such as a negative array size when length is below 80, gives the invalid-file code.
		/// </summary>
		private FirmwareUpgradeDescriptor CheckDataValidity(Stream fs, int length)
		{
			FirmwareUpgradeDescriptor firmwareUpgradeDescriptor = new FirmwareUpgradeDescriptor();
			try
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					byte[] buffer = new byte[2048];
					while (true)
					{
						int read = fs.Read(buffer, 0, 2048);
						if (read == 0)
						{
							break;
						}
						memoryStream.Write(buffer, 0, read);
					}
					memoryStream.Seek(0L, SeekOrigin.Begin);
					byte[] keyInfo = new byte[KEYINFO_LENGTH];
					memoryStream.Read(keyInfo, 0, KEYINFO_LENGTH);
					// BitConverter reads the numeric header fields in the machine's byte order.
					firmwareUpgradeDescriptor.CRCOriginal = BitConverter.ToUInt32(keyInfo.SubArray(0, 4), 0);
					firmwareUpgradeDescriptor.CRCEncrypted = BitConverter.ToUInt32(keyInfo.SubArray(4, 4), 0);
					firmwareUpgradeDescriptor.Polynomial = BitConverter.ToUInt64(keyInfo.SubArray(8, 8), 0);
					// The fixed-width text fields are padded with zero bytes, which are stripped
					// here.
					firmwareUpgradeDescriptor.EquipmentDescription = Encoding.Default.GetString(keyInfo.SubArray(16, 32)).Replace("\0", "");
					firmwareUpgradeDescriptor.Fabricante = Encoding.Default.GetString(keyInfo.SubArray(48, 16)).Replace("\0", "");
					firmwareUpgradeDescriptor.Equipamento = BitConverter.ToInt32(keyInfo.SubArray(64, 4), 0);
					firmwareUpgradeDescriptor.Modelo = BitConverter.ToInt32(keyInfo.SubArray(68, 4), 0);
					firmwareUpgradeDescriptor.Firmware = Encoding.Default.GetString(keyInfo.SubArray(72, 8)).Replace("\0", "");
					byte[] firmwareContents = new byte[length - KEYINFO_LENGTH];
					memoryStream.Seek(KEYINFO_LENGTH, SeekOrigin.Begin);
					memoryStream.Read(firmwareContents, 0, firmwareContents.Length);
					// The CRC-32 covers only the payload, not the header, and is compared with the
					// second header field; CRCOriginal is stored but not checked here.
					if (Crc32.Compute(firmwareContents) == firmwareUpgradeDescriptor.CRCEncrypted)
					{
						firmwareUpgradeDescriptor.FileContents = firmwareContents;
						// e.g. a 102400-byte payload gives 100.0 KB.
						firmwareUpgradeDescriptor.FirmwareSizeInKB = (double)firmwareContents.Length / 1024.0;
						return firmwareUpgradeDescriptor;
					}
					firmwareUpgradeDescriptor.ErrorCode = "ATUALIZACAO_InconsistenciaChaveFirmware";
					return firmwareUpgradeDescriptor;
				}
			}
			catch
			{
				firmwareUpgradeDescriptor.ErrorCode = "ATUALIZACAO_ArquivoChaveInvalido";
				return firmwareUpgradeDescriptor;
			}
		}

		/// <summary>
		/// Same parsing as the stream overload, but it reads FilePath directly and returns the
		/// not-found code when the file is missing. The payload is the file length minus 80, so a
		/// 1104-byte file yields 1024 bytes, or 1.0 KB.
		/// </summary>
		private FirmwareUpgradeDescriptor CheckDataValidity()
		{
			FirmwareUpgradeDescriptor firmwareUpgradeDescriptor = new FirmwareUpgradeDescriptor();
			if (File.Exists(FilePath))
			{
				try
				{
					using (FileStream fileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
					{
						byte[] keyInfo = new byte[KEYINFO_LENGTH];
						fileStream.Read(keyInfo, 0, KEYINFO_LENGTH);
						firmwareUpgradeDescriptor.CRCOriginal = BitConverter.ToUInt32(keyInfo.SubArray(0, 4), 0);
						firmwareUpgradeDescriptor.CRCEncrypted = BitConverter.ToUInt32(keyInfo.SubArray(4, 4), 0);
						firmwareUpgradeDescriptor.Polynomial = BitConverter.ToUInt64(keyInfo.SubArray(8, 8), 0);
						firmwareUpgradeDescriptor.EquipmentDescription = Encoding.Default.GetString(keyInfo.SubArray(16, 32)).Replace("\0", "");
						firmwareUpgradeDescriptor.Fabricante = Encoding.Default.GetString(keyInfo.SubArray(48, 16)).Replace("\0", "");
						firmwareUpgradeDescriptor.Equipamento = BitConverter.ToInt32(keyInfo.SubArray(64, 4), 0);
						firmwareUpgradeDescriptor.Modelo = BitConverter.ToInt32(keyInfo.SubArray(68, 4), 0);
						firmwareUpgradeDescriptor.Firmware = Encoding.Default.GetString(keyInfo.SubArray(72, 8)).Replace("\0", "");
						byte[] firmwareContents = new byte[fileStream.Length - KEYINFO_LENGTH];
						fileStream.Seek(KEYINFO_LENGTH, SeekOrigin.Begin);
						fileStream.Read(firmwareContents, 0, firmwareContents.Length);
						if (Crc32.Compute(firmwareContents) == firmwareUpgradeDescriptor.CRCEncrypted)
						{
							firmwareUpgradeDescriptor.FileContents = firmwareContents;
							firmwareUpgradeDescriptor.FirmwareSizeInKB = (double)firmwareContents.Length / 1024.0;
							return firmwareUpgradeDescriptor;
						}
						firmwareUpgradeDescriptor.ErrorCode = "ATUALIZACAO_InconsistenciaChaveFirmware";
						return firmwareUpgradeDescriptor;
					}
				}
				catch
				{
					firmwareUpgradeDescriptor.ErrorCode = "ATUALIZACAO_ArquivoChaveInvalido";
					return firmwareUpgradeDescriptor;
				}
			}
			firmwareUpgradeDescriptor.ErrorCode = "ATUALIZACAO_ArquivosNaoEncontrados";
			return firmwareUpgradeDescriptor;
		}

		/// <summary>
		/// Expands Success and Failure into their reconnect or disconnect variants according to
		/// Reconnect; Cancelled and other results pass through unchanged.
		/// </summary>
		private void Wizard_Finish(object sender, RoutedEventArgs e)
		{
			if (Result == UpgradeOperationResult.Success)
			{
				Result = (Reconnect.GetValueOrDefault() ? UpgradeOperationResult.SuccessAndReconnect : UpgradeOperationResult.SuccessAndDisconnect);
			}
			// The first branch's outputs differ from Failure, so the two branches never both
			// apply.
			if (Result == UpgradeOperationResult.Failure)
			{
				Result = (Reconnect.GetValueOrDefault() ? UpgradeOperationResult.FailureAndReconnect : UpgradeOperationResult.FailureAndDisconnect);
			}
		}

		/// <summary>
		/// Resumes a pending upgrade: in Restoring mode, Next on the bootloader page reloads the
		/// saved descriptor and checks the serial number.
		/// </summary>
		private void ButtonContinue_Click(object sender, RoutedEventArgs e)
		{
			FirmwareUpgradeMode = FirmwareUpgradeMode.Restoring;
			wizard.CurrentPage = BootloaderPage;
		}

		/// <summary>
		/// On confirmation, overwrites the temp file with an empty descriptor, which discards the
		/// pending upgrade. It then returns to the bootloader page when there is no meter, or to
		/// the home page when there is one.
		/// </summary>
		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			if (Utils.AskQuestion(Utils.StringLocalizavel("EQUIPAMENTO_AtualizarFirmware"), Utils.StringLocalizavel("ATUALIZACAO_CertezaCancelarAtualizacao")))
			{
				Utils.SerializeXML(FirmwareUpgrader.FirmwareUpgraderTempFilePath, typeof(FirmwareUpgradeDescriptor), new FirmwareUpgradeDescriptor());
				if (_equipment == null)
				{
					FirmwareUpgradeMode = FirmwareUpgradeMode.Bootloader;
					wizard.CurrentPage = BootloaderPage;
				}
				else
				{
					FirmwareUpgradeMode = FirmwareUpgradeMode.Equipment;
					wizard.CurrentPage = HomePage;
				}
			}
		}
	}
}
