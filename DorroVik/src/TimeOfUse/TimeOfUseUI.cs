using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;
using static DorroVik.TimeOfUse.Serialization.TimeOfUseEquipDefinition;
using DorroVik.tools.tou;

namespace DorroVik.TimeOfUse
{
    /// <summary>
    /// Time of use widget
    /// </summary>
    public class TimeOfUseUI : DependencyObject
    {
        /// <summary>
        /// The main grid that holds the widget
        /// </summary>
        private Grid mainGrid;
        /// <summary>
        /// List of Day definition
        /// </summary>
        private ItemsControl definitionList;
        /// <summary>
        /// This Time of use definition
        /// </summary>
        
        private TimeOfUseDefinition TouDefinition;

        /// <summary>
        /// Current Equipment that this widget get the time of use data
        /// </summary>
        public Meter CurrentEquip { get; set; }
        
        /// <summary>
        /// Should load the seasons descriptor for the day definition
        /// </summary>
        public Func<Meter, List<SeasonDescriptor>> LoadSeasonDescriptors { get; set; }

        /// <summary>
        /// The rates that are defined for This Time of Use Configuration
        /// </summary>
        public ObservableCollection<Rate> Rates { get; private set; }
        /// <summary>
        /// The Day definitions in this Time of Use configuration
        /// </summary>
        public ObservableCollection<DayDefinition> DayDefinitions { get; private set; }

        /// <summary>
        /// DependencyProperty for the selected rate
        /// </summary>
        public static readonly DependencyProperty SelectedRateProperty = DependencyProperty.Register("SelectedRate", typeof(Rate), typeof(TimeOfUseUI));
        /// <summary>
        /// Selected Rate. Must be used to show the selected Rate to work as intended
        /// </summary>
        public Rate SelectedRate { get => (Rate)GetValue(SelectedRateProperty); set => SetValue(SelectedRateProperty, value); }
        
        /// <summary>
        /// Can edit Rates by the user
        /// </summary>
        public bool CanEditRate => TouDefinition.NamedRates;
        /// <summary>
        /// Can add Day Definitions - Ranges by the User
        /// </summary>
        public bool CanAddDayDefinitions => TouDefinition.CanAddDayDefinitions;
        /// <summary>
        /// Can Edit Day Definitions - Ranges by the user
        /// </summary>
        public bool CanEditDayDefinitions => TouDefinition.CanEditDayDefinitions;

        /// <summary>
        /// If this Time of use have seasons if so it will load a different template
        /// </summary>
        public bool HasSeasons => TouDefinition.Seasons != null;

        /// <summary>
        /// Create a TOU Widget for the specified equip
        /// </summary>
        /// <param name="equip">Equipment</param>
        public TimeOfUseUI(Meter equip = null)
        {
            mainGrid = new Grid();

            CurrentEquip = equip;

            Rates = new ObservableCollection<Rate>();
            DayDefinitions = new ObservableCollection<DayDefinition>();
            if (CurrentEquip != null)
                TouDefinition = TimeOfUseEquipDefinition.TimeOfUseForEquip(CurrentEquip); // get time of use definition
        }


        /// <summary>
        /// These limits fall back to 0 when the widget was built without a meter.
        /// </summary>
        internal int MaxRanges => TouDefinition == null ? 0 : TouDefinition.MaxRanges;

        internal int MinRates => TouDefinition == null ? 0 : TouDefinition.MinRates;

        internal int MaxRates => TouDefinition == null ? 0 : TouDefinition.MaxRates;

        /// <summary>
        /// Should start by creating the default rate if on need
        /// </summary>
        public void Start()
        {
            mainGrid.Children.Clear();
            ScrollViewer scrollViewer = new ScrollViewer()
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };

            definitionList = new ItemsControl()
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                ItemTemplate = this.HasSeasons ? Application.Current.Resources["horoSazonalListTemplateSeasons"] as DataTemplate : Application.Current.Resources["horoSazonalListTemplate"] as DataTemplate,
            };

            // Start needs TouDefinition, which is only set when a meter is passed to the
            // constructor. Rates and DayDefinitions are not cleared here, so each call appends
            // another set of defaults.
            if (TouDefinition.NamedRates)
            {
                Rate r = new Rate
                {
                    Color = Colors.PaleVioletRed,
                    Name = Utils.StringLocalizavel("STR_TarifaDefault1")
                };
                Rate r2 = new Rate
                {
                    Color = Colors.PaleGreen,
                    Name = Utils.StringLocalizavel("STR_TarifaDefault2")
                };

                Rates.Add(r);
                Rates.Add(r2);
            }
            else
            {
                foreach (var item in TouDefinition.FixedRates)
                {
                    Rate newRate = new Rate();
                    newRate.Name = item.Name;
                    newRate.ID = item.ID;
                    // A fixed rate name can never grow beyond the length it was defined with.
                    newRate.MaxLength = item.Name.Length;
                    newRate.CanEditColor = false;
                    // The colour is assigned before Add, so it is chosen against the rates already
                    // present.
                    Rate.AssignColor(Rates, newRate);
                    Rates.Add(newRate);
                }
            }

            if (CanAddDayDefinitions)
            {
                DayDefinition def = new DayDefinition();
                DayDefinitions.Add(def);
            }
            else
            {
                // With adding disabled, the fixed day definitions are the only source of rows, so
                // their absence is fatal.
                if (TouDefinition.FixedDayDefinitions == null)
                    throw new NullReferenceException("Must precise fixed day defs if new ranges are not allowed");

                foreach (var item in TouDefinition.FixedDayDefinitions)
                {
                    DayDefinition newDef = new DayDefinition()
                    {
                        YearStart = item.YearStart,
                        YearEnd = item.YearEnd,
                    };
                    newDef.DaysOfWeek.AddRange(item.DaysOfWeek);
                    DayDefinitions.Add(newDef);
                }
            }

            // The handler is attached before ItemsSource is set, so the status change caused by
            // the first container generation is not missed.
            definitionList.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            definitionList.ItemsSource = DayDefinitions;
            scrollViewer.Content = definitionList;
            mainGrid.Children.Add(scrollViewer);
        }

        /// <summary>
        /// Hide Widget instead of show Widget
        /// </summary>
        public void Hide()
        {
            mainGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Show Widget
        /// </summary>
        public void Show()
        {
            mainGrid.Visibility = Visibility.Visible;
        }

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if ((sender as ItemContainerGenerator).Status == GeneratorStatus.ContainersGenerated)
                UpdateListChildren();
        }

        private void UpdateListChildren()
        {
            foreach (object item in definitionList.Items)
            {
                ContentPresenter cp = (ContentPresenter)definitionList.ItemContainerGenerator.ContainerFromItem(item);

                if (cp != null)
                {
                    // Only presenters that have not loaded yet are hooked. ApplyTemplate builds
                    // the template so FindName can find the named part once Loaded fires.
                    if (!cp.IsLoaded)
                    {
                        cp.Loaded += DayDefUI_ContentPresenter_Loaded;
                        cp.ApplyTemplate();
                    }
                }
            }
        }

        void DayDefUI_ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the ContentPresenter
            ContentPresenter contentPresenter = sender as ContentPresenter;

            // Get the DataTemplate
            try
            {
                DataTemplate itemTemplate = contentPresenter.ContentTemplate;

                // Get the day definition from the DataTemplate
                DayDefinitionUI def = itemTemplate.FindName("daydefinition", contentPresenter) as DayDefinitionUI;
                if (def != null)
                {
                    // Binding to SelectedRateProperty makes every row follow the rate chosen here.
                    def.BindSelectedRate(this, TimeOfUseUI.SelectedRateProperty); // bind to this dependency property
                    def.Deleted += definition_Deleted; // auto remove from day definitions list
                    def.IsEditable = CanEditDayDefinitions; // is Editable?
                }
            }
            catch
            {
            }
        }

        void definition_Deleted(object sender, RoutedEventArgs e)
        {
            // Deletion is ignored when day definitions are fixed, so their count never changes.
            if (CanAddDayDefinitions) // Only delete if we can add new ranges
            {
                DayDefinitionUI def = sender as DayDefinitionUI;
                DayDefinitions.Remove(def.DayDefinition);
            }
        }

        /// <summary>
        /// Refresh the visual of every day definition
        /// </summary>
        public void RefreshVisual(IEnumerable<Season> seasons = null)
        {
            if (definitionList != null)
            {
                foreach (object item in definitionList.Items)
                {
                    // Items without a generated container return null and are skipped.
                    ContentPresenter cp = (ContentPresenter)definitionList.ItemContainerGenerator.ContainerFromItem(item);

                    if (cp != null)
                    {
                        DayDefinitionUI def = cp.ContentTemplate.FindName("daydefinition", cp) as DayDefinitionUI;
                        if (def != null)
                        {
                            def.RefreshVisual(seasons);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add a Rate
        /// </summary>
        public void CreateRate()
        {
            // Counting includes blank padding rates left from an earlier save, so after a save no
            // further rate can be added.
            if (Rates.Count < TouDefinition.MaxRates)
            {
                Rate r = new Rate
                {
                    Name = Utils.StringLocalizavel("HOROSAZONAL_NewRate")
                };

                Rate.AssignColor(Rates, r);
                Rates.Add(r);
            }
            else
            {
                Utils.ShowError("ERROR_UnsuportedRates", "");
                StatusServices.StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "ERROR_UnsuportedRates",
                    Description = "MENSAGEM_UnsuportedRates",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Validation, ErrorCodes.Operations.Cryptograph, ErrorCodes.Error.CryptographicError, ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        /// <summary>
        /// Create a new Day Defination
        /// </summary>
        public void CreateRange()
        {
            // A new range starts applying to every ExtendedDayOfWeek value.
            DayDefinitions.Add(new DayDefinition(Enum.GetValues(typeof(ExtendedDayOfWeek)).OfType<ExtendedDayOfWeek>()));
        }

        /// <summary>
        /// Delete the current selected Rate
        /// </summary>
        public void DeleteRate()
        {
            if (SelectedRate != null)
            {
                foreach (DayDefinition def in DayDefinitions)
                {
                    // The matches are copied first, because removing from def.Ranges while
                    // enumerating a query over it would throw.
                    foreach (DayRange range in new List<DayRange>(def.Ranges.Where(x => x.Rate == SelectedRate)))
                    {
                        def.Ranges.Remove(range);
                    }
                }
                // Ranges using the rate are removed before the rate itself, so no range is left
                // pointing at a rate outside Rates.
                Rates.Remove(SelectedRate);
                SelectedRate = null;

                RefreshVisual();
            }
        }

        /// <summary>
        /// Export the current Time of Use Configuration
        /// </summary>
        public bool Export(string filePath)
        {
            TimeOfUseSave timeOfUseSave = new TimeOfUseSave(Rates, DayDefinitions);
            return timeOfUseSave.Save(filePath);
        }

        /// <summary>
        /// Import Time of use configuration
        /// </summary>
        /// <param name="filePath">File to Import</param>
        /// <returns>true if success, false if anythings went wrong</returns>
        public bool Import(string filePath)
        {
            try
            {
                TimeOfUseSave timeOfUseSave = TimeOfUseSave.LoadFromFile(filePath);
                if (timeOfUseSave != null)
                {
                    // The existing collections are refilled rather than replaced, so the
                    // ItemsSource binding to DayDefinitions stays valid.
                    Rates.Clear();
                    foreach (var rate in timeOfUseSave.Rates)
                    {
                        Rates.Add(rate);
                    }
                    DayDefinitions.Clear();
                    foreach (var def in timeOfUseSave.DayDefinitions)
                    {
                        DayDefinitions.Add(def);
                    }
                    // definitionList exists only after Start, so Import needs Start to have run.
                    definitionList.Items.Refresh();
                    RefreshVisual();
                    return true;
                }
                return false;
            }
            catch(Exception ex)
            {
                StatusServices.StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "MENSAGEM_ErrorLoad",
                    Description = "ERROR_Load",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse, ErrorCodes.Operations.Deserialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected)
                };
                return false;
            }
        }

        /// <summary>
        /// Save to the Equipment
        /// </summary>
        /// <param name="e">Equipment to save to, if not set, the current equipment will be used</param>
        /// <returns></returns>
        public Tuple<bool?, HorosazonalErrors?> SaveToEquip(Meter e = null)
        {
            Color[] colors = { Colors.PaleGreen, Colors.PaleVioletRed, Colors.PaleTurquoise, Colors.LightYellow, Colors.Orange, Colors.Olive, Colors.Orchid };

            using(new StackedCursorOverride(false))
            {
                if (e != null)
                    CurrentEquip = e;
                // A missing meter throws instead of returning an error tuple, so callers must
                // catch it.
                if (CurrentEquip == null)
                    throw new NullReferenceException("No Equipment Connected");
                TimeOfUseDefinition def = TimeOfUseEquipDefinition.TimeOfUseForEquip(CurrentEquip);
                if (def != null)
                {
                    ITimeOfuseHandler writer = def.GetHandler();
                    // Checks run in this order and only the first failure is returned, so a
                    // configuration with both overlaps and long names reports only
                    // DaysOverlapError.
                    if (!IsAValidTOUConfiguration(DayDefinitions))
                    {
                        return new Tuple<bool?, HorosazonalErrors?>(false, HorosazonalErrors.DaysOverlapError);
                    }
                    // Name lengths are checked against the connected meter's limit, not the
                    // definition loaded in the constructor. The blank padding rates added below
                    // pass this check because they come afterwards.
                    if (Rates.FirstOrDefault(x => x.Name.Length > def.RateNameSize) != null)
                    {
                        return new Tuple<bool?, HorosazonalErrors?>(false, HorosazonalErrors.RateNameExceeded);
                    }
                    // On a meter with seasons, a null mask and a zero mask are both rejected, for
                    // every definition.
                    if (def.Seasons != null && DayDefinitions.Any(x => x.SeasonMask == 0 || x.SeasonMask == null))
                    {
                        return new Tuple<bool?, HorosazonalErrors?>(false, HorosazonalErrors.SeasonFieldNotSet);
                    }
                    // Pads Rates up to MaxRates so the writer gets a full set. Each blank rate
                    // takes its position as ID and the colour at that index. With 2 rates and
                    // MaxRates 4, this adds IDs 2 and 3 in PaleTurquoise and LightYellow. The
                    // padding rates stay in the editor after the write.
                    while (Rates.Count < MaxRates)
                    {
                        Rates.Add(new Rate()
                        {
                            Name = "",
                            Color = colors[Rates.Count],
                            ID = Rates.Count
                        });
                    }
                    // A write the handler reports as failed, and any exception from it, is reduced
                    // to ErrorOnSettingToEquip and the exception itself is discarded.
                    try
                    {
                        if (!writer.Write(CurrentEquip, Rates, DayDefinitions))
                            return new Tuple<bool?, HorosazonalErrors?>(false, HorosazonalErrors.ErrorOnSettingToEquip);
                    }
                    catch
                    {
                        return new Tuple<bool?, HorosazonalErrors?>(false, HorosazonalErrors.ErrorOnSettingToEquip);
                    }

                    return new Tuple<bool?, HorosazonalErrors?>(true, null);
                }
                else
                {
                    return new Tuple<bool?, HorosazonalErrors?>(false, HorosazonalErrors.ErrorOnSettingToEquip);
                }
            }
        }

        private bool IsAValidTOUConfiguration(ObservableCollection<DayDefinition> dayDef)
        {
            // Each pair is tested once: 4 definitions give 6 comparisons.
            for (int i = 0; i < dayDef.Count; i++)
            {
                for (int j = i + 1; j < dayDef.Count; j++)
                {
                    if (AreThereOverlaps(dayDef[i], dayDef[j]))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ranges are compared only when DaylightOption is equal, the day bitmasks share at least
        /// one bit and the SeasonMasks are equal or share at least one season bit.
        /// </summary>
        private bool AreThereOverlaps(DayDefinition dayDefinition1, DayDefinition dayDefinition2)
        {
            // Applyes to same days?
            bool days = (dayDefinition1.DaysOfWeek.GetDaysOfWeekInt() & dayDefinition2.DaysOfWeek.GetDaysOfWeekInt()) != 0;

            //Sazonal Applicable
            bool sazonal = dayDefinition1.SeasonMask == dayDefinition2.SeasonMask
                || (dayDefinition1.SeasonMask != null && dayDefinition2.SeasonMask != null && (dayDefinition1.SeasonMask & dayDefinition2.SeasonMask) != 0);

            if ((dayDefinition1.DaylightOption == dayDefinition2.DaylightOption) && days && (sazonal))
            {
                foreach (DayRange range1 in dayDefinition1.Ranges)
                {
                    foreach (DayRange range2 in dayDefinition2.Ranges)
                    {
                        // Touching ranges do not count. 08:00-12:00 and 12:00-14:00 pass, but
                        // 08:00-12:00 and 11:00-14:00 fail unless both ranges use the same rate
                        // ID. Every range must have a Rate, because its ID is read.
                        if (!(range2.Stop <= range1.Start || range2.Start >= range1.Stop) && range1.Rate.ID != range2.Rate.ID)
                            return true;
                        if (!(range1.Stop <= range2.Start || range1.Start >= range2.Stop) && range1.Rate.ID != range2.Rate.ID)
                            return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Load the time this Time of Use works that the Current Equip indicated, from Equip
        /// </summary>
        /// <param name="e">The current Equip to load from, if set CurrentProperty will be overwritten</param>
        public bool? LoadFromEquip(Meter e = null)
        {
            using(new StackedCursorOverride(Cursors.Wait))
            {
                if (e != null)
                    CurrentEquip = e;

                if (CurrentEquip == null)
                    throw new NullReferenceException("No Equipment Connected");

                TimeOfUseDefinition touDef = TimeOfUseEquipDefinition.TimeOfUseForEquip(CurrentEquip);
                if (touDef != null)
                {
                    // Seasons are taken from touDef, the definition of the meter being read. The
                    // static descriptors are set before Read so that season controls created while
                    // the list fills receive them.
                    if (touDef.Seasons != null && LoadSeasonDescriptors != null)
                        DayDefinitionSeasonSelection.Seasons = LoadSeasonDescriptors(CurrentEquip);
                    ITimeOfuseHandler reader = touDef.GetHandler();
                    // Both collections are cleared before Read. If it returns false, the editor
                    // keeps whatever the reader had added by then.
                    Rates.Clear();
                    DayDefinitions.Clear();

                    if (reader.Read(CurrentEquip, Rates, DayDefinitions))
                    {
                        RefreshVisual();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Return the main grid
        /// </summary>
        /// <returns></returns>
        internal Grid GetMainGrid()
        {
            return mainGrid;
        }
    }

    /// <summary>
    /// Day Definition with support for seasons
    /// </summary>
    public class DayDefinitionSeasonSelection : DayDefinitionUI
    {
        /// <summary>
        /// Seasons Descriptor to provide what seasons are aviable
        /// </summary>
        public static List<SeasonDescriptor> Seasons { get; set; }

        /// <summary>
        /// Create a new Sazonal Day Definition
        /// </summary>
        public DayDefinitionSeasonSelection() : base()
        {
            checkBoxDict = new Dictionary<ExtendedDayOfWeek, CheckBox>();
            InitializeComponent(true, Seasons);
        }
    }

    /// <summary>
    /// Day Definition that do not show a start and end date
    /// </summary>
    public class DayDefinitionUINoDate : DayDefinitionUI
    {
        /// <summary>
        /// Create a new Day Definition with no year start and end, defaults to null, meaning a day every year
        /// </summary>
        public DayDefinitionUINoDate() : base()
        {
            checkBoxDict = new Dictionary<ExtendedDayOfWeek, CheckBox>();
            this.HasNoRangeLimitChecking = true;
            InitializeComponent(true, null);
        }
    }
}
