/*
 * Drives a weather user control. It loads the saved location and unit system from application
 * settings, asks the weather provider for a report, and binds each report that the
 * UpdateWeatherReport event delivers to an ObjectDataProvider resource. A settings popup lets the
 * user search locations, pick one and switch between Fahrenheit and Celsius, and each such change
 * requests a fresh report. Location searches run on a BackgroundWorker, and a flag lets only one
 * run at a time. Settings go into the in-memory settings object often but reach disk only on OK or
 * unload, and Cancel reloads the saved copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Windows.Data;

namespace WeatherReaderMVC
{
    /// <summary>
    /// Interaction logic for WeatherReaderUI.xaml
    /// </summary>
    public partial class WeatherReaderUI : UserControl
    {
        #region Data

        /// <summary>
        /// Source of reports and location searches. Its UpdateWeatherReport event delivers each
        /// report as the sender, or a null sender on failure.
        /// </summary>
        private IWeatherDataProvider weatherProvider;
        /// <summary>
        /// Resources from the control's XAML. Setting ObjectInstance on them updates whatever is
        /// bound to the search results and to the current report.
        /// </summary>
        private ObjectDataProvider searchResultsProvider;
        private ObjectDataProvider weatherReportProvider;
        /// <summary>
        /// Created as MsnLocation in the constructor. loadSettings and storeSettings cast it to
        /// MsnLocation, so assigning a location of another type would make those casts throw.
        /// </summary>
        private Location currentLocation;
        private UnitsSystems unitsSystem;
        /// <summary>
        /// Latest trimmed search text. It starts null, so the first TextChanged always dispatches a
        /// search.
        /// </summary>
        private string pendingSearchQuery;
        /// <summary>
        /// Set on the UI thread when a worker starts. It is cleared inside the worker once its
        /// result matches the latest text.
        /// </summary>
        private bool aSearchRequestIsInProgress;
        private BackgroundWorker backgroundHandleSearchRequest;
        /// <summary>
        /// Non-null only while the connection error text is shown. mainGridBackground keeps the
        /// grid's background so it can be restored when the text is removed.
        /// </summary>
        private TextBlock errorTextBlock;
        private Brush mainGridBackground;

        #endregion

        public void ShowButtons(bool show)
        {
        }

        public void HideMinMax()
        {
        }

        public bool Minimized
        {
            get { return (bool)GetValue(MinimizedProperty); }
            set { SetValue(MinimizedProperty, value); }
        }

        /// <summary>
        /// When Minimized becomes true, the callback shows MiniGrid and collapses MainGrid. When it
        /// becomes false, the callback changes nothing, so minmaxBtn_Click restores the grids
        /// itself.
        /// </summary>
        public static readonly DependencyProperty MinimizedProperty =
            DependencyProperty.Register("Minimized", typeof(bool), typeof(WeatherReaderUI),
                new UIPropertyMetadata(false, new PropertyChangedCallback(MinimizedPropertyChanged)));

        private static void MinimizedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if ((bool)args.NewValue)
            {
                ((WeatherReaderUI)sender).MiniGrid.Visibility = Visibility.Visible;
                ((WeatherReaderUI)sender).MainGrid.Visibility = Visibility.Collapsed;
            }
        }

        public bool HideMinimizeButton
        {
            get { return (bool)GetValue(HideMinimizeButtonProperty); }
            set { SetValue(HideMinimizeButtonProperty, value); }
        }

        /// <summary>
        /// When this becomes true, the callback calls HideMinMax. Setting it back to false does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty HideMinimizeButtonProperty =
            DependencyProperty.Register("HideMinimizeButton", typeof(bool), typeof(WeatherReaderUI),
                new UIPropertyMetadata(false, new PropertyChangedCallback(HideMinimizeButtonPropertyChanged)));

        private static void HideMinimizeButtonPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if ((bool)args.NewValue)
            {
                ((WeatherReaderUI)sender).HideMinMax();
            }
        }

        /// <summary>
        /// Cleared when the settings popup opens and set again when the retract animation
        /// completes.
        /// </summary>
        bool completedAnimation = true;

        public WeatherReaderUI()
        {
            // Must run first, because it creates the named elements used below, such as MainGrid,
            // SettingsPopup and WeatherReader.
            this.InitializeComponent();

            // Created before loadSettings, which casts it to MsnLocation to fill in the location
            // code.
            currentLocation = new MsnLocation();
            loadSettings();

            weatherProvider = new MsnWeatherDataProvider();
            // Removing the handler before adding it keeps it attached only once.
            weatherProvider.UpdateWeatherReport -= new EventHandler(weatherProvider_UpdateWeatherReport);
            weatherProvider.UpdateWeatherReport += new EventHandler(weatherProvider_UpdateWeatherReport);
            // Fetched before the first report request, so weatherReportProvider is already set if
            // the update event fires during that call.
            searchResultsProvider = this.FindResource("searchResults") as ObjectDataProvider;
            weatherReportProvider = this.FindResource("weatherReport") as ObjectDataProvider;
            weatherProvider.GetLatestWeatherReport(currentLocation, unitsSystem);

            SettingsPopup.Opened += new EventHandler(SettingsPopup_Opened);
            SettingsPopup.Closed += new EventHandler(SettingsPopup_Closed);
            // Places the popup relative to the WeatherReader element, shifted 50 units left and
            // 100 units up.
            SettingsPopup.PlacementTarget = WeatherReader;
            SettingsPopup.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            SettingsPopup.HorizontalOffset = -50;
            SettingsPopup.VerticalOffset = -100;
        }

        private void weatherProvider_UpdateWeatherReport(object sender, EventArgs e)
        {
            // A null sender marks a failed update. The grid turns light gray and shows the
            // localized error text, which is added only once however many failures arrive.
            if (sender == null)
            {
                if (errorTextBlock == null)
                {
                    mainGridBackground = this.MainGrid.Background;
                    this.MainGrid.Background = Brushes.LightGray;
                    errorTextBlock = new TextBlock { Text = DorroVik.Utils.StringLocalizavel("ERROR_InternetFailed"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.Bold, FontSize = 14 };
                    this.MainGrid.Children.Add(errorTextBlock);
                }
            }
            else
            {
                // A successful report removes any error text and restores the saved background
                // before the new report is bound.
                if (errorTextBlock != null)
                {
                    this.MainGrid.Children.Remove(errorTextBlock);
                    this.MainGrid.Background = mainGridBackground;
                    errorTextBlock = null;
                }
                // If sender isn't a WeatherReport, the as-cast binds null.
                weatherReportProvider.ObjectInstance = sender as WeatherReport;
            }
        }

        private void retract_Completed(object sender, EventArgs e)
        {
            completedAnimation = true;
        }

        private void SettingsPopup_Closed(object sender, EventArgs e)
        {
        }

        private void SettingsPopup_Opened(object sender, EventArgs e)
        {
            // Only the first open after a completed animation clears the flag. Opens that come
            // before retract_Completed leave it false.
            if (completedAnimation)
            {
                completedAnimation = false;
            }
        }

        private void retract_CurrentTimeInvalidated(object sender, EventArgs e)
        {
        }

        #region Settings

        private void loadSettings()
        {
            ((MsnLocation)currentLocation).LocationCode = DorroVik.Properties.Settings.Default.WeatherLocationCode;
            currentLocation.FullName = DorroVik.Properties.Settings.Default.WeatherFullName;
            currentLocation.Country = DorroVik.Properties.Settings.Default.WeatherCountry;
            currentLocation.State = DorroVik.Properties.Settings.Default.WeatherState;
            currentLocation.City = DorroVik.Properties.Settings.Default.WeatherCity;
            currentLocation.ZipCode = DorroVik.Properties.Settings.Default.WeatherZipCode;
            currentLocation.Longitude = DorroVik.Properties.Settings.Default.WeatherLongitude;
            currentLocation.Latitude = DorroVik.Properties.Settings.Default.WeatherLatitude;
            // Only 'F' selects Imperial; any other stored character gives Metric.
            unitsSystem = DorroVik.Properties.Settings.Default.WeatherDegreeType == 'F' ? UnitsSystems.Imperial : UnitsSystems.Metric;
        }

        /// <summary>
        /// Writes the current location and units into the in-memory settings only; persisting them
        /// to disk needs a separate Save call.
        /// </summary>
        private void storeSettings()
        {
            DorroVik.Properties.Settings.Default.WeatherLocationCode = ((MsnLocation)currentLocation).LocationCode;
            DorroVik.Properties.Settings.Default.WeatherFullName = currentLocation.FullName;
            DorroVik.Properties.Settings.Default.WeatherCountry = currentLocation.Country;
            DorroVik.Properties.Settings.Default.WeatherState = currentLocation.State;
            DorroVik.Properties.Settings.Default.WeatherCity = currentLocation.City;
            int zipCode;
            // Each value goes through ToString and TryParse. A zip code whose text isn't an int is
            // stored as -1.
            DorroVik.Properties.Settings.Default.WeatherZipCode = int.TryParse(currentLocation.ZipCode.ToString(), out zipCode)
                ? zipCode
                : -1;
            double longitude;
            // A longitude or latitude whose text doesn't parse as a double is stored as -1000.
            DorroVik.Properties.Settings.Default.WeatherLongitude = double.TryParse(currentLocation.Longitude.ToString(), out longitude)
                ? longitude
                : -1000;
            double latitude;
            DorroVik.Properties.Settings.Default.WeatherLatitude = double.TryParse(currentLocation.Latitude.ToString(), out latitude)
                ? latitude
                : -1000;
            DorroVik.Properties.Settings.Default.WeatherDegreeType = unitsSystem == UnitsSystems.Imperial ? 'F' : 'C';
        }

        #endregion

        private void searchQueryTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Dispatch an event to handle the search.
            string currentSearchQuery = ((TextBox)sender).Text.Trim();
            // Text that is unchanged after trimming, such as an added trailing space, starts no
            // search.
            if (!(currentSearchQuery.Equals(pendingSearchQuery)))
            {
                pendingSearchQuery = currentSearchQuery;
                // Only dispatch another asynchronous event if no other search requests are pending.
                // If they are pending then once they complete they will check if the user has changed the search
                // again, and they will dispatch their own event to handle the search.
                if (!aSearchRequestIsInProgress)
                {
                    // The flag is set before the worker starts, so later keystrokes only update
                    // pendingSearchQuery until the worker finishes.
                    aSearchRequestIsInProgress = true;
                    backgroundHandleSearchRequest = new BackgroundWorker();
                    backgroundHandleSearchRequest.DoWork += new DoWorkEventHandler(handleSearchRequest);
                    backgroundHandleSearchRequest.RunWorkerAsync();
                }
            }

        }

        /// <summary>
        /// Runs on the BackgroundWorker's thread. For example, if the user types "Par" and then
        /// "Pari" while "Par" is being queried, this same worker runs "Par" and then "Pari" before
        /// clearing the flag.
        /// </summary>
        private void handleSearchRequest(object sender, DoWorkEventArgs e)
        {
            string currentSearchQuery = pendingSearchQuery; // for use after the search request completes.
            searchResultsProvider.ObjectInstance = weatherProvider.QueryLocations(currentSearchQuery);
            // If the search query has been updated while the search request was completing, then the existing query is stale, and another
            // query should be dispatched.
            if (currentSearchQuery.Equals(pendingSearchQuery))
            {
                aSearchRequestIsInProgress = false;
            }
            else
            {
                this.handleSearchRequest(sender, e);
            }
        }

        private void resultsListBox_SelectionChanged(object sender, EventArgs e)
        {
            ListBox lb = sender as ListBox;
            // A cleared selection changes nothing.
            if (lb.SelectedItem == null) { return; }
            currentLocation = lb.SelectedItem as Location;
            // Copies the chosen location into the in-memory settings before requesting its report.
            // A later Cancel reloads the saved settings and discards this choice.
            storeSettings();
            weatherProvider.GetLatestWeatherReport(currentLocation, unitsSystem);
        }

        private void SettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the popup and checks the radio button that matches the current unit system.
            this.SettingsPopup.IsOpen = true;
            if (unitsSystem == UnitsSystems.Imperial)
            {
                this.fahrenheitRadioBtn.IsChecked = true;
            }
            else
            {
                this.celsiusRadioBtn.IsChecked = true;
            }
        }

        private void resultsListBox_PreviewMouseDoubleClick(object sender, EventArgs e)
        {
            // Applies the clicked item as the selection, then closes the popup and saves as OK
            // does. The sender passed on must be the ListBox for the selection step to work.
            resultsListBox_SelectionChanged(sender, e);
            OkBtn_Click(sender, e);
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            // Closes the popup and writes the location and units to disk.
            this.SettingsPopup.IsOpen = false;
            storeSettings();
            DorroVik.Properties.Settings.Default.Save();
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            this.SettingsPopup.IsOpen = false;
            // Reload discards unsaved in-memory changes, such as a location picked from the list.
            // The fields are then refilled from the saved values and the report is fetched again.
            DorroVik.Properties.Settings.Default.Reload();
            this.loadSettings();
            weatherProvider.GetLatestWeatherReport(currentLocation, unitsSystem);
        }

        private void WeatherReader_Unloaded(object sender, EventArgs e)
        {
            // Persists the current location and units whenever the control unloads, even without
            // OK.
            storeSettings();
            DorroVik.Properties.Settings.Default.Save();
        }

        private void celsiusRadioBtn_Checked(object sender, EventArgs e)
        {
            unitsSystem = UnitsSystems.Metric;
            // Each unit change requests a new report in that unit system.
            weatherProvider.GetLatestWeatherReport(currentLocation, unitsSystem);
        }

        private void fahrenheitRadioBtn_Checked(object sender, EventArgs e)
        {
            unitsSystem = UnitsSystems.Imperial;
            weatherProvider.GetLatestWeatherReport(currentLocation, unitsSystem);
        }

        private void minmaxBtn_Click(object sender, RoutedEventArgs e)
        {
            // Switches between the compact and full grids and keeps Minimized in step with the
            // visible grid.
            if (this.Minimized)
            {
                this.Minimized = false;
                this.MiniGrid.Visibility = Visibility.Collapsed;
                this.MainGrid.Visibility = Visibility.Visible;
            }
            else
            {
                this.Minimized = true;
                this.MainGrid.Visibility = Visibility.Collapsed;
                this.MiniGrid.Visibility = Visibility.Visible;
            }
        }

        private void cityHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's URI through the shell and marks the event handled so the control
            // does no navigation of its own.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()));
            e.Handled = true;
        }

        /// <summary>
        /// Lets code outside the class open the settings popup as if its button had been clicked.
        /// </summary>
        internal void Configure()
        {
            this.SettingsBtn_Click(this, new RoutedEventArgs());
        }

        internal void Resize()
        {
            // Toggles the minimized state as if the min/max button had been clicked.
            this.minmaxBtn_Click(this, new RoutedEventArgs());
        }
    }
}
