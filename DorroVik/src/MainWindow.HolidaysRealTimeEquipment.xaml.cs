/*
 * Ribbon handlers of the main window that open and close its workspaces: parameterization, holiday
 * editing, time-of-use editing and download, Pro instantaneous readings, and the equipment and
 * network lists. Opening a workspace usually sets ContextIsLocked, clears the main grid through
 * RemoveFilhosExcetoRibbon, blocks every tab but its own, shows its ribbon group and places its
 * content with SetMainGridContent. Closing collapses the group, calls RemoveFilhosExcetoRibbon
 * with a tab and then DesbloquearTabs. Equipment reads and writes go through HolidayHandler and
 * TimeOfUseHandler, queued on the dispatcher, and results are reported through
 * StatusHandler.Default.Status. Connection events keep the welcome-screen widgets in _equipWidgets
 * in step with the connected meters.
 */
using Fluent;
using DorroVik.Gadget;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Instantanea;
using DorroVik.Param;
using DorroVik.Projects.Networks;
using DorroVik.StatusServices;
using DorroVik.Themes;
using DorroVik.TOUDownload;
using DorroVik.tools.tou;
using DorroVik.Welcome.Widgets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;


namespace DorroVik
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
	{
		public event ParametersSentDelegate ParametersSent;

		/// <summary>
		/// Usar a propriedade Param ao invés de três condições diferentes espalhadas em todo o MainWindow.
		/// Param escolhe se o parametro utilizado para calcular, salvar, etc é o paramObj obtido do ParametrizacaoUI
		/// (via janela de parametrização) ou paramDockPro (da parametrização do modo Pro)
		/// </summary>
		private Parametrizacao Param
		{
			// While paramDockPro exists, its paramObj is returned even if that is null, and the
			// window's own paramObj is ignored.
			get
			{
				if (paramDockPro == null)
				{
					return paramObj;
				}
				else
				{
					return paramDockPro.paramObj;
				}
			}
		}

		/// <summary>
		/// Starts false; set it through HasOfflineParamLoaded so that bound controls are notified.
		/// </summary>
		bool _hasOfflineParamLoaded = false;

		/// <summary>
		/// permite saber se a parametrização pode ser modificada, ou somente lida
		/// </summary>
		public bool HasOfflineParamLoaded
		{
			get
			{
				return _hasOfflineParamLoaded;
			}
			set
			{
				_hasOfflineParamLoaded = value;
				// The name is passed as a literal string, so renaming the property without
				// changing this string stops bindings from refreshing.
				OnPropertyChanged("HasOfflineParamLoaded");
			}
		}


		/// <summary>
		/// Any context that is not a VirtualMeter counts as real, including a null context, since
		/// null is never a VirtualMeter.
		/// </summary>
		public bool IsRealEquipment { get => !(_equipmentContext is VirtualMeter); }


		bool _optUnlockParameters = false;


		[Obfuscation(Feature = "renaming")]
		public bool OptUnlockParameters
		{
			get
			{
				return _optUnlockParameters;
			}
			set
			{
				_optUnlockParameters = value;
				// Same literal-name notification as HasOfflineParamLoaded; keep the string in step
				// with the property name.
				OnPropertyChanged("OptUnlockParameters");
			}
		}

		#region Functions

		#region Parametrização

		private void btnParametrizacao_Click(object sender, RoutedEventArgs e)
		{
			// The flag is cleared before opening, so an earlier offline load does not carry into
			// this session; the callback unlocks the tabs when parameterization signals
			// completion.
			HasOfflineParamLoaded = false;
			OpenParameterization(sender as DependencyObject, (s, ev) => DesbloquearTabs(), CurrentEquipment);
		}

		#endregion

		#region Feriado

		private void btnFecharHorosazonal_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Janela Horosazonal Foi Finalizada" };
			Utils.ClearStatus();

			// Tears down the time-of-use editor: collapses its group, clears the grid content with
			// tabProgramacao as the target tab, then unblocks the tabs.
			horosazonalRibbonGroup.Visibility = Visibility.Collapsed;
			RemoveFilhosExcetoRibbon(tabProgramacao);
			DesbloquearTabs();
		}

		private void btnIncrementarAno_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Incrementar Ano Clicked" };
			// Short-circuit: with no holiday definitions, no prompt is shown and nothing changes;
			// the year is incremented only after the user answers Yes.
			if (HolidayHandler.HolidayDefinitions.Count != 0
				&& MessageBox.Show(Utils.StringLocalizavel("HOLIDAY_Incrementar"), Utils.StringLocalizavel("WARNING_Aviso"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				HolidayHandler.IncrementaAno();

				StatusHandler.Default.Status = new InfoStatus
				{
					Title = "HOLIDAY_IncrementarAno",
					Description = "HOLIDAY_IncrementarAno"
				};
			}
		}

		private void btnAdicionarFeriado_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Adicionar Feriado Clicked" };

			// Makes the click a no-op when no HolidayHandler exists.
			if (HolidayHandler != null)
			{
				HolidayHandler.AddHoliday();
			}
		}

		private void btnRemoverFeriado_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Remover Feriado Clicked" };

			if (HolidayHandler != null)
			{
				HolidayHandler.DeleteSelectedHoliday();
			}
		}

		private void tabFeriado_Selected(object sender, RoutedEventArgs e)
		{
			// The handler's grid replaces the main grid content while the tab is selected; leaving
			// the tab clears it.
			SetMainGridContent(HolidayHandler.GetMainGrid());
		}

		private void tabFeriado_UnSelected(object sender, RoutedEventArgs e)
		{
			ClearMainGrid();
		}

		private void tabHoroSazonalEdit_Selected(object sender, RoutedEventArgs e)
		{
			if (TimeOfUseHandler != null)
			{
				SetMainGridContent(TimeOfUseHandler.GetMainGrid());
			}
		}

		private void tabHoroSazonalEdit_Unselected(object sender, RoutedEventArgs e)
		{
			// Clears only when a handler exists, mirroring the guard in the Selected handler.
			if (TimeOfUseHandler != null)
			{
				ClearMainGrid();
			}
		}

		private void btnExportHoliday_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Exportar Feriado Clicked" };
			if (HolidayHandler != null)
			{
				// The cursor override lasts only for the using block and is undone on exit, even
				// if the export throws.
				using (new StackedCursorOverride(false))
				{
					PowerSaveDialog dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("HOLIDAY_Exportar"));

					// Execute is compared with true, so a null or false dialog result skips the
					// export; a false return from Export shows no success status.
					if (dlg.Execute == true && HolidayHandler.Export(dlg.FileName))
					{
						StatusHandler.Default.Status = new SuccessStatus
						{
							Title = "HOLIDAY_Exportado",
							Description = "HOLIDAY_Exportado",
						};
					}
				}
			}
		}

		private void btnImportHoliday_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Importar Feriado Clicked" };

			if (HolidayHandler != null)
			{
				using (new StackedCursorOverride(false))
				{
					PowerOpenDialog dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("HOLIDAY_Importar"), false);

					if (dlg.Execute == true && HolidayHandler.Import(dlg.FileName))
					{
						StatusHandler.Default.Status = new SuccessStatus
						{
							Title = "HOLIDAY_Importado",
							Description = "HOLIDAY_Importado",
						};
					}
				}
			}
		}

		private void btnCarregarHoliday_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Carregar Feriado do Equipamento Clicked" };

			if (HolidayHandler != null)
			{
				using (new StackedCursorOverride(false))
				{
					// The equipment argument is taken from CurrentEquipment now, when the call is
					// queued, not when LoadFromEquip later runs at Background priority.
					DispatcherOperation op = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
						new Func<Meter, bool>(HolidayHandler.LoadFromEquip),
						DispatcherPriority.Background,
						new object[] { CurrentEquipment });

					op.Completed += (src, ev) =>
					{
						// Result is an object; the pattern match lets only a true result report
						// success, and a false result leaves the status unchanged here.
						if (op.Result is bool a && a)
						{
							StatusHandler.Default.Status = new SuccessStatus
							{
								Title = "HOLIDAY_Carregado",
								Description = "HOLIDAY_Carregado",
							};
						}
					};
				}
			}
		}
		#endregion

		#region Feriado

		private void btnSalvarHoliday_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Salvar Feriado no Equipamento Clicked" };

			if (HolidayHandler != null)
			{
				using (new StackedCursorOverride(false))
				{
					// Same queuing as the load: SaveToEquip runs later on the UI thread, after
					// the cursor override has already been released.
					DispatcherOperation op = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
						new Func<Meter, bool>(HolidayHandler.SaveToEquip),
						DispatcherPriority.Background,
						new object[] { CurrentEquipment });

					op.Completed += (src, ev) =>
					{
						if (op.Result is bool a && a)
						{
							StatusHandler.Default.Status = new SuccessStatus
							{
								Title = "HOLIDAY_Salvo",
								Description = "HOLIDAY_Salvo",
							};
						}
					};
				}
			}
		}
		#endregion

		#region HOROSAZONAL
		private void btnSaveTimeOfUse_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Salvar Horosazonal Clicked" };

			if (TimeOfUseHandler != null)
			{
				// The busy status is shown while SaveToEquip waits in the queue; the Completed
				// handler replaces it with success or error.
				StatusHandler.Default.Status = new BusyStatus
				{
					Title = "MENSAGEM_Salvando",
					Description = "MENSAGEM_Salvando"
				};

				var op = System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
					new Func<Meter, Tuple<bool?, HorosazonalErrors?>>(TimeOfUseHandler.SaveToEquip),
					DispatcherPriority.Background,
					new object[] { CurrentEquipment });

				op.Completed += (src, ev) =>
				{
					var a = op.Result as Tuple<bool?, HorosazonalErrors?>;
					// Item1 is nullable; a null result counts as failure because GetValueOrDefault
					// gives false.
					if (a.Item1.GetValueOrDefault())
					{
						StatusHandler.Default.Status = new SuccessStatus("HOROSAZONAL_Salvo", "HOROSAZONAL_Salvo");
					}
					else
					{
						// The title carries the numeric value of Item2, so an enum value of 3
						// gives the title "HorosazonalError[3]".
						StatusHandler.Default.Status = new ErrorStatus("HorosazonalError[" + ((int)a.Item2.Value).ToString() + "]", "ERROR_NãoSuportado_Desc");
					}
				};
			}
		}

		private void btnImportTimeOfUse_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Importar Horosazonal Clicked" };

			if (TimeOfUseHandler != null)
			{
				using (new StackedCursorOverride(false))
				{
					PowerOpenDialog dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("HOROSAZONAL_ImportarTOU"), false);

					if (dlg.Execute == true && TimeOfUseHandler.Import(dlg.FileName))
					{
						StatusHandler.Default.Status = new SuccessStatus
						{
							Title = "HOROSAZONAL_Importado",
							Description = "HOROSAZONAL_Importado",
						};
					}
				}
			}
		}
		#endregion

		#region TOUDownload
		private void btnHoroSazonalDownload_Click(object sender, RoutedEventArgs e)
		{
			// Only connected equipment with the TimeOfUse capability is offered; Owner keeps the
			// modal dialog tied to this window.
			ChooseEquipmentWindow chooser = new ChooseEquipmentWindow(ConnectedEquipments, EquipmentCapability.TimeOfUse, Utils.StringLocalizavel("BUTTON_TouDownload"), Utils.StringLocalizavel("CHOOSEWINDOW_TouDownloadDesc"));
			chooser.Owner = this;
			chooser.ShowDialog();

			// Cancelling leaves CurrentEquipment, the tabs and the lock untouched.
			if (chooser.ChosenEquipment == null)
			{
				return;
			}

			CurrentEquipment = chooser.ChosenEquipment;

			// The context status is refreshed only when more than one equipment is connected.
			if (ConnectedEquipments.Count > 1)
			{
				UpdateContextStatus(sender, CurrentEquipment);
			}

			StatusHandler.Default.Status = new ActivityStatus { Title = "Janela Horosazonal Download Foi Iniciada" };
			ContextIsLocked = true;
			RemoveFilhosExcetoRibbon();
			BlocksAllTabsExcept(touDownloadTab);
			horosazonalDownloadRibbonGroup.Visibility = Visibility.Visible;

			// TimeOfUseDownloadUI fills this grid, which becomes the main grid content before
			// Start and Show run.
			Grid grid = new Grid();
			TimeOfUseDownloadUI downloadUI = new TimeOfUseDownloadUI(grid, CurrentEquipment);
			touDownloadTab.Start(downloadUI);
			// Kept so that btnTOUDownloadAll_Click can reach the active download UI.
			TOUDownloadHandler = downloadUI;
			mainRibbon.SelectedTabItem = touDownloadTab;
			SetMainGridContent(grid);
			downloadUI.Start();
			downloadUI.Show();
		}

		private void btnFecharHorosazonalDownload_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Janela Horosazonal Download Foi Finalizada" };
			horosazonalDownloadRibbonGroup.Visibility = Visibility.Collapsed;
			RemoveFilhosExcetoRibbon(mainTabEquipamento);
			DesbloquearTabs();
		}

		private void btnFecharTOUSupervisorio_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Janela Horosazonal Supervisorio Foi Finalizada" };
			// Same teardown as the download close, plus clearing the status.
			Utils.ClearStatus();
			horosazonalDownloadRibbonGroup.Visibility = Visibility.Collapsed;
			RemoveFilhosExcetoRibbon(mainTabEquipamento);
			DesbloquearTabs();
		}

		private void btnTOUDownloadAll_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Download All Clicked" };

			if (TOUDownloadHandler != null)
			{
				TOUDownloadHandler.DownloadAll();
			}
		}

		private void btnDownloadP1_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Download P1 Clicked" };
		}

		private void btnDownloadP2_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Download P2 Clicked" };
		}
		#endregion

		#region InstantaneaPro
		private void btnInstantaneaPro_Click(object sender, RoutedEventArgs e)
		{
			// Ignores the click while another workspace holds the context.
			if (ContextIsLocked)
			{
				return;
			}

			ContextIsLocked = true;
			RemoveFilhosExcetoRibbon();

			// Without the Pro theme, every tab is blocked with no exception; with it, only
			// tabInstantaneasPro stays usable and the dock receives all connected equipment.
			if (!ThemeLoader.IsProTheme)
			{
				BlocksAllTabsExcept();
				AddMonitoringToMainGrid(CurrentEquipment);
			}
			else
			{
				BlocksAllTabsExcept(tabInstantaneasPro);

				instantaneasProNoEquipGroup.Visibility = Visibility.Visible;
				mainRibbon.SelectedTabItem = tabInstantaneasPro;
				AddMonitoringAvalonToMainGrid(ConnectedEquipments);
			}
		}

		private void AddMonitoringToMainGrid(Meter meter)
		{
		}

		private void AddMonitoringAvalonToMainGrid(IEnumerable<Meter> meters)
		{
			// A new dock is built on each opening and kept in dockPro; the reading, grouping and
			// tab buttons below call it directly, so they require it to be set.
			dockPro = new ProInstantaneousUI();

			// These callbacks are the dock's path to changing the window: clearing content, adding
			// ribbon tabs and contextual groups, showing or hiding groups, and selecting tabs.
			dockPro.RemoveFilhosExcetoRibbon = () =>
			{
				RemoveFilhosExcetoRibbon();
			};
			dockPro.CloseInstantaneous = () =>
			{
				CloseSelectedTab();
			};
			dockPro.AddTabToRibbon = (a) =>
			{
				mainRibbon.Tabs.Add(a);
			};
			dockPro.AddToRibbonContextualGroups = (a) =>
			{
				mainRibbon.ContextualGroups.Add(a);
			};
			dockPro.EnableContextualGroup = (a) =>
			{
				EnableTabsAndSelectFirst(a);
			};
			dockPro.DisableContextualGroup = (a) =>
			{
				(a).Visibility = Visibility.Collapsed;
			};
			// Returns to the base Pro tab, re-blocks the other tabs and collapses each item passed
			// in.
			dockPro.ShowNullTab = (a) =>
			{
				tabInstantaneasPro.IsSelected = true;
				BlocksAllTabsExcept(tabInstantaneasPro);
				a.ForEach(x => x.Visibility = Visibility.Collapsed);
			};
			dockPro.SelectTab = (a) =>
			{
				(a).IsSelected = true;
			};
			dockPro.SetInstantaneousButtonStatus = setInstantaneousButtonStatus;

			// The source meters are set before the dock is placed in the main grid.
			dockPro.SetSource(meters);
			SetMainGridContent(dockPro);
		}

		private void setInstantaneousButtonStatus(bool obj)
		{
			// All five Pro reading buttons are enabled or disabled together by the dock.
			btnGroupPerEquipment.IsEnabled = obj;
			btnGroupSameWindow.IsEnabled = obj;
			btnStartAllReadings.IsEnabled = obj;
			btnStopAllReadings.IsEnabled = obj;
			btnCloseAllTabs.IsEnabled = obj;
		}

		private void CloseSelectedTab()
		{
		}

		/// <summary>
		/// Makes the group visible, enables every ribbon tab in it and selects the first one in
		/// ribbon order; with tabs A and C in the group and B outside, A and C are enabled and A is
		/// selected. A group with no tabs becomes visible with nothing selected.
		/// </summary>
		private void EnableTabsAndSelectFirst(RibbonContextualTabGroup a)
		{
			bool firstSelected = false;

			a.Visibility = Visibility.Visible;

			foreach (var item in mainRibbon.Tabs)
			{
				if (item.Group == a)
				{
					item.IsEnabled = true;
					if (!firstSelected)
					{
						firstSelected = true;
						item.IsSelected = true;
					}
				}
			}
		}

		/// <summary>
		/// Wraps a new Grid in a vertically auto-scrolling viewer, puts the viewer in the main grid
		/// and returns the inner grid for the caller to fill.
		/// </summary>
		private Grid AddScrollViewerToMainGrid()
		{
			ScrollViewer scroll = new ScrollViewer
			{
				VerticalAlignment = VerticalAlignment.Stretch,
				Margin = new Thickness(3),
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto
			};
			Grid grid = new Grid();
			scroll.Content = grid;

			SetMainGridContent(scroll);
			return grid;
		}

		private void btnFecharInstantaneas_Click(object sender, RoutedEventArgs e)
		{
			StatusHandler.Default.Status = new ActivityStatus { Title = "Foi Fechada Janela de Leituras Instantaneas" };
			Utils.ClearStatus();
			// Teardown runs under the cursor override; the context is released only after it
			// finishes.
			using (new StackedCursorOverride(false))
			{
				RemoveFilhosExcetoRibbon(tabDados);
				DesbloquearTabs();
			}
			ContextIsLocked = false;
		}

		private void btnStartAllReadings_Click(object sender, RoutedEventArgs e)
		{
			dockPro.CurrentReadings(true);
		}

		private void btnStopAllReadings_Click(object sender, RoutedEventArgs e)
		{
			dockPro.CurrentReadings(false);
		}

		private void btnGroupPerEquipment_Click(object sender, RoutedEventArgs e)
		{
			dockPro.GroupPerEquipment();
		}

		private void btnGroupSameWindow_Click(object sender, RoutedEventArgs e)
		{
			dockPro.GroupSameWindow();
		}

		private void btnCloseAllTabs_Click(object sender, RoutedEventArgs e)
		{
			dockPro.RemoveAllDocuments();
		}

		private void btnCloseAllTabsAndReturn_Click(object sender, RoutedEventArgs e)
		{
			dockPro.RemoveAllDocuments();
			instantaneasProNoEquipGroup.Visibility = Visibility.Collapsed;
			// The close handler is reused with null arguments, since it reads neither of them.
			btnFecharInstantaneas_Click(null, null);
			// Matching tabs are collected first and removed afterwards, because removing from
			// mainRibbon.Tabs while the foreach enumerates it would break the enumeration.
			List<RibbonTabItem> remove = new List<RibbonTabItem>();
			foreach (var item in mainRibbon.Tabs)
			{
				// ReferenceEquals matches only tabs whose Tag is that exact TAG_PRO object.
				if (ReferenceEquals(item.Tag, ProInstantaneousUI.TAG_PRO))
				{
					remove.Add(item);
				}
			}
			remove.ForEach(x => mainRibbon.Tabs.Remove(x));
			// Cleared last, so the dock is rebuilt on the next opening.
			dockPro = null;
		}
		#endregion

		#region Equipamento
		#region Connection

		private void setContextMenuCommandForEquipmentConnection(object o)
		{
			// Builds event args like a left mouse click whose Source is the chosen item, so
			// ForceConnect handles it as a click; the equipment list is then closed.
			RoutedEventArgs args = new RoutedEventArgs();
			args.RoutedEvent = MouseLeftButtonDownEvent;
			args.Source = o;

			ConnManager.ForceConnect(args);
			btnFecharEdicaoEquips_Click(this, new RoutedEventArgs());
		}

		#endregion
		private void listEquipmentButton_Click(object sender, RoutedEventArgs e)
		{
			WriteActivity("Janela de Lista de Equipamentos Foi Aberta");

			try
			{
				// The whole setup is inside the try, so an exception from any step here is
				// reported as the XML validation error.
				if (!ContextIsLocked)
				{
					ContextIsLocked = true;

					automaticEquipmentTab.Start(setContextMenuCommandForEquipmentConnection);

					equipmentTab.Start(setContextMenuCommandForEquipmentConnection);

					equipmentTab.UpdateNetworkList();
					automaticEquipmentTab.UpdateNetworkList();

					listEquipsGroup.Visibility = Visibility.Visible;

					BlocksAllTabsExcept(automaticEquipmentTab, equipmentTab);

					mainRibbon.SelectedTabItem = automaticEquipmentTab;

					// Source is a NetworkData when the network list forwards a choice; that
					// network is then preselected in both tabs and in the combo box. A click on
					// the ribbon button skips this.
					if (e.Source is NetworkData networkData)
					{
						equipmentTab.EquipmentSettings.SelectedNetwork = networkData;
						automaticEquipmentTab.SelectedNetwork = networkData;

						automaticEquipmentTab.cbxLocVarreduraRede.SelectedItem = networkData;
					}

					StatusHandler.Default.Status = new InfoStatus("INFO_CadastroEquipo", "INFO_CadastroEquipoOpen");
				}
			}
			catch (Exception ex)
			{
				// The code combines module, operation, error kind and severity; the same severity
				// is passed to WriteError.
				ulong errorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList, ErrorCodes.Operations.LoadDefinition, ErrorCodes.Error.ParseError,
															ErrorStatus.ErrorSeverity.Expected);

				WriteError("ERRO_XMLEquipNaoValidado", "ERRO_XMLEquipNaoValidado", ErrorStatus.ErrorSeverity.Expected, errorCode, ex);

				MessageBox.Show(Utils.StringLocalizavel("ERRO_XMLEquipNaoValidado"), Utils.StringLocalizavel("EXCECAO_Erro"), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void pmConnectionManager_Changed(object sender, RoutedEventArgs e)
		{
			HabilitarBotoesGuiaEquipamento();
		}

		private void btnFecharEdicaoEquips_Click(object sender, RoutedEventArgs e)
		{
			WriteActivity("Janela de Lista de Equipamentos Foi Fechada");
			Utils.ClearStatus();
			ContextIsLocked = false;
			listEquipsGroup.Visibility = Visibility.Collapsed;
			RemoveFilhosExcetoRibbon(mainTabEquipamento);
			DesbloquearTabs();
		}
		#endregion

		#region ConnectionManager
		/// <summary>
		/// Tenta conectar na porta atual 
		/// </summary>
		void ConnectToCurrentEquipment(EquipmentData equipment = null)
		{
			ConnManager.ConnectToCurrentEquipment(equipment);
		}

		internal void AttemptToDisconnectCurrentEquipment()
		{
			ConnManager.AttemptToDisconnectCurrentEquipment();
		}

		internal void AttemptToDisconnectCurrentEquipment(Meter meter)
		{
			ConnManager.DisconnectEquipment(meter);
		}

		#endregion
		#region Connected/Disconnected

		private void ConnManager_Connected(object sender, RoutedEventArgs e)
		{
			// Subscribers get the full list of connected equipment, not just the new meter.
			SignalNewEquipmentConnected?.Invoke(ConnectedEquipments);

			if (e.OriginalSource is Meter a)
			{
				// A widget is created only for a Meter with at least one register; the buttons are
				// refreshed in every case.
				if (a.Registers.Count > 0)
				{
					CreateEquipWidget(e.OriginalSource as Meter);
				}
			}
			HabilitarBotoesGuiaEquipamento();
		}

		private void ConnManager_Disconnected(object sender, RoutedEventArgs e)
		{
			// A Meter source removes only its widget; any other source removes all widgets and
			// empties the list.
			if (e.OriginalSource is Meter)
			{
				DestroyEquipWidget(e.OriginalSource as Meter);
			}
			else
			{
				_equipWidgets.ForEach(x => WelcomeScreen.RemoveWidget(x));
				_equipWidgets.Clear();
			}
			HabilitarBotoesGuiaEquipamento();
		}

		private void CreateEquipWidget(Meter equip)
		{
			// Entries are compared by IsEqualEquipData; a match updates the widget's network
			// instead of adding a duplicate, so reconnecting over another network keeps one
			// widget.
			var a = _equipWidgets.FirstOrDefault(x => ConnectionUtils.IsEqualEquipData((x as WidgetEquipInfo).Equip.EquipmentData, equip.EquipmentData, true));

			if (a == null)
			{
				var widget = new WidgetEquipInfo(equip);
				WelcomeScreen.AddWidget(widget);
				_equipWidgets.Add(widget);
			}
			else
			{
				(a as WidgetEquipInfo).ChangeNetworkInfo(equip.EquipmentData.Network as NetworkData);
			}
		}

		private void DestroyEquipWidget(Meter equip)
		{
			// Uses the same comparison as CreateEquipWidget, so the widget found is the one
			// created for that equipment.
			var a = _equipWidgets.FirstOrDefault(x => ConnectionUtils.IsEqualEquipData((x as WidgetEquipInfo).Equip.EquipmentData, equip.EquipmentData, true));

			if (a != null)
			{
				WelcomeScreen.RemoveWidget(a);
				_equipWidgets.Remove(a);
			}
		}
		#endregion
		#region Status

		private void ConnManager_StatusChanged(object sender, StatusEventArgs e)
		{
			// Status from the connection manager is passed straight to the shared status handler.
			StatusHandler.Default.Status = e.Info;
		}
		#endregion
		#region ListaRedes

		private void btnListaRedesSerial_Click(object sender, RoutedEventArgs e)
		{
			WriteActivity("Janela de Lista de Redes Foi Aberta");

			try
			{
				// Ignores the click while another workspace holds the context.
				if (!ContextIsLocked)
				{
					{
						StatusHandler.Default.Status = new InfoStatus("INFO_ListaRedes", "INFO_ListaRedesOpen");

						ContextIsLocked = true;
						listRedesGroup.Visibility = Visibility.Visible;
						BlocksAllTabsExcept(networkTab);
						mainRibbon.SelectedTabItem = networkTab;

						// When a network is picked, the network tab closes and
						// listEquipmentButton_Click receives that network as Source. It opens the
						// list only while ContextIsLocked is false, so this path requires the lock
						// to be released by then.
						networkTab.Start((_o) =>
						{
							networkTab.CloseAction();

							RoutedEventArgs args = new RoutedEventArgs();
							args.RoutedEvent = MouseLeftButtonDownEvent;
							args.Source = _o;

							listEquipmentButton_Click(this, args);
						});
					}
				}
			}
			catch
			{
				MessageBox.Show(Utils.StringLocalizavel("EXCEPTION_ErroXmlRedes"));
			}
		}
		#endregion

		#endregion
	}
}
