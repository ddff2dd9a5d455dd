/*
 * Code-behind for a grid of the groups the current user belongs to, with buttons that open dialogs
 * to add users and groups, remove users, list group members and delete groups. The constructor
 * loads the groups before the UI is built and takes the domain name and the user's domain role
 * from the entry with group type 0. Dialogs that can change groups are followed by
 * UpdateGroupList.
 */
using Fluent;
using DorroVik.ManagementSvc;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
namespace DorroVik
{
    /// <summary>
    /// Interaction logic for MyGroupsGrid.xaml
    /// </summary>
    public partial class MyGroupsGrid
    {
        [Obfuscation(Feature = "renaming")]
        public ObservableCollection<UserGroupDesc> UserGroups { get; set; }

        [Obfuscation(Feature = "renaming")]
        public int RoleInDomain { get; set; }
        [Obfuscation(Feature = "renaming")]
        public string DomainName { get; set; }
        internal bool HasLoadedSuccessfully { get; set; }
        public MyGroupsGrid()
        {
            // Loading runs before InitializeComponent so the bindings find filled properties when
            // the XAML is built.
            try
            {
                this.UserGroups = new ObservableCollection<UserGroupDesc>(Login.ManagementService.Service.LoadUserGroupRoles());
                this.RoleInDomain = this.UserGroups.FirstOrDefault(x => x.GroupType == 0).Role;
                this.DomainName = this.UserGroups.FirstOrDefault(x => x.GroupType == 0).GroupName;

                this.HasLoadedSuccessfully = true;
            }
            catch (Exception exc)
            {
                if (exc is EndpointNotFoundException)
                    Utils.ShowError("MANAGE_ErroCommServer", "");
                else
                    Utils.ShowError("MANAGE_NaoFoiPossivelCarregarListaGrupos", "");
                this.UserGroups = new ObservableCollection<UserGroupDesc>();
                this.RoleInDomain = 0;
                this.HasLoadedSuccessfully = false;
            }
            this.InitializeComponent();
        }
        private void btnAddNewUserToDomain_Click_1(object sender, RoutedEventArgs e)
        {
            // If anything here throws, fetching the grantable roles included, an error is shown;
            // the group list is not refreshed afterwards.
            try
            {
                (new NewUserDomainWindow(Login.ManagementService.Service.GrantableRoles(), this.RoleInDomain, this.DomainName)
                {
                    Owner = Application.Current.MainWindow
                }).ShowDialog();
            }
            catch
            {
                Utils.ShowError("MANAGE_ImpossivelCarregarListaFuncoes", "");
            }
        }

        private void btnAddNewGroupToDomain_Click_1(object sender, RoutedEventArgs e)
        {
            (new NewGroupWindow(false)
            {
                Owner = Application.Current.MainWindow
            }).ShowDialog();
            this.UpdateGroupList();
        }

        private void UpdateGroupList()
        {
            // Refilling in place keeps the collection instance the grid is bound to; if the reload
            // throws, the list is left empty or partly filled.
            this.UserGroups.Clear();
            try
            {
                foreach (var item in Login.ManagementService.Service.LoadUserGroupRoles())
                {
                    this.UserGroups.Add(item);
                }
            }
            catch
            {
                Utils.ShowError("MANAGE_ImpossivelAtualizarListaGrupos", "");
            }
        }

        private void btnAddNewUserToGroup_Click_1(object sender, RoutedEventArgs e)
        {
            (new AddUserToGroupWindow(this.RoleInDomain)
            {
                Owner = Application.Current.MainWindow
            }).ShowDialog();
            this.UpdateGroupList();
        }

        private void btnRemoveFromDomain_Click_1(object sender, RoutedEventArgs e)
        {
            (new RemoveUserFromDomainWindow()
            {
                Owner = Application.Current.MainWindow
            }).ShowDialog();
        }

        private void btnListGroupUsers_Click_1(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag carries the row's UserGroupDesc, which supplies the group's
            // ID and name.
            var sdr = (sender as Button).Tag as UserGroupDesc;
            (new ListGroupUsersWindow(sdr.GroupID, sdr.GroupName)
            {
                Owner = Application.Current.MainWindow
            }).ShowDialog();
        }

        private void btnDeleteGroup_Click_1(object sender, RoutedEventArgs e)
        {
            var sdr = (sender as Button).Tag as UserGroupDesc;
            (new RemoveGroupWindow(sdr.GroupID, sdr.GroupName)
            {
                Owner = Application.Current.MainWindow
            }).ShowDialog();
            this.UpdateGroupList();
        }
    }
}
