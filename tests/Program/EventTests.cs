using DorroVik.Eventos;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace DorroVik.Tests.Program
{
    /// <summary>The event list saved to an event file and read back as the import reads it.</summary>
    public class EventTests
    {
        [Fact]
        public void A_saved_event_list_reads_back_with_its_times_and_relays()
        {
            var ev = new Event { Name = "Evento1", Dia = DiasDaSemana.Diariamente, Acao = TypeAction.Fechar, Rele = ReleType.Rele02, Index = 3, isEnabled = true, Time = new TimeSpan(7, 30, 0) };
            ev.RelayDefinitions.Add(ReleType.Rele01);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                Assert.True(new EventSave { Version = 1.5f, Eventos = new ObservableCollection<Event> { ev } }.Save(path));
                Assert.Contains("<Time>PT7H30M</Time>", File.ReadAllText(path));

                EventSave read;
                using (var sr = new StreamReader(path))
                    read = (EventSave)new XmlSerializer(typeof(EventSave)).Deserialize(sr);

                Event back = Assert.Single(read.Eventos);
                Assert.Equal(1.5f, read.Version);
                Assert.Equal(new object[] { "Evento1", DiasDaSemana.Diariamente, TypeAction.Fechar, ReleType.Rele02, 3, true, new TimeSpan(7, 30, 0) },
                    new object[] { back.Name, back.Dia, back.Acao, back.Rele, back.Index, back.isEnabled, back.Time });
                Assert.Equal(new List<ReleType> { ReleType.Rele01 }, back.RelayDefinitions);
            }
            finally
            {
                File.Delete(path);
            }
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
