/*
 * Toolbar grid for choosing a time-of-use profile: its two properties read the profile state from
 * the application's main window, and its two private handlers pass clicks and drop-down openings
 * on to subscribers through its events with the original sender and arguments. The main window
 * must be a MainWindow, or the as-cast yields null and the calls throw.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interação lógica para TimeOfUseTools.xaml
    /// </summary>
    public partial class TimeOfUseTools : Grid
    {
        public event EventHandler ProfileLoadingRequested;
        public event RoutedEventHandler ProfileSelected;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public bool HasAvailableTimeofUseProfiles
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).HasAvailableTimeofUseProfiles;
            }
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public ObservableCollection<ConfigurationProfile> TimeofUseProfiles
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).TimeofUseProfiles;
            }
        }

        public TimeOfUseTools()
        {
            (Application.Current.MainWindow as MainWindow).LoadTOUProfiles();
            // Runs after LoadTOUProfiles so bindings to TimeofUseProfiles and
            // HasAvailableTimeofUseProfiles already find the loaded profiles when the XAML is
            // built.
            InitializeComponent();
        }

        private void ddbTouProfile_Click_1(object sender, RoutedEventArgs e)
        {
            if (ProfileSelected != null) ProfileSelected(sender, e);
        }

        private void btnLoadTouProfiles_DropDownOpened(object sender, EventArgs e)
        {
            if (ProfileLoadingRequested != null) ProfileLoadingRequested(sender, e);
        }
    }
}
