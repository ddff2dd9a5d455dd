using System;
using System.Threading;
using DorroVik.Properties;
using WeatherReaderMVC;
using Xunit;

namespace DorroVik.Tests.Services
{
    /// <summary>The weather widget's reader: the MSN weather document of the location in the settings, to its report.</summary>
    public class WeatherTests
    {
        private const string Document =
            "<?xml version=\"1.0\"?><weatherdata><weather weatherlocationcode=\"wc:BRXX0232\" weatherlocationname=\"Campinas, SP, Brazil\" " +
            "zipcode=\"13000\" lat=\"-22.9\" long=\"-47.06\" degreetype=\"C\">" +
            "<current temperature=\"24\" skycode=\"30\" skytext=\"Partly Cloudy\" date=\"2024-03-05\" observationtime=\"14:30:00\" " +
            "humidity=\"61\" winddisplay=\"11 km/h SE\" windspeed=\"11\" />" +
            "<forecast low=\"18\" high=\"27\" skycodeday=\"4\" skytextday=\"T-Storms\" date=\"2024-03-05\" shortday=\"Tue\" />" +
            "<forecast low=\"17\" high=\"26\" skycodeday=\"32\" skytextday=\"Sunny\" date=\"2024-03-06\" shortday=\"Wed\" />" +
            "</weather></weatherdata>";

        private static object Request(string address, Location location)
        {
            Settings.Default.WeatherServiceAddress = address;
            var provider = new MsnWeatherDataProvider();
            object report = "no answer";
            var done = new ManualResetEvent(false);
            provider.UpdateWeatherReport += (s, e) => { report = s; done.Set(); };
            provider.GetLatestWeatherReport(location, UnitsSystems.Metric);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            return report;
        }

        [Fact]
        public void The_report_of_the_saved_location_is_read_from_the_services_document()
        {
            using (var server = new LocalServer(Document))
            {
                var report = Request(server.Address + "data.aspx", new MsnLocation { LocationCode = "wc:BRXX0232", City = "Campinas" }) as WeatherReport;

                Assert.NotNull(report);
                Assert.Contains("weasearchstr=wc%3ABRXX0232", server.Queries[0]);
                Assert.Contains("weadegreetype=C", server.Queries[0]);
                Assert.Equal("Campinas", report.Location.City);
                Assert.Equal("Brazil", report.Location.Country);
                Assert.Equal("wc:BRXX0232", ((MsnLocation)report.Location).LocationCode);
                Assert.Equal(24, report.LatestWeather.Temperature);
                Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), report.LatestWeather.Time);
                Assert.Equal(WindDirections.SE, report.LatestWeather.Wind.Direction);
                Assert.Equal("partly-cloudy", WeatherReport.WeatherState(report.SkyCode));
                Assert.Equal(new[] { 27.0, 26.0 }, report.Forecast.ConvertAll(f => f.High.Value));
                Assert.Equal("thunderstorm", WeatherReport.WeatherState(report.Forecast[0].SkyCondition.SkyCode));
            }
        }

        [Fact]
        public void An_unreachable_service_or_a_document_without_weather_gives_no_report()
        {
            Assert.Null(Request(string.Format("http://localhost:{0}/data.aspx", LocalServer.FreePort()), new MsnLocation { City = "Campinas" }));
            using (var server = new LocalServer("<weatherdata />"))
                Assert.Null(Request(server.Address + "data.aspx", new MsnLocation { City = "Campinas" }));
        }

        [Fact]
        public void A_search_lists_the_places_of_the_services_answer()
        {
            using (var server = new LocalServer("<weatherdata><weather weatherlocationcode=\"wc:1\" weatherlocationname=\"Campinas, SP, Brazil\" />" +
                "<weather weatherlocationcode=\"wc:2\" weatherlocationname=\"Campina Grande, PB, Brazil\" /></weatherdata>"))
            {
                Settings.Default.WeatherServiceAddress = server.Address + "data.aspx";
                var places = new MsnWeatherDataProvider().QueryLocations("Campina");

                Assert.Equal(new[] { "Campinas", "Campina Grande" }, places.ConvertAll(p => p.City));
                Assert.Equal("PB", places[1].State);
            }
        }
    }
}
