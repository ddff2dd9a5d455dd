/*
 * Shows a set of quantities as check items in groups and keeps a live count of how many are
 * checked. There are two ways to set it up. The long constructor builds items from register
 * descriptions and value headers. Initialize builds them from header objects. Both group items by
 * unit (Unit, Demand), by measured quantity and phase (Phase), or into a single group (None), then
 * count totals and subscribe to each item's state change. GetTextValue and SetTextValue exchange
 * the checked states as text, so group and item order must stay the same between the two calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using PnPAL.Register;
using DorroVik.Data;
using System.Linq;
using DorroVik.Log;
using Xceed.Wpf.Toolkit;

namespace DorroVik.Param
{
    using Header = DorroVik.Log.Header;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    /// <summary>
    /// Interaction logic for PrefixQuantitySelectorView.xaml
    /// </summary>
    public partial class PrefixQuantitySelectorView : UserControl, INotifyPropertyChanged, IBindableField
    {
        /// <summary>
        /// Header code that is kept out of the unit groups and placed in a group of its own,
        /// labelled separately and given no unit.
        /// </summary>
        private const string RECORD_VALIDATION_HEADER = "0000001622034C43";

        private List<QuantitiesGroup> _groups;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public List<QuantitiesGroup> Groups
        {
            get { return _groups; }
            set { _groups = value; OnPropertyChanged("Groups"); }
        }

        private QuantitiesGroup _selectedGroup;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public QuantitiesGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set { _selectedGroup = value; OnPropertyChanged("SelectedGroup"); }
        }

        private int _selectedQuantities;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public int SelectedQuantities
        {
            get { return _selectedQuantities; }
            set { _selectedQuantities = value; OnPropertyChanged("SelectedQuantities"); }
        }

        private int _totalQuantities;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public int TotalQuantities
        {
            get { return _totalQuantities; }
            set { _totalQuantities = value; OnPropertyChanged("TotalQuantities"); }
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public ObservableCollection<Header> SelectedHeaders { get; private set; }

        /// <summary>
        /// Records which setup path ran; Invalidate acts only when the constructor with registers
        /// set it to ValueHeader.
        /// </summary>
        private PrefixMode Mode { get; set; }

        public enum PrefixMode
        {
            ValueHeader = 0,
            Header = 1
        }

        /// <summary>
        /// Leaves Groups null, so Initialize must run before any member that walks Groups.
        /// </summary>
        public PrefixQuantitySelectorView()
        {
            InitializeComponent();
        }

        public PrefixQuantitySelectorView(IEnumerable<RegisterBase> regs, IEnumerable<ValueHeader> headers, int bitsPerReg, string registerMask, Criterion crit)
        {
            switch (crit)
            {
                case Criterion.Unit:
                case Criterion.Demand:
                    // Each hex Code is parsed into a Header to read its unit, and each distinct
                    // unit gets one group. Its items skip headers with a null Prefix and the
                    // record header. Each item is linked to the register whose Key equals
                    // GetRegisterName for that header; First throws if no register matches.
                    Groups = headers.Select(x => new Header() { HexValue = (ulong)Convert.ToInt64(x.Code, 16) }.QuantityUnit).Distinct().Select(y => new QuantitiesGroup(y, headers.Where(z => new Header { HexValue = (ulong)Convert.ToInt64(z.Code, 16) }.QuantityUnit == y && z.Prefix != null &&  z.Code != RECORD_VALIDATION_HEADER ).Select(w => new QuantityItem(regs.First(v => v.Key == GetRegisterName(w.Key, bitsPerReg, registerMask)), GetKeyDescription(w))).ToList(), crit)).ToList();
                    var recValid = headers.FirstOrDefault(x => x.Code == RECORD_VALIDATION_HEADER);
                    // The record header, when present, becomes a final extra group so it never
                    // mixes with unit groups.
                    if (recValid != null)
                    {
                        Groups.Add(new QuantitiesGroup(Utils.StringLocalizavel("Label_Marcacoes"), new List<QuantityItem>() { new QuantityItem(regs.First(v => v.Key == GetRegisterName(recValid.Key, bitsPerReg, registerMask)), GetKeyDescription(recValid)) }, tagquantityunits.ID_QU_NONE, crit));
                    }
                    break;
                case Criterion.Phase:
                    // Anonymous types compare by value, so Distinct leaves one entry per
                    // measured-quantity and phase pair, and each pair becomes a group holding the
                    // headers that share it.
                    Groups = headers.Select(x =>
                    {
                        var qm = new Header { HexValue = (ulong)Convert.ToInt64(x.Code, 16) }.QuantityMeasured;
                        return new { Measured = qm, Phase = new Header { HexValue = (ulong)Convert.ToInt64(x.Code, 16) }.Phase };
                    }).Distinct().Select(x => new QuantitiesGroup(x.Measured, x.Phase, headers.Where(y => new Header { HexValue = (ulong)Convert.ToInt64(y.Code, 16) }.QuantityMeasured == x.Measured && new Header { HexValue = (ulong)Convert.ToInt64(y.Code, 16) }.Phase == x.Phase && y.Prefix != null).Select(w => new QuantityItem(regs.First(v => v.Key == GetRegisterName(w.Key, bitsPerReg, registerMask)), GetKeyDescription(w))).ToList())).ToList();
                    break;
                case Criterion.None:
                    // Takes every header with no Prefix filter, all in one group.
                    var allItems = headers.Select(x => new QuantityItem(regs.First(y => y.Key == GetRegisterName(x.Key, bitsPerReg, registerMask)), this.GetKeyDescription(x))).ToList();
                    this.Groups = new List<QuantitiesGroup> { new QuantitiesGroup(allItems) };
                    break;
            }
            // Counts are taken from the items' initial states before the handlers are attached, so
            // these starting values are not counted again.
            this.TotalQuantities = Groups.Sum(x => x.Quantities.Count);
            this.SelectedQuantities = Groups.Select(x => x.Quantities.Where(y => y.State)).Sum(z => z.Count());
            Groups.ForEach(x => x.Quantities.ForEach(y => y.StateChanged += y_StateChanged));
            Mode = PrefixMode.ValueHeader;
            InitializeComponent();
        }

        private void y_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Only real transitions move the count, so repeated sets to the same state leave
            // SelectedQuantities unchanged.
            if (e.OldState != e.NewState)
            {
                this.SelectedQuantities += e.NewState ? 1 : -1;

                // Items without a header change only the count.
                if (e.Header != null)
                {
                    if (e.NewState)
                    {
                        // Headers checked later are appended at the end, not placed by Position as
                        // in Initialize.
                        this.SelectedHeaders.Add(e.Header);
                    }
                    else
                    {
                        this.SelectedHeaders.Remove(e.Header);
                    }
                }
            }
        }

        /// <summary>
        /// Description mode gives the localized text; any other mode gives the raw Label.
        /// </summary>
        private string GetKeyDescription(Header header, QuantityUnitDisplayMode mode = QuantityUnitDisplayMode.Description)
        {
            return mode == QuantityUnitDisplayMode.Description ? Utils.LocalizeHeader(header) : header.Label;
        }

        private string GetKeyDescription(ValueHeader vHeader)
        {
            return Utils.LocalizeHeader(vHeader.Name, vHeader.Label);
        }

        public static string GetRegisterName(int key, int bitsPerReg, string registerMask)
        {
            // The mask is a format string taking the register index as {0} and the bit within it
            // as {1}; for example key 35 with 16 bits per register gives index 2 and bit 3, so a
            // mask "R{0}.{1}" yields "R2.3".
            return String.Format(registerMask, key / bitsPerReg, key % bitsPerReg);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void Button_Click_CheckAllInGroup(object sender, RoutedEventArgs e)
        {
            // With no group selected the buttons do nothing.
            if (this.SelectedGroup != null)
            {
                this.SelectedGroup.Quantities.ForEach(x => x.State = true);
            }
        }

        private void Button_Click_UncheckAllInGroup(object sender, RoutedEventArgs e)
        {
            if (this.SelectedGroup != null)
            {
                this.SelectedGroup.Quantities.ForEach(x => x.State = false);
            }
        }

        internal void Invalidate()
        {
            if (Mode == PrefixMode.ValueHeader)
            {
                // Marks each item's register for re-reading; in Header mode nothing happens.
                Groups.ForEach(x => x.Quantities.ForEach(y => y.Register.Invalidate()));
            }
        }

        internal void Commit()
        {
            // Pushes each item's bound value to its source, while Update pulls source values back
            // into the items.
            Groups.ForEach(x => x.Quantities.ForEach(y => y.BindingExpression.UpdateSource()));
        }

        internal void Update()
        {
            Groups.ForEach(x => x.Quantities.ForEach(y => y.BindingExpression.UpdateTarget()));
        }

        public System.Windows.Data.BindingExpressionBase bindExpression { get; set; }

        public Object ValueAsObject
        {
            get
            {
                // The control stands for its own value and ignores assignment; its state travels
                // through GetTextValue and SetTextValue.
                return this;
            }
            set { }
        }

        public string GetTextValue()
        {
            // One string per group of 1 for checked and 0 for unchecked, joined by semicolons;
            // groups holding [on, off, on] and [off] give "101;0".
            return String.Join(";", Groups.Select(x => String.Join("", x.Quantities.Select(y => y.State ? "1" : "0"))));
        }

        public void SetTextValue(string value)
        {
            var parts = value.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                // Any character other than '0' checks the item, so "1x0" sets true, true, false,
                // and characters beyond a group's item count are skipped.
                for (int j = 0; j < parts[i].Length; j++)
                {
                    if (Groups[i].Quantities.Count() > j)
                    {
                        // Setting State here raises the state-change handler, so counts and
                        // SelectedHeaders follow.
                        Groups[i].Quantities[j].State = parts[i][j] != '0';
                    }
                }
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

        internal void ChangeQuantityUnitDisplayMode(QuantityUnitDisplayMode displayMode)
        {
            // Renames every item in place; the record header group set up by Initialize is also
            // renamed by this mode.
            Groups.ForEach(x => x.Quantities.ForEach(y => y.Name = GetKeyDescription(y.Header, displayMode)));
        }

        public void Initialize(List<Header> original, Criterion crit, QuantityUnitDisplayMode displayMode)
        {
            switch (crit)
            {
                case Criterion.Unit:
                case Criterion.Demand:
                    // HexValue is compared as a signed number with the parsed constant so the
                    // record header is left out of the unit groups.
                    Groups = original.Select(x => x.QuantityUnit).Distinct().Select(y => new QuantitiesGroup(y, original.Where(z => z.QuantityUnit == y && (long)z.HexValue != Convert.ToInt64(RECORD_VALIDATION_HEADER, 16)).Select(w => new QuantityItem(w, GetKeyDescription(w, displayMode))).ToList(), crit)).ToList();
                    var recValid = original.FirstOrDefault(x => (long)x.HexValue == Convert.ToInt64(RECORD_VALIDATION_HEADER, 16));
                    if (recValid != null)
                    {
                        // The record header is named in Description mode whatever displayMode is
                        // passed.
                        Groups.Add(new QuantitiesGroup(Utils.StringLocalizavel("Label_Marcacoes"), new List<QuantityItem>() { new QuantityItem(recValid, GetKeyDescription(recValid, QuantityUnitDisplayMode.Description)) }, tagquantityunits.ID_QU_NONE, crit));
                    }
                    break;
                case Criterion.Phase:
                    // This path keeps every header, the record header included, grouped by
                    // measured quantity and phase.
                    Groups = original.Select(x => new { Measured = x.QuantityMeasured, x.Phase }).Distinct().Select(y => new QuantitiesGroup(y.Measured, y.Phase, original.Where(z => z.QuantityMeasured == y.Measured && z.Phase == y.Phase).Select(w => new QuantityItem(w, GetKeyDescription(w, displayMode))).ToList())).ToList();
                    break;
                case Criterion.None:
                    var allItems = original.Select(x => new QuantityItem(x, this.GetKeyDescription(x, displayMode))).ToList();
                    this.Groups = new List<QuantitiesGroup> { new QuantitiesGroup(allItems) };
                    break;
            }
            this.TotalQuantities = Groups.Sum(x => x.Quantities.Count);
            this.SelectedQuantities = Groups.Select(x => x.Quantities.Where(y => y.State)).Sum(z => z.Count());
            Groups.ForEach(x => x.Quantities.ForEach(y => y.StateChanged += y_StateChanged));
            Mode = PrefixMode.Header;
            // Starts from the items checked at setup, ordered by Position. Aggregate has no seed,
            // so it needs at least one group.
            this.SelectedHeaders = Utils.ToObservableCollection(Groups.Select(x => x.Quantities.Where(y => y.State)).Aggregate((a, b) => a.Concat(b)).Select(z => z.Header).OrderBy(x => x.Position));
        }
    }
}
