using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace WeatherReaderMVC
{
    /// <summary>
    /// The MSN weather service (data.aspx at the WeatherServiceAddress setting): a weatherdata document with one
    /// weather element per place, holding its current conditions and its forecast days.
    /// </summary>
    public class MsnWeatherDataProvider : IWeatherDataProvider
    {
        public event EventHandler UpdateWeatherReport;

        private static string Query(string search, UnitsSystems unitsSystem)
        {
            return string.Format("{0}?weadegreetype={1}&culture={2}&weasearchstr={3}", DorroVik.Properties.Settings.Default.WeatherServiceAddress,
                unitsSystem == UnitsSystems.Imperial ? "F" : "C", CultureInfo.CurrentUICulture.Name, Uri.EscapeDataString(search ?? string.Empty));
        }

        private static XDocument Download(string url)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                return XDocument.Parse(client.DownloadString(url));
        }

        /// <summary>Asks in the background; the event is raised where the request was made (the UI thread).</summary>
        public void GetLatestWeatherReport(Location location, UnitsSystems unitsSystem)
        {
            var msn = location as MsnLocation;
            string search = msn != null && !string.IsNullOrEmpty(msn.LocationCode) ? msn.LocationCode : location.City;
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = ParseReport(Download(Query(search, unitsSystem)), unitsSystem);
            worker.RunWorkerCompleted += (s, e) => UpdateWeatherReport?.Invoke(e.Error == null ? e.Result : null, EventArgs.Empty);
            worker.RunWorkerAsync();
        }

        public List<Location> QueryLocations(string query)
        {
            try
            {
                return Download(Query(query, UnitsSystems.Metric)).Descendants("weather").Select(ParseLocation).Cast<Location>().ToList();
            }
            catch (Exception)
            {
                return new List<Location>();
            }
        }

        /// <summary>The report of the document's first place; FormatException when the document has none.</summary>
        public static WeatherReport ParseReport(XDocument document, UnitsSystems unitsSystem)
        {
            XElement weather = document.Descendants("weather").FirstOrDefault();
            XElement current = weather?.Element("current");
            if (current == null)
                throw new FormatException("The weather document holds no current conditions.");
            var report = new WeatherReport
            {
                Location = ParseLocation(weather),
                UnitsSystem = unitsSystem,
                SkyCode = (int)(Number(current, "skycode") ?? 0),
                LatestWeather = new WeatherPoint
                {
                    Time = Date(current, "date").Add(TimeSpan.TryParse((string)current.Attribute("observationtime"), CultureInfo.InvariantCulture, out TimeSpan time) ? time : TimeSpan.Zero),
                    Temperature = Number(current, "temperature"),
                    Humidity = Number(current, "humidity"),
                    Wind = ParseWind(current),
                    SkyCondition = new SkyConditionInfo { SkyCode = (int)(Number(current, "skycode") ?? 0), SkyCondition = (string)current.Attribute("skytext") ?? string.Empty }
                }
            };
            report.Forecast = weather.Elements("forecast").Select(f => new WeatherRange
            {
                Date = Date(f, "date"),
                Day = (string)f.Attribute("shortday"),
                High = Number(f, "high"),
                Low = Number(f, "low"),
                SkyCondition = new SkyConditionInfo { SkyCode = (int)(Number(f, "skycodeday") ?? 0), SkyCondition = (string)f.Attribute("skytextday") ?? string.Empty }
            }).ToList();
            return report;
        }

        /// <summary>"São Paulo, SP, Brazil": the city first, the country last, the state between.</summary>
        private static MsnLocation ParseLocation(XElement weather)
        {
            string fullName = (string)weather.Attribute("weatherlocationname") ?? string.Empty;
            string[] parts = fullName.Split(',').Select(x => x.Trim()).ToArray();
            return new MsnLocation
            {
                LocationCode = (string)weather.Attribute("weatherlocationcode"),
                FullName = fullName,
                City = parts[0],
                State = parts.Length > 2 ? parts[1] : string.Empty,
                Country = parts.Length > 1 ? parts[parts.Length - 1] : string.Empty,
                ZipCode = int.TryParse((string)weather.Attribute("zipcode"), out int zip) ? zip : 0,
                Latitude = Number(weather, "lat") ?? 0,
                Longitude = Number(weather, "long") ?? 0
            };
        }

        /// <summary>winddisplay is "11 km/h SE": the direction is its last word.</summary>
        private static Wind ParseWind(XElement current)
        {
            string display = (string)current.Attribute("winddisplay") ?? string.Empty;
            var wind = new Wind { Speed = Number(current, "windspeed") };
            if (Enum.TryParse(display.Split(' ').Last(), true, out WindDirections direction))
                wind.Direction = direction;
            return wind;
        }

        private static double? Number(XElement element, string attribute)
        {
            return double.TryParse((string)element.Attribute(attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : (double?)null;
        }

        private static DateTime Date(XElement element, string attribute)
        {
            return DateTime.TryParse((string)element.Attribute(attribute), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : DateTime.Today;
        }
    }
}
