/*
 * Builds a ListView of holidays in code inside its own Grid and keeps the holidays in
 * HolidayDefinitions. That one collection is shared by the view, by file import and export, and by
 * reads from and writes to the meter. Start must run before IncrementaAno, because Start creates
 * listaFeriados. The holiday definition found for the selected meter decides which columns and
 * date template Start uses. Start also writes the type labels into a static dictionary on
 * HolidayTypeLocalizedConverter. SelectedHoliday is bound two-way to the list's selection, so
 * DeleteSelectedHoliday removes whichever row the user picked.
 */
using DorroVik.Core;
using DorroVik.Holidays.Serialization;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.TimeOfUse
{
    public class HolidayUI : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Number of years IncrementaAno adds to every holiday date.
        /// </summary>
        public const int ADD_YEAR = 1;
        private Grid mainGrid;
        /// <summary>
        /// Meter whose holiday definition shapes the columns. LoadFromEquip and SaveToEquip replace
        /// it when they receive a non-null meter.
        /// </summary>
        private Meter selectedEquip;
        private ListView listaFeriados;

        public ObservableCollection<Holiday> HolidayDefinitions { get; private set; }

        public Holiday SelectedHoliday
        {
            get { return (Holiday)GetValue(SelectedHolidayProperty); }
            set { SetValue(SelectedHolidayProperty, value); }
        }


        /// <summary>
        /// CanIncrementYear is set by Start from the definition's Ano flag. It notifies only on an
        /// actual change.
        /// </summary>
        private bool _CanIncrementYear;

        public bool CanIncrementYear
        {
            get { return _CanIncrementYear; }
            set
            {
                if (value != _CanIncrementYear)
                {
                    _CanIncrementYear = value;
                    this.NotifyPropertyChanged("CanIncrementYear");
                }
            }
        }
        #region NotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        /// <summary>
        /// The grid stays empty until Start runs. The meter may be null here, but LoadFromEquip and
        /// SaveToEquip then throw unless they are given one.
        /// </summary>
        public HolidayUI(Meter equip = null)
        {
            this.mainGrid = new Grid();
            this.selectedEquip = equip;
            this.HolidayDefinitions = new ObservableCollection<Holiday>();
        }


        public void Hide()
        {
            this.mainGrid.Visibility = Visibility.Collapsed;
        }
        public void Show()
        {
            this.mainGrid.Visibility = Visibility.Visible;
        }
        public void Start()
        {
            // Clearing first lets Start be called again to rebuild the view instead of stacking a
            // second ListView.
            mainGrid.Children.Clear();
            var gridview = new GridView();
            gridview.AllowsColumnReorder = false;
            gridview.ColumnHeaderContainerStyle = Application.Current.Resources["EVTHeaderStyle"] as Style;
            // These defaults apply when the meter has no holiday definition: no name column, the
            // non-incrementing date template and the default type labels.
            bool ComboNomesFeriados = false;
            bool incremento = false;
            string holidayTypeName = null;
            string holidayOtherTypeName = null;

            var holidayDefinition = TimeOfUseEquipDefinition.TimeOfUseForEquipHoliday(selectedEquip);
            if (holidayDefinition != null)
            {
                ComboNomesFeriados = holidayDefinition.NamedHoliday;
                // Ano is a nullable bool, and null counts as false.
                incremento = holidayDefinition.Ano ?? false;
                holidayTypeName = holidayDefinition.FeriadoLocalizedName;
                holidayOtherTypeName = holidayDefinition.DiaSemDistincaoLocalizedName;
            }

            CanIncrementYear = incremento;

            if (ComboNomesFeriados == true)
            {
                gridview.Columns.Add(new GridViewColumn()
                {
                    Header = Utils.StringLocalizavel("HOROSAZONAL_Holiday"),
                    Width = 150,
                    CellTemplate = Application.Current.Resources["TOUHolidayNameTemplate"] as DataTemplate
                });
            }

            GridViewColumn data;
            // Without year increment, the date column uses TOUHolidayDateTimeUpDownPickerTemplate
            // at width 100. Otherwise it uses TOUHolidayDatePickerTemplate at width 150.
            if (incremento == false)
            {
                data = new GridViewColumn()
                {
                    Header = Utils.StringLocalizavel("HOROSAZONAL_Data"),
                    Width = 100,
                    CellTemplate = Application.Current.Resources["TOUHolidayDateTimeUpDownPickerTemplate"] as DataTemplate
                };
            }
            else
            {

                data = new GridViewColumn()
                {
                    Header = Utils.StringLocalizavel("HOROSAZONAL_Data"),
                    Width = 150,
                    CellTemplate = Application.Current.Resources["TOUHolidayDatePickerTemplate"] as DataTemplate
                };
            }

            // Both custom names are required. If either is missing, both labels revert to the
            // default keys. The dictionary is static, so the most recent Start call sets the
            // labels for every user of the converter.
            if (string.IsNullOrEmpty(holidayOtherTypeName) || string.IsNullOrEmpty(holidayTypeName))
            {
                HolidayTypeLocalizedConverter.HolidayTypeToStringDict[HolidayType.Holiday] = "HOLIDAY_Holiday";
                HolidayTypeLocalizedConverter.HolidayTypeToStringDict[HolidayType.Other] = "HOLIDAY_Other";
            }
            else
            {
                HolidayTypeLocalizedConverter.HolidayTypeToStringDict[HolidayType.Holiday] = holidayTypeName;
                HolidayTypeLocalizedConverter.HolidayTypeToStringDict[HolidayType.Other] = holidayOtherTypeName;
            }

            var tipo = new GridViewColumn()
            {
                Header = Utils.StringLocalizavel("HOROSAZONAL_Tipo"),
                Width = 200,
                CellTemplate = Application.Current.Resources["TOUHolidayTypePickerTemplate"] as DataTemplate
            };

            // Columns end up in this order: the optional name column, then type, then date.
            gridview.Columns.Add(tipo);

            gridview.Columns.Add(data);
            listaFeriados = new ListView()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                SelectionMode = SelectionMode.Single,
                View = gridview,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                ItemContainerStyle = Application.Current.Resources["GENStretchedItemViewStyle"] as Style
            };

            // The live collection is the source, so Add, Remove and Clear calls elsewhere show up
            // without rebinding.
            listaFeriados.ItemsSource = HolidayDefinitions;


            // SelectedValuePath is not set, so SelectedValue is the Holiday object itself. TwoWay
            // means that picking a row sets SelectedHoliday, and setting SelectedHoliday in code
            // selects the row.
            listaFeriados.SetBinding(ListView.SelectedValueProperty, new Binding()
            { Source = this, Path = new PropertyPath(SelectedHolidayProperty), Mode = BindingMode.TwoWay });


            mainGrid.Children.Add(listaFeriados);
        }

        private void RefreshSort(object sender, NotifyCollectionChangedEventArgs e)
        {
            var v = this.listaFeriados.ItemsSource as ICollectionView;
            if (v != null)
                v.Refresh();
        }

        public static readonly DependencyProperty SelectedHolidayProperty =
            DependencyProperty.Register("SelectedHoliday", typeof(Holiday), typeof(HolidayUI));

        public void AddHoliday()
        {
            // Index takes the count before the add, so with three holidays the new one gets Index
            // 3.
            var newHol = new Holiday()
            {
                Day = DateTime.Now,
                Index = (uint)HolidayDefinitions.Count,
                Type = HolidayType.Holiday,
                Name = Utils.StringLocalizavel("HOLIDAY_NewHoliday")
            };

            HolidayDefinitions.Add(newHol);
        }

        public void IncrementaAno()
        {
            foreach (var holiday in this.HolidayDefinitions)
            {
                // AddYears keeps the month and day where possible, so 29 February becomes 28
                // February in a non-leap target year.
                holiday.Day = holiday.Day.AddYears(ADD_YEAR);
            }
            // Rebuilds the displayed rows so the changed dates appear. Needs listaFeriados, which
            // only Start creates.
            this.listaFeriados.Items.Refresh();
        }

        public void DeleteSelectedHoliday()
        {
            if (SelectedHoliday != null)
            {
                HolidayDefinitions.Remove(SelectedHoliday);
            }
        }

        public bool Export(string filePath)
        {
            // The result reflects only what HolidaySave.Save reports.
            var hsaves = new HolidaySave(HolidayDefinitions);
            return hsaves.Save(filePath);
        }

        public bool Import(string filePath)
        {
            // A null result means the load failed, and the current list is left untouched.
            // Otherwise the list is replaced with new Holiday objects that keep the stored Index
            // values.
            var hsaves = HolidaySave.LoadFromFile(filePath);
            if (hsaves != null)
            {
                this.HolidayDefinitions.Clear();
                foreach (var holiday in hsaves.Holidays)
                {
                    var newHol = new Holiday()
                    {
                        Day = holiday.Day,
                        Index = holiday.Index,
                        Type = holiday.Type,
                        Name = holiday.Name
                    };
                    HolidayDefinitions.Add(newHol);
                }
                return true;
            }
            else
            {
                return false;
            }
        }


        public bool LoadFromEquip(Meter equipment = null)
        {
            // The using block ends the cursor override on every return and when the exception
            // below is thrown.
            using (new StackedCursorOverride(false))
            {
                // A non-null argument also becomes the meter used by later calls without an
                // argument.
                if (equipment != null)
                {
                    this.selectedEquip = equipment;
                }

                if (this.selectedEquip == null)
                {
                    throw new NullReferenceException("No Equipment Connected");
                }
                var holidayDefinition = TimeOfUseEquipDefinition.TimeOfUseForEquipHoliday(this.selectedEquip);
                if (holidayDefinition != null)
                {
                    var Handler = holidayDefinition.GetHandler();
                    // The list is cleared before Read and is not restored if Read returns false.
                    this.HolidayDefinitions.Clear();
                    if (Handler.Read(this.selectedEquip, HolidayDefinitions))
                    {
                        return true;
                    }

                }
            }
            // Also reached when the meter has no holiday definition.
            return false;
        }

        public bool SaveToEquip(Meter equipment = null)
        {
            using (new StackedCursorOverride(false))
            {
                if (equipment != null)
                {
                    this.selectedEquip = equipment;
                }

                if (this.selectedEquip == null)
                {
                    throw new NullReferenceException("No Equipment Connected");
                }
                var holidayDefinition = TimeOfUseEquipDefinition.TimeOfUseForEquipHoliday(this.selectedEquip);
                if (holidayDefinition != null)
                {
                    var Handler = holidayDefinition.GetHandler();
                    // Sends the current collection as it stands. Returns false when Write fails or
                    // no definition exists.
                    if (Handler.Write(this.selectedEquip, HolidayDefinitions))
                    {
                        return true;
                    }
                }

            }
            return false;

        }
        /// <summary>
        /// The host places this grid. Hide collapses it so it takes no layout space.
        /// </summary>
        internal Grid GetMainGrid()
        {
            return mainGrid;
        }

    }
}
