/*
 * A user control that edits a ClosureData's list of closure days, either as a single General entry
 * or as one entry per calendar month. Setting ClosureData rebinds the month list and picks the
 * mode from the data, while changing EditMode rebuilds the Days collection to fit that mode and
 * keeps entries that already exist. The ShowGeneral and ShowMonthly toggles decide whether the
 * mode switch is offered, and they force the mode when only one is shown. The checkbox handlers
 * and HandleModeChanged keep the General checkbox and EditMode in step, and two nested converters
 * supply month captions and the selectable days of a month.
 */
using DorroVik.Closure.Data;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using UserControl = System.Windows.Controls.UserControl;

namespace DorroVik.Controls
{
    /// <summary>
    /// Lógica interna para ClosureControl.xaml
    /// </summary>
    public partial class ClosureControl : UserControl, IClosureControl
    {
        /// <summary>
        /// ShowGeneral and ShowMonthly share one callback, so changing either recomputes
        /// ShowSwitchButton and may force EditMode.
        /// </summary>
        public static readonly DependencyProperty ShowGeneralProperty = DependencyProperty.Register("ShowGeneral", typeof(bool), typeof(ClosureControl), new PropertyMetadata(true, ShowToggleChanged));
        public static readonly DependencyProperty ShowMonthlyProperty = DependencyProperty.Register("ShowMonthly", typeof(bool), typeof(ClosureControl), new PropertyMetadata(true, ShowToggleChanged));
        /// <summary>
        /// Set only by HandleToggleChanged; it has no change callback of its own.
        /// </summary>
        public static readonly DependencyProperty ShowSwitchButtonProperty = DependencyProperty.Register("ShowSwitchButton", typeof(bool), typeof(ClosureControl), new PropertyMetadata(true, null));
        public static readonly DependencyProperty ShowDayProperty = DependencyProperty.Register("ShowDay", typeof(bool), typeof(ClosureControl), new PropertyMetadata(true, null));
        public static readonly DependencyProperty ShowTimeProperty = DependencyProperty.Register("ShowTime", typeof(bool), typeof(ClosureControl), new PropertyMetadata(true, null));

        public static readonly DependencyProperty ClosureDataProperty = DependencyProperty.Register("ClosureData", typeof(ClosureData), typeof(ClosureControl), new PropertyMetadata(null, ClosureDataChanged));
        /// <summary>
        /// The callback runs only when the value actually changes. Code that needs a rebuild
        /// without a mode change therefore calls HandleModeChanged directly.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(EditModes), typeof(ClosureControl), new PropertyMetadata(EditModes.General, EditModeChanged));

        [Obfuscation(Feature = "renaming")]
        public static readonly MonthNameConverter cvtMonthName = new MonthNameConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly AvailableDaysConverter cvtAvailableDays = new AvailableDaysConverter();

        [Obfuscation(Feature = "renaming")]
        public static readonly BooleanToVisibilityConverter cvtVisibility = new BooleanToVisibilityConverter();

        public bool ShowGeneral
        {
            get { return (bool)GetValue(ShowGeneralProperty); }
            set { SetValue(ShowGeneralProperty, value); }
        }

        public bool ShowMonthly
        {
            get { return (bool)GetValue(ShowMonthlyProperty); }
            set { SetValue(ShowMonthlyProperty, value); }
        }

        public bool ShowSwitchButton
        {
            get { return (bool)GetValue(ShowSwitchButtonProperty); }
            private set { SetValue(ShowSwitchButtonProperty, value); }
        }

        public bool ShowDay
        {
            get { return (bool)GetValue(ShowDayProperty); }
            set { SetValue(ShowDayProperty, value); }
        }

        public bool ShowTime
        {
            get { return (bool)GetValue(ShowTimeProperty); }
            set { SetValue(ShowTimeProperty, value); }
        }

        public ClosureData ClosureData
        {
            get { return (ClosureData)GetValue(ClosureDataProperty); }
            set { SetValue(ClosureDataProperty, value); }
        }

        public EditModes EditMode
        {
            get { return (EditModes)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        private static void ClosureDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ClosureControl).HandleClosureDataChanged();
        }

        private static void EditModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ClosureControl).HandleModeChanged();
        }

        private static void ShowToggleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ClosureControl).HandleToggleChanged();
        }

        private void HandleClosureDataChanged()
        {
            // A null ClosureData is ignored, leaving the list bound to the previous object.
            if (ClosureData != null)
            {
                // The old binding is cleared before MonthsList is bound to the new object's Days.
                BindingOperations.ClearBinding(MonthsList, ItemsControl.ItemsSourceProperty);

                // Set ItemSource dynamically as Months will change, so Presentation Framework needs to listen for Collection Changes too
                MonthsList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding
                {
                    Source = ClosureData,
                    Path = new PropertyPath("Days"),
                    Mode = BindingMode.OneWay
                });
                // An empty list is rebuilt in the current mode by calling HandleModeChanged
                // directly, because assigning the same EditMode would not fire its callback.
                // Otherwise any General entry selects General mode and its absence selects
                // Monthly. If the mode is already the chosen one, Days is left as supplied.
                if (ClosureData.Days.Count == 0)
                {
                    HandleModeChanged();
                }
                else if (ClosureData.Days.Where(o => o.Month == ClosureDataMonths.General).Count() > 0)
                {
                    EditMode = EditModes.General;
                }
                else
                {
                    EditMode = EditModes.Monthly;
                }
            }
        }

        private void HandleToggleChanged()
        {
            // The switch is offered only when both modes are visible.
            ShowSwitchButton = ShowMonthly && ShowGeneral;
            if (!ShowSwitchButton)
            {
                // With one mode hidden, the control is forced into the visible one, checking
                // Monthly first. For example, ShowGeneral false with EditMode General switches to
                // Monthly. If both are hidden, nothing changes.
                if (ShowMonthly && EditMode != EditModes.Monthly)
                {
                    EditMode = EditModes.Monthly;
                }
                else if (ShowGeneral && EditMode != EditModes.General)
                {
                    EditMode = EditModes.General;
                }
            }
        }

        /// <summary>
        /// Rebuilds ClosureData.Days in place for the current mode, so ClosureData must be
        /// non-null.
        /// </summary>
        private void HandleModeChanged()
        {
            switch (EditMode)
            {
                case EditModes.General:
                    {
                        // The existing General entry is fetched before Clear, so its settings
                        // survive the rebuild.
                        var day = ClosureData.GetForMonth(ClosureDataMonths.General);
                        ClosureData.Days.Clear();

                        if (day != null)
                        {
                            ClosureData.Days.Add(day);
                        }
                        else
                        {
                            ClosureData.Days.Add(new ClosureData.ClosureDataDay
                            {
                                Month = ClosureDataMonths.General
                            });
                        }

                        // If the box is already checked, no Checked event fires. Otherwise
                        // checkGeneral_Checked sets EditMode to General, which is already its
                        // value, so no further rebuild happens.
                        checkGeneral.IsChecked = true;
                        break;
                    }
                case EditModes.Monthly:
                    {
                        // Every enum value except General, in the enum's declared order, which the
                        // rebuilt list follows.
                        var validMonths = Enum.GetValues(typeof(ClosureDataMonths)).Cast<ClosureDataMonths>().Where(o => o != ClosureDataMonths.General);
                        var currentDays = new List<ClosureData.ClosureDataDay>();
                        // Existing monthly entries are copied out before Clear; any General entry
                        // is dropped.
                        currentDays.AddRange(ClosureData.Days.Where(o => validMonths.Contains(o.Month)));

                        ClosureData.Days.Clear();

                        foreach (var m in validMonths)
                        {
                            // Only the first entry per month is kept. Duplicates are discarded and
                            // missing months get a new empty entry, leaving exactly one entry per
                            // month.
                            var curdMonth = currentDays.Where(o => o.Month == m).FirstOrDefault();
                            if (curdMonth != null)
                            {
                                ClosureData.Days.Add(curdMonth);
                            }
                            else
                            {
                                ClosureData.Days.Add(new ClosureData.ClosureDataDay
                                {
                                    Month = m
                                });
                            }
                        }
                        checkGeneral.IsChecked = false;
                        break;
                    }
                default:
                    // Only the two EditModes values are handled.
                    throw new NotImplementedException();
            }

            // Refresh makes the list re-read the rebuilt collection.
            MonthsList.Items.Refresh();
        }

        //Documentation: This impacts ClosureData object because in HandleClosureDataChanged in the end is binded to MonthsList
        // meaning that whenever there is a change in ClosureData it will recreate a Collection of ClosureDataDay filling it with new
        // empty closuresday.
        public ClosureControl()
        {
            // InitializeComponent must run first so that MonthsList and checkGeneral exist when
            // the ClosureData callback and HandleModeChanged use them.
            InitializeComponent();
            ClosureData = new ClosureData();
            // Called explicitly because EditMode keeps its default of General, so its change
            // callback never fires here.
            HandleModeChanged();
        }

        /// <summary>
        /// Maps a month value to its display caption; conversion is one-way.
        /// </summary>
        public class MonthNameConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var m = (ClosureDataMonths)value;

                if (m == ClosureDataMonths.General)
                {
                    // General shows a localized string looked up by key instead of a month name.
                    return Utils.StringLocalizavel("FechamentoPorMes");
                }
                else
                {
                    var monthNum = (int)m;
                    // The enum's numeric value is passed as the calendar month number, so 1 yields
                    // the culture's first month name. ToTitleCase then capitalizes it.
                    var month = culture.DateTimeFormat.GetMonthName(monthNum);
                    month = culture.TextInfo.ToTitleCase(month);
                    return month;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Produces the days a closure can fall on for a month, as the sequence from 1 to the
        /// month's length.
        /// </summary>
        public class AvailableDaysConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var m = (ClosureDataMonths)value;
                int endDay;
                switch (m)
                {
                    case ClosureDataMonths.January:
                    case ClosureDataMonths.March:
                    case ClosureDataMonths.May:
                    case ClosureDataMonths.July:
                    case ClosureDataMonths.August:
                    case ClosureDataMonths.October:
                    case ClosureDataMonths.December:
                        endDay = 31;
                        break;
                    // 28 is the length of the shortest month, so February and General offer only
                    // days that exist in every month of every year.
                    case ClosureDataMonths.February:
                    case ClosureDataMonths.General:
                        endDay = 28;
                        break;
                    case ClosureDataMonths.April:
                    case ClosureDataMonths.June:
                    case ClosureDataMonths.September:
                    case ClosureDataMonths.November:
                        endDay = 30;
                        break;
                    default:
                        // Any value outside the listed months throws.
                        throw new InvalidOperationException();
                }

                // For example, April gives 1 through 30.
                return Enumerable.Range(1, endDay);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public enum EditModes
        {
            General = 0,
            Monthly = 1
        }

        /// <summary>
        /// The checkbox drives EditMode, and HandleModeChanged sets the checkbox back; the
        /// unchanged value stops the loop.
        /// </summary>
        private void checkGeneral_Checked(object sender, RoutedEventArgs e)
        {
            EditMode = EditModes.General;
        }

        private void checkGeneral_Unchecked(object sender, RoutedEventArgs e)
        {
            EditMode = EditModes.Monthly;
        }
    }
}
