/*
 * Grid that lists every group, with actions to transfer credits or change a group's debit mode.
 * Groups are loaded at construction into an observable collection that the XAML binds to, and
 * HasLoadedSuccessfully records whether that load worked. Each action button carries its group in
 * Tag, opens the matching dialog modally and reloads the list once the dialog closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Fluent;

namespace DorroVik
{
    public partial class ManageCreditsGrid : Grid
    {
        [Obfuscation(Feature="renaming")]
        public ObservableCollection<ManagementSvc.UserGroupDesc> UserGroups { get; set; }

        /// <summary>
        /// Lets other code check the result after construction. It is true only when the first load
        /// returned without throwing.
        /// </summary>
        internal bool HasLoadedSuccessfully { get; set; }

        public ManageCreditsGrid()
        {
            try
            {
                UserGroups = new ObservableCollection<ManagementSvc.UserGroupDesc>(
                    Login.ManagementService.Service.LoadUserGroupRoles());

                HasLoadedSuccessfully = true;
            }
            catch (Exception e)
            {
                if (e is System.ServiceModel.EndpointNotFoundException)
                {
                    Utils.ShowError("MANAGE_ErroCommServer", "");
                }
                else
                {
                    Utils.ShowError("MANAGE_NaoFoiPossivelCarregarListaGrupos", "");
                }

                UserGroups = new ObservableCollection<ManagementSvc.UserGroupDesc>();
                HasLoadedSuccessfully = false;
            }
            InitializeComponent();
        }

        #region Events

        private void btnTransferToAnotherGroup_Click_1(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the group. ShowDialog blocks until the transfer window
            // closes, so the reload sees any transfer it made.
            new CreditTransferWindow((sender as Fluent.Button).Tag as ManagementSvc.UserGroupDesc)
            {
                Owner = Application.Current.MainWindow
            }.ShowDialog();
            
            UpdateGroupList();
        }

        private void btnChangeDistModeCredits_Click_1(object sender, RoutedEventArgs e)
        {
            new ChangeDebitModeWindow((sender as Fluent.Button).Tag as ManagementSvc.UserGroupDesc)
            {
                Owner = Application.Current.MainWindow
            }.ShowDialog();

            UpdateGroupList();
        }

        private void btnBuyCredits_Click_1(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Refills the same collection in place, so existing bindings see the change. The
        /// collection is cleared first, so a failed reload leaves the list empty.
        /// </summary>
        private void UpdateGroupList()
        {
            UserGroups.Clear();

            try
            {
                foreach (ManagementSvc.UserGroupDesc u in Login.ManagementService.Service.LoadUserGroupRoles())
                {
                    UserGroups.Add(u);
                }
            }
            catch
            {
                Utils.ShowError("MANAGE_ImpossivelAtualizarListaGrupos", "");
            }
        }
    }
}
