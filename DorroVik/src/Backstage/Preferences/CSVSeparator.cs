/*
 * Two small option records, each pairing a stored value with a description. The description is
 * passed through Utils.StringLocalizavel when the two-argument constructor runs. The parameterless
 * constructors leave both properties at their defaults, so instances can also be filled through
 * the setters.
 */
using System.Reflection;

namespace DorroVik.Backstage.Preferences
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class CSVSeparator
    {
        public char Separator { get; set; }
        public string Description { get; set; }

        public CSVSeparator()
        {

        }

        public CSVSeparator(string desc, char sep)
        {
            this.Separator = sep;
            this.Description = Utils.StringLocalizavel(desc);
        }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class FirstColumnOption
    {
        public string Key { get; set; }
        public string Description { get; set; }

        public FirstColumnOption()
        {

        }

        /// <summary>
        /// Key is stored exactly as given; only the description goes through
        /// Utils.StringLocalizavel.
        /// </summary>
        public FirstColumnOption(string key, string description)
        {
            this.Key = key;
            this.Description = Utils.StringLocalizavel(description);
        }
    }
}
