/*
 * Holds the rate and holiday types: a Rate carries an ID, color and name and can be given a free
 * default color, holiday types become localized text through a type converter, and Holiday stores
 * one dated entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DorroVik.TimeOfUse
{
    public class Rate
    {
        public int ID { get; set; }

        public Color Color { get; set; }

        public string Name { get; set; }

        public int MaxLength { get; set; }

        public bool CanEditColor { get; set; }

        static readonly Color[] DefaultColors = {
                    Colors.PaleGreen,
                    Colors.PaleVioletRed,
                    Colors.PaleTurquoise,
                    Colors.LightYellow,
                    Colors.Orange,
                    Colors.Olive,
                    Colors.Orchid
                    };

        /// <summary>
        /// Gives toAssign the first of the seven default colors that no rate in usedRates has; when
        /// all are taken it cycles by count, e.g. 9 rates give index 9 % 7 = 2, PaleTurquoise.
        /// </summary>
        public static void AssignColor(IEnumerable<Rate> usedRates, Rate toAssign)
        {
            IEnumerable<Color> usedColors = usedRates.Select(o => o.Color);

            IEnumerable<Color> restColors = DefaultColors.Where(o => !(usedColors.Contains(o)));
            toAssign.Color = restColors.Count() == 0 ? DefaultColors[(usedRates.Count() % DefaultColors.Count())] : restColors.First();
        }
    }

    public class HolidayTypeLocalizedConverter : TypeConverter
    {
        public static Dictionary<HolidayType, String> HolidayTypeToStringDict = new Dictionary<HolidayType, String>()
        {
            { HolidayType.Holiday, "HOLIDAY_Holiday" },
            { HolidayType.Other, "HOLIDAY_Other" }
        };

        /// <summary>
        /// Handles only conversion to string, by looking up the value's resource key; a HolidayType
        /// absent from the dictionary throws KeyNotFoundException.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return Utils.StringLocalizavel(HolidayTypeToStringDict[(HolidayType)value]);

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class Holiday
    {
        public uint Index { get; set; }
        public DateTime Day { get; set; }
        public HolidayType Type { get; set; }
        public string Name { get; set; }
    }
}
