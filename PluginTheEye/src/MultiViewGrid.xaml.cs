/*
 * A WPF control that shows an equipment's selected points in a list, in a static points view and
 * as chart documents in an AvalonDock docking manager, with a status LED. Two dependency
 * properties forward user changes: Resolution is copied to Handler, and PointCount makes the
 * trending chart reset its minimum. Callers set Handler (and ChartBuilder) first and then call
 * LoadEquipment, which binds the list and static view to Handler.SelectedPoints. UI updates run
 * through Dispatcher.Invoke, so they can be called from a worker thread. The document methods act
 * on the pane of the active document and fall back to the docking manager when there is none.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AvalonDock;
using DorroVik.Instantanea.Static;

namespace PluginTheEye
{
    /// <summary>
    /// Interaction logic for MultiViewGrid.xaml
    /// </summary>
    public partial class MultiViewGrid
    {

        /// <summary>
        /// Defaults to 3. A change is pushed to Handler.Resolution only if Handler is already set,
        /// and setting Handler later does not copy the current value across.
        /// </summary>
        public static readonly DependencyProperty ResolutionProperty
        = DependencyProperty.Register(nameof(Resolution), typeof(int), typeof(MultiViewGrid), new PropertyMetadata(3, OnResolutionProperty));

        /// <summary>
        /// Defaults to 500. A change only resets the trending chart's minimum and does not touch
        /// Handler.
        /// </summary>
        public static readonly DependencyProperty PointCountProperty
         = DependencyProperty.Register(nameof(PointCount), typeof(int), typeof(MultiViewGrid), new PropertyMetadata(500, OnPointCountProperty));

        /// <summary>
        /// AS_X and AS_Y have no change callback, so setting them triggers nothing in this control.
        /// </summary>
        public static readonly DependencyProperty AS_XProperty
      = DependencyProperty.Register(nameof(AS_X), typeof(bool), typeof(MultiViewGrid), new PropertyMetadata(false));

        public static readonly DependencyProperty AS_YProperty
      = DependencyProperty.Register(nameof(AS_Y), typeof(bool), typeof(MultiViewGrid), new PropertyMetadata(false));

        public MultiViewGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// LoadEquipment returns early while this is null, but StaticView_SelectedAllPoints and
        /// Click dereference it directly.
        /// </summary>
        public TheEyeLogic Handler { get; set; }

        /// <summary>
        /// Used by RefreshViews and by the PointCount callback, which skips the reset while this is
        /// null.
        /// </summary>
        public TheEyeCharts ChartBuilder { get; set; }

        public int PointCount { get => (int)GetValue(PointCountProperty); set => SetValue(PointCountProperty, value); }

        public bool AS_X { get => (bool)GetValue(AS_XProperty); set => SetValue(AS_XProperty, value); }

        public bool AS_Y { get => (bool)GetValue(AS_YProperty); set => SetValue(AS_YProperty, value); }

        public int Resolution { get => (int)GetValue(ResolutionProperty); set => SetValue(ResolutionProperty, value); }

        /// <summary>
        /// Event when user change number of visible points in trending
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        static void OnPointCountProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is MultiViewGrid view))
                return;

            // Changing the visible point count resets the trending chart's minimum; nothing happens
            // until a chart builder with a TrendingView is set.
            if (view.ChartBuilder != null && view.ChartBuilder.TrendingView != null && view.ChartBuilder.TrendingView.View is TrendingView trending)
                trending.SetResetCurrentMin(true);
        }

        /// <summary>
        /// Event when user change graphic resolution
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        static void OnResolutionProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is MultiViewGrid view))
                return;

            if (view.Handler != null)
                view.Handler.Resolution = (int)e.NewValue;
        }

        /// <summary>
        /// Set status lamp color
        /// </summary>
        /// <param name="brush"></param>
        internal void SetStatusLedColor(SolidColorBrush brush)
        {
            // Invoke is synchronous, so the caller waits until the UI thread has applied the
            // brush.
            Dispatcher.Invoke(() =>
            {
                statusLed.Fill = brush;
            });
        }

        /// <summary>
        /// Reload all data for view
        /// </summary>
        internal void RefreshViews()
        {
            // The three steps run in order as separate blocking dispatches. If one throws, for
            // example when ChartBuilder is null, the later steps are skipped and the exception is
            // swallowed, so callers see no error.
            try
            {
                Dispatcher.Invoke(() =>
                {
                    pointsList.Items.Refresh();
                });

                Dispatcher.Invoke(() =>
                {
                    pointsView.RefreshPointValues();
                });

                Dispatcher.Invoke(() =>
                {
                    ChartBuilder.RefreshTrendingViewLocked();
                });
            } catch (Exception ex)
            {

            }
        }

        internal void LoadEquipment()
        {
            if (Handler == null)
                return;

            // The list is bound to the live collection, so RefreshViews only needs Items.Refresh
            // to pick up changed values.
            pointsList.ItemsSource = Handler.SelectedPoints;
            BuildTabCapability();

            pointsView.Start();
            pointsView.SetDataSource(Handler.SelectedPoints);
            pointsView.SetEquipmentSerialNumber(Handler.Equipment.SerialNo.ToString());
            // Removing the handler before adding it keeps exactly one subscription when
            // LoadEquipment is called more than once.
            pointsView.SelectedAllPoints -= StaticView_SelectedAllPoints;
            pointsView.SelectedAllPoints += StaticView_SelectedAllPoints;

            // Handler.Equipment must be non-null here. The static table is built only for
            // equipment with that capability, matching the tab visibility set in
            // BuildTabCapability.
            if (Handler.Equipment.HasCapability(DorroVik.DefEquipamentos.EquipmentCapability.StaticTable))
                pointsView.BuildUserInterface(Handler.Equipment.GetCapabilityFullPath(DorroVik.DefEquipamentos.EquipmentCapability.StaticTable));
        }

        /// <summary>
        /// The binding source is a bool computed once, so the tab's visibility is fixed until this
        /// method runs again.
        /// </summary>
        private void BuildTabCapability()
        {
            //Show tab only if equipment has capability
            capabilityTab.SetBinding(VisibilityProperty, new Binding { Mode = BindingMode.OneWay, Source = Handler.Equipment.HasCapability(DorroVik.DefEquipamentos.EquipmentCapability.StaticTable), Converter = new BooleanToVisibilityConverter() });
        }


        /// <summary>
        /// Event of selected all point, in view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StaticView_SelectedAllPoints(object sender, SelectedPointEventArgs e)
        {
            // Registers with no matching analog point are skipped. Each match is marked selected
            // and added to Handler, and the views are refreshed once after the loop rather than
            // per point.
            foreach (string point in e.Points)
            {
                AnalogPoint data = Handler.AnalogPoints.FirstOrDefault(X => X.BindingRegister == point);
                if (data == null)
                    continue;

                data.IsSelected = true;
                Handler.AddPoint(point);
            }

            RefreshViews();
        }

        /// <summary>
        /// Return current pane
        /// </summary>
        /// <returns></returns>
        private Pane CurrentTab()
        {
            // Returns null when no document is active, and callers use that to choose between the
            // pane and the docking manager.
            Pane ct = null;
            if (dockingManager.ActiveDocument != null)
                ct = dockingManager.ActiveDocument.ContainerPane;

            return ct;
        }

        /// <summary>
        /// Get content of the selected document
        /// </summary>
        /// <returns></returns>
        internal object GetActiveContent()
        {
            // SelectedItem is cast directly, so it must be a DocumentContent.
            if (dockingManager.ActiveDocument != null)
                return ((DocumentContent)CurrentTab().SelectedItem).Content;

            return null;
        }

        /// <summary>
        /// Criar uma nova jenala
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        internal DocumentContent CreateDocument(object parent, string title, string icon)
        {
            // The document is only created here and is not shown until ShowDocument. The icon
            // string is parsed as a relative or absolute URI, so a malformed string makes the Uri
            // constructor throw.
            DocumentContent tab = new DocumentContent()
            {
                DataContext = false,
                Content = parent,
                Title = title,
                Icon = new BitmapImage(new Uri(icon, UriKind.RelativeOrAbsolute))
            };

            return tab;
        }

        /// <summary>
        /// Add grid in dock maanger
        /// </summary>
        internal void ShowDocument(DocumentContent tab)
        {
            // With an active pane the tab is added and selected there, and the method returns
            // before IsCloseable is set. Without one the tab is shown through the docking manager
            // and marked closeable.
            Pane tabControl = CurrentTab();
            tab.Background = Brushes.White;
            if (tabControl != null)
            {
                tabControl.Items.Add(tab);
                tabControl.SelectedItem = tab;
                return;
            }

            tab.Show(dockingManager);
            tab.IsCloseable = true;
        }

        /// <summary>
        /// Remove grid from dock manager
        /// </summary>
        internal void HideDocument(DocumentContent tab)
        {
            // Without an active pane the document is closed directly.
            Pane tabControl = CurrentTab();
            if (tabControl != null)
            {
                // The tab is closed first and then removed from the active pane's items.
                tab.Close();
                tabControl.Items.Remove(tab);
            }
            else
            {
                tab.Close();
            }
        }

        /// <summary>
        /// is visible active
        /// </summary>
        /// <returns></returns>
        internal bool HasOpenDocuments()
        {
            // Only the active document's pane is counted, so documents in other panes are ignored.
            if (CurrentTab() != null)
                return CurrentTab().Items.Count > 0; ;

            return false;
        }

        /// <summary>
        /// Close all open documents
        /// </summary>
        internal void CloseAllDocuments()
        {
            if (dockingManager != null && dockingManager.Documents != null)
            {
                // The count is captured before closing, and index 0 is closed each time because
                // every Close shrinks the collection. With 3 documents, index 0 is closed three
                // times.
                int count = dockingManager.Documents.Count;
                for (int i = 0; i < count; i++)
                    dockingManager.Documents[0].Close();
            }
        }

        internal void ClearDiagram()
        {
            // Removes all children of the static view's partitions panel.
            pointsView.partitionsPanel.Children.Clear();
        }

        /// <summary>
        /// Change axis 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the DataEntry, whose Name is matched against
            // BindingRegister. Only the first match opens the modal axis dialog, and a name with
            // no match does nothing.
            DataEntry entry = (sender as Button).Tag as DataEntry;
            foreach (AnalogPoint analog in Handler.AnalogPoints)
            {
                if (entry.Name == analog.BindingRegister)
                {
                    TheEyeChangeAxis dialog = new TheEyeChangeAxis(analog);
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.ShowDialog();

                    //reload point in chart
                    Handler.RemovePoint(dialog.AnalogData.BindingRegister);
                    Handler.AddPoint(dialog.AnalogData.BindingRegister);
                    return;
                }
            }
        }
    }
}
