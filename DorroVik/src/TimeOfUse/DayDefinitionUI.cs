/*
 * Provides a WPF control for editing one DayDefinition. It shows a top row with either season and
 * daylight-saving selectors or start and end text boxes, a row of day checkboxes, a delete button,
 * and a 24-hour bar where rate ranges are drawn with the mouse. Assigning DayDefinition runs
 * ChangeDayDef. That method gives the bar the definition's Ranges list, binds the other inputs
 * two-way, and syncs the checkboxes. The bar and the checkbox handlers change that same definition
 * in place. IsEditable enables the inputs through one-way bindings.
 */
using Fluent;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using TextBox = System.Windows.Controls.TextBox;

namespace DorroVik.TimeOfUse
{
    /// <summary>
    /// Visual feedback for a day's time of uses definitions.
    /// </summary>
    public class DayDefinitionUI : UserControl
    {
        /// <summary>
        /// The 24-hour bar. It is created in InitializeComponent and receives its range list in
        /// ChangeDayDef.
        /// </summary>
        private DayMinutePicker picker;
        /// <summary>
        /// Created only when InitializeComponent gets no seasons and DisableDates is false;
        /// otherwise it stays null, and ChangeDayDef checks for that.
        /// </summary>
        private TextBox txtStart;
        private TextBox txtEnd; 
        /// <summary>
        /// Created together with daylightSavingSelector, and only when InitializeComponent receives
        /// a season list.
        /// </summary>
        private SeasonSelector seasonSelector;
        private DaylightSavingTimeSelector daylightSavingSelector;

        /// <summary>
        /// Maps each day to its checkbox. CreateCheckBoxCustomDay fills it and ChangeDayDef reads
        /// it to set the check state.
        /// </summary>
        protected Dictionary<ExtendedDayOfWeek, CheckBox> checkBoxDict;

        /// <summary>
        /// Bubbling routed event raised by the delete button, so a container further up the tree
        /// can remove this control.
        /// </summary>
        public event RoutedEventHandler Deleted
        {
            add { this.AddHandler(DeletedEvent, value); }
            remove { this.RemoveHandler(DeletedEvent, value); }
        }

        /// <summary>
        /// Each new value runs ChangeDayDef through DayDefinitionChanged, which rebinds every input
        /// to the new object.
        /// </summary>
        public DayDefinition DayDefinition
        {
            get { return (DayDefinition)GetValue(DayDefinitionProperty); }
            set { SetValue(DayDefinitionProperty, value); }
        }

        /// <summary>
        /// Defaults to false because it is registered without metadata, so every bound input starts
        /// disabled until a caller sets it to true.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }


        /// <summary>
        /// When true, the bar lets left-click edits through even if the main window reports that no
        /// more rates can be added.
        /// </summary>
        public bool HasNoRangeLimitChecking
        {
            get { return (bool)GetValue(HasNoRangeLimitCheckingProperty); }
            set { SetValue(HasNoRangeLimitCheckingProperty, value); }
        }


        private static void DayDefinitionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as DayDefinitionUI).ChangeDayDef();
        }

        /// <summary>
        /// The bar gets this value once in its constructor; this callback forwards any later
        /// change. It does nothing if the bar does not exist yet.
        /// </summary>
        private static void HasNoRangeLimitCheckingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DayDefinitionUI ui = o as DayDefinitionUI;
            if (ui != null && ui.picker != null)
                ui.picker.HasNoRangeLimitChecking = (bool)e.NewValue;
        }
        /// <summary>
        /// Drops any earlier binding, then makes the bar's SelectedRate follow prop on src one way;
        /// that rate is what left clicks paint.
        /// </summary>
        public void BindSelectedRate(DependencyObject src,DependencyProperty prop)
        {
            BindingOperations.ClearBinding(picker, DayMinutePicker.SelectedRateProperty);
            BindingOperations.SetBinding(picker, DayMinutePicker.SelectedRateProperty, new Binding
            {
                Source = src,
                Path = new PropertyPath(prop),
                Mode = BindingMode.OneWay
            });
        }

        /// <summary>
        /// Redraws the bar, then copies season names by position onto the selector's descriptors.
        /// The selector holds clones, so a rename does not reach it otherwise. Seasons past the
        /// descriptor count are skipped. For example, three seasons against two descriptors update
        /// only the first two.
        /// </summary>
        public void RefreshVisual(IEnumerable<Season> seasons = null)
        {
            picker.InvalidateVisual();
            if (seasons != null && seasonSelector != null)
            {
                for (int i = 0; i < seasons.Count(); i++)
                {
                    SeasonDescriptor seasonToUpdate = seasonSelector.Seasons.ElementAtOrDefault(i);
                    if (seasonToUpdate != null)
                    {
                        seasonToUpdate.Name = seasons.ElementAt(i).Name;
                    }    
                }
            }
        }
        /// <summary>
        /// Builds the whole layout and clears checkBoxDict first, so the dictionary must already
        /// exist. With seasons, column 0 holds the season selector, column 1 the day group, column
        /// 2 the daylight-saving selector and column 3 the delete button. The day group then lists
        /// the week days plus two alternative-day boxes. Without seasons and with DisableDates
        /// false, column 0 holds the start and end grid and one Holiday box is added. With
        /// DisableDates true, only the seven week days appear. The bar is created with the current
        /// HasNoRangeLimitChecking value and placed below the top row.
        /// </summary>
        protected void InitializeComponent(bool DisableDates = false,List<SeasonDescriptor> seasons = null)
        {
            checkBoxDict.Clear();
            picker = new DayMinutePicker(HasNoRangeLimitChecking) { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(10) };

            StackPanel StackPanelPrincipal = new StackPanel() { HorizontalAlignment = HorizontalAlignment.Stretch };

            this.BorderBrush = Brushes.LightGray;
            this.BorderThickness = new Thickness(1);
            this.Background = BackgroundBrush;
            this.Margin = new Thickness(2);

            this.Content = StackPanelPrincipal;


            
            Grid gridTopRow = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(10) };
            gridTopRow.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 250 });
            gridTopRow.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridTopRow.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridTopRow.ColumnDefinitions.Add(new ColumnDefinition());

            Grid gridYearRange = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch };
            gridYearRange.RowDefinitions.Add(new RowDefinition());
            gridYearRange.RowDefinitions.Add(new RowDefinition());
            gridYearRange.ColumnDefinitions.Add(new ColumnDefinition());
            gridYearRange.ColumnDefinitions.Add(new ColumnDefinition());



            if (seasons != null)
            {
                seasonSelector = new SeasonSelector(seasons.Select(x => x.Clone() as SeasonDescriptor));
                BindToEditable(seasonSelector, IsEnabledProperty);
                gridTopRow.Children.Add(seasonSelector);

                daylightSavingSelector = new DaylightSavingTimeSelector();
                BindToEditable(daylightSavingSelector, IsEnabledProperty);
                Grid.SetColumn(daylightSavingSelector, 2);
                gridTopRow.Children.Add(daylightSavingSelector);
            }
            else
            {

                if (!DisableDates)
                {

                    TextBlock textBlockStart = new TextBlock()
                    {
                        Text = Utils.StringLocalizavel("HOROSAZONAL_Start"),
                        FontSize = 11,
                        Margin = new Thickness(2)
                    };

                    TextBlock textBlockEnd = new TextBlock()
                    {
                        Text = Utils.StringLocalizavel("HOROSAZONAL_End"),
                        FontSize = 11,
                        Margin = new Thickness(2)
                    };

                    Grid.SetRow(textBlockStart, 0);
                    Grid.SetRow(textBlockEnd, 1);

                    Grid.SetColumn(textBlockStart, 0);
                    Grid.SetColumn(textBlockEnd, 0);

                    txtStart = new TextBox() { Margin = new Thickness(1), FontSize = 11 };
                    txtEnd = new TextBox() { Margin = new Thickness(1), FontSize = 11 };
                    BindToEditable(txtEnd, System.Windows.UIElement.IsEnabledProperty);
                    BindToEditable(txtStart, System.Windows.UIElement.IsEnabledProperty);

                    Grid.SetRow(txtStart, 0);
                    Grid.SetRow(txtEnd, 1);
                    Grid.SetColumn(txtStart, 1);
                    Grid.SetColumn(txtEnd, 1);

                    gridYearRange.Children.Add(textBlockStart);
                    gridYearRange.Children.Add(textBlockEnd);
                    gridYearRange.Children.Add(txtStart);
                    gridYearRange.Children.Add(txtEnd);

                    Grid.SetColumn(gridYearRange, 0);

                    gridTopRow.Children.Add(gridYearRange);
                }
            }

            GroupBox groupBoxDaysOfWeek = new GroupBox()
            {
                Margin = new Thickness(10, 0, 10, 0),
                Header = Utils.StringLocalizavel("EVENT_DiasDaSemana")
            };
            DockPanel panelCheckBoxes = new DockPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3)
            };

            foreach (DayOfWeek dow in System.Enum.GetValues(typeof(DayOfWeek)))
            {
                ExtendedDayOfWeek edow = DayOfWeekExtensions.ToExtendedDOW(dow);
                panelCheckBoxes.Children.Add(CreateCheckBoxCustomDay(CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(dow), CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(dow), edow));
            }
            if (seasons != null)
            {
                panelCheckBoxes.Children.Add(CreateCheckBoxCustomDay(Utils.StringLocalizavel("HOROSAZONAL_DiasAlternativos1_abbr"), Utils.StringLocalizavel("HOROSAZONAL_DiasAlternativos1"), ExtendedDayOfWeek.Holiday));
                panelCheckBoxes.Children.Add(CreateCheckBoxCustomDay(Utils.StringLocalizavel("HOROSAZONAL_DiasAlternativos2_abbr"), Utils.StringLocalizavel("HOROSAZONAL_DiasAlternativos2"), ExtendedDayOfWeek.Holiday2));
            }
            else if (!DisableDates)
            {
                panelCheckBoxes.Children.Add(CreateCheckBoxCustomDay(Utils.StringLocalizavel("HOROSAZONAL_Holiday_abbr"), Utils.StringLocalizavel("HOROSAZONAL_Holiday"), ExtendedDayOfWeek.Holiday));
            }


            groupBoxDaysOfWeek.Content = panelCheckBoxes;

            Grid.SetColumn(groupBoxDaysOfWeek, 1);

            gridTopRow.Children.Add(groupBoxDaysOfWeek);

            BitmapImage deleteImage = new BitmapImage(new Uri(@"..\..\img\Horosazonal\16_delete.png", UriKind.Relative));


            Image deleteImageIcon = new Image()
            {
                Source = deleteImage,
                Height = 16,
                Width = 16
            };

            Fluent.Button delBt = new Fluent.Button() { ToolTip = Utils.StringLocalizavel("TOOLTIP_RemoverFaixa"), Icon = deleteImageIcon, Size = RibbonControlSize.Small, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };

            Grid.SetColumn(delBt, 3);
            delBt.Click += delBt_Click;

            gridTopRow.Children.Add(delBt);

            StackPanelPrincipal.Children.Add(gridTopRow);

            // isto só adiciona os campos, depois  havera que fazer binding
            StackPanelPrincipal.Children.Add(picker);

        }

        /// <summary>
        /// The Tag carries the day so the shared handlers know which entry to change. Handlers are
        /// attached before IsChecked is set to true, so Checked fires at once. If a DayDefinition
        /// is already set, this adds the day to it. A repeated day key replaces the earlier
        /// checkbox in the dictionary.
        /// </summary>
        private CheckBox CreateCheckBoxCustomDay(string contentKey, string toolTipKey, ExtendedDayOfWeek day)
        {
            CheckBox cb = new CheckBox() { Content = contentKey, ToolTip = toolTipKey, Margin = new Thickness(2), Tag = day };
            BindToEditable(cb, IsEnabledProperty);
            cb.Checked += cbDay_Checked;
            cb.Unchecked += dbDay_Unchecked;
            cb.IsChecked = true;
            checkBoxDict[day] = cb;
            return cb;
        }

        /// <summary>
        /// Makes the given property follow IsEditable one way, so every input turns on and off with
        /// that flag.
        /// </summary>
        private void BindToEditable(DependencyObject o, DependencyProperty p)
        {
            BindingOperations.SetBinding(o, p, new Binding
            {
                Source = this,
                Path = new PropertyPath(IsEditableProperty),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        /// <summary>
        /// Raises Deleted from this control so it bubbles up to the parent.
        /// </summary>
        private void delBt_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(DeletedEvent));
        }

        /// <summary>
        /// Ignored while no definition is set; otherwise removes the tagged day.
        /// </summary>
        private void dbDay_Unchecked(object sender, RoutedEventArgs e)
        {
            if (DayDefinition != null)
            {
                ExtendedDayOfWeek day = (ExtendedDayOfWeek)(sender as CheckBox).Tag;
                DayDefinition.DaysOfWeek.Remove(day);
            }
        }

        /// <summary>
        /// The Contains check keeps DaysOfWeek free of duplicates when a box is checked again.
        /// </summary>
        private void cbDay_Checked(object sender, RoutedEventArgs e)
        {
            if (DayDefinition != null)
            {
                ExtendedDayOfWeek day = (ExtendedDayOfWeek)(sender as CheckBox).Tag;
                if (!DayDefinition.DaysOfWeek.Contains(day))
                    DayDefinition.DaysOfWeek.Add(day);
            }
        }

        /// <summary>
        /// The dictionary must exist before InitializeComponent, which clears and fills it.
        /// </summary>
        public DayDefinitionUI()
        {
            checkBoxDict = new Dictionary<ExtendedDayOfWeek, CheckBox>();
            InitializeComponent();
        }

        /// <summary>
        /// Rebinds every input to the current DayDefinition. Only inputs that InitializeComponent
        /// created are bound.
        /// </summary>
        private void ChangeDayDef()
        {
            if (picker != null)
            {
                // The bar keeps the same list object, so its drag edits go straight into the
                // definition. A null definition leaves the bar with nothing to draw.
                picker.DayRanges = DayDefinition?.Ranges;
                picker.InvalidateVisual();
            }

            if (seasonSelector != null)
            {
                // Two-way, so picking seasons writes SeasonMask back through the converter, which
                // is given the season count.
                BindingOperations.SetBinding(seasonSelector, SeasonSelector.SeasonMaskProperty, new Binding
                {
                    Source = DayDefinition,
                    Path = new PropertyPath("SeasonMask"),
                    Mode = BindingMode.TwoWay,
                    Converter = SeasonSelector.cvtSeasonSelectedSeasonMaskConverter,
                    ConverterParameter = DayDefinitionSeasonSelection.Seasons.Count,
                });

                // The season checkboxes can be refreshed only after the list has made its item
                // containers. This subscribes on each call.
                seasonSelector.seasonList.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            }

            if (daylightSavingSelector != null)
            {
                BindingOperations.SetBinding(daylightSavingSelector, DaylightSavingTimeSelector.DaylightSavingOptionProperty, new Binding
                {
                    Source = DayDefinition,
                    Path = new PropertyPath("DaylightOption"),
                    Mode = BindingMode.TwoWay,
                });
            }

            if (txtStart != null)
            {
                // YearStart is shown and parsed through cvtDaysInYearToText in the current
                // culture; edits flow back two-way.
                BindingOperations.SetBinding(txtStart, TextBox.TextProperty, new Binding
                {
                    Source = DayDefinition,
                    Path = new PropertyPath("YearStart"),
                    Mode = BindingMode.TwoWay,
                    Converter = Utils.cvtDaysInYearToText,
                    ConverterCulture = CultureInfo.CurrentCulture
                });
            }
            if (txtEnd != null)
            {
                BindingOperations.SetBinding(txtEnd, TextBox.TextProperty, new Binding
                {
                    Source = DayDefinition,
                    Path = new PropertyPath("YearEnd"),
                    Mode = BindingMode.TwoWay,
                    Converter = Utils.cvtDaysInYearToText,
                    ConverterCulture = CultureInfo.CurrentCulture
                });
            }
            // Setting IsChecked fires the Checked or Unchecked handlers. Since a day is checked
            // only when it is already in DaysOfWeek, those handlers leave the set unchanged. With
            // no definition, every box is cleared and the handlers do nothing.
            foreach (KeyValuePair<ExtendedDayOfWeek, CheckBox> pair in checkBoxDict)
            {
                if (DayDefinition != null && DayDefinition.DaysOfWeek.Contains(pair.Key))
                    pair.Value.IsChecked = true;
                else
                    pair.Value.IsChecked = false;
            }
        }

        /// <summary>
        /// The generator raises this on every status change; only the ContainersGenerated state is
        /// acted on.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if ((sender as ItemContainerGenerator).Status == GeneratorStatus.ContainersGenerated)
            {
                seasonSelector.UpdateCheckBoxes();
            }
        }

        static readonly Color BackgroundColorDark = Colors.WhiteSmoke;
        static readonly Color BackgroundColorLight = Colors.White;
        /// <summary>
        /// Vertical gradient at 90 degrees. The stops lie outside 0 to 1, so the edges fade only
        /// part way toward WhiteSmoke, and the band from 0.1 to 0.9 stays pure white.
        /// </summary>
        static readonly Brush BackgroundBrush =
            new LinearGradientBrush(new GradientStopCollection(new GradientStop[]{
                new GradientStop(BackgroundColorDark, -0.2),
                    new GradientStop(BackgroundColorLight, 0.1),
                    new GradientStop(BackgroundColorLight, 0.9),
                    new GradientStop(BackgroundColorDark, 1.2)
                    }), 90);

        public static readonly DependencyProperty DayDefinitionProperty =
            DependencyProperty.Register("DayDefinition", typeof(DayDefinition), typeof(DayDefinitionUI),
                new PropertyMetadata(null, DayDefinitionChanged));

        /// <summary>
        /// Registered without metadata, so its default is false.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(DayDefinitionUI));

        public static readonly RoutedEvent DeletedEvent =
            EventManager.RegisterRoutedEvent("Deleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DayDefinitionUI));

        public static readonly DependencyProperty HasNoRangeLimitCheckingProperty =
            DependencyProperty.Register("HasNoRangeLimitChecking", typeof(bool), typeof(DayDefinitionUI), new PropertyMetadata(false, HasNoRangeLimitCheckingChanged));

        /// <summary>
        /// A Shape that draws a 24-hour bar with hour ticks, labels and colored rate ranges, plus a
        /// floating label showing the snapped time under the cursor. A left drag paints a range in
        /// SelectedRate and a left double click fills the whole day. A right click removes the
        /// range under the cursor and a right double click clears all ranges. Times snap down to 5
        /// minutes.
        /// </summary>
        private class DayMinutePicker : Shape
        {
            /// <summary>
            /// Rebuilt each time DefiningGeometry is read, so it follows the current size.
            /// </summary>
            private Geometry geometry;
            private const double DefaultHeight = 45;
            private const uint hoursInDay = 24;
            private const uint minutesInHour = 60;
            private const double textSize = 10;
            /// <summary>
            /// 24 × 60 = 1440 minutes. All ratio math along the bar uses this.
            /// </summary>
            private const uint minutesInDay = hoursInDay * minutesInHour;
            private static readonly Pen BorderPen = new Pen(Brushes.Black, 1);
            private static readonly Pen MinuteDivisionPen = new Pen(Brushes.DimGray, 0.2);
            private static readonly Pen HourDivisionPen = new Pen(Brushes.DimGray, 1);
            private static readonly Pen RangeBorderPen = new Pen(Brushes.DimGray, 0.5);
            private static readonly Typeface labelTypeface = new Typeface("Arial");
            
            /// <summary>
            /// The hover label. It is a real visual child so it can be drawn above the bar's top
            /// edge.
            /// </summary>
            private TextBlock textBlock;
            public bool HasNoRangeLimitChecking { get; set; }

            /// <summary>
            /// Formatted time under the cursor; the hover label is bound to it.
            /// </summary>
            public string MomentOver
            {
                get { return (string)GetValue(MomentOverProperty); }
                set { SetValue(MomentOverProperty, value); }
            }
            public Rate SelectedRate
            {
                get { return (Rate)GetValue(SelectedRateProperty); }
                set { SetValue(SelectedRateProperty, value); }
            }
            /// <summary>
            /// The same list object as the definition's Ranges, so every change here edits the
            /// definition.
            /// </summary>
            public List<DayRange> DayRanges
            {
                get { return (List<DayRange>)GetValue(DayRangesProperty); }
                set { SetValue(DayRangesProperty, value); }
            }
      
            /// <summary>
            /// Replaced for each range drawn, so it always matches the last range's color.
            /// </summary>
            Brush OverTextBrush = new SolidColorBrush(Colors.Black) { Opacity = 0.7 };

            public static readonly DependencyProperty MomentOverProperty =
                DependencyProperty.Register("MomentOver", typeof(string), typeof(DayMinutePicker));
            public static readonly DependencyProperty SelectedRateProperty =
                DependencyProperty.Register("SelectedRate", typeof(Rate), typeof(DayMinutePicker));
            public static readonly DependencyProperty DayRangesProperty =
                DependencyProperty.Register("DayRanges", typeof(List<DayRange>), typeof(DayMinutePicker));

            /// <summary>
            /// Backs VisualChildrenCount and GetVisualChild; it holds only the hover label.
            /// </summary>
            List<Visual> VisualChildren;

            /// <summary>
            /// BuildGeometry runs before layout, so it gets Geometry.Empty at first. VisualChildren
            /// must exist before CreateTextBlock adds to it.
            /// </summary>
            public DayMinutePicker(bool hasNoRangeLimitChecking = false)
            {
                Height = DefaultHeight;
                BuildGeometry();
                VisualChildren = new List<Visual>();
                CreateTextBlock();

                EditingRange = null;
                OriginalDayRanges = new List<DayRange>();
                BackupDayRanges = new List<DayRange>();

                HasNoRangeLimitChecking = hasNoRangeLimitChecking;
            }

            /// <summary>
            /// The range being dragged. It is drawn on top but joins DayRanges only on mouse up.
            /// </summary>
            DayRange EditingRange;
            /// <summary>
            /// Time where the drag began; the range always spans from here to the cursor.
            /// </summary>
            TimeSpan anchorSpan;

            /// <summary>
            /// Copy of DayRanges taken at drag start. CheckOverlaps rebuilds from it on every move
            /// so trimming from earlier moves does not pile up.
            /// </summary>
            List<DayRange> OriginalDayRanges;
            /// <summary>
            /// Filled only on a mouse down while it is empty. It is used to find the
            /// DayDefinitionType already paired with a rate.
            /// </summary>
            List<DayRange> BackupDayRanges;


            /// <summary>
            /// Resets DayRanges to the snapshot. A zero-length edit leaves the snapshot as it is.
            /// Otherwise it passes the snapshot, the edited range and the live list to
            /// DayDefinition.SolveOverlaps.
            /// </summary>
            private void CheckOverlaps()
            {
                if (EditingRange == null)
                    return;

                DayRanges.Clear();


                DayRanges.AddRange(OriginalDayRanges);

                if ((EditingRange.Stop - EditingRange.Start).TotalMinutes == 0)
                    return;

                DayDefinition.SolveOverlaps(OriginalDayRanges, EditingRange, DayRanges);
            }

            /// <summary>
            /// Registers the label as a visual child so it is drawn, and binds its text one way to
            /// MomentOver.
            /// </summary>
            private void CreateTextBlock()
            {
                textBlock = new TextBlock();

                AddVisualChild(textBlock);
                VisualChildren.Add(textBlock);

                textBlock.SetBinding(TextBlock.TextProperty, new Binding
                {
                    Source = this,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath(MomentOverProperty)
                });

            }

            protected override int VisualChildrenCount
            {
                get { return VisualChildren.Count; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return VisualChildren[index];
            }

            /// <summary>
            /// Keeps textSize (10) below the rectangle for hour labels. A 480×45 bar gives a 480×35
            /// rectangle. It stays Empty until the control has a size.
            /// </summary>
            private void BuildGeometry()
            {
                if (ActualHeight > 0 && ActualWidth > 0)
                    geometry = new RectangleGeometry(new Rect(new Size(
                        ActualWidth, ActualHeight - textSize)));
                else
                    geometry = Geometry.Empty;
            }

            protected override Geometry DefiningGeometry
            {
                get { BuildGeometry(); return geometry; }
            }

            /// <summary>
            /// Asks for the last actual size, clipped to the constraint. The label is measured
            /// without limit so its DesiredSize is ready for ArrangeTextBlock.
            /// </summary>
            protected override Size MeasureOverride(Size constraint)
            {
                Size size = new Size(ActualWidth, ActualHeight);
                if (size.Width > constraint.Width)
                    size.Width = constraint.Width;
                if (size.Height > constraint.Height)
                    size.Height = constraint.Height;

                textBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                return size;
            }

            /// <summary>
            /// Centers the label on the cursor and puts it just above the top edge. A 30×14 label
            /// with the cursor at x=100 lands at (85, -14).
            /// </summary>
            private void ArrangeTextBlock()
            {
                Point point = new Point(pointOver, 0);
                point.Offset(-textBlock.DesiredSize.Width / 2.0, -1.0 * textBlock.DesiredSize.Height);

                textBlock.Arrange(new Rect(point, textBlock.DesiredSize));
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                ArrangeTextBlock();
                return base.ArrangeOverride(finalSize);
            }

            /// <summary>
            /// Paint order is white fill, hour lines, stored ranges, the range being dragged, then
            /// the border on top. The border also closes the right edge, since no line is drawn for
            /// hour 24.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                // For example, 480 px wide gives 20 px per hour, so hour 6 sits at x=120.
                double widthPerHour = ActualWidth / hoursInDay;

                drawingContext.DrawGeometry(Brushes.White, null, geometry);

                double height = geometry.Bounds.Bottom;

                Point start, end;

                start = new Point(0, 0);
                end = new Point(0, height);
                for (uint hour = 0; hour < hoursInDay; hour++)
                {
                    drawingContext.DrawLine(HourDivisionPen, start, end);

                    FormattedText text = new FormattedText(hour.ToString(), CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight, labelTypeface, textSize, Brushes.Black);

                    // Labels are centered under each line, in the strip below the rectangle.
                    drawingContext.DrawText(text, Point.Add(end, new Vector(-text.Width / 2.0, 0)));

                    start.X += widthPerHour;
                    end.X += widthPerHour;
                }

                if (DayRanges != null)
                {
                    foreach (DayRange r in DayRanges)
                    {
                        DrawRange(r, drawingContext, height);
                    }

                    if (EditingRange != null)
                    {
                        DrawRange(EditingRange, drawingContext, height);
                    }
                }

                drawingContext.DrawGeometry(Brushes.Transparent, BorderPen,
                    geometry);
            }

            /// <summary>
            /// Weighted brightness with factors 0.299, 0.587 and 0.114; below 40 the text turns
            /// white. Pure blue gives 29.07, so white text; pure red gives 76.2, so black text.
            /// </summary>
            private Brush GetTextBrush(Color ActualColor)
            {

                int tresh = 40;

                double r = ActualColor.R * 0.299;
                double g = ActualColor.G * 0.587;
                double b = ActualColor.B * 0.114;
                double result = r + g + b;

                if (result < tresh)
                {
                    return new SolidColorBrush(Colors.White) { Opacity = 0.7 };
                }
                else
                {
                    return new SolidColorBrush(Colors.Black) { Opacity = 0.7 };
                }

            }

            /// <summary>
            /// Converts start and stop into x positions. The start and stop text is drawn only for
            /// non-empty ranges and only when it fits inside the box.
            /// </summary>
            private void DrawRange(DayRange r, DrawingContext drawingContext, double Height)
            {
                OverTextBrush = GetTextBrush(r.Rate.Color);

                // For example, 06:00 is 360/1440 = 0.25, so at a width of 480 it starts at 120 px.
                double start = GetRatioFromTimeSpan(r.Start) * ActualWidth;
                double stop = GetRatioFromTimeSpan(r.Stop) * ActualWidth;

                Rect rec = new Rect(start, 0, stop - start, Height);

                drawingContext.DrawRectangle(new SolidColorBrush(r.Rate.Color), RangeBorderPen, rec);

                Point Offset = rec.Location;

                Offset.Offset(3, 3);

                if (r.Start != r.Stop)
                {
                    FormattedText text = new FormattedText(string.Format("{0}\n{1}", FormattedTimeSpan(r.Start), FormattedTimeSpan(r.Stop)),
                        CultureInfo.InvariantCulture, FlowDirection.LeftToRight, labelTypeface, textSize, OverTextBrush);

                    if (text.WidthIncludingTrailingWhitespace <= rec.Width)
                        drawingContext.DrawText(text, Offset);
                }
            }

            protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
            {
                textBlock.Visibility = Visibility.Visible;

            }

            protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
            {
                textBlock.Visibility = Visibility.Hidden;
            }

            /// <summary>
            /// Times are taken from the click's x position and snapped down to 5 minutes. Every
            /// branch ends with a redraw.
            /// </summary>
            protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
            {
                base.OnMouseDown(e);
                if (DayRanges != null)
                {
                    if (!BackupDayRanges.Any())
                    {
                        BackupDayRanges.AddRange(DayRanges);
                    }
                    TimeSpan clickedTime = GetTimeSpanFromRatio(e.GetPosition(this).X / ActualWidth);
                    if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                    {
                        // When the main window reports no room for more rates, all left-click
                        // edits are refused with a warning unless the limit check is off. Right
                        // clicks are not affected.
                        if (!(System.Windows.Application.Current.MainWindow as MainWindow).CanAddMoreRates && !HasNoRangeLimitChecking)
                        {
                            StatusHandler.Default.Status = new WarningStatus() { Title = (LocalizedString)"HOROSAZONAL_NoMoreRanges", Description = (LocalizedString)"HOROSAZONAL_NoMoreRanges" };
                        }
                        else if (e.ClickCount == 1)
                        {
                            if (SelectedRate != null)
                            {
                                // The snapshot is taken before capture. Capture makes moves and
                                // the release arrive even outside the bar.
                                OriginalDayRanges.Clear();
                                OriginalDayRanges.AddRange(DayRanges);
                                this.CaptureMouse();

                                // Starts as a zero-length range at the click, so nothing is
                                // committed until the mouse moves.
                                EditingRange = new DayRange() { Rate = SelectedRate, Start = clickedTime, Stop = clickedTime };

                                // Reuses the DayDefinitionType of the first stored range whose
                                // rate matches on ID, Color and Name, and falls back to byCRP.
                                EditingRange.DayDefinitionType = (BackupDayRanges.FirstOrDefault(x => x.Rate.ID == SelectedRate.ID && x.Rate.Color == SelectedRate.Color && x.Rate.Name == SelectedRate.Name)?.DayDefinitionType ?? DayDefinitionType.byCRP);

                                anchorSpan = clickedTime;

                                CheckOverlaps();
                            }
                        }
                        else if (e.ClickCount == 2)
                        {
                            if (SelectedRate != null)
                            {
                                // The first click of a double click already started and released a
                                // zero-length drag, which was not kept. This branch then replaces
                                // every range with one full-day range.
                                var dayDefinitionType = BackupDayRanges.FirstOrDefault(x => x.Rate.ID == SelectedRate.ID && x.Rate.Color == SelectedRate.Color && x.Rate.Name == SelectedRate.Name)?.DayDefinitionType;

                                DayRanges.Clear();

                                // Ratio 0 gives 00:00 and ratio 1 gives 1440 minutes, which is a
                                // full day.
                                DayRange newRange = new DayRange() { Rate = SelectedRate, Start = GetTimeSpanFromRatio(0), Stop = GetTimeSpanFromRatio(1) };

                                newRange.DayDefinitionType = (dayDefinitionType ?? DayDefinitionType.byCRP);

                                DayRanges.Add(newRange);
                            }
                        }
                    }
                    else if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
                    {
                        if (e.ClickCount == 1)
                        {
                            // Only a range that strictly contains the click matches. Clicking
                            // exactly on a boundary, such as 06:00 on a 06:00–08:00 range, removes
                            // nothing.
                            DayRange rem = GetRangeInTimeSpan(clickedTime);
                            if (rem != null)
                                DayRanges.Remove(rem);
                        }
                        else if (e.ClickCount == 2)
                        {
                            DayRanges.Clear();
                        }
                    }
                    InvalidateVisual();
                }
            }

            /// <summary>
            /// Bounds are exclusive; when ranges overlap, the first match in list order is
            /// returned.
            /// </summary>
            private DayRange GetRangeInTimeSpan(TimeSpan ts)
            {
                return DayRanges.Where(o => o.Start < ts && o.Stop > ts).FirstOrDefault();
            }


            /// <summary>
            /// Commits the dragged range unless it has zero length, then ends the drag.
            /// </summary>
            protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
            {
                base.OnMouseUp(e);
                ReleaseMouseCapture();
                if (EditingRange != null)
                {
                    if ((EditingRange.Stop - EditingRange.Start).TotalMinutes != 0)
                        DayRanges.Add(EditingRange);
                    EditingRange = null;
                }
                InvalidateVisual();

            }

            /// <summary>
            /// Last cursor x, held within 0 to ActualWidth; the label is placed from it.
            /// </summary>
            private Double pointOver;

            /// <summary>
            /// Moves the hover label and updates its time. During a drag the range runs from the
            /// anchor to the cursor in either direction: anchor 10:00, cursor 08:30 gives
            /// 08:30–10:00. Overlaps are then recomputed.
            /// </summary>
            protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
            {
                base.OnMouseMove(e);

                pointOver = e.GetPosition(this).X;

                if (pointOver > ActualWidth)
                    pointOver = ActualWidth;
                else if (pointOver < 0)
                    pointOver = 0;

                double ratio = pointOver / ActualWidth;

                ArrangeTextBlock();

                MomentOver = FormattedTimeSpan(GetTimeSpanFromRatio(ratio));

                if (EditingRange != null)
                {
                    TimeSpan ts = GetTimeSpanFromRatio(ratio);
                    if (ts <= anchorSpan)
                    {
                        EditingRange.Start = ts;
                        EditingRange.Stop = anchorSpan;
                    }
                    else
                    {
                        EditingRange.Stop = ts;
                        EditingRange.Start = anchorSpan;
                    }
                    CheckOverlaps();
                    InvalidateVisual();
                }
            }

            /// <summary>
            /// Rounds down to minuteStep. Ratio 0.3 gives 432 minutes, minus 432 % 5 = 2, so 430
            /// minutes, which is 07:10.
            /// </summary>
            private TimeSpan GetTimeSpanFromRatio(double ratio, int minuteStep = 5)
            {
                return new TimeSpan((((int)(ratio * minutesInDay)) - ((int)(ratio * minutesInDay)) % minuteStep) * TimeSpan.TicksPerMinute);
            }

            private double GetRatioFromTimeSpan(TimeSpan ts)
            {
                return ts.TotalMinutes / minutesInDay;
            }

            /// <summary>
            /// hh shows only the hours part, so the full-day stop of 24 hours is shown as 00:00.
            /// </summary>
            private string FormattedTimeSpan(TimeSpan input)
            {
                return input.ToString("hh\\:mm", CultureInfo.CurrentCulture);
            }
        }

    }


}
