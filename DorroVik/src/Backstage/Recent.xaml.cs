/*
 * Shows recently used files and keeps them in the Settings string, where paths are joined by
 * ProjectUtils.RecentSeparatorCharacter. LoadRecentFiles parses that string into at most
 * MaxRecents distinct, existing files, writes the trimmed list back and saves the recent settings.
 * AddToRecent raises a static event that every constructed Recent subscribes to, so each instance
 * puts the file first when its extension is in that instance's FileType list. Clicking an entry
 * raises RecentSelected with the entry's descriptor as sender.
 */
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.Backstage
{
    /// <summary>
    /// Interaction logic for Recent.xaml
    /// </summary>
    public partial class Recent : Grid
    {

        public event RoutedEventHandler RecentSelected;
        public static event EventHandler NotifyNewRecentFile;

        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(string), typeof(Recent), new PropertyMetadata(string.Empty));
        public string Settings
        {
            get { return (string)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public static readonly DependencyProperty FileIconProperty = DependencyProperty.Register("FileIcon", typeof(ImageSource), typeof(Recent), new PropertyMetadata(null));
        public ImageSource FileIcon
        {
            get { return (ImageSource)GetValue(FileIconProperty); }
            set { SetValue(FileIconProperty, value); }
        }

        public static readonly DependencyProperty FileTypeProperty = DependencyProperty.Register("FileType", typeof(string), typeof(Recent), new PropertyMetadata(string.Empty));
        public string FileType
        {
            get { return (string)GetValue(FileTypeProperty); }
            set { SetValue(FileTypeProperty, value); }
        }
        /// <summary>
        /// The default is 3, and entries past this count are dropped from Settings on the next
        /// load.
        /// </summary>
        public static readonly DependencyProperty MaxRecentsProperty = DependencyProperty.Register("MaxRecents", typeof(int), typeof(Recent), new PropertyMetadata(3));
        public int MaxRecents
        {
            get { return (int)GetValue(MaxRecentsProperty); }
            set { SetValue(MaxRecentsProperty, value); }
        }


        public ObservableCollection<RecentFileDescriptor> RecentFiles { get; set; }
        private System.Collections.Generic.List<string> _extensions = new System.Collections.Generic.List<string>();

        /// <summary>
        /// The file name is passed as the event's sender, and passing null makes every instance
        /// simply reload its list.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public static void AddToRecent(string fileName)
        {
            if (NotifyNewRecentFile != null)
            {
                NotifyNewRecentFile.Invoke(fileName, new EventArgs());
            }
        }

        public Recent()
        {
            RecentFiles = new ObservableCollection<RecentFileDescriptor>();

            InitializeComponent();

            NotifyNewRecentFile += new EventHandler(Utils_NotifyNewRecentFile);
            this.LoadRecentFiles();
        }

        private void Utils_NotifyNewRecentFile(object sender, EventArgs e)
        {
            string fileName = sender as string;

            // Se for nulo carreg a Lista de recente com o ultimo arquivo aberto
            if (sender == null)
            {
                LoadRecentFiles();
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                // Both sides are upper-cased, so the match ignores case: FileType "abc,def"
                // accepts x.ABC and y.abc.
                if (_extensions.Contains(System.IO.Path.GetExtension(fileName).ToUpper()))
                {
                    var split = this.Settings.Split(ProjectUtils.RecentSeparatorCharacter);

                    List<string> orderedList = new List<string>();

                    // The file is prepended unless it is already first. An older copy further down
                    // stays for now and is dropped by the duplicate check in LoadRecentFiles: the
                    // list b, a plus a gives a, b, a, which loads as a, b.
                    if (split.FirstOrDefault() == null || split.First() != fileName)
                    {
                        orderedList.Add(fileName);
                    }

                    orderedList.AddRange(split);

                    Settings = string.Join(ProjectUtils.RecentSeparatorCharacter.ToString(), orderedList);

                    LoadRecentFiles();
                }
            }
        }

        private void LoadRecentFiles()
        {
            // FileType is comma-separated and has no dots, so "abc,def" becomes .ABC and .DEF.
            this._extensions = this.FileType.Split(',').Select(x => "." + x.ToUpper()).ToList();

            RecentFiles.Clear();

            var recentPaths = Settings;

            if (!string.IsNullOrEmpty(recentPaths))
            {
                var lines = recentPaths.Split(ProjectUtils.RecentSeparatorCharacter);

                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    var descriptor = new RecentFileDescriptor(line, FileIcon, Recent_Selected);
                    // Empty paths and files that no longer exist are skipped, so they disappear
                    // from Settings when it is rewritten below.
                    if (!descriptor.IsInvalid)
                    {
                        // A path that is already listed is skipped, and once MaxRecents entries
                        // exist the rest of the loop adds nothing.
                        if ((RecentFiles.FirstOrDefault(x => x.FilePath == line) == null) && (RecentFiles.Count() < MaxRecents))
                        {
                            RecentFiles.Add(descriptor);
                        }
                    }
                }
            }

            // Rewrites Settings with only the kept paths, in their original order.
            this.Settings = string.Join(ProjectUtils.RecentSeparatorCharacter.ToString(), RecentFiles.Select(x => x.FilePath));
            DorroVik.Properties.Recent.Default.Save();
        }

        private void Recent_Selected(object sender, RoutedEventArgs e)
        {
            if (RecentSelected != null)
                RecentSelected(sender, e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the entry's descriptor. Its action, Recent_Selected,
            // receives the descriptor as sender.
            RecentFileDescriptor descriptor = (sender as System.Windows.Controls.Button).Tag as RecentFileDescriptor;
            descriptor.action.Invoke(descriptor, e);
        }
    }
}
