/*
 * Shared project-file values: the recent-list separator, the file extension, and a default folder
 * name localized once when the type is initialized.
 */
using System.Reflection;

namespace DorroVik
{
    [Obfuscation(Feature = "renaming")]
    public static class ProjectUtils
    {
        public static char RecentSeparatorCharacter = '|';
        public static string ProjectExtension = ".pmp";
        public static string FolderDefault = Utils.StringLocalizavel("THEME_DefaultFolder");
    }
}
