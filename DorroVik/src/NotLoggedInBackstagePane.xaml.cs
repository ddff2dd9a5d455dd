/*
 * Backstage tab shown while no user is logged in; its button asks the shared credentials object to
 * prompt for a login.
 */
using Fluent;
using System.Windows;

namespace DorroVik
{
    public partial class NotLoggedInBackstagePane : BackstageTabItem
    {
        public NotLoggedInBackstagePane()
        {
            this.InitializeComponent();
        }

        private void btnIniciarSessao_Click_1(object sender, RoutedEventArgs e)
        {
            Login.Credentials.PromptLogin();
        }
    }
}
