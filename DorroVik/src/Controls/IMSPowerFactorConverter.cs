namespace DorroVik.Controls
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>The ims pf converter.</summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Reviewed.")]
    public class IMSPFConverter : IValueConverter
    {
        #region Public Methods

        /// <summary>The convert.</summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The System.Object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double, or unboxing throws. The fraction is truncated, so
            // 999.9 becomes 999.
            int iVal = (int)(Double)value;
            string strVal = string.Empty;
            // On the 0–2000 scale, 1000 is unity. Below it the value reads as capacitive: 850
            // gives "0.85c" and 0 gives "0.00c". The culture argument is not used, so N2 follows
            // the thread's current culture.
            if (iVal < 1000)
            {
                strVal = string.Format(string.Format("{0:N2}{1}", (Single)iVal / 1000f, "c"));
            }
            else if (iVal == 1000)
            {
                strVal = string.Format(string.Format("{0:N2}", (Single)iVal / 1000f));
            }
            else
            {
                // Above 1000 the scale mirrors to inductive: 1150 gives (2000 − 1150) / 1000 =
                // "0.85i", and 2000 gives "0.00i".
                strVal = string.Format(string.Format("{0:N2}{1}", (Single)(2000 - iVal) / 1000f, "i"));
            }

            return strVal;
        }

        /// <summary>Convert Back Method.</summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Additional parameters.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Not implemented.</returns>
        /// <exception cref="NotImplementedException">Always thrown.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings using this converter must stay one-way.
            throw new NotImplementedException();
        }

        #endregion
    }
}
