/*
 * Describes one recent-file entry. An empty path or a file that does not exist marks the entry
 * IsInvalid and leaves its other properties unset; otherwise the entry keeps the path, the icon
 * and the click action.
 */
using System.IO;
using System.Windows;

using System.Windows.Media;

namespace DorroVik.Backstage
{
    public class RecentFileDescriptor
    {
        public bool IsInvalid { get; private set; }
        public string FilePath { get; set; }
        public ImageSource FileImageSource { get; set; }

        internal RoutedEventHandler action { get; private set; }

        public RecentFileDescriptor(string s, ImageSource img, RoutedEventHandler action)
        {
            this.IsInvalid = false;
            if (string.IsNullOrEmpty(s) || !System.IO.File.Exists(s))
            {
                IsInvalid = true;
                return;
            }
            this.FilePath = s;
            this.FileImageSource = img;
            this.action = action;
        }

        public string FormattedFileName
        {
            get
            {
                // Paths longer than 75 characters keep the first 20 and the last 50 around " (...)
                // ", so a 100-character path shows as 77 characters.
                return FilePath.Length > 75 ? FilePath.Substring(0, 20) + " (...) " + FilePath.Substring(FilePath.Length - 50, 50) : FilePath;
            }
        }

        public string FormattedCreationDate
        {
            get
            {
                return Utils.StringLocalizavel("ARQUIVO_CriadoEm")+System.IO.File.GetCreationTime(FilePath).ToString();
            }
        }
    }
}
