using System;
using System.Collections.ObjectModel;
using System.IO;
using DorroVik.Holidays.Serialization;
using DorroVik.TimeOfUse;
using Xunit;

namespace DorroVik.Tests.TimeOfUse
{
    /// <summary>
    /// The holiday list file that HolidayUI exports and imports.
    /// </summary>
    public class HolidaySaveTests : IDisposable
    {
        private readonly string _path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public void A_saved_holiday_list_loads_back_with_its_days_types_and_names()
        {
            var holidays = new ObservableCollection<Holiday>
            {
                new Holiday { Index = 0, Day = new DateTime(2024, 12, 25), Type = HolidayType.Holiday, Name = "Natal" },
                new Holiday { Index = 1, Day = new DateTime(2024, 2, 13), Type = HolidayType.Other, Name = "Carnaval" },
            };

            Assert.True(new HolidaySave { Holidays = holidays, Version = 1f }.Save(_path));
            HolidaySave loaded = HolidaySave.LoadFromFile(_path);

            Assert.Equal(1f, loaded.Version);
            Assert.Collection(loaded.Holidays,
                h => Assert.Equal((0u, new DateTime(2024, 12, 25), HolidayType.Holiday, "Natal"), (h.Index, h.Day, h.Type, h.Name)),
                h => Assert.Equal((1u, new DateTime(2024, 2, 13), HolidayType.Other, "Carnaval"), (h.Index, h.Day, h.Type, h.Name)));
        }

        [Fact]
        public void A_missing_holiday_file_loads_as_nothing()
        {
            Assert.Null(HolidaySave.LoadFromFile(_path + ".missing"));
        }
    }
}
