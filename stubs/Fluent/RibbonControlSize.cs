// Stand-in for Fluent.Ribbon's control sizes (RibbonControlSize, RibbonControlSizeDefinition).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Fluent
{
    /// <summary>The sizes a ribbon control can take.</summary>
    public enum RibbonControlSize
    {
        Large,
        Middle,
        Small
    }

    /// <summary>
    /// The sizes a control takes in a large, middle and small group, written as "Large, Middle, Small";
    /// one size alone stands for all three.
    /// </summary>
    [TypeConverter(typeof(RibbonControlSizeDefinitionConverter))]
    public struct RibbonControlSizeDefinition
    {
        public RibbonControlSizeDefinition(RibbonControlSize large, RibbonControlSize middle, RibbonControlSize small)
        {
            Large = large;
            Middle = middle;
            Small = small;
        }

        public RibbonControlSize Large { get; set; }
        public RibbonControlSize Middle { get; set; }
        public RibbonControlSize Small { get; set; }

        public static RibbonControlSizeDefinition Parse(string text)
        {
            RibbonControlSize[] sizes = (text ?? string.Empty)
                .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => (RibbonControlSize)Enum.Parse(typeof(RibbonControlSize), x, true))
                .ToArray();
            if (sizes.Length == 0)
            {
                return new RibbonControlSizeDefinition(RibbonControlSize.Large, RibbonControlSize.Large, RibbonControlSize.Large);
            }
            RibbonControlSize middle = sizes.Length > 1 ? sizes[1] : sizes[0];
            return new RibbonControlSizeDefinition(sizes[0], middle, sizes.Length > 2 ? sizes[2] : middle);
        }

        public static implicit operator RibbonControlSizeDefinition(string text)
        {
            return Parse(text);
        }
    }

    /// <summary>Reads a RibbonControlSizeDefinition from its text in XAML.</summary>
    public class RibbonControlSizeDefinitionConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            return text != null ? RibbonControlSizeDefinition.Parse(text) : base.ConvertFrom(context, culture, value);
        }
    }
}
