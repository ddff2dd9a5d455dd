/*
 * Wraps an inner ListView named lstCustom in a user control that shows CustomListViewItem objects
 * grouped by their Group text and filtered by a search text. Setting ItemsSource takes the
 * collection's default view, adds the grouping and resets the filter. The Filter setter rebuilds
 * the view's predicate and raises PropertyChanged. Selection members pass straight through to
 * lstCustom, and its SelectionChanged is raised again as this control's own bubbling routed event.
 * Handlers wired from the markup switch between list and details templates, clear the filter and
 * clear the selection, and NoNewLineConverter flattens multi-line text for one-way bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for CustomListView.xaml
    /// </summary>
    public partial class CustomListView : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ShowBarProperty = DependencyProperty.Register("ShowBar", typeof(Visibility), typeof(CustomListView),
                                                                                   new PropertyMetadata(Visibility.Visible, null, null));
        public static readonly DependencyProperty ShowDetailsProperty = DependencyProperty.Register("ShowDetails", typeof(Visibility), typeof(CustomListView),
                                                                                   new PropertyMetadata(Visibility.Visible, null, null));
        /// <summary>
        /// Defaults to true, which matches the group style the constructor adds; the callback runs
        /// only on a change, so the default never adds a second style.
        /// </summary>
        public static readonly DependencyProperty AreElementsGroupedProperty = DependencyProperty.Register("AreElementsGrouped", typeof(bool), typeof(CustomListView),
                                                                                   new PropertyMetadata(true, new PropertyChangedCallback(areElementsGrouped_Changed)));

        /// <summary>
        /// Bubbling routed event that lstCustom_SelectionChanged raises with this control as its
        /// source, so handlers higher in the tree see the control rather than the inner ListView.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
                                                                   "SelectionChanged", RoutingStrategy.Bubble,
                                                                   typeof(SelectionChangedEventHandler), typeof(CustomListView));

        [Obfuscation(Feature = "renaming")]
        public string ButtonBgGradientStart
        {
            get
            {
                // Reads the theme from the application's main window cast to MainWindow, so it
                // needs that window to exist and to be a MainWindow.
                return (System.Windows.Application.Current.MainWindow as MainWindow).Theme.ButtonBgGradientStart;
            }
        }

        /// <summary>
        /// _source is the default collection view of _items; ApplyFilter writes to it, so it must
        /// be set before Filter is assigned.
        /// </summary>
        private ICollectionView _source;
        private ObservableCollection<CustomListViewItem> _items;
        [Obfuscation(Feature = "renaming")]
        public ObservableCollection<CustomListViewItem> ItemsSource
        {
            get { return _items; }
            set
            {
                _items = value;
                // GetDefaultView returns the view WPF shares for this collection, so the grouping
                // and filter set here also apply to other bindings that use the same collection's
                // default view. Clearing first keeps a reused collection from gaining a second
                // Group description.
                _source = CollectionViewSource.GetDefaultView(value);
                _source.GroupDescriptions.Clear();

                _source.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                lstCustom.ItemsSource = _source;

                // Assigned after _source is set because ApplyFilter writes to _source; it also
                // drops any filter left from the previous collection and notifies Filter bindings.
                Filter = string.Empty;
            }
        }

        private string _filter = string.Empty;
        [Obfuscation(Feature = "renaming")]
        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                // The predicate is rebuilt before the field changes, so the view already reflects
                // the new text when PropertyChanged fires.
                ApplyFilter(value);
                this._filter = value;

                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Filter"));
                }
            }
        }

        private void ApplyFilter(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                // A null or empty text removes the predicate, so every item is shown.
                _source.Filter = null;
            }
            else
            {
                // Case-insensitive substring test over four fields, with ToLower applied to both
                // sides; for example the text "MOD" keeps an item whose Header is "Modbus meter".
                // LongDescription falls back to Description when unset, so in that case the
                // Description test is repeated.
                _source.Filter = new Predicate<object>(o =>
                        ((o as CustomListViewItem).Header.ToLower().Contains(text.ToLower()) ||
                         (o as CustomListViewItem).Group.ToLower().Contains(text.ToLower()) ||
                         (o as CustomListViewItem).Description.ToLower().Contains(text.ToLower()) ||
                         (o as CustomListViewItem).LongDescription.ToLower().Contains(text.ToLower())));
            }
        }

        public CustomListView()
        {
            InitializeComponent();

            // Grouping is on from the start, matching the default of true for AreElementsGrouped.
            lstCustom.GroupStyle.Add(this.Resources["CustomListViewGroupStyle"] as GroupStyle);
            lstCustom.SelectionChanged += lstCustom_SelectionChanged;
        }

        public ItemCollection Items
        {
            get { return lstCustom.Items; }
        }

        [Obfuscation(Feature = "renaming")]
        public object SelectedItem
        {
            get { return lstCustom.SelectedItem; }
            set { lstCustom.SelectedItem = value; }
        }

        private void OnPropertyChanged(string p)
        {
            if (PropertyChanged != null)
            {
                // Tells bindings that SelectedItem changed, so properties bound to this
                // pass-through wrapper read lstCustom's selection again.
                this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedItem"));
            }
        }

        [Obfuscation(Feature = "renaming")]
        public System.Collections.IList SelectedItems
        {
            get { return lstCustom.SelectedItems; }
        }

        [Obfuscation(Feature = "renaming")]
        public object SelectedValue
        {
            get { return lstCustom.SelectedValue; }
            set { lstCustom.SelectedValue = value; }
        }

        [Obfuscation(Feature = "renaming")]
        public int SelectedIndex
        {
            get { return lstCustom.SelectedIndex; }
            set { lstCustom.SelectedIndex = value; }
        }

        [Obfuscation(Feature = "renaming")]
        public SelectionMode SelectionMode
        {
            get { return lstCustom.SelectionMode; }
            set { lstCustom.SelectionMode = value; }
        }

        public Visibility ShowBar
        {
            get { return (Visibility)GetValue(ShowBarProperty); }
            set { SetValue(ShowBarProperty, value); }
        }

        public Visibility ShowDetails
        {
            get { return (Visibility)GetValue(ShowDetailsProperty); }
            set { SetValue(ShowDetailsProperty, value); }
        }

        public bool AreElementsGrouped
        {
            get { return (bool)GetValue(AreElementsGroupedProperty); }
            set { SetValue(AreElementsGroupedProperty, value); }
        }

        private static void areElementsGrouped_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomListView c = d as CustomListView;
            // Turning grouping on appends the group style from the resources, and turning it off
            // clears every group style; the Group description on the view is kept in both cases.
            if ((bool)e.NewValue)
            {
                c.lstCustom.GroupStyle.Add(c.Resources["CustomListViewGroupStyle"] as GroupStyle);
            }
            else
            {
                c.lstCustom.GroupStyle.Clear();
            }
        }

        [Obfuscation(Feature = "renaming")]
        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Builds new args that carry the same removed and added items but are tagged with this
        /// control's routed event, then notifies SelectedItem.
        /// </summary>
        void lstCustom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChangedEventArgs newEventArgs = new SelectionChangedEventArgs(SelectionChangedEvent,
                                                                                                     e.RemovedItems,
                                                                                                     e.AddedItems);
            this.RaiseEvent(newEventArgs);

            this.OnPropertyChanged("SelectedItem");
        }

        /// <summary>
        /// Gives callers the inner ListView, for example to reach members this control does not
        /// pass through.
        /// </summary>
        public static explicit operator ListView(CustomListView view)
        {
            return view.lstCustom;
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void btnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            Filter = string.Empty;
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks that no inner element marked handled, such as clicks on empty space, reach
            // here and clear the selection by setting the index to -1.
            if (!e.Handled)
            {
                lstCustom.SelectedIndex = -1;
            }
        }

        private void txtFilter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Skipping auto-repeat means that holding Escape clears the filter once.
                if (!e.IsRepeat)
                {
                    btnClearFilter_Click(sender, e);
                }
            }
        }

        private void btnDetails_Checked(object sender, RoutedEventArgs e)
        {
            lstCustom.ItemTemplate = Resources["CustomListViewItemTemplateDetails"] as DataTemplate;
            lstCustom.ItemsPanel = Resources["ItemsPanelDetails"] as ItemsPanelTemplate;
            // Details mode turns the horizontal scroll bar on; the unchecked handler disables it
            // again before restoring the list template and panel.
            ScrollViewer.SetHorizontalScrollBarVisibility(lstCustom, ScrollBarVisibility.Visible);
        }

        private void btnDetails_Unchecked(object sender, RoutedEventArgs e)
        {
            ScrollViewer.SetHorizontalScrollBarVisibility(lstCustom, ScrollBarVisibility.Disabled);
            lstCustom.ItemTemplate = Resources["CustomListViewItemTemplateList"] as DataTemplate;
            lstCustom.ItemsPanel = Resources["ItemsPanelList"] as ItemsPanelTemplate;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class NoNewLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                // Environment.NewLine is replaced before a bare "\n", so on Windows "a\r\nb"
                // becomes "a    b" with a single run of four spaces, while the reverse order would
                // leave a stray "\r". Values that are not strings pass through unchanged.
                return (value as String).Replace(Environment.NewLine, "    ").Replace("\n", "    ");
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new NotSupportedException();
        }
    }
}
