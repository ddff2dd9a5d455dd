/*
 * Supplies theme settings for the application, most of them fixed values. ThemeChangedEventArgs
 * carries a culture name for theme change notifications. ThemeLoader exposes hex colour strings,
 * feature flags, a list of built-in plugin names and visibility overrides for named UI elements.
 * It also has helpers for the splash screen, the default language and custom culture registration.
 * ThemeResourceConverter hands out one shared background brush.
 */
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using PnPAL;
using DorroVik.StoreSvc;
using System.Drawing.Text;

namespace DorroVik.Themes
{
    public class ThemeChangedEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Set only through the constructor, so it cannot change after the event args are created.
        /// </summary>
        public string ThemeCulture { get; private set; }

        #endregion

        #region Constructor

        public ThemeChangedEventArgs(string themeCulture)
        {
            ThemeCulture = themeCulture;
        }

        #endregion
    }

    [Obfuscation(Feature = "renaming")]
    public class ThemeLoader
    {
        /// <summary>
        /// Stays false until LoadTheme runs, so CheckForUpdates reports false before that.
        /// </summary>
        private bool _checkForUpdates;
        public event ThemeChangedEventHandler ThemeChanged;

        /// <summary>
        /// A static, mutable list holding four plugin names, shared by every user of this class.
        /// </summary>
        public static List<string> EmbeddedPlugins = new List<string> { "PluginStatisticalAnalysis", "PluginTheEye", "PluginFarSight", "BlobRecoveryTool" };

        /// <summary>
        /// Maps UI element names to the Visibility they should take. All five entries are
        /// Collapsed.
        /// </summary>
        public static Dictionary<string, Visibility> ItemVisibilityTheme = new Dictionary<string, Visibility>()
        {
            {"btnEmpresa", Visibility.Collapsed},
            {"gbxFecharParamOpti", Visibility.Collapsed},
            {"gbxOptiViewParam", Visibility.Collapsed},
            {"btnReadWaveformChart", Visibility.Collapsed},
            {"imgPoweredBy", Visibility.Collapsed}
        };

        [Obfuscation(Feature = "renaming")]
        public string CanConvertFromSmartAnalyser { get { return Utils.StringLocalizavel("THEME_CanConvertFromSmartAnalyser"); } }

        [Obfuscation(Feature = "renaming")]
        public string ShowLiteLicenseInfo { get { return Utils.StringLocalizavel("THEME_ShowLiteLicenseInfo"); } }

        [Obfuscation(Feature = "renaming")]
        public static string pathToProfiles = @"VELLENO Power Quality\PowerMANAGER Desktop\";

        #region Bg colors

        /// <summary>
        /// These colour properties always return fixed eight-digit hex strings, whatever theme
        /// state exists.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public string Background { get { return @"FF222222"; } }

        [Obfuscation(Feature = "renaming")]
        public string BorderColor { get { return @"FF000000"; } }

        [Obfuscation(Feature = "renaming")]
        public string ButtonBgGradientStart { get { return @"FF333333"; } }

        [Obfuscation(Feature = "renaming")]
        public string ButtonBgGradientEnd { get { return @"FF666666"; } }
        #endregion

        /// <summary>
        /// First tries to create the culture named theme + language + "-" + country, for example
        /// theme "X", "en" and "US" give "Xen-US". If creating it throws, the method builds that
        /// culture by copying data from the plain language-country culture and the country's
        /// region, then registers it. Only an UnauthorizedAccessException during Register returns
        /// false. Other Register failures are swallowed and still return true. Exceptions from
        /// building the culture in the catch block are not caught.
        /// </summary>
        private bool LoadCultureThemeInfo(string theme, string language, string country)
        {
            try
            {
                new CultureInfo(String.Format("{0}{1}-{2}", theme, language, country));
                return true;
            }
            catch
            {
                CultureAndRegionInfoBuilder builder = null;
                builder = new CultureAndRegionInfoBuilder(String.Format("{0}{1}-{2}", theme, language, country), CultureAndRegionModifiers.None);
                CultureInfo info = new CultureInfo(String.Format("{0}-{1}", language, country));
                builder.LoadDataFromCultureInfo(info);
                RegionInfo info2 = new RegionInfo(country);
                builder.LoadDataFromRegionInfo(info2);
                try
                {
                    builder.Register();
                }
                catch (UnauthorizedAccessException) { return false; }
                catch { }

                return true;
            }
        }

        #region Properties

        public bool CheckForUpdates { get { return _checkForUpdates; } }

        public static bool NeverConnectToServer { get { return false; } }

        public static bool HasManageAccountBackstageTab { get { return true; } }

        public static bool HasRegionalPreferences { get { return true; } }

        public static bool IsInternalTheme { get { return false; } }

        public static bool IsLite { get { return false; } }

        public static bool IsProTheme { get { return true; } }

        #endregion Properties

        #region Theme loading

        /// <summary>
        /// Always returns true. Its only effect is turning on CheckForUpdates.
        /// </summary>
        public bool LoadTheme()
        {            
            _checkForUpdates = true;
            return true;
        }

        /// <summary>
        /// Replaces Splasher.Splash with a new splash screen before showing it.
        /// </summary>
        internal static void LoadSplashScreen()
        {
            Splasher.Splash = new SplashScreen();
            Splasher.ShowSplash();
        }

        /// <summary>
        /// Does nothing when no splash screen was created.
        /// </summary>
        internal static void CloseSplashScreen()
        {
            if (Splasher.Splash != null)
            {
                Splasher.Splash.Close();
            }
        }

        /// <summary>
        /// A stored setting of "default" is returned as null, meaning no explicit language is
        /// chosen. Any other value is returned as is.
        /// </summary>
        internal static string GetDefaultLanguage()
        {
            if (Settings.Default.Idioma == "default")
                return null;
            else
                return Settings.Default.Idioma;
        }

        /// <summary>
        /// CultureInfo.GetCultureInfo returns a cached read-only culture and throws
        /// CultureNotFoundException for a name it does not know.
        /// </summary>
        internal static CultureInfo GetThemeLanguage(string p)
        {
            return CultureInfo.GetCultureInfo(p);
        }

        #endregion Theme loading
    }

    public class ThemeErrorException : System.Exception
    {
        public ThemeErrorException() : base() { }
    }

    public static class ThemeResourceConverter
    {

        /// <summary>
        /// Created once, so every caller of BackgroundColor gets this same brush instance.
        /// </summary>
        private static SolidColorBrush backgroundColor = new SolidColorBrush(new Color() { A = 111, R = 128, G = 128, B = 128 });
        public static SolidColorBrush BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
        }
    }
}
