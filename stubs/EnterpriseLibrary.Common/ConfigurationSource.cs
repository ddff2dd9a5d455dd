// Stand-in for the Enterprise Library's configuration sources and their builder.
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>Named configuration sections.</summary>
    public interface IConfigurationSource
    {
        object GetSection(string sectionName);

        void Add(string sectionName, object section);

        IEnumerable<object> Sections { get; }
    }

    /// <summary>Configuration sections held in memory.</summary>
    public class DictionaryConfigurationSource : IConfigurationSource
    {
        private readonly Dictionary<string, object> _sections = new Dictionary<string, object>();

        public object GetSection(string sectionName)
        {
            object section;
            return _sections.TryGetValue(sectionName, out section) ? section : null;
        }

        public void Add(string sectionName, object section)
        {
            _sections[sectionName] = section;
        }

        public IEnumerable<object> Sections
        {
            get { return _sections.Values; }
        }
    }

    /// <summary>Sections built in code, written into a configuration source.</summary>
    public class ConfigurationSourceBuilder
    {
        private readonly Dictionary<string, object> _sections = new Dictionary<string, object>();

        /// <summary>The section of this name, made with create when there is none yet.</summary>
        public T GetSection<T>(string sectionName, System.Func<T> create) where T : class
        {
            object section;
            if (!_sections.TryGetValue(sectionName, out section))
            {
                section = create();
                _sections[sectionName] = section;
            }
            return (T)section;
        }

        /// <summary>Writes every built section into the source, in place of a section of the same name.</summary>
        public void UpdateConfigurationWithReplace(IConfigurationSource configurationSource)
        {
            foreach (KeyValuePair<string, object> section in _sections)
            {
                configurationSource.Add(section.Key, section.Value);
            }
        }
    }
}
