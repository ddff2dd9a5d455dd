/*
 * Hosts a canvas of widgets on the welcome screen and keeps it in step with a bar of widget
 * descriptors, a settings string that stores the layout, and separate windows for widgets pulled
 * off the canvas. Widgets are created by name through WidgetDescriptor and wrapped in a
 * WidgetContainer, then either set at a given position or auto-placed by SetWidget, which looks
 * for a free spot using FindCollision over SizeList. SizeList holds the rectangles of the canvas
 * widgets and feeds WidgetsWidth and WidgetsHeight; each rebuild of it is followed by change
 * notifications so that bindings resize. Detach, restore and close handlers move a widget between
 * the canvas and _deattachedWidgets.
 */
using DorroVik.Gadget;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace DorroVik.Welcome
{
    /// <summary>
    /// Interaction logic for Welcomescreen.xaml
    /// </summary>
    public partial class WelcomeScreen : System.Windows.Controls.Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Rectangles of the canvas widgets, sorted by Left; SetWidget scans it for collisions and
        /// appends each new placement to it.
        /// </summary>
        List<WidgetSize> SizeList;
        const double MIN_HEIGHT = 200;
        const double MIN_WIDTH = 700;
        public List<WidgetDescriptor> Widgets { get; set; }

        /// <summary>
        /// Reports the lowest widget edge only when it goes past the main window; otherwise it
        /// reports MIN_HEIGHT. For example, with bottoms of 150 and 900, an 800-high window gives
        /// 900, but a 1000-high window gives 200.
        /// </summary>
        public double WidgetsHeight
        {
            get
            {
                if (SizeList == null || SizeList.Count == 0)
                {
                    return MIN_HEIGHT;
                }
                var ret = SizeList.Max(x => x.Bottom);
                if (ret > Application.Current.MainWindow.ActualHeight)
                {
                    return SizeList.Max(x => x.Bottom);
                }

                return MIN_HEIGHT;
            }
        }

        /// <summary>
        /// Follows the same rule as WidgetsHeight, but on the right edges and the window width,
        /// falling back to MIN_WIDTH.
        /// </summary>
        public double WidgetsWidth
        {
            get
            {
                if (SizeList == null || SizeList.Count == 0)
                {
                    return MIN_WIDTH;
                }
                var ret = SizeList.Max(x => x.Right);
                if (ret > Application.Current.MainWindow.ActualWidth)
                {
                    return SizeList.Max(x => x.Right);
                }
                return MIN_WIDTH;
            }
        }

        private bool _IsWidgetBarVisible;

        DispatcherTimer dt;
        private List<WidgetWindow> _deattachedWidgets = new List<WidgetWindow>();

        /// <summary>
        /// Yields the canvas children first and then the container of each detached window; it is
        /// lazy, so it reflects the collections as they are while it is enumerated.
        /// </summary>
        internal IEnumerable<WidgetContainer> WidgetList
        {
            get
            {
                foreach (var c in this.canvas.Children)
                {
                    yield return c as WidgetContainer;
                }
                foreach (var c in _deattachedWidgets)
                {
                    yield return c.WidgetContainer;
                }
            }
        }
        public WelcomeScreen()
        {
            Widgets = WidgetDescriptor.CreateDescriptors();
            InitializeComponent();
        }
        /// <summary>
        /// Each saved entry has the form kind:top:left:name, and entries are separated by ';'.
        /// Entries that do not split into exactly four parts are skipped.
        /// </summary>
        internal void LoadWidgets()
        {
            foreach (string w in Properties.Settings.Default.WidgetPosition.Split(';'))
            {
                var items = w.Split(':');
                if (items.Count() == 4)
                {
                    var top = double.Parse(items[1]);
                    var left = double.Parse(items[2]);
                    string name = items[3];
                    // "C" entries go back on the canvas at their saved spot, and "W" entries are
                    // spawned with the default 0,0, which triggers auto-placement. A saved spot of
                    // exactly 0,0 is also auto-placed.
                    if (items[0] == "C")
                    {
                        SpawnWidget(name, top, left);
                    }
                    else if (items[0] == "W")
                    {
                        SpawnWidget(name);
                    }

                    // The descriptor is marked selected whether or not the spawn produced a
                    // widget.
                    var existing = this.Widgets.FirstOrDefault(x => x.Name == name);
                    if (existing != null)
                    {
                        existing.IsWidgetSelected = true;
                    }
                }
            }
            // Rebuilds SizeList from all canvas widgets, then notifies so the bound width and
            // height update before the canvas snaps.
            SizeList = this.canvas.Children.Cast<WidgetContainer>()
                .Select(x => new WidgetSize(x.ActualWidth, x.ActualHeight, Canvas.GetLeft(x), Canvas.GetTop(x)))
                .OrderBy(x => x.Left).ToList();
            OnPropertyChanged("WidgetsWidth");
            OnPropertyChanged("WidgetsHeight");
            canvas.ForceSnap();

        }
        /// <summary>
        /// Writes the same kind:top:left:name format that LoadWidgets reads. Numbers use the
        /// current culture's ToString, which matches double.Parse in LoadWidgets under the same
        /// culture.
        /// </summary>
        internal void SaveWidgets()
        {
            var pos = new List<string>();
            foreach (var g in this.canvas.Children)
            {
                // Canvas widgets whose widget does not implement IWidgetDescriptor are left out of
                // the saved layout.
                var top = Canvas.GetTop(g as FrameworkElement);
                var left = Canvas.GetLeft(g as FrameworkElement);
                var wc = g as WidgetContainer;
                var wd = wc.Widget as IWidgetDescriptor;
                if (wd != null)
                {
                    string name = wd.WidgetName;
                    pos.Add(string.Join(":", new[] { "C", top.ToString(), left.ToString(), name }));
                }
            }
            // Detached widgets are stored with the window's screen Top and Left, under kind "W".
            foreach (var wc in _deattachedWidgets)
            {
                var top = wc.Top;
                var left = wc.Left;
                var wd = wc.WidgetContainer.Widget as IWidgetDescriptor;
                string name = wd.WidgetName;
                pos.Add(string.Join(":", new[] { "W", top.ToString(), left.ToString(), name }));
            }
            Properties.Settings.Default.WidgetPosition = string.Join(";", pos);
        }
        /// <summary>
        /// Every container, whether new or restored, gets the Close and Deattach handlers, so
        /// widgets behave the same wherever they came from.
        /// </summary>
        private WidgetContainer CreateWidgetContainer()
        {
            var widgetContainer = new WidgetContainer() { OptionButtonType = OptionButtonTypes.None };
            widgetContainer.Close += OnGadgetClose;
            widgetContainer.Deattach += OnGadgetDeattach;
            return widgetContainer;
        }
        /// <summary>
        /// Takes the canvas position before removing the container, so the new window opens where
        /// the widget was.
        /// </summary>
        private void OnGadgetDeattach(object sender, RoutedEventArgs e)
        {
            var WidgetContainer = sender as WidgetContainer;
            if (WidgetContainer != null)
            {
                var top = Canvas.GetTop(WidgetContainer);
                var left = Canvas.GetLeft(WidgetContainer);
                this.canvas.Children.Remove(WidgetContainer);
                CreateWidgetWindow(top, left, WidgetContainer, true);

            }
        }

        /// <summary>
        /// Moves the widget into a fresh container on the canvas, at the window's Top and Left.
        /// </summary>
        private void restoreGadget(object sender, EventArgs e)
        {
            var ww = sender as WidgetWindow;
            _deattachedWidgets.Remove(ww);
            var widgetContainer = CreateWidgetContainer();
            widgetContainer.Widget = ww.WidgetContainer.Widget; ;
            _deattachedWidgets.Remove(ww);
            this.canvas.Children.Add(widgetContainer);
            widgetContainer.SetValue(Canvas.TopProperty, ww.Top);
            widgetContainer.SetValue(Canvas.LeftProperty, ww.Left);


        }

        /// <summary>
        /// The closed window leaves the detached list, and its descriptor is deselected.
        /// </summary>
        private void closeGadgetDeattach(object sender, EventArgs e)
        {
            _deattachedWidgets.Remove(sender as WidgetWindow);
            ResolveWidgetBar((sender as WidgetWindow).WidgetContainer);
        }

        /// <summary>
        /// Matches the descriptor by name. Only when a match is found does it clear the selection,
        /// rebuild SizeList from the canvas and notify the size properties.
        /// </summary>
        private void ResolveWidgetBar(WidgetContainer widgetContainer)
        {
            var widget = this.Widgets.FirstOrDefault(x => x.Name == (widgetContainer.Widget as IWidgetDescriptor).WidgetName);
            if (widget != null)
            {
                widget.IsWidgetSelected = false;
                this.SizeList = this.canvas.Children.Cast<WidgetContainer>()
                    .Select(x => new WidgetSize(x.ActualWidth, x.ActualHeight, Canvas.GetLeft(x), Canvas.GetTop(x)))
                .OrderBy(x => x.Left).ToList();
                OnPropertyChanged("WidgetsWidth");
                OnPropertyChanged("WidgetsHeight");
            }
        }

        private void OnGadgetClose(object sender, RoutedEventArgs e)
        {
            var WidgetContainer = sender as WidgetContainer;
            if (WidgetContainer != null)
            {
                this.canvas.Children.Remove(WidgetContainer);
                ResolveWidgetBar(WidgetContainer);
            }
        }
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsWidgetBarVisible
        {
            get
            {
                return _IsWidgetBarVisible;
            }
            set
            {
                if (value != _IsWidgetBarVisible)
                {
                    _IsWidgetBarVisible = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsWidgetBarVisible"));
                    }
                }
            }
        }

        internal void AddWidget(IWidget gadget)
        {
            SpawnWidget(gadget);
        }
        /// <summary>
        /// A detached window is matched by widget name, but a canvas container only by the same
        /// widget instance. The loop returns after the first match, because OnGadgetClose removes
        /// from canvas.Children, and continuing to enumerate it after that change would throw.
        /// </summary>
        internal void RemoveWidget(IWidget gadget)
        {
            var wc = _deattachedWidgets.FirstOrDefault(x => (x.WidgetContainer.Widget as IWidgetDescriptor).WidgetName == (gadget as IWidgetDescriptor).WidgetName);
            if (wc != null)
            {
                wc.CloseWindow();
            }
            foreach (var g in this.canvas.Children)
            {
                var gc = g as WidgetContainer;
                if (gc != null && gc.Widget == gadget)
                {
                    this.OnGadgetClose(g, new RoutedEventArgs());
                    return;
                }
            }

        }


        /// <summary>
        /// The button's Tag carries the WidgetDescriptor; the widget is spawned at 0,0, so it is
        /// auto-placed.
        /// </summary>
        private void btnShowWidget_Click(object sender, RoutedEventArgs e)
        {
            SpawnWidget(((sender as ToggleButton).Tag as WidgetDescriptor).Name);
            StatusHandler.Default.Status = new StatusServices.ActivityStatus($"Widget {((sender as ToggleButton).Tag as WidgetDescriptor).Name} iniciado (pelo botão)");
        }

        /// <summary>
        /// Matches are collected first and acted on afterwards. Closing a window can run
        /// closeGadgetDeattach, which removes from _deattachedWidgets, and RemoveWidget removes
        /// from canvas.Children; either change during a foreach over the same collection would
        /// throw.
        /// </summary>
        private void btnHideWidget_Click(object sender, RoutedEventArgs e)
        {
            var toRemovewd = new List<WidgetWindow>();
            foreach (var wc in _deattachedWidgets)
            {
                if ((wc.WidgetContainer.Widget as IWidgetDescriptor).WidgetName == ((sender as ToggleButton).Tag as WidgetDescriptor).Name)
                {
                    toRemovewd.Add(wc);

                }
            }
            toRemovewd.ForEach((r => r.Close()));

            var toRemoveWc = new List<WidgetContainer>();
            foreach (var g in this.canvas.Children)
            {
                if (((g as WidgetContainer).Widget as IWidgetDescriptor).WidgetName == ((sender as ToggleButton).Tag as WidgetDescriptor).Name)
                {
                    toRemoveWc.Add(g as WidgetContainer);

                }
            }
            toRemoveWc.ForEach((r => RemoveWidget(r.Widget)));

            StatusHandler.Default.Status = new StatusServices.ActivityStatus($"Widget {((sender as ToggleButton).Tag as WidgetDescriptor).Name} removido (pelo botão)");
        }
        /// <summary>
        /// Windows created with deattached set are owned by the main window; otherwise they are
        /// activated after Show. In both cases the window is added to _deattachedWidgets.
        /// </summary>
        private void CreateWidgetWindow(double top, double left, WidgetContainer widgetContainer, bool deattached)
        {
            var ww = new WidgetWindow();
            ww.Restored += restoreGadget;
            ww.Closed += closeGadgetDeattach;
            ww.SetContent(widgetContainer, top, left);
            if (deattached)
            {
                ww.Owner = Application.Current.MainWindow;
            }
            ww.Show();
            if (!deattached)
            {
                ww.Activate();
            }
            _deattachedWidgets.Add(ww);
        }

        /// <summary>
        /// When the factory returns null for an unknown name, nothing is added. Otherwise the
        /// widget is started before it is placed.
        /// </summary>
        private void SpawnWidget(string name, double top = 0, double left = 0)
        {
            var gad = WidgetDescriptor.SpawnNewWidget(name);
            if (gad != null)
            {
                gad.Start();
                SpawnWidget(gad, top, left);
            }
        }
        private void SpawnWidget(IWidget gad, double top = 0, double left = 0)
        {
            if (gad != null)
            {

                var wc = CreateWidgetContainer();
                wc.Widget = gad;
                this.canvas.Children.Add(wc);
                // The explicit Measure and Arrange give the container its ActualWidth and
                // ActualHeight now, since SetWidget needs them before a layout pass would run.
                wc.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                wc.Arrange(new Rect(0, 0, wc.DesiredSize.Width, wc.DesiredSize.Height));
                if (top == 0 && left == 0)
                {
                    SetWidget(wc);
                }
                else
                {
                    Canvas.SetTop(wc, top);
                    Canvas.SetLeft(wc, left);
                }

            }
        }

        /// <summary>
        /// Starts at 0,0 and repeatedly shifts right past whatever it collides with. Once the right
        /// edge passes the window width minus 20, it drops below the existing rectangle with the
        /// smallest Bottom (the leftmost among ties) and uses each such rectangle once. For
        /// example, with an existing 300×200 widget at 0,0, a new 400×150 widget collides at 0,0,
        /// moves to Left 300, finds no collision and stays there.
        /// </summary>
        private void SetWidget(WidgetContainer widgetContainer)
        {
            var newResult = new WidgetSize(widgetContainer.ActualWidth, widgetContainer.ActualHeight, 0, 0);
            // Leaves out the container being placed, so it cannot collide with itself.
            SizeList = (this.canvas.Children.Cast<WidgetContainer>().Where(x => x != widgetContainer)
                .Select(x => new WidgetSize(x.ActualWidth, x.ActualHeight, Canvas.GetLeft(x), Canvas.GetTop(x)))
                .OrderBy(x => x.Left)).ToList();

            List<WidgetSize> listPossibilities = (from x in SizeList select x).ToList();
            var testTop = 0d;
            var testLeft = 0d;
            var padding = 10;
            var result = FindCollision(new WidgetSize(widgetContainer.ActualWidth, widgetContainer.ActualHeight, testLeft, testTop), SizeList);
            bool IsPositionokay = false;
            while (!IsPositionokay)
            {
                try
                {
                    if (newResult.Right > Application.Current.MainWindow.ActualWidth - 20)
                    {
                        // After listPossibilities has been used up, Min throws, and the catch
                        // below ends the search at the current position.
                        var bestList = listPossibilities.Where(x => x.Bottom == listPossibilities.Min(y => y.Bottom));
                        var next = listPossibilities.First(x => x.Left == bestList.Min(y => y.Left));
                        newResult.Top = next.Bottom + padding;
                        newResult.Left = next.Left;
                        listPossibilities.Remove(next);
                        result = FindCollision(newResult, SizeList);
                    }


                    if (result != null)
                    {
                        newResult.Left = result.Right;

                        result = FindCollision(newResult, SizeList);
                    }
                    else
                    {
                        IsPositionokay = true;
                    }

                }
                catch
                {
                    IsPositionokay = true;
                }
            }

            Canvas.SetLeft(widgetContainer, newResult.Left);
            Canvas.SetTop(widgetContainer, newResult.Top);

            // The placed rectangle joins SizeList, so later placements avoid it and the size
            // properties include it.
            SizeList.Add(newResult);
            OnPropertyChanged("WidgetsWidth");
            OnPropertyChanged("WidgetsHeight");

        }
        /// <summary>
        /// Horizontal overlap is strict, so widgets with touching edges do not collide. Vertically,
        /// a rectangle that ends less than 10 above the candidate still collides, which keeps a gap
        /// between rows.
        /// </summary>
        private WidgetSize FindCollision(WidgetSize actual, List<WidgetSize> list)
        {
            return list.FirstOrDefault(x => x.Left < actual.Right && x.Right > actual.Left && x.Top <= actual.Bottom && x.Bottom > actual.Top - 10);
        }


        /// <summary>
        /// Entering the area cancels any pending hide.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (dt != null)
            {
                dt.Stop();
                dt = null;
            }
        }

        private void dt_Tick(object sender, EventArgs e)
        {
            this.IsWidgetBarVisible = false;
            this.dt.Stop();
            this.dt = null;
        }

        /// <summary>
        /// Leaving the area starts a single 5-second timer that hides the widget bar; the null
        /// check stops a second timer from starting while one is pending.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (dt == null)
            {
                dt = new System.Windows.Threading.DispatcherTimer();
                dt.Interval = new TimeSpan(0, 0, 5);
                dt.Tick += dt_Tick;
                dt.Start();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Both size getters depend on the main window's size, so they are re-announced whenever
        /// the viewer resizes.
        /// </summary>
        private void ScrollViewer_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            OnPropertyChanged("WidgetsWidth");
            OnPropertyChanged("WidgetsHeight");
        }
    }
    /// <summary>
    /// An axis-aligned rectangle whose Right and Bottom are derived from Left + Width and Top +
    /// Height. Note that the constructor takes the size before the position.
    /// </summary>
    public class WidgetSize
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right
        {
            get
            {
                return this.Left + Width;
            }
        }
        public double Bottom
        {
            get
            {
                return this.Top + Height;
            }
        }

        public WidgetSize(double width, double height, double left, double top)
        {
            this.Width = width;
            this.Height = height;
            this.Left = left;
            this.Top = top;
        }
    }

}
