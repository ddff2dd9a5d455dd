/*
 * Maps signed values onto a plot axis and labels them in one of three layouts, chosen by the
 * static ShowConsumption and ShowGeneration flags. The three-argument ConvertDoubleToPFAxis turns
 * a raw value plus a CAP, IND or None characteristic into a coordinate. It keeps the last explicit
 * characteristic in a static field, and None values reuse it. FormatValueOverride and
 * FormatValueForTracker apply the fixed one-argument mapping, then pick the text and a 'c' or 'i'
 * suffix for the active layout. All this state is static and shared by every instance, so the
 * flags must be set before converting or drawing.
 */
using OxyPlot;
using OxyPlot.Axes;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;

namespace DorroVik.DataView.Charts
{
    public class PFAxis : LinearAxis
    {
        /// <summary>
        /// Consumption-only is the starting layout. With both flags false, ConvertDoubleToPFAxis
        /// returns 0 and the label methods produce empty text for mapped values.
        /// </summary>
        private static bool _showConsumption = true;
        private static bool _showGeneration = false;
        /// <summary>
        /// Starts as CAP and persists across calls, series and instances, so a None value is placed
        /// according to whichever point was converted before it.
        /// </summary>
        private static CaracteristicaFPM500 _last = CaracteristicaFPM500.CAP;

        public static bool ShowConsumption
        {
            get => _showConsumption;
            set { _showConsumption = value; }
        }

        public static bool ShowGeneration
        {
            get => _showGeneration;
            set { _showGeneration = value; }
        }

        /// <summary>
        /// Only CAP and IND update _last; None and any other enum value fall back to it, so call
        /// order changes the result for None inputs. A value outside the active layout's ranges,
        /// such as 1.5 in the consumption layout, falls through every block and returns 0.
        /// </summary>
        public static double ConvertDoubleToPFAxis(double x, CaracteristicaFPM500 type)
        {
            // Consumption-only layout: inputs from 0 to 1 fill [-1, 1], with CAP on the negative
            // side and IND on the positive side.
            if(ShowGeneration == false && ShowConsumption == true)
            {
                if (x == 0)
                {
                    switch(type)
                    {
                        case CaracteristicaFPM500.CAP:
                            _last = CaracteristicaFPM500.CAP;
                            return -1;
                        case CaracteristicaFPM500.IND:
                            _last = CaracteristicaFPM500.IND;
                            return 1;
                        case CaracteristicaFPM500.None:
                        default:
                            if(_last == CaracteristicaFPM500.CAP)
                            {
                                return -1;
                            }
                            else if (_last == CaracteristicaFPM500.IND)
                            {
                                return 1;
                            }
                            else
                            {
                                return 1;
                            }
                    }
                }
                else if (x == 1)
                {
                    // The value 1 lands on the centre regardless of the characteristic and leaves
                    // _last unchanged.
                    return 0;
                }
                else if (x > 0 && x < 1)
                {
                    switch(type)
                    {
                        case CaracteristicaFPM500.CAP:
                            _last = CaracteristicaFPM500.CAP;
                            // For example, x = 0.9 gives -0.1 as CAP and 0.1 as IND, so values
                            // nearer 1 sit nearer the centre.
                            return (x - 1);
                        case CaracteristicaFPM500.IND:
                            _last = CaracteristicaFPM500.IND;
                            return (1 - x);
                        case CaracteristicaFPM500.None:
                        default:
                            if(_last == CaracteristicaFPM500.CAP)
                            {
                                return (x - 1);
                            }
                            else if (_last == CaracteristicaFPM500.IND)
                            {
                                return (1 - x);
                            }
                            else
                            {
                                return 0;
                            }
                            
                    }
                }
                else if (x < 0)
                {
                    // Negative inputs have no place in this layout and become NaN, as does NaN
                    // itself.
                    return double.NaN;
                }
                else if (double.IsNaN(x))
                {
                    return double.NaN;
                }
            }
            // Generation-only layout mirrors the consumption one on the negative input range. Here
            // -1 maps to 0, zero maps to 1 for CAP and -1 for IND, and positive inputs become NaN.
            if (ShowConsumption == false && ShowGeneration == true)
            {
                if (x == 0)
                {
                    switch(type)
                    {
                        case CaracteristicaFPM500.CAP:
                            _last = CaracteristicaFPM500.CAP;
                            return 1;
                        case CaracteristicaFPM500.IND:
                            _last = CaracteristicaFPM500.IND;
                            return -1;
                        case CaracteristicaFPM500.None:
                        default:
                            if(_last == CaracteristicaFPM500.CAP)
                            {
                                return 1;
                            }
                            else if (_last == CaracteristicaFPM500.IND)
                            {
                                return -1;
                            }
                            else
                            {
                                return -1;
                            }
                            
                    }
                }
                else if (x == -1)
                {
                    return 0;
                }
                else if (x < 0 && x > -1)
                {
                    switch(type)
                    {
                        case CaracteristicaFPM500.CAP:
                            _last = CaracteristicaFPM500.CAP;
                            // For example, x = -0.9 gives 0.1 as CAP and -0.1 as IND, which are
                            // the opposite sides from the consumption layout.
                            return (1 + x);
                        case CaracteristicaFPM500.IND:
                            _last = CaracteristicaFPM500.IND;
                            return -(1 + x);
                        case CaracteristicaFPM500.None:
                        default:
                            if(_last == CaracteristicaFPM500.CAP)
                            {
                                return (1 + x);
                            }
                            else if(_last == CaracteristicaFPM500.IND)
                            {
                                return -(1 + x);
                            }
                            else
                            {
                                return -(1 + x);
                            }
                            
                    }
                }
                else if (x > 0)
                {
                    return double.NaN;
                }
                else if (double.IsNaN(x))
                {
                    return double.NaN;
                }
            }
            // Both-flags layout: zero maps to -0.5 for CAP and 0.5 for IND, 1 maps to 0, and -1
            // maps to -1 for CAP and 1 for IND.
            if (ShowGeneration == true && ShowConsumption == true)
            {
                if (x == 0)
                {
                    switch(type)
                    {
                        case CaracteristicaFPM500.CAP:
                            _last = CaracteristicaFPM500.CAP;
                            return -0.5;
                        case CaracteristicaFPM500.IND:
                            _last = CaracteristicaFPM500.IND;
                            return 0.5;
                        case CaracteristicaFPM500.None:
                        default:
                            if(_last == CaracteristicaFPM500.CAP)
                            {
                                return -0.5;
                            }
                            else if (_last == CaracteristicaFPM500.IND)
                            {
                                return 0.5;
                            }
                            else
                            {
                                return 0.5;
                            }
                            
                    }
                }
                else if (x == 1)
                {
                    return 0;
                }
                else if (x == -1)
                {
                    // Unlike x = 1, x = -1 depends on the characteristic and updates _last.
                    switch (type)
                    {
                        case CaracteristicaFPM500.CAP:
                            _last = CaracteristicaFPM500.CAP;
                            return -1;
                        case CaracteristicaFPM500.IND:
                            _last = CaracteristicaFPM500.IND;
                            return 1;
                        case CaracteristicaFPM500.None:
                        default:
                            if (_last == CaracteristicaFPM500.CAP)
                            {
                                return -1;
                            }
                            else if (_last == CaracteristicaFPM500.IND)
                            {
                                return 1;
                            }
                            else
                            {
                                return 1;
                            }

                    }
                }
                else if (x > 0 && x < 1)
                {
                    switch(type)
                    {
                        case CaracteristicaFPM500.CAP:
                            _last = CaracteristicaFPM500.CAP;
                            // For example, x = 0.8 gives -0.1 as CAP and 0.1 as IND.
                            return ((x - 1) / 2);
                        case CaracteristicaFPM500.IND:
                            _last = CaracteristicaFPM500.IND;
                            return ((1 - x) / 2);
                        case CaracteristicaFPM500.None:
                        default:
                            if(_last == CaracteristicaFPM500.CAP)
                            {
                                return ((x - 1) / 2);
                            }
                            else if (_last == CaracteristicaFPM500.IND)
                            {
                                return ((1 - x) / 2);
                            }
                            else
                            {
                                return ((1 - x)/2);
                            }
                            
                        
                    }
                    
                }
                else if (x < 0 && x > -1)
                {
                    switch(type)
                    {
                        case CaracteristicaFPM500.CAP:
                            _last = CaracteristicaFPM500.CAP;
                            // Negative inputs use the same formulas, so they land beyond ±0.5: x =
                            // -0.8 gives -0.9 as CAP and 0.9 as IND.
                            return ((x - 1) / 2);
                        case CaracteristicaFPM500.IND:
                            _last = CaracteristicaFPM500.IND;
                            return ((1 - x) / 2);
                        case CaracteristicaFPM500.None:
                        default:
                            if(_last == CaracteristicaFPM500.CAP)
                            {
                                return ((x - 1) / 2);
                            }
                            else if (_last == CaracteristicaFPM500.IND)
                            {
                                return ((1 - x) / 2);
                            }
                            else
                            {
                                return ((1 - x) / 2);
                            }
                            
                    }
                    
                }
                else if (double.IsNaN(x))
                {
                    return double.NaN;
                }
            }
            // Reached when neither flag is set, or when the value lies outside the ranges the
            // active layout tests.
            return 0;
        }

        /// <summary>
        /// Fixed mapping used by both label methods, independent of the flags. A value in (0, 1)
        /// becomes 1 - x and a value in (-1, 0) becomes -(1 + x), so x = 0.3 gives 0.7 and x = -0.3
        /// gives -0.7.
        /// </summary>
        public static double ConvertDoubleToPFAxis(double x)
        {
            // -5e-324 is the negative double nearest zero and the only input mapped to -1. Zero,
            // including -0.0, which compares equal to it, maps to 1.
            if (x == -5e-324)
            {
                return -1;
            }
            else if (x == 0)
            {
                return 1;
            }
            else if (x > 0 && x < 1)
            {
                return 1 - x;
            }
            else if (x < 0 && x > -1)
            {
                return -(1 + x);
            }
            else if (x == 1)
            {
                return 0;
            }
            // Every input not matched above also yields 0, for example -1, 2 or NaN.
            return 0;
        }

        /// <summary>
        /// Same mapping as the one-argument overload, except that isGenerationChecked halves the
        /// results for inputs strictly inside (-1, 0) and (0, 1). For example, x = 0.3 gives 0.35
        /// and x = -0.3 gives -0.35. Zero and -5e-324 are not halved.
        /// </summary>
        public static double ConvertDoubleToPFAxis(double x, bool isGenerationChecked)
        {
            if (x == -5e-324)
            {
                return -1;
            }
            else if (x == 0)
            {
                return 1;
            }
            else if (x > 0 && x < 1)
            {
                if(!isGenerationChecked)
                {
                    return 1 - x;
                }
                else
                {
                    return (1 - x) / 2;
                }
                
            }
            else if (x < 0 && x > -1)
            {
                if (!isGenerationChecked)
                {
                    return -(1 + x);
                }
                else
                {
                    return -(1 + x) / 2;
                }

            }
            else if (x == 1)
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Tick labels pass the tick value through the one-argument mapping, then choose the text
        /// from the result and the flags. In the consumption-only layout a tick at 0.2 gives d =
        /// 0.8, which is shown as the axis's own text for 0.8 plus 'i'. A tick at -0.2 gives d =
        /// -0.8, shown as the text for 0.8 plus 'c'.
        /// </summary>
        protected override string FormatValueOverride(double x)
        {
            double d = ConvertDoubleToPFAxis(x);
            // With neither flag set, every branch that tests the flags leaves this empty.
            var result = "";
       
            if(d < 0 && d > -1)
            {
                if (ShowConsumption == true && ShowGeneration == false)
                {
                    result = base.FormatValueOverride(-d) + "c";
                }
                else if (ShowConsumption == false && ShowGeneration == true)
                {
                    // In the generation-only layout the suffixes swap and the sign is kept as
                    // computed, so d = -0.8 is shown as the text for -0.8 plus 'i'.
                    result = base.FormatValueOverride(d) + "i";
                }
                else if (ShowConsumption == true && ShowGeneration == true)
                {
                    if (d != -0.5)
                    {
                        // The both-flags layout unfolds the half axis: d = -0.8 gives -(2 × -0.8 +
                        // 1) = 0.6, labeled 0.6 plus 'c'. Exactly -0.5 reads "0".
                        result = base.FormatValueOverride(-(2 * d + 1)) + "c";
                    }
                    else
                    {
                        result = "0";
                    }
                }

            }
            else if (d > 0 && d < 1)
            {
                if (ShowConsumption == true && ShowGeneration == false)
                {
                    result = base.FormatValueOverride(d) + "i";
                }
                else if (ShowConsumption == false && ShowGeneration == true)
                {
                    result = base.FormatValueOverride(-d) + "c";
                }
                else if (ShowConsumption == true && ShowGeneration == true)
                {
                    if (d != 0.5)
                    {
                        // Mirror of the negative side: d = 0.8 gives -(1 - 1.6) = 0.6, labeled 0.6
                        // plus 'i'.
                        result = base.FormatValueOverride(-(1 - 2 * d)) + "i";
                    }
                    else
                    {
                        result = "0";
                    }
                }
            }
            else if (d == 1 || d == -1)
            {
                // d = ±1 comes from a tick at 0 or -5e-324. It reads the literal "1", or "-1" in
                // the generation-only layout.
                if (ShowConsumption == true && ShowGeneration == false)
                {
                    result = "1";
                }
                else if (ShowConsumption == false && ShowGeneration == true)
                {
                    result = "-1";
                }
                else if (ShowConsumption == true && ShowGeneration == true)
                {
                    result = "1";
                }
            }
            else if(d == 0)
            {
                // d = 0 comes from a tick at 1, and also from -1, values beyond ±1 and NaN through
                // the mapping's fallback. It reads "0" with one flag set and "-1" when both are
                // set.
                if (ShowConsumption == true && ShowGeneration == false)
                {
                    result = "0";
                }
                else if (ShowConsumption == false && ShowGeneration == true)
                {
                    result = "0";
                }
                else if (ShowConsumption == true && ShowGeneration == true)
                {
                    result = "-1";
                }
            }
            else
            {
                result = base.FormatValueOverride(d);
            }
            return result;
        }

        /// <summary>
        /// Tracker counterpart of FormatValueOverride, with the same mapping, flags and suffixes.
        /// Numbers are written with three decimals via string.Format in the current culture, not
        /// with the axis formatter, and it returns an empty string when neither flag is set.
        /// </summary>
        public static string FormatValueForTracker(double x)
        {
            double value = ConvertDoubleToPFAxis(x);
            string result = "";

            if(ShowConsumption == true && ShowGeneration == false)
            {
                if (value < 0 && value > -1)
                {
                    // For example, y = -0.25 maps to -0.75 and shows as 0.750c (with a period as
                    // decimal separator), while y = 0.25 shows as 0.750i.
                    result = string.Format("{0:N3}{1}", -value, 'c');
                }
                else if (value > 0 && value < 1)
                {
                    result = string.Format("{0:N3}{1}", value, 'i');
                }
                else
                {
                    result = string.Format("{0:N3}", value);
                }
            }
            else if(ShowConsumption == false && ShowGeneration == true)
            {
                if (value < 0 && value > -1)
                {
                    result = string.Format("{0:N3}{1}", value, 'i');
                }
                else if (value > 0 && value < 1)
                {
                    // Generation-only keeps the sign as computed, so y = 0.25 shows as -0.750c.
                    result = string.Format("{0:N3}{1}", -value, 'c');
                }
                else
                {
                    result = string.Format("{0:N3}", value);
                }
            }
            else if(ShowConsumption == true && ShowGeneration == true)
            {
                if (value < 0 && value > -1)
                {
                    if(value != -0.5)
                    {
                        // Both-flags example: value -0.75 unfolds to -(2 × -0.75 + 1) = 0.5 and
                        // shows as 0.500c.
                        result = string.Format("{0:N3}{1}", -(2 * value + 1), 'c');
                    }
                    else
                    {
                        result = "0";
                    }
                }
                else if (value > 0 && value < 1)
                {
                    if(value != 0.5)
                    {
                        result = string.Format("{0:N3}{1}", -(1 - 2 * value), 'i');
                    }
                    else
                    {
                        result = "0";
                    }
                }
                else if (value == 1 || value == -1)
                {
                    // In this layout the ends of the mapped range read 1 and its centre reads -1,
                    // matching the axis labels.
                    result = "1";
                }
                else if (value == 0)
                {
                    result = "-1";
                }
                else
                {
                    result = string.Format("{0:N3}", value);
                }
            }
            return result;
        }
    }
}
