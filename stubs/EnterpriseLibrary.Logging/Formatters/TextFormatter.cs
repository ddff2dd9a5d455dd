// Stand-in for the Enterprise Library Logging block's TextFormatter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    /// <summary>
    /// Writes an entry through a template: {timestamp}, {category}, {title}, {message} and {newline}
    /// are replaced by their values, and {dictionary(...)} by its inner text once per extended
    /// property, with {key} and {value} replaced.
    /// </summary>
    public class TextFormatter
    {
        private static readonly Regex DictionaryToken = new Regex(@"\{dictionary\((.*?)\)\}", RegexOptions.Singleline);

        public TextFormatter(string template)
        {
            Template = template ?? string.Empty;
        }

        public string Template { get; private set; }

        public string Format(LogEntry entry)
        {
            string text = DictionaryToken.Replace(Template, match => string.Concat(entry.ExtendedProperties.Select(
                (KeyValuePair<string, object> x) => match.Groups[1].Value.Replace("{key}", x.Key).Replace("{value}", Convert.ToString(x.Value)))));
            return text
                .Replace("{timestamp}", entry.TimeStamp.ToString("o"))
                .Replace("{category}", string.Join(", ", entry.Categories))
                .Replace("{title}", entry.Title)
                .Replace("{message}", entry.Message)
                .Replace("{newline}", Environment.NewLine);
        }
    }
}
