using DorroVik.Core;
using DorroVik.Param.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// The converters that a parameter description names for its fields (ConverterTypeExtension),
    /// between the meter's register values and the values that a field shows.
    /// </summary>
    public class ParamConverterTests
    {
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// The converter that ConverterTypeExtension hands a field for the type a description names. (The
        /// converters are called by reflection: the tests compile without the WPF assemblies of their interfaces.)
        /// </summary>
        internal static object Converter(Enum type, string extension = "AsConverter")
        {
            return typeof(ConverterTypeExtension).GetMethod(extension, new[] { type.GetType() }).Invoke(null, new object[] { type });
        }

        internal static object Convert(object converter, object value, object parameter, Type target = null)
        {
            return converter.GetType().GetMethod("Convert").Invoke(converter, new[] { value, target ?? typeof(object), parameter, Culture });
        }

        internal static object ConvertBack(object converter, object value, object parameter)
        {
            return converter.GetType().GetMethod("ConvertBack").Invoke(converter, new[] { value, null, parameter, Culture });
        }

        [Fact]
        public void A_text_box_shows_the_register_as_a_float_or_divided()
        {
            var standard = Converter(TextBoxConverterType.standard);
            var division = Converter(TextBoxConverterType.division);

            object bits = ConvertBack(standard, 12.5f, null);
            Assert.Equal(12.5f, Convert(standard, bits, null, typeof(float)));
            Assert.Equal(23.5f, Convert(division, 235, 10f, typeof(float)));
            Assert.Equal(123, ConvertBack(division, 12.37f, 10f));
            // A parameter that is not a float divides by 1.
            Assert.Equal(235f, Convert(division, 235, 10, typeof(float)));
        }

        [Fact]
        public void A_value_held_in_two_registers_is_split_into_its_high_and_low_words()
        {
            var doubleRegs = Converter(TextBoxConverterType.DoubleRegs, "AsMultiValueConverter");

            Assert.Equal(6553.8f, (float)Convert(doubleRegs, new object[] { 1, 2 }, 10f, typeof(float?)), 1);
            Assert.Equal(6553, Convert(doubleRegs, new object[] { 1, 2 }, 10f, typeof(int?)));
            Assert.Equal(new object[] { 1, 2 }, (object[])ConvertBack(doubleRegs, 65538f, 1f));
            Assert.Equal(new object[] { 0, 50 }, (object[])ConvertBack(doubleRegs, 5, 10f));
        }

        [Fact]
        public void Dates_are_packed_in_bcd_or_held_one_part_a_register()
        {
            var bravazo = Converter(DateTimePickerConverterType.BravazoDateTime);
            var legacy = Converter(DateTimePickerConverterType.LegacyDateTime);
            var date = new DateTime(2024, 5, 15, 10, 30, 45);

            var packed = (object[])ConvertBack(bravazo, date, null);
            // Seconds with the 0x80 flag, hour and minute, day and weekday (Wednesday is 4), year and month.
            Assert.Equal(new object[] { 0x4580, 0x1030, 0x1504, 0x2405 }, packed);
            Assert.Equal(date, Convert(bravazo, packed, null, typeof(DateTime?)));

            var parts = (object[])ConvertBack(legacy, date, null);
            Assert.Equal(new object[] { 2024, 5, 15, 10, 30, 45 }, parts);
            Assert.Equal(date, Convert(legacy, parts, null, typeof(DateTime?)));
            // A meter whose clock was never set shows the computer's time.
            var now = (DateTime)Convert(legacy, new object[] { 0, 0, 0, 0, 0, 0 }, null, typeof(DateTime?));
            Assert.InRange(now, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void The_valid_voltage_time_counts_in_steps_of_fifty_milliseconds()
        {
            var converter = Converter(DoubleUpDownConverterType.LegacyTempoTensaoInvalida);

            Assert.Equal(2.0, (double)Convert(converter, 40, null, typeof(double?)), 6);
            Assert.Equal(0.0, Convert(converter, null, null, typeof(double?)));
            Assert.Equal(40.0, (double)ConvertBack(converter, 2.0, null), 6);
        }
    }

    /// <summary>The converter that scales a field by the ratio of two meter registers (a TP or TC ratio), on the stand-in meter.</summary>
    [Collection("PnPAL")]
    public class ParamRatioConverterTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;

        public ParamRatioConverterTests()
        {
            _slave.Start();
            _meter = StandInMeter.Connect(_slave);
            _slave.Holding[396] = 1;
            _slave.Holding[397] = 4;
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
        }

        [Fact]
        public void A_field_is_scaled_by_the_ratio_of_two_registers_and_written_back_rounded_down()
        {
            var converter = ParamConverterTests.Converter(TextBoxConverterType.MultiplesRegsDivision);
            var ratio = new List<object> { _meter.Registers["u16RatioPrimary"], _meter.Registers["u16RatioSecondary"] };
            var scaled = new List<object>(ratio) { 2f };
            var multiplier = new List<object> { _meter.Registers["u16RatioSecondary"] };

            Assert.Equal(58.75f, ParamConverterTests.Convert(converter, 235, ratio, typeof(float)));
            Assert.Equal(235, ParamConverterTests.ConvertBack(converter, 58.8f, ratio));
            Assert.Equal(29.375f, ParamConverterTests.Convert(converter, 235, scaled, typeof(float)));
            Assert.Equal(235, ParamConverterTests.ConvertBack(converter, 29.375f, scaled));
            Assert.Equal(940f, ParamConverterTests.Convert(converter, 235, multiplier, typeof(float)));
            Assert.Equal(235, ParamConverterTests.ConvertBack(converter, 941f, multiplier));
        }
    }
}
