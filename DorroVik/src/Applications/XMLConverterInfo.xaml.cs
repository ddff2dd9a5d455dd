/*
 * Dialog window that collects company name, installation code, set code, company code and
 * measurement type, and reports through IsValid whether the user confirmed. The four text
 * properties accept only non-blank values: a blank entry keeps the previous value and paints the
 * matching text box border red, while a valid one clears the border and raises PropertyChanged. OK
 * closes the window only when company name, installation code and set code hold values. Cancel
 * always closes it with IsValid false.
 */
using DorroVik.Data;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static DorroVik.Utils;
using QEE761;

namespace DorroVik.Applications
{
    /// <summary>
    /// Interaction logic for XMLConverterInfo.xaml
    /// </summary>
    public partial class XMLConverterInfo : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Backing fields stay null until the matching setter first accepts a non-blank value.
        /// </summary>
        private string _companyName;
        private string _installationCode;
        private string _setCode;
        private string _companyCode;
        private TipoDeMedicao _measureType;

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public string CompanyName { 
            get { return _companyName; } 
            set {
                // A blank value does not clear the field, so the property keeps its last valid
                // value while the box shows red.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    _companyName = value;
                    NotifyPropertyChanged("CompanyName");
                    CompanyNameTB.BorderBrush = Brushes.Transparent;
                }
                else
                {
                    CompanyNameTB.BorderBrush = Brushes.Red;
                }

            } }
        public string InstallationCode { 
            get { return _installationCode; } 
            set {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    _installationCode = value;
                    NotifyPropertyChanged("InstallationCode");
                    InstallationTB.BorderBrush = Brushes.Transparent;
                }
                else
                {
                    InstallationTB.BorderBrush = Brushes.Red;
                }
            } }
        public string SetCode { 
            get { return _setCode; } 
            set {
                if (!String.IsNullOrWhiteSpace(value)) {
                    _setCode = value;
                    NotifyPropertyChanged("SetCode");
                    SetCodeTB.BorderBrush = Brushes.Transparent;
                }
                else
                {
                    SetCodeTB.BorderBrush = Brushes.Red;
                }
            } }
        public string CompanyCode { 
            get { return _companyCode; } 
            set {
                if (!String.IsNullOrWhiteSpace(value)) {
                    _companyCode = value;
                    NotifyPropertyChanged("CompanyCode");
                    CompanyCodeTB.BorderBrush = Brushes.Transparent;
                }
                else
                {
                    CompanyCodeTB.BorderBrush = Brushes.Red;
                }
            }
        }
        /// <summary>
        /// Unlike the text properties, this setter touches no control, which is why the constructor
        /// can assign it before InitializeComponent creates the text boxes.
        /// </summary>
        public TipoDeMedicao MeasureType {
            get { return _measureType; } 
            set {
                _measureType = value;
                NotifyPropertyChanged("MeasureType");
            }
        }
        
        #endregion
        /// <summary>
        /// Set to true only by a successful OK and to false by Cancel. Closing the window any other
        /// way leaves its earlier value, which is false for a new window.
        /// </summary>
        public bool IsValid { get; private set; }

        public XMLConverterInfo()
        {
            MeasureType = TipoDeMedicao.Permanente;
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // CompanyCode is not part of this check. Because the setters reject blanks, these
            // tests pass once each property has received a non-blank value at some point. If any
            // test fails, the window stays open with no message.
            if (!String.IsNullOrWhiteSpace(CompanyName) &&
                !String.IsNullOrWhiteSpace(InstallationCode) &&
                !String.IsNullOrWhiteSpace(SetCode))
            {
                IsValid = true;
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsValid = false;
            Close();
        }
        protected void NotifyPropertyChanged(string name)
        {
            // The null check skips raising the event when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Plain flag with no notification or validation; nothing in this window reads it.
        /// </summary>
        public bool ValidRegsExport { get; set; }
    }
}
