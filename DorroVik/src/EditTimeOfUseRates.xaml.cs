/*
 * A WPF window edits a time-of-use configuration in place: its rates fill a gallery, and its day
 * definitions are shown as DayDefinitionUI items in a list built in code. The constructor clones
 * the configuration so that btnFecharEdicao_Click can put the earlier state back. SelectedRate is
 * a dependency property that the gallery selection writes. Each day editor is bound to it once its
 * container loads, so all editors follow the chosen rate. Saving checks for overlapping ranges
 * first and closes only if there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DorroVik.TimeOfUse;
using DorroVik.TimeOfUse.Serialization;

namespace DorroVik
{
    public partial class EditTimeOfUseRates : Window
    {
        #region Public Properties
        /// <summary>
        /// The object under edit, changed directly by every handler. After the window closes, the
        /// caller reads it and gets either the edited object or the clone restored by
        /// btnFecharEdicao_Click.
        /// </summary>
        public TimeOfUseSave TimeOfUseInformation
        {
            get;
            private set;
        }
        /// <summary>
        /// Set by horoSazonalRateChanged and cleared when a rate is deleted; each DayDefinitionUI
        /// receives it through BindSelectedRate.
        /// </summary>
        public Rate SelectedRate
        {
            get { return (Rate)GetValue(SelectedRateProperty); }
            set { SetValue(SelectedRateProperty, value); }
        }

        #endregion

        #region Dependency Property
        /// <summary>
        /// Registered as a dependency property so DayDefinitionUI can bind to it, rather than a
        /// plain property.
        /// </summary>
        public static readonly DependencyProperty SelectedRateProperty =
            DependencyProperty.Register("SelectedRate", typeof(Rate), typeof(EditTimeOfUseRates));
        #endregion

        #region Constructors
        /// <summary>
        /// A MaxRates of -1 means no limit on the number of rates, as checked in btnAddRate_Click.
        /// The clone is taken before any UI exists, so it holds the state on entry.
        /// </summary>
        public EditTimeOfUseRates(TimeOfUseSave touInfo, int MaxRates = -1)
        {
            this.TimeOfUseInformation = touInfo;
            this._maxRates = MaxRates;
            CloneTou(touInfo);
            InitializeComponent();
            StartUI();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Snapshot of the configuration at construction, used only to undo edits.
        /// </summary>
        private TimeOfUseSave _copyTOU { get; set; }

        private void CloneTou(TimeOfUseSave tou)
        {
            _copyTOU = tou.Clone();
        }

        /// <summary>
        /// Subscribing to StatusChanged before setting ItemsSource ensures the first container
        /// generation is observed. The scroll viewer goes into row 1 of grdEditHorosazonal.
        /// </summary>
        private void StartUI()
        {
            ScrollViewer ContainerViewer = new ScrollViewer()
            {
                Margin = new Thickness(5.0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden
            };

            definitionList = new ItemsControl
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                ItemTemplate = Application.Current.Resources["horoSazonalListTemplateNoDates"] as DataTemplate
            };

            galleryHoroSazonalRates.ItemsSource = TimeOfUseInformation.Rates;

            definitionList.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            definitionList.ItemsSource = TimeOfUseInformation.DayDefinitions;
            ContainerViewer.Content = definitionList;
            Grid.SetRow(ContainerViewer, 1);
            grdEditHorosazonal.Children.Add(ContainerViewer);
        }

        /// <summary>
        /// Item containers only exist once the generator reports ContainersGenerated, so
        /// UpdateListChildren can find them from that point on.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if ((sender as ItemContainerGenerator).Status == GeneratorStatus.ContainersGenerated)
            {
                UpdateListChildren();
            }
        }

        private void UpdateListChildren()
        {
            foreach (object item in definitionList.Items)
            {
                ContentPresenter container = definitionList.ItemContainerGenerator.ContainerFromItem(item) as ContentPresenter;

                // Only containers that have not loaded yet get the handler. ApplyTemplate builds
                // the template so the named "daydefinition" element can be found when Loaded
                // fires.
                if (container != null && !container.IsLoaded)
                {
                    // if an item is not loaded, then the control should subscribe Loaded event to get notified
                    container.Loaded += DayDefUI_ContentPresenter_Loaded;

                    container.ApplyTemplate();
                }
            }
        }

        /// <summary>
        /// FindName needs the applied template. Any exception here is swallowed, which leaves that
        /// item without a binding, a delete handler or edit mode.
        /// </summary>
        private void DayDefUI_ContentPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            ContentPresenter MyContent = sender as ContentPresenter;
            try
            {
                DayDefinitionUI definition = MyContent.ContentTemplate.FindName("daydefinition", MyContent) as DayDefinitionUI;
                if (definition != null)
                {
                    definition.BindSelectedRate(this, EditTimeOfUseRates.SelectedRateProperty);
                    definition.Deleted += definition_Deleted;
                    definition.IsEditable = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes the model object from the collection the list is bound to, instead of removing
        /// the UI element.
        /// </summary>
        private void definition_Deleted(object sender, RoutedEventArgs e)
        {
            DayDefinitionUI definition = sender as DayDefinitionUI;
            TimeOfUseInformation.DayDefinitions.Remove(definition.DayDefinition);
        }

        /// <summary>
        /// Example: with _maxRates 3, a Count of 2 adds a rate and a Count of 3 shows the error.
        /// The colour is chosen against the existing rates before the new one is added.
        /// </summary>
        private void btnAddRate_Click(object sender, RoutedEventArgs e)
        {
            if (_maxRates == -1 || TimeOfUseInformation.Rates.Count < _maxRates)
            {
                Rate r = new Rate
                {
                    Name = Utils.StringLocalizavel("HOROSAZONAL_NewRate")
                };

                Rate.AssignColor(TimeOfUseInformation.Rates, r);
                TimeOfUseInformation.Rates.Add(r);
            }
            else
            {
                MessageBox.Show(Utils.StringLocalizavel("ERROR_MaxRatesOverflow"), Utils.StringLocalizavel("EXCECAO_InvalidConfig"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Ranges that use the rate are removed before the rate itself, so no range is left
        /// pointing at a rate that is gone.
        /// </summary>
        private void btnDeleteRate_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedRate != null)
            {
                foreach (DayDefinition def in TimeOfUseInformation.DayDefinitions)
                {
                    // The matches are copied into a new list, because removing from def.Ranges
                    // while enumerating the Where query would throw.
                    foreach (DayRange rang in new List<DayRange>(def.Ranges.Where(x => x.Rate == SelectedRate)))
                    {
                        def.Ranges.Remove(rang);
                    }
                }
                TimeOfUseInformation.Rates.Remove(SelectedRate);
                SelectedRate = null;
                RefreshVisual();
            }
        }

        /// <summary>
        /// Redraws the DayDefinitionUI of every item in the list, for example after a rate is
        /// deleted or a colour changes.
        /// </summary>
        public void RefreshVisual()
        {
            if (definitionList != null)
            {
                foreach (object item in definitionList.Items)
                {
                    ContentPresenter container = definitionList.ItemContainerGenerator.ContainerFromItem(item) as ContentPresenter;
                    DayDefinitionUI definition = container.ContentTemplate.FindName("daydefinition", container) as DayDefinitionUI;
                    if (definition != null)
                    {
                        definition.RefreshVisual(null);
                    }
                }
            }
        }

        /// <summary>
        /// A selection with added items sets SelectedRate. A removal with nothing added clears it
        /// only if the removed item is the current selection.
        /// </summary>
        private void horoSazonalRateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                SelectedRate = e.AddedItems[0] as Rate;
            }
            else if (e.RemovedItems.Count > 0)
            {
                if (e.RemovedItems[0] == SelectedRate)
                {
                    SelectedRate = null;
                }
            }
        }

        private void colorGalleryHoroSazonal_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            RefreshVisual();
        }

        /// <summary>
        /// The new definition starts with every value of ExtendedDayOfWeek.
        /// </summary>
        private void btnAddRange_Click(object sender, RoutedEventArgs e)
        {
            TimeOfUseInformation.DayDefinitions.Add(
                new DayDefinition((Enum.GetValues(typeof(ExtendedDayOfWeek)) as ExtendedDayOfWeek[]).ToList())
              );
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateTOUConfiguration())
            {
                Close();
            }
            else
            {
                MessageBox.Show(Utils.StringLocalizavel("ERROR_InvalidTou"), Utils.StringLocalizavel("EXCECAO_InvalidConfig"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns false if a range overlaps a range in another definition that shares a day other
        /// than Holiday. Because dayCheck == day leaves sameDay false, a definition is never
        /// compared with itself. Example: A has Monday 8–12 and B has Monday–Tuesday 10–14. For A's
        /// range 8–12, B's range 10–14 meets 10 &lt; 12 &amp;&amp; 14 &gt; 12, so the check fails.
        /// A range nested inside another (9–10 within 8–12) is caught when the loop visits it from
        /// the inner side.
        /// </summary>
        private bool ValidateTOUConfiguration()
        {
            foreach (DayDefinition day in TimeOfUseInformation.DayDefinitions)
            {
                foreach (DayRange range in day.Ranges)
                {
                    foreach (DayDefinition dayCheck in TimeOfUseInformation.DayDefinitions)
                    {
                        bool sameDay = false;
                        if (dayCheck != day)
                        {
                            List<ExtendedDayOfWeek> daysChecked = dayCheck.DaysOfWeek;
                            sameDay = daysChecked.Exists((x => x != ExtendedDayOfWeek.Holiday && day.DaysOfWeek.Contains(x)));
                        }

                        if (
                            dayCheck.Ranges.Exists(
                                x =>
                                ((x.Start <= range.Start && x.Stop > range.Start) || (x.Start < range.Stop && x.Stop > range.Stop)) && sameDay
                                )
                           )
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the edited object with the snapshot, so the caller sees the configuration as it
        /// was before the window opened.
        /// </summary>
        private void btnFecharEdicao_Click(object sender, RoutedEventArgs e)
        {
            TimeOfUseInformation = _copyTOU;
            Close();
        }
        #endregion Event Handlers

        #region private fields
        /// <summary>
        /// Built in StartUI rather than in XAML, and read by UpdateListChildren and RefreshVisual.
        /// </summary>
        private ItemsControl definitionList;
        private int _maxRates;
        #endregion
    }
}
