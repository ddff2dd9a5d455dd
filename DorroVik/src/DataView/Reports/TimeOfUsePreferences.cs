/*
 * Preferences panel that binds two time-of-use options straight to the Aneel application settings.
 * Each property reads and writes the setting itself rather than a backing field, and raises
 * PropertyChanged after each write so bound controls refresh.
 */
using System.Windows.Controls;
using System.ComponentModel;

namespace DorroVik.DataView.Reports
{

    /// <summary>
    /// Interação lógica para TimeOfUsePreferences.xaml
    /// </summary>
    public partial class TimeOfUsePreferences : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool UseDefaultTOU
        {
            get { return DorroVik.Properties.Aneel.Default.UseDefaultTimeOfUse; }
            set
            {
                DorroVik.Properties.Aneel.Default.UseDefaultTimeOfUse = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("UseDefaultTOU"));
            }
        }

        public TimeOfUsePreferences()
        {
            InitializeComponent();
            // Writing the current setting back to itself leaves the stored value unchanged but
            // fires PropertyChanged once the XAML is built, so bindings pick up the value.
            UseDefaultTOU = DorroVik.Properties.Aneel.Default.UseDefaultTimeOfUse;
        }

        public string TextDefaultTOU
        {
            get { return DorroVik.Properties.Aneel.Default.DefaultTimeOfUse; }
            set
            {
                DorroVik.Properties.Aneel.Default.DefaultTimeOfUse = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("TextDefaultTOU")); 
            }
        }
    }
}
