/*
 * Ribbon tab that turns each group the handler offers into a toggle button. Checking a button adds
 * its group to the handler's Grupos and removing the check takes it out. Selecting the tab shows
 * the download UI and leaving it hides the UI. The monitoring switch starts and stops monitoring,
 * and the export button writes the UI's CSV lines to a chosen file. Start must run before any of
 * these handlers, because it stores the UI object they all use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Fluent;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.Instantanea;
using DorroVik.StatusServices;

namespace DorroVik.TOUDownload
{
	public partial class TimeOfUseDownloadTab : RibbonTabItem
	{
		/// <summary>
		/// Assigned only in Start, and used without a check by the selection, monitoring and export
		/// handlers.
		/// </summary>
		private TimeOfUseDownloadUI TOUDownloadUI;

		public System.Action CloseAction
		{
			get;
			set;
		}

		public System.Action<Grid> GridBuilder
		{
			get;
			set;
		}

		public TimeOfUseDownloadTab()
		{
			InitializeComponent();
		}

		public void Start(TimeOfUseDownloadUI ui)
		{
			TOUDownloadUI = ui;
			// Clearing first means a second Start call replaces the buttons instead of adding
			// duplicates.
			groupQuantities.Items.Clear();
			foreach (Grupo g in ui.RealTimeHandler.AvailableGroups)
			{
				ToggleButton button = CreateQuantityButton(g, ui);
				groupQuantities.Items.Add(button);
			}
		}

		private void closeTab_Click(object sender, RoutedEventArgs e)
		{
			// The owner must assign CloseAction before the close button can be clicked, because it
			// is invoked without a check.
			CloseAction.Invoke();
		}

		private ToggleButton CreateQuantityButton(Grupo g, TimeOfUseDownloadUI ui)
		{
			// The control Name keeps only letters, digits, underscores and dots, so "Tensão A-B"
			// becomes "TensoAB".
			ToggleButton toggleButton = new ToggleButton()
			{
				Header = g.Name,
				LargeIcon = g.Icon,
				Icon = g.Icon,
				SizeDefinition = "Large, Middle, Small",
				ToolTip = g.Name,
				Name = Regex.Replace(g.Name, "[^a-zA-Z0-9_.]+", "", RegexOptions.Compiled)
			};
			toggleButton.Checked += delegate(object src, System.Windows.RoutedEventArgs ev)
			{
				StatusHandler.Default.Status = new ActivityStatus()
				{
					Title = (LocalizedString)string.Format("Grandeza Adicionada : {0} ", g.Name)
				};
				// Locking on the shared collection serializes this add with the removal in the
				// Unchecked handler, which locks on the same object.
				lock (ui.RealTimeHandler.Grupos)
				{
					try
					{
						ui.RealTimeHandler.Grupos.Add(g);
						// Only when the handler is not running is a single UpdateOnce call made
						// right after the add.
						if (!ui.RealTimeHandler.IsRunning)
						{
							ui.RealTimeHandler.UpdateOnce();
						}
						// Reached only if neither Add nor UpdateOnce threw.
						Utils.ClearStatus();
					}
					catch (PnPAL.PnPALException ex)
					{
						// Modbus protocol errors and timeouts get the same online read error code.
						// The group stays in Grupos either way, because Add ran before the call
						// that failed.
						ErrorStatus es = new ErrorStatus()
						{
							ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected)
						};
						Utils.ShowErrorModbus(ex, es);
					}
					catch (TimeoutException ex2)
					{
						ErrorStatus es = new ErrorStatus()
						{
							ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.ErroModbus, ErrorStatus.ErrorSeverity.Expected)
						};
						Utils.ShowErrorModbus(ex2, es);
					}
				}
			};
			toggleButton.Unchecked += delegate(object src, System.Windows.RoutedEventArgs ev)
			{
				StatusHandler.Default.Status = new ActivityStatus()
				{
					Title = (LocalizedString)string.Format("Grandeza Removida : {0} ", g.Name)
				};
				lock (ui.RealTimeHandler.Grupos)
				{
					ui.RealTimeHandler.Grupos.Remove(g);
				}
			};
			return toggleButton;
		}

		private void RibbonTabItem_Selected(object sender, RoutedEventArgs e)
		{
			TOUDownloadUI.Show();
		}

		private void RibbonTabItem_Unselected(object sender, RoutedEventArgs e)
		{
			TOUDownloadUI.Hide();
			// Leaving the tab while monitoring unchecks btnMonitoring, so the switch's own state
			// changes instead of StopMonitoring being called here.
			if (TOUDownloadUI.IsMonitoring)
			{
				btnMonitoring.IsChecked = false;
			}
		}

		private void SwitchToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			TOUDownloadUI.StartMonitoring();
		}

		private void SwitchToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			TOUDownloadUI.StopMonitoring();
		}

		private void TipButton_Click(object sender, RoutedEventArgs e)
		{
			// Exporting needs at least one selected group; with none, the else branch shows a
			// warning and opens no dialog.
			if (TOUDownloadUI.RealTimeHandler.Grupos.Count > 0)
			{
				StatusHandler.Default.Status = new ActivityStatus()
				{
					Title = (LocalizedString)"TOU Download Exportar para CSV Clicked"
				};
				PowerSaveDialog dialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.CSV, Utils.StringLocalizavel("TOUDOWNLOAD_ExportarLeiturasCSV"), "Report", null);
				bool? execute = dialog.Execute;
				// Only a dialog result of true goes on to write; false or null shows the invalid
				// file name status.
				if ((execute.GetValueOrDefault() == true) && execute != null)
				{
					string[] stringToSave = TOUDownloadUI.ExportToCSV();
					// Opening with append set to false overwrites any existing file. Lines are
					// written in Encoding.Default, the platform default encoding.
					using (StreamWriter writer = new StreamWriter(dialog.FileName, false, Encoding.Default))
					{
						string[] array = stringToSave;
						foreach (string line in array)
						{
							writer.WriteLine(line);
						}
					}
					StatusHandler.Default.Status = new SuccessStatus()
					{
						Title = (LocalizedString)"TABELA_ArquivoCSVGerado",
						Description = (LocalizedString)"TABELA_ArquivoCSVGerado"
					};
				}
				else
				{
					StatusHandler.Default.Status = new SuccessStatus()
					{
						Title = (LocalizedString)"FILE_InvalidFileName",
						Description = (LocalizedString)"FILE_InvalidFileName_Hint"
					};
				}
			}
			else
			{
				StatusHandler.Default.Status = new WarningStatus()
				{
					Title = (LocalizedString)"TOUDOWNLOAD_SelecioneAoMenosUmBloco",
					Description = (LocalizedString)"TOUDOWNLOAD_SelecioneAoMenosUmBloco_Hint"
				};
			}
		}
	}
}
