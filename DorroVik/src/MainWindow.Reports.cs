/*
 * Runs the main window's report, table and offline-parameter commands. Report commands take a blob
 * from a file or from the active table view and pass it to OpenReport. OpenReport docks a report
 * view, wires its Loaded, Selected, Deselected and Closed handlers, and turns known exception
 * types into warnings. Those four handlers keep the ribbon's extra group, the report preferences
 * drop-down and the info grid in step with the active report. The OK button on each preferences
 * grid goes to btn_Click, which redraws the report or closes and reopens it. Offline
 * parametrization loads a profile's hardware registers into a chosen meter, and the table handlers
 * switch observation types, open blob files as tables and save them.
 */
using Crypto;
using DorroVik.Data;
using DorroVik.DataView;
using DorroVik.DataView.Reports;
using DorroVik.Eventos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Core = DorroVik.Core;
using DorroVik.Log;
using MessageBox = System.Windows.MessageBox;
using DorroVik.StatusServices;
using Visibility = System.Windows.Visibility;
using MenuItem = Fluent.MenuItem;
using Button = Fluent.Button;
using DorroVik.DataView.Tables;
using DorroVik.Param;

namespace DorroVik {
	public partial class MainWindow {
		/// <summary>
		/// Each of these four setters raises PropertyChanged with the property name on every
		/// assignment, even when the value is unchanged.
		/// </summary>
		[System.Reflection.Obfuscation(Feature = "renaming")]
		public bool IsReportWithComments {
			get {
				return _isReportWithComments;
			}
			set {
				_isReportWithComments = value;
				OnPropertyChanged("IsReportWithComments");
			}
		}
		public bool IsShowingDiscontinuities {
			get {
				return _isShowingDiscontinuities;
			}
			set {
				_isShowingDiscontinuities = value;
				OnPropertyChanged("IsShowingDiscontinuities");
			}
		}

		public bool HasDiscontinuities {
			get {
				return _hasDiscontinuities;
			}
			set {
				_hasDiscontinuities = value;
				OnPropertyChanged("HasDiscontinuities");
			}
		}

		public bool ShowTPTCSettings {
			get {
				return _showTPTCSettings;
			}
			set {
				_showTPTCSettings = value;
				OnPropertyChanged("ShowTPTCSettings");
			}
		}

		#region Online and Offline Conformity

		private void btnOfflineParam_Click(object sender, RoutedEventArgs e) {
			// With no loaded profiles, the same warning is shown as when the offline load fails.
			if (_allProfiles != null && _allProfiles.Count > 0) {
				try {
					WriteActivity("Janela de Parametrização offline Iniciada");
					WriteBusy("PARAM_Carregar");
					paramObj = new DorroVik.Param.Parametrizacao();
					// Profiles are grouped by equipment ID, model name and firmware, and the first
					// of each group is kept, so the chooser lists each combination once.
					var typesOfEquipment 
						= DorroVik.Param.Parametrizacao.RetrieveParametersProfiles().GroupBy(x => new { x.Equipamento.ID, Model = x.Modelo.Name, x.Firmware }).Select(x => x.First()).ToList();
					var _param = new DorroVik.Param.ChooseEquipmentWindow(typesOfEquipment, Utils.StringLocalizavel("GROUPBOX_OfflineConfig"), Utils.StringLocalizavel("CHOOSEWINDOW_OfflineDesc")) { Owner = this };
					_param.ShowDialog();
					// ChosenEquipment stays null when the dialog is closed without a choice, and
					// then the status is only cleared.
					if (_param.ChosenEquipment != null) {
						HasOfflineParamLoaded = true;
						using (new StackedCursorOverride()) {
							Core.Meter _equip = _param.ChosenEquipment;
							UpdateContextStatus(sender, _equip);
							//via serialize
							var eq = _equip.Descriptor as DefEquipamentos.EquipInfo;
							// A profile matches on equipment ID, model ID and model name, and on
							// the meter's firmware being at least the profile's. First throws when
							// nothing matches, and the outer catch turns that into the warning.
							var file = _allProfiles.First(x => x.EquipBase.Equipamento.ID == eq.Equipamento.ID &&	CompareFirmware(eq.Firmware,x.EquipBase.Firmware) && x.EquipBase.Modelo.ID == eq.Modelo.ID && x.EquipBase.Modelo.Name == eq.Modelo.Name).FileName;

							ParamSerialize param = paramObj.OpenParamSerialize(file);
							// Registers flagged FirstInitialize are created as virtual registers
							// first. All other registers are written through the name indexer, so
							// they must already exist in the meter.
							foreach (var reg in param.HardwareConfig) {
								if (reg.FirstInitialize) {
									var _reg = new PnPAL.Register.VirtualRegister(reg.RegisterName);
									_equip.Registers.Add(reg.RegisterName, _reg);
								}
								_equip.Registers[reg.RegisterName].Value = reg.RegisterValue;
							}

							// The parameterization view is opened with the prepared meter before
							// paramObj loads the serialized parameters. Its callback unlocks the
							// tabs.
							OpenParameterization(sender as DependencyObject, (s, ev) => { DesbloquearTabs(); }, _equip);
							paramObj.OpenXml(param);
						}
						OptUnlockParameters = false;
					}
					else {
						Utils.ClearStatus();
					}
				}
				catch {
					WriteWarning("WARNING_FunctionNotAvailable", "MESSAGE_NoEquipmentFollowsNeededCriteria");
				}
			}
			else {
				WriteWarning("WARNING_FunctionNotAvailable", "MESSAGE_NoEquipmentFollowsNeededCriteria");
			}
		}
		/// <summary>
		/// Keeps only digits and dots from each firmware string, then compares them as versions,
		/// part by part. It is true when f1 is at least f2: "2.10.0i" against "2.9.1i" compares
		/// 10 with 9 and gives true. A string left without two to four parts makes Version throw.
		/// </summary>
		private bool CompareFirmware(string f1, string f2) {
			f1 = new string(f1.Where(x => char.IsDigit(x) || x == '.').ToArray());
			f2 = new string(f2.Where(x => char.IsDigit(x) || x == '.').ToArray());
			return new Version(f1) >= new Version(f2);
		}
		#endregion

		#region Filter
		private void btnPreferencias_Click(object sender, RoutedEventArgs e) {
			StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Preferências Foi Iniciada" };
			Preferencias _UserPreferences = new Preferencias {
				Owner = this
			};
			_UserPreferences.ShowDialog();
			StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Preferências Foi Finalizada" };
		}
		#endregion

		#region Reports

		private void btnCreateReport_Click(object sender, RoutedEventArgs e) {
			var _menuItem = sender as MenuItem;
			// The menu item's CommandParameter carries the ReportType, and items without one are
			// ignored.
			if (_menuItem != null && _menuItem.CommandParameter != null) {
				ReportType _type = (ReportType)_menuItem.CommandParameter;
				WriteActivity(_type + " Clicked");
				PowerOpenDialog _dialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.BLB, Utils.StringLocalizavel("RELATORIO_AbrirArquivoRelatorio"));
				// Execute is nullable, and null is treated like a cancel.
				if (_dialog.Execute ?? false) {
					try {
						// When ProtoOpen returns null, no report is opened. An IOException only
						// shows a warning.
						var _blob = SuperBlob.ProtoOpen(_dialog.FileName, true);
						if (_blob != null) {
							WriteActivity(_type + " Started");
							OpenReport(_blob, _type);
						}
					}
					catch (IOException) {
						WriteWarning("EXCEPTION_HasOpen", null, null);
					}
				}
			}
		}

		private void btnCreateReportArea_Click(object sender, RoutedEventArgs e) {
			var _menuItem = sender as Button;
			if (_menuItem != null && _menuItem.CommandParameter != null) {
				ReportType _type = (ReportType)_menuItem.CommandParameter;
				WriteActivity(_type + " Clicked");
				// Works only when the active document is a table view. Its data source comes from
				// GetClonedDataSource and is switched to the observation type that matches the
				// table's current type before the report opens.
				TableView _tableView = _avalonHandler.GetActiveDocument().Content as TableView;
				if (_tableView != null) {
					var _blob = _tableView.GetClonedDataSource();
					ObservationType obsType = Utils.dicReverseTableType[_tableView.CurrentType];
					_blob.Select(obsType);
					OpenReport(_blob, _type);
				}
			}
		}

		/// <summary>
		/// With an XPS path, the view wraps that file. Without one, AvalonUI builds a view from the
		/// blob, which is then docked. Returns true on success and false when a known exception
		/// became a warning; other exceptions are rethrown.
		/// </summary>
		private bool OpenReport(SuperBlob blob, ReportType type, string xpsFilePath = null, int id = 0) {
			using (new StackedCursorOverride()) {
				try {
					// AlreadyAdded becomes true only after the view's tool content is set up. Only
					// then does the catch remove the last docked child.
					AlreadyAdded = false;
					IAvalonView rv;
					if (xpsFilePath != null) {
						rv = _avalonHandler.AddReport(new XPSView(xpsFilePath, id));
					}
					else {
						rv = AvalonUI.AddReport(blob, type);
						_avalonHandler.AddAvalonView(rv);
					}
					var powerView = rv as ReportView;
					// The view is cast with as, so a view that is not a ReportView fails here with
					// NullReferenceException, which maps to WARNING_RelatorioDados.
					IsReportWithComments = powerView.IsReportWithComments;

					if (powerView.IsReportWithTools) {
						powerView.CreateContent();
						// The extra group is filled only when empty, so it holds one report's
						// tools at a time.
						if (groupExtra.Items.Count == 0) {
							groupExtra.Items.Add(powerView.ExtraContent as System.Windows.Controls.Grid);
							groupExtra.Visibility = Visibility.Visible;
							groupExtra.Header = Utils.StringLocalizavel((rv as ReportView).InsertGroupName());
						}
					}

					AlreadyAdded = true;
					// Each handler is removed before it is added, so a view passing through here
					// again gets each handler only once.
					rv.Loaded -= new RoutedEventHandler(rv_Loaded);
					rv.Loaded += new RoutedEventHandler(rv_Loaded);
					rv.Selected -= new EventHandler(rv_Selected);
					rv.Selected += new EventHandler(rv_Selected);
					rv.Deselected -= new EventHandler(rv_Deselected);
					rv.Deselected += new EventHandler(rv_Deselected);
					rv.Closed -= new EventHandler(rv_Closed);
					rv.Closed += new EventHandler(rv_Closed);
					powerView.OnLoad(powerView, new RoutedEventArgs());
					return true;
				}
				catch (Exception e) {
					if (AlreadyAdded) {
						_avalonHandler.RemoveDock(_avalonHandler.Children.Count - 1);
					}
					// When the dock container could be destroyed, the main grid is cleared as
					// well.
					if (_avalonHandler.TryDestroyingContainer()) {
						ClearMainGrid();
					}
					// Checks run top-down. ArgumentNullException and other ArgumentException
					// subclasses reach the second branch, and ObjectDisposedException reaches the
					// InvalidOperationException branch.
					if (e is FormatException || e is NullReferenceException || e is IndexOutOfRangeException) {
						WriteWarning("WARNING_RelatorioDados");
					}
					else if (e is ArgumentException) {
						WriteWarning("WARNING_NenhumaFaseValida", "MESSAGE_NenhumaFaseValida");
					}
					else if (e is TypeAccessException) {
						WriteWarning("WARNING_DisturbiosExcluidos", "MESSAGE_DisturbiosExcluidos");
					}
					else if (e is InvalidOperationException) {
						WriteWarning("WARNING_RegistrosInvalidos", "MESSAGE_RegistrosInvalidos", e);
					}
					else {
						// Unmapped exceptions are rethrown with their stack, after the cursor
						// override is disposed.
						throw;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Builds a preferences grid for a PowerReportView and fills the info grid. It then calls
		/// rv_Selected, which clears and rebuilds the drop-down again before the tab is loaded.
		/// </summary>
		private void rv_Loaded(object sender, RoutedEventArgs e) {
			var rv = sender as ReportView;
			ddbReportPreferences.IsEnabled = rv.HasPreferences;
			if (ddbReportPreferences.IsEnabled) {
				ddbReportPreferences.Items.Clear();
				if (rv is PowerReportView) {
					(rv as PowerReportView).PreferencesGrid = LoadReportPreferencesGrid(rv.Type);
					ddbReportPreferences.Items.Add((rv as PowerReportView).PreferencesGrid);
				}
			}
			ddbReportPreferences.Visibility = Visibility.Visible;

			grdInfoReport.SetDataSource(rv.GetDataSource());
			WriteSuccess("REPORT_RelatorioSucesso");
			rv_Selected(sender, e);
			SelectTab(relatoriosRibbonGroup, tabRelatorioOpcoes, ActionTab.Load);
		}

		private void rv_Selected(object sender, EventArgs e) {
			ReportView rv = sender as ReportView;
			if (rv.IsReportWithTools && groupExtra.Items.Count == 0) {
				groupExtra.Items.Add(rv.ExtraContent as System.Windows.Controls.Grid);
				groupExtra.Visibility = Visibility.Visible;
				groupExtra.Header = Utils.StringLocalizavel(rv.InsertGroupName());
			}

			// A PowerReportView keeps its new preferences grid so rv_Closed can empty it. The grid
			// is added even when HasPreferences is false, and the drop-down is then only disabled.
			if (rv is PowerReportView) {
				ddbReportPreferences.IsEnabled = rv.HasPreferences;
				ddbReportPreferences.Items.Clear();
				(rv as PowerReportView).PreferencesGrid = LoadReportPreferencesGrid(rv.Type);
				ddbReportPreferences.Items.Add((rv as PowerReportView).PreferencesGrid);
				ddbReportPreferences.Visibility = Visibility.Visible;
			}
			else {
				ddbReportPreferences.IsEnabled = rv.HasPreferences;
				ddbReportPreferences.Items.Clear();
				if (ddbReportPreferences.IsEnabled) {
					var grdPreferences = LoadReportPreferencesGrid(rv.Type);
					ddbReportPreferences.Items.Add(grdPreferences);
				}
				ddbReportPreferences.Visibility = Visibility.Visible;
			}

			grdInfoReport.SetDataSource(rv.GetDataSource());
			// RestaureEvents pairs with PrepareForRefresh in rv_Deselected, which runs when
			// another document takes the selection.
			rv.RestaureEvents(rv.Type);
			IsReportWithComments = rv.IsReportWithComments;
			SelectTab(relatoriosRibbonGroup, tabRelatorioOpcoes, ActionTab.Select);
		}

		private void rv_Deselected(object sender, EventArgs e) {
			ReportView rv = sender as ReportView;
			if (rv.IsReportWithTools) {
				// Removing this view's tool grid leaves the group empty, so the next selected
				// report can insert its own.
				groupExtra.Items.Remove(rv.ExtraContent as System.Windows.Controls.Grid);
				groupExtra.Visibility = Visibility.Collapsed;
			}
			rv.PrepareForRefresh(rv.Type);

			SelectTab(relatoriosRibbonGroup, tabRelatorioOpcoes, ActionTab.Deselect);
		}

		private void rv_Closed(object sender, EventArgs e) {
			ReportView rv = sender as ReportView;
			if (rv is PowerReportView) {
				(rv as PowerReportView).PreferencesGrid.Children.Clear();
				(rv as PowerReportView).PreferencesGrid = null;
			}
			// On close, the info grid is emptied and the report tab is closed.
			grdInfoReport.SetDataSource(null);
			SelectTab(relatoriosRibbonGroup, tabRelatorioOpcoes, ActionTab.Close);
			Utils.ClearStatus();
		}

		/// <summary>
		/// Row 0 holds the report preference tab, which has no row set and so defaults to 0. Row 1
		/// holds a right-aligned OK button wired to btn_Click. The whole grid sits in a
		/// ScrollViewer inside an outer Grid.
		/// </summary>
		private Grid LoadReportPreferencesGrid(ReportType reportType) {
			System.Windows.Controls.Grid grdPreferences = new System.Windows.Controls.Grid {
				Margin = new Thickness(5, 0, 5, 0)
			};
			grdPreferences.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			grdPreferences.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			DorroVik.Backstage.Preferences.ReportTab reportTab = new DorroVik.Backstage.Preferences.ReportTab(reportType);
			System.Windows.Controls.Button btnFecharPreferences = new System.Windows.Controls.Button { Width = 80, Content = Utils.StringLocalizavel("BUTTON_Pref_OK"), HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(5, 5, 5, 0), Height = 25 };
			btnFecharPreferences.Click += btn_Click;
			System.Windows.Controls.Grid.SetRow(btnFecharPreferences, 1);

			grdPreferences.Children.Add(reportTab);
			grdPreferences.Children.Add(btnFecharPreferences);
			
			return new System.Windows.Controls.Grid {
				Children = { new System.Windows.Controls.ScrollViewer { Content = grdPreferences } }
			};
		}

		/// <summary>
		/// A copy of the active document's blob is taken before that document is closed (closing the
		/// last view over a blob clears it), then reopened with the same report type.
		/// </summary>
		internal void RefreshMultiPageReport(ReportType type) {
			var blob = (SuperBlob)GetActiveDocument().TheBlob.Clone();
			btnFecharAvalon_Click(null, null);
			OpenReport(blob, type);
		}

		private void btn_Click(object sender, RoutedEventArgs e) {
			try {
				Focus();
				// Finds the drop-down button that holds the OK button and closes it before the
				// report is refreshed.
				var element = sender is System.Windows.UIElement ? Utils.FindVisualParent<Fluent.DropDownButton>(sender as System.Windows.UIElement) : null;
				if (element != null) {
					element.IsDropDownOpen = false;
				}
				using (new StackedCursorOverride()) {
					ReportView rv = GetActiveDocument();
					ReportType type = rv.Type;

					// ANEEL conformity is checked first. If no phase is valid, or the preferences
					// cause a FormatException, a message box is shown and the report stays as it
					// is.
					if (type == ReportType.ANEELConformity) {
						SuperBlob dataSource = (rv as PowerReportView)?.GetDataSource();
						try {
							ConformityReportLogic logic = new ConformityReportLogic(dataSource);
							if (logic._isInvalidPhases) {
								MessageBox.Show("Nenhuma fase válida está selecionada. Selecione pelo menos uma fase com dados disponíveis.", "Seleção de fases inválida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
								return;
							}
						}
						catch (FormatException) {
							MessageBox.Show("Não foi possível validar as fases com os dados/preferências atuais.", "Preferências inválidas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							return;
						}
					}

					// These four types are closed and reopened from a copy of their blob. Every
					// other type is redrawn in place.
					switch (type) {
						case ReportType.ANEELDisturbances:
						case ReportType.ANEELFrequencies:
						case ReportType.Area:
						case ReportType.Outage:
							RefreshMultiPageReport(type);
							break;
						default:
							rv.RefreshPowerReportView();
							break;
					}
				}
			}
			catch (OutOfMemoryException) {
				throw;
			}
			catch (System.Exception) {
				var code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Reports, ErrorCodes.Operations.ReportManipulation, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);
				WriteError("ERROR_ReportPrefInvalida", "ERROR_ReportPrefInvalida", ErrorStatus.ErrorSeverity.Alarming, code);
				Utils.ShowError("ERROR_ReportPrefInvalida", "");
			}
		}

		/// <summary>
		/// GetXPSPath gives a path for the stream and id, and the report opens as EXTERNAL with no
		/// blob.
		/// </summary>
		internal void OpenReport(Stream xps, int id) {
			string path = GetXPSPath(xps, id);
			OpenReport(null, ReportType.EXTERNAL, path, id);
		}

		internal void ExportLotReport(Stream file, int id, string path){
			// Replace removes every ".pdf" in the path, not only the suffix. For example,
			// "lote.pdf" with id 7 becomes "lote_7.pdf".
			path = path.Replace(".pdf", "");
			ExportToPDF(new XPSView(GetXPSPath(file, id), id), $"{path}_{id}.pdf");
		}
		#endregion

		#region Tables

		private void btnAlternateTable_Click(object sender, RoutedEventArgs e) {
			ObservationType type = (ObservationType) ((sender as MenuItem).Tag);
			// Cycle and Waveform tables first turn off the discontinuity display.
			if(type == ObservationType.Cycle || type == ObservationType.Waveform) {
				btnMostrarDescontinuidades_Unchecked(sender, e);
			}
			AlternateTable(type);
		}

		private void AlternateTable(ObservationType type) {
			WriteBusy("TABELA_CarregandoTabela");
			TableView view = _avalonHandler.GetActiveDocument().Content as TableView;
			SuperBlob blob = view.GetDataSource();
			ObservationType lastObsType = Utils.dicReverseTableType[view.CurrentType];
			ObservationBase obs = blob.Observations.First(x => x.ObservationType == type);
			// If a dependency observation exists but has no records, a warning is shown and the
			// current type is selected again, so the table does not change. Dependencies absent
			// from the blob do not block.
			foreach(var d in obs.DependenciesObservation) {
				if (d != obs.ObservationType) {
					var _obs = blob.Observations.FirstOrDefault(x => x.ObservationType == d);
					if(_obs != null && _obs.Records.Count == 0) {
						WriteWarning("WARNING_TabelaDados");
						blob.Select(Utils.dicReverseTableType[view.CurrentType]);
						return;
					}
				}
			}
			blob.Select(type);
			// The column settings are cleared and reloaded for the new type. When none load, every
			// header is shown in its raw-data order.
			view.ColunasConfig.Clear();

			try {
				view.GetVisibleColumns(type.ToTableViewType());
				if (view.ColunasConfig.Count == 0) {
					foreach (Log.Header head in obs.Headers) {
						head.IsVisible = true;
						head.Position = head.PositionInRawData;
					}
				}
				// The redraw with the blob is queued on the current dispatcher at Background
				// priority instead of running inline.
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => {
					view.InvalidateViewAndUseClone(blob);
				}), System.Windows.Threading.DispatcherPriority.Background);
			}
			catch {
				WriteWarning("ERROR_XmlConfigFileNotFound");
			}
		}

		internal void OpenTableFromPlugin(SuperBlob blob) {
			OpenTable(blob, TableType.UNDEFINED);
		}

		private void btnOpenTable_Click(object sender, RoutedEventArgs e) {
			// Defaults to Measures when the sender is not a MenuItem.
			ObservationType _type = ObservationType.Measures;
			if (sender is MenuItem) {
				_type = (ObservationType)((MenuItem)sender).Tag;
			}

			WriteActivity("Abrir Blb Como Tabela Clicked");
			PowerOpenDialog _dialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.BLB, Utils.StringLocalizavel("TABELA_AbrirArquivoTabela"));
			if (_dialog.Execute ?? false) {
				// OpenTable is queued with the file name and the table type mapped from the
				// observation type.
				Dispatcher.CurrentDispatcher.BeginInvoke(new Action<string, TableType>(OpenTable), System.Windows.Threading.DispatcherPriority.Background, _dialog.FileName, Utils.dicTableType[_type]);
			}
			else {
				// A cancelled dialog is logged as an expected error.
				var code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Tables, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected);
				WriteError("ERROR_AbrirTabela", "ERROR_AbrirTabela", ErrorStatus.ErrorSeverity.Expected, code);
			}
		}
		private void btnSalvarTabela_Click(object sender, RoutedEventArgs e) {
			WriteActivity("Salvar Tabela Clicked");
			TableView view = _avalonHandler.GetActiveDocument().Content as TableView;
			// The table's area name is offered as the default file name.
			string fileName = view.GetTableInfo().AreaName;
			PowerSaveDialog _dialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.BLB, Utils.StringLocalizavel("DIALOG_SalvarTabela"), fileName);
			if (_dialog.Execute ?? false) {
				try {
					using (WaitCursor.InThisRegion) {
						view.SaveDataSourceAs(_dialog.FileName);
					}
					WriteSuccess("TABELA_Salva");
				}
				catch (Exception ex) {
					// Every save failure is logged with the validation and cryptography error
					// code, whatever the exception type.
					var code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation, ErrorCodes.Operations.Cryptograph, ErrorCodes.Error.CryptographicError, ErrorStatus.ErrorSeverity.Expected);
					WriteError("Error_SavingFile", "Error_SavingFile", ErrorStatus.ErrorSeverity.Expected, code, ex);
				}
			}
		}

		#endregion
	}
}
