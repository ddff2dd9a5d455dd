using System.Text;

namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Helpers that the text exporters use to join the cells of a line.
    /// </summary>
    public static class TableExport
    {
        /// <summary>
        /// Appends the value, preceded by the separator when the line already holds text.
        /// </summary>
        public static StringBuilder AppendWithSeparator(this StringBuilder builder, string value, char separator)
        {
            if (builder.Length > 0)
                builder.Append(separator);
            return builder.Append(value);
        }

        /// <summary>
        /// Same as <see cref="AppendWithSeparator(StringBuilder, string, char)"/>, with the separator first.
        /// </summary>
        public static StringBuilder AppendWithSeparator(this StringBuilder builder, char separator, string value)
        {
            return AppendWithSeparator(builder, value, separator);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
