using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BlobRecoveryTool
{
    /// <summary>
    /// Class SizeToPieChartConverter.
    /// </summary>
    public class SizeToPieChartConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding" /> produces. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the source binding has no value to provide for conversion.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.If the method returns <see langword="null" />, the valid null value is used.</returns>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the filled amount and values[1] is the total, and both must be boxed
            // ints. A total of 0 gives NaN or infinity, which the check below clamps.
            var filledValue = (int)values[0];
            var barValue = (int)values[1];
            var angle = (double)filledValue / (double)barValue * 360;

            //This is needed because if the angle is exactly 360 the path will not be drawn at all (therefore not be shown)
            if (double.IsNaN(angle) || double.IsInfinity(angle) || angle == 360)
            {
                // Clamping to 359.9 keeps a full circle drawn as an almost-closed arc.
                angle = 359.9d;
            }

            //Create the new path with some default values which will be updated in the next step
            var progressPath = new PathGeometry { FillRule = FillRule.Nonzero };
            //Create the PathFigureCollectionConverter to create the path from the given string
            var pathFigureCollectionConverter = new PathFigureCollectionConverter();
            //Construct the string for the path
            var figuresStr = string.Format("M {0},{1} L {2},{3} A {4},{5} 0 {6} 1 {7},{8} z", 60, 50, 60, 0, 50, 50, angle > 180 && angle != 360 ? 1 : 0, (Math.Sin(angle * Math.PI / 180) * 50 + 60).ToString().Replace(',', '.'), (50 - Math.Cos(angle * Math.PI / 180) * 50).ToString().Replace(',', '.'));
            //Update the path with the calculated value
            progressPath.Figures = (PathFigureCollection)pathFigureCollectionConverter.ConvertFrom(figuresStr);

            //Return the exchanged path
            return progressPath;
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An array of values that have been converted from the target value back to the source values.</returns>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
