using System;
using System.Collections.Generic;

namespace WeatherReaderMVC
{
    public enum UnitsSystems
    {
        Metric,
        Imperial
    }

    public enum WindDirections
    {
        N,
        NE,
        E,
        SE,
        S,
        SW,
        W,
        NW
    }

    /// <summary>A place that a weather report is asked for.</summary>
    public class Location
    {
        public string FullName { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public int ZipCode { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }

    /// <summary>A place as the MSN weather service names it (LocationCode, e.g. "wc:BRXX0232").</summary>
    public class MsnLocation : Location
    {
        public string LocationCode { get; set; }
    }

    /// <summary>The sky of a weather point or range: its code (see WeatherReport.WeatherState) and its text.</summary>
    public class SkyConditionInfo
    {
        public int SkyCode { get; set; }
        public string SkyCondition { get; set; }
    }

    /// <summary>The weather observed at one time.</summary>
    public class WeatherPoint
    {
        public DateTime Time { get; set; }
        public double? Temperature { get; set; }
        public double? Humidity { get; set; }
        public Wind Wind { get; set; }
        public SkyConditionInfo SkyCondition { get; set; }
    }

    /// <summary>The weather forecast for one day.</summary>
    public class WeatherRange
    {
        public DateTime Date { get; set; }
        public string Day { get; set; }
        public double? High { get; set; }
        public double? Low { get; set; }
        public SkyConditionInfo SkyCondition { get; set; }
    }

    /// <summary>
    /// A weather service: a request raises UpdateWeatherReport once, with the WeatherReport as sender, or a null
    /// sender when it failed.
    /// </summary>
    public interface IWeatherDataProvider
    {
        event EventHandler UpdateWeatherReport;

        void GetLatestWeatherReport(Location location, UnitsSystems unitsSystem);

        /// <summary>The places whose names match the query; empty when none does or the service can't be reached.</summary>
        List<Location> QueryLocations(string query);
    }
}
