/*
 * Wraps a DoubleListSelection whose items are SharkQuantity entries and limits the selection to a
 * fixed byte budget. The constructor hooks the inner control so that each list change republishes
 * BytesAvailable and MaximumRecordSize through PropertyChanged and sets ChangesMade. It also
 * installs an addition check that rejects any item longer than the bytes that remain.
 * BytesAvailable is recomputed from the current selection on each read. A static table of
 * localized interval labels is exposed through DictIntervalShark.
 */
namespace DorroVik.Controls
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using DorroVik.Param.Controls;

    /// <summary>Interaction logic for DoubleListSelectionShark.xaml.</summary>
    public partial class DoubleListSelectionShark : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The byte budget returned by MaximumRecordSize; BytesAvailable subtracts the lengths of
        /// the selected items from it.
        /// </summary>
        private const int LogMaximumSize = 232;

        /// <summary>
        /// Built once and shared by all instances. The keys are localized labels, and each value is
        /// a distinct single bit from 0x01 to 0x40.
        /// </summary>
        private static readonly Dictionary<string, int> _dictInterval = new Dictionary<string, int>
                                                                            {
                                                                                { Utils.StringLocalizavel("MAP_1_Minuto"), 0x01 },
                                                                                { Utils.StringLocalizavel("MAP_3_Minutos"), 0x02 },
                                                                                { Utils.StringLocalizavel("MAP_5_Minutos"), 0x04 },
                                                                                { Utils.StringLocalizavel("MAP7_10_Minutos"), 0x08 },
                                                                                { Utils.StringLocalizavel("MAP_15m"), 0x10 },
                                                                                { Utils.StringLocalizavel("MAP_30_Minutos"), 0x20 },
                                                                                { Utils.StringLocalizavel("MAP_1_Hora"), 0x40 }
                                                                            };

        /// <summary>Initializes a new instance of the <see cref="DoubleListSelectionShark" /> class.</summary>
        public DoubleListSelectionShark()
        {
            this.DoubleListSelection = new DoubleListSelection();
            this.InitializeComponent();

            // Runs after every add, remove or reorder. It refreshes the bound budget values and
            // sets ChangesMade on the instance read from the sender's Tag, so the inner control's
            // Tag must reference a DoubleListSelectionShark.
            this.DoubleListSelection.ListModified += (src, e) =>
                                                        {

                                                            this.UpdateProperties();
                                                            (((DoubleListSelection)src).Tag as DoubleListSelectionShark).ChangesMade = true;
                                                        };
            // Delegate + combines with any predicate already set; when none was set, the result is
            // this check alone. An item passes when its Length fits: with 200 of 232 bytes used,
            // 32 remain, so a 32-byte item is accepted and a 33-byte one is rejected. The item
            // must be a SharkQuantity for the as-cast to give a non-null value.
            this.DoubleListSelection.CanMoveNewItems = this.DoubleListSelection.CanMoveNewItems + (o => this.BytesAvailable >= (o as ParamDoubleListSelectionShark.SharkQuantity).Length);
        }

        /// <summary>Property_that_indicate_if_has_changes</summary>
        /// <value>ChangesMade</value>
        public bool ChangesMade { get; set; }

        /// <summary>Gets the recording intervals.</summary>
        /// <value>DictIntervalShark</value>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Property is bound to XAML and must remain instance member.")]
        [Obfuscation(Feature = "renaming")]
        public Dictionary<string, int> DictIntervalShark
        {
            get
            {
                return _dictInterval;
            }
        }

        /// <summary>Gets bytes available to use in record.</summary>
        /// <value>BytesAvailable</value>
        [Obfuscation(Feature = "renaming")]
        public int BytesAvailable
        {
            get
            {
                // Sums Length over the selection on every read; the hard cast requires every
                // selected item to be a SharkQuantity.
                return this.MaximumRecordSize - this.DoubleListSelection.SelectedValues.Sum(x => ((ParamDoubleListSelectionShark.SharkQuantity)x).Length);
            }
        }

        /// <summary>Gets maximum record size column available.</summary>
        /// <value>MaximumRecordSize</value>
        [Obfuscation(Feature = "renaming")]
        public int MaximumRecordSize { get { return LogMaximumSize; } }

        /// <summary>Update properties.</summary>
        protected void UpdateProperties()
        {
            // Called after list changes so that bindings re-read BytesAvailable. MaximumRecordSize
            // is constant but is notified alongside it.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("BytesAvailable"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("MaximumRecordSize"));
            }
        }

        /// <summary>Property Changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
