/*
 * Settings window where the user picks which group's credits to use and whether to confirm, and
 * sees the credits available to the selected group. Groups are loaded from the management service
 * at construction. Window_Loaded restores the saved group and checkbox, and Apply writes both back
 * to the application settings. The static GetGroupIDFromSettings and SetGroupIDSettings keep each
 * user's group choice in one string setting of user:groupID pairs joined by semicolons, with a
 * static cache of the last user and ID. SomethingChanged is raised through INotifyPropertyChanged
 * so the XAML can react to unapplied edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace DorroVik
{
    public partial class CreditsManager : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SomethingChanged. Setting the property rather than this field is what
        /// notifies bindings.
        /// </summary>
        private bool _somethingChanged = false;

        [Obfuscation(Feature = "renaming")]
        public ObservableCollection<ManagementSvc.UserGroupDesc> UserGroups { get; set; }
        [Obfuscation(Feature = "renaming")]
        public bool SomethingChanged
        {
            get { return _somethingChanged; }
            set
            {
                _somethingChanged = value;

                OnPropertyChanged("SomethingChanged");
            }
        }
        private string _creditsAvailableText = string.Empty;

        [Obfuscation(Feature = "renaming")]
        public string CreditsAvailableText
        {
            get { return _creditsAvailableText; }
            set
            {
                _creditsAvailableText = value;
                OnPropertyChanged("CreditsAvailableText");
            }
        }

        /// <summary>
        /// Static cache shared by every instance and caller: the user last looked up and the group
        /// ID found for that user.
        /// </summary>
        static String lastUserSearched = String.Empty;
        static int lastGroupIDRetrieved = -1;

        public CreditsManager()
        {
            try
            {
                // Built before InitializeComponent, so the combo box binds to a filled collection.
                UserGroups = new ObservableCollection<ManagementSvc.UserGroupDesc>(
                    Login.ManagementService.Service.LoadUserGroupRoles());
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

                // On any failure the collection is empty rather than null, so the bindings and
                // Window_Loaded still work.
                UserGroups = new ObservableCollection<ManagementSvc.UserGroupDesc>();
            }
            InitializeComponent();

            // Resets the flag once the window is set up, so it starts out unchanged.
            SomethingChanged = false;
        }

        #region Events

        public void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // OK applies and then closes, while Apply on its own keeps the window open.
            btnApply_Click(sender, e);
            this.Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Confirm = chkConfirm.IsChecked.Value;
            // With no group selected, -1 is stored for the current user.
            SetGroupIDSettings((cbxSelectedGroup.SelectedItem is ManagementSvc.UserGroupDesc) ? (cbxSelectedGroup.SelectedItem as ManagementSvc.UserGroupDesc).GroupID : -1);

            SomethingChanged = false;
        }

        /// <summary>
        /// Returns the saved group ID for the logged-in user, or -1 when there is none or the
        /// setting can't be parsed. If the user matches the cached one, it returns the cached ID
        /// without reading the setting again. Example: with the setting "u1:3;u2:7" and user u2,
        /// the loop finds "u2:7", caches 7 and returns it.
        /// </summary>
        public static int GetGroupIDFromSettings()
        {
            try
            {
                if (!String.IsNullOrEmpty(Properties.Settings.Default.SelectedGroupID))
                {
                    String user = Utils.GetLoginInformation()["UserName"];

                    // This cache stays current only because SetGroupIDSettings updates it on every
                    // write.
                    if (user == lastUserSearched)
                        return lastGroupIDRetrieved;

                    // The user is cached before the search, so a miss also leaves -1 cached for
                    // that user.
                    lastUserSearched = user;

                    foreach (String userSettingPair in Properties.Settings.Default.SelectedGroupID.Split(';'))
                    {
                        // The first pair whose name part equals the user wins. A matching pair
                        // with no ID part, or with a non-numeric ID, throws and falls to the
                        // catch, which gives -1.
                        if (userSettingPair.Split(':')[0] == user)
                        {
                            lastGroupIDRetrieved = int.Parse(userSettingPair.Split(':')[1]);

                            return lastGroupIDRetrieved;
                        }
                    }

                    lastGroupIDRetrieved = -1;

                    return lastGroupIDRetrieved;
                }
                else
                {
                    lastGroupIDRetrieved = -1;

                    return lastGroupIDRetrieved;
                }
            }
            catch
            {
                // lastUserSearched may already hold this user here, so the -1 will come from the
                // cache on the next call.
                lastGroupIDRetrieved = -1;
                return lastGroupIDRetrieved;
            }
        }

        /// <summary>
        /// Replaces the current user's pair in the setting, or appends one, then updates the static
        /// cache so the next read skips parsing. Example: the setting "u1:3" with user u2 and group
        /// 5 becomes "u1:3;u2:5". Setting u2 to 8 afterwards turns it into "u1:3;u2:8".
        /// </summary>
        public static void SetGroupIDSettings(int groupID)
        {
            List<String> userSettingPairs = new List<String>();

            String user = Utils.GetLoginInformation()["UserName"];

            try
            {
                if (!String.IsNullOrEmpty(Properties.Settings.Default.SelectedGroupID))
                {
                    userSettingPairs = new List<String>(Properties.Settings.Default.SelectedGroupID.Split(';'));

                    Boolean found = false;

                    // Every pair for this user is updated, not only the first.
                    for (int i = 0; i < userSettingPairs.Count; i++)
                    {
                        if (userSettingPairs[i].Split(':')[0] == user)
                        {
                            String[] splitter = userSettingPairs[i].Split(':');

                            // Only the ID part is replaced. Anything after a second colon is kept
                            // by the join.
                            splitter[1] = groupID.ToString();

                            userSettingPairs[i] = String.Join(":", splitter);

                            found = true;
                        }
                    }

                    if (!found)
                        userSettingPairs.Add(String.Format("{0}:{1}", user, groupID));
                }
                else
                {
                    userSettingPairs.Add(String.Format("{0}:{1}", user, groupID));
                }
            }
            catch
            {
                // On a parse error, the new pair is appended to the list as it was split so far.
                userSettingPairs.Add(String.Format("{0}:{1}", user, groupID));
            }

            // The whole string is rebuilt from the pairs, whether or not the user was found.
            Properties.Settings.Default.SelectedGroupID = String.Join(";", userSettingPairs);

            lastUserSearched = user;
            lastGroupIDRetrieved = groupID;
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            chkConfirm.IsChecked = Properties.Settings.Default.Confirm;

            // GetGroupIDFromSettings runs once per group in this lambda. After the first call, the
            // result comes from the static cache.
            var prevSelectedGroup = UserGroups.Where(x => x.GroupID == GetGroupIDFromSettings()).FirstOrDefault();

            if (prevSelectedGroup != null)
            {
                cbxSelectedGroup.SelectedItem = prevSelectedGroup;
            }
            else
            {
                // Falls back to the first group when the saved ID is -1 or is no longer in the
                // list.
                if (UserGroups.Count > 0)
                    cbxSelectedGroup.SelectedItem = UserGroups[0];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private void cbxSelectedGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The counts match when one item replaces another. The first selection from nothing
            // adds one item and removes none, so the initial restore in Window_Loaded does not
            // mark the window as changed.
            if (e.AddedItems.Count == e.RemovedItems.Count)
                SomethingChanged = true;

            ManagementSvc.UserGroupDesc selUG = (sender as ComboBox).SelectedItem as ManagementSvc.UserGroupDesc;

            int creds = -1;
            bool shared = false;

            // A DebitMode 1 group shows its own credits. Any other mode shows the GroupType 0
            // group's credits and marks them as shared, as the comment below says.
            if (selUG.DebitMode == 1)
                creds = selUG.Credits;
            else
            {
                // group is operative and is using its domain group's credits,
                //  so get root group level (type == 0)
                ManagementSvc.UserGroupDesc rootGroup = 
                    UserGroups.Where(x => x.GroupType == 0).FirstOrDefault();

                shared = true;
                creds = rootGroup.Credits;
            }

            // Example: 5 gives "5 disponíveis", with " (compartilhados)" added when shared. 1 uses
            // the singular, and 0 or the -1 default gives "Nenhum disponível".
            if (creds > 1)
            {
                CreditsAvailableText = creds.ToString() + " disponíveis";

                if (shared)
                    CreditsAvailableText += " (compartilhados)";
            }
            else if (creds == 1)
            {
                CreditsAvailableText = "1 disponível";

                if (shared)
                    CreditsAvailableText += " (compartilhado)";
            }
            else
                CreditsAvailableText = "Nenhum disponível";
        }

        private void chkConfirm_Click(object sender, RoutedEventArgs e)
        {
            SomethingChanged = true;
        }

        /// <summary>
        /// Enter runs OK, which applies and closes. Escape closes without applying.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                btnOK_Click(sender, e);
            else if (e.Key == Key.Escape)
                btnClose_Click(sender, e);
        }
    }
}
