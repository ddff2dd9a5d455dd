/*
 * Holds the program's version, build and publish constants and derives display strings from them
 * in static initializers. The category list pairs each of the lite, standard and pro feedback
 * classes with the same version string.
 */
using System;
using DorroVik.Welcome.Widgets;

namespace DorroVik
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public static class Publish
    {
        public const String SoftwareVersion = "2.11.65";
        public const String SoftwareBuild = "1574";
        public const String SofwarePublish = "25/09/2025";
        public const String Codinome = "Longbowman";
        public const String Suffix = " ";
        
        internal static System.Collections.Generic.IEnumerable<Tuple<int, string>> LoadPowerMANAGERCategories()
        {
            return new System.Collections.Generic.List<Tuple<int, string>>()
            {
                new Tuple<int,string>(WidgetUserFeedbackClass.CLASS_LITE, SoftwareVersion),
                new Tuple<int,string>(WidgetUserFeedbackClass.CLASS_STD, SoftwareVersion),
                new Tuple<int,string>(WidgetUserFeedbackClass.CLASS_PRO, SoftwareVersion)
            };
        }

        public static string SoftwareName = Utils.StringLocalizavel("SOFTWARE_NAME");
        /// <summary>
        /// Parses SoftwareVersion, so that constant must keep the major.minor.build form; a
        /// malformed value would make the type initializer throw on first use of Publish.
        /// </summary>
        internal static Version CurrentSoftwareVersion = new Version(SoftwareVersion);
        public static string SoftwareLicense = "PRO";
        /// <summary>
        /// Works only because static initializers run in textual order and SoftwareName and
        /// SoftwareLicense are declared above. With license "PRO" the text is company name,
        /// software name, "PRO" and Suffix separated by spaces; a null or empty license drops that
        /// part.
        /// </summary>
        public static string VersaoPowerManager = String.IsNullOrEmpty(Publish.SoftwareLicense) ? String.Format("{0} {1} {2}", Utils.StringLocalizavel("COMPANY_Name"), Publish.SoftwareName, Publish.Suffix)
            : String.Format("{0} {1} {2} {3}", Utils.StringLocalizavel("COMPANY_Name"), Publish.SoftwareName, Publish.SoftwareLicense, Publish.Suffix);

        /// <summary>
        /// Build number and publish text joined by a single space.
        /// </summary>
        public static string BuildPublish = SoftwareBuild + " " + SofwarePublish;

        /// <summary>
        /// Plain list of library names, kept as display strings only.
        /// </summary>
        public static String[] listaBibliotecas = new[]{
            "AvalonDock",
            "Fluent",
            "FolderPickerLib",
            "Gxps",
            "PQD4lib",
            "Oxyplot",
			"PdfSharp",
            "WPF Gadget Container Control",
            "WPFLocalization",
            "WPFToolkitExtended"
        };
    }
}
