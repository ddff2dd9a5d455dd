/*
 * Provides two GroupBox selectors and three value converters for time-of-use settings.
 * DaysOfWeekTOU keeps an int mask in DayOfWeekMask and raises PropertyChanged when it changes. Its
 * constructor binds AtLeastOneSelected to that mask through a converter held by
 * DaylightSavingTimeSelector. SeasonSelector keeps a bool[] SeasonMask: checkbox handlers set
 * entries by each checkbox's Tag index and push the array back through the SeasonMask binding, and
 * AtLeastOneSelected follows the mask through AtLeastOneBoolConverter.
 * SeasonSelectedToSeasonMaskConverter maps between an int bit mask and a bool[] whose length comes
 * from the converter parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorroVik.TimeOfUse
{
	/// <summary>
	/// Lógica interna para DaysOfWeekTOU.xaml
	/// </summary>
	public partial class DaysOfWeekTOU : GroupBox, INotifyPropertyChanged
	{
        /// <summary>
        /// AtLeastOneSelected is driven by the binding set in the constructor, so a direct
        /// assignment can be replaced on the next DayOfWeekMask change.
        /// </summary>
        public bool AtLeastOneSelected
        {
            get { return (bool)GetValue(AtLeastOneSelectedProperty); }
            set { SetValue(AtLeastOneSelectedProperty, value); }
        }

        public static readonly DependencyProperty AtLeastOneSelectedProperty =
            DependencyProperty.Register("AtLeastOneSelected", typeof(bool), typeof(DaysOfWeekTOU), new PropertyMetadata(default(bool)));


        /// <summary>
        /// Backing field for DayOfWeekMask. Writing it directly skips the change notification that
        /// the AtLeastOneSelected binding depends on.
        /// </summary>
        private int _dayOfWeekMask;

        [Obfuscation(Feature = "renaming")]
        public int DayOfWeekMask
        {
            get { return _dayOfWeekMask; }
            set
            {
                // Assigning the same value raises no notification, so the binding is not
                // re-evaluated for no reason.
                if (value != _dayOfWeekMask)
                {
                    _dayOfWeekMask = value;
                    if (PropertyChanged != null)
                    {
                        // This name must match the PropertyPath used in the constructor's binding,
                        // or AtLeastOneSelected stops updating.
                        PropertyChanged(this, new PropertyChangedEventArgs("DayOfWeekMask"));
                    }
                }
            }
        }
        public DaysOfWeekTOU()
		{
			InitializeComponent();
            // DayOfWeekMask is a plain CLR property, so this binding with Source set to this
            // updates only through the PropertyChanged event raised in its setter.
            this.SetBinding(AtLeastOneSelectedProperty, new Binding()
            {
                Source = this,
                Path = new PropertyPath("DayOfWeekMask"),
                Converter = DaylightSavingTimeSelector.SavingOptionToAtLeastOneConverter
            });
		    
		}

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public partial class SeasonSelector : GroupBox
    {
        [Obfuscation(Feature = "renaming")]
        public IEnumerable<SeasonDescriptor> Seasons
        {
            get;
            set;
        }

        public bool AtLeastOneSelected
        {
            get { return (bool)GetValue(AtLeastOneSelectedProperty); }
            set { SetValue(AtLeastOneSelectedProperty, value); }
        }

        public static readonly DependencyProperty AtLeastOneSelectedProperty =
            DependencyProperty.Register("AtLeastOneSelected", typeof(bool), typeof(SeasonSelector), new PropertyMetadata(default(bool)));

        public bool[] SeasonMask
        {
            get { return (bool[])GetValue(SeasonMaskProperty); }
            set { SetValue(SeasonMaskProperty, value); }
        }

        public static readonly DependencyProperty SeasonMaskProperty =
            DependencyProperty.Register("SeasonMask", typeof(bool[]), typeof(SeasonSelector), new PropertyMetadata(null));

        internal static SeasonSelectedToSeasonMaskConverter cvtSeasonSelectedSeasonMaskConverter = new SeasonSelectedToSeasonMaskConverter();

        private static AtLeastOneBoolConverter converter = new AtLeastOneBoolConverter();

        /// <summary>
        /// Seasons is assigned before InitializeComponent because it is a plain auto-property with
        /// no change notification. XAML bindings that read it during initialization must find it
        /// already set.
        /// </summary>
        public SeasonSelector(IEnumerable<SeasonDescriptor> seasons)
        {
            this.Seasons = seasons;
            InitializeComponent();
            // The path is the dependency property itself, so the converter runs again only when
            // SeasonMask is assigned a different array. Changing an element in place raises no
            // property change by itself.
            this.SetBinding(AtLeastOneSelectedProperty, new Binding()
            {
                Source = this,
                Path = new PropertyPath(SeasonMaskProperty),
                Converter = converter
            });
        }

        /// <summary>
        /// Tag must hold a boxed int index that is valid for SeasonMask. SeasonMask must also carry
        /// a binding, because GetBindingExpression returns null without one. The array is edited in
        /// place, and UpdateSource then writes it back to the binding's source.
        /// </summary>
        private void seasonSelected(object sender, RoutedEventArgs e)
        {
            int seasonIndex = (int)(sender as CheckBox).Tag;
            this.SeasonMask[seasonIndex] = true;
            this.GetBindingExpression(SeasonMaskProperty).UpdateSource();

        }

        private void seasonUnselected(object sender, RoutedEventArgs e)
        {
            int seasonIndex = (int)(sender as CheckBox).Tag;
            this.SeasonMask[seasonIndex] = false;
            this.GetBindingExpression(SeasonMaskProperty).UpdateSource();
        }

        /// <summary>
        /// The index runs to DayDefinitionSeasonSelection.Seasons.Count, so seasonList.Items and
        /// SeasonMask need at least that many entries. Containers that have not been generated yet
        /// come back null and are skipped. ApplyTemplate forces the template to load so FindName
        /// can locate the checkbox.
        /// </summary>
        internal void UpdateCheckBoxes()
        {
            for (int i = 0; i < DayDefinitionSeasonSelection.Seasons.Count; i++)
            {
                ContentPresenter presenter = (ContentPresenter)this.seasonList.ItemContainerGenerator.ContainerFromItem(this.seasonList.Items[i]);
                if (presenter != null)
                {
                    presenter.ApplyTemplate();
                    CheckBox checkbox = presenter.ContentTemplate.FindName("seasonCheckbox", presenter) as CheckBox;
                    if (checkbox != null)
                    {
                        checkbox.IsChecked = this.SeasonMask[i];
                    }
                }
            }

        }
    }

    public class AtLeastOneBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true when the array has any true entry. A null array, an empty array or a
            // value of another type gives false.
            var boolArray = value as bool[];
            if (boolArray != null)
            {
                return boolArray.Any(x => x == true);
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Convert int to bool[]
    /// </summary>
    public class SeasonSelectedToSeasonMaskConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be a boxed int giving the array length. For example, value 5
            // (binary 101) with parameter 4 gives [true, false, true, false]. A value that is not
            // an int leaves every entry false.
            bool[] seasonMask = new bool[(int)parameter];

            if (value is int?)
            {
                for (int i = 0; i < seasonMask.Length; i++)
                {
                    seasonMask[i] = ((((int?) value) ?? 0) & (1 << i)) != 0;
                }
            }
            return seasonMask;
        }

        /// <summary>
        /// Converts seasons bool array ir integer
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Sets bit i for each true entry, so [false, true, true] gives 2 | 4 = 6. Indexes of
            // 32 or more wrap, because C# masks an int shift count to five bits.
            var boolArray = value as bool[];
            int sum = 0;
            for (int i = 0; i < boolArray.Length; i++)
            {
                sum |= boolArray[i] == true ? (1 << i) : 0;
            }
            return sum;
        }
    }

    public class NoNameToStringConverter : IValueConverter
    {
        /// <summary>
        /// Returns the string value or Parameter
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the value only when it is a non-empty string. A null, an empty string or
            // another type falls back to the parameter passed through Utils.StringLocalizavel.
            if (value is string && !String.IsNullOrEmpty(value as string))
            {
                return value as string;
            }
            else
            {
                return Utils.StringLocalizavel(parameter as string);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


}
