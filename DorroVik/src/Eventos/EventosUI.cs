/*
 * Builds a WPF ListView of scheduled events inside a supplied Grid and manages the event list
 * behind it. It adds and removes events, exports and imports them as XML files, and reads or
 * writes them on a meter. EventosDefinitions is the single collection shared by the list view, the
 * file routines and the device handler. Each operation changes it in place, so the bound ListView
 * follows. SelectedEvent is bound two-way to the list's selection, which is how RemoveEvents finds
 * its target. Start sets Definition, which AddEvents reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik.DefEquipamentos;
using DorroVik.Core;

namespace DorroVik.Eventos
{
  
    public class EventosUI : DependencyObject
    {

        /// <summary>
        /// A dependency property, so that the ListView's SelectedValue binding can write the
        /// current selection here.
        /// </summary>
        public static readonly DependencyProperty SelectedEventProperty =
            DependencyProperty.Register("SelectedEvent", typeof(Event), typeof(EventosUI));

        public EventSerialization.EventDefinitions Definition { get; set; }
        public ObservableCollection<Event> EventosDefinitions { get; set; }

        public Event SelectedEvent
        {
            get { return (Event)GetValue(SelectedEventProperty); }
            set { SetValue(SelectedEventProperty, value); }
        }

        private Grid MainGrid;
        private Meter selectedEquip;
        private ListView listaEventos;

        public EventosUI(Meter equip, Grid MainGrid)
        {
            this.MainGrid = MainGrid;
            selectedEquip = equip;
            // Created once. Import and LoadFromEquip clear and refill it rather than replace it,
            // so the list's ItemsSource keeps pointing at the same collection.
            EventosDefinitions = new ObservableCollection<Event>();
        }

        public void Start()
        {
            // Clearing first means a repeated Start replaces the previous list instead of adding a
            // second one.
            MainGrid.Children.Clear();
            // May be null when the meter's events file cannot be loaded. The columns are still
            // built, but the enable column is left out.
            Definition = EventSerialization.EventDefinitions.EventEquip(selectedEquip);

            GridView view = new GridView();
            view.AllowsColumnReorder = false;
            view.ColumnHeaderContainerStyle = Application.Current.Resources["EVTHeaderStyle"] as Style;
            view.Columns.Add(new GridViewColumn() { Header = Utils.StringLocalizavel("LABEL_Name"), Width = 150, CellTemplate = Application.Current.Resources["EVTEventNameTemplate"] as DataTemplate });
            view.Columns.Add(new GridViewColumn() { Header = Utils.StringLocalizavel("LABEL_Dia"), Width = 150, CellTemplate = Application.Current.Resources["EVTEventDayTemplate"] as DataTemplate });
            view.Columns.Add(new GridViewColumn() { Header = Utils.StringLocalizavel("LABEL_Time"), Width = 150, CellTemplate = Application.Current.Resources["EVTEventTimeTemplate"] as DataTemplate });
            view.Columns.Add(new GridViewColumn() { Header = Utils.StringLocalizavel("LABEL_Acao"), Width = 150, CellTemplate = Application.Current.Resources["EVTEventActionTemplate"] as DataTemplate });
            view.Columns.Add(new GridViewColumn() { Header = Utils.StringLocalizavel("LABEL_Rele"), Width = 150, CellTemplate = Application.Current.Resources["EVTEventReleTemplate"] as DataTemplate });

            GridViewColumn aux = new GridViewColumn() { Header = Utils.StringLocalizavel("EVENTOS_Ativar"), Width = 150, CellTemplate = Application.Current.Resources["EVTEventEnabledTemplate"] as DataTemplate };

            // The enable column appears only when a definition exists and its Ativar flag is set.
            if (Definition != null && Definition.Ativar)
                view.Columns.Add(aux);
          
            listaEventos = new ListView()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                SelectionMode = SelectionMode.Single,
                View = view,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                ItemContainerStyle = Application.Current.Resources["GENStretchedItemViewStyle"] as Style
            };

            listaEventos.ItemsSource = EventosDefinitions;
            // No SelectedValuePath is set, so SelectedValue is the selected Event itself, and it
            // flows both ways with SelectedEvent.
            listaEventos.SetBinding(ListView.SelectedValueProperty, new Binding()
            {
                Source = this,
                Path = new PropertyPath(SelectedEventProperty),
                Mode = BindingMode.TwoWay
            });

            MainGrid.Children.Add(listaEventos);
        }

        public void AddEvents()
        {
            // Needs Definition from Start. With MaxEventos 16 and 16 events present, a message box
            // is shown instead of adding.
            if (EventosDefinitions.Count < Definition.MaxEventos)
            {
                // Index is the list position at the time of adding: an event added to a list of
                // two gets 2.
                Event e = new Event()
                {
                    Acao = TypeAction.Abrir,
                    Dia = DiasDaSemana.Diariamente,
                    Index = EventosDefinitions.Count,
                    Time = Event.DefaultTime,
                    Name = Utils.StringLocalizavel("EVENT_New")
                };

                // Each new event gets every relay listed in the definition.
                foreach (var r in Definition.Reles)
                    e.RelayDefinitions.Add(r);

                EventosDefinitions.Add(e);
            }
            else
            {
                MessageBox.Show(Utils.StringLocalizavel("EVENT_Error"));
            }
        }

        public void RemoveEvents()
        {
            // With nothing selected, SelectedEvent is null and Remove finds no match, so the list
            // is unchanged.
            EventosDefinitions.Remove(SelectedEvent);
        }

        public bool Export(string path)
        {
            EventSave eventSave = new EventSave(EventosDefinitions);
            return eventSave.Save(path);
        }

        public bool Import(string path)
        {
            EventSave eventSave = new EventSave();
            eventSave = eventSave.Load(path);
            // The list is cleared before the load result is checked, so a failed import leaves it
            // empty.
            EventosDefinitions.Clear();
            if (eventSave != null)
                foreach (var e in eventSave.Eventos)
                    EventosDefinitions.Add(e);

            return (eventSave != null);
        }

        public bool LoadFromEquip(Meter equipment = null)
        {
            // A meter passed in replaces the stored one, and later calls keep using it.
            selectedEquip = equipment ?? selectedEquip;
            EventSerialization.EventDefinitions def = EventSerialization.EventDefinitions.EventEquip(selectedEquip);
            if (def != null)
            {
                var handler = def.GetHandler();
                // The list is cleared before Read, so it has already lost its previous events when
                // Read reports failure.
                EventosDefinitions.Clear();
                if (handler.Read(selectedEquip, EventosDefinitions))
                    return true;
               
            }
            return false;
        }

        public bool SaveToEquip(Meter equipment = null)
        {
            selectedEquip = equipment ?? selectedEquip;
            EventSerialization.EventDefinitions def = EventSerialization.EventDefinitions.EventEquip(selectedEquip);
            if (def != null)
            {
                var handler = def.GetHandler();
                // Returns false both when no definition could be loaded and when the handler's
                // Write fails.
                if (handler.Write(selectedEquip, EventosDefinitions))
                    return true;
            }

            return false;
        }

    }
}
