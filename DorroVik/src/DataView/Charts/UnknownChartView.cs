/*
 * Hosts an externally supplied IUnknownChart in a closeable document pane and hands plotting,
 * control wiring and UI updates to it. The chart drives this view through three events: zoom
 * requests, requests for the colorable elements, and redraw requests that pull its current
 * PlotModel into this view. Slider support exists only when the chart also implements
 * IDockPaneWithSlider. GetDataSource returns null, so no SuperBlob backs this view.
 */
using AvalonDock;
using OxyPlot;
using OxyPlot.Axes;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using UIElement = System.Windows.UIElement;

namespace DorroVik.DataView.Charts
{
	public class UnknownChartView : ChartView
	{
		private IUnknownChart View;

		private ObservationType SupportedObservationTypes => ObservationType.Measures | ObservationType.Harmonics | ObservationType.Flicker | ObservationType.Waveform | ObservationType.Cycle;

		/// <summary>
		/// Loaded can fire more than once in WPF, so focus is taken only the first time.
		/// </summary>
		private bool _notLoaded = true;

		public override bool HasSlider => View is IDockPaneWithSlider;

		public UnknownChartView(IUnknownChart Chart)
		{
			View = Chart;
			View.ZoomHandler += delegate(OxyPlot.Axes.Axis axis, double ds, double de)
			{
				Zoom(axis, ds, de);
			};
			View.RetrieveColoredElementCollection += () => ColorableElements;
			View.UpdateChart += delegate
			{
				RefreshChart();
			};
			// The pane must exist before RefreshChart, which sets its Title.
			PrepareDocumentContent();
			RefreshChart();
			((FrameworkElement)DocumentContent).ToolTip = View.LocalizedName;
		}

		internal IUnknownChart GetView()
		{
			return View;
		}

		public override IDockPaneWithSlider GetSliderObject()
		{
			if (!HasSlider)
			{
				return null;
			}
			return View as IDockPaneWithSlider;
		}

		private void RefreshChart()
		{
			// The chart may hand back a new model, so this view's plot and Model are replaced and
			// the grid setting is applied again to it.
			plot = (PlotModel)View.Plot;
			Model = plot;
			SetGrid(IsGridVisible);
			((ManagedContent)DocumentContent).Title = View.LocalizedName;
		}

		private void PrepareDocumentContent()
		{
			DocumentContent documentContent = new DocumentContent();
			((ManagedContent)documentContent).Title = View.LocalizedName;
			((UIElement)documentContent).Uid = "UnknownChart";
			((FrameworkElement)documentContent).DataContext = false;
			((ManagedContent)documentContent).Icon = new BitmapImage(new Uri("../../../img/Dados/16_chart_line.png", UriKind.RelativeOrAbsolute));
			DocumentContent = documentContent;
			((ContentControl)DocumentContent).Content = this;
			((ManagedContent)DocumentContent).IsCloseable = true;
			((FrameworkElement)DocumentContent).Loaded += DocumentContent_Loaded;
			((ManagedContent)DocumentContent).Closed += DocumentContent_Closed;
			((ManagedContent)DocumentContent).IsActiveDocumentChanged += delegate(object src, EventArgs e)
			{
				DocumentContent documentContent2 = src as DocumentContent;
				// The handler fires on activation and on deactivation; IsActiveDocument tells
				// which one happened.
				if (((ManagedContent)documentContent2).IsActiveDocument)
				{
					OnSelect(this, e);
				}
				else
				{
					OnDeselect(this, e);
				}
			};
		}

		private void DocumentContent_Loaded(object sender, RoutedEventArgs e)
		{
			DocumentContent documentContent = sender as DocumentContent;
			if (_notLoaded)
			{
				((UIElement)documentContent).Focus();
				_notLoaded = false;
				// A null DataContext counts as false.
				if (!(bool)(((FrameworkElement)documentContent).DataContext ?? ((object)false)))
				{
					((FrameworkElement)documentContent).DataContext = true;
				}
			}
		}

		private void DocumentContent_Closed(object sender, EventArgs e)
		{
			OnClose(this, e);
		}

		public override void SetGrid(bool enabled)
		{
			// With no model, nothing changes, including IsGridVisible.
			if (base.Model != null)
			{
				IsGridVisible = enabled;
				if (enabled)
				{
					base.Model.Axes[0].MajorGridlineStyle = LineStyle.Dash;
					base.Model.Axes[0].MinorGridlineStyle = LineStyle.Dash;
					base.Model.Axes[1].MajorGridlineStyle = LineStyle.Dash;
					base.Model.Axes[1].MinorGridlineStyle = LineStyle.Dash;
				}
				else
				{
					// Axes[0] keeps its dashed gridlines either way; only the gridlines of Axes[1]
					// are switched on and off.
					base.Model.Axes[0].MajorGridlineStyle = LineStyle.Dash;
					base.Model.Axes[0].MinorGridlineStyle = LineStyle.Dash;
					base.Model.Axes[1].MajorGridlineStyle = LineStyle.None;
					base.Model.Axes[1].MinorGridlineStyle = LineStyle.None;
				}
				base.SetGrid(enabled);
			}
		}

		public override void ZoomTo(double factor)
		{
			ZoomAllAxes(factor);
			// CurrentZoom multiplies up, so two zooms by 2 give 4.
			CurrentZoom *= factor;
		}

		public override SuperBlob GetDataSource()
		{
			return null;
		}

		public override void FeedViewWithControls(params object[] controls)
		{
			// Controls are passed to the chart unchanged; the chart decides how to use them.
			View.SendControls(controls);
		}

		public override void UpdateUI()
		{
			View.UpdateUI();
		}
	}
}
