/*
 * Modal window that lists the users of one group, sorted by user name, and keeps the group's ID
 * and name for binding. The list is loaded from the management service in the constructor, before
 * InitializeComponent. OK, Enter and Escape all just close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for ListGroupUsersWindow.xaml
    /// </summary>
    public partial class ListGroupUsersWindow : Window
    {
        [Obfuscation(Feature = "renaming")]
        public int GroupID { get; set; }
        [Obfuscation(Feature = "renaming")]
        public String GroupName { get; set; }
        [Obfuscation(Feature = "renaming")]
        public IEnumerable<ManagementSvc.UsersInDomainDesc> UserList { get; set; }

        public ListGroupUsersWindow(int groupID, string groupName)
        {
            GroupID = groupID;
            GroupName = groupName;
            try
            {
                // OrderBy is lazy, so the sorted sequence is evaluated when the bindings enumerate
                // it, not here.
                UserList = Login.ManagementService.Service.LoadGroupUsers(groupID).OrderBy(x => x.UserName);
            }
            catch
            {
                // On failure UserList stays null, and the window opens with an empty list.
                Utils.ShowError("MANAGE_ErroCommServer", "");
            }
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StackPanel_KeyDown_1(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape || e.Key == Key.Return)
                btnOK_Click(sender, e);
        }
    }
}
