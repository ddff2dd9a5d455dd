/*
 * Lets the user edit a report comment and tells the caller, through ReportComments and
 * ValidatedText, whether it was accepted. The values passed in are kept so that Cancel, or closing
 * the window without OK or Hide, restores both properties.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace DorroVik.DataView.Charts
{
    /// <summary>
    /// Interaction logic for ReportCommentWindow.xaml
    /// </summary>
    public partial class ReportCommentWindow : Window, INotifyPropertyChanged
    {
        private string _oldComments;
        private bool _status;
        /// <summary>
        /// Set by OK and Hide so the Closing handler leaves their results in place.
        /// </summary>
        private bool _answered;

        [global::System.Reflection.Obfuscation(Feature = "renaming")]
        public string ReportComments { get; set; }

        [global::System.Reflection.Obfuscation(Feature = "renaming")]
        public bool ValidatedText { get; private set; }

        public ReportCommentWindow(string comments, bool status)
        {
            this.InitializeComponent();
            this.ReportComments = comments;

            _oldComments = comments;
            _status = status;
            // Closing the window by its title bar is a Cancel too.
            Closing += (s, e) => { if (!_answered) { ReportComments = _oldComments; ValidatedText = _status; } };

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("ReportComments"));
            }
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            this.ReportComments = _oldComments;
            this.ValidatedText = _status;
            this.Close();
        }

        private void btnOK_Click_1(object sender, RoutedEventArgs e)
        {
            // Accepted only when the text is non-empty; an emptied comment comes back as not
            // validated.
            this.ValidatedText = !string.IsNullOrEmpty(this.ReportComments);
            _answered = true;
            this.Close();
        }

        private void btnHide_Click_1(object sender, RoutedEventArgs e)
        {
            // Hide keeps the edited text but reports it as not validated.
            this.ValidatedText = false;
            _answered = true;
            this.Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
