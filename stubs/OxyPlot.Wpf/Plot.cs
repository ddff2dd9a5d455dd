// Stand-in for OxyPlot.Wpf's Plot view: it holds a PlotModel and shows the picture that the PngExporter stand-in makes of it.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// The view of a PlotModel. The model is attached to it, so that the model's InvalidatePlot
    /// redraws it; the drawing is the PngExporter stand-in's picture of the model at the view's size.
    /// It has no mouse interaction: zooming is done through ZoomAllAxes and ResetAllAxes.
    /// </summary>
    public class Plot : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PlotModel), typeof(Plot), new FrameworkPropertyMetadata(null, OnModelChanged));

        /// <summary>The margins around the plot area, given to the model; while unset, the model keeps its own.</summary>
        public static readonly DependencyProperty PlotMarginsProperty = DependencyProperty.Register(
            "PlotMargins", typeof(Thickness), typeof(Plot), new FrameworkPropertyMetadata(new Thickness(), OnPlotMarginsChanged));

        private readonly Image _image = new Image();
        private bool _redrawPending;

        static Plot()
        {
            if (DefaultStyleKeyProperty == null) return; // WPF's inert copy (the tests under Mono) registers no property
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Plot), new FrameworkPropertyMetadata(typeof(Plot)));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.NameProperty, "PART_Grid");
            TemplateProperty.OverrideMetadata(typeof(Plot), new FrameworkPropertyMetadata(new ControlTemplate(typeof(Plot)) { VisualTree = border }));
        }

        public Plot()
        {
            Axes = new ObservableCollection<Axis>();
            SizeChanged += (s, e) => InvalidatePlot(false);
        }

        public PlotModel Model { get { return (PlotModel)GetValue(ModelProperty); } set { SetValue(ModelProperty, value); } }

        public Thickness PlotMargins { get { return (Thickness)GetValue(PlotMarginsProperty); } set { SetValue(PlotMarginsProperty, value); } }

        /// <summary>Axes declared on the view; the drawing uses the model's own axes.</summary>
        public ObservableCollection<Axis> Axes { get; private set; }

        public PlotModel ActualModel
        {
            get { return Model; }
        }

        Model IView.ActualModel
        {
            get { return Model; }
        }

        public IController ActualController
        {
            get { return null; }
        }

        public OxyRect ClientArea
        {
            get { return new OxyRect(0, 0, ActualWidth, ActualHeight); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Border border = GetTemplateChild("PART_Grid") as Border;
            if (border != null)
            {
                border.Child = _image;
            }
        }

        /// <summary>Draws the model again, once, at the next turn of the view's dispatcher.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (_redrawPending)
            {
                return;
            }
            _redrawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Redraw));
        }

        /// <summary>Redraws the model; the older name of InvalidatePlot.</summary>
        public void RefreshPlot(bool updateData)
        {
            InvalidatePlot(updateData);
        }

        /// <summary>Shows the axis from p1 to p2.</summary>
        public void Zoom(OxyPlot.Axes.Axis axis, double p1, double p2)
        {
            axis.Zoom(p1, p2);
            InvalidatePlot(false);
        }

        /// <summary>Brings the axis back to its whole range.</summary>
        public void Reset(OxyPlot.Axes.Axis axis)
        {
            axis.Reset();
            InvalidatePlot(false);
        }

        /// <summary>Zooms every axis of the model by the factor, about its middle.</summary>
        public void ZoomAllAxes(double factor)
        {
            if (Model == null)
            {
                return;
            }
            foreach (OxyPlot.Axes.Axis axis in Model.Axes)
            {
                axis.ZoomAtCenter(factor);
            }
            InvalidatePlot(false);
        }

        /// <summary>Brings every axis of the model back to its whole range.</summary>
        public void ResetAllAxes()
        {
            if (Model == null)
            {
                return;
            }
            Model.ResetAllAxes();
            InvalidatePlot(false);
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        private void Redraw()
        {
            _redrawPending = false;
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            _image.Source = Model != null && width > 0 && height > 0
                ? PngExporter.ExportToBitmap(Model, width, height, OxyColors.Undefined, 96)
                : null;
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Plot view = (Plot)d;
            IPlotModel oldModel = e.OldValue as IPlotModel;
            if (oldModel != null)
            {
                oldModel.AttachPlotView(null);
            }
            IPlotModel newModel = e.NewValue as IPlotModel;
            if (newModel != null)
            {
                newModel.AttachPlotView(view);
                view.ApplyPlotMargins();
            }
            view.InvalidatePlot(true);
        }

        private static void OnPlotMarginsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Plot view = (Plot)d;
            view.ApplyPlotMargins();
            view.InvalidatePlot(false);
        }

        private void ApplyPlotMargins()
        {
            if (Model != null && ReadLocalValue(PlotMarginsProperty) != DependencyProperty.UnsetValue)
            {
                Thickness margins = PlotMargins;
                Model.PlotMargins = new OxyThickness(margins.Left, margins.Top, margins.Right, margins.Bottom);
            }
        }
    }
}
