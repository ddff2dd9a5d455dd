/*
 * Provides the shared base for dockable OxyPlot charts. Subclasses supply the data source, the
 * controls and the UI refresh, while the base keeps view state such as the grid flag, zoom, axis
 * bounds and chart type, plus the collection of recolourable series and annotations. Grid, zoom
 * and fit operations act on the bound Model, and SetGrid rebinds the stored plot so the control
 * redraws. Static GetHeaderUnit overloads turn measurement units and phases into localized titles.
 * ColoredElement pairs a plot element with a colour and a refresh callback, and
 * ColoredElementCollection keeps elements of one runtime type next to each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorroVik.Log;
using DorroVik.Param;
using System.Windows;
using System.Windows.Media;
using AvalonDock;
using OxyPlot;
using OxyPlot.Wpf;
using DorroVik.Properties;
using DorroVik.Data;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Controls;
using  System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using OxyPlot.Series;
using System.Security.Policy;
using OxyPlot.Annotations;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace DorroVik.DataView.Charts
{
    /// <summary>
    /// Abstract base for every chart view. It is itself the WPF Plot control, so Model, ActualWidth
    /// and the OxyPlot axis extension methods used below all act on this instance.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public abstract class ChartView : OxyPlot.Wpf.Plot, IAvalonView, IDisposable, IComposedChartView
    {
        public const string DefaultName = "New Area";
        public event EventHandler Selected;
        public event EventHandler Deselected;
        /// <summary>
        /// Hides FrameworkElement.Loaded. Handlers attached through a ChartView reference run only
        /// when OnLoad is called, not on the WPF routed Loaded event, while handlers attached
        /// through a base-type reference still get the routed event.
        /// </summary>
        public new event RoutedEventHandler Loaded;
        public event EventHandler Closed;
        /// <summary>
        /// Holds the PlotModel built for this view, while Model is what the control currently
        /// shows. SetGrid and ExportToPNG read from plot rather than from Model.
        /// </summary>
        public PlotModel plot { get; set; }

        public abstract void FeedViewWithControls(params object[] controls);

        public abstract void UpdateUI();

        public DocumentContent DocumentContent { get; set; }
        public bool IsGridVisible { get; set; }
        public double CurrentZoom { get; set; }
        public double? X1 { get; set; }
        public double? X2 { get; set; }
        public double? Y1 { get; set; }
        public double? Y2 { get; set; }
        public ChartType ChartType { get; set; }

        public virtual bool HasMultipleObservation => false;
        /// <summary>
        /// Returns null rather than an empty sequence unless overridden, so callers must check for
        /// null.
        /// </summary>
        public virtual IEnumerable<ObservationType> DependenciesObservation => null;
        public ColoredElementCollection ColorableElements { get; set; }

        public ChartView()
        {
            // Created here so subclasses can add colour entries straight away; the public setter
            // can still replace it.
            ColorableElements = new ColoredElementCollection();
        }

        /// <summary>
        /// A view has a slider exactly when its concrete type implements IDockPaneWithSlider.
        /// GetSliderObject returns the same instance cast to that interface, or null.
        /// </summary>
        public virtual bool HasSlider => this is IDockPaneWithSlider;

        public virtual IDockPaneWithSlider GetSliderObject() => HasSlider ? this as IDockPaneWithSlider : null;

        public abstract SuperBlob GetDataSource();

        public virtual void SetGrid(bool enabled)
        {
            IsGridVisible = enabled;
            // Setting Model to null first makes the next assignment a real change of the
            // dependency property, so the control reattaches the same plot instance and redraws
            // it. Assigning plot when it is already the Model would not count as a change.
            Model = null;
            Model = plot;
        }

        public virtual void ZoomTo(double factor)
        {
            // CurrentZoom stores the factor passed in, not a product of earlier calls.
            this.ZoomAllAxes(factor);
            CurrentZoom = factor;
        }

        public virtual void AutoFit()
        {
            // With no model bound, the method does nothing.
            if (Model != null)
            {
                // An axis whose absolute range is empty or inverted has its minimum pulled to one
                // unit below its maximum before the reset. For example, min 5 and max 5 become 4
                // to 5.
                foreach (var axis in Model.Axes)
                    if (axis.AbsoluteMinimum >= axis.AbsoluteMaximum)
                        axis.AbsoluteMinimum = axis.AbsoluteMaximum - 1d;
                this.ResetAllAxes();
            }
        }

        /// <summary>
        /// Keeps elements whose ColorableElement has the same runtime type grouped together. For
        /// example, appending L3 to [L1, L2, A1] first gives [L1, L2, A1, L3]; the scan matches L1
        /// and L2, then A1 differs, so Move(3, 2) yields [L1, L2, L3, A1].
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public class ColoredElementCollection : ObservableCollection<ColoredElement>
        {
            protected override void InsertItem(int index, ColoredElement item)
            {
                base.InsertItem(index, item);

                //Impede de sair do range de linhas e areas
                bool found = false;
                // The new item itself counts as a match, so found is set at the latest when the
                // scan reaches index. If no element of another type follows a match, the item
                // stays where it was inserted. Types are compared exactly, so a subclass counts as
                // a different type.
                for (int i = 0; i < this.Count; i++)
                {
                    if (item.ColorableElement.GetType() == this[i].ColorableElement.GetType())
                        found = true;
                    else if (found)
                    {
                        // Move raises a second CollectionChanged notification after the Add. The
                        // return stops the scan because the indices have shifted.
                        Move(index, i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Renders the stored plot, not Model, at the control's current pixel size on a white
        /// background. The last four characters of the name become .png, so chart.jpg becomes
        /// chart.png. The name must have at least four characters, or Substring throws.
        /// </summary>
        public void ExportToPNG(string FileName)
        {
            PngExporter.Export(plot, FileName.Substring(0, FileName.Length - 4) + ".png", (int)ActualWidth, (int)ActualHeight, OxyColor.FromRgb(255, 255, 255));
        }

        /// <summary>
        /// Rewrites the image at fileName with a centred watermark. The original is drawn into a
        /// new 32-bit ARGB bitmap of the same size, the resource watermark is blended over it, and
        /// the result replaces the file as PNG.
        /// </summary>
        private void WaterMark(string fileName)
        {
            Bitmap originalBmp = new Bitmap(fileName);
            BitmapImage watermarkBitmapImage = new BitmapImage(new Uri(@"img\theme\watermark.png", UriKind.Relative));
            Bitmap watermarkBmp = new Bitmap(originalBmp.Width, originalBmp.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Graphics graphics = Graphics.FromImage(watermarkBmp);
            graphics.CompositingMode = CompositingMode.SourceOver;
            Bitmap watermarkBmp2 = ResourceImage.watermark;
            graphics.DrawImage(originalBmp, 0, 0);
            // Centring uses integer halves: an 800×600 image with a 200×100 watermark places it at
            // (300, 250).
            graphics.DrawImage(watermarkBmp2, (int)(originalBmp.Width / 2) - (int)(watermarkBmp2.Width / 2), (int)(originalBmp.Height / 2) - (int)(watermarkBmp2.Height / 2));
            // A GDI+ Bitmap loaded from a file keeps that file locked until disposed, so it is
            // released before the delete and save on the same path.
            originalBmp.Dispose();
            File.Delete(fileName);
            watermarkBmp.Save(fileName, ImageFormat.Png);
        }

        /// <summary>
        /// Converts a WPF BitmapImage to a GDI+ Bitmap by encoding it as BMP into memory. The outer
        /// Bitmap copies the pixels, so the result stays usable after the using block disposes the
        /// stream that the inner Bitmap reads from.
        /// </summary>
        private Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                return new Bitmap(new Bitmap(outStream));
            }
        }

        /// <summary>
        /// Builds a localized header for a quantity unit, adding the bracketed symbol only when
        /// includeUnit is true. Time and cycle headers never get a symbol, and ID_QU_NONE gives an
        /// empty string. Power units switch to demand wording when crit is Criterion.Demand; for
        /// example, ID_QU_WATTS with Demand and true gives the INSTANTANEAS_DemandaAtiva text plus
        /// " [W]".
        /// </summary>
        public static string GetHeaderUnit(tagquantityunits quantity, Criterion crit, bool includeUnit)
        {
            switch (quantity)
            {
                case tagquantityunits.ID_QU_NONE:
                    return string.Empty;
                case tagquantityunits.ID_QU_SECONDS:
                case tagquantityunits.ID_QU_TIMESTAMP:
                    return Utils.StringLocalizavel("UNIDADE_Tempo");
                case tagquantityunits.ID_QU_CYCLES:
                    return Utils.StringLocalizavel("UNIDADE_Ciclos");
                case tagquantityunits.ID_QU_VOLTS:
                    return Utils.StringLocalizavel("UNIDADE_Volts") + (includeUnit ? " [V]" : string.Empty);
                case tagquantityunits.ID_QU_AMPS:
                    return Utils.StringLocalizavel("UNIDADE_Amperes") + (includeUnit ? " [A]" : string.Empty);
                case tagquantityunits.ID_QU_VA:
                    if (crit == Criterion.Demand)
                        return Utils.StringLocalizavel("INSTANTANEAS_DemandaAparente") + (includeUnit ? " [VA]" : string.Empty);
                    else
                        return Utils.StringLocalizavel("UNIDADE_PotenciaAparente") + (includeUnit ? " [VA]" : string.Empty);
                case tagquantityunits.ID_QU_WATTS:
                    if (crit == Criterion.Demand)
                        return Utils.StringLocalizavel("INSTANTANEAS_DemandaAtiva") + (includeUnit ? " [W]" : string.Empty);
                    else
                        return Utils.StringLocalizavel("UNIDADE_Watts") + (includeUnit ? " [W]" : string.Empty);
                case tagquantityunits.ID_QU_VARS:
                    if (crit == Criterion.Demand)
                        return Utils.StringLocalizavel("INSTANTANEAS_DemandaReativa") + (includeUnit ? " [VAr]" : string.Empty);
                    else
                        return Utils.StringLocalizavel("UNIDADE_PotenciaReativa") + (includeUnit ? " [VAr]" : string.Empty);
                case tagquantityunits.ID_QU_HERTZ:
                    return Utils.StringLocalizavel("UNIDADE_Hertz") + (includeUnit ? " [Hz]" : string.Empty);
                case tagquantityunits.ID_QU_CELCIUS:
                    return Utils.StringLocalizavel("UNIDADE_Celsius") + (includeUnit ? " [°C]" : string.Empty);
                case tagquantityunits.ID_QU_DEGREES:
                    return Utils.StringLocalizavel("UNIDADE_Angulo") + (includeUnit ? " [°]" : string.Empty);
                case tagquantityunits.ID_QU_PERCENT:
                    return Utils.StringLocalizavel("UNIDADE_PerCent") + (includeUnit ? " [%]" : string.Empty);
                case tagquantityunits.ID_QU_PERUNIT:
                    return Utils.StringLocalizavel("UNIDADE_PerUnit") + (includeUnit ? " [p.u.]" : string.Empty);
                case tagquantityunits.ID_QU_VARHOURS:
                    // Energy symbols use kilo units, unlike the base-unit power symbols above.
                    return Utils.StringLocalizavel("UNIDADE_EnergiaReativa") + (includeUnit ? " [kVArh]" : string.Empty);
                case tagquantityunits.ID_QU_WATTHOURS:
                    return Utils.StringLocalizavel("UNIDADE_EnergiaAtiva") + (includeUnit ? " [kWh]" : string.Empty);
                case tagquantityunits.ID_QU_VAHOURS:
                    return Utils.StringLocalizavel("UNIDADE_EnergiaAparente") + (includeUnit ? " [kVAh]" : string.Empty);
                // Unlisted units write a console message and return an empty header instead of
                // throwing.
                default:
                    Console.WriteLine("Quantity not found.");
                    return string.Empty;
            }
        }
        /// <summary>
        /// The shorter overloads default crit to Criterion.Unit and includeUnit to false, so only
        /// the full overload gives demand wording together with a symbol.
        /// </summary>
        public static string GetHeaderUnit(tagquantityunits quantity, Criterion crit) => GetHeaderUnit(quantity, crit, false);
        public static string GetHeaderUnit(tagquantityunits quantity, bool includeUnit) => GetHeaderUnit(quantity, Criterion.Unit, includeUnit);
        public static string GetHeaderUnit(tagquantityunits quantity) => GetHeaderUnit(quantity, Criterion.Unit);

        /// <summary>
        /// These forwarders let code holding the view raise its events with the original sender.
        /// Each does nothing when no handler is attached.
        /// </summary>
        internal void OnSelect(object sender, EventArgs e) => Selected?.Invoke(sender, e);
        internal void OnDeselect(object sender, EventArgs e) => Deselected?.Invoke(sender, e);
        internal void OnLoad(object sender, RoutedEventArgs e) => Loaded?.Invoke(sender, e);
        internal void OnClose(object sender, EventArgs e) => Closed?.Invoke(sender, e);
        public virtual string GetPathName() => DefaultName;
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the instance itself, so callers holding it through an interface get the
        /// ChartView type.
        /// </summary>
        public ChartView AsChartView()
        {
            return this;
        }

        /// <summary>
        /// Names a harmonic series by quantity and phase. Voltage and current on phases AN, BN and
        /// CN get phase-specific titles, and every other phase or quantity gets the UNITS_Outros
        /// text.
        /// </summary>
        internal static string GetHeaderUnit(tagquantitymeasured meas, tagphase pha)
        {
            if (meas == tagquantitymeasured.ID_QM_VOLTAGE)
            {
                switch (pha)
                {
                    case tagphase.ID_PHASE_AN:
                        return Utils.StringLocalizavel("HARM_TensaoFaseA");
                    case tagphase.ID_PHASE_BN:
                        return Utils.StringLocalizavel("HARM_TensaoFaseB");
                    case tagphase.ID_PHASE_CN:
                        return Utils.StringLocalizavel("HARM_TensaoFaseC");
                    default:
                        return Utils.StringLocalizavel("UNITS_Outros");
                }
            } else if (meas == tagquantitymeasured.ID_QM_CURRENT)
            {
                switch (pha)
                {
                    case tagphase.ID_PHASE_AN:
                        return Utils.StringLocalizavel("HARM_CorrenteFaseA");
                    case tagphase.ID_PHASE_BN:
                        return Utils.StringLocalizavel("HARM_CorrenteFaseB");
                    case tagphase.ID_PHASE_CN:
                        return Utils.StringLocalizavel("HARM_CorrenteFaseC");
                    default:
                        return Utils.StringLocalizavel("UNITS_Outros");
                }
            }
            return Utils.StringLocalizavel("UNITS_Outros");
        }
    }

    /// <summary>
    /// Pairs a display header with a value of any enum type.
    /// </summary>
    public class PreferencesSource
    {
        public string Header { get; set; }
        public Enum Type { get; set; }

        public PreferencesSource(string header, Enum type)
        {
            Header = header;
            Type = type;
        }
    }

    /// <summary>
    /// Named list types with no members of their own.
    /// </summary>
    public class ValidChartTypes : List<ChartType>
    {
    }

    public class ValidObservationType : List<object>
    {
    }

    /// <summary>
    /// Links one plot element to its display name, chosen colour, icon and the callback that pushes
    /// the colour into the plot. The element is held as object, and ColoredElementCollection groups
    /// entries by its runtime type.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public abstract class ColoredElement
    {
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public OxyColor SelectedColor { get; set; }
        public object ColorableElement { get; set; }
        public Action UpdatePlot { get; set; }
        public string ElementIcon { get; set; }

        /// <summary>
        /// Maps each element type to its icon path, and each instance builds its own copy. A type
        /// missing here makes the constructor throw KeyNotFoundException.
        /// </summary>
        Dictionary<ColoredElementType, string> typeicons = new Dictionary<ColoredElementType, string>
        {
            { ColoredElementType.LineSeries, "../../img/Grafico/32_chart_line.png" },
            { ColoredElementType.RectangleAnnotationGroup, "../../img/Grafico/invalid_point.png" },
            { ColoredElementType.RectangleAnnotation, "../../img/Grafico/zonegrid.png" },
            { ColoredElementType.AreaSeries, "../../img/Grafico/32_areachart.png" },

        };

        public ColoredElement(string name, OxyColor color, object element, Action update, ColoredElementType type, string localized = null)
        {
            Name = name;
            // A localized key, when given, is looked up; otherwise the raw name is also the
            // display name.
            LocalizedName = localized != null ? Utils.StringLocalizavel(localized) : name;
            SelectedColor = color;
            ColorableElement = element;
            UpdatePlot = update;
            ElementIcon = typeicons[type];
        }

        /// <summary>
        /// Leaves every property unset, so UpdatePlot must be assigned before ApplyColorToElement
        /// is called.
        /// </summary>
        public ColoredElement() { }

        /// <summary>
        /// Runs the update callback first, then sets the header colour keyed by Name. Only the RGB
        /// part of SelectedColor is passed on; the alpha channel is dropped.
        /// </summary>
        public virtual void ApplyColorToElement()
        {
            UpdatePlot.Invoke();
            ColorSeries.SetHeaderColor(Name, System.Windows.Media.Color.FromRgb(SelectedColor.R, SelectedColor.G, SelectedColor.B));
        }
    }
}
