using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorroVik.ManagementSvc;

namespace DorroVik
{
    /// <summary>
    /// The dialogs of the groups grid that change a domain: a body of choices, OK and Cancel. OK sends the change to
    /// the management service and closes; the result 0 is a success, any other the error of its dialog.
    /// </summary>
    public abstract class ManageGroupWindow : Window
    {
        private readonly string _successMessage;
        private readonly string _errorMessage;

        protected ManageGroupWindow(string title, string successMessage, string errorMessage)
        {
            Title = Utils.StringLocalizavel(title);
            _successMessage = successMessage;
            _errorMessage = errorMessage;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        protected void SetBody(params UIElement[] body)
        {
            var panel = new StackPanel { Margin = new Thickness(10), MinWidth = 250 };
            foreach (UIElement element in body)
                panel.Children.Add(element);
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 10, 5, 0) };
            var cancel = new Button { Content = Utils.StringLocalizavel("BUTTON_Cancelar"), IsCancel = true, MinWidth = 75, Margin = new Thickness(0, 10, 0, 0) };
            ok.Click += (s, e) => Apply();
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>The management service's result of the change; null when nothing was chosen.</summary>
        protected abstract int? Send();

        private void Apply()
        {
            try
            {
                int? rv = Send();
                if (rv == null)
                    return;
                if (rv == 0)
                    Utils.ShowInfo(_successMessage);
                else
                    Utils.ShowError(_errorMessage, "");
            }
            catch
            {
                Utils.ShowError("MANAGE_ErroCommServer", "");
            }
            Close();
        }

        protected static ComboBox Choice(System.Collections.IEnumerable items, string displayMemberPath)
        {
            return new ComboBox { ItemsSource = items, DisplayMemberPath = displayMemberPath, Margin = new Thickness(0, 2, 0, 2) };
        }
    }

    /// <summary>Adds a user of the domain to one of its groups, with a role no higher than the signed-in user's.</summary>
    public class AddUserToGroupWindow : ManageGroupWindow
    {
        private readonly ComboBox _users;
        private readonly ComboBox _groups;
        private readonly ComboBox _roles;

        public AddUserToGroupWindow(int roleInDomain)
            : base("MANAGE_AddUserToGroup", "MANAGE_UserAddedToGroup", "MANAGE_CouldNotAddUserToGroup")
        {
            UsersInDomainDesc[] users = new UsersInDomainDesc[0];
            UserGroupDesc[] groups = new UserGroupDesc[0];
            try
            {
                users = Login.ManagementService.Service.LoadListOfUsers(true);
                groups = Login.ManagementService.Service.LoadUserGroupRoles().Where(x => x.GroupType == 1).ToArray();
            }
            catch
            {
                Utils.ShowError("MANAGE_ErroCommServer", "");
            }
            _users = Choice(users, "UserName");
            _groups = Choice(groups, "GroupName");
            _roles = Choice(StandardsLibrary.Conventions.BuildConstants("ROLE_", typeof(StandardsLibrary.Conventions))
                .Where(x => (int)x.Value <= roleInDomain)
                .Select(x => new RoleInGroupWrapper { Role = (int)x.Value, LocalizedName = Utils.StringLocalizavel(x.Key) }).ToList(), "LocalizedName");
            SetBody(_users, _groups, _roles);
        }

        protected override int? Send()
        {
            var user = _users.SelectedItem as UsersInDomainDesc;
            var group = _groups.SelectedItem as UserGroupDesc;
            var role = _roles.SelectedItem as RoleInGroupWrapper;
            if (user == null || group == null || role == null)
                return null;
            return Login.ManagementService.Service.AddUserToGroup(user.UserName, group.GroupID, role.Role);
        }
    }

    /// <summary>Removes a user from the signed-in user's domain.</summary>
    public class RemoveUserFromDomainWindow : ManageGroupWindow
    {
        private readonly ComboBox _users;

        public RemoveUserFromDomainWindow()
            : base("MANAGE_RemoveUserFromDomain", "MANAGE_UserRemovedFromDomain", "MANAGE_CouldNotRemoveUser")
        {
            UsersInDomainDesc[] users = new UsersInDomainDesc[0];
            try
            {
                users = Login.ManagementService.Service.LoadListOfUsers(false);
            }
            catch
            {
                Utils.ShowError("MANAGE_ErroCommServer", "");
            }
            _users = Choice(users, "UserName");
            SetBody(_users);
        }

        protected override int? Send()
        {
            var user = _users.SelectedItem as UsersInDomainDesc;
            return user == null ? (int?)null : Login.ManagementService.Service.RemoveUserFromDomain(user.UserName);
        }
    }

    /// <summary>Asks, then removes a group from the domain.</summary>
    public class RemoveGroupWindow : ManageGroupWindow
    {
        private readonly int _groupID;

        public RemoveGroupWindow(int groupID, string groupName)
            : base("MANAGE_RemoveGroup", "MANAGE_GroupRemoved", "MANAGE_CouldNotRemoveGroup")
        {
            _groupID = groupID;
            SetBody(new TextBlock { Text = string.Format("{0} {1}?", Utils.StringLocalizavel("MANAGE_RemoveGroup"), groupName) });
        }

        protected override int? Send()
        {
            return Login.ManagementService.Service.RemoveGroup(_groupID);
        }
    }
}
