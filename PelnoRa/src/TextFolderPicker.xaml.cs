/*
 * Lets the user fill FilePath with a folder from a folder browser when HasFolder is set, or
 * otherwise with an existing file from an open-file dialog that matches Filter. Separately, each
 * change to the txtFile text box rechecks that text against the file system and stores the outcome
 * in ExistsFile, which raises PropertyChanged on every set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for TextFolderPicker.xaml
    /// </summary>
    public partial class TextFolderPicker : FolderPicker, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts true, so a freshly created picker whose text is empty counts as valid before any
        /// text change.
        /// </summary>
        private bool _existsFile = true;
        /// <summary>
        /// Estado referente a existencia do caminho inserido
        /// </summary>
        public bool ExistsFile
        {
            get
            {
                return _existsFile;
            }
            set
            {
                _existsFile = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("ExistsFile"));
                }
            }
        }


        public static readonly DependencyProperty LabelVisibilityProperty = DependencyProperty.Register("LabelVisibility", typeof(Visibility), typeof(TextFolderPicker), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// A visibilidade da Label Path
        /// </summary>
        public Visibility LabelVisibility
        {
            get { return (Visibility)GetValue(LabelVisibilityProperty); }
            set { SetValue(LabelVisibilityProperty, value);}
        }

        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register("FilePath", typeof(string), typeof(TextFolderPicker), new PropertyMetadata(""));
        /// <summary>
        /// O caminho contido visivel na UI
        /// </summary>
        public string FilePath
        {
            get { return (string)GetValue(FilePathProperty); }
            set { SetValue(FilePathProperty, value);}
        }

        public TextFolderPicker()
        {
            InitializeComponent();
        }

        private void btnDirectoryPick_Click(object sender, RoutedEventArgs e)
        {
            if (HasFolder)
            {
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderDialog.ShowNewFolderButton = false;
                // The browser opens at the process's current directory; Cancel leaves FilePath as
                // it was.
                folderDialog.SelectedPath = Environment.CurrentDirectory;
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FilePath = folderDialog.SelectedPath;
                }
            }
            else
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // This uses the same filter as ImageFolderPicker: with Filter "txt" the first
                // entry is "*.txt", followed by all files.
                openFileDialog.Filter = string.Format("Todos os arquivos (*.{0})|*.{0}| (*.*)|*.*", Filter);
                var result = openFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true, with a file that
                // still exists, updates FilePath.
                if ((result.HasValue) && ((result == true)) && (File.Exists(openFileDialog.FileName)))
                {
                    FilePath = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Verificação do path textual inserido
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged_1(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The text box is read, not FilePath, so this checks whatever was typed. For example,
            // with HasFolder false, text naming a folder gives false because File.Exists returns
            // false for directories; with HasFolder true, the same text gives true.
            string filePath = txtFile.Text;
            // An empty path counts as valid; any other text must name an existing file, or an existing folder when HasFolder is set.
            this.ExistsFile = (HasFolder ? Directory.Exists(filePath) : File.Exists(filePath)) || (string.IsNullOrEmpty(filePath));
        }
    }
}
