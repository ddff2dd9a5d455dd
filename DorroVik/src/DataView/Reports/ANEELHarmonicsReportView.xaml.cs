/*
 * Builds a harmonics report page as a WPF Grid from a SuperBlob. The SuperBlob constructor wraps
 * the blob in an ANEELHarmonicsReportLogic, loads the XAML, and then fills the named elements in a
 * fixed order. The header fields (area, equipment, period, log interval, record count, voltage
 * range) are read straight from the logic and its data source. The two 5x5 tables, average/maximum
 * and the DTT95% values with their limits, are built in code, and each cell asks a Write* helper
 * for a formatted string. Missing, NaN or unreadable values become "---", and the line chart and
 * the optional K-factor block are added last.
 */
using Fluent;
using Microsoft.Practices.EnterpriseLibrary.Common;
using DorroVik.Data;
using DorroVik.Properties;
using PowerReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for ANEELHarmonicsReportView.xaml
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public partial class ANEELHarmonicsReportView : System.Windows.Controls.Grid, IReportWithComments
    {
        /// <summary>
        /// Holds the data source, settings and computed statistics that every property and
        /// Write/Draw helper reads, so it has to be set before any of them runs; only the SuperBlob
        /// constructor sets it.
        /// </summary>
        ANEELHarmonicsReportLogic _logic;
        /// <summary>
        /// Created in the SuperBlob constructor right before DrawChart, which adds it to chartHere.
        /// </summary>
        private ANEELHarmonicsLineChartView _thdChart;

        #region Properties

        public string AreaName { get { return _logic.DataSource.AreaName; } }
        private string EquipName
        {
            get
            {
                // With no equipment entry a fixed Portuguese placeholder is returned, so the
                // equipment line still has text.
                if (_logic.DataSource.EquipmentDescription.Equipamento == null)
                {
                    return "Dados não disponíveis";
                }
                return _logic.DataSource.EquipmentDescription.Equipamento.Name;
            }
        }
        private string Model
        {
            get
            {
                // With no model a single space is returned, so the equipment line reads name,
                // three spaces, serial.
                if (_logic.DataSource.EquipmentDescription.Modelo == null)
                {
                    return " ";
                }

                return _logic.DataSource.EquipmentDescription.Modelo.Name;
            }
        }
        private string Serial
        {
            get
            {
                // Prefers the extended serial number and falls back to the plain SerialNumber only
                // when the extended one is null.
                if (_logic.DataSource.ExtendedSerialNumber == null)
                {
                    return _logic.DataSource.SerialNumber.ToString();
                }
                return _logic.DataSource.ExtendedSerialNumber.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Reduces a duration in seconds to one whole unit, using integer division after the cast
        /// to int. 90 s gives 1 minute and 7200 s gives 2 hours. Exactly 3600 s stays at 60 minutes
        /// and exactly 60 s stays at 60 seconds, because each step needs a quotient strictly above
        /// 1. 45.5 s prints as 45.5 seconds through the "0.##" format.
        /// </summary>
        private string AdjustTime(float seconds)
        {
            if (seconds / 60 > 1) // minuto
            {
                int tmp = (int)seconds / 60;
                if (tmp / 60 > 1) // hora
                {
                    int tmp2 = tmp / 60;
                    return string.Format("{0} {1}", tmp2, Utils.StringLocalizavel("REPORT_Horas"));
                }
                return string.Format("{0} {1}", tmp, Utils.StringLocalizavel("REPORT_Minutos"));
            }
            else if (seconds == 1)
            {
                // Exactly one second uses a fixed singular word instead of the localized plural.
                return string.Format("{0} segundo", seconds.ToString("0.##"));
            }
            return string.Format("{0} {1}", seconds.ToString("0.##"), Utils.StringLocalizavel("REPORT_Segundos"));
        }

        private void WriteNominalVoltage()
        {
            String limitText = "Os limites dos indicadores são definidos pelo PRODIST para a seguinte faixa: ";
            // Appends the localized text for the configured voltage range to the fixed prefix; a
            // NominalVoltage outside these three cases leaves just the prefix.
            switch (_logic.ReportSettings.NominalVoltage)
            {
                case VoltageReference.LowVoltage:
                    limitText += Utils.StringLocalizavel("PREF_VoltageRangeLVNew");
                    break;
                case VoltageReference.MediumVoltage:
                    limitText += Utils.StringLocalizavel("PREF_VoltageRangeMVNew");
                    break;
                case VoltageReference.HighVoltage:
                    limitText += Utils.StringLocalizavel("PREF_VoltageRangeHVNew");
                    break;
            }
            txtLimitRange.Text = limitText;
            // For data imported from XML the nominal voltage shows "---" and GetUdin is not
            // called.
            txtNominalVoltage.Text = _logic.DataSource.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT ? "---" : _logic.GetUdin().ToString();
        }

        private void WriteHarmonicMinMax()
        {
            try
            {
                // Looks up the product area header whose HexValue equals this constant. If none
                // matches, FirstOrDefault yields null, reading Data throws, and the catch leaves
                // the field empty.
                txtHarmMax.Text = _logic.DataSource.ProductAreaHeaders.FirstOrDefault(x => x.Header.HexValue == 9223372047592325279UL).Data.ToString();
            }
            catch
            {
                txtHarmMax.Text = "";
            }
        }

        private void WriteBlobInformation()
        {
            txtAreaName.Text = AreaName;
            // Joins equipment name, model and serial with single spaces; each part has its own
            // fallback when data is missing.
            txtNumSerie.Text = EquipName + " " + Model + " " + Serial;
            txtIntRegistros.Text = string.Format("{0}", _logic.DataSource.GetCurrentObservation().LogInterval);
            // Reads as start date, the localized preposition, end date.
            txtPeriodDate.Text = string.Format("{0} {1} {2}", _logic.GetStartDate(), Utils.StringLocalizavel("Faltas_PreposicaoAte"), _logic.GetEndDate());
            txtTotalRecords.Text = string.Format("{0}", _logic.GetTotalRecords());
        }

        private void WritePhaseNames()
        {

        }

        /// <summary>
        /// Builds a 5x5 grid in code and adds it to gridAvgMax. Row 0 holds the phase headers in
        /// columns 2-4, column 0 holds the DTT row labels, column 1 labels each cell pair as
        /// average over maximum, and columns 2-4 of rows 1-4 hold the values. Cell (0,1) matches no
        /// branch and the (0,0) label is never attached, so the top-left corner stays blank.
        /// </summary>
        private void DrawAvgTable()
        {
            Grid gridTableMax = new Grid();
            gridTableMax.Name = "gridTableMax";

            for (int row = 0; row < 5; row++)
            {
                RowDefinition rowDef = new RowDefinition();
                gridTableMax.RowDefinitions.Add(rowDef);

                for (int col = 0; col < 5; col++)
                {
                    if (row == 0)
                    {
                        ColumnDefinition colDef = new ColumnDefinition();
                        // Columns are defined only while filling row 0. Columns 0 and 1 get 1* and
                        // the phase columns 0.5*, so each label column is twice as wide as a phase
                        // column.
                        colDef.Width = col > 1 ? new GridLength(.5, GridUnitType.Star) : new GridLength(1, GridUnitType.Star);
                        gridTableMax.ColumnDefinitions.Add(colDef);
                    }

                    // Each value cell stacks two lines, average on top and maximum below. In
                    // column 1 these are the fixed words, and in columns 2-4 they are the
                    // formatted numbers for that row and phase.
                    if ((col > 0 && row > 0)) { //Read values
                        Grid textGrid = new Grid();
                        textGrid.RowDefinitions.Add(new RowDefinition());
                        textGrid.RowDefinitions.Add(new RowDefinition());
                        textGrid.Name = "avgMax_" + row.ToString() + "_" + col.ToString();

                        TextBlock averageText = new TextBlock();
                        averageText.Text = col == 1 ? "Média" : WriteAverage(row, col);
                        averageText.HorizontalAlignment = HorizontalAlignment.Center;
                        textGrid.Children.Add(averageText);
                        Grid.SetRow(averageText, 0);

                        TextBlock maxText = new TextBlock();
                        maxText.Text = col == 1 ? "Máximo" : WriteMax(row, col);
                        maxText.HorizontalAlignment = HorizontalAlignment.Center;
                        textGrid.Children.Add(maxText);
                        Grid.SetRow(maxText, 1);

                        Border border = new Border();
                        border.BorderBrush = Brushes.Black;
                        // Every cell draws only its left and top edges so neighbouring cells don't
                        // double the lines. The last row adds a bottom edge and the last column a
                        // right edge, which closes the outer frame.
                        border.BorderThickness = new Thickness(1.0, 1.0, 0, 0);
                        if (col == 4 && row == 4)
                        {
                            border.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
                        }
                        else if (row == 4)
                        {
                            border.BorderThickness = new Thickness(1.0, 1.0, 0.0, 1.0);
                        }
                        else if (col == 4)
                        {
                            border.BorderThickness = new Thickness(1.0, 1.0, 1.0, 0);
                        }
                        border.Child = textGrid;
                        gridTableMax.Children.Add(border);
                        Grid.SetColumn(border, col);
                        Grid.SetRow(border, row);
                    }
                    else if (col == 0)
                    {
                        // cell_DTT labels
                        TextBlock dttLabel = new TextBlock();
                        dttLabel.Text = "DTT";
                        dttLabel.VerticalAlignment = VerticalAlignment.Center;
                        dttLabel.HorizontalAlignment = HorizontalAlignment.Center;
                        dttLabel.FontWeight = FontWeights.Bold;

                        Border labelBorder = new Border();
                        labelBorder.BorderBrush = Brushes.Black;
                        labelBorder.BorderThickness = new Thickness(1.0, 1.0, 0, 0);

                        // Row suffixes give DTT% in row 1, DTTp% in row 2, DTTi% in row 3 and
                        // DTT3% in row 4; the row-4 label also draws the bottom edge.
                        switch (row)
                        {
                            case 0:
                            case 1:
                                dttLabel.Text += "%";
                                break;
                            case 2:
                                dttLabel.Text += "p%";
                                break;
                            case 3:
                                dttLabel.Text += "i%";
                                break;
                            case 4:
                                labelBorder.BorderThickness = new Thickness(1.0, 1.0, 0.0, 1.0);
                                dttLabel.Text += "3%";
                                break;
                        }
                        // Column 0 of the header row stays empty, so its label is not attached.
                        if (row != 0)
                        {
                            labelBorder.Child = dttLabel;
                            gridTableMax.Children.Add(labelBorder);
                            Grid.SetColumn(labelBorder, 0);
                            Grid.SetRow(labelBorder, row);
                        }
                    }
                    else if ((row == 0) && col > 1)
                    {
                        // header labels cell_DTT_a, cell_DTT_b e cell_DTT_c
                        TextBlock headerLabel = new TextBlock();
                        headerLabel.Text = "V";
                        headerLabel.HorizontalAlignment = HorizontalAlignment.Center;
                        headerLabel.FontWeight = FontWeights.Bold;

                        Border headerLabelBorder = new Border();
                        headerLabelBorder.BorderBrush = Brushes.Black;
                        headerLabelBorder.BorderThickness = new Thickness(1.0, 1.0, 0, 0);
                        // Column 2 reads Va [%], column 3 Vb [%], column 4 Vc [%]; the last header
                        // also takes the right edge.
                        switch (col)
                        {
                            case 2:
                                headerLabel.Text += "a [%]";
                                break;
                            case 3:
                                headerLabel.Text += "b [%]";
                                break;
                            case 4:
                                headerLabelBorder.BorderThickness = new Thickness(1.0, 1.0, 1.0, 0);
                                headerLabel.Text += "c [%]";
                                break;
                        }

                        headerLabelBorder.Child = headerLabel;
                        gridTableMax.Children.Add(headerLabelBorder);
                        Grid.SetColumn(headerLabelBorder, col);
                        Grid.SetRow(headerLabelBorder, row);
                    }
                }
            }

            gridAvgMax.Children.Add(gridTableMax);
            // Thickness is a struct, so the margin is copied, changed and assigned back; only the
            // right side is set to 20.
            Thickness t = gridAvgMax.Margin;
            t.Right = 20;
            gridAvgMax.Margin = t;
        }

        /// <summary>
        /// Uses the same 5x5 layout and border scheme as DrawAvgTable and places the grid in
        /// gridThd95. Column 1 shows the limit for each row from WriteLimit under a "Limite [%]"
        /// header. Each phase cell holds a single value from WriteThd95 instead of an
        /// average/maximum pair.
        /// </summary>
        private void DrawThd95Table()
        {
            Grid gridTableMax = new Grid();

            for (int row = 0; row < 5; row++)
            {
                RowDefinition rowDef = new RowDefinition();
                gridTableMax.RowDefinitions.Add(rowDef);

                for (int col = 0; col < 5; col++)
                {
                    if (row == 0)
                    {
                        ColumnDefinition colDef = new ColumnDefinition();
                        colDef.Width = col > 1 ? new GridLength(.5, GridUnitType.Star) : new GridLength(1, GridUnitType.Star);
                        gridTableMax.ColumnDefinitions.Add(colDef);
                    }

                    if (row > 0 && col > 0)
                    {
                        // Phase columns 2-4 show the measured value, and column 1 shows the limit
                        // for this row with the bottom edge added in row 4.
                        if (col > 1)
                        {
                            TextBlock thd95Text = new TextBlock();
                            thd95Text.Text = WriteThd95(row, col);
                            thd95Text.HorizontalAlignment = HorizontalAlignment.Center;
                            Border border = new Border();
                            border.BorderBrush = Brushes.Black;
                            border.BorderThickness = new Thickness(1.0, 1.0, 0, 0);
                            if (col == 4 && row == 4)
                            {
                                border.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
                            }
                            else if (row == 4)
                            {
                                border.BorderThickness = new Thickness(1.0, 1.0, 0, 1.0);
                            }
                            else if (col == 4)
                            {
                                border.BorderThickness = new Thickness(1.0, 1.0, 1.0, 0);
                            }
                            border.Child = thd95Text;
                            gridTableMax.Children.Add(border);
                            Grid.SetColumn(border, col);
                            Grid.SetRow(border, row);
                        }
                        else
                        {
                            TextBlock thd95Text = new TextBlock();
                            thd95Text.Text = WriteLimit(row);
                            thd95Text.HorizontalAlignment = HorizontalAlignment.Center;
                            Border border = new Border();
                            border.BorderBrush = Brushes.Black;
                            border.BorderThickness = new Thickness(1.0, 1.0, 0, 0);
                            if (row == 4)
                            {
                                border.BorderThickness = new Thickness(1.0, 1.0, 0, 1.0);
                            }
                            border.Child = thd95Text;
                            gridTableMax.Children.Add(border);
                            Grid.SetColumn(border, col);
                            Grid.SetRow(border, row);
                        }
                    }
                    else if (col == 0)
                    {
                        // cell_DTT labels
                        TextBlock dttLabel = new TextBlock();
                        dttLabel.Text = "DTT";
                        dttLabel.VerticalAlignment = VerticalAlignment.Center;
                        dttLabel.HorizontalAlignment = HorizontalAlignment.Center;
                        dttLabel.FontWeight = FontWeights.Bold;

                        Border labelBorder = new Border();
                        labelBorder.BorderBrush = Brushes.Black;
                        labelBorder.BorderThickness = new Thickness(1.0, 1.0, 0, 0);

                        // Same row labels as the average table with a 95 suffix: DTT95%, DTTp95%,
                        // DTTi95% and DTT395%.
                        switch (row)
                        {
                            case 0:
                            case 1:
                                dttLabel.Text += "95%";
                                break;
                            case 2:
                                dttLabel.Text += "p95%";
                                break;
                            case 3:
                                dttLabel.Text += "i95%";
                                break;
                            case 4:
                                labelBorder.BorderThickness = new Thickness(1.0, 1.0, 0.0, 1.0);
                                dttLabel.Text += "395%";
                                break;
                        }
                        if (row != 0)
                        {
                            labelBorder.Child = dttLabel;
                            gridTableMax.Children.Add(labelBorder);
                            Grid.SetColumn(labelBorder, 0);
                            Grid.SetRow(labelBorder, row);
                        }
                    }
                    else if ((row == 0) && col > 1)
                    {
                        // header labels cell_DTT_a, cell_DTT_b e cell_DTT_c
                        TextBlock headerLabel = new TextBlock();
                        headerLabel.Text = "V";
                        headerLabel.HorizontalAlignment = HorizontalAlignment.Center;
                        headerLabel.FontWeight = FontWeights.Bold;

                        Border headerLabelBorder = new Border();
                        headerLabelBorder.BorderBrush = Brushes.Black;
                        headerLabelBorder.BorderThickness = new Thickness(1.0, 1.0, 0, 0);
                        switch (col)
                        {
                            case 2:
                                headerLabel.Text += "a [%]";
                                break;
                            case 3:
                                headerLabel.Text += "b [%]";
                                break;
                            case 4:
                                headerLabelBorder.BorderThickness = new Thickness(1.0, 1.0, 1.0, 0);
                                headerLabel.Text += "c [%]";
                                break;
                        }
                        headerLabelBorder.Child = headerLabel;
                        gridTableMax.Children.Add(headerLabelBorder);
                        Grid.SetColumn(headerLabelBorder, col);
                        Grid.SetRow(headerLabelBorder, row);
                    }
                    else if ((row == 0) && col == 1)
                    {
                        // header label da coluna de limites
                        TextBlock headerLabel = new TextBlock();
                        headerLabel.Text = "Limite [%]";
                        headerLabel.HorizontalAlignment = HorizontalAlignment.Center;
                        headerLabel.FontWeight = FontWeights.Bold;

                        Border headerLabelBorder = new Border();
                        headerLabelBorder.BorderBrush = Brushes.Black;
                        headerLabelBorder.BorderThickness = new Thickness(1.0, 1.0, 0, 0);

                        headerLabelBorder.Child = headerLabel;
                        gridTableMax.Children.Add(headerLabelBorder);
                        Grid.SetColumn(headerLabelBorder, col);
                        Grid.SetRow(headerLabelBorder, row);
                    }
                }
            }
            gridThd95.Children.Add(gridTableMax);
            // The struct margin is copied, its right and top sides are set to 20, and it is
            // assigned back.
            Thickness t = gridThd95.Margin;
            t.Right = 20;
            t.Top = 20;
            gridThd95.Margin = t;
        }

        /// <summary>
        /// Maps the table row to a Thd95Type: 1 gives Thd95, 2 Thde95, 3 Thdo95, 4 Thd395, and any
        /// other row falls back to Thd95. It then asks ANEELHarmonicsReportLogic for that reference
        /// value at the configured nominal voltage.
        /// </summary>
        private string WriteLimit(int row)
        {
            String value = "---";

            ANEELHarmonicsReportLogic.Thd95Type type;
            double thdLimit = 0;
            switch (row)
            {
                case 1:
                    type = ANEELHarmonicsReportLogic.Thd95Type.Thd95;
                    break;
                case 2:
                    type = ANEELHarmonicsReportLogic.Thd95Type.Thde95;
                    break;
                case 3:
                    type = ANEELHarmonicsReportLogic.Thd95Type.Thdo95;
                    break;
                case 4:
                    type = ANEELHarmonicsReportLogic.Thd95Type.Thd395;
                    break;
                default:
                    type = ANEELHarmonicsReportLogic.Thd95Type.Thd95;
                    break;
            }

            thdLimit = ANEELHarmonicsReportLogic.getThd95RefValue(type, _logic.ReportSettings.NominalVoltage, true);
            // With the TPVorDelta setting on, only the row-4 limit is halved; for example, a
            // returned 6.0 is shown as 3.0.
            if (type == ANEELHarmonicsReportLogic.Thd95Type.Thd395 && Aneel.Default.TPVorDelta)
                thdLimit *= 0.5;

            // A NaN limit keeps "---"; any other value is shown with one decimal.
            if (!double.IsNaN(thdLimit))
            {
                value = string.Format("{0:0.0}", thdLimit);
            }

            return value;
        }

        /// <summary>
        /// GetThd95Array returns one List&lt;double&gt; per phase, indexed by column - 2, and each
        /// list is indexed by row - 1. For example, row 3 in column 4 reads the third value of the
        /// third list.
        /// </summary>
        private string WriteThd95(int row, int column)
        {
            object[] arrObj = _logic.GetThd95Array();
            List<double> thd95Vals = new List<double>();
            thd95Vals = (List<double>)arrObj[column - 2];
            String value = "---";
            if (!double.IsNaN(thd95Vals[row - 1]))
            {
                value = string.Format("{0:0.00}", thd95Vals[row - 1]);
            }
            // In row 4 a value of exactly zero is also shown as "---", replacing the number
            // formatted just above.
            if (row == 4 && thd95Vals[row - 1] == 0)
            {
                value = "---";
            }
            return value;
        }

        /// <summary>
        /// Chooses the value for one cell by row and phase column. Row 1 uses ThdA/B/C, row 2
        /// ThdEven*, row 3 ThdOdd* and row 4 Thd3*, with columns 2, 3 and 4 choosing A, B or C. The
        /// value is then formatted through ValueToString.
        /// </summary>
        private string WriteAverage(int row, int column)
        {
            string value = "---";
            double val = 0.0;

            try
            {
                if (row == 1)
                {
                    if (column == 2)
                    {
                        // Only row 1 averages a sequence here, and Enumerable.Average throws on an
                        // empty one, which the catch turns into "---"; rows 2-4 read single values
                        // held by the logic.
                        val = _logic.ThdA.Average();
                    }
                    else if (column == 3)
                    {
                        val = _logic.ThdB.Average();
                    }
                    else if (column == 4)
                    {
                        val = _logic.ThdC.Average();
                    }

                }
                else if (row == 2)
                {
                    if (column == 2)
                    {
                        val = _logic.ThdEvenA;
                    }
                    else if (column == 3)
                    {
                        val = _logic.ThdEvenB;
                    }
                    else if (column == 4)
                    {
                        val = _logic.ThdEvenC;
                    }
                }
                else if (row == 3)
                {
                    if (column == 2)
                    {
                        val = _logic.ThdOddA;
                    }
                    else if (column == 3)
                    {
                        val = _logic.ThdOddB;
                    }
                    else if (column == 4)
                    {
                        val = _logic.ThdOddC;
                    }
                }
                else if (row == 4)
                {
                    if (column == 2)
                    {
                        val = _logic.Thd3A;
                    }
                    else if (column == 3)
                    {
                        val = _logic.Thd3B;
                    }
                    else if (column == 4)
                    {
                        val = _logic.Thd3C;
                    }
                }


                // A column outside 2-4 would leave val at 0.0. DrawAvgTable only calls this for
                // columns 2-4.
                value = ValueToString(val, row);
            }
            catch
            {
                // Any exception while reading the logic gives "---" for this cell, and the rest of
                // the table still gets built.
                value = "---";
            }
            return value;
        }

        /// <summary>
        /// Uses the same row and column mapping as WriteAverage, reading ThdMax*, ThdEvenMax*,
        /// ThdOddMax* and Thd3Max*. Any exception gives the same "---" fallback.
        /// </summary>
        private string WriteMax(int row, int column)
        {
            string value = "---";
            double val = 0.0;

            try
            {
                if (row == 1)
                {
                    if (column == 2)
                    {
                        val = _logic.ThdMaxA;
                    }
                    else if (column == 3)
                    {
                        val = _logic.ThdMaxB;
                    }
                    else if (column == 4)
                    {
                        val = _logic.ThdMaxC;
                    }

                }
                else if (row == 2)
                {
                    if (column == 2)
                    {
                        val = _logic.ThdEvenMaxA;
                    }
                    else if (column == 3)
                    {
                        val = _logic.ThdEvenMaxB;
                    }
                    else if (column == 4)
                    {
                        val = _logic.ThdEvenMaxC;
                    }
                }
                else if (row == 3)
                {
                    if (column == 2)
                    {
                        val = _logic.ThdOddMaxA;
                    }
                    else if (column == 3)
                    {
                        val = _logic.ThdOddMaxB;
                    }
                    else if (column == 4)
                    {
                        val = _logic.ThdOddMaxC;
                    }
                }
                else if (row == 4)
                {
                    if (column == 2)
                    {
                        val = _logic.Thd3MaxA;
                    }
                    else if (column == 3)
                    {
                        val = _logic.Thd3MaxB;
                    }
                    else if (column == 4)
                    {
                        val = _logic.Thd3MaxC;
                    }
                }

                value = ValueToString(val, row);

            }
            catch
            {
                value = "---";
            }
            return value;
        }

        /// <summary>
        /// Row 4 shows a number only when the logic reports HasThd3, and NaN always gives "---".
        /// Other values get two decimals with the current culture's separator; for example, 3.456
        /// becomes 3.46.
        /// </summary>
        private String ValueToString(double value, int row)
        {
            if (row != 4 || _logic.HasThd3)
            {
                if (!double.IsNaN(value))
                {
                    return string.Format("{0:0.00}", value);
                }
            }

            return "---";
        }

        /// <summary>
        /// Expects _thdChart to exist already; the constructor creates it just before calling this.
        /// </summary>
        private void DrawChart()
        {
            _thdChart.Background = Brushes.Transparent;
            chartHere.Children.Add(_thdChart);
        }

        public ANEELHarmonicsReportView()
        {
            // This constructor only loads the XAML; with _logic left unset, nothing is filled in.
            InitializeComponent();
        }

        public ANEELHarmonicsReportView(SuperBlob blob)
        {
            // The logic is built first and the Write/Draw steps run after InitializeComponent,
            // because they need both the logic and the named XAML elements.
            _logic = new ANEELHarmonicsReportLogic(blob);
            InitializeComponent();

            WriteBlobInformation();
            WriteNominalVoltage();
            WriteHarmonicMinMax();
            DrawAvgTable();
            DrawThd95Table();
            // The chart is built from the same logic instance, so it shows the same data as the
            // tables.
            _thdChart = new ANEELHarmonicsLineChartView(_logic);
            DrawChart();
            DrawKFactor();

            // The conformity note is two localized strings on separate lines.
            txtProdist.Text = Utils.StringLocalizavel("PARAM_RelatorioHarmonicos_Conformant") + Environment.NewLine + Utils.StringLocalizavel("PARAM_Prodist");
        }

        public void ReloadWithComments(string comments)
        {
            // Shows the comment panel and replaces any earlier text.
            this.stkComments.Visibility = Visibility.Visible;
            this.txtComments.Text = comments;
        }

        public void HideComments()
        {
            // Hidden keeps the panel's layout space, unlike Collapsed. IsCommentEnabled reports
            // false afterwards.
            this.stkComments.Visibility = Visibility.Hidden;
        }

        public string GetCurrentComments()
        {
            // Returns the text box content even while the panel is hidden.
            return this.txtComments.Text;
        }

        public bool IsCommentEnabled { get { return this.stkComments.Visibility == Visibility.Visible; } }

        /// <summary>
        /// Fills the K-factor block only when the phase-A average is a number and the ShowKFactor
        /// setting is on; otherwise the block is left as the XAML defines it. Only phase A is
        /// tested, so the B and C values are formatted as they come.
        /// </summary>
        private void DrawKFactor()
        {
            if (!double.IsNaN(_logic.KFactorIaAvg) && Aneel.Default.ShowKFactor)
            {
                // Reveals only the Border children of gridKFactor whose Tag is the string
                // "kFactorBorder".
                foreach (var child in gridKFactor.Children)
                {
                    if (child is Border)
                    {
                        if ((child as Border).Tag as String == "kFactorBorder")
                        {
                            (child as Border).Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }

                // Phase headers for the three current columns.
                txtIa.Text = "Ia";
                txtIb.Text = "Ib";
                txtIc.Text = "Ic";

                //Coluna 1
                var kFactorTextBlock = new TextBlock()
                {
                    Text = "Fator K",
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                // The "Fator K" heading goes in row 1, column 0 of gridKFactor.
                Grid.SetRow(kFactorTextBlock, 1);
                Grid.SetColumn(kFactorTextBlock, 0);
                gridKFactor.Children.Add(kFactorTextBlock);

                var avgText = new TextBlock()
                {
                    Text = "Média"
                };
                // gridAvgMaxKFactor and the three per-phase grids all use row 0 for the average
                // and row 1 for the maximum, so the labels line up with the numbers.
                Grid.SetRow(avgText, 0);
                gridAvgMaxKFactor.Children.Add(avgText);

                var maxText = new TextBlock()
                {
                    Text = "Máximo"
                };
                Grid.SetRow(maxText, 1);
                gridAvgMaxKFactor.Children.Add(maxText);

                var avgKFactorAText = new TextBlock()
                {
                    Text = string.Format("{0:0.00}", _logic.KFactorIaAvg),
                };
                // Each K-factor value is shown with two decimals.
                Grid.SetRow(avgKFactorAText, 0);
                gridAvgMaxKFactorIa.Children.Add(avgKFactorAText);

                var avgKFactorBText = new TextBlock()
                {
                    Text = string.Format("{0:0.00}", _logic.KFactorIbAvg),
                };
                Grid.SetRow(avgKFactorBText, 0);
                gridAvgMaxKFactorIb.Children.Add(avgKFactorBText);

                var avgKFactorCText = new TextBlock()
                {
                    Text = string.Format("{0:0.00}", _logic.KFactorIcAvg),
                };
                Grid.SetRow(avgKFactorCText, 0);
                gridAvgMaxKFactorIc.Children.Add(avgKFactorCText);

                var maxKFactorAText = new TextBlock()
                {
                    Text = string.Format("{0:0.00}", _logic.KFactorIaMax),
                };
                Grid.SetRow(maxKFactorAText, 1);
                gridAvgMaxKFactorIa.Children.Add(maxKFactorAText);

                var maxKFactorBText = new TextBlock()
                {
                    Text = string.Format("{0:0.00}", _logic.KFactorIbMax),
                };
                Grid.SetRow(maxKFactorBText, 1);
                gridAvgMaxKFactorIb.Children.Add(maxKFactorBText);

                var maxKFactorCText = new TextBlock()
                {
                    Text = string.Format("{0:0.00}", _logic.KFactorIcMax),
                };
                Grid.SetRow(maxKFactorCText, 1);
                gridAvgMaxKFactorIc.Children.Add(maxKFactorCText);
            }
        }
    }
}
