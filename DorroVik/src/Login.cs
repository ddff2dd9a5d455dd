using System;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using IMS.Crypto;
using DorroVik.Properties;

namespace DorroVik
{
    /// <summary>
    /// The user's session with the authentication service, and the management and selling services opened with
    /// it. The saved sign-in keeps the password encrypted in the settings.
    /// </summary>
    public static class Login
    {
        public enum ErrorCodes
        {
            OK,
            InvalidCredentials,
            ServerUnavailable
        }

        private static readonly XMLCrypto crypto = new XMLCrypto(Utils.ImageConverterData());

        public static UserCredentials Credentials { get; } = new UserCredentials();
        public static ManagementService ManagementService { get; private set; }
        public static SellingService SellingService { get; private set; }

        public static string StoredPassword()
        {
            return string.IsNullOrEmpty(Settings.Default.LoginPassword) ? string.Empty : crypto.DecData(Settings.Default.LoginPassword);
        }

        public static void StoreCredentials(string userName, string password)
        {
            Settings.Default.LoginUserName = userName;
            Settings.Default.LoginPassword = crypto.EncData(password);
            Settings.Default.IsLoginDataSaved = true;
            Settings.Default.Save();
        }

        public class UserCredentials
        {
            private AuthService _auth;

            public bool IsLoggedIn { get; private set; }
            public string Session { get; private set; }
            public string UserName { get; private set; }
            public string Name { get; private set; }
            public LoginInformation LoginInfo { get; private set; }

            /// <summary>Raised after each successful sign-in.</summary>
            public event EventHandler LoggedIn;

            public ErrorCodes SignIn(string userName, string password)
            {
                try
                {
                    _auth = new AuthService();
                    if (!_auth.Service.Login(userName, password))
                        return ErrorCodes.InvalidCredentials;
                    Session = _auth.Service.GetSession();
                    UserName = userName;
                    Name = _auth.Service.GetName();
                    LoginInfo = new LoginInformation();
                    LoadUserInformation(LoginInfo);
                    ManagementService = new ManagementService(Session);
                    SellingService = new SellingService(Session);
                    IsLoggedIn = true;
                }
                catch (CommunicationException) { return ErrorCodes.ServerUnavailable; }
                catch (TimeoutException) { return ErrorCodes.ServerUnavailable; }
                LoggedIn?.Invoke(this, EventArgs.Empty);
                return ErrorCodes.OK;
            }

            /// <summary>The old password is checked by signing in with it before the new one is set.</summary>
            public bool ChangePassword(string userName, string newPassword, string oldPassword)
            {
                try
                {
                    return IsLoggedIn && _auth.Service.Login(userName, oldPassword) && _auth.Service.ChangePassword(userName, newPassword);
                }
                catch (CommunicationException) { return false; }
            }

            public void Logoff()
            {
                try { if (IsLoggedIn) _auth.Service.Logoff(); }
                catch (CommunicationException) { }
                catch (TimeoutException) { }
                IsLoggedIn = false;
                Session = UserName = Name = null;
                LoginInfo = null;
                ManagementService?.StopKeepAlive();
                SellingService?.StopKeepAlive();
                ManagementService = null;
                SellingService = null;
            }

            public void LoadUserInformation(LoginInformation info)
            {
                if (_auth == null || Session == null)
                    return;
                AuthenticationSvc.UserInfo user = _auth.Service.GetUserInfo();
                info.UserName = UserName;
                info.Name = user.Name;
                info.Address = user.Address;
                info.Phone = user.Phone;
                info.Occupation = user.Occupation;
                info.Avatar = user.Avatar;
                info.CreationDate = user.CreationDate;
            }

            public bool UpdateUserInfo(LoginInformation info)
            {
                try
                {
                    return IsLoggedIn && _auth.Service.UpdateInfo(new AuthenticationSvc.UserInfo
                    {
                        Name = info.Name,
                        Address = info.Address,
                        Phone = info.Phone,
                        Occupation = info.Occupation,
                        Avatar = info.Avatar,
                        CreationDate = info.CreationDate
                    });
                }
                catch (CommunicationException) { return false; }
            }

            /// <summary>Asks for the user name and password until the sign-in succeeds or the user gives up.</summary>
            public void PromptLogin()
            {
                var user = new TextBox { Text = Settings.Default.LoginUserName, Margin = new Thickness(4) };
                var password = new PasswordBox { Margin = new Thickness(4) };
                var save = new CheckBox { Content = Utils.StringLocalizavel("LOGIN_LembrarSenha"), IsChecked = Settings.Default.IsLoginDataSaved, Margin = new Thickness(4) };
                var error = new TextBlock { Visibility = Visibility.Collapsed, Margin = new Thickness(4) };
                var ok = new Button { Content = Utils.StringLocalizavel("LOGIN_IniciarSessao"), IsDefault = true, Margin = new Thickness(4) };
                var panel = new StackPanel { Margin = new Thickness(8) };
                panel.Children.Add(new TextBlock { Text = Utils.StringLocalizavel("LOGIN_Usuario") });
                panel.Children.Add(user);
                panel.Children.Add(new TextBlock { Text = Utils.StringLocalizavel("LOGIN_Senha") });
                panel.Children.Add(password);
                panel.Children.Add(save);
                panel.Children.Add(error);
                panel.Children.Add(ok);
                var window = new Window
                {
                    Title = Utils.StringLocalizavel("LOGIN_IniciarSessao"),
                    Content = panel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    MinWidth = 300,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow
                };
                ok.Click += delegate
                {
                    ErrorCodes result = SignIn(user.Text, password.Password);
                    if (result == ErrorCodes.OK)
                    {
                        if (save.IsChecked == true)
                            StoreCredentials(user.Text, password.Password);
                        // The title names the signed-in user, as after the sign-in at start.
                        System.Windows.Data.BindingOperations.GetBindingExpression(Application.Current.MainWindow, Window.TitleProperty)?.UpdateTarget();
                        window.DialogResult = true;
                        return;
                    }
                    error.Text = Utils.StringLocalizavel(result == ErrorCodes.InvalidCredentials ? "LOGIN_ErroaoAutenticar" : "EXCEPTION_ServerUnavailable");
                    error.Visibility = Visibility.Visible;
                };
                window.ShowDialog();
            }
        }
    }
}
