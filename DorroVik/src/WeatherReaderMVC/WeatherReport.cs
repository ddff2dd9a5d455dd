/*
 * Holds one report's data (latest reading, forecast, location, units and a numeric sky code) and
 * derives display values from it for WPF binding. Each image property builds a new Image with a
 * pack URI into the application's weather image folder. The image is chosen from the sky code, a
 * day/night test and, at night, a moon phase computed from the reading's date. The codes 31, 32,
 * 34, 36 and 44 that the image properties test are the same set WeatherState maps to "sunny".
 * isNight and ComputeMoonShape read LatestWeather, so it must be set before most of these
 * properties are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WeatherReaderMVC
{
    /// <summary>
    /// A complete weather report (or weather forecast) for a given location and unit standard.
    /// </summary>
    public class WeatherReport
    {
        private WeatherPoint latestWeather;
        private List<WeatherRange> forecast;
        private Location location;
        private UnitsSystems unitsSystem;
        /// <summary>
        /// Numeric condition code. WeatherState maps it to the suffix used in image file names.
        /// </summary>
        private int skyCode;

        public WeatherReport()
        {
            // Forecast starts as an empty list and only becomes null if the setter assigns null.
            forecast = new List<WeatherRange>();
        }

        public WeatherPoint LatestWeather
        {
            get { return latestWeather; }
            set { latestWeather = value; }
        }
        public List<WeatherRange> Forecast
        {
            get { return forecast; }
            set { forecast = value; }
        }
        public Location Location
        {
            get { return location; }
            set { location = value; }
        }
        public UnitsSystems UnitsSystem
        {
            get { return unitsSystem; }
            set { unitsSystem = value; }
        }
        public int SkyCode
        {
            get { return skyCode; }
            set { skyCode = value; }
        }
        
        /// <summary>
        /// Sun image by day or moon image by night, but only for the sunny codes. For any other
        /// code the Image is returned with no Source.
        /// </summary>
        public Image BackgroundImage
        {
            get
            {
                Image img = new Image();

                if (!isNight())
                {
                    if (44 == skyCode || 36 == skyCode || 34 == skyCode || 32 == skyCode || 31 == skyCode)
                    {
                        img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\undocked_sunny.png", UriKind.Absolute));
                    }
                }
                else
                {
                    // The file name adds the phase, e.g. "undocked_moon-Full.png".
                    string moon = ComputeMoonShape();
                    if (44 == skyCode || 36 == skyCode || 34 == skyCode || 32 == skyCode || 31 == skyCode)
                    {
                        img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\undocked_moon-" + moon + ".png", UriKind.Absolute));
                    }
                }
                return img;
            }
        }

        public Image BackgroundImage2
        {
            get
            {
                Image img = new Image();
                // For example, code 27 maps to "cloudy" and gives "undocked_cloudy.png".
                string state = WeatherState(skyCode);
                img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\undocked_" + state + ".png", UriKind.Absolute));
                return img;
            }
        }

        public Image BackgroundImage3
        {
            get
            {
                Image img = new Image();

                // Night takes precedence over the sky code, so a sunny code at night still gets
                // the black base.
                if (isNight())
                {
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\BLACK-base.png", UriKind.Absolute));
                }
                else if (44 == skyCode || 36 == skyCode || 34 == skyCode || 32 == skyCode || 31 == skyCode)
                {
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\BLUE-base.png", UriKind.Absolute));
                }
                else
                {
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\GRAY-base.png", UriKind.Absolute));
                }

                return img;
            }
        }

        /// <summary>
        /// Same choice as BackgroundImage, using the docked image names.
        /// </summary>
        public Image DockedBackgroundImage
        {
            get
            {
                Image img = new Image();

                if (!isNight())
                {
                    if (44 == skyCode || 36 == skyCode || 34 == skyCode || 32 == skyCode || 31 == skyCode)
                    {
                        img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\docked_sun.png", UriKind.Absolute));
                    }
                }
                else
                {
                    string moon = ComputeMoonShape();
                    if (44 == skyCode || 36 == skyCode || 34 == skyCode || 32 == skyCode || 31 == skyCode)
                    {
                        img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\docked_moon-" + moon + ".png", UriKind.Absolute));
                    }
                }
                return img;
            }
        }

        /// <summary>
        /// Docked counterpart of BackgroundImage2, e.g. code 23 gives "docked_windy.png".
        /// </summary>
        public Image DockedBackgroundImage2
        {
            get
            {
                Image img = new Image();
                string state = WeatherState(skyCode);
                img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\docked_" + state + ".png", UriKind.Absolute));
                return img;
            }
        }

        /// <summary>
        /// Docked counterpart of BackgroundImage3, with the same order: night first, then sunny
        /// codes, then every other code.
        /// </summary>
        public Image DockedBackgroundImage3
        {
            get
            {
                Image img = new Image();

                if (isNight())
                {
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\BLACKDOCKED-base.png", UriKind.Absolute));
                }
                else if (44 == skyCode || 36 == skyCode || 34 == skyCode || 32 == skyCode || 31 == skyCode)
                {
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\BLUEDOCKED-base.png", UriKind.Absolute));
                }
                else
                {
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component\\img\\Widgets\\Weather\\GRAYDOCKED-base.png", UriKind.Absolute));
                }

                return img;
            }
        }

        public Brush TextColor
        {
            get
            {
                // White text when isNight returns true, black otherwise.
                if (!isNight())
                {
                    return Brushes.Black;
                }
                else
                {
                    return Brushes.White;
                }
            }
        }

        public Uri WeatherUri
        {
            get
            {
                // Casts the location to MsnLocation and appends its location code as the query
                // value. A location of another type throws InvalidCastException.
                return new Uri("http://weather.msn.com/local.aspx?wealocations=" + ((MsnLocation)location).LocationCode);
            }
        }

        /// <summary>
        /// Maps a sky code to an image-name suffix. Several code groups share a name; both 23–24
        /// and 9–12 with 40 give "windy". Any code not listed, such as 0, returns an empty string.
        /// </summary>
        public static string WeatherState(int code)
        {
            string weatherState;
            switch (code)
            {
                case 26:
                case 27:
                case 28:
                    weatherState = "cloudy";
                    break;
                case 35:
                case 39:
                case 45:
                case 46:
                    weatherState = "few-showers";
                    break;
                case 19:
                case 20:
                case 21:
                case 22:
                    weatherState = "foggy";
                    break;
                case 29:
                case 30:
                case 33:
                    weatherState = "partly-cloudy";
                    break;
                case 5:
                case 13:
                case 14:
                case 15:
                case 16:
                case 18:
                case 25:
                case 41:
                case 42:
                case 43:
                    weatherState = "snow";
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 37:
                case 38:
                case 47:
                    weatherState = "thunderstorm";
                    break;
                case 31:
                case 32:
                case 34:
                case 36:
                case 44:
                    weatherState = "sunny";
                    break;
                case 23:
                case 24:
                    weatherState = "windy";
                    break;
                case 9:
                case 10:
                case 11:
                case 12:
                case 40:
                    weatherState = "windy";
                    break;
                case 6:
                case 7:
                case 8:
                case 17:
                    weatherState = "hail";
                    break;
                default:
                    weatherState = "";
                    break;
            }
            return weatherState;
        }

        /// <summary>
        /// Returns true if the sky condition text contains "Cloudy", "Fair" or "Sprinkles",
        /// whatever the hour. Otherwise it returns true only for hours before 6 or after 18, so
        /// 18:59 counts as day and 19:00 as night.
        /// </summary>
        private bool isNight()
        {
            // Condition evaluation
            if (latestWeather.SkyCondition.SkyCondition.Contains("Cloudy") || latestWeather.SkyCondition.SkyCondition.Contains("Fair") || latestWeather.SkyCondition.SkyCondition.Contains("Sprinkles"))
            {
                return true;
            }
            // Time Evaluation
            if (LatestWeather.Time.Hour < 6 || LatestWeather.Time.Hour > 18)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the reading's date into a whole day number. It then takes the fractional part of
        /// that number's offset from 2451550.10, counted in units of 29.530588853 days, and scales
        /// it to an age from 0 to 29.53.
        /// </summary>
        private string ComputeMoonShape()
        {
            int Y = LatestWeather.Time.Year;
            int M = LatestWeather.Time.Month;
            int D = LatestWeather.Time.Day;
            // January and February count as months 10 and 11 of the previous year, because (12 -
            // M) / 10 is 1 only when M is 1 or 2; March becomes month 0. For 2000-01-06 this gives
            // year 1999, month 10.
            int shiftedYear = Y - (12 - M) / 10;
            int shiftedMonth = M + 9;
            if (shiftedMonth >= 12)
            {
                shiftedMonth -= 12;
            }
            // The casts truncate. For 2000-01-06, yearDays is 2451192, monthDays is 306 and
            // gregorianCorrection is 13, so julianDay is 2451563 - 13 = 2451550.
            int yearDays = (int)(365.2500 * (shiftedYear + 4712));
            int monthDays = (int)(30.60 * shiftedMonth + .5);
            int gregorianCorrection = (int)(((shiftedYear / 100) + 49) * .75) - 38;
            int julianDay = yearDays + monthDays + D + 59;
            // Only day numbers above 2299160 have the correction subtracted.
            if (julianDay > 2299160)
                julianDay -= gregorianCorrection;
            double cycleFraction = (julianDay - 2451550.10) / 29.530588853;
            // Keeps only the fractional part. The cast truncates toward zero, so dates before the
            // reference give a negative fraction, which is shifted up by one below. For 2000-01-06
            // the fraction -0.0034 becomes 0.9966, a moon age of about 29.43.
            cycleFraction = cycleFraction - (int)cycleFraction;

            if (cycleFraction < 0)
                cycleFraction += 1;

            double moonAge = cycleFraction * 29.53;
            string moon;

            // There are eight bins, each 29.530588853/8 wide, with bounds at odd sixteenths of it
            // (1.8457 is 1/16, 5.537 is 3/16, and so on). Ages above 15/16 wrap to "New", so the
            // example's 29.43 gives "New".
            if (moonAge > 27.684927049687500 || moonAge <= 1.845661803312500) { moon = "New"; }
            else if (moonAge > 1.845661803312500 && moonAge <= 5.536985409937500) { moon = "Waxing-Crescent"; }
            else if (moonAge > 5.536985409937500 && moonAge <= 9.228309016562500) { moon = "First-Quarter"; }
            else if (moonAge > 9.228309016562500 && moonAge <= 12.919632623187500) { moon = "Waxing-Gibbous"; }
            else if (moonAge > 12.919632623187500 && moonAge <= 16.610956229812500) { moon = "Full"; }
            else if (moonAge > 16.610956229812500 && moonAge <= 20.302279836437500) { moon = "Waning-Gibbous"; }
            else if (moonAge > 20.302279836437500 && moonAge <= 23.993603443062500) { moon = "Last-Quarter"; }
            else if (moonAge > 23.993603443062500 && moonAge <= 27.684927049687500) { moon = "Waning-Crescent"; }
            else { moon = "Full"; }
            return moon;
        }
    }
}
