/*
 * Shows a recorded waveform replay beside a list of its recorded timestamps, inside an AvalonDock
 * document tab. It builds a WaveReplayView (right column) and a WaveReplayDataView (left column)
 * from the same SuperBlob. Picking a timestamp parses it back into a DateTime and shifts the view
 * to that moment. Play drives a DispatcherTimer that moves the selection forward on each tick. The
 * view must exist before InitializeDocumentContent, because the tab title reads
 * view.GetNameArea().
 */
#region Usings

using AvalonDock;
using Fluent;
using DorroVik;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.Log;
using PowerReport;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

#endregion

namespace DorroVik.DataView.Charts
{
    /// <summary>
    /// Description for Composer.
    /// </summary>
    public partial class Composer : Grid, IAvalonView, IDisposable, IComposedChartView, INotifyPropertyChanged
    {
        #region IAvalonView Members

        /// <summary>
        /// The AvalonDock tab built in InitializeDocumentContent, whose Content is this control.
        /// </summary>
        public DocumentContent DocumentContent
        {
            get;
            set;
        }

        #endregion IAvalonView Members






        #region Charts and Data

        public WaveReplayView view { get; set; }

        public WaveReplayDataView DataView { get; set; }



        #endregion Charts and Data

        #region Event Handling

        public event EventHandler Selected;
        public event EventHandler Deselected;
        public event RoutedEventHandler Loaded;
        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler Closed;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event Handling

        /// <summary>
        /// Set by MarkSelectedItem after it changes the selection, so the change that call triggers
        /// still sees false. The next selection clears the current disturbance when there is
        /// exactly one, then resets the flag.
        /// </summary>
        private bool marked;
        /// <summary>
        /// Constructor
        /// </summary>

        public Composer(SuperBlob blob)
        {
            // Must run first so grdComposer exists when InitializeWaveReplay adds children to it.
            InitializeComponent();

            // Both children read the same blob, so each listed moment matches data the view can
            // shift to.
            view = new WaveReplayView(blob);
            DataView = new WaveReplayDataView(blob);

            // Initialize DocumentContent
            InitializeDocumentContent(Utils.StringLocalizavel("OSCILO_ReconstrucaoOnda"));

            // Its SelectedIndex = 0 fires the selection handler before the ModifyButtons
            // subscription below is attached.
            InitializeWaveReplay();
            DocumentContent.ToolTip = blob.GetPath();

            SelectionChanged += delegate (object src, SelectionChangedEventArgs ev) { view.ModifyButtons(); };
            // src is an object[] holding, in order, the play toggle, the repeat toggle and the
            // timer combo. Each is synced to Playing, Repeat and the timer interval.
            view.UpdateControls += delegate (object src, EventArgs ev)
            {
                object[] controls = src as object[];

                SwitchToggleButton btnPlay = controls[0] as SwitchToggleButton;
                Fluent.ToggleButton Repeat = controls[1] as Fluent.ToggleButton;
                Fluent.ComboBox cboTimer = controls[2] as Fluent.ComboBox;

                btnPlay.IsChecked = Playing;
                Repeat.IsChecked = this.Repeat;
                // The combo is matched on the interval in milliseconds as text, e.g. 1000 ms gives
                // "1000". With no match the first entry is selected.
                int index = view.SearchIndex(cboTimer, Timer.Interval.TotalMilliseconds.ToString());
                cboTimer.SelectedIndex = index == -1 ? 0 : index;
            };
        }

        /// <summary>
        /// Makes DocumentContent_Loaded focus the tab only on its first Loaded event.
        /// </summary>
        private bool _notLoaded = true;
        private void InitializeWaveReplay()
        {
            this.grdComposer.Children.Add(view);
            this.grdComposer.Children.Add(DataView);

            // Timestamp list in column 0, replay view in column 1.
            Grid.SetColumn(DataView, 0);
            Grid.SetColumn(view, 1);

            // Default 1000 ms timer, so UpdateControls has an interval to show before Play
            // replaces it.
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 1000);

            DataView.SelectionChanged += delegate (object sender, SelectionChangedEventArgs ev)
            {
                // Item text uses the "yyyy/MM/dd HH:mm:ss.fff" current-culture format, parsed back
                // with the current culture.
                DateTime index = System.DateTime.Parse((string)(DataView.SelectedItem as ListBoxItem).Content);
                view.Shifting(index);

                view.IsDisturbance = false;
                if (marked)
                {
                    // With a single disturbance, -1 sets it as no current disturbance.
                    if (view._logic.Disturbances.Count == 1)
                        view._logic.SetCurrentDisturbance(-1);

                    marked = false;
                }
                // Re-raised so Composer subscribers, such as the ModifyButtons handler, react to
                // list selections.
                if (SelectionChanged != null)
                    SelectionChanged(sender, ev);

                (sender as ListBox).ScrollIntoView((sender as ListBox).SelectedItem);
            };

            // Selects the first moment, so the view opens at the first record.
            DataView.SelectedIndex = 0;
        }

        public void MarkSelectedItem()
        {
            // Uses the same format as the list items so the string comparison can match. When
            // nothing matches, -1 clears the selection.
            int i = SearchIndex(DataView, view._logic.ActualDisturbances.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.CurrentCulture));

            DataView.SelectedIndex = i;
            marked = true;
        }

        /// <summary>
        /// Linear scan with exact string comparison of item content. Returns the first matching
        /// position or -1.
        /// </summary>
        private int SearchIndex(ListBox lst, string FindStr)
        {
            int i = 0;
            foreach (ListBoxItem lbi in lst.Items)
            {
                if ((string)lbi.Content == FindStr) return i;
                i++;
            }
            return -1;
        }

        protected void OnSelect(object sender, EventArgs e)
        {
            view.OnSelect(sender, e);
        }

        protected void OnDeselect(object sender, EventArgs e)
        {
            view.OnDeselect(sender, e);
        }

        protected void OnLoad(object sender, RoutedEventArgs e)
        {
            view.OnLoad(sender, e);
        }

        /// <summary>
        /// Forwards to the view first, then raises Closed for outside listeners.
        /// </summary>
        protected void OnClose(object sender, EventArgs e)
        {
            view.OnClose(sender, e);
            Closed?.Invoke(sender, e);
        }

        protected void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            DocumentContent doc = sender as DocumentContent;

            if (_notLoaded)
            {
                doc.Focus();
                _notLoaded = false;

                // DataContext serves as a loaded flag. Null counts as false, and it becomes true
                // after the first load.
                if (!(bool)(doc.DataContext ?? false))
                    doc.DataContext = true;
            }
        }

        protected void DocumentContent_Closed(object sender, EventArgs e)
        {
            // Passes the Composer, not the tab, as sender.
            OnClose(this, e);
        }

        protected void InitializeDocumentContent(string title)
        {
            DocumentContent = new DocumentContent()
            {
                // used in the 'Composer.DocumentContent_Loaded' 
                // to dertermine if the content has loaded or not
                DataContext = false,
                Icon = new BitmapImage(new Uri(@"../../../img/Dados/16_chart_curve.png", UriKind.RelativeOrAbsolute)),
            };
            // For example, a localized title "X" and area "A" give "X A".
            DocumentContent.Title = string.Format("{0} {1}", title, view.GetNameArea());

            DocumentContent.Content = this;
            DocumentContent.IsCloseable = true;

            DocumentContent.Loaded += DocumentContent_Loaded;
            DocumentContent.Closed += DocumentContent_Closed;
            // On activation the tab takes focus and the view is selected. Any other change
            // deselects it.
            DocumentContent.IsActiveDocumentChanged += delegate (object src, EventArgs e)
            {
                if (DocumentContent.IsActiveDocument)
                    DocumentContent.Focus();

                if ((src as DocumentContent).IsActiveDocument)    // check if it's active
                    OnSelect(this, e);
                else
                    OnDeselect(this, e);

            };
        }

        public SuperBlob GetDataSource()
        {
            return view.GetDataSource();
        }

        /// <summary>
        /// Only stops the timer and leaves Playing unchanged, unlike Stop.
        /// </summary>
        public void Dispose()
        {
            if (Timer != null) Timer.Stop();
        }

        #region Type Comversion

        /// <summary>
        /// Lets a Composer be passed where a ChartView is expected by handing over its inner replay
        /// view.
        /// </summary>
        public static implicit operator ChartView(Composer view)
        {
            return view.AsChartView();
        }

        #endregion Type Comversion

        #region Other Public Methods

        public ChartView AsChartView()
        {
            return view;
        }

        #endregion Other Public Methods
        public ChartType Type { get; set; }
        /// <summary>
        /// Read on each timer tick at the end of the list to decide between wrapping and stopping.
        /// </summary>
        public bool Repeat { get; set; }

        private bool _playing;
        [Obfuscation(Feature = "renaming")]
        public bool Playing { get { return _playing; } set { _playing = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Playing")); } }

        public DispatcherTimer Timer { get; set; }

        /// <summary>
        /// Each call assigns a new timer to Timer. Stop and Dispose act only on the timer currently
        /// held there.
        /// </summary>
        internal void Play(TimeSpan interval)
        {
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = interval;
            Playing = true;
            Timer.Tick += delegate (object src, EventArgs ev)
            {
                // With 5 items, index 3 moves to 4. At index 4 it wraps to 0 if Repeat is set,
                // otherwise Stop is called.
                if (DataView.SelectedIndex < DataView.Items.Count - 1)
                    DataView.SelectedIndex++;
                else if (Repeat)
                    DataView.SelectedIndex = 0;
                else
                    this.Stop();
            };
            Timer.Start();
        }


        internal void Stop()
        {
            // No-op before any timer exists. Playing is cleared before the timer stops.
            if (Timer != null)
            {
                Playing = false;
                Timer.Stop();
            }
        }
    }
}
