/*
 * Backs the language preference. When the language editor loads, its selected index is set from
 * the saved Idioma setting. When the preference is committed, the Tag of the chosen ComboBoxItem
 * is taken as a culture name and applied. The two int properties raise PropertyChanged only when
 * their value actually changes.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DorroVik.Themes;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for RegionalTab.xaml
    /// </summary>
    public partial class RegionalTab : StackPanel, INotifyPropertyChanged
    {
        public RegionalTab()
        {
            this.InitializeComponent();
        }

        int _LanguageSelectedIndex;
        public int LanguageSelectedIndex
        {
            get
            {
                return _LanguageSelectedIndex;
            }
            set
            {
                if (value != _LanguageSelectedIndex)
                {
                    _LanguageSelectedIndex = value;
                    this.NotifyPropertyChanged("LanguageSelectedIndex");
                }
            }
        }

        int _selectedLanguage;
        public int SelectedLanguage
        {
            get
            {
                return _selectedLanguage;
            }
            set
            {
                if (value != _selectedLanguage)
                {
                    _selectedLanguage = value;
                    this.NotifyPropertyChanged("SelectedLanguage");
                }
            }
        }

        /// <summary>
        /// Does nothing unless ThemeLoader.HasRegionalPreferences is true. The sender is the
        /// ComboBox because PreferenceItem.CommitPreference passes its Content, and the selected
        /// item's Tag holds the culture name.
        /// </summary>
        private void prefLanguage_CommittedPreference(object sender)
        {
            if (ThemeLoader.HasRegionalPreferences)
            {
                ComboBox comboBox = sender as ComboBox;
                ComboBoxItem comboBoxItem = comboBox.SelectedItem as ComboBoxItem;

                string value = comboBoxItem.Tag as string;

                this.ChangeLanguage(value);
            }
        }

        /// <summary>
        /// The culture lookup runs first, so a name it rejects throws before anything changes.
        /// Choosing the language that is already saved does nothing.
        /// </summary>
        private void ChangeLanguage(string lang)
        {
            try
            {
                CultureInfo ci = ThemeLoader.GetThemeLanguage(lang);

                if (Properties.Settings.Default.Idioma != lang)
                {
                    // This only changes the in-memory setting; it is persisted when
                    // Properties.Settings.Default.Save runs, as it does right after committing in
                    // Preferences.Save.
                    Properties.Settings.Default.Idioma = lang;
                    // Switches both cultures of the current thread, then tries Utils.Localizar
                    // with any failure ignored, and finally shows the restart notice.
                    Dispatcher.CurrentDispatcher.Thread.CurrentCulture = ci;
                    Dispatcher.CurrentDispatcher.Thread.CurrentUICulture = ci;
                    try
                    {
                        Utils.Localizar(ci);
                    }
                    catch
                    {
                    }
                    Utils.ShowInfo("PREF_MudancaIdiomaPrecisaReiniciar");
                }
            }
            catch
            {
                // Any failure, including a null combo box or selection, resets the selection index
                // from the stored setting.
                this.LanguageSelectedIndex = Properties.Settings.Default.Idioma == "pt-BR" ? 0 : (Properties.Settings.Default.Idioma == "es-ES") ? 1 : 2;
            }
        }

        private void prefLanguage_Loaded(object sender, RoutedEventArgs e)
        {
            // Maps "pt-BR" to 0, "es-ES" to 1, and any other value, null included, to 2.
            this.LanguageSelectedIndex = Properties.Settings.Default.Idioma == "pt-BR" ? 0 : (Properties.Settings.Default.Idioma == "es-ES") ? 1 : 2;
        }

        #region InotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises only when at least one handler is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
