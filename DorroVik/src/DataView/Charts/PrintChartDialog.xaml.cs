/*
 * Builds and prints a one-page layout of a chart. When the print button is clicked, the system
 * print dialog picks the printer and orientation. A vertical panel is then filled with the
 * optional title, a bitmap of the view's plot model, the optional comments and file description,
 * and a footer with a label and the current time; it is measured, arranged and sent to the
 * printer. The window closes after printing but stays open if the print dialog is cancelled.
 */
using System;
using System.Windows.Controls;
using OxyPlot.Wpf;
using System.Windows;

namespace DorroVik.DataView.Charts
{
    /// <summary>
    /// Interaction logic for PrintChartDialog.xaml
    /// </summary>
    public partial class PrintChartDialog : Window
    {
        /// <summary>
        /// Caps each of the comments and description blocks when both are printed, so together they
        /// take 400 units, as a single block does on its own.
        /// </summary>
        const int MAX_TEXT_HEIGHT = 200;
        /// <summary>
        /// Width given to the text blocks and the footer grid.
        /// </summary>
        const int PAGE_WIDTH = 696;
        const int PAGE_HEIGHT = 1006;
        const int MAX_CHART_HEIGHT = 450;
        const int MAX_CHART_HEIGHT_LANDSCAPE = 450;
        const int PAGE_WIDTH_LANDSCAPE = 896;

        [global::System.Reflection.Obfuscation(Feature = "renaming")]
        public string ChartTitle { get; set; }

        [global::System.Reflection.Obfuscation(Feature = "renaming")]
        public string ChartComments { get; set; }

        [global::System.Reflection.Obfuscation(Feature = "renaming")]
        public bool IncludeDescription { get; set; }

        [global::System.Reflection.Obfuscation(Feature = "renaming")]
        public bool PrintAllowed { get; set; }

        [global::System.Reflection.Obfuscation(Feature = "renaming")]
        public bool IsLandscape { get; set; }

        /// <summary>
        /// Chart whose plot model is rendered and whose data source supplies the description and
        /// the print job name.
        /// </summary>
        ChartView view; 

        public PrintChartDialog(ChartView chart)
        {
            view = chart;
            InitializeComponent();
        }

        private void btnPrintChart_Click_1(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();

            if (printDialog.ShowDialog() == true)
            {
                PrintAllowed = true;
                // Orientation comes from the ticket chosen in the print dialog and decides the
                // image size below.
                IsLandscape = printDialog.PrintTicket.PageOrientation == System.Printing.PageOrientation.Landscape;
            }
            else
            {
                // Returning here skips the Close at the end, leaving this window open.
                return;
            }
                
            StackPanel stk = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(35)
            };

            if (!string.IsNullOrEmpty(ChartTitle))
            {
                stk.Children.Add(new TextBlock()
                {
                    Text = ChartTitle,
                    FontSize = 18,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    FontWeight = System.Windows.FontWeights.Bold,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 15)
                });
            }

            Size chartsize;
            Image image = new Image();
            if (IsLandscape)
            {
                // Landscape renders the plot at 896 by 450 and shows the bitmap at that same size.
                image.Source = PngExporter.ExportToBitmap(view.Model, PAGE_WIDTH_LANDSCAPE, 450, OxyPlot.OxyColors.Transparent, 96);
                chartsize = new Size(896, 450);
            }
            else 
            {
                // Portrait renders at 904 by 585 and shows the result at 696 by 450, nearly the
                // same aspect ratio, so the image is scaled down to the text width.
                image.Source = PngExporter.ExportToBitmap(view.Model, 904, 585, OxyPlot.OxyColors.Transparent, 96);
                chartsize = new Size(696, 450);
            }
            // The panel's layout below would stretch the image to the page width, so its size is
            // fixed here.
            image.Width = chartsize.Width;
            image.Height = chartsize.Height;

            stk.Children.Add(image);

            // Comments get a bold heading and a body block only when they are non-empty.
            if (!string.IsNullOrEmpty(ChartComments))
            {
                stk.Children.Add(new TextBlock()
                {
                    Text = Utils.StringLocalizavel("PRINT_Comentarios"),
                    FontSize = 12,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Width = PAGE_WIDTH,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new Thickness(0, 15, 0, 15)
                });

                // The comment body wraps and is justified; text that would pass its height cap is
                // cut and ends in an ellipsis.
                stk.Children.Add(new TextBlock()
                {
                    Text = ChartComments,
                    FontSize = 12,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    TextAlignment = System.Windows.TextAlignment.Justify,
                    Width = PAGE_WIDTH,
                    MaxHeight = IncludeDescription && !String.IsNullOrEmpty(view.GetDataSource().Description) ? MAX_TEXT_HEIGHT : 400,
                    TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                });
            }

            // The description prints only when it is requested and present; the same condition
            // sets the cap on the comments block above.
            if (IncludeDescription && !String.IsNullOrEmpty(view.GetDataSource().Description))
            {
                stk.Children.Add(new TextBlock()
                {
                    Text = Utils.StringLocalizavel("AREA_DescricaoArquivo"),
                    FontSize = 12,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    Width = PAGE_WIDTH,
                    FontWeight = System.Windows.FontWeights.Bold,
                    Margin = new Thickness(0, 15, 0, 15)
                });

                // Description body, capped at 200 when comments were printed too and at 400
                // otherwise.
                stk.Children.Add(new TextBlock()
                {
                    Text = view.GetDataSource().Description,
                    FontSize = 12,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    TextAlignment = System.Windows.TextAlignment.Justify,
                    Width = PAGE_WIDTH,
                    MaxHeight = !string.IsNullOrEmpty(ChartComments) ? MAX_TEXT_HEIGHT : 400,
                    TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                });
            }

            // Footer: two equal columns across the page width, with the label left-aligned in the
            // first and the timestamp right-aligned in the second.
            Grid grid = new Grid() { Width = PAGE_WIDTH };

            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            grid.Children.Add(new TextBlock()
            {
                Text = Utils.StringLocalizavel("CHART_GraficoGeradoComPowerMANAGER"),
                FontSize = 11,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(0,15,0,15)
            });

            // The time is printed in the current culture's default date and time format.
            var element = new TextBlock()
            {
                Text = DateTime.Now.ToString(),
                FontSize = 11,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0,15,0,15)
            };

            Grid.SetColumn(element, 1);
            grid.Children.Add(element);
            stk.Children.Add(grid);

            if (PrintAllowed)
            {
                // The panel is never shown in a window, so it is laid out here before printing.
                stk.Measure(new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight));
                stk.Arrange(new Rect(stk.DesiredSize));
                // The data source's area name becomes the description of the print job.
                printDialog.PrintVisual(stk, view.GetDataSource().AreaName);
            }
            
            Close();
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes without printing anything.
            Close();
        }
    }
}
