using DorroVik.Core;
using DorroVik.Eventos;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// A meter's scheduled relay events, read and written by the handler that the meter's event file
    /// names (EventIMS), as the event screen's LoadFromEquip and SaveToEquip call it, on the stand-in
    /// meter; and the event file that its export and import write and read.
    /// </summary>
    [Collection("PnPAL")]
    public class EventTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;
        private readonly string _file = Path.GetTempFileName();

        public EventTests()
        {
            _slave.Start();
            _meter = StandInMeter.Connect(_slave);
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
            File.Delete(_file);
        }

        /// <summary>One event on the meter: action, weekday mask, minutes after midnight, relay code and enabled flag.</summary>
        private void Event(ushort action, ushort days, ushort minutes, ushort relay, ushort enabled)
        {
            _slave.Holding[388] = 1;
            _slave.Holding[383] = action;
            _slave.Holding[385] = days;
            _slave.Holding[386] = minutes;
            _slave.Holding[384] = relay;
            _slave.Holding[382] = enabled;
        }

        private IEventHandler Handler()
        {
            return EventSerialization.EventDefinitions.EventEquip(_meter).GetHandler();
        }

        [Fact]
        public void An_event_list_read_from_the_meter_is_exported_imported_and_written_back()
        {
            Event(1, 0b0000010, 90, 2, 1);
            var events = new ObservableCollection<Event>();

            Assert.True(Handler().Read(_meter, events));
            Event read = Assert.Single(events);
            Assert.Equal(new object[] { DiasDaSemana.Segunda, TypeAction.Fechar, ReleType.Rele02, new TimeSpan(1, 30, 0), 0, true },
                new object[] { read.Dia, read.Acao, read.Rele, read.Time, read.Index, read.isEnabled });
            Assert.Equal(new List<ReleType> { ReleType.Rele01, ReleType.Rele02 }, read.RelayDefinitions);

            Assert.True(new EventSave(events).Save(_file));
            ObservableCollection<Event> imported = new EventSave().Load(_file).Eventos;
            imported[0].Time = new TimeSpan(7, 45, 0);
            imported[0].Dia = DiasDaSemana.Diariamente;
            Event(0, 0, 0, 0, 0);

            Assert.True(Handler().Write(_meter, imported));
            // One delete for the event that was there, then the event created again as number 0.
            Assert.Equal(new ushort[] { 1, 0, 1, 1, 2, 127, 465, 1 }, new[] { _slave.Holding[380], _slave.Holding[381], _slave.Holding[382],
                _slave.Holding[383], _slave.Holding[384], _slave.Holding[385], _slave.Holding[386], _slave.Holding[387] });
        }

        [Fact]
        public void An_event_on_two_weekdays_is_not_read()
        {
            Event(1, 0b0000110, 90, 1, 1);
            var events = new ObservableCollection<Event>();

            Assert.False(Handler().Read(_meter, events));
            Assert.Empty(events);
        }

        [Fact]
        public void A_later_time_of_day_moves_the_event_and_an_earlier_one_replaces_it()
        {
            var ev = new Event { Time = new TimeSpan(1, 0, 0) };

            ev.TimeDateTime = ev.TimeDateTime.AddHours(2);
            Assert.Equal(new TimeSpan(3, 0, 0), ev.Time);

            ev.TimeDateTime = new DateTime(2030, 5, 5, 0, 15, 0).AddYears(-40);
            Assert.Equal(new TimeSpan(0, 15, 0), ev.Time);
        }
    }
}
