/*
 * Exposes a numeric Value, a UnitIndex and a Units list as dependency properties, so markup can
 * bind a number together with a chosen time unit; the layout comes from InitializeComponent.
 */
using DorroVik.Param.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Controls
{
    public partial class TimeSelectionControl : UserControl
    {
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Value and UnitIndex default to 0 and Units to null, so an unbound control starts at zero
        /// on the first unit index with no unit choices.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(TimeSelectionControl), new PropertyMetadata(0));

        public int UnitIndex
        {
            get { return (int)GetValue(UnitIndexProperty); }
            set { SetValue(UnitIndexProperty, value); }
        }

        public static readonly DependencyProperty UnitIndexProperty =
            DependencyProperty.Register("UnitIndex", typeof(int), typeof(TimeSelectionControl), new PropertyMetadata(0));

        public IEnumerable<TimeSelectorItem> Units
        {
            get { return (IEnumerable<TimeSelectorItem>)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        public static readonly DependencyProperty UnitsProperty =
            DependencyProperty.Register("Units", typeof(IEnumerable<TimeSelectorItem>), typeof(TimeSelectionControl), new PropertyMetadata(null));

        public TimeSelectionControl()
        {
            InitializeComponent();
        }
    }
}
