/*
 * Ribbon and drag-and-drop handlers for the main window, most of which act on the TableView hosted
 * in the active AvalonDock document. They cover exporting the table to COMTRADE, rescaling
 * voltage, current and power columns by TP/TC (instrument transformer) ratios, showing and
 * stepping through discontinuities, opening the reset tab, and opening dropped files that have the
 * blob extension. Ratio rescaling keeps the last applied ratios in prevTPRel and prevTCRel between
 * clicks, so a later change can divide the old ratio out before the new one is multiplied in.
 */
using AvalonDock;
using Crypto;
using EquipmentCore;
using Fluent;
using DorroVik;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.ServiceLocation;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PnPAL;
using DorroVik.Applications;
using DorroVik.ConnectionManager;
using DorroVik.Data;
using DorroVik.DataView;
using DorroVik.DataView.Tables;
using DorroVik.Eventos;
using DorroVik.Log;
using DorroVik.Plugins;
using DorroVik.StatusServices;
using DorroVik.Themes;
using DorroVik.Tools.Reset;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Printing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Xps;
using DorroVik.Tools;

namespace DorroVik
{
	/// <summary>
	/// Lógica interna para MainWindow.xaml
	/// </summary>
	public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
	{
		private void btnExportarParaComtrade_Click(object sender, RoutedEventArgs e)
		{
			WriteActivity("Exportar para Comtrade Clicked");

			// The cast yields null when the active document is not a table, and the later calls on
			// activeTable assume it is one.
			var activeTable = _avalonHandler.GetActiveDocument().Content as TableView;

			// The dialog is modal; IsValid gates the rest, so cancelling or giving invalid input
			// ends the export before a file is chosen.
			var tpTcStationName = new ComtradeInfo();
			tpTcStationName.ShowDialog();

			if (!tpTcStationName.IsValid)
				return;

			PowerSaveDialog saveFileDialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.DAT,
				"Exportar para COMTRADE",
				activeTable.GetTableInfo().AreaName);

			// Execute is nullable; .Value is read directly and a false result means the user
			// cancelled the save.
			if (!saveFileDialog.Execute.Value) return;

			try
			{

				// The export reads the table's data source directly rather than a clone.
				var comtrade = new ComtradeExport(activeTable.GetDataSource());

				comtrade.ToComtrade(saveFileDialog.FileName, tpTcStationName.StationName);
			}
			catch (Exception ex)
			{
				// Any export failure is logged as an expected-severity error using this composed
				// code, and the handler returns without rethrowing.
				var code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation
					, ErrorCodes.Operations.Cryptograph
					, ErrorCodes.Error.CryptographicError,
					ErrorStatus.ErrorSeverity.Expected);

				WriteError("Error_SavingFile", "Error_SavingFile", ErrorStatus.ErrorSeverity.Expected, code, ex);
				return;
			}
		}

		/// <summary>
		/// The four TP/TC values raise PropertyChanged so bound ribbon inputs stay in sync;
		/// BtnApplyTPTCSettings_Click divides primary by secondary to get each ratio.
		/// </summary>
		public float TP_Prim
		{
			get { return _tp_prim; }
			set
			{
				_tp_prim = value;
				OnPropertyChanged("TP_Prim");
			}
		}

		public float TP_Sec
		{
			get { return _tp_sec; }
			set
			{
				_tp_sec = value;
				OnPropertyChanged("TP_Sec");
			}
		}

		public float TC_Prim
		{
			get { return _tc_prim; }
			set
			{
				_tc_prim = value;
				OnPropertyChanged("TC_Prim");
			}
		}

		public float TC_Sec
		{
			get { return _tc_sec; }
			set
			{
				_tc_sec = value;
				OnPropertyChanged("TC_Sec");
			}
		}

		/// <summary>
		/// Scales every record's value in the selected columns by a ratio. Voltage uses the TP
		/// ratio, current the TC ratio, and power and energy their product. For example, TP
		/// 13800/115 = 120 and TC 600/5 = 120 give a power factor of 14400. With undo set, the
		/// value is divided instead of multiplied.
		/// </summary>
		private void ApplyTPTCRelation(ObservationBase measures, MeasureType type, float tpRelation, float tcRelation, bool undo)
		{
			IEnumerable<Log.Header> headers = null;
			float rel = 0;
			switch (type)
			{
				case MeasureType.Voltage:
					// Voltage columns must be tagged as voltage and have unit "V".
					headers = measures.Headers.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.Unit == "V");
					rel = tpRelation;
					break;
				case MeasureType.Current:
					rel = tcRelation;
					// Current columns must be amps with a non-empty unit string.
					headers = measures.Headers.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT
						 && x.QuantityUnit == tagquantityunits.ID_QU_AMPS && x.Unit != "");
					break;
				case MeasureType.Power:
					// W, VAr, VA and the kWh, kVArh and kVAh energy units all scale by TP times
					// TC.
					rel = tpRelation * tcRelation;
					headers = measures.Headers.Where(x =>
					 (x.QuantityMeasured == tagquantitymeasured.ID_QM_POWER && x.Unit == "W")
						|| (x.QuantityMeasured == tagquantitymeasured.ID_QM_POWER && x.Unit == "VAr")
						|| (x.QuantityMeasured == tagquantitymeasured.ID_QM_POWER && x.Unit == "VA")
						|| (x.QuantityMeasured == tagquantitymeasured.ID_QM_ENERGY && x.Unit == "kWh")
						|| (x.QuantityMeasured == tagquantitymeasured.ID_QM_ENERGY && x.Unit == "kVArh")
						|| (x.QuantityMeasured == tagquantitymeasured.ID_QM_ENERGY && x.Unit == "kVAh"));
					break;
			}

			// When type matches no case, headers stays null and the foreach throws; callers only
			// pass the three handled types.
			foreach (Log.Header header in headers)
			{
				measures.Records.ForEach(x =>
				{
					// The value is read from the header's raw-data position and the result is
					// written to its Position slot, so the two indexes may differ.
					var val = (float)x.Data[header.PositionInRawData];
					if (undo)
					{
						x.Data[header.Position] = val / rel;
					}
					else
					{
						x.Data[header.Position] = val * rel;
					}
				});
			}
		}

		/// <summary>
		/// Applies the entered TP/TC ratios to a clone of the active table and then swaps the clone
		/// in. Any exception, including a non-table active document, is caught and reported only as
		/// a warning key.
		/// </summary>
		private void BtnApplyTPTCSettings_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				TableView view = _avalonHandler.GetActiveDocument().Content as TableView;

				// Rescaling is refused once the view reports modifications, because the warning
				// says a filtered table cannot be rescaled.
				if (view.HasBeenModified)
				{
					WriteWarning("Não é possível atualizar relação de TP/TC se a tabela foi filtrada.");
					return;
				}

				float rel_tp = (TP_Prim / TP_Sec);
				float rel_tc = (TC_Prim / TC_Sec);

				// Working on a clone leaves the displayed data untouched until
				// InvalidateViewAndUseClone replaces it.
				SuperBlob blob = view.GetClonedDataSource();

				using (new StackedCursorOverride())
				{
					foreach (ObservationBase measures in blob.Observations)
					{
						// A previous ratio of 1 means nothing to undo. Otherwise the old ratio is
						// divided out before the new one is applied.
						if (prevTPRel == 1)
						{
							ApplyTPTCRelation(measures,
								MeasureType.Voltage,
								rel_tp, rel_tc, false);
						}
						else
						{
							ApplyTPTCRelation(measures,
								MeasureType.Voltage,
								prevTPRel, prevTCRel, true);

							ApplyTPTCRelation(measures,
								MeasureType.Voltage,
								rel_tp, rel_tc, false);
						}

						if (prevTCRel == 1)
						{
							ApplyTPTCRelation(measures,
								MeasureType.Current,
								rel_tp, rel_tc, false);
						}
						else
						{
							ApplyTPTCRelation(measures,
								MeasureType.Current,
								prevTPRel, prevTCRel, true);

							ApplyTPTCRelation(measures,
								MeasureType.Current,
								rel_tp, rel_tc, false);
						}

						// Power is applied directly only when both previous ratios are 1, since
						// its factor is their product.
						if (prevTCRel == 1 && prevTPRel == 1)
						{
							ApplyTPTCRelation(measures,
								MeasureType.Power,
								rel_tp, rel_tc, false);
						}
						else
						{
							ApplyTPTCRelation(measures,
								MeasureType.Power,
								prevTPRel, prevTCRel, true);

							ApplyTPTCRelation(measures,
								MeasureType.Power,
								rel_tp, rel_tc, false);
						}
					}

					// The ratios are stored for the next click, even though only the clone has
					// been changed so far.
					prevTPRel = rel_tp;
					prevTCRel = rel_tc;

					// The view swap is queued at Background priority on the current thread's
					// dispatcher, so it runs after this handler returns.
					Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
					{
						view.InvalidateViewAndUseClone(blob);
					}), DispatcherPriority.Background);
				}
			}
			catch
			{
				WriteWarning("ERROR_NotPossibleToApplyTPTCRelation");
			}
		}

		private void btnMostrarRelacaoTPTC_Checked(object sender, RoutedEventArgs e)
		{
			using (new StackedCursorOverride())
			{
				ShowTPTCSettings = true;
			}
		}

		private void btnMostrarRelacaoTPTC_Unchecked(object sender, RoutedEventArgs e)
		{
			using (new StackedCursorOverride())
			{
				ShowTPTCSettings = false;
			}
		}

		private void btnMostrarDescontinuidades_Checked(object sender, RoutedEventArgs e)
		{
			using (new StackedCursorOverride())
			{
				TableView activeTable = _avalonHandler.GetActiveDocument().Content as TableView;

				// The window's flag mirrors the table's, presumably for ribbon bindings. The table
				// is asked to show discontinuities only if they are not already shown.
				this.HasDiscontinuities = activeTable.HasDiscontinuities;

				if (!activeTable.AreDiscontinuitiesShown)
				{
					activeTable.ShowDiscontinuities();
					this.IsShowingDiscontinuities = true;
				}
			}
		}

		private void btnMostrarDescontinuidades_Unchecked(object sender, RoutedEventArgs e)
		{
			using (new StackedCursorOverride())
			{
				TableView activeTable = _avalonHandler.GetActiveDocument().Content as TableView;

				if (activeTable.AreDiscontinuitiesShown)
				{
					activeTable.HideDiscontinuities();
					this.IsShowingDiscontinuities = false;
				}
			}
		}

		private void btnPreviousDiscontinuity_Click(object sender, RoutedEventArgs e)
		{
			using (new StackedCursorOverride())
			{
				TableView view = _avalonHandler.GetActiveDocument().Content as TableView;

				// Grid rows count one extra row for every earlier discontinuity, so a
				// discontinuity's row is its Index plus its position in the list.
				// _indexOfDiscontinuity holds that offset for the last jump. For example, with
				// discontinuities at indices 10 and 25, the second sits at row 26.
				if (view.Discontinuities != null && view.Discontinuities.Count() != 0)
				{
					// With no selection the search starts from row 0.
					if (view.dataGrid.SelectedIndex < 0)
						view.dataGrid.SelectedIndex = 0;

					// Subtracting the stored offset turns the selected row back into a data index
					// before searching backwards.
					TableDiscontinuity disc = view.Discontinuities.LastOrDefault(x => x.Index < view.dataGrid.SelectedIndex - _indexOfDiscontinuity);
					_indexOfDiscontinuity = view.Discontinuities.IndexOf(disc);
					// When nothing lies earlier, the selection wraps to the last discontinuity's
					// row: its Index plus Count minus 1.
					view.dataGrid.SelectedIndex = disc != null ? disc.Index + _indexOfDiscontinuity :
						view.Discontinuities.Last().Index + view.Discontinuities.Count() - 1;
					view.dataGrid.ScrollIntoView(view.dataGrid.SelectedItem);
					view.Focus();
				}
			}
		}

		private void btnNextDiscontinuity_Click(object sender, RoutedEventArgs e)
		{
			using (new StackedCursorOverride())
			{
				TableView view = _avalonHandler.GetActiveDocument().Content as TableView;

				if (view.Discontinuities != null && view.Discontinuities.Count() != 0)
				{
					// Searches forward from the current data index. When nothing lies later, the
					// selection wraps to the first discontinuity's Index.
					TableDiscontinuity disc = view.Discontinuities.FirstOrDefault(x => x.Index > view.dataGrid.SelectedIndex - _indexOfDiscontinuity);
					_indexOfDiscontinuity = view.Discontinuities.IndexOf(disc);
					view.dataGrid.SelectedIndex = disc != null ? disc.Index + _indexOfDiscontinuity :
						view.Discontinuities.First().Index;
					view.dataGrid.ScrollIntoView(view.dataGrid.SelectedItem);
					view.dataGrid.Focus();
				}
			}
		}

		/// <summary>
		/// Swaps the main area for the reset tab and locks every other tab until the tab raises
		/// Close.
		/// </summary>
		private void btnZeramentos_Click(object sender, RoutedEventArgs e)
		{
			WriteActivity("Janela de Zeramentos Foi Inicializada");

			RemoveFilhosExcetoRibbon();

			BlocksAllTabsExcept(resetTab);

			zeramentosRibbonGroup.Visibility = Visibility.Visible;

			mainRibbon.SelectedTabItem = resetTab;

			var grid = new Grid();

			SetMainGridContent(grid);

			resetTab.InitializeTab(grid);

			// The handler is attached on every click. On close it hides the group, restores the
			// programming tab and unlocks the tabs. If a reset was attempted, it disconnects the
			// current equipment and re-enables the equipment buttons.
			resetTab.Close += (object src, EventArgs ev) =>
			{
				zeramentosRibbonGroup.Visibility = Visibility.Hidden;

				RemoveFilhosExcetoRibbon(tabProgramacao);

				DesbloquearTabs();

				if (resetTab.TriedReset)
				{
					AttemptToDisconnectCurrentEquipment();
					HabilitarBotoesGuiaEquipamento();
				}
			};
		}

		#region public properties

		/// <summary>
		/// A static flag with no change notification, so bindings are not updated when it is set.
		/// </summary>
		public static bool ContextIsLocked
		{
			get { return _contextIsLocked; }
			set
			{
				_contextIsLocked = value;
			}

		}

		internal Welcome.WelcomeScreen WelcomeScreen { get; private set; }

		[System.Reflection.Obfuscation(Feature = "renaming")]
		internal Core.Meter CurrentEquipment
		{
			get { return ConnManager.CurrentEquipment; }
			set { ConnManager.CurrentEquipment = value; }
		}

		[System.Reflection.Obfuscation(Feature = "renaming")]
		internal ObservableCollection<Core.Meter> ConnectedEquipments
		{
			get
			{
				return ConnManager.ConnectedEquipments;
			}
		}

		[System.Reflection.Obfuscation(Feature = "renaming")]
		public ThemeLoader Theme { get; set; }

		public PluginManager PluginManager => PluginManager.Default;

		public DataView.AvalonUI avHandler { get { return _avalonHandler; } }

		/// <summary>
		/// The header text follows the persisted quick-project setting, with a localized label for
		/// each state.
		/// </summary>
		public string ProjectHeader => DorroVik.Properties.Settings.Default.IsQuickProject ? Utils.StringLocalizavel("PROJETOS_ProjetoRapido") : Utils.StringLocalizavel("GROUPBOX_Projeto");

		private Action IsQuickProjectChanged { get; set; }

		[System.Reflection.Obfuscation(Feature = "renaming")]
		public bool IsQuickProject
		{
			get => DorroVik.Properties.Settings.Default.IsQuickProject;
			set
			{
				DorroVik.Properties.Settings.Default.IsQuickProject = value;

				IsQuickProjectChanged?.Invoke();
			}
		}

		#endregion

		#region Drag and Drop

		/// <summary>
		/// A drop is accepted only when it is a file list in which every file has the blob
		/// extension. Otherwise the effect is set to None and the event marked handled.
		/// </summary>
		private void MainRibbonWindow_DragOver(object sender, DragEventArgs e)
		{
			bool receiveDrop = true;

			if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
				foreach (string file in files)
				{
					FileInfo dragInfo = new FileInfo(file);

					if (dragInfo.Extension != Utils.BlobExtension)
					{
						receiveDrop = false;
						break;
					}
				}
			}
			else
			{
				receiveDrop = false;
			}
			if (!receiveDrop)
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Each dropped blob file is opened on its own, through a two-entry argument list with an
		/// empty first entry and the path second. Files with other extensions are skipped.
		/// </summary>
		public void MainRibbonWindow_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, true);
				foreach (string file in files)
				{
					FileInfo dragInfo = new FileInfo(file);

					if (dragInfo.Extension == Utils.BlobExtension)
					{
						IList<string> args = new List<string>();
						args.Add(string.Empty);
						args.Add(file);
						OpenFileFromArgs(args);
					}
				}
			}
		}

		#endregion DragAndDrop

	}
}
