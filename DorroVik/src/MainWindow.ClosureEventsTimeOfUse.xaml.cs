/*
 * Ribbon and tab handlers for the main window's closure, events and time-of-use screens, plus the
 * license tab and the mobile app installer. Each screen starts when the user picks a connected
 * equipment in ChooseEquipmentWindow, filtered by capability, which sets CurrentEquipment. It then
 * builds the handler objects (TimeOfUseHandler, SeasonsHandler, HolidayHandler, ClosureHandler,
 * EventHandler) that the later buttons work on. Device reads and writes go on the current
 * dispatcher at Background priority, and their Completed callbacks post the success status.
 * btnClosure_Click goes through btnHoroSazonal_Click, which builds the time-of-use, holiday and
 * closure handlers together.
 */
namespace DorroVik
{
	using AvalonDock;
	using Fluent;
	using Microsoft.Practices.EnterpriseLibrary.Logging;
	using Microsoft.Practices.ServiceLocation;
	using DorroVik.Closure;
	using DorroVik.Controls;
	using DorroVik.Core;
	using DorroVik.Eventos;
	using DorroVik.Param;
	using DorroVik.StatusServices;
	using DorroVik.TimeOfUse;
	using System;
	using System.IO;
	using System.Linq;
	using System.Printing;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Threading;
	using System.Xml.Serialization;

	public partial class MainWindow : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Reads the whole file as text. Any exception while opening or reading is turned into an
		/// empty result, so this method never throws for I/O problems.
		/// </summary>
		private string LoadContentFromFile(string file)
		{
			string result;
			try
			{
				using (var reader = new StreamReader(file))
				{
					result = reader.ReadToEnd();
				}
			}
			catch (Exception)
			{
				result = String.Empty;
			}

			// An existing but empty file and an unreadable file give the same result: the
			// localized "Error_FileNotFound" text. The caller therefore always gets a non-empty
			// string and cannot tell content from the error message.
			if (!String.IsNullOrEmpty(result))
			{
				return result;
			}
			else
			{
				return Utils.StringLocalizavel("Error_FileNotFound");
			}

		}

		private void tabLicenciado_Loaded(object sender, RoutedEventArgs e)
		{
			// Both flags are raised on every load of the license tab, not only the first one.
			MostrarContrato = true;
			MostrarLicenca = true;
		}

		private void btnInstallApp_Click(object sender, RoutedEventArgs e)
		{
			// The app comes from the update service; the installer window sends it to the connected device.
			var app = new mobileApp.MobileApp();
			app.DownloadMobileApp();
			// The installer dialog opens only after a successful download. Owner = this keeps it
			// modal over the main window.
			if (app.isDownloadSucceeded())
				new Controls.InstallAppWindow(app.getOutputFilePath()) { Owner = this }.ShowDialog();
		}

		private void tabClosure_Selected(object sender, RoutedEventArgs e)
		{
			// The closure grid is swapped into the main area only while this tab is selected.
			// tabClosure_Unselected clears it again.
			SetMainGridContent(ClosureHandler.GetMainGrid());
		}

		private void tabClosure_Unselected(object sender, RoutedEventArgs e)
		{
			ClearMainGrid();
		}

		private void btnClosure_Click(object sender, RoutedEventArgs e)
		{
			// Only equipment with the SelfRead capability is offered. A cancelled dialog leaves
			// ChosenEquipment null and ends the click before CurrentEquipment changes.
			var equipWindow = new ChooseEquipmentWindow(ConnectedEquipments, DefEquipamentos.EquipmentCapability.SelfRead, Utils.StringLocalizavel("btnFechamento"), Utils.StringLocalizavel("CHOOSEWINDOW_ClosureDesc"));
			equipWindow.Owner = this;
			equipWindow.ShowDialog();

			if (equipWindow.ChosenEquipment == null)
			{
				return; //user pressed cancel, do nothing
			}

			CurrentEquipment = equipWindow.ChosenEquipment;

			// The context status names the chosen equipment only when several are connected. With
			// one equipment there is nothing to tell apart.
			if (ConnectedEquipments.Count > 1)
			{
				UpdateContextStatus(sender, CurrentEquipment);
			}

			// A null sender makes btnHoroSazonal_Click skip its own equipment prompt and use the
			// CurrentEquipment chosen above. That call is what creates ClosureHandler for this
			// equipment.
			btnHoroSazonal_Click(null, e);


			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Fechamentos foi Inicializada" };

			// This runs after btnHoroSazonal_Click, which selects the time-of-use tab, so the
			// closure tab ends up selected instead.
			mainRibbon.SelectedTabItem = tabClosure;
		}

		private void btnFecharClosure_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Fechamentos foi Finalizada" };

			// Closing collapses the time-of-use group and unblocks the tabs that
			// btnHoroSazonal_Click blocked. The handler objects themselves are left in place.
			Utils.ClearStatus();
			horosazonalRibbonGroup.Visibility = Visibility.Collapsed;
			RemoveFilhosExcetoRibbon(tabProgramacao);
			DesbloquearTabs();
		}

		private void btnExportClosure_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Exportar Fechamento Clicked" };

			if (ClosureHandler != null)
			{
				Utils.SetCursor(Utils.Ponteiro.Wait);

				var dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("HINTS_Titulo_ExportarClosure"));

				// Because of short-circuiting, Export is never called when the save dialog is
				// cancelled. A false return from Export shows no success status.
				if (dlg.Execute == true && ClosureHandler.Export(dlg.FileName))
				{
					DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "FECHAMENTOS_Exportado", Description = "FECHAMENTOS_Exportado" };
				}

				Utils.SetCursor(Utils.Ponteiro.Arrow);
			}
		}

		private void btnImportClosure_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Fechamentos Clicked" };

			if (ClosureHandler != null)
			{
				Utils.SetCursor(Utils.Ponteiro.Wait);

				var dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("HINTS_Titulo_ImportarClosure"));

				if (dlg.Execute == true && ClosureHandler.Import(dlg.FileName))
				{
					DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "FECHAMENTOS_Importado", Description = "FECHAMENTOS_Importado" };
				}

				Utils.SetCursor(Utils.Ponteiro.Arrow);
			}
		}

		private void btnSaveClosure_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Salvar Fechamentos no Equipamento Clicked" };

			if (ClosureHandler != null)
			{
				Utils.SetCursor(Utils.Ponteiro.Wait);

				DorroVik.StatusServices.StatusHandler.Default.Status = new BusyStatus { Title = "MENSAGEM_Salvando", Description = "MENSAGEM_Salvando" };

				// BeginInvoke queues SaveToEquip on the UI thread's own dispatcher at Background
				// priority, not on a worker thread. It runs after pending higher-priority work
				// such as rendering, which lets the busy status appear first.
				var op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Core.Meter, bool>(ClosureHandler.SaveToEquip), System.Windows.Threading.DispatcherPriority.Background, CurrentEquipment);
				op.Completed += (src, ev) =>
				{
					// The result is read as a nullable bool, so a null or non-bool result counts
					// as failure. Failure shows no status here.
					if (op.Result as bool? ?? false)
					{
						DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "FECHAMENTOS_Salvo", Description = "FECHAMENTOS_Salvo" };
					}
				};

				Utils.SetCursor(Utils.Ponteiro.Arrow);
			}
		}

		private void btnLoadClosure_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Carregar Fechamentos no Equipamento Clicked" };

			if (ClosureHandler != null)
			{
				Utils.SetCursor(Utils.Ponteiro.Wait);

				DorroVik.StatusServices.StatusHandler.Default.Status = new BusyStatus { Title = "MENSAGEM_Carregando", Description = "MENSAGEM_Carregando" };

				// Same queued pattern as saving, with LoadFromEquip run against CurrentEquipment.
				var op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Core.Meter, bool>(ClosureHandler.LoadFromEquip), System.Windows.Threading.DispatcherPriority.Background, CurrentEquipment);
				op.Completed += (src, ev) =>
				{
					if (op.Result as bool? ?? false)
					{
						DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "FECHAMENTOS_Carregado", Description = "FECHAMENTOS_Carregado" };
					}
				};

				Utils.SetCursor(Utils.Ponteiro.Arrow);
			}
		}

		private void btnClosureClosePeriod_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Fechar Periodo no Equipamento Clicked" };

			if (ClosureHandler != null)
			{
				Utils.SetCursor(Utils.Ponteiro.Wait);

				DorroVik.StatusServices.StatusHandler.Default.Status = new BusyStatus { Title = "MENSAGEM_Fechando", Description = "MENSAGEM_Fechando" };

				// PerformClose closes the period on the equipment. btnClosureClosePeriod is
				// enabled only when ClosureHandler.HasManual was true at setup.
				var op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Core.Meter, bool>(ClosureHandler.PerformClose), System.Windows.Threading.DispatcherPriority.Background, CurrentEquipment);
				op.Completed += (src, ev) =>
				{
					if (op.Result as bool? ?? false)
					{
						DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "FECHAMENTOS_Periodo", Description = "FECHAMENTOS_Periodo" };
					}
				};

				Utils.SetCursor(Utils.Ponteiro.Arrow);
			}
		}

		private void btnEventos_Click(object sender, RoutedEventArgs e)
		{
			// Only equipment with the Events capability is offered. Cancelling leaves
			// CurrentEquipment unchanged.
			var equipWindow = new ChooseEquipmentWindow(ConnectedEquipments, DefEquipamentos.EquipmentCapability.Events, Utils.StringLocalizavel("INFO_Eventos"), Utils.StringLocalizavel("CHOOSEWINDOW_EventsDesc"));
			equipWindow.Owner = this;
			equipWindow.ShowDialog();

			if (equipWindow.ChosenEquipment == null)
			{
				return; //user pressed cancel, do nothing
			}

			CurrentEquipment = equipWindow.ChosenEquipment;

			if (ConnectedEquipments.Count > 1)
			{
				UpdateContextStatus(sender, CurrentEquipment);
			}

			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Eventos Foi Iniciada" };

			Utils.SetCursor(Utils.Ponteiro.Wait);

			eventoRibbonGroup.Visibility = Visibility.Visible;
			mainRibbon.SelectedTabItem = tabEventos;
			RemoveFilhosExcetoRibbon(null);
			// Every other tab stays blocked until btnFecharEdicaoEventos_Click calls
			// DesbloquearTabs.
			BlocksAllTabsExcept(tabEventos);

			// A fresh grid is placed in the main area first, and EventosUI builds its editor
			// inside that grid.
			Grid ProgramacaoGridMain = new Grid();
			SetMainGridContent(ProgramacaoGridMain);

			var control = new DorroVik.Eventos.EventosUI(CurrentEquipment, ProgramacaoGridMain);
			EventHandler = control;
			// Start runs before LoadFromEquip. This first load is synchronous on the UI thread,
			// unlike btnCarregarEvento_Click.
			EventHandler.Start();
			EventHandler.LoadFromEquip(CurrentEquipment);

			Utils.SetCursor(Utils.Ponteiro.Arrow);
			DorroVik.StatusServices.StatusHandler.Default.Status = new InfoStatus { Title = "INFO_Eventos", Description = "INFO_EventosOpen" };
		}

		private void btnFecharEdicaoEventos_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Eventos Foi Finalizada" };

			Utils.ClearStatus();
			eventoRibbonGroup.Visibility = Visibility.Collapsed;

			RemoveFilhosExcetoRibbon(tabProgramacao);
			DesbloquearTabs();
		}

		private void btnAdicionarEvento_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Adicionar Evento Clicked" };

			// Clicks are ignored without event definitions, or once the event count reaches the
			// equipment's MaxEventos.
			if (this.EventHandler.Definition != null && this.EventHandler.EventosDefinitions.Count < this.EventHandler.Definition.MaxEventos)
			{
				this.EventHandler.AddEvents();
			}
		}

		private void btnRemoverEvento_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Remover Evento Clicked" };

			this.EventHandler.RemoveEvents();
		}

		private void btnCarregarEvento_Click(object sender, RoutedEventArgs e)
		{
			// The wait cursor is set before the null check. It is restored only inside the
			// Completed callback.
			Utils.SetCursor(Utils.Ponteiro.Wait);

			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Carregar Evento do Equipamento Clicked" };
			DorroVik.StatusServices.StatusHandler.Default.Status = new BusyStatus { Title = "MENSAGEM_Carregando", Description = "MENSAGEM_Carregando" };

			if (this.EventHandler != null)
			{
				var op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Core.Meter, bool>(EventHandler.LoadFromEquip), System.Windows.Threading.DispatcherPriority.Background, CurrentEquipment);
				op.Completed += (src, ev) =>
				{
					// Unlike the closure handlers, a false result here shows an ErrorStatus rather
					// than staying silent. The result is unboxed directly with a cast.
					if ((bool)op.Result)
					{
						DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "EVENTOS_Carregado", Description = "EVENTOS_Carregado" };
					}
					else
					{
						DorroVik.StatusServices.StatusHandler.Default.Status = new ErrorStatus { Title = "EVENTOS_ErrorLoad", Description = "EVENTOS_ErrorLoad" };
					}

					Utils.SetCursor(Utils.Ponteiro.Arrow);
				};
			}
		}

		private void btnSalvarEvento_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Salvar Evento do Equipamento Clicked" };

			Utils.SetCursor(Utils.Ponteiro.Wait);
			DorroVik.StatusServices.StatusHandler.Default.Status = new BusyStatus { Title = "MENSAGEM_Salvando", Description = "MENSAGEM_Salvando" };

			if (this.EventHandler != null)
			{
				// Saving shows no success or error status afterwards. The Completed callback only
				// restores the cursor.
				var op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Core.Meter, bool>(EventHandler.SaveToEquip), System.Windows.Threading.DispatcherPriority.Background, CurrentEquipment);
				op.Completed += (src, ev) =>
				{
					Utils.SetCursor(Utils.Ponteiro.Arrow);
				};
			}
		}

		private void btnImportarEvento_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Importar Eventos Clicked" };

			Utils.SetCursor(Utils.Ponteiro.Wait);

			if (this.EventHandler != null)
			{
				var dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.XML, Utils.StringLocalizavel("EVENT_Importar"));

				// Import runs only after the open dialog is confirmed. The cursor is reset below
				// whether or not the import succeeds.
				if (dlg.Execute == true && this.EventHandler.Import(dlg.FileName))
				{
					DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "EVENTOS_Importados", Description = "EVENTOS_Importados" };
				}
			}
			Utils.SetCursor(Utils.Ponteiro.Arrow);
		}

		private void btnExportarEvento_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Exportar Eventos Clicked" };

			Utils.SetCursor(Utils.Ponteiro.Wait);

			if (this.EventHandler != null)
			{
				var dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("EVENT_Exportar"));

				// Same pattern as import: Export runs only on a confirmed dialog, and success
				// alone posts a status.
				if (dlg.Execute == true && this.EventHandler.Export(dlg.FileName))
				{
					DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "EVENTOS_Exportados", Description = "EVENTOS_Exportados" };
				}
			}
			Utils.SetCursor(Utils.Ponteiro.Arrow);
		}

		/// <summary>
		/// Gets a value indicating whether more rates can be added.
		/// </summary>
		/// <value><see langword="true" /> if more rates can be added; otherwise, <see langword="false" />.</value>
		internal bool CanAddMoreRates
		{
			// Counts ranges summed over all day definitions and compares them with MaxRanges. For
			// example, day definitions holding 2, 3 and 4 ranges give 9, which is below a
			// MaxRanges of 10, so this returns true; one more range gives 10 and it returns false.
			// With no TimeOfUseHandler it returns false.
			get
			{
				if (TimeOfUseHandler != null)
				{
					return TimeOfUseHandler.DayDefinitions.Sum(x => x.Ranges.Count) < TimeOfUseHandler.MaxRanges;
				}

				return false;
			}
		}

		private void btnHoroSazonal_Click(object sender, RoutedEventArgs e)
		{
			// A non-null sender means a real ribbon click, so the user picks equipment here. A
			// null sender comes from btnClosure_Click, which has already set CurrentEquipment.
			if (sender != null)
			{
				var equipWindow = new ChooseEquipmentWindow(ConnectedEquipments, DefEquipamentos.EquipmentCapability.SelfRead, Utils.StringLocalizavel("BUTTON_PontaForaPonta"), Utils.StringLocalizavel("CHOOSEWINDOW_TouDesc"));
				equipWindow.Owner = this;
				equipWindow.ShowDialog();

				if (equipWindow.ChosenEquipment == null)
				{
					return; //user pressed cancel, do nothing
				}

				CurrentEquipment = equipWindow.ChosenEquipment;

				if (ConnectedEquipments.Count > 1)
				{
					UpdateContextStatus(sender, CurrentEquipment);
				}
			}

			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Janela Horosazonal Foi Iniciada" };

			RemoveFilhosExcetoRibbon(null);
			// The time-of-use, holiday and closure tabs stay usable because all three handlers are
			// built below in this one method.
			BlocksAllTabsExcept(tabHoroSazonalEdit, tabFeriado, tabClosure);

			horosazonalRibbonGroup.Visibility = Visibility.Visible;
			mainRibbon.SelectedTabItem = tabHoroSazonalEdit;

			LoadTOUProfiles();

			// A new TimeOfUseUI replaces any earlier handler on each call. Everything bound below
			// is rebound to the new instance.
			var touUI = new TimeOfUse.TimeOfUseUI(CurrentEquipment);
			TimeOfUseHandler = touUI;
			// The season tab is enabled only when the equipment's time-of-use supports seasons.
			// Otherwise no SeasonsUI is created and SeasonsHandler keeps its earlier value.
			seasonTab.IsEnabled = touUI.HasSeasons;
			if (touUI.HasSeasons)
			{
				var sUI = new SeasonsUI(CurrentEquipment);
				seasonTab.Start(sUI);
				// When seasons change, ReloadTOU redraws the time-of-use view with an array copied
				// from the current Seasons.
				sUI.ReloadTOU = () =>
				{
					touUI.RefreshVisual(sUI.Seasons.ToArray());
				};

				SeasonsHandler = sUI;
				SeasonsHandler.Start();
				// The time-of-use handler gets season descriptors through the seasons handler's
				// method. It must be wired after SeasonsHandler.Start.
				touUI.LoadSeasonDescriptors = SeasonsHandler.LoadSeasonDescriptors;
			}
			galleryHoroSazonalRates.ItemsSource = touUI.Rates;

			touUI.Start();
			SetMainGridContent(touUI.GetMainGrid());

			// Old bindings point at the previous handler. Clearing them lets the branches below
			// either rebind to the new handler or set plain local values.
			BindingOperations.ClearBinding(btnHoroSazonalDeleteRate, UIElement.IsEnabledProperty);
			BindingOperations.ClearBinding(gridFormHoroSazonal, UIElement.VisibilityProperty);
			if (touUI.CanEditRate)
			{
				// The rate edit form's visibility follows SelectedRate through
				// Utils.cvtIsNullToVisibility.
				gridFormHoroSazonal.SetBinding(UIElement.VisibilityProperty, new Binding()
				{
					Source = TimeOfUseHandler,
					Path = new PropertyPath(TimeOfUse.TimeOfUseUI.SelectedRateProperty),
					Converter = Utils.cvtIsNullToVisibility
				});
				// The gallery color is bound two-way to the selected rate's color.
				// colorGalleryHoroSazonal_SelectedColorChanged then redraws the view.
				colorGalleryHoroSazonal.SetBinding(ColorGallery.SelectedColorProperty, new Binding("SelectedRate.Color") { Source = TimeOfUseHandler, Mode = BindingMode.TwoWay });
				// If MaxRates equals MinRates, the rate count is fixed and delete stays disabled.
				// For example, with MinRates 4 and MaxRates 4 no rate can be removed.
				if (touUI.MaxRates > touUI.MinRates)
				{
					btnHoroSazonalDeleteRate.SetBinding(UIElement.IsEnabledProperty, new Binding
					{
						Source = TimeOfUseHandler,
						Path = new PropertyPath(TimeOfUse.TimeOfUseUI.SelectedRateProperty),
						Converter = Utils.cvtIsNullBoolean
					});
				}
				else
				{
					btnHoroSazonalDeleteRate.IsEnabled = false;
				}

				// This is computed once, not bound. For example, with Rates.Count 3, MinRates 2
				// and MaxRates 4 the add button is enabled.
				btnHoroSazonalAddRate.IsEnabled = touUI.Rates.Count < touUI.MaxRates && touUI.MinRates < touUI.MaxRates;
			}
			else
			{
				btnHoroSazonalDeleteRate.IsEnabled = false;
				gridFormHoroSazonal.Visibility = Visibility.Collapsed;
			}
			btnHorosazonalAddRange.IsEnabled = touUI.CanAddDayDefinitions;

			// Any failure to read time-of-use from the equipment is swallowed. The editor keeps
			// whatever state Start produced.
			try
			{
				touUI.LoadFromEquip(CurrentEquipment);
			}
			catch { }

			HolidayHandler = new HolidayUI(CurrentEquipment);

			BindingOperations.ClearBinding(btnIncrementarAno, UIElement.IsEnabledProperty);
			// The year-increment button follows HolidayUI.CanIncrementYear on the new holiday
			// handler.
			btnIncrementarAno.SetBinding(UIElement.IsEnabledProperty, new Binding()
			{
				Source = HolidayHandler,
				Path = new PropertyPath(nameof(HolidayUI.CanIncrementYear))
			});

			BindingOperations.ClearBinding(btnRemoverFeriado, UIElement.IsEnabledProperty);
			// Removing a holiday is enabled by SelectedHoliday through Utils.cvtIsNullBoolean.
			btnRemoverFeriado.SetBinding(UIElement.IsEnabledProperty, new Binding()
			{
				Source = HolidayHandler,
				Path = new PropertyPath(HolidayUI.SelectedHolidayProperty),
				Converter = Utils.cvtIsNullBoolean
			});

			HolidayHandler.Start();
			var cUI = new ClosureUI(CurrentEquipment);
			ClosureHandler = cUI;
			ClosureHandler.Start();
			// A read failure becomes an ErrorStatus instead of an exception, so the rest of the
			// setup still runs.
			try
			{
				cUI.LoadFromEquip(CurrentEquipment);
				DorroVik.StatusServices.StatusHandler.Default.Status = new InfoStatus("INFO_Fechamento", "INFO_FechamentoOpen");
			}
			catch
			{
				DorroVik.StatusServices.StatusHandler.Default.Status = new ErrorStatus("AUTOMATION_ErroCommTentarZerar", "CLOSURE_ErroObterDadosLeiturasAutomaticas");
			}
			// Comparing with true also covers a nullable HasDisable. Only then can the user toggle
			// closure on and off, through a two-way binding to ClosureUI.IsEnabled. Otherwise the
			// toggle is shown checked and locked.
			if (ClosureHandler.HasDisable == true)
			{
				btnClosureEnable.IsEnabled = true;
				BindingOperations.ClearBinding(btnClosureEnable, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
				btnClosureEnable.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding()
				{
					Source = ClosureHandler,
					Path = new PropertyPath(ClosureUI.IsEnabledProperty),
					Mode = BindingMode.TwoWay
				});
			}
			else
			{
				btnClosureEnable.IsChecked = true;
				btnClosureEnable.IsEnabled = false;
			}
			btnClosureClosePeriod.IsEnabled = ClosureHandler.HasManual;
			DorroVik.StatusServices.StatusHandler.Default.Status = new InfoStatus { Title = "INFO_Horosazonal", Description = "INFO_HorosazonalOpen" };
		}

		private void colorGalleryHoroSazonal_SelectedColorChanged(object sender, RoutedEventArgs e)
		{
			// Passes null to RefreshVisual, where the seasons callback passes the current season
			// array.
			if (TimeOfUseHandler != null)
			{
				TimeOfUseHandler.RefreshVisual(null);
			}
		}

		public void horoSazonalRateChanged(object sender, SelectionChangedEventArgs e)
		{
			if (TimeOfUseHandler != null)
			{
				// A newly selected rate becomes SelectedRate. When a selection is only removed,
				// SelectedRate is cleared only if the removed item was the selected one, so
				// unrelated removals keep the selection.
				if (e.AddedItems.Count > 0)
				{
					TimeOfUseHandler.SelectedRate = e.AddedItems[0] as TimeOfUse.Rate;
				}
				else if (e.RemovedItems.Count > 0 && e.RemovedItems[0] == TimeOfUseHandler.SelectedRate)
				{
					TimeOfUseHandler.SelectedRate = null;
				}
			}
		}

		private void btnAddRate_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Add Rate Clicked" };

			if (TimeOfUseHandler != null)
			{
				// CreateRate is called without checking CanAddMoreRates or MaxRates here. Button
				// enablement set in btnHoroSazonal_Click gates it.
				TimeOfUseHandler.CreateRate();
			}
		}

		private void btnAddRange_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Add Range Clicked" };

			if (TimeOfUseHandler != null)
			{
				TimeOfUseHandler.CreateRange();
			}
		}

		private void btnDeleteRate_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Delete Range Clicked" };

			if (TimeOfUseHandler != null)
			{
				TimeOfUseHandler.DeleteRate();
			}
		}

		private void btnExportTimeOfUse_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Exportar Horosazonal Clicked" };

			if (TimeOfUseHandler != null)
			{
				// The override is scoped by using, so its Dispose runs when the block exits, even
				// if Export throws.
				using (new StackedCursorOverride(false))
				{
					var dlg = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.XML, Utils.StringLocalizavel("HOROSAZONAL_ExportarTOU"));

					if (dlg.Execute == true && TimeOfUseHandler.Export(dlg.FileName))
					{
						DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "HOROSAZONAL_Exportado", Description = "HOROSAZONAL_Exportado" };
					}
				}
			}
		}

		private void btnOpenTimeofUseProfile_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (TimeOfUseHandler != null)
				{
					using (new StackedCursorOverride(false))
					{
						// The profile file name comes from the clicked menu item's
						// ConfigurationProfile DataContext. If either cast gives null, the
						// resulting exception lands in the catch below like any parse error.
						TimeOfUseHandler.Import(((e.OriginalSource as Fluent.MenuItem).DataContext as ConfigurationProfile).FileName);
					}
				}
			}
			catch (Exception ex)
			{
				// Every exception from the import is reported as an expected XML parse error in
				// the parameterization module.
				DorroVik.StatusServices.StatusHandler.Default.Status = new ErrorStatus { Title = "ERRO_ErroDeXML", Description = "ERRO_ErroDeXML", Severity = ErrorStatus.ErrorSeverity.Expected, InnerException = ex, ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Parameterization, ErrorCodes.Operations.LoadFromXML, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected) };
			}
		}

		private void btnLoadTimeOfUse_Click(object sender, RoutedEventArgs e)
		{
			DorroVik.StatusServices.StatusHandler.Default.Status = new ActivityStatus { Title = "Carregar Horosazonal Clicked" };

			if (TimeOfUseHandler != null)
			{
				DorroVik.StatusServices.StatusHandler.Default.Status = new BusyStatus { Title = "MENSAGEM_Carregando", Description = "MENSAGEM_Carregando" };

				// Here LoadFromEquip returns a nullable bool. Null is treated like false, and
				// neither case posts a status or changes the cursor.
				var op = Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Core.Meter, bool?>(TimeOfUseHandler.LoadFromEquip), System.Windows.Threading.DispatcherPriority.Background, CurrentEquipment);

				op.Completed += (src, ev) =>
				{
					if (op.Result as bool? ?? false)
					{
						DorroVik.StatusServices.StatusHandler.Default.Status = new SuccessStatus { Title = "HOROSAZONAL_Carregado", Description = "HOROSAZONAL_Carregado" };
					}
				};
			}
		}

	}
}
