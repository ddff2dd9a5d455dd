/*
 * Hands out plot colours for chart series from one of three fixed palettes, chosen at construction
 * through ColorArrayTypes. In the Standard, Phase and Similar modes, a shared cursor, index,
 * advances on every NextColor call and wraps around the chosen palette, so successive calls cycle
 * through it. In KeepTrackOfUsedColors mode, a usage count per standard colour picks the
 * least-used one, and ReleaseColor hands it back. GetColorForSeries first honours a colour saved
 * for the series header in the Recent settings. The static helpers store those colours as
 * header:RRGGBB pairs separated by semicolons and parse them again on every lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Wpf;

using DorroVik.Properties;

namespace DorroVik.DataView.Charts
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class ColorSeries
    {
        /// <summary>
        /// Channel intensities for the fixed palettes; MAX_COLOR is also the exclusive upper bound
        /// passed to Random.Next in RandomColor.
        /// </summary>
        private const int MAX_COLOR = 255;
        private const int HIGH_MEDIUM_COLOR = 170;
        private const int LOW_MEDIUM_COLOR = 110;

        /// <summary>
        /// Cursor shared by NextColor in every rotating mode; it starts at -1 so the first
        /// pre-increment yields slot 0, and GetColorForSeries compares it before and after its
        /// NextColor calls.
        /// </summary>
        private int index;
        /// <summary>
        /// Allocated only in KeepTrackOfUsedColors mode: one counter per ColorArray slot, raised by
        /// NextColor and lowered by ReleaseColor.
        /// </summary>
        private int[] usedColors;

        private ColorArrayTypes SelectedArray { get; set; }

        /// <summary>
        /// The chained default constructor runs first and sets Standard and index -1, and field
        /// initialisers have already run, so ColorArray.Length is ready for sizing the counters.
        /// </summary>
        public ColorSeries(ColorArrayTypes array) : this()
        {
            if (array == ColorArrayTypes.KeepTrackOfUsedColors)
            {
                this.usedColors = new int[ColorArray.Length];
            }
            SelectedArray = array;
        }

        /// <summary>
        /// Nineteen named colours used by Standard and KeepTrackOfUsedColors; in Standard mode the
        /// 20th NextColor call wraps back to Red, since 19 % 19 = 0.
        /// </summary>
        private OxyColor[] ColorArray = new OxyColor[] { OxyColors.Red, OxyColors.Blue, OxyColors.Green,
        OxyColors.Black, OxyColors.Orange, OxyColors.Purple, OxyColors.Gold, OxyColors.Gray, OxyColors.Brown,
        OxyColors.Pink, OxyColors.Navy, OxyColors.DodgerBlue, OxyColors.Silver, OxyColors.Violet, OxyColors.RoyalBlue,
        OxyColors.Teal, OxyColors.Salmon, OxyColors.SandyBrown, OxyColors.SlateGray};

        private OxyColor[] PhaseArray = new OxyColor[] { OxyColor.FromRgb(0,0,MAX_COLOR), OxyColor.FromRgb(0,MAX_COLOR,0), OxyColor.FromRgb(MAX_COLOR,0,0),
        OxyColor.FromRgb(0,0x7F,0xC0), OxyColor.FromRgb(0,0x7F,0), OxyColor.FromRgb(0xc0,0x24,0), OxyColor.FromRgb(0,0,0xC0),
        OxyColor.FromRgb(0,MAX_COLOR,0x7F), OxyColor.FromRgb(MAX_COLOR,0x24,0), OxyColor.FromRgb(0,0x7F,MAX_COLOR), OxyColor.FromRgb(0,0x7F,0x7F), OxyColor.FromRgb(0xC0,0,0) };

        /// <summary>
        /// Twelve entries: blue, green and red each at MAX_COLOR, HIGH_MEDIUM_COLOR and
        /// LOW_MEDIUM_COLOR intensity, then three yellowish tones, so neighbouring series get
        /// shades of one hue.
        /// </summary>
        private OxyColor[] SimilarArray = new OxyColor[] { OxyColor.FromRgb(0,0,MAX_COLOR), OxyColor.FromRgb(0,0,HIGH_MEDIUM_COLOR), OxyColor.FromRgb(0,0,LOW_MEDIUM_COLOR),
        OxyColor.FromRgb(0,MAX_COLOR,0), OxyColor.FromRgb(0,HIGH_MEDIUM_COLOR,0), OxyColor.FromRgb(0,LOW_MEDIUM_COLOR,0), OxyColor.FromRgb(MAX_COLOR,0,0),
        OxyColor.FromRgb(HIGH_MEDIUM_COLOR,0,0), OxyColor.FromRgb(LOW_MEDIUM_COLOR,0,0), OxyColor.FromRgb(0xFF,0xD1,0x1A), OxyColor.FromRgb(HIGH_MEDIUM_COLOR,HIGH_MEDIUM_COLOR,0), OxyColor.FromRgb(LOW_MEDIUM_COLOR,LOW_MEDIUM_COLOR,0) };

        public ColorSeries()
        {
            SelectedArray = ColorArrayTypes.Standard;
            index = -1;
        }


        /// <summary>
        /// In the rotating modes it pre-increments index and takes it modulo the palette length, so
        /// the position carries over from call to call and is shared with GetColorForSeries.
        /// </summary>
        public OxyColor NextColor()
        {

            switch (SelectedArray)
            {
                case ColorArrayTypes.Standard:
                    return this.ColorArray[(++index) % ColorArray.Count()];
                case ColorArrayTypes.Phase:
                    return this.PhaseArray[(++index) % PhaseArray.Count()];
                case ColorArrayTypes.Similar:
                    return this.SimilarArray[(++index) % PhaseArray.Count()];
                case ColorArrayTypes.KeepTrackOfUsedColors:
                    // Picks the lowest slot holding the smallest count and bumps it: with counts
                    // [1, 1, 0, 0, ...] it returns Green from slot 2, and the counts become [1, 1,
                    // 1, 0, ...].
                    int Minimum = usedColors.Min();
                    var minindex = Array.IndexOf(usedColors, Minimum);
                    usedColors[minindex]++;
                    return this.ColorArray[minindex];
                default:
                    throw new Exception("Invalid array color type.");
            }
        }

        /// <summary>
        /// Builds a fresh Random on each call and draws each channel from 0 to 254.
        /// </summary>
        public OxyColor RandomColor()
        {
            Random rand = new Random();
            byte r = (byte)rand.Next(MAX_COLOR);
            byte g = (byte)rand.Next(MAX_COLOR);
            byte b = (byte)rand.Next(MAX_COLOR);
            return OxyColor.FromRgb(r, g, b);
        }

        /// <summary>
        /// Undoes one NextColor count in KeepTrackOfUsedColors mode by finding the colour's slot in
        /// ColorArray; in the other modes it does nothing.
        /// </summary>
        public void ReleaseColor(OxyColor color)
        {
            if (this.SelectedArray == ColorArrayTypes.KeepTrackOfUsedColors)
            {
                int index = Array.IndexOf(ColorArray, color);
                usedColors[index]--;
            }
        }

        /// <summary>
        /// Zeroes every usage count by replacing the array; index and the rotating modes are
        /// untouched.
        /// </summary>
        public void ResetUsedColors()
        {
            if (SelectedArray == ColorArrayTypes.KeepTrackOfUsedColors)
            {
                this.usedColors = new int[ColorArray.Length];
            }
        }
        /// <summary>
        /// Random access by position without moving index; KeepTrackOfUsedColors reads the standard
        /// palette. For example, in Phase mode ElementAt(13) returns slot 1, since 13 % 12 = 1.
        /// </summary>
        public OxyColor ElementAt(int index)
        {
            switch (SelectedArray)
            {
                case ColorArrayTypes.KeepTrackOfUsedColors:
                case ColorArrayTypes.Standard:
                    return this.ColorArray[(index) % ColorArray.Count()];
                case ColorArrayTypes.Phase:
                    return this.PhaseArray[(index) % PhaseArray.Count()];
                case ColorArrayTypes.Similar:
                    return this.SimilarArray[(index) % SimilarArray.Count()];
                default:
                    throw new Exception("Invalid array color type.");
            }
        }

        /// <summary>
        /// Colour for a series when no other colours are in use.
        /// </summary>
        public OxyColor GetColorForSeries(string Header) => GetColorForSeries(Header, new OxyColor[0]);

        /// <summary>
        /// A colour saved for Header wins outright. Otherwise, KeepTrackOfUsedColors mode returns
        /// the least-used colour and ignores colors. The rotating modes advance until they reach a
        /// colour not in colors, and after colors.Count() extra steps they settle for a random
        /// colour.
        /// </summary>
        public OxyColor GetColorForSeries(string Header, IEnumerable<OxyColor> colors)
        {
            var DefinedColor = GetHeaderColor(Header);
            if (DefinedColor != null)
            {
                Color col = DefinedColor.Value;
                return OxyColor.FromRgb(col.R, col.G, col.B);
            }
            if (SelectedArray == ColorArrayTypes.KeepTrackOfUsedColors)
            {
                return NextColor();
            }
            int StartIndex = this.index;
            var ObtainedColor = NextColor();
            int RandomTriedCounter = 0;
            // With colors = {Red, Blue}, index -1 and Standard mode: Red is taken (counter 0 < 2),
            // so it moves to Blue; Blue is taken (counter 1 < 2), so it moves to Green, which is
            // free and is returned with index left at 2.
            while (colors.Contains(ObtainedColor) && this.index != StartIndex)
            {
                if (RandomTriedCounter >= colors.Count())
                {
                    ObtainedColor = RandomColor();
                    break;
                }
                ObtainedColor = NextColor();
                RandomTriedCounter++;
            }
            if (this.index == StartIndex)
            {
                Random randGen = new Random();
                return OxyColor.FromRgb((byte)(MAX_COLOR - randGen.Next(200)), (byte)(MAX_COLOR - randGen.Next(200)), (byte)(MAX_COLOR - randGen.Next(200)));
            }
            return ObtainedColor;
        }

        /// <summary>
        /// Parses Recent.Default.ChartColors: "Va:FF8000;Vb:0000FF" yields Va = (255, 128, 0) and
        /// Vb = (0, 0, 255). Pairs without exactly one colon are skipped. The hex part needs at
        /// least six hex digits, and a repeated header makes Dictionary.Add throw.
        /// </summary>
        internal static Dictionary<string, Color> LoadColorPreferences()
        {
            Dictionary<string, Color> dict = new Dictionary<string, Color>();
            // Split the encondend string by ;
            foreach (string pair in Recent.Default.ChartColors.Split(';'))
            {
                string[] split = pair.Split(':');
                if (split.Length != 2)
                {
                    continue;
                }
                string header = split[0];
                string hexvalue = split[1];

                byte r = Convert.ToByte(hexvalue.Substring(0, 2), 16);
                byte g = Convert.ToByte(hexvalue.Substring(2, 2), 16);
                byte b = Convert.ToByte(hexvalue.Substring(4, 2), 16);
                // Alpha is left at its default of 0; GetColorForSeries reads back only R, G and B.
                dict.Add(header, new Color() { R = r, G = g, B = b });
            }
            return dict;
        }

        /// <summary>
        /// Re-reads and parses the whole setting on every call; null means no colour is saved for
        /// this header.
        /// </summary>
        internal static Color? GetHeaderColor(string header)
        {
            var dict = LoadColorPreferences();
            if (!dict.ContainsKey(header))
            {
                return null;
            }
            return dict[header];
        }

        /// <summary>
        /// Read-modify-write of the whole setting: an existing header's colour is replaced, a new
        /// header is added, and the full list is written back.
        /// </summary>
        internal static void SetHeaderColor(string header, Color color)
        {
            var dict = LoadColorPreferences();
            if (dict.ContainsKey(header))
            {
                dict[header] = color;
            }
            else
            {
                dict.Add(header, color);
            }
            OverwriteColorPreferences(dict);
        }

        /// <summary>
        /// Serialises each entry as header:RRGGBB and joins them with ';', the same format
        /// LoadColorPreferences parses; alpha is not stored.
        /// </summary>
        private static void OverwriteColorPreferences(Dictionary<string, Color> dict)
        {
            Recent.Default.ChartColors = string.Join(";", dict.Select(x => string.Format("{0}:{1:X2}{2:X2}{3:X2}", x.Key, x.Value.R, x.Value.G, x.Value.B)));
        }
    }
}
