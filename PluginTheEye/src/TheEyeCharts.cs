/*
 * Keeps up to four chart views (harmonics, phasors, triangle powers and trending), each wrapped in
 * an EyeChart that pairs the view object with a grid flag. ToggleGrid, IsGridShown and AutoFitView
 * take a key object and compare it by reference with each view's chart grid, or with the trending
 * view itself, and act on the match. The create methods build a tab from the handler's CurrentData
 * and Equipment, stop the previous tab of the same kind, store the new one and return its grid
 * control. Trending refreshes go through a static lock that is shared by every instance.
 */
using System;
using System.Windows.Controls;
using OxyPlot;
using Grid = System.Windows.Controls.Grid;
using DorroVik.Instantanea.Phasors;
using Application = System.Windows.Application;
using DorroVik.Instantanea.Harmonics;
using DorroVik.Instantanea.TrianglePower;


namespace PluginTheEye
{

    /// <summary>
    /// Class where are the creates and manipulate the charts of Plugin The Eye
    /// </summary>
    public class TheEyeCharts
    {
        #region Attributes

        #region Others

        /// <summary>
        /// Reference of TheEyeLogic.
        /// </summary>
        private TheEyeLogic _handler;

        /// <summary>
        /// Object created to lock threads
        /// </summary>
        public static object trendingViewLock = new Object();
        #endregion
        #region Charts

        #region Harmonics

        /// <summary>
        /// View of Harmonics
        /// </summary>
        public EyeChart HarmonicsView { get; set; }

        #endregion

        #region PhasorDiagram

        /// <summary>
        /// View of Phasors
        /// </summary>
        public EyeChart PhasorsView { get; set; }

        #endregion

        #region Trending
        /// <summary>
        /// View of Trending
        /// </summary>
        public EyeChart TrendingView { get; set; }
        #endregion

        #region LevelsPowers

        /// <summary>
        /// View of Triangle Powers
        /// </summary>
        public EyeChart TriangleView { get; set; }


        /// <summary>
        /// If true its show a grid in the chart
        /// </summary>
        public bool Grid { get; set; }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Class responsible for the charts of the plugin.
        /// </summary>
        /// <param name="handler">Reference of TheEyeLogic.</param>
        public TheEyeCharts(TheEyeLogic handler)
        {
            // The handler supplies CurrentData and Equipment to the create methods and is passed
            // on to new trending views.
            _handler = handler;
        }

        #region Grid Enable, Disabled

        /// <summary>
        /// Disables de grid of a chart
        /// </summary>
        /// <param name="model">plot model reference</param>
        private void HideGrid(PlotModel model)
        {
            // A null model is ignored, so callers need not check whether the chart has been built
            // yet.
            if (model == null)
                return;
            // Both major and minor lines are cleared on every axis of the model, whatever its
            // orientation.
            foreach (var axis in model.Axes)
            {
                axis.MajorGridlineStyle = LineStyle.None;
                axis.MinorGridlineStyle = LineStyle.None;
            }
        }

        /// <summary>
        /// Enables the grid of a chart.
        /// </summary>
        /// <param name="model">Plot model reference.</param>
        private void ShowGrid(PlotModel model)
        {
            // A null model is ignored here as well, mirroring HideGrid.
            if (model == null)
                return;
            // Dash is set on both major and minor lines of every axis, so grids that were styled
            // differently before become dashed after a hide and show cycle.
            foreach (var axis in model.Axes)
            {
                axis.MajorGridlineStyle = LineStyle.Dash;
                axis.MinorGridlineStyle = LineStyle.Dash;
            }
        }

        #endregion

        #region "Plugn methods"

        /// <summary>
        /// The key is the same object the create methods return, or the trending view itself. The
        /// sections do not return after a match, so every view whose key matches is toggled.
        /// </summary>
        internal void ToggleGrid(object chartKeyInstance)
        {
            // Without this guard a null key would match the trending section when no trending view
            // exists, because tView would also be null.
            if (chartKeyInstance == null)
            {
                return;
            }
            //************************************
            //Trending
            TrendingView tView = TrendingView?.View as TrendingView;

            if (tView == chartKeyInstance)
            {
                // EyeChart starts with Grid set to true, so the first toggle on a fresh chart sets
                // the flag to false and hides the lines.
                TrendingView.Grid = !TrendingView.Grid;
                if (TrendingView.Grid)
                {
                    // Unlike ShowGrid, only the major lines of the first axis change here. The
                    // minor lines and any other axes keep their style.
                    tView.Model.Axes[0].MajorGridlineStyle = LineStyle.Dash;
                }
                else
                {
                    tView.Model.Axes[0].MajorGridlineStyle = LineStyle.None;
                }
            }
            
            //******************************
            //Harmonics
            HarmonicsTab harmTab = HarmonicsView?.View as HarmonicsTab;
            if (harmTab != null)
            {
                // The harmonics tab is keyed by its _grdHarmonic control, which is also what
                // CreateHarmonicsTab returns.
                if (harmTab._grdHarmonic == chartKeyInstance)
                {
                    HarmonicsView.Grid = !HarmonicsView.Grid;

                    if (HarmonicsView.Grid)
                    {
                        // The harmonics tab draws its own grid through SetGrid and RemoveGrid
                        // rather than through ShowGrid and HideGrid.
                        harmTab.SetGrid();
                    }
                    else
                    {
                        harmTab.RemoveGrid();
                    }   
                }
            }

            //********************************
            //Triangle
            TriangleTab triangle = TriangleView?.View as TriangleTab;
            if (triangle != null)
            {
                // The triangle and phasor tabs are keyed by their ChartGrid, which is the value
                // their create methods return.
                if (triangle.ChartGrid == chartKeyInstance)
                {
                    TriangleView.Grid = !TriangleView.Grid;
                    if (TriangleView.Grid)
                    {
                        ShowGrid(triangle.ChartGrid.Chart.Model);
                    }
                    else
                    {
                        HideGrid(triangle.ChartGrid.Chart.Model);
                    }   
                }
            }

            //*******************************
            //Phasor

            PhasorsTab phasorsTab = PhasorsView?.View as PhasorsTab;

            // The null check comes first so that a missing phasor view is never dereferenced.
            if (phasorsTab != null && phasorsTab.ChartGrid == chartKeyInstance)
            {
                PhasorsView.Grid = !PhasorsView.Grid;
                if (PhasorsView.Grid)
                {
                    ShowGrid(phasorsTab.ChartGrid.Chart.Model);
                }
                else
                {
                    HideGrid(phasorsTab.ChartGrid.Chart.Model);
                }
            }
        }

        /// <summary>
        /// The first matching view wins and its stored flag is returned. The flag reports what was
        /// last set through ToggleGrid or the EyeChart constructor, not what the chart axes
        /// currently show.
        /// </summary>
        internal bool IsGridShown(object chartKeyInstance)
        {

            // The null test matters here because a missing trending view yields null, which would
            // otherwise equal a null key.
            if (chartKeyInstance != null && (TrendingView?.View as TrendingView) == chartKeyInstance)
            {
                return TrendingView.Grid;
            }
            
            HarmonicsTab harms = HarmonicsView?.View as HarmonicsTab;

            if (harms != null && harms._grdHarmonic == chartKeyInstance)
            {
                return HarmonicsView.Grid;
            }

            TriangleTab triangle = TriangleView?.View as TriangleTab;

            if (triangle != null && triangle.ChartGrid == chartKeyInstance)
            {
                return TriangleView.Grid;
            }

            PhasorsTab ptab = PhasorsView?.View as PhasorsTab;

            if (ptab != null && ptab.ChartGrid == chartKeyInstance)
            {
                return PhasorsView.Grid;
            }

            // An unknown key, or a null key that matches no tab, reports the grid as hidden.
            return false;
        }

        /// <summary>
        /// Each kind of view refits in its own way. Trending and phasors reset all axes, harmonics
        /// uses its own AutoFit, and the triangle chart fits to the powers currently selected in
        /// its PowerLogic.
        /// </summary>
        internal void AutoFitView(object chartKeyInstance)
        {
            if (chartKeyInstance == null)
            {
                return;
            }

            //Trending
            TrendingView trend = TrendingView?.View as TrendingView;
            if (trend == chartKeyInstance)
            {
                trend.ResetAllAxes();
            }
            //***************************************
            //Harmonicas
            HarmonicsTab harms = HarmonicsView?.View as HarmonicsTab;

            if (harms != null && harms._grdHarmonic == chartKeyInstance)
            {
                harms.AutoFit();
            }

            //*********************************
            //Triangle
            TriangleTab triangle = TriangleView?.View as TriangleTab;

            if (triangle != null && triangle.ChartGrid == chartKeyInstance)
            {
                // The fit is limited to the selected powers, so powers that are not selected do
                // not widen the range.
                triangle.ChartGrid.Chart.AutoFit(triangle.PowerLogic.SelectedPowers);
            }

            //*************************************
            //Phasors

            PhasorsTab ptab = PhasorsView?.View as PhasorsTab;

            if (ptab != null && ptab.ChartGrid == chartKeyInstance)
            {
                ptab.ChartGrid.Chart.ResetAllAxes();
            }
        }
        /// <summary>
        /// These calls use direct casts instead of as-casts, so a view of another type throws
        /// InvalidCastException rather than being skipped. A view that was never created is skipped
        /// through the null-conditional access.
        /// </summary>
        internal void StartTabs()
        {
            // The trending view is not started here, so only the three tabs are covered.
            HarmonicsTab harms = (HarmonicsTab)HarmonicsView?.View;
            if (harms != null)
            {
                harms.Start();
            }
            TriangleTab tri = (TriangleTab)TriangleView?.View;
            tri?.Start();

            PhasorsTab pha = (PhasorsTab)PhasorsView?.View;
            pha?.Start();
        }
        /// <summary>
        /// This mirrors StartTabs and stops only the views that exist. The trending view is again
        /// left out.
        /// </summary>
        internal void StopTabs()
        {
            HarmonicsTab harms = (HarmonicsTab)HarmonicsView?.View;
            harms?.Stop();
            TriangleTab tri = (TriangleTab)TriangleView?.View;
            tri?.Stop();

            PhasorsTab pha = (PhasorsTab) PhasorsView?.View;
            pha?.Stop();
        }

        /// <summary>
        /// Null is returned when there is no current data or no harmonics list. In that case the
        /// existing HarmonicsView stays in place and keeps running.
        /// </summary>
        internal Grid CreateHarmonicsTab(bool autoStart)
        {

            if (_handler.CurrentData == null)
                return null;
            if (_handler.CurrentData.HarmonicsPlotList == null)
                return null;

            // The new tab is built and initialized before the old one is stopped. If construction
            // throws, the previous view is left running and stored.
            HarmonicsTab tab = new HarmonicsTab(_handler.CurrentData.HarmonicsPlotList, _handler.Equipment);

            tab.InitializeTab();

            // The view it replaces is stopped: nothing reaches it afterwards to stop its reading.
            (HarmonicsView?.View as HarmonicsTab)?.Stop();
            // A new EyeChart starts with Grid set to true, so the grid flag is reset for the
            // replacement view.
            HarmonicsView = new EyeChart(tab);

            // With autoStart false, the tab stays idle until StartTabs runs.
            if (autoStart)
                tab.Start();

            // The returned control becomes the key that ToggleGrid, IsGridShown and AutoFitView
            // compare against.
            return tab._grdHarmonic;
        }
        /// <summary>
        /// This follows the same sequence as CreateHarmonicsTab: check the data, build and
        /// initialize the tab, stop the old one, store and optionally start the new one, and return
        /// its ChartGrid as the key.
        /// </summary>
        internal TrianglePowerChartGrid CreateTriangleTab(bool autoStart)
        {
            if (_handler.CurrentData == null)
                return null;

            if (_handler.CurrentData.TrianglePower == null)
                return null;

            TriangleTab tab = new TriangleTab(_handler.CurrentData.TrianglePower,_handler.Equipment);

            // The three flags are passed to the tab's initializer as they stand.
            tab.InitializeTab(true, false, true);

            // The view it replaces is stopped: nothing reaches it afterwards to stop its reading.
            (TriangleView?.View as TriangleTab)?.Stop();
            TriangleView = new EyeChart(tab);

            if (autoStart)
                tab.Start();

            return tab.ChartGrid;
        }

        /// <summary>
        /// Null is returned when there is no current data or no phasor data, and the old
        /// PhasorsView is then kept unchanged.
        /// </summary>
        internal PhasorsChartGrid CreatePhasorsTab(bool autoStart)
        {

            if (_handler.CurrentData == null)
                return null;

            if (_handler.CurrentData.Phasors == null)
                return null;

            PhasorsTab tab = new PhasorsTab(_handler.CurrentData.Phasors, _handler.Equipment);

            tab.InitializeTab(true, true, true);

            // The view it replaces is stopped: nothing reaches it afterwards to stop its reading.
            (PhasorsView?.View as PhasorsTab)?.Stop();
            PhasorsView = new EyeChart(tab);

            if (autoStart)
                tab.Start();

            return tab.ChartGrid;
        }
        /// <summary>
        /// The new view is returned but not stored in TrendingView. The grid, fit and refresh
        /// methods reach a trending view only through that property.
        /// </summary>
        internal TrendingView CreateTrendingView(MultiViewGrid multiView)
        {
            TrendingView trend = new TrendingView(_handler, multiView);
            // The plot model is built before the view is returned, so the caller receives a chart
            // with its axes already in place.
            trend.BuildPlotModel(true);
            return trend;
        }

        /// <summary>
        /// This simply delegates to StopTabs, so the same three tabs are stopped.
        /// </summary>
        internal void StopAllTabs()
        {
            StopTabs();
        }

        /// <summary>
        /// Updates the series and axes of the trending view under the trending lock.
        /// </summary>
        internal void RefreshTrendingViewLocked()
        {
            // The lock is static, so refreshes from every TheEyeCharts instance are serialized
            // with any other code that locks trendingViewLock.
            lock (trendingViewLock)
            {
                // A missing wrapper or view makes the refresh a no-op rather than an error.
                if (TrendingView != null && TrendingView.View != null)
                {
                    (TrendingView.View as TrendingView).UpdateSeriesAndAxes();
                }
            }
        }
        #endregion
        /// <summary>
        /// It is a class mode
        /// </summary>
        public class EyeChart
        {
            /// <summary>
            /// The view.
            /// </summary>
            private object _view;
            /// <summary>
            /// Constructor in where view is the chart 
            /// </summary>
            /// <param name="content">The view.</param>
            public EyeChart(object content)
            {
                // The view is stored as a plain object, and callers recover its type with casts.
                View = content;
                // Every chart starts with its grid flag on. ToggleGrid inverts this flag and then
                // applies the new value to the axes.
                Grid = true;
            }

            /// <summary>
            /// The view content of the chart.
            /// </summary>
            public object View
            {
                get { return _view; }
                set { _view = value; }
            }

            /// <summary>
            /// Indicates if show or not the grid.
            /// </summary>
            private bool _grid;
            /// <summary>
            /// Indicates whether this instance is grid.
            /// </summary>
            /// <value><c>true</c> if grid; otherwise, <c>false</c>.</value>
            public bool Grid
            {
                get { return _grid; }
                set { _grid = value; }
            }
        }
    }
}
