using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Controls.PhasorsScale
{
    /// <summary>
    /// One quantity of the phasor diagram's scale: its name and unit, and the values at the centre
    /// (FirstValue) and at the first ring (LastValue) of the diagram.
    /// </summary>
    public class ScaleQuantityValue
    {
        public double FirstValue { get; set; }
        public double LastValue { get; set; }
        public string QuantityName { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// The scale shown under the phasor diagram: one ruler a quantity, whose step is the distance
    /// in pixels between two rings of the diagram.
    /// </summary>
    public class PhasorsScale : StackPanel
    {
        public PhasorsScale()
        {
            Margin = new Thickness(4);
        }

        public void Populate(List<ScaleQuantityValue> values, int skippedValues)
        {
            Children.Clear();
            foreach (var value in values)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(new TextBlock { Text = value.QuantityName, Width = 80 });
                row.Children.Add(new TextBlock { Text = string.Format("{0:0.##} {1}", value.FirstValue, value.Unit), Width = skippedValues > 0 ? skippedValues : double.NaN });
                row.Children.Add(new TextBlock { Text = string.Format("{0:0.##} {1}", value.LastValue, value.Unit) });
                Children.Add(row);
            }
        }
    }
}
