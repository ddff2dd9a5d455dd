/*
 * Builds a paged summary report from a DigestReportLogic. The report holds an area table, optional
 * blocks for quantities, totals and averages, and up to six line charts, placed on a LayoutVfn
 * with header, footer and watermark decorations. LoadReport creates every element and CreateReport
 * renders them; each reload for comments, hiding or Refresh runs LoadReport again on a fresh
 * layout. Each chart builder checks a Settings flag, selects an observation on the shared blob,
 * picks the header names present and reports any exception as a warning status, leaving that chart
 * out.
 */
using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.Log.Quantities;
using DorroVik.Properties;
using DorroVik.StatusServices;

using DorroVik.Themes;

using PowerReport;
using PowerReport.Elements;
using PowerReport.Layouts;
using PowerReport.Utils;

using System;
using System.Linq;
using System.Windows;

using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
	public class DigestReport : Report, IReportWithComments
	{
		/// <summary>
		/// Set by LoadReport and reused by every reload and by Refresh.
		/// </summary>
		private DigestReportLogic _logic;

		/// <summary>
		/// Read inside LoadReport, so it must be assigned before the first LoadReport call.
		/// </summary>
		private bool addFooter;

		/// <summary>
		/// The current comments element; null means comments are off, which IsCommentEnabled and
		/// GetCurrentComments both rely on.
		/// </summary>
		private FlowTextElementWithTitle comm;

		/// <summary>
		/// CreateReport receives false when viewToExport is true, while every later reload passes
		/// true.
		/// </summary>
		public DigestReport(DigestReportLogic logic, bool viewToExport = false, bool addFooter = true)
			: base()
		{
			LayoutVfn layout = new PowerReport.Layouts.LayoutVfn();
			this.addFooter = addFooter;
			this.LoadReport(logic, layout);
			this.CreateReport(!viewToExport);
		}

		private void LoadReport(DigestReportLogic logic, LayoutBase layout)
		{
			_logic = logic;
			// The three factories go to AddDecorations; each one ignores its int argument and
			// builds and initializes a new element on every call.
			Func<int, ReportElement> func = (int i) =>
			{
				ImageTextHeaderElement textHeaderElement5 = new ImageTextHeaderElement(Utils.StringLocalizavel("REPORT_TabelaResumo"), new System.Windows.Thickness(0.0, 0.0, 0.0, 2.0), 35, PowerReportUtils.HeaderLeftImage(), PowerReportUtils.HeaderRightImage());
				((ReportElement)textHeaderElement5).InitializeElement();
				return textHeaderElement5;
			};
			Func<int, ReportElement> func2 = (int i) =>
			{
				// DateTime.Now is read each time the factory runs, so the time shown is when that
				// element is built, not when the report was constructed.
				TextHeaderElement textHeaderElement = new TextHeaderElement(_logic.IsXMLImportation ? Utils.StringLocalizavel("REPORT_GeradoPorXML") : Utils.StringLocalizavel("REPORT_GeradoPor"), System.DateTime.Now.ToString());
				((ReportElement)textHeaderElement).InitializeElement();
				return textHeaderElement;
			};
			Func<int, ReportElement> func3 = (int i) =>
			{
				EmptyElement watermarkElement = new EmptyElement
				{
					Content = PowerReportUtils.ReportWatermark(),
					MaxWidth = 500.0,
					MaxHeight = 350.0
				};
				((ReportElement)watermarkElement).InitializeElement();
				return watermarkElement;
			};



			TableElement tableElement = new TableElement();
			tableElement.ShowHeaders = false;
			tableElement.ShowRowHeaders = true;
			// Formatting applies to the current selection, so each SelectCells call must come
			// before its FormatSelection.
			tableElement.SetDataTable(logic.AreaInfo);
			tableElement.SelectCells(TableSelectionMode.Row, System.Array.Empty<int>());
			tableElement.FormatSelection(TableCellFormat.Left);
			tableElement.SelectCells(TableSelectionMode.AllRows, System.Array.Empty<int>());
			tableElement.FormatSelection(TableCellFormat.ColumnRow(200, null));
			tableElement.InitializeElement();


			EmptyElement emptyElement = new EmptyElement
			{
				Margin = new System.Windows.Thickness(5.0)
			};
			emptyElement.InitializeElement();
			EmptyElementWithTitle emptyElementWithTitle = null;
			EmptyElementWithTitle emptyElementWithTitle2 = null;
			ItemsControlElement itemsControlElement = null;
			ItemsControlElement itemsControlElement2 = null;
			// When a collection is empty, its title and items variables stay null and are still
			// placed in the array given to LayElements.
			if (logic.Quantities.Count > 0)
			{
				emptyElementWithTitle = new EmptyElementWithTitle(Utils.StringLocalizavel("REPORT_MaxMinMedias"), 10.0, System.Windows.HorizontalAlignment.Center);
				((ReportElement)emptyElementWithTitle).InitializeElement();
				itemsControlElement = new ItemsControlElement(double.PositiveInfinity);
				itemsControlElement.SetDataSource(logic.Quantities, System.Windows.Application.Current.Resources["DigestReportItemTemplate"] as System.Windows.DataTemplate);
				itemsControlElement.SetItemsPanel(ItemsControlLayout.Vertical);
				itemsControlElement.InitializeElement();

			}
			FlowTextElementWithTitle flowTextElementWithTitle = null;
			if (logic.Totals.Count > 0)
			{
				emptyElementWithTitle2 = new EmptyElementWithTitle(Utils.StringLocalizavel("REPORT_ResumoTotais"), 10.0, System.Windows.HorizontalAlignment.Center);
				((ReportElement)emptyElementWithTitle2).InitializeElement();
				itemsControlElement2 = new ItemsControlElement(double.PositiveInfinity);
				itemsControlElement2.SetDataSource(logic.Totals, System.Windows.Application.Current.Resources["DigestReportTotalsTemplate"] as System.Windows.DataTemplate);
				itemsControlElement2.SetItemsPanel(ItemsControlLayout.Auto);
				((ReportElement)itemsControlElement2).InitializeElement();

				// The note under the totals depends on whether the energies are accumulated or
				// taken record by record.
				string resumo_text = logic.AreEnergiesAccumulated ? Utils.StringLocalizavel("REPORT_PotenciaEnergiaRelatorioResumo") : Utils.StringLocalizavel("REPORT_PotenciaEnergiaRelatorioResumoRegistroARegistro");
				flowTextElementWithTitle = new FlowTextElementWithTitle(null, resumo_text, System.Windows.HorizontalAlignment.Center, double.PositiveInfinity);
				((ReportElement)flowTextElementWithTitle).InitializeElement();
			}
			EmptyElementWithTitle emptyElementWithTitle3 = null;
			ItemsControlElement itemsControlElement3 = null;
			EmptyElement emptyElement2 = new EmptyElement
			{
				Margin = new System.Windows.Thickness(5.0)
			};
			((ReportElement)emptyElement2).InitializeElement();

			if (logic.Averages.Count > 0)
			{
				emptyElementWithTitle3 = new EmptyElementWithTitle(Utils.StringLocalizavel("REPORT_Resultado"), 15.0, System.Windows.HorizontalAlignment.Center);
				((ReportElement)emptyElementWithTitle3).InitializeElement();
				itemsControlElement3 = new ItemsControlElement(double.PositiveInfinity);
				itemsControlElement3.SetDataSource(logic.Averages, System.Windows.Application.Current.Resources["DigestReportTotalsTemplate"] as System.Windows.DataTemplate);
				itemsControlElement3.SetItemsPanel(ItemsControlLayout.Auto);
				((ReportElement)itemsControlElement3).InitializeElement();

			}
			FlowTextElementWithTitle flowTextElementWithTitle2 = null;
			// An optional note is shown when ShowAsteriskNote is set.
			if (logic.ShowAsteriskNote)
			{
				flowTextElementWithTitle2 = new FlowTextElementWithTitle(null, Utils.StringLocalizavel("REPORT_ValoresCalculadosAPartirDeMedicoesInstantaneas"), System.Windows.HorizontalAlignment.Center, double.PositiveInfinity);
				((ReportElement)flowTextElementWithTitle2).InitializeElement();
			}
			EmptyElement emptyElement3 = new EmptyElement
			{
				Margin = new System.Windows.Thickness(5.0)
			};
			((ReportElement)emptyElement3).InitializeElement();
			EmptyElementWithTitle emptyElementWithTitle4 = new EmptyElementWithTitle("", 10.0, System.Windows.HorizontalAlignment.Center);
			// Every chart builder calls Select on the shared blob, so the blob's current
			// observation after LoadReport depends on the last builder that selected one. The THD
			// builder can leave it on Harmonics.
			LineChartView lineChartView = CreateVoltageChart();
			if (lineChartView != null)
			{
				emptyElementWithTitle4.Title = Utils.StringLocalizavel("BUTTON_CriarGraficoLinhasTabela");
				emptyElementWithTitle4.ElementContent = lineChartView;
				((System.Windows.Controls.Control)emptyElementWithTitle4).VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
				((ReportElement)emptyElementWithTitle4).InitializeElement();
			}
			LineChartView lineChartView2 = CreatePowerFactorChart();
			// Each chart container is always created, but it gets a title, content and
			// InitializeElement only when its builder returns a chart.
			EmptyElementWithTitle emptyElementWithTitle8 = new EmptyElementWithTitle("", 10.0, System.Windows.HorizontalAlignment.Center);
			if (lineChartView2 != null)
			{
				emptyElementWithTitle8.Title = Utils.StringLocalizavel("BUTTON_CriarGraficoFatorPotencia");
				emptyElementWithTitle8.ElementContent = lineChartView2;
				((System.Windows.Controls.Control)emptyElementWithTitle8).VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
				((ReportElement)emptyElementWithTitle8).InitializeElement();

			}
			LineChartView lineChartView3 = CreatePowerChart();
			EmptyElementWithTitle emptyElementWithTitle13 = new EmptyElementWithTitle("", 10.0, System.Windows.HorizontalAlignment.Center);
			if (lineChartView3 != null)
			{
				emptyElementWithTitle13.Title = Utils.StringLocalizavel("GRANDEZA_PotenciaAtiva");
				emptyElementWithTitle13.ElementContent = lineChartView3;
				((System.Windows.FrameworkElement)emptyElementWithTitle13).VerticalAlignment = System.Windows.VerticalAlignment.Top;
				((ReportElement)emptyElementWithTitle13).InitializeElement();
			}
			LineChartView lineChartView4 = CreateEnergyChart();
			EmptyElementWithTitle emptyElementWithTitle17 = new EmptyElementWithTitle("", 10.0, System.Windows.HorizontalAlignment.Center);
			if (lineChartView4 != null)
			{
				emptyElementWithTitle17.Title = Utils.StringLocalizavel("GRANDEZA_Energia");
				emptyElementWithTitle17.ElementContent = lineChartView4;
				((System.Windows.FrameworkElement)emptyElementWithTitle17).VerticalAlignment = System.Windows.VerticalAlignment.Top;
				((ReportElement)emptyElementWithTitle17).InitializeElement();
			}
			LineChartView lineChartView5 = CreateDemandChart();
			EmptyElementWithTitle emptyElementWithTitle21 = new EmptyElementWithTitle("", 10.0, System.Windows.HorizontalAlignment.Center);
			if (lineChartView5 != null)
			{
				emptyElementWithTitle21.Title = Utils.StringLocalizavel("INSTANTANEAS_Demanda");
				emptyElementWithTitle21.ElementContent = lineChartView5;
				((System.Windows.FrameworkElement)emptyElementWithTitle21).VerticalAlignment = System.Windows.VerticalAlignment.Top;
				((ReportElement)emptyElementWithTitle21).InitializeElement();
			}
			LineChartView lineChartView6 = CreateTHDChart();
			EmptyElementWithTitle emptyElementWithTitle25 = new EmptyElementWithTitle("", 10.0, System.Windows.HorizontalAlignment.Center);
			if (lineChartView6 != null)
			{
				emptyElementWithTitle25.Title = Utils.StringLocalizavel("INSTANTANEAS_THD");
				emptyElementWithTitle25.ElementContent = lineChartView6;
				((System.Windows.FrameworkElement)emptyElementWithTitle25).VerticalAlignment = System.Windows.VerticalAlignment.Top;
				((ReportElement)emptyElementWithTitle25).InitializeElement();
			}
			// The array order sets the order on the page; the asterisk note comes right after the
			// quantities block, before the totals.
			layout.LayElements(new ReportElement[18]
			{
				emptyElement, tableElement, emptyElementWithTitle, itemsControlElement, flowTextElementWithTitle2, emptyElementWithTitle2, itemsControlElement2, flowTextElementWithTitle, emptyElement2, emptyElementWithTitle3,
				itemsControlElement3, emptyElement3, emptyElementWithTitle4, emptyElementWithTitle8, emptyElementWithTitle13, emptyElementWithTitle17, emptyElementWithTitle21, emptyElementWithTitle25
			});
			// InitializeReport uses the default page size, orientation and margins and receives
			// the one layout built above.
			InitializeReport(PowerReportUtils.DefaultPageSize, PowerReportUtils.DefaultPageOrientation, PowerReportUtils.DefaultPageMargins, new LayoutBase[1]
			{
				layout
			});
			if (addFooter)
			{
				// The doubled braces survive string.Format as literal {0} and {1}. If the two
				// localized words were "Page" and "of", the pattern would be "Page {0} of {1}".
				AddDecorations(func, func2, string.Format("{0} {{0}} {1} {{1}}", Utils.StringLocalizavel("REPORT_Pagina"), Utils.StringLocalizavel("REPORT_PreposicaoDe")), func3);
			}
			else
			{
				// Without a footer, the generated-by factory and the page pattern are both passed
				// as null.
				AddDecorations(func, null, null, func3);
			}
			WatermarkOpacity = PowerReportUtils.DefaultWatermarkOpacity;
		}

		/// <summary>
		/// Returns null when the setting is off, when there is no harmonics observation, or when
		/// the first harmonics observation has no THDVaAvg header. The phase b and c names are used
		/// whenever THDVaAvg is found.
		/// </summary>
		private LineChartView CreateTHDChart()
		{
			LineChartView lineChartView = null;
			try
			{
				if (!Settings.Default.ShowTHDChartsOnDigestReport)
				{
					return lineChartView;
				}
				string[] array = null;
				if (_logic.blob.Observations.Any((ObservationBase x) => x.ObservationType == ObservationType.Harmonics))
				{
					// Select is called only after a harmonics observation is known to exist.
					_logic.blob.Select(ObservationType.Harmonics);
					if (_logic.blob.Observations.First((ObservationBase x) => x.ObservationType == ObservationType.Harmonics).Headers.Any((DorroVik.Log.Header x) => x.Name == "THDVaAvg"))
					{
						array = new string[3]
						{
							"THDVaAvg",
							"THDVbAvg",
							"THDVcAvg"
						};
					}
				}
				if (array != null && array.Any())
				{
					lineChartView = CreateChart(array);
				}
			}
			catch (Exception warning)
			{
				// Any failure becomes a warning status and the method returns null, so the report
				// is still built without this chart.
				StatusHandler.Default.Status = new WarningStatus
				{
					Title = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados"),
					InnerException = warning,
					Description = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados")
				};
			}
			return lineChartView;
		}

		/// <summary>
		/// Charts a single Pdl series from the measures observation when that header exists, and
		/// otherwise returns null.
		/// </summary>
		private LineChartView CreateDemandChart()
		{
			LineChartView lineChartView = null;
			try
			{
				if (!Settings.Default.ShowEnergyAndDemandChartsOnDigestReport)
				{
					return lineChartView;
				}
				string text = string.Empty;
				_logic.blob.Select(ObservationType.Measures);
				if (_logic.blob.GetCurrentObservation().Headers.Any((DorroVik.Log.Header x) => x.Name == "Pdl"))
				{
					text = "Pdl";
				}
				if (text != string.Empty)
				{
					lineChartView = CreateChart(new string[1]
					{
						text
					});
				}
			}
			catch (Exception warning)
			{
				StatusHandler.Default.Status = new WarningStatus
				{
					Title = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados"),
					InnerException = warning,
					Description = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados")
				};
			}
			return lineChartView;
		}

		private LineChartView CreateEnergyChart()
		{
			LineChartView lineChartView = null;
			try
			{
				if (!Settings.Default.ShowEnergyAndDemandChartsOnDigestReport)
				{
					return lineChartView;
				}
				// Each slot is filled only when its header exists in the measures observation, so
				// a missing header leaves a null entry in the array passed to CreateChart.
				string[] array = new string[2];
				_logic.blob.Select(ObservationType.Measures);
				if (_logic.blob.GetCurrentObservation().Headers.Any((DorroVik.Log.Header x) => x.Name == "Phfwd"))
				{
					array[0] = "Phfwd";
				}
				if (_logic.blob.GetCurrentObservation().Headers.Any((DorroVik.Log.Header x) => x.Name == "Phrev"))
				{
					array[1] = "Phrev";
				}
				if (array != null)
				{
					lineChartView = CreateChart(array);
				}
			}
			catch (Exception warning)
			{
				StatusHandler.Default.Status = new WarningStatus
				{
					Title = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados"),
					InnerException = warning,
					Description = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados")
				};
			}
			return lineChartView;
		}

		/// <summary>
		/// Only PanAvg is checked; when it exists, all three per-phase average names are charted
		/// together.
		/// </summary>
		private LineChartView CreatePowerChart()
		{
			LineChartView lineChartView = null;
			try
			{
				if (!Settings.Default.ShowPowerChartsOnDigestReport)
				{
					return lineChartView;
				}
				string[] array = null;
				_logic.blob.Select(ObservationType.Measures);
				if (_logic.blob.GetCurrentObservation().Headers.Any((DorroVik.Log.Header x) => x.Name == "PanAvg"))
				{
					array = new string[3]
					{
						"PanAvg",
						"PbnAvg",
						"PcnAvg"
					};
				}
				if (array != null)
				{
					lineChartView = CreateChart(array);
				}
			}
			catch (Exception warning)
			{
				StatusHandler.Default.Status = new WarningStatus
				{
					Title = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados"),
					InnerException = warning,
					Description = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados")
				};
			}
			return lineChartView;
		}

		/// <summary>
		/// Charts the line-to-line voltage names when the SysConn product header's data text
		/// contains "Delta", and the phase-to-neutral names otherwise. Wye is the default when that
		/// header is missing.
		/// </summary>
		private LineChartView CreateVoltageChart()
		{
			LineChartView lineChartView = null;
			try
			{
				if (!Settings.Default.ShowVoltageChartsOnDigestReport)
				{
					return lineChartView;
				}
				_logic.blob.Select(ObservationType.Measures);
				ConnectionType connectionType = ConnectionType.Wye;
				DorroVik.Log.ProductHeaderData productAreaHeader = _logic.blob.GetProductAreaHeader(ProductHeaderType.SysConn);
				if (productAreaHeader != null)
				{
					connectionType = productAreaHeader.Data.ToString().Contains("Delta") ? ConnectionType.Delta : ConnectionType.Wye;
				}
				string[] array;
				// The Avg-prefixed names are preferred when the first of them exists, and the
				// plain names are used otherwise. For example, Delta data with AvgUab present
				// charts AvgUab, AvgUbc and AvgUca.
				if (_logic.blob.GetCurrentObservation().Headers.Any((DorroVik.Log.Header x) => x.Name == "AvgVaN"))
				{
					array = new string[3]
					{
						"AvgVaN",
						"AvgVbN",
						"AvgVcN"
					};
				}
				else
				{
					array = new string[3]
					{
						"Van",
						"Vbn",
						"Vcn"
					};
				}
				string[] headers;
				if (_logic.blob.GetCurrentObservation().Headers.Any((DorroVik.Log.Header x) => x.Name == "AvgUab"))
				{
					headers = new string[3]
					{
						"AvgUab",
						"AvgUbc",
						"AvgUca"
					};
				}
				else
				{
					headers = new string[3]
					{
						"Uab",
						"Ubc",
						"Uca"
					};
				}
				return CreateChart((connectionType == ConnectionType.Delta) ? headers : array);
			}
			catch (Exception warning)
			{
				StatusHandler.Default.Status = new WarningStatus
				{
					Title = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados"),
					InnerException = warning,
					Description = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados")
				};
			}
			return lineChartView;
		}

		/// <summary>
		/// The setting for power charts also controls this chart, which uses PFChartView on the
		/// shared blob instead of CreateChart.
		/// </summary>
		private LineChartView CreatePowerFactorChart()
		{
			LineChartView lineChartView = null;
			try
			{
				if (!Settings.Default.ShowPowerChartsOnDigestReport)
				{
					return lineChartView;
				}
				string[] array = new string[3];
				_logic.blob.Select(ObservationType.Measures);
				// Prefers the averaged power factor names when AvgPFa exists, and falls back to
				// the plain per-phase names otherwise.
				if (_logic.blob.GetCurrentObservation().Headers.Any((DorroVik.Log.Header x) => x.Name == "AvgPFa"))
				{
					array = new string[3]
					{
						"AvgPFa",
						"AvgPFb",
						"AvgPFc"
					};
				}
				else
				{
					array = new string[3]
					{
						"PFa",
						"PFb",
						"PFc"
					};
				}
				// PFChartView is returned as a LineChartView and gets the same 350 height as
				// charts built by CreateChart.
				PFChartView pfChartView = new PFChartView(_logic.blob)
				{
					Height = 350.0
				};
				pfChartView.PlotSeries(array);
				return pfChartView;
			}
			catch (Exception warning)
			{
				StatusHandler.Default.Status = new WarningStatus
				{
					Title = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados"),
					InnerException = warning,
					Description = (LocalizedString)Utils.StringLocalizavel("WARNING_GraficoDados")
				};
			}
			return lineChartView;
		}

		/// <summary>
		/// Every standard chart built here shares the blob, a fixed height of 350 and the same two
		/// flags.
		/// </summary>
		private LineChartView CreateChart(string[] headers)
		{
			return new LineChartView(_logic.blob, headers, false, false)
			{
				Height = 350.0
			};
		}

		/// <summary>
		/// Rebuilds the whole layout and then places a new comments element. Setting 0 inserts it
		/// at position 2 of the layout and setting 1 appends it at the end. Any other value creates
		/// the element without placing it, yet IsCommentEnabled still becomes true.
		/// </summary>
		public void ReloadWithComments(string comments)
		{
			ReloadLayout(delegate (LayoutBase layout)
			{
				comm = new FlowTextElementWithTitle(Utils.StringLocalizavel("REPORT_Comentarios"), comments, System.Windows.HorizontalAlignment.Left, double.PositiveInfinity);
				((ReportElement)comm).InitializeElement();
				if (Aneel.Default.SummaryCommentsPositioning == 0)
				{
					layout.InsertElement(comm, 2);
				}
				else if (Aneel.Default.SummaryCommentsPositioning == 1)
				{
					layout.LayElement(comm);
				}
			});
		}

		/// <summary>
		/// comm is cleared before the rebuild, so the new layout has no comments and
		/// IsCommentEnabled turns false.
		/// </summary>
		public void HideComments()
		{
			comm = null;
			ReloadLayout();
		}

		public string GetCurrentComments()
		{
			return comm == null ? string.Empty : comm.Text;
		}

		public bool IsCommentEnabled
		{
			get
			{
				return comm != null;
			}
		}

		/// <summary>
		/// _logic.Refresh runs before the rebuild, so LoadReport reads the refreshed data.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			_logic.Refresh();
			if (IsCommentEnabled)
			{
				// The current text is read before ReloadWithComments replaces comm, which keeps
				// the user's comments across a refresh.
				ReloadWithComments(GetCurrentComments());
			}
			else
			{
				ReloadLayout();
			}
		}

		/// <summary>
		/// Builds a new LayoutVfn and recreates every element, charts included. The optional action
		/// runs after LoadReport but before CreateReport, which is how a comment element gets
		/// added.
		/// </summary>
		private void ReloadLayout(Action<LayoutBase> action = null)
		{
			LayoutVfn layoutVfn = new PowerReport.Layouts.LayoutVfn();
			LoadReport(_logic, layoutVfn);
			if (action != null)
			{
				action(layoutVfn);
			}
			CreateReport(true);
		}
	}
}
