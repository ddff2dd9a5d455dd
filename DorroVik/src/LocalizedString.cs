namespace DorroVik
{
    /// <summary>
    /// A text of the program named by its resource key, as status messages and controls carry it;
    /// Localized is its text in the current language (the key itself where the resources lack it).
    /// </summary>
    public class LocalizedString
    {
        public LocalizedString(string key)
        {
            Key = key ?? string.Empty;
        }

        /// <summary>For the XML files of the parameter descriptions, which give the key as an element's text.</summary>
        public LocalizedString() : this(null) { }

        [System.Xml.Serialization.XmlText]
        public string Key { get; set; }

        public string Localized => Utils.StringLocalizavel(Key);

        public static implicit operator LocalizedString(string key) => new LocalizedString(key);

        public override string ToString() => Localized;
    }
}
