/*
 * Builds one page of an event table from a list of disturbances. The page number, minus the pages
 * that come before the table, selects a slice of at most MaxEventsPerPage events. Each event
 * becomes a row grid of nine bordered cells: index, date, time, amplitude, duration, type code,
 * phase and sensitivity region as read-only text, then an editable comments box. A localized
 * legend line follows the rows. The public width fields are applied to both the InfoGrid header
 * columns and every row, so the columns line up. Both constructors set their state and call
 * InitializeComponent before LoadTable, which uses InfoGrid and InfoPanel.
 */
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.DataView.Reports
{
    public partial class DisturbancesAggregatedEvents : Grid
    {
        private List<ANEELDisturbance> _disturbances;

        public static int MaxEventsPerPage { get { return 42; } }

        public string Footer
        {
            get
            {
                return Utils.StringLocalizavel("REPORT_Disclaimer");
            }
        }

        /// <summary>
        /// Set only by the four-argument constructor and not read anywhere in this class.
        /// </summary>
        private ANEELDisturbancesReportLogic Logic { get; set; }

        private int _currentPage;
        private VerticalAlignment _alignment = VerticalAlignment.Center;
        /// <summary>
        /// Star widths split the available width in proportion. The nine shares add up to 4.4, so
        /// the comments column gets 1.3/4.4, about 30%. GridLength is a value type, so changing a
        /// field after construction does not resize columns that were already built.
        /// </summary>
        public GridLength IndexColumnWidth = new GridLength(0.3f, GridUnitType.Star);
        public GridLength DateColumnWidth = new GridLength(0.5, GridUnitType.Star);
        public GridLength TimeColumnWidth = new GridLength(0.5, GridUnitType.Star);
        public GridLength AmplitudeColumnWidth = new GridLength(0.4f, GridUnitType.Star);
        public GridLength DurationColumnWidth = new GridLength(0.4f, GridUnitType.Star);
        public GridLength TypeColumnWidth = new GridLength(0.3f, GridUnitType.Star);
        public GridLength PhaseColumnWidth = new GridLength(0.3f, GridUnitType.Star);
        public GridLength SensitivityRegionColumnWidth = new GridLength(0.4f, GridUnitType.Star);
        public GridLength CommentsColumnWidth = new GridLength(1.3f, GridUnitType.Star);

        public DisturbancesAggregatedEvents(List<ANEELDisturbance> disturbances, int page, int otherPages, ANEELDisturbancesReportLogic logic)
        {
            _disturbances = disturbances;
            // With page 5 and 3 preceding pages, _currentPage is 2. That page shows events 84 to
            // 125 (zero-based), numbered 85 to 126.
            _currentPage = page - otherPages;
            Logic = logic;

            InitializeComponent();
            LoadTable();
        }

        public DisturbancesAggregatedEvents(List<ANEELDisturbance> disturbances, int page, int otherPages)
        {
            _disturbances = disturbances;
            _currentPage = page - otherPages;

            InitializeComponent();
            LoadTable();
        }

        private void LoadTable()
        {
            InitializeHeaderColumnsDefinitions();
            // The running index starts at the page offset so that numbering continues across pages
            // instead of restarting at 1.
            int rowIndex = _currentPage * MaxEventsPerPage;
            foreach (ANEELDisturbance dist in _disturbances.Skip(_currentPage * MaxEventsPerPage).Take(MaxEventsPerPage))
            {
                InfoPanel.Children.Add(CreateDisturbanceRow(dist, rowIndex++));
            }

            // The legend is added after the rows even when the slice is empty.
            var legend = new TextBlock
            {
                Text = Utils.StringLocalizavel("WARNING_EventsDurationSensitivityRegions"),
                VerticalAlignment = VerticalAlignment.Center,
                Height = 20,
                Margin = new Thickness(0, 5, 0, 0)
            };

            InfoPanel.Children.Add(legend);
        }

        private Grid CreateDisturbanceRow(ANEELDisturbance dist, int rowIndex)
        {
            var row = new Grid();
            var marginTextBlock = new Thickness(5, 0, 0, 0);
            // Columns before startIndex get computed text. Column 8 gets an empty, wrapping,
            // multi-line TextBox for hand-written comments.
            var startIndex = 8;
            for (int i = 0; i < 9; i++)
            {
                row.ColumnDefinitions.Add(GetColumnDefinition(i));

                var innerElement = i >= startIndex ? new TextBox()
                {
                    Height = double.NaN,
                    TextWrapping = TextWrapping.Wrap,
                    AcceptsReturn = true
                } as FrameworkElement
                    : new TextBlock()
                    {
                        VerticalAlignment = _alignment,
                        Height = double.NaN,
                        Text = GetDisturbanceColumn(dist, i, rowIndex),
                        Margin = marginTextBlock,
                    };

                var element = innerElement as UIElement;
                var border = new Border()
                {
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1, 0, i >= startIndex ? 1 : 0, 1),
                    Child = element,
                };

                Grid.SetColumn(border, i);
                row.Children.Add(border);
            }

            return row;
        }

        private string GetDisturbanceColumn(ANEELDisturbance dist, int colIndex, int rowIndex)
        {
            switch (colIndex)
            {
                case 0:
                    // Displays a 1-based number: a rowIndex of 84 shows as 85.
                    return string.Format("{0}", rowIndex + 1);
                case 1:
                    // In a custom format the '/' is replaced by the current culture's date
                    // separator.
                    return string.Format("{0:dd/MM/yyyy}", dist.Start);
                case 2:
                    return string.Format("{0:HH:mm:ss.fff}", dist.Start);
                case 3:
                    // A missing or NaN level shows as "---". Otherwise N2 rounds to two decimals,
                    // so 0.8734 shows as 0.87.
                    if (dist.QuantityLevelPU == null)
                        return "---";
                    if (float.IsNaN((float)dist.QuantityLevelPU))
                        return "---";
                    return string.Format("{0:N2}", dist.QuantityLevelPU);
                case 4:
                    // The colons and dot are escaped because TimeSpan custom formats need literal
                    // separators quoted. A 1.5-second duration shows as 00:00:01.500.
                    return string.Format("{0:hh\\:mm\\:ss\\.fff}", dist.Duration);
                case 5:
                    return GetEventType(dist.Type, dist.EventType);
                case 6:
                    return string.Format("{0}", dist.Phase);
                case 7:
                    return GetEventImpactRegion(dist) ?? "";
                default:
                    return "";
            }
        }

        private string GetEventImpactRegion(ANEELDisturbance dist)
        {
            // An event with no sensitivity region is marked "*". Any other region shows its enum
            // name.
            if (dist.SensitivityRegion == ANEELSensitivityRegion.None)
                return "*";
            return dist.SensitivityRegion.ToString();
        }

        /// <summary>
        /// The header columns are replaced by index, so InfoGrid must already define at least nine
        /// columns or the indexer throws.
        /// </summary>
        private void InitializeHeaderColumnsDefinitions()
        {
            InfoGrid.ColumnDefinitions[0] = new ColumnDefinition { Width = IndexColumnWidth };
            InfoGrid.ColumnDefinitions[1] = new ColumnDefinition { Width = DateColumnWidth };
            InfoGrid.ColumnDefinitions[2] = new ColumnDefinition { Width = TimeColumnWidth };
            InfoGrid.ColumnDefinitions[3] = new ColumnDefinition { Width = AmplitudeColumnWidth };
            InfoGrid.ColumnDefinitions[4] = new ColumnDefinition { Width = DurationColumnWidth };
            InfoGrid.ColumnDefinitions[5] = new ColumnDefinition { Width = TypeColumnWidth };
            InfoGrid.ColumnDefinitions[6] = new ColumnDefinition { Width = PhaseColumnWidth };
            InfoGrid.ColumnDefinitions[7] = new ColumnDefinition { Width = SensitivityRegionColumnWidth };
            InfoGrid.ColumnDefinitions[8] = new ColumnDefinition { Width = CommentsColumnWidth };
        }

        /// <summary>
        /// Returns null for an index outside 0 to 8, but CreateDisturbanceRow only asks for 0 to 8.
        /// </summary>
        private ColumnDefinition GetColumnDefinition(int index)
        {
            switch (index)
            {
                case 0:
                    return new ColumnDefinition { Width = IndexColumnWidth };
                case 1:
                    return new ColumnDefinition { Width = DateColumnWidth };
                case 2:
                    return new ColumnDefinition { Width = TimeColumnWidth };
                case 3:
                    return new ColumnDefinition { Width = AmplitudeColumnWidth };
                case 4:
                    return new ColumnDefinition { Width = DurationColumnWidth };
                case 5:
                    return new ColumnDefinition { Width = TypeColumnWidth };
                case 6:
                    return new ColumnDefinition { Width = PhaseColumnWidth };
                case 7:
                    return new ColumnDefinition { Width = SensitivityRegionColumnWidth };
                case 8:
                    return new ColumnDefinition { Width = CommentsColumnWidth };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Joins up to three letters: I, A or E for interruption, sag or swell; M or T for
        /// momentary or temporary; then a fixed T. A momentary sag gives "AMT", and an event of
        /// type None that is temporary gives "TT". A null type gives an empty string whatever the
        /// duration type is.
        /// </summary>
        private string GetEventType(DisturbiosPQ600? eventType, ANEELDisturbanceEventType durationType)
        {
            if (eventType == null)
                return "";

            string firstLetter = "";
            string secondLetter = "";
            switch (eventType)
            {
                case DisturbiosPQ600.Interruption:
                    firstLetter = "I";
                    break;
                case DisturbiosPQ600.Sag:
                    firstLetter = "A";
                    break;
                case DisturbiosPQ600.Swell:
                    firstLetter = "E";
                    break;
                case DisturbiosPQ600.None:
                    break;
                default:
                    break;
            }
            switch (durationType)
            {
                case ANEELDisturbanceEventType.Momentary:
                    secondLetter = "M";
                    break;
                case ANEELDisturbanceEventType.Temporary:
                    secondLetter = "T";
                    break;
                default:
                    break;
            }
            var typeLetter = "T";
            return firstLetter + secondLetter + typeLetter;
        }
    }
}
