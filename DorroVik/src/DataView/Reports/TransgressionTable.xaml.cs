/*
 * Builds one page of the transgression table as a WPF grid, where each record becomes a row of
 * four bordered cells added to InfoPanel. The page passed in, minus otherPages, selects the slice
 * of records shown, with 42 records per page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.DataView.Reports
{
    public partial class TransgressionTable : Grid
    {
        private List<(DateTime, float, float, float)> _records;
        private int _currentPage;

        /// <summary>
        /// This fixed page size is used by LoadTable for both the skip and the take.
        /// </summary>
        public static int MaxEventsPerPage { get => 42; }
        public string Footer { get => Utils.StringLocalizavel("REPORT_Disclaimer"); }

         public TransgressionTable(List<(DateTime, float, float, float)> records, int page, int otherPages)
        {
            _records = records;
            // For example, page 3 with otherPages 2 gives table page 1, which shows records 42 to
            // 83, counting from zero.
            _currentPage = page - otherPages;
            InitializeComponent();
            LoadTable();
        }

        private void LoadTable()
        {
            // The last page may hold fewer than 42 rows, and a page past the end adds none.
            foreach(var record in _records.Skip(_currentPage * MaxEventsPerPage).Take(MaxEventsPerPage))
            {
                InfoPanel.Children.Add(CreateRows(record));
            }
        }

        private Grid CreateRows((DateTime, float, float, float) record)
        {
            var grid = new Grid();

            // Only columns 0 to 3 are created, matching the four value cases in GetColumnValue.
            for(int i = 0; i < 4; i++)
            {
                grid.ColumnDefinitions.Add(GetColumnDefinition(i));
                var textBlock = new TextBlock() { VerticalAlignment = VerticalAlignment.Center, Height = 18, Text = GetColumnValue(record, i), Margin = new Thickness(5, 0, 0, 0) };
                // Each cell draws its left and bottom edges, and only the last column (i equal to
                // 3) adds a right edge. Neighbouring cells therefore share a single line.
                var border = new Border() { BorderBrush = Brushes.Black, BorderThickness = new Thickness(1, 0, i >= 3 ? 1 : 0, 1) };
                border.Child = textBlock;
                Grid.SetColumn(border, i);
                grid.Children.Add(border);
            }

            return grid;
        }

        private string GetColumnValue((DateTime, float, float, float) rec, int index)
        {
            switch (index)
            {
                // The columns are timestamp, average, minimum and maximum. Item4 is the average,
                // and Item2 and Item3 are the minimum and maximum, as built by GetInvalidRecords.
                case 0: return $"{rec.Item1:dd/MM/yyyy HH:mm:ss.fff}";
                case 1: return $"{rec.Item4:0.00}";
                case 2: return $"{rec.Item2:0.00}";
                case 3: return $"{rec.Item3:0.00}";
                default: return "";
            }
        }

        private ColumnDefinition GetColumnDefinition(int index)
        {
            switch (index)
            {
                case 0: return new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                case 1: return new ColumnDefinition() { Width = new GridLength(0.9, GridUnitType.Star) };
                case 2: return new ColumnDefinition() { Width = new GridLength(0.9, GridUnitType.Star) };
                case 3: return new ColumnDefinition() { Width = new GridLength(0.9, GridUnitType.Star) };
                case 4: return new ColumnDefinition() { Width = new GridLength(1.2, GridUnitType.Star) };
                default: return null;
            }
        }
    }
}
