using System;
using System.IO;
using System.Xml.Serialization;
using DorroVik.Closure.Data;
using Xunit;

namespace DorroVik.Tests.TimeOfUse
{
    /// <summary>
    /// A closure (self-read) day as the closure editors and handlers set it: day, hour and minute
    /// share one duration, which the closure file keeps.
    /// </summary>
    public class ClosureDayTests
    {
        [Fact]
        public void Day_hour_minute_and_time_of_day_each_change_only_their_part()
        {
            var day = new ClosureData.ClosureDataDay { Month = ClosureDataMonths.March };
            day.Day = 15;
            day.Hour = 14;
            day.Minute = 30;
            Assert.Equal(new TimeSpan(15, 14, 30, 0), day.Date);

            day.Day = 3;
            day.Time = new DateTime(2024, 7, 9, 6, 45, 0);
            Assert.Equal(new TimeSpan(3, 6, 45, 0), day.Date);
            Assert.Equal(new DateTime(2000, 1, 1, 6, 45, 0), day.Time);

            var text = new StringWriter();
            new XmlSerializer(typeof(ClosureData.ClosureDataDay)).Serialize(text, day);
            Assert.Contains("<Date>P3DT6H45M</Date>", text.ToString());
        }
    }
}
