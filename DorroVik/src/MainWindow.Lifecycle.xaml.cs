/*
 * Builds and runs the main window: the constructor picks the UI culture, loads the theme and XAML,
 * starts plugins, builds the automation, equipment, network, season and time-of-use download
 * ribbon tabs with callbacks into the main grid, hooks connection and file events, loads profiles,
 * and, unless the theme forbids it, signs in with saved credentials and runs an external updater.
 * Work that needs the window on screen waits for Loaded: reopening the remembered project, filling
 * the network and equipment lists and opening a file passed on the command line. Status text goes
 * through the shared StatusHandler.Default, which the status bar is bound to and which the Write*
 * helpers overwrite. On close, settings are saved before connected meters are disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace DorroVik
{
	public partial class MainWindow : Fluent.RibbonWindow, INotifyPropertyChanged
	{
		List<DataView.Charts.ChartType> InvalidChartTypes = new List<DataView.Charts.ChartType> { DataView.Charts.ChartType.CycleChart, DataView.Charts.ChartType.WaveForm };

		string _prodistProfile = "PRODIST_profile";
		string _prodistVfiProfile = "PRODIST_vfi_profile";
		string _pqProfile = "PQ_profile";

		List<ConfigurationProfile> _allProfiles = new List<ConfigurationProfile>();
		Validation _validationObject = new Validation();

		List<Fluent.RibbonTabItem> _instAdditionalTabs = new List<Fluent.RibbonTabItem>();
		Instantanea.ProInstantaneousUI dockPro = new Instantanea.ProInstantaneousUI();
		List<DorroVik.Gadget.IWidget> _equipWidgets = new List<DorroVik.Gadget.IWidget>();

		/// <summary>
		/// Both prev fields start at 1, and each primary/secondary pair starts equal (220 over 220,
		/// 1 over 1).
		/// </summary>
		float prevTPRel = 1; float prevTCRel = 1;
		float _tp_prim = 220, _tp_sec = 220;
		float _tc_prim = 1, _tc_sec = 1;

		/// <summary>
		/// One popup instance is built here and reused by MensagensEquipamento_MouseEnter on every
		/// hover.
		/// </summary>
		DorroVik.Controls.CustomPopup popup = new DorroVik.Controls.CustomPopup();

		public MainWindow()
		{
			// 1 is also the value context_TabChanged falls back to when a tab has no Uid.
			DorroVik.Context.HelpID = 1;
			AppContext.SetSwitch("Switch.System.IdentityModel.DisableMultipleDNSEntriesInSANCertificate", true);
			_avalonHandler = new DataView.AvalonUI();
			// The wait cursor stays until the arrow is set back after the splash screen closes
			// near the end of the constructor.
			Utils.SetCursor(Utils.Ponteiro.Wait);
			ParameterProfiles = new ObservableCollection<ConfigurationProfile>();
			TimeofUseProfiles = new ObservableCollection<ConfigurationProfile>();
			// The setting value "default" defers to the theme loader, and "pt-BR" is used when
			// that returns null.
			string lang = Properties.Settings.Default.Idioma;
			if (lang.Equals("default"))
			{
				lang = Themes.ThemeLoader.GetDefaultLanguage() ?? "pt-BR";
			}

			// The culture is rebuilt from the LCID of the named culture, so the result is a new,
			// writable CultureInfo rather than the read-only cached instance.
			CultureInfo newCulture = new CultureInfo(CultureInfo.GetCultureInfo(lang).LCID);
			Dispatcher.Thread.CurrentCulture = newCulture;
			Dispatcher.Thread.CurrentUICulture = newCulture;

			// Overriding LanguageProperty metadata must happen before InitializeComponent creates
			// elements, so that WPF bindings format with this culture; WPF throws if this override
			// is made a second time for the same type, so this constructor can run only once per
			// process.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
			  new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(newCulture.IetfLanguageTag)));

			// ThemeChanged is subscribed before LoadTheme runs, so any ThemeChanged raised by that
			// load already reaches loader_ThemeChanged.
			Theme = new Themes.ThemeLoader();
			Theme.ThemeChanged += loader_ThemeChanged;



			try
			{
				Theme.LoadTheme();
				DorroVik.MessageListener.Instance.ReceiveCopyright(Utils.StringLocalizavel("ABOUT_Copyright"));
				// The controls used below (btnRedeemPluginCode, the backstage items, mainRibbon
				// and the tab references) exist only after this call.
				InitializeComponent();

			}
			catch
			{
				throw;
			}

			// The resource key is itself a localized string, so the chosen style can differ by
			// language; a missing key yields null through the as-cast.
			btnRedeemPluginCode.Style = App.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;

			// When the theme has no account tab, both account backstage items are deselected and
			// collapsed together.
			if (!Themes.ThemeLoader.HasManageAccountBackstageTab)
			{
				backstageNotLoggedIn.IsSelected = false;
				backstageLoggedIn.IsSelected = false;
				backstageNotLoggedIn.Visibility = Visibility.Collapsed;
				backstageLoggedIn.Visibility = Visibility.Collapsed;
			}
			DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_LoadEquipments"));
			InitializeRecentLists();
			DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_ValidatingLicense"));
			DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_LoadingPlugins"));
			// The window is assigned before Start(mainRibbon), so the manager already holds it
			// when it starts working with the ribbon.
			Plugins.PluginManager.Default.MainWindow = this;
			Plugins.PluginManager.Default.Start(mainRibbon);
			// Runs once the window is loaded: the remembered project is loaded first, then the
			// lists, then a file from the command line, so a command-line project replaces the
			// remembered one.
			Loaded += delegate
			{
				LoadProject();
				InicializarListasRedesEquipamentos();

				// Element 0 of GetCommandLineArgs is the program itself, so a launch with one file
				// gives a count of 2 and OpenFileFromArgs reads element 1.
				IList<string> args = new List<string>(Environment.GetCommandLineArgs());
				OpenFileFromArgs(args);


				// Assigned only after the project and command-line file are loaded, so those steps
				// find this callback not yet set. When run, it swaps in an empty equipment list,
				// disconnects, empties the connected meters, refreshes the equipment buttons and
				// raises change notices for IsQuickProject and ProjectHeader.
				IsQuickProjectChanged = () =>
				{
					// descarrega a lista de equipamentos
					DorroVik.Projects.Equipments.EquipmentList.Default = new DorroVik.Projects.Equipments.EquipmentList { Equipments = new System.Collections.ObjectModel.ObservableCollection<Core.EquipmentData>() };
					AttemptToDisconnectCurrentEquipment();
					ConnManager.ConnectedEquipments = new System.Collections.ObjectModel.ObservableCollection<DorroVik.Core.Meter>();
					HabilitarBotoesGuiaEquipamento();
					OnPropertyChanged("IsQuickProject");
					OnPropertyChanged("ProjectHeader");
				};

				// The UTC offset is captured once per load, so a later daylight-saving change is
				// not picked up until the next start.
				CarregarFusoHorario();
			};

			DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_SolvingDependencies"));
			WriteActivity("Loading Dependencies");
			// Each tab built below follows one pattern: Group names the ribbon group it shows,
			// CloseAction clears status, collapses that group, strips the owning tab's content
			// except the ribbon and unlocks the other tabs, and GridBuilder routes the tab's view
			// into the main grid.
			this.automationTab = new DorroVik.Automation.AutomationTab
			{
				Group = this.automationGroup
			};
			this.automationTab.CloseAction = delegate
			{
				DorroVik.Utils.ClearStatus();
				automationGroup.Visibility = Visibility.Collapsed;
				this.RemoveFilhosExcetoRibbon(tabProgramacao);
				DesbloquearTabs();
				ContextIsLocked = false;
			};
			this.automationTab.GridBuilder = delegate (Grid g)
			{
				this.SetMainGridContent(g);
			};
			this.mainRibbon.Tabs.Add(this.automationTab);

			// Insert order matters: with tabDados at index 3, this tab lands at 4, the equipment
			// tab at 5, and the network tab is then inserted at 5, pushing equipment to 6, giving
			// tabDados, automatic, network, equipment.
			this.automaticEquipmentTab = new Projects.Equipments.AutomaticEquipmentTab
			{
				Group = this.listEquipsGroup
			};
			this.automaticEquipmentTab.CloseAction = delegate
			{
				Utils.ClearStatus();
				this.listEquipsGroup.Visibility = Visibility.Collapsed;
				this.RemoveFilhosExcetoRibbon(this.mainTabEquipamento);
				DesbloquearTabs();
				ContextIsLocked = false;
			};
			this.automaticEquipmentTab.GridBuilder = delegate (CustomListView g)
			{
				this.SetMainGridContent(g);
			};
			// Any edit to the list drops the current connection, so no meter stays connected with
			// data that no longer matches the list.
			this.automaticEquipmentTab.DataChanged = delegate
			{
				AttemptToDisconnectCurrentEquipment();
			};
			this.mainRibbon.Tabs.Insert(mainRibbon.Tabs.IndexOf(tabDados) + 1, this.automaticEquipmentTab);
			this.equipmentTab = new Projects.Equipments.EquipmentTab
			{
				Group = this.listEquipsGroup
			};
			this.equipmentTab.CloseAction = delegate
			{
				Utils.ClearStatus();
				this.listEquipsGroup.Visibility = Visibility.Collapsed;
				this.RemoveFilhosExcetoRibbon(this.mainTabEquipamento);
				DesbloquearTabs();
				ContextIsLocked = false;
			};
			this.equipmentTab.GridBuilder = delegate (CustomListView g)
			{
				this.SetMainGridContent(g);
			};
			// The equipment and automatic equipment tabs share listEquipsGroup; a selection in the
			// equipment list makes the automatic tab refresh its properties.
			this.equipmentTab.ListViewSelectionChanged = delegate
			{
				this.automaticEquipmentTab.UpdateProperties();
			};
			this.equipmentTab.DataChanged = delegate
			{
				AttemptToDisconnectCurrentEquipment();
			};
			this.mainRibbon.Tabs.Insert(mainRibbon.Tabs.IndexOf(this.automaticEquipmentTab) + 1, this.equipmentTab);
			this.networkTab = new Projects.Networks.NetworkTab
			{
				Group = this.listRedesGroup
			};
			this.networkTab.CloseAction = delegate
			{
				Utils.ClearStatus();
				this.listRedesGroup.Visibility = Visibility.Collapsed;
				this.RemoveFilhosExcetoRibbon(this.mainTabEquipamento);
				DesbloquearTabs();
				ContextIsLocked = false;
			};
			this.networkTab.GridBuilder = delegate (CustomListView g)
			{
				this.SetMainGridContent(g);
			};
			this.networkTab.DataChanged = delegate
			{
				AttemptToDisconnectCurrentEquipment();
			};
			this.mainRibbon.Tabs.Insert(this.mainRibbon.Tabs.IndexOf(this.equipmentTab), this.networkTab);

			// Unlike the other tabs, this one also gets CleanGridHandler, so it can clear the main
			// grid as well as fill it.
			this.seasonTab = new TimeOfUse.SeasonTab
			{
				Group = this.horosazonalRibbonGroup
			};
			this.seasonTab.CloseAction = delegate
			{
				DorroVik.Utils.ClearStatus();
				horosazonalRibbonGroup.Visibility = Visibility.Collapsed;
				this.RemoveFilhosExcetoRibbon(tabProgramacao);
				DesbloquearTabs();
				ContextIsLocked = false;
			};
			this.seasonTab.SetMainGridContentHandler = delegate (Grid g)
			{
				this.SetMainGridContent(g);
			};
			this.seasonTab.CleanGridHandler = delegate ()
			{
				this.ClearMainGrid();
			};
			// Inserted at the index of tabHoroSazonalEdit, so it sits just before that tab.
			this.mainRibbon.Tabs.Insert(mainRibbon.Tabs.IndexOf(tabHoroSazonalEdit), this.seasonTab);

			this.touDownloadTab = new TOUDownload.TimeOfUseDownloadTab
			{
				Group = this.horosazonalDownloadRibbonGroup
			};
			this.touDownloadTab.CloseAction = delegate
			{
				DorroVik.Utils.ClearStatus();
				this.horosazonalDownloadRibbonGroup.Visibility = Visibility.Collapsed;
				this.RemoveFilhosExcetoRibbon(this.tabDados);
				DesbloquearTabs();
				ContextIsLocked = false;
			};
			this.touDownloadTab.GridBuilder = delegate (Grid g)
			{
				this.SetMainGridContent(g);
			};
			// Placed directly before tabInstantaneasPro.
			this.mainRibbon.Tabs.Insert(mainRibbon.Tabs.IndexOf(tabInstantaneasPro), this.touDownloadTab);
			// The tabs built here get their header and name as InitializeComponent gave the others.
			LabelControls();
			ConnManager.Connected += ConnManager_Connected;
			ConnManager.Disconnected += ConnManager_Disconnected;
			ConnManager.StatusChanged += ConnManager_StatusChanged;

			// A one-way binding: each later assignment to StatusHandler.Default.Status, including
			// every Write* helper, shows in the status bar.
			this.smartStatus.SetBinding(Controls.SmartStatusBar.StatusProperty, new Binding { Source = StatusServices.StatusHandler.Default, Path = new PropertyPath("Status"), Mode = BindingMode.OneWay });
			StatusServices.StatusHandler.Default.Status = new StatusServices.MessageStatus
			{
				LocalizedTitle = string.Format(Utils.StringLocalizavel("MENSAGEM_Inicio"), Utils.StringLocalizavel("SOFTWARE_NAME")),
				LocalizedDescription = string.Format(Utils.StringLocalizavel("MENSAGEM_Inicio"), Utils.StringLocalizavel("SOFTWARE_NAME"))
			};
			// Opening either a blob file or a project goes to File_Opened, which flashes the
			// taskbar entry when the window is inactive.
			DorroVik.Data.SuperBlob.Opened += File_Opened;
			Project.Opened += File_Opened;

			WriteActivity("Loading Profiles");
			this.LoadProfiles();

			WriteActivity("Loading Welcome Screen");
			// The welcome screen is created before ClearMainGrid runs, and MainRibbonWindow_Loaded
			// and SizeChanged rely on it being non-null.
			this.WelcomeScreen = new DorroVik.Welcome.WelcomeScreen();
			this.ClearMainGrid();

			DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_ConnectingToServers"));
			WriteActivity("Connecting to Servers");
			// When the theme says never to connect, both login and the update check are skipped,
			// and only the splash close and cursor reset below still run.
			if (!Themes.ThemeLoader.NeverConnectToServer)
			{
				if (Services.Connect())
				{
					WriteActivity("Connecting to Servers... Has Connection");
					DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_ConnectingToServersConnected"));

					if (Properties.Settings.Default.IsLoginDataSaved)
					{
						WriteActivity("Logging in");
						DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_LoggingIn"));
						string user = Properties.Settings.Default.LoginUserName;
						string pass = Login.StoredPassword();
						Login.ErrorCodes loginError = Login.Credentials.SignIn(user, pass);
						if (loginError == Login.ErrorCodes.OK)
						{
							// The display name falls back to UserName when Name is empty; the
							// title pattern "{1}, {0}." gives the welcome text, a comma, the name
							// and a period.
							string name = string.IsNullOrEmpty(Login.Credentials.Name) ? Login.Credentials.UserName : Login.Credentials.Name;
							DorroVik.StatusServices.StatusHandler.Default.Status = new StatusServices.MessageStatus
							{
								LocalizedTitle = string.Format("{1}, {0}.", name, string.Format(Utils.StringLocalizavel("MENSAGEM_Inicio"), Utils.StringLocalizavel("SOFTWARE_NAME"))),
								LocalizedDescription = string.Format("{0} {1} {2}", Utils.StringLocalizavel("LOGIN_ContaAdministradaPor"), Login.Credentials.UserName, Utils.StringLocalizavel("LOGIN_AutenticadaComSucesso"))
							};
						}
						else
						{
							DorroVik.StatusServices.StatusHandler.Default.Status = new StatusServices.WarningStatus
							{
								LocalizedTitle = string.Format(Utils.StringLocalizavel("MENSAGEM_Inicio"), Utils.StringLocalizavel("SOFTWARE_NAME")),
								LocalizedDescription = string.Format("{0} '{1}'", Utils.StringLocalizavel("LOGIN_ErroaoAutenticar"), Properties.Settings.Default.LoginUserName)
							};
						}

						// Forces the main window's Title binding to re-read its source after the
						// sign-in attempt, whatever its outcome.
						BindingOperations.GetBindingExpression(Application.Current.MainWindow, Window.TitleProperty).UpdateTarget();


					}

					// These two values are always the first two updater arguments in each of the
					// three possible runs.
					var version = "1574";
					var type_version = "pro";

					// The update check needs all three: the updater allows checks, the app was not
					// told to skip them, and the theme enables them.
					if (Updater.CanCheckForUpdates && !App.DoNotCheckUpdates && Theme.CheckForUpdates)
					{
						WriteActivity("Checking for updates");
						try
						{
							// The check time is stamped before the updater starts, so it is
							// recorded even when the updater fails to run.
							Properties.Settings.Default.LastTimeChecked = DateTime.Now;
							DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_CheckingForUpdates"));
							var updaterInfo = new System.Diagnostics.ProcessStartInfo();
							updaterInfo.WorkingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
							updaterInfo.FileName = Utils.StringLocalizavel("UPDATER_UpdaterFileName");

							// For a 64-bit process the first run gets "1574 pro -c -p x64"; exit
							// code 1 leads to a second run with -u, and its exit code 1 leads to a
							// third run without either flag, after which the app shuts down.
							updaterInfo.Arguments = string.Format("{0} {1} {2} {3} {4}", version, type_version, "-c", "-p", Environment.Is64BitProcess ? "x64" : "x86");
							System.Diagnostics.Process searchUpdates = System.Diagnostics.Process.Start(updaterInfo);
							// WaitForExit blocks the UI thread, so the splash stays up until the
							// updater returns.
							searchUpdates.WaitForExit();
							if (searchUpdates.ExitCode == 1)
							{
								updaterInfo.Arguments = string.Format("{0} {1} {2} {3} {4}", version, type_version, "-u", "-p", Environment.Is64BitProcess ? "x64" : "x86");

								System.Diagnostics.Process prs = System.Diagnostics.Process.Start(updaterInfo);
								prs.WaitForExit();
								if (prs.ExitCode == 1)
								{
									updaterInfo.Arguments = string.Format("{0} {1} {2} {3}", version, type_version, "-p", Environment.Is64BitProcess ? "x64" : "x86");
									// The third run is not waited for; shutdown is requested right
									// after it starts.
									System.Diagnostics.Process.Start(updaterInfo);
									App.Current.Shutdown();
								}
							}
							else
							{
								DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_NoUpdateFound"));
							}
						}
						catch
						{
							DorroVik.MessageListener.Instance.ReceiveMessage(Utils.StringLocalizavel("LOADER_NoUpdateFound"));
						}
					}
				}
			}
			Themes.ThemeLoader.CloseSplashScreen();
			DorroVik.Utils.SetCursor(DorroVik.Utils.Ponteiro.Arrow);

			// Surrogates are registered on the default model before Loaded fires, so
			// SuperBlob.ProtoOpen in OpenFileFromArgs already uses them.
			ProtoBuf.Meta.RuntimeTypeModel.Default.Add(typeof(Data.ObservationBase), false).SetSurrogate(typeof(Data.ObservationBaseSurrogate));
			ProtoBuf.Meta.RuntimeTypeModel.Default.Add(typeof(Log.ProductHeaderData), false).SetSurrogate(typeof(Log.ProductHeaderDataSurrogate));
		}

		private void InitializeRecentLists()
		{
			Backstage.Recent.AddToRecent(null);
		}

		/// <summary>
		/// Flashes if window is not active when a file is opened
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event Args</param>
		private void File_Opened(object sender, EventArgs e)
		{
			try
			{
				// Exceptions from starting the flash are swallowed, so opening a file never fails
				// on it; MainRibbonWindow_Activated stops the flashing.
				if (!IsActive) WinEffects.FlashWindowStart(Process.GetCurrentProcess().MainWindowHandle);
			}
			catch { }
		}

		/// <summary>
		/// O evento é disparado apos o tema ser alterado e seu idioma ser carregado
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void loader_ThemeChanged(object sender, Themes.ThemeChangedEventArgs e)
		{
			// redefine idioma do app
			CultureInfo newCulture = CultureInfo.GetCultureInfo(e.ThemeCulture);
			// Unlike the constructor, this uses the cached culture directly and leaves the
			// LanguageProperty override as it was.
			this.Dispatcher.Thread.CurrentCulture = newCulture;
			this.Dispatcher.Thread.CurrentUICulture = newCulture;
			// localiza o resto dos componentes
			Utils.Localizar(newCulture);
		}

		internal void OpenFileFromArgs(IList<string> args)
		{
			// Only args[1] is looked at; any further arguments are ignored.
			if (args.Count > 1)
			{
				// While tabs are locked nothing is opened and an error status is shown.
				if (this.tabsBloqued)
				{
					StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus
					{
						Title = (LocalizedString)"ERROR_OpenSingleInstance",
						Description = (LocalizedString)"ERROR_OpenSingleInstance_Desc",
						Severity = StatusServices.ErrorStatus.ErrorSeverity.Alarming,
						InnerException = null,
						ErrorCode = StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.MainWindow, StatusServices.ErrorCodes.Operations.OpenBlob, StatusServices.ErrorCodes.Error.InvalidOperation, StatusServices.ErrorStatus.ErrorSeverity.Expected)
					};
					return;
				}

				// EndsWith and the equality checks below compare case-sensitively, so an extension
				// that differs only in letter case matches no branch and the file is ignored.
				if (args[1].EndsWith(ProjectUtils.ProjectExtension))
				{
					// The current project is handed to AbrirProjeto before CurrentProject is
					// replaced by its result.
					Project aux = Project.AbrirProjeto(args[1], this.CurrentProject);
					this.CurrentProject = aux;
					IsQuickProject = false;
					this.mainRibbon.SelectedTabItem = this.mainTabEquipamento;
					InicializarListasRedesEquipamentos();
				}
				else
				{
					string path = args[1];
					string ext = new System.IO.FileInfo(path).Extension;
					if (ext == Utils.BlobExtension)
					{
						try
						{
							// A null result opens nothing; only IOException is turned into a
							// warning, and other exceptions leave this method.
							Data.SuperBlob sb = Data.SuperBlob.ProtoOpen(path, true);
							if (sb != null)
							{
								AbrirArquivoBlbComo(sb, true);
							}
						}
						catch (IOException)
						{
							StatusServices.StatusHandler.Default.Status = new StatusServices.WarningStatus { Title = (LocalizedString)"EXCEPTION_HasOpen", Description = (LocalizedString)"HINT_HasOpen" };
						}
					}
					else if (ext == Utils.PQExportExtension)
					{
						// ShowDialog blocks until the wizard closes; the conversion wizard below
						// behaves the same.
						PQExportWizardWindow quexportwin = new PQExportWizardWindow(path);
						quexportwin.ShowDialog();
					}
					else if (ext == Utils.IMSExtension)
					{
						ConversionWizardWindow conv = new ConversionWizardWindow(path);
						conv.ShowDialog();
					}
				}
			}
		}

		private void LoadProject()
		{
			// Carrega projeto se tiver setado no abrir como antes
			if (Properties.Settings.Default.IsProjectMode == 0)
				CurrentProject = Project.AbrirProjeto(Properties.Recent.Default.CurrentProject, CurrentProject);
			else
				CurrentProject = null;
			// IsQuickProject ends up true whenever CurrentProject is null, including when
			// AbrirProjeto returns null.
			IsQuickProject = CurrentProject == null;
		}
		private void CarregarFusoHorario()
		{
			Properties.Settings.Default.CorrecaoFuso = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
		}

		internal void AtualizarStatusEquipamento(string texto)
		{
			this.MensagensEquipamento.Text = texto;
		}

		private void RibbonWindow_Closed(object sender, EventArgs e)
		{
			// Settings are saved before meters are disposed, so a disposal exception cannot
			// prevent the save.
			if (WelcomeScreen != null)
				WelcomeScreen.SaveWidgets();
			Properties.Settings.Default.Save();
			Properties.Aneel.Default.Save();
			Properties.Recent.Default.Save();

			try
			{
				if (ConnManager.ConnectedEquipments != null)
				{
					// The first meter that throws ends the loop, and meters after it in the list
					// are not disposed.
					foreach (var meter in ConnManager.ConnectedEquipments)
					{
						meter.Dispose();
					}
				}
			}
			catch (Exception exc)
			{
				if (exc is TimeoutException || exc is PnPAL.PnPALException || exc is IOException)
				{
					StatusServices.ErrorStatus status = new StatusServices.ErrorStatus();
					// The error kind is chosen in order: Modbus, then timeout, then serial port,
					// and communication for anything else that passed the outer check.
					StatusServices.ErrorCodes.Error error = exc is PnPAL.Protocol.Modbus.ModbusException ? StatusServices.ErrorCodes.Error.Modbus : exc is TimeoutException ? StatusServices.ErrorCodes.Error.Timeout : exc is PnPAL.Physical.Layers.SerialPortException ? StatusServices.ErrorCodes.Error.SerialPort : StatusServices.ErrorCodes.Error.Communication;
					StatusServices.ErrorCodes.Modules module = StatusServices.ErrorCodes.Modules.Events;
					StatusServices.ErrorCodes.Operations op = StatusServices.ErrorCodes.Operations.ReadFromEquip;
					StatusServices.ErrorStatus.ErrorSeverity severity = StatusServices.ErrorStatus.ErrorSeverity.Expected;
					status.ErrorCode = StatusServices.ErrorStatus.GetErrorCode(module, op, error, severity);


					Utils.ShowErrorModbus(exc, status);
				}
				else if (exc is NullReferenceException)
				{
					StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus
					{
						Title = (LocalizedString)"ERROR_CommunicationClose",
						Description = (LocalizedString)"ERROR_CommunicationClose",
						Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
						InnerException = exc,
						ErrorCode = StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.MainWindow, StatusServices.ErrorCodes.Operations.DisconnectEquip, StatusServices.ErrorCodes.Error.InvalidOperation, StatusServices.ErrorStatus.ErrorSeverity.Expected)
					};
				}
				else throw;
			}
		}

		public void InicializarListasRedesEquipamentos()
		{
			// With no project, the default lists keep their current contents, but the buttons and
			// the supported-equipment list are still refreshed.
			if (CurrentProject != null)
			{
				DorroVik.Projects.NetworkList.Default = CurrentProject.NetworkList;
				DorroVik.Projects.Equipments.EquipmentList.Default = CurrentProject.EquipmentList;
				// Definition and network references are added only after both defaults point at
				// the project's lists, since the equipment list links to NetworkList.Default.
				DorroVik.Projects.Equipments.EquipmentList.Default.AddDefinitionReferences(Utils.GetAllEquipmentDefinitions());
				DorroVik.Projects.Equipments.EquipmentList.Default.AddNetworkReferences(DorroVik.Projects.NetworkList.Default);
				DorroVik.Projects.Equipments.EquipmentList.Default.ProjectPointer = CurrentProject;
				Properties.Settings.Default.IsQuickProject = false;
			}
			HabilitarBotoesGuiaEquipamento();
			this.tabSobre.LoadSupportedEquipments();
		}

		private void MainRibbonWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
		}

		private void context_TabChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0) //verifica se uma tab foi adicionada
			{
				Fluent.RibbonTabItem selectedTab = e.AddedItems[0] as Fluent.RibbonTabItem;
				if (selectedTab != null)
				{
					if (!String.IsNullOrEmpty(selectedTab.Uid))
					{
						// The Uid must be an integer string: Uid "12" sets HelpID 12, and a
						// non-numeric Uid makes int.Parse throw FormatException.
						Context.HelpID = int.Parse(selectedTab.Uid);
					}
					else//se o uid nao foi colocado no xaml da janela, muda pra tela principal
					{
						Context.HelpID = 1;
					}
				}
			}
			else
			{
				Context.HelpID = 1;
			}
		}

		private void OpenHelp()
		{
			string lang = System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag;
			// remove caso contenha informação do país
			if (lang.Contains("-"))
				lang = lang.Substring(0, lang.IndexOf("-"));

			// BaseDirectory ends with a separator, so plain concatenation with the combined
			// relative path yields a valid full path.
			string helpPath = AppDomain.CurrentDomain.BaseDirectory + Path.Combine("Help", "Manual PowerMANAGER Desktop.pdf");

			// Process.Start with a document path hands it to the program the system associates
			// with that file type.
			if (File.Exists(helpPath))
				Process.Start(helpPath);
			else
				Utils.ShowInfo("HELP_NaoLocalizouArquivoDeAjuda");
		}

		private void btnEmpresa_Click(object sender, RoutedEventArgs e)
		{
			// The target address comes from localized strings, so it can change with the language.
			Process.Start(Utils.StringLocalizavel("ABOUT_webpage"));
		}

		private void btnHelp_Click(object sender, RoutedEventArgs e)
		{
			OpenHelp();
		}

		/// <summary>
		/// Stops flashing in the window if the user just opened a file and the window was not focused
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event Args</param>
		private void MainRibbonWindow_Activated(object sender, EventArgs e)
		{
			// Stops only when the blink flag is set, so activating the window normally does
			// nothing here.
			if (WinEffects.isBlinking)
				WinEffects.FlashWindowStop(Process.GetCurrentProcess().MainWindowHandle);
		}

		private void tabDados_Unselected_1(object sender, RoutedEventArgs e)
		{
			Utils.ClearStatus();
		}

		private void Preferences_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private event ConnectedEquipmentsEventHandler SignalNewEquipmentConnected;

		private void multiEquipWindow_Click(object sender, RoutedEventArgs e)
		{
			Projects.Pro.MultipleEquipmentWindow multiWindow = new Projects.Pro.MultipleEquipmentWindow(ConnectedEquipments);
			multiWindow.Owner = Application.Current.MainWindow;
			multiWindow.Show();
			// Removing before adding keeps this window's UpdateList subscribed exactly once.
			SignalNewEquipmentConnected -= multiWindow.UpdateList;
			SignalNewEquipmentConnected += multiWindow.UpdateList;
		}

		private void WriteActivity(string status)
		{
			// Only a title is set, so activity messages carry no description.
			StatusServices.StatusHandler.Default.Status = new StatusServices.ActivityStatus { Title = status };
		}

		private void WriteBusy(string title, string description = null)
		{
			// A null description falls back to the title here and in the helpers below, so the bar
			// always has both fields filled.
			if (description == null)
				description = title;
			StatusServices.StatusHandler.Default.Status = new StatusServices.BusyStatus { Title = title, Description = description };
		}

		private void WriteWarning(string title, string description = null, Exception exc = null)
		{
			if (description == null)
				description = title;
			StatusServices.StatusHandler.Default.Status = new StatusServices.WarningStatus { Title = title, InnerException = exc, Description = description };
		}

		private void WriteSuccess(string title, string description = null)
		{
			if (description == null)
				description = title;
			StatusServices.StatusHandler.Default.Status = new StatusServices.SuccessStatus { Title = title, Description = description };
		}

		private void WriteError(string title, string description, StatusServices.ErrorStatus.ErrorSeverity errorSeverity, ulong errorCode, Exception exc = null)
		{
			if (description == null)
				description = title;
			StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus { Title = title, Description = description, Severity = errorSeverity, InnerException = exc, ErrorCode = errorCode };
		}

		private void WriteProgress(string title, string description, int progress)
		{
			if (description == null)
				description = title;
			StatusServices.StatusHandler.Default.Status = new StatusServices.ProgressStatus { Title = title, Description = description, Progress = progress };
		}

		/// <summary>
		/// Atualiza o status de conexão de uma janela
		/// </summary>
		/// <param name="button">Botão cujo ícone representa o equipamento</param>
		/// <param name="meter">Equipamento conectado</param>
		internal void UpdateContextStatus(object button, DorroVik.Core.Meter meter)
		{
			if (meter != null && button != null)
			{
				string name = meter.EquipmentName;
				// The button must have a public LargeIcon property holding either a relative image
				// path string or an Image; a string is loaded as a relative bitmap, anything else
				// is read through as Image.
				object source = button.GetType().GetProperty("LargeIcon").GetValue(button, null);
				if (source is string)
					this.imgContextStatus.Source = new BitmapImage(new Uri(source as string, UriKind.Relative));
				else
					this.imgContextStatus.Source = (source as Image).Source;
				this.txtContextEquip.Text = name;
				this.stpContextEquip.Visibility = Visibility.Visible;
			}
			else
			{
				this.imgContextStatus.Source = null;
				this.txtContextEquip.Text = string.Empty;
				this.stpContextEquip.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Limpa a conexão de contexto
		/// </summary>
		internal void ClearContextStatus()
		{
			UpdateContextStatus(null, null);
		}

		internal void UpdateEquipStatus()
		{
			this.ConnManager.UpdateEquipStatus();
		}

		private void MensagensEquipamento_MouseEnter(object sender, MouseEventArgs e)
		{
			if (popup == null || !popup.IsOpen)
			{
				// The popup opens only with two or more connected meters, sorted by name; with one
				// meter the status text alone is shown.
				if (this.ConnectedEquipments.Count > 1)
					popup.Show(this.ConnectedEquipments.OrderBy(x => x.EquipmentName).ToObservableCollection(), this.MainRibbonWindow.Resources["PopupEquipmentTemplate"] as DataTemplate, this.MensagensEquipamento, true);
			}
		}

		private void MainRibbonWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.WelcomeScreen.LoadWidgets();
		}

		private void MainRibbonWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.WelcomeScreen.canvas.ForceSnap();
		}

		internal static bool UnregisterMode { get; set; }
	}
}
