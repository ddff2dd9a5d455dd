/*
 * Dialog that creates either a domain or a group through the management service, depending on the
 * constructor's flag. The constructor fills the list of possible admins, prepares the localized
 * labels and then builds the UI. btnOK checks the input, calls CreateGroup and maps its return
 * code to a message, and Escape or Return in the panel act as Cancel or OK.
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
    public partial class NewGroupWindow : Window
    {
        [Obfuscation(Feature = "renaming")]
        public bool IsGroup { get; set; }
        [Obfuscation(Feature = "renaming")]
        public bool IsDomain { get; set; }
        [Obfuscation(Feature = "renaming")]
        public bool IncludeMyself { get; set; }
        [Obfuscation(Feature = "renaming")]
        public string GroupName { get; set; }
        [Obfuscation(Feature = "renaming")]
        public UsersInDomainDesc UserAdmin { get; set; }
        /// <summary>
        /// Para criação de um Domínio, DomainAdmin é o nome do usuário Admin do domínio.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public string DomainAdmin { get; set; }
        [Obfuscation(Feature = "renaming")]
        public List<UsersInDomainDesc> AdminCandidates { get; set; }

        [Obfuscation(Feature = "renaming")]
        public string WindowTitle { get; set; }
        [Obfuscation(Feature = "renaming")]
        public string strInsertHimselfGroup { get; set; }
        [Obfuscation(Feature = "renaming")]
        public string strInsertAdminGroup { get; set; }
        [Obfuscation(Feature = "renaming")]
        public string strNameGroup { get; set; }

        /// <summary>
        /// Reads IsDomain, so it must run after the constructor sets that flag, and before
        /// InitializeComponent so the XAML binds to filled title and label texts.
        /// </summary>
        private void InitializeLocalizedStrings()
        {
            this.WindowTitle = this.IsDomain ? Utils.StringLocalizavel("MANAGE_AddDomain") : Utils.StringLocalizavel("MANAGE_AddGroup");

            var strDomainOrGroup = this.IsDomain ? Utils.StringLocalizavel("MANAGE_Domain") : Utils.StringLocalizavel("MANAGE_Group");

            // The localized format string receives the word for domain or group as its {0}
            // argument.
            this.strInsertHimselfGroup = string.Format(Utils.StringLocalizavel("USER_InserirSiMesmoGrupo"), strDomainOrGroup);
            this.strInsertAdminGroup = this.IsDomain ? Utils.StringLocalizavel("GROUPS_InserirAdminDominio") : Utils.StringLocalizavel("GROUPS_InserirAdminGrupo");
            this.strNameGroup = string.Format(Utils.StringLocalizavel("GROUPS_NomeGrupoDominio"), strDomainOrGroup);
        }

        public NewGroupWindow(bool isDomain)
        {
            this.IsGroup = !isDomain;
            this.IsDomain = isDomain;
            try
            {
                this.AdminCandidates = new List<UsersInDomainDesc>();
                // The first entry is a placeholder labelled as optional with role 0; picking it
                // means no admin. Real candidates are only users whose RoleInDomain is greater
                // than 1, so none of them has role 0.
                this.AdminCandidates.Add(new UsersInDomainDesc() { UserName = Utils.StringLocalizavel("MANAGE_Optional"), RoleInDomain = 0 });
                this.AdminCandidates.AddRange(Login.ManagementService.Service.LoadListOfUsers(false).Where(x => x.RoleInDomain > 1));

            }
            catch (Exception exc)
            {
                if (exc is EndpointNotFoundException)
                    Utils.ShowError("MANAGE_ErroCommServer", "");
                else
                    Utils.ShowError("MANAGE_NaoFoiPossivelCarregarListaUsuarios", "");
                // On failure the list holds just the placeholder, so the admin selector still has
                // an item.
                this.AdminCandidates = new List<UsersInDomainDesc>();
                this.AdminCandidates.Add(new UsersInDomainDesc() { UserName = Utils.StringLocalizavel("MANAGE_Optional"), RoleInDomain = 0 });
            }

            this.InitializeLocalizedStrings();
            this.InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(this.GroupName))
            {
                try
                {
                    // For a group, a null UserAdmin or the role-0 placeholder sends null as
                    // newAdmin, meaning no admin; otherwise the chosen user's name is sent.
                    var newAdmin = "";
                    // Valida o nome informado pelo usuário, enquanto Domínio é Obrigatório, enquanto grupo é opcional
                    if (IsDomain)
                    {
                        // A domain requires an admin name; returning here skips Close, so the
                        // window stays open for the user to enter one.
                        if (string.IsNullOrEmpty(this.DomainAdmin))
                        {
                            Utils.ShowError("ERROR_InvalidUserNameForDomain", "");
                            return;
                        }
                        newAdmin = this.DomainAdmin;
                    }
                    else
                        newAdmin = (this.UserAdmin == null || this.UserAdmin.RoleInDomain == 0) ? null : this.UserAdmin.UserName;

                    var rv = Login.ManagementService.Service.CreateGroup(
                        groupName: this.GroupName,
                        newAdmin: newAdmin,
                        isDomain: this.IsDomain, includeMyself: this.IncludeMyself);

                    // 0 means success; -2, -13, -14 and -19 get their own messages, any other
                    // negative code a generic failure, and positive codes show nothing.
                    if (rv == 0)
                    {
                        if (this.IsDomain)
                            Utils.ShowInfo("MANAGE_DomainWasCreated");
                        else
                            Utils.ShowInfo("MANAGE_GroupWasCreated");
                    }
                    else
                        if (rv == -2)
                        Utils.ShowError("ERROR_UnauthorizedCreateGroup", "");
                    else
                            if (rv == -13)
                        Utils.ShowError("ERROR_ExistsDomainSameName", "");
                    else
                                if (rv == -14)
                        Utils.ShowError("ERROR_ExistsGroupSameName", "");
                    else
                                    if (rv == -19)
                        Utils.ShowError("ERROR_UserAlreadyBelongsToADomain", "");
                    else
                                        if (rv < 0)
                        Utils.ShowError("MANAGE_CouldNotCreateGroup", "");
                }
                catch
                {
                    // Any exception from the call is reported as a communication error.
                    Utils.ShowError("MANAGE_ErroCommServer", "");
                }
            }
            // Reached after every attempt and also when GroupName is empty, so an empty name
            // closes the dialog without a message.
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
}
