/*
 * Backstage panel for the signed-in user: changing the password, logging off, editing the profile,
 * setting an avatar and opening the group and credit grids. It holds a LoginInformation that is
 * refilled from Login.Credentials each time LoggedIn fires. Every setter of that object raises
 * PropertiesChanged, so the panel resets the flag after a load, after a successful update and
 * after logoff. The password boxes call Clear on every change, so old error and success messages
 * vanish once the user edits a field.
 */
using DorroVik.Properties;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;
using DorroVik.Controls;
using System.Linq;

namespace DorroVik
{
    public partial class LoginBackstagePane : StackPanel
    {
        /// <summary>
        /// The avatar file size limit is checked against the file on disk, before the image is
        /// re-encoded.
        /// </summary>
        const long MAXIMUM_FILE_SIZE = 100000; //in bytes

        #region Public Properties

        public LoginInformation LoginInfo { get; set; } //database information about the user

        #endregion

        #region Constructor

        public LoginBackstagePane()
        {
            LoginInfo = new LoginInformation();

            // substitui os event handlers em vez de duplicar
            Login.Credentials.LoggedIn -= LoadLoginInformation;
            Login.Credentials.LoggedIn += LoadLoginInformation;

            InitializeComponent();
        }
        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Looks up into the database for the user's information.
        /// </summary>
        void LoadLoginInformation(object sender, EventArgs e)
        {
            // Filling LoginInfo goes through its setters, each of which sets PropertiesChanged to
            // true.
            Login.Credentials.LoadUserInformation(LoginInfo);
            LoginInfo.PropertiesChanged = false; //the information above was loaded properly so the current value of the properties is identical to the one on the database.               
        }
        /// <summary>
        /// Clears all the working boxes.
        /// </summary>
        void Clear()
        {
            // Called from each PasswordChanged handler, so typing in any box resets the borders
            // and hides both messages.
            txtOldPass.BorderBrush = Brushes.DarkGray;
            txtNewPass.BorderBrush = Brushes.DarkGray;
            txtConfirmationNewPass.BorderBrush = Brushes.DarkGray;
            lblChangePassError.Visibility = Visibility.Hidden;
            lblChangePassSuccess.Visibility = Visibility.Hidden;
        }
        #endregion Private Methods

        #region UI Callbacks

        #region Alterar Senha Click
        /// <summary>
        /// This method request the server through Login.Credentials.ChangePassword to
        /// check if the password colected in the text box is valid
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs doesn't used</param>
        private void btnAlterarSenha_Click_1(object sender, RoutedEventArgs e)
        {
            // Checks run in this order: confirmation mismatch, empty old or new password, new
            // equal to old, then the server call. A mismatch clears only the two new-password
            // boxes and keeps the old password.
            if (txtConfirmationNewPass.Password != txtNewPass.Password)
            {
                txtNewPass.BorderBrush = Brushes.Red;
                txtConfirmationNewPass.BorderBrush = Brushes.Red; ;
                txtNewPass.Password = string.Empty;
                txtConfirmationNewPass.Password = string.Empty;
                // The label is shown only after the boxes are emptied, because emptying them
                // raises PasswordChanged, whose handler calls Clear and hides both labels.
                lblChangePassError.Visibility = Visibility.Visible;
                lblChangePassError.Content = Utils.StringLocalizavel("LOGIN_SenhasDigitadasNaoConferem");
                return;
            }
            if (String.IsNullOrEmpty(txtOldPass.Password) || String.IsNullOrEmpty(txtNewPass.Password))
            {
                txtOldPass.Password = string.Empty;
                txtNewPass.Password = string.Empty;
                txtConfirmationNewPass.Password = string.Empty;
                lblChangePassError.Visibility = Visibility.Visible;
                lblChangePassError.Content = Utils.StringLocalizavel("LOGIN_OValorDeSenhaNaoPodeSerVazio");
                return;
            }
            if (txtOldPass.Password == txtNewPass.Password)
            {
                txtOldPass.Password = string.Empty;
                txtNewPass.Password = string.Empty;
                txtConfirmationNewPass.Password = string.Empty;
                lblChangePassError.Visibility = Visibility.Visible;
                lblChangePassError.Content = Utils.StringLocalizavel("LOGIN_AsSenhasSaoIguais");
                return;
            }
            if (Login.Credentials.ChangePassword(Login.Credentials.UserName, txtNewPass.Password, txtOldPass.Password))
            {
                // Stored login data is updated only when saving is enabled, so a later automatic
                // login uses the new password.
                if (Settings.Default.IsLoginDataSaved)
                    Login.StoreCredentials(Login.Credentials.UserName, txtNewPass.Password); //In case we are saving the last user login information, we must update it                              
                txtOldPass.Password = string.Empty;
                txtNewPass.Password = string.Empty;
                txtConfirmationNewPass.Password = string.Empty;
                lblChangePassSuccess.Visibility = Visibility.Visible;
                lblChangePassSuccess.Content = Utils.StringLocalizavel("LOGIN_ASenhaFoiModificada");
            }
            else
            {
                // A rejected change clears only the old password box, so the user can retype it
                // without re-entering the new one.
                txtOldPass.BorderBrush = Brushes.Red;
                txtOldPass.Password = string.Empty;
                lblChangePassError.Visibility = Visibility.Visible;
                lblChangePassError.Content = Utils.StringLocalizavel("LOGIN_SenhaAntigaEhInvalida");
            }
        }
        #endregion

        #region Encerrar Sessão Click
        /// <summary>
        /// This method sends a log off request to Login.Credentials to close the user session and change the backstage
        /// options available.
        /// </summary>
        /// <param name="sender">The control that called the event</param>
        /// <param name="e">A EventArgs empty</param>
        private void btnEncerrarSesssao_Click_1(object sender, RoutedEventArgs e)
        {
            // After logoff the messages are hidden and the edited-profile flag is cleared.
            Login.Credentials.Logoff();
            lblChangePassError.Visibility = Visibility.Hidden;
            lblChangePassSuccess.Visibility = Visibility.Hidden;


            this.LoginInfo.PropertiesChanged = false;
            // Forces the main window to read its bound Title again after logoff.
            System.Windows.Data.BindingOperations.GetBindingExpression(Application.Current.MainWindow, Window.TitleProperty).UpdateTarget();
            Utils.ClearStatus();
        }
        #endregion

        #region On Text Changed

        private void txtOldPass_PasswordChanged_1(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void txtNewPass_PasswordChanged_1(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private void txtConfirmationNewPass_PasswordChanged_1(object sender, RoutedEventArgs e)
        {
            Clear();
        }
        #endregion

        #region Modificar Cadastro Click

        private void btnModificarCadastro_Click_1(object sender, RoutedEventArgs e)
        {
            // PropertiesChanged is cleared only when the update succeeds, so a failed update
            // leaves the edits flagged as unsaved.
            if (IsLoginInformationValid)                
                if (Login.Credentials.UpdateUserInfo(LoginInfo))
                    LoginInfo.PropertiesChanged = false;
        }

        #endregion Modificar Cadastro Click Method

        #endregion UI Callbacks

        #region Validation Methods

        public bool IsLoginInformationValid
        {
            get
            {                       
                return true;
            }
        }

        /// <summary>
        /// Keeps only the digits and picks a pattern by their count; an empty input, or one without
        /// digits, is returned as given. For example, "11 98765-4321" has 11 digits, the first is
        /// not '0', so it becomes "(11) 98765-4321".
        /// </summary>
        private string FormatPhone(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return phone;

            var formattedPhone = new String(phone.Where(Char.IsDigit).ToArray());
            if (string.IsNullOrEmpty(formattedPhone))
                return phone;
            // The digits are parsed as a double so that the custom numeric format can lay them
            // out; at most 15 digits reach a pattern.
            double numberValue = double.Parse(formattedPhone);

            switch (formattedPhone.Length)
            {
                //XXXX-XXXX
                case 8:
                    return string.Format("{0:####-####}", numberValue);
                //XXXXX-XXXX
                case 9:
                    return string.Format("{0:#####-####}", numberValue);
                //(XX) XXXX-XXXX
                case 10:
                    return string.Format("{0:(##) ####-####}", numberValue);
                //(0XX) XXXX-XXXX OU (XX) XXXXX-XXXX
                case 11:
                    if (formattedPhone[0] == '0')
                        return string.Format("{0:(###) ####-####}", numberValue);
                    else
                        return string.Format("{0:(##) #####-####}", numberValue);
                //(0XX) XXXXX-XXXX OU XXX XXX XXX XXXX
                case 12:
                    if (formattedPhone[0] == '0')
                        return string.Format("{0:(###) #####-####}", numberValue);
                    else
                        return string.Format("{0:### ### ### ###}", numberValue);
                //X XXX XXX XXX XXXX
                case 13:
                    return string.Format("{0:# ### ### ### ###}", numberValue);
                //XX XXX XXX XXX XXXX
                case 14:
                    return string.Format("{0:## ### ### ### ###}", numberValue);
                //XXX XXX XXX XXX XXXX
                case 15:
                    return string.Format("{0:### ### ### ### ###}", numberValue);
                // Fewer than 8 digits or more than 15 give null.
                default:
                    return null;
            }
        }
        #endregion

        #region btnAvatar Click
        private void btnAvatar_Click_1(object sender, RoutedEventArgs e)
        {
            // The chosen image is limited to 100000 bytes, loaded, re-encoded as JPEG, and stored
            // as bytes in LoginInfo.Avatar.
            PowerOpenDialog dlg = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.PNG, Utils.StringLocalizavel("LOGIN_SelecioneFoto"));
            if (dlg.Execute == true)
            {
                try
                {
                    FileInfo file = new FileInfo(dlg.FileName);
                    if (file.Length > MAXIMUM_FILE_SIZE)
                    {
                        // The thrown exception is caught by the empty catch below, so after the
                        // error message LoginInfo.Avatar stays unchanged.
                        Utils.ShowError("AVATAR_NaoMaisQue100KB", "");
                        throw new ArgumentException();
                    }

                    BitmapImage avatar = new BitmapImage();
                    avatar.BeginInit();
                    avatar.UriSource = new Uri(dlg.FileName, UriKind.RelativeOrAbsolute);
                    // OnLoad reads the whole image during EndInit, so the file is not kept open
                    // afterwards.
                    avatar.CacheOption = BitmapCacheOption.OnLoad;
                    avatar.EndInit();

                    byte[] image;
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(avatar));
                    using (MemoryStream ms = new MemoryStream())
                    {
                        encoder.Save(ms);
                        // Any error while loading or encoding is swallowed as well, leaving the
                        // previous avatar in place.
                        image = ms.ToArray();
                    }

                    LoginInfo.Avatar = image;
                }
                catch { }
            }
        }
        #endregion btnAvatar Click

        #region btnMeusGrupos Click

        private void btnMeusGrupos_Click_1(object sender, RoutedEventArgs e)
        {
            MyGroupsGrid grid = new MyGroupsGrid();
            // The modal window opens only if the grid loaded its data; otherwise nothing is shown.
            if (grid.HasLoadedSuccessfully)
            {
                DorroVik.EmptyWindow window = new DorroVik.EmptyWindow(grid, Utils.StringLocalizavel("BUTTON_FecharEdicao"));
                window.ShowDialog();
            }
        }

        #endregion btnMeusGrupos Click Method

        #region btnGerenciarCreditos Click

        private void btnGerenciarCreditos_Click_1(object sender, RoutedEventArgs e)
        {
            ManageCreditsGrid grid = new ManageCreditsGrid();
            // Same pattern as the groups button: the grid opens in a modal window only after it
            // has loaded.
            if (grid.HasLoadedSuccessfully)
            {
                DorroVik.EmptyWindow window = new DorroVik.EmptyWindow(grid, Utils.StringLocalizavel("BUTTON_FecharEdicao"));
                window.ShowDialog();
            }
        }

        #endregion btnGerenciarCreditos Click Method

    }
}
