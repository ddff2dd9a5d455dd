/*
 * Lets the user build an ordered selection by moving items from a source list, filled from
 * ItemsSource, into a destination list that shows SelectedValues, and reorder them there. Each
 * add, remove or reorder changes the SelectedValues list in place, refreshes the lists, restores a
 * selection, and then raises SelectionChanged and ListModified through OnSelectionChanged. With
 * UniqueOnly set, the source list is rebuilt to hide what is already selected. MaxSelectionCount
 * and the CanMoveNewItems predicate can stop an addition. RefreshLists is the shared step that
 * brings both lists in line with the current state.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace DorroVik.Controls
{
    /// <summary>
    /// Interaction logic for DoubleListSelection.xaml
    /// </summary>
    public partial class DoubleListSelection : UserControl
    {
        /// <summary>
        /// Registered with the non-generic IList type, but the SelectedValues wrapper casts to
        /// IList&lt;object&gt;, so any value assigned must also implement IList&lt;object&gt;.
        /// Assigning a new list fires SelectedValuesChanged, which rebuilds both lists. Changing
        /// the existing list in place does not fire it, so the move methods call the refresh
        /// themselves.
        /// </summary>
        public static readonly DependencyProperty SelectedValuesProperty = DependencyProperty.Register("SelectedValues", typeof(System.Collections.IList), typeof(DoubleListSelection), new PropertyMetadata(null, SelectedValuesChanged));

        private static void SelectedValuesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as DoubleListSelection).RefreshLists();
        }

        public IList<object> SelectedValues
        {
            get
            {
                return (IList<object>)GetValue(SelectedValuesProperty);
            }
            set
            {
                SetValue(SelectedValuesProperty, value);
            }
        }

        /// <summary>
        /// Consulted by AddToList for each candidate item. Null lets every item through; a false
        /// result stops the move silently.
        /// </summary>
        public Func<object, bool> CanMoveNewItems { get; set; }

        public static readonly DependencyProperty UniqueOnlyProperty = DependencyProperty.Register("UniqueOnly", typeof(bool), typeof(DoubleListSelection));

        public bool UniqueOnly
        {
            get
            {
                return (bool)GetValue(UniqueOnlyProperty);
            }
            set
            {
                SetValue(UniqueOnlyProperty, value);
            }
        }

        public static readonly DependencyProperty ShowReorderProperty = DependencyProperty.Register("ShowReorder", typeof(bool), typeof(DoubleListSelection));

        public bool ShowReorder
        {
            get
            {
                return (bool)GetValue(ShowReorderProperty);
            }
            set
            {
                SetValue(ShowReorderProperty, value);
            }
        }

        public static readonly DependencyProperty MaxSelectionCountProperty = DependencyProperty.Register("MaxSelectionCount", typeof(int?), typeof(DoubleListSelection));

        public int? MaxSelectionCount
        {
            get
            {
                return (int?)GetValue(MaxSelectionCountProperty);
            }
            set
            {
                SetValue(MaxSelectionCountProperty, value);
            }
        }

        /// <summary>
        /// A plain field rather than a dependency property. Setting ItemsSource rebuilds both lists
        /// at once.
        /// </summary>
        IEnumerable _source;

        public IEnumerable ItemsSource
        {
            get { return this._source; }
            set
            {
                this._source = value;
                this.RefreshLists();
            }
        }

        public static readonly BooleanToVisibilityConverter cvtBooleanVisibility = new BooleanToVisibilityConverter();

        /// <summary>
        /// Forwards to listSource only; listDestination's DisplayMemberPath is not set here.
        /// </summary>
        public string DisplayMemberPath
        {
            get { return this.listSource.DisplayMemberPath; }
            set { this.listSource.DisplayMemberPath = value; }
        }

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DoubleListSelection));

        public event RoutedEventHandler SelectionChanged
        {
            add { this.AddHandler(SelectionChangedEvent, value); }
            remove { this.RemoveHandler(SelectionChangedEvent, value); }
        }

        public event EventHandler ListModified;

        /// <summary>
        /// Raises the bubbling routed event first, then ListModified. Both fire only after a
        /// successful add, remove or reorder, never when a move is stopped.
        /// </summary>
        internal virtual void OnSelectionChanged()
        {
            this.RaiseEvent(new RoutedEventArgs(SelectionChangedEvent));
            if (ListModified != null)
                ListModified(this, new EventArgs());
        }


        /// <summary>
        /// The properties are set before InitializeComponent, so the SelectedValues assignment runs
        /// RefreshLists while listSource and listDestination are still null. The null checks in
        /// RefreshSource and RefreshDestination let that early call pass, and the final
        /// RefreshLists then runs against the created lists.
        /// </summary>
        public DoubleListSelection()
        {
            this.UniqueOnly = false;
            this.SelectedValues = new List<object>();
            this.ShowReorder = true;

            this.InitializeComponent();

            this.RefreshLists();
        }

        public void Refresh()
        {
            this.RefreshLists();
        }

        /// <summary>
        /// With UniqueOnly, tries to keep the same selection position. Example: index 4 was
        /// selected and only 4 items remain, so index 3 is selected; with no prior selection, index
        /// 0 is selected.
        /// </summary>
        private void RefreshSource()
        {
            if (this.listSource != null)
            {
                if (this.UniqueOnly)
                {
                    int index = this.listSource.SelectedIndex;
                    // Contains uses the items' Equals, so an item equal to a selected one is
                    // hidden even when it is a different instance.
                    this.listSource.ItemsSource = _source.Cast<object>().Where(x => !this.SelectedValues.Contains(x));
                    if (index >= 0)
                    {
                        if (index < this.listSource.Items.Count)
                            this.listSource.SelectedIndex = index;
                        else
                            this.listSource.SelectedIndex = this.listSource.Items.Count - 1;
                    }
                    else
                        this.listSource.SelectedIndex = 0;
                }
                else
                    // Causes the list selection to be reset
                    this.listSource.ItemsSource = _source;
            }
            
        }

        /// <summary>
        /// Reorders call only this, because moving an item within SelectedValues does not change
        /// what the source list should show.
        /// </summary>
        private void RefreshDestination()
        {
            if (this.listDestination != null)
                this.listDestination.Items.Refresh();
        }

        private void RefreshLists()
        {
            this.RefreshSource();
            this.RefreshDestination();
        }

        private void AddToList(object val)
        {
            if (val == null)
                return;

            // A null MaxSelectionCount makes the lifted comparison false, so there is no cap.
            // Example: with a cap of 3, 3 selected returns here and 2 selected continues.
            if (this.SelectedValues.Count >= this.MaxSelectionCount && this.MaxSelectionCount.HasValue)
                return;

            if (this.CanMoveNewItems != null && !this.CanMoveNewItems(val))
                return;

            this.SelectedValues.Add(val);
            // The refresh must come before selecting. With UniqueOnly the item has to leave the
            // source list, and the destination must contain it before SelectedValue can point at
            // it.
            this.RefreshLists();
            this.listDestination.SelectedValue = val;
            this.OnSelectionChanged();
        }

        private void RemoveFromList(object val)
        {
            if (val == null)
                return;

            // The index is captured before removal so the same position, or the new last item, is
            // selected afterward. Example: removing index 2 of 3 leaves 2 items, so index 1 is
            // selected.
            int index = this.listDestination.SelectedIndex;
            this.SelectedValues.Remove(val);
            this.RefreshLists();

            if (index >= 0)
            {
                if (index < this.listDestination.Items.Count)
                    this.listDestination.SelectedIndex = index;
                else
                    this.listDestination.SelectedIndex = this.listDestination.Items.Count - 1;
            }
            else
                this.listDestination.SelectedIndex = 0;

            this.OnSelectionChanged();
        }

        private void MoveUp(object val)
        {
            if (val == null)
                return;

            // Swaps val with its predecessor by removing it and inserting it again. Example: in
            // [A, B, C], moving C gives index 2, then insert at 1, giving [A, C, B]. An index of 0
            // (already first) or -1 (not found) does nothing and raises no event.
            int index = this.SelectedValues.IndexOf(val);
            if (index > 0)
            {
                this.SelectedValues.RemoveAt(index);
                this.SelectedValues.Insert(index - 1, val);
                this.RefreshDestination();
                this.listDestination.SelectedValue = val;
                this.OnSelectionChanged();
            }
        }

        private void MoveDown(object val)
        {
            if (val == null)
                return;

            int index = this.SelectedValues.IndexOf(val);
            // Needs a successor, so the last item or an item not found is left in place. Example:
            // in [A, B, C], moving A gives [B, A, C].
            if (index >= 0 && index+1<this.SelectedValues.Count)
            {
                this.SelectedValues.RemoveAt(index);
                this.SelectedValues.Insert(index + 1, val);
                this.RefreshDestination();
                this.listDestination.SelectedValue = val;
                this.OnSelectionChanged();
            }
        }
        
        #region Events

        /// <summary>
        /// A null SelectedValue, meaning nothing is selected, makes the move methods return early.
        /// </summary>
        private void btnToRight_Click(object sender, RoutedEventArgs e)
        {
            this.AddToList(this.listSource.SelectedValue);
        }

        private void btnToLeft_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveFromList(this.listDestination.SelectedValue);
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            this.MoveUp(this.listDestination.SelectedValue);
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            this.MoveDown(this.listDestination.SelectedValue);
        }

        #endregion

        private void listDestination_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ignore
        }
        private void listSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ignore
        }
    }
}
