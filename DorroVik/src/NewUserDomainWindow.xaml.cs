/*
 * Dialog that creates a user in the caller's domain: the user enters a name, picks a level and
 * ticks grantable roles, and btnOK sends them to CreateNewUser. RoleInGroupWrapper pairs a role
 * number with its localized name for the level selector.
 */
using DorroVik.ManagementSvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;

namespace DorroVik
{
    public partial class NewUserDomainWindow : Window
    {
        [Obfuscation(Feature = "renaming")]
        public string NewUserName { get; set; }
        [Obfuscation(Feature = "renaming")]
        public string DomainName { get; set; }
        [Obfuscation(Feature = "renaming")]
        public List<GrantableRole> GrantedRoles { get; set; }
        [Obfuscation(Feature = "renaming")]
        public List<RoleInGroupWrapper> UserLevels { get; set; }
        [Obfuscation(Feature = "renaming")]
        public int SelectedUserLevel { get; set; }

        public NewUserDomainWindow(GrantableRole[] grantableRoles, int roleInDomain, string domain)
        {
            this.DomainName = domain;
            // Levels come from the "ROLE_" constants of Conventions, keeping only values up to the
            // caller's own domain role; with roleInDomain 1, a constant of value 2 is left out, so
            // no level above the caller's is offered.
            this.UserLevels = StandardsLibrary.Conventions.BuildConstants("ROLE_", typeof(StandardsLibrary.Conventions)).
                Where(x => (int)x.Value <= roleInDomain).Select(z => new RoleInGroupWrapper()
                { Role = (int)z.Value, LocalizedName = Utils.StringLocalizavel(z.Key) }).ToList();
            this.GrantedRoles = grantableRoles.ToList();
            this.InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // An empty name shows the create-user error and closes the dialog without calling the
            // service.
            if (!String.IsNullOrEmpty(this.NewUserName))
            {
                try
                {
                    // Only the roles the user ticked (IsGranted) are sent.
                    var rv = Login.ManagementService.Service.CreateNewUser(this.NewUserName, this.GrantedRoles.Where(x => x.IsGranted).ToArray(), this.SelectedUserLevel, false);
                    // 0 is success; -2 and -3 get their own messages, other negative codes a
                    // generic one, positive codes none.
                    if (rv == 0) { Utils.ShowInfo("MANAGE_UsuarioCriado"); }
                    else if (rv == -2) { Utils.ShowError("ERROR_NotHaveAdminPermission", ""); }
                    else if (rv == -3) { Utils.ShowError("ERROR_DateNotHasSupressed", ""); }
                    else if (rv < 0) { Utils.ShowError("MANAGE_ErroAoTentarCriarNovoUsuario", ""); }
                }
                catch
                {
                    Utils.ShowError("MANAGE_ErroCommServer", "");
                }
                finally
                {
                    this.Close();
                }
            }
            else { Utils.ShowError("MANAGE_ErroAoTentarCriarNovoUsuario", ""); }
            this.Close();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void StackPanel_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.btnCancelar_Click(sender, e);
            else if (e.Key == Key.Return)
                this.btnOK_Click(sender, e);
        }
    }

    public class RoleInGroupWrapper
    {
        [Obfuscation(Feature = "renaming")]
        public int Role { get; set; }
        [Obfuscation(Feature = "renaming")]
        public string LocalizedName { get; set; }

    }
}
