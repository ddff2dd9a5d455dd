/*
 * Lets the user unregister manually. One button generates an unregister code and shows it, and
 * another saves it to UnregisterCode.pm2 under the default project folder in the personal folder.
 * Unregistered tells the caller the outcome.
 */
using System;
using System.IO;
using System.Windows;

namespace DorroVik
{
    public partial class UnregisterWindow : Window
    {
        public bool Unregistered { get; private set; }

        public UnregisterWindow()
        {
            Utils.SetCursor(Utils.Ponteiro.Arrow);
            InitializeComponent();
        }

        #region [ Componente da Janela ]

        #region [ Botões ]

        /// <summary>
        /// Unregistered becomes true as soon as the code is generated, and both this button and
        /// cancel are disabled, so the window can no longer report false.
        /// </summary>
        private void btnDesregistrarManualmente_Click(object sender, RoutedEventArgs e)
        {
            btnCancel.IsEnabled = false;
            (sender as System.Windows.Controls.Button).IsEnabled = false;
            grdSaveInformation.IsEnabled = true;
            Unregistered = true;
            lblMessage.Visibility = Visibility.Visible;
            txtUnregisterCode.Text = Validation.GenerateUnregisterCode();
        }
        private void btnSalvarDesregistro_Click(object sender, RoutedEventArgs e)
        {
            String filePath = String.Format("{0}\\{1}\\UnregisterCode.pm2", Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProjectUtils.FolderDefault);

            // Overwrites any earlier file; the folder must already exist, because StreamWriter
            // throws otherwise and nothing here catches the exception.
            StreamWriter sw = new StreamWriter(filePath, false);
            sw.WriteLine(txtUnregisterCode.Text);
            sw.Close();

            Unregistered = true;
            MessageBox.Show(String.Format("{0}\n{1}", Utils.StringLocalizavel("LICENSE_DorroVikDesinstalado"), Path.GetFullPath(filePath)), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Unregistered = false;
            Close();
        }

        #endregion

        #endregion
    }
}
