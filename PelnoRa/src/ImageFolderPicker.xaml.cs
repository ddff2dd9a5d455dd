/*
 * Lets the user pick an image file, turns its fully transparent pixels white, rejects it if it is
 * wider than MaximumWidth, and keeps the result as a PNG-encoded BitmapImage in ImageSource.
 * Setting ImageSource raises change notices for itself and for ExistsFile and PrettyName, which
 * are computed from it. ImageSourceUpdated then tells listeners that a new image was accepted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for ImageFolderPicker.xaml
    /// </summary>
    public partial class ImageFolderPicker : FolderPicker, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ImageSourceUpdated;

        private BitmapImage _imageSource;

        public bool ExistsFile => ImageSource != null;

        public BitmapImage ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
                OnPropertyChanged("ExistsFile");
                OnPropertyChanged("PrettyName");
            }
        }

        public string PrettyName
        {
            get
            {
                if (ImageSource == null)
                    return "-----";
                else
                    return Utils.Loc("SavedImage");
            }
        }

        /// <summary>
        /// Defaults to int.MaxValue, so no width limit applies unless one is set.
        /// </summary>
        public static readonly DependencyProperty MaximumWidthProperty = DependencyProperty.Register("MaximumWidth", typeof(int), typeof(ImageFolderPicker), new PropertyMetadata(int.MaxValue));
        public int MaximumWidth
        {
            get { return (int)GetValue(MaximumWidthProperty); }
            set { SetValue(MaximumWidthProperty, value); }
        }

        public ImageFolderPicker()
        {
            InitializeComponent();
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        private void btnDirectoryPick_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = string.Format("Todos os arquivos (*.{0})|*.{0}| (*.*)|*.*", Filter);
            var result = openFileDialog.ShowDialog();
            if ((result.HasValue) && ((result == true)) && (File.Exists(openFileDialog.FileName)))
            {
                try
                {
                    Bitmap bmp = new Bitmap(openFileDialog.FileName);

                    // Only pixels with alpha 0 become white; partly transparent pixels keep their
                    // color and alpha. The scan covers every pixel before the width check runs.
                    for (int x = 0; x < bmp.Width; x++)
                        for (int y = 0; y < bmp.Height; y++)
                            if (bmp.GetPixel(x, y).A == 0)
                                bmp.SetPixel(x, y, System.Drawing.Color.White);
                    // An image that is too wide shows a message and returns, leaving ImageSource
                    // unchanged and raising no ImageSourceUpdated.
                    if (bmp.Width > MaximumWidth)
                    {
                        System.Windows.MessageBox.Show(Utils.Loc("ImageTooLarge"));
                        return;
                    }
                    ImageSource = Bitmap2BitmapImage(bmp);
                    ImageSourceUpdated?.Invoke(sender, e);
                }
                catch
                {
                    // Any exception in the try lands here, such as a file that Bitmap cannot load,
                    // or an exception thrown by an ImageSourceUpdated handler after ImageSource
                    // was already set.
                    System.Windows.MessageBox.Show(Utils.Loc("InvalidFormatImage"));
                }
            }
        }

        /// <summary>
        /// Converte imagem do tipo Bitmap para BitmapImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private BitmapImage Bitmap2BitmapImage(Bitmap bitmap)
        {
            var memory = new MemoryStream();
            bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            // Rewinds the stream after Save. BitmapImage reads StreamSource from its current
            // position, which would otherwise be the end of the stream.
            memory.Position = 0;

            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = memory;
            bitmapImage.EndInit();

            return bitmapImage;
        }
    }
}
