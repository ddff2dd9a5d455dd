/*
 * A WPF control for choosing which MQTT quantities are selected, where each quantity maps to one
 * bit of a register value and the number of checked quantities is capped. Both constructors group
 * the quantities by unit identifier, map each group to a unit, cap TotalQuantities at the maximum,
 * and apply the register bits through UpdateSelection before InitializeComponent runs.
 * SelectedQuantities is a running count that the checked and unchecked handlers adjust. Once the
 * count reaches MaxAllowed, every unchecked quantity is disabled, and dropping back below the
 * limit enables them again. GetTextValue and SetTextValue convert the states to and from per-group
 * digit strings separated by semicolons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik.Log;

namespace DorroVik.tools.param
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public partial class ParamMQTTQuantitySelectorView : UserControl, INotifyPropertyChanged, IBindableField
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private List<MQTTQuantitiesGroup> _groups;
        private MQTTQuantitiesGroup _selectedGroup;
        [Obfuscation(Feature = "renaming")]
        private int _selectedQuantities;
        private bool _isMaxReached;
        private int _totalQuantities;

        public int SelectedQuantities
        {
            get { return _selectedQuantities; }
            set
            {
                _selectedQuantities = value;
                OnPropertyChanged("SelectedQuantities");
            }
        }

        public BindingExpressionBase bindExpression { get; set; }
        public object ValueAsObject { get => this; set => throw new NotSupportedException(); }
        public EventHandler QuantitySelectionChanged;

        [Obfuscation(Feature = "renaming")]
        public List<MQTTQuantitiesGroup> Groups
        {
            get { return _groups; }
            set { _groups = value; OnPropertyChanged("Groups"); }
        }

        [Obfuscation(Feature = "renaming")]
        public MQTTQuantitiesGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set { _selectedGroup = value; OnPropertyChanged("SelectedGroup"); }
        }

        [Obfuscation(Feature = "renaming")]
        public bool IsMaxReached
        {
            get { return _isMaxReached; }
            set { _isMaxReached = value; OnPropertyChanged("IsMaxReached"); }
        }

        /// <summary>
        /// The cap on how many quantities may be checked at once, set once by each constructor.
        /// </summary>
        private int MaxAllowed { get; set; }

        [Obfuscation(Feature = "renaming")]
        public int TotalQuantities
        {
            get { return _totalQuantities; }
            set { _totalQuantities = value; OnPropertyChanged("TotalQuantities"); }
        }

        public ParamMQTTQuantitySelectorView(List<MQTTQuantitiesItem> quantities, BigInteger regValue, int maxAllowed, EventHandler paramValueChanged)
        {
            Groups = new List<MQTTQuantitiesGroup>();
            MaxAllowed = maxAllowed;

            // GroupBy keeps unit identifiers in the order they first appear and keeps items in
            // their input order within each group; GetTextValue and SetTextValue rely on that
            // ordering.
            foreach (var group in quantities.GroupBy(x => x.UnitIdentifier))
            {
                // The unit is taken from the group's first item, since every item in the group
                // shares the same identifier.
                Groups.Add(new MQTTQuantitiesGroup(GetUnit(group.First().UnitIdentifier), group));
            }

            // Works out to the smaller of the quantity count and MaxAllowed: for example, 12
            // quantities with maxAllowed 8 give 8, and 5 quantities give 5.
            TotalQuantities = Groups.Sum(x => x.Quantities.Count()) > MaxAllowed ? MaxAllowed : Groups.Sum(x => x.Quantities.Count());

            // Selection states and the count are set before InitializeComponent builds the
            // controls.
            UpdateSelection(regValue);

            InitializeComponent();
        }

        /// <summary>
        /// Same setup as the BigInteger constructor, but for register values that fit in 64 bits.
        /// </summary>
        public ParamMQTTQuantitySelectorView(List<MQTTQuantitiesItem> quantities, ulong regValue, int maxAllowed, EventHandler paramValueChanged)
        {
            Groups = new List<MQTTQuantitiesGroup> ();
            MaxAllowed = maxAllowed;

            foreach (var group in quantities.GroupBy(x => x.UnitIdentifier))
            {
                Groups.Add(new MQTTQuantitiesGroup(GetUnit(group.First().UnitIdentifier), group));
            }

            TotalQuantities = Groups.Sum(x => x.Quantities.Count()) > MaxAllowed ? MaxAllowed : Groups.Sum(x => x.Quantities.Count());

            UpdateSelection(regValue);

            InitializeComponent();
        }

        public void UpdateSelection(BigInteger regValue)
        {
            if (Groups != null && Groups.Any())
            {
                // Each quantity's state is bit BitPosition of regValue; for example, regValue 5
                // (binary 101) checks the quantities at bits 0 and 2. BigInteger allows bit
                // positions above 63.
                Groups.ForEach(x => x.Quantities.ForEach(y => y.State = (regValue & (BigInteger.One << y.BitPosition)) > 0));
                // The count is rebuilt from the new states rather than adjusted from the previous
                // value.
                SelectedQuantities = Groups.Select(x => x.Quantities.Where(y => y.State)).Sum(z => z.Count());

                // Only exactly reaching the limit disables the unchecked items; below the limit,
                // Enabled is left unchanged.
                if (SelectedQuantities == MaxAllowed)
                {
                    (Groups.Select(x => x.Quantities).SelectMany(y => y).Where(z => !z.State)).ToList().ForEach(a => a.Enabled = false);
                }
            }
        }

        public void UpdateSelection(ulong regValue)
        {
            if (Groups != null && Groups.Any())
            {
                // regValue is reinterpreted as long, so bit 63 becomes the sign bit, but the != 0
                // test still detects it.
                Groups.ForEach(x => x.Quantities.ForEach(y => y.State = ((long)regValue & (1L << y.BitPosition)) != 0));
                SelectedQuantities = Groups.Select(x => x.Quantities.Where(y => y.State)).Sum(z => z.Count());

                if (SelectedQuantities == MaxAllowed)
                {
                    (Groups.Select(x => x.Quantities).SelectMany(y => y).Where(z => !z.State)).ToList().ForEach(a => a.Enabled = false);
                }
            }
        }

        private tagquantityunits GetUnit(string unitIdentifier)
        {
            // Each percent variant maps to the same unit as its base identifier; "PF", "IO" and
            // any unknown identifier all give ID_QU_NONE.
            if (unitIdentifier == "V" || unitIdentifier == "V%")
            {
                return tagquantityunits.ID_QU_VOLTS;
            }
            else if (unitIdentifier == "I" || unitIdentifier == "I%")
            {
                return tagquantityunits.ID_QU_AMPS;
            }
            else if (unitIdentifier == "F" || unitIdentifier == "F%")
            {
                return tagquantityunits.ID_QU_HERTZ;
            }
            else if (unitIdentifier == "P" || unitIdentifier == "D" || unitIdentifier == "P%")
            {
                // Both "P" and "D" map to watts.
                return tagquantityunits.ID_QU_WATTS;
            }
            else if (unitIdentifier == "Q")
            {
                return tagquantityunits.ID_QU_VARS;
            }
            else if (unitIdentifier == "S")
            {
                return tagquantityunits.ID_QU_VA;
            }
            else if (unitIdentifier == "PF")
            {
                return tagquantityunits.ID_QU_NONE;
            }
            else if (unitIdentifier == "THD" || unitIdentifier == "THD%")
            {
                return tagquantityunits.ID_QU_PERCENT;
            }
            else if (unitIdentifier == "ENERG")
            {
                return tagquantityunits.ID_QU_WATTHOURS;
            }
            else if (unitIdentifier == "QH" || unitIdentifier == "QHRev" || unitIdentifier == "QHFwd")
            {
                return tagquantityunits.ID_QU_VARHOURS;
            }
            else if (unitIdentifier == "SH")
            {
                return tagquantityunits.ID_QU_VAHOURS;
            }
            else if ( unitIdentifier == "IO")
            {
                return tagquantityunits.ID_QU_NONE;
            }

            return tagquantityunits.ID_QU_NONE;
        }

        private void Button_Click_CheckAllInGroup(object sender, RoutedEventArgs e)
        {
            if (SelectedGroup != null)
            {
                SelectedGroup.Quantities.ForEach(x => x.State = true);
            }
        }

        private void Button_Click_UncheckAllInGroup(object sender, RoutedEventArgs e)
        {
            if (SelectedGroup != null)
            {
                SelectedGroup.Quantities.ForEach(x => x.State = false);
            }
        }

        private void Button_Click_CheckAll(object sender, RoutedEventArgs e)
        {
            Groups.ForEach(x => x.Quantities.ForEach(y => y.State = true));
        }

        private void Button_Click_UncheckAll(object sender, RoutedEventArgs e)
        {
            Groups.ForEach(x => x.Quantities.ForEach(y => y.State = false));
        }

        public string GetTextValue()
        {
            // Example: two groups whose states are [on, off, on] and [off, on] produce "101;01".
            return string.Join(";", Groups.Select(x => string.Join("", x.Quantities.Select(y => y.State ? "1" : "0"))));
        }

        public void SetTextValue(string value)
        {
            // Segment i sets group i and character j sets quantity j, with any character other
            // than '0' meaning checked; characters beyond a group's quantity count are ignored.
            var groupStates = value.Split(';');

            for (int i = 0; i < groupStates.Length; i++)
            {
                for (int j = 0; j < groupStates[i].Length; j++)
                {
                    if (Groups[i].Quantities.Count() > j)
                    {
                        Groups[i].Quantities[j].State = groupStates[i][j] != '0' ? true : false;
                    }
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void UpdateStateChecked(object sender, RoutedEventArgs e)
        {

            // Below the limit, the new check is counted, and reaching the limit disables the
            // remaining unchecked items. At or above the limit, the count is not raised and the
            // unchecked items are disabled again.
            if (SelectedQuantities < MaxAllowed)
            {
                SelectedQuantities++;
                if (SelectedQuantities == MaxAllowed)
                {
                    (Groups.Select(x => x.Quantities).SelectMany(y => y).Where(z => !z.State)).ToList().ForEach(a => a.Enabled = false);
                }
            }
            else
            {
                (Groups.Select(x => x.Quantities).SelectMany(y => y).Where(z => !z.State)).ToList().ForEach(a => a.Enabled = false);
            }

            // Listeners are told after every check, whichever branch above ran.
            QuantitySelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateStateUnchecked(object sender, RoutedEventArgs e)
        {
            // Dropping from the limit re-enables every unchecked quantity, including the one just
            // cleared; for example, with a maximum of 3, the count goes from 3 to 2 and the other
            // items become selectable again.
            if (SelectedQuantities >= MaxAllowed)
            {
                SelectedQuantities--;
                (Groups.Select(x => x.Quantities).SelectMany(y => y).Where(z => !z.State)).ToList().ForEach(a => a.Enabled = true);
            }
            else
            {
                // Below the limit, the count is only decremented, because nothing is disabled at
                // that point.
                SelectedQuantities--;
            }

            QuantitySelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
