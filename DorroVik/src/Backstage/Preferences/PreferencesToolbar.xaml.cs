/*
 * Provides a bar of four buttons, OK, Cancel, Apply and Restore, for a preferences page. The
 * constructor gives all four the same style, looked up in the application resources under a key
 * returned by Utils.StringLocalizavel. Each click handler re-raises the click as the matching
 * public event (Submit, Cancel, Apply, Restore), passing on the original sender and arguments, so
 * the hosting page decides what each button does.
 */
using DorroVik.StatusServices;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for PreferencesToolbar.xaml
    /// </summary>
    public partial class PreferencesToolbar : Grid
    {
        #region "Events"
        /// <summary>
        /// Raised from btnOK_Click; when no handler is attached, the click has no effect.
        /// </summary>
        public event RoutedEventHandler Submit;
        public event RoutedEventHandler Cancel;
        public event RoutedEventHandler Restore;
        public event RoutedEventHandler Apply;
        #endregion

        public PreferencesToolbar()
        {
            InitializeComponent();
            // The named buttons exist only after InitializeComponent has run; if the key is not
            // found in the resources, the "as" cast yields null and the button keeps its default
            // style.
            this.btnOK.Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;
            this.btnCancel.Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;
            this.btnApply.Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;
            this.btnRestore.Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;
        }

        /// <summary>
        /// Every click handler checks for subscribers first, because raising an event that has no
        /// handlers would throw a NullReferenceException.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Submit != null)
            {
                Submit(sender, e);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Cancel != null)
            {
                Cancel(sender, e);
            }
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (Apply != null)
            {
                Apply(sender, e);
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (Restore != null)
            {
                Restore(sender, e);
            }
        }
    }
}
