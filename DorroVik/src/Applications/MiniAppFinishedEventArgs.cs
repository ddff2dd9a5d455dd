/*
 * Carries the outcome of a finished mini application: its name, whether anything produced a
 * warning, and, for batch conversions, the conversion type.
 */
using System;
using System.Windows.Controls;

namespace DorroVik.Applications
{
    public class MiniAppFinishedEventArgs : EventArgs
    {
        public string ApplicationName { get; private set; }
        public bool HasWarning { get; private set; }
        public BatchConverterLogic.ConvertType Type { get; private set; }

        /// <summary>
        /// This overload leaves Type at its default value, the first ConvertType member, Csv.
        /// </summary>
        public MiniAppFinishedEventArgs(string name, bool hasWarning = false)
        {
            ApplicationName = name;
            HasWarning = hasWarning;
        }

        public MiniAppFinishedEventArgs(string name, BatchConverterLogic.ConvertType convertType, bool hasWarning = false)
        {
            ApplicationName = name;
            HasWarning = hasWarning;
            Type = convertType;
        }
    }
}
