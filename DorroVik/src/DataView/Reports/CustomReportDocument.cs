/*
 * Assembles a combined PDF report for one SuperBlob from the report types chosen in
 * CustomReportSettings. GenerateCustomReport builds one view per selected type and picks how each
 * view yields its pages. It optionally prepends a cover sheet and collects everything into a
 * FixedDocument in selection order. ReportExport writes the document to the file picked in a save
 * dialog, and a status message reports whether every selected type produced a view. Views that
 * throw while being built are skipped, and the final count comparison detects this.
 */
namespace DorroVik.DataView.Reports
{
    using DorroVik.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using Relatorios = DorroVik.Relatorios;

    internal class CustomReportDocument
    {
        public SuperBlob DataSource { get; set; }
        /// <summary>
        /// Holds the most recently built view, only as a staging slot before it is added to
        /// reportViews.
        /// </summary>
        private IAvalonView reportView { get; set; }
        /// <summary>
        /// Views built by the latest GenerateCustomReport call; the list is cleared at its start.
        /// </summary>
        private List<IAvalonView> reportViews { get; set; }

        public CustomReportDocument(SuperBlob blob)
        {
            DataSource = blob;
            reportViews = new List<IAvalonView>();
        }

        /// <summary>
        /// Wraps a layout grid in a FixedPage with a 38-unit margin and then in a PageContent, the
        /// form FixedDocument.Pages accepts. A WPF element can have only one logical parent, so the
        /// grid must not already sit in another panel.
        /// </summary>
        private PageContent GetPage(Grid reportLayout)
        {
            var fixedPage = new FixedPage { Margin = new Thickness(38.0) };
            fixedPage.Children.Add(reportLayout);
            var page = new PageContent();
            ((IAddChild)page).AddChild(fixedPage);
            return page;
        }

        /// <summary>
        /// Returns null when the UseWatermark setting is off; callers must check for this.
        /// </summary>
        private PageHeader InsertWaterMark()
        {
            if (Properties.Settings.Default.UseWatermark)
            {
                PageHeader pageHeader = new PageHeader();
                pageHeader.Border.Visibility = System.Windows.Visibility.Collapsed;
                pageHeader.Height = 400;

                BitmapImage image;
                try
                {
                    // Any failure creating the custom image, such as an unset or malformed URI in
                    // CustomReportImageHeader, falls back to the watermark image packed with the
                    // application.
                    image = new BitmapImage(new Uri(Properties.Settings.Default.CustomReportImageHeader));
                }
                catch
                {
                    image = new BitmapImage(new Uri("pack://application:,,,/img/theme/watermark.png"));
                }

                // Drawn faint, at 10% opacity and 500 wide, keeping its aspect ratio.
                var watermark = new Image
                {
                    Source = image,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = 500,
                    Opacity = 0.1,
                    Stretch = System.Windows.Media.Stretch.Uniform,
                };

                Grid.SetRow(watermark, 0);
                Grid.SetColumnSpan(watermark, 3);
                Grid.SetColumn(watermark, 0);

                pageHeader.Children.Add(watermark);
                // GetCoverSheet sets this same row again when it adds the header.
                Grid.SetColumn(pageHeader, 0);
                Grid.SetRow(pageHeader, 1);
                return pageHeader;
            }

            return null;
        }

        private PageContent GetCoverSheet(string title)
        {
            var coverLayout = new Grid();
            // A fixed 250-high spacer pushes the content down; title and footer size to their
            // content in rows 1 and 2.
            coverLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(250) });
            coverLayout.RowDefinitions.Add(new RowDefinition { Height= GridLength.Auto });
            coverLayout.RowDefinitions.Add(new RowDefinition { Height= GridLength.Auto });

            var watermark = InsertWaterMark();
            if (watermark != null)
            {
                Grid.SetRow(watermark, 1);
                coverLayout.Children.Add(watermark);
            }


            Label lblTitle = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Content = title,
            };

            // The title shares row 1 with the watermark and, being added later, is drawn over it.
            Grid.SetRow(lblTitle, 1);
            coverLayout.Children.Add(lblTitle);

            Label lblFooter = new Label
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                FontWeight = FontWeights.Light,
                Content = Utils.StringLocalizavel("REPORT_GeneratedBy") + " " + Utils.StringLocalizavel("SOFTWARE_NAME"),
            };

            Grid.SetRow(lblFooter, 2);
            coverLayout.Children.Add(lblFooter);

            var coverPage = GetPage(coverLayout);
            coverPage.VerticalAlignment = VerticalAlignment.Center;
            return coverPage;
        }

        public void GenerateCustomReport(CustomReportSettings settings)
        {
            reportViews.Clear();

            foreach (var type in settings.SelectedReportTypes)
            {
                // If building a view throws, that type is left out without a message; the count
                // check after saving turns this into a warning.
                try
                {
                    // Digest, ANEELConformity and TimeOfUse use PowerReportView, which keeps its
                    // own page list; the four multi-page types use MultiPageReportView; every
                    // other type gets a single-page ReportView.
                    if (type == ReportType.Digest || type == ReportType.ANEELConformity || type == ReportType.TimeOfUse)
                    {
                        reportView = new PowerReportView(DataSource, type, true, false);
                    }
                    else
                    {
                        if (type == ReportType.ANEELDisturbances ||
                            type == ReportType.Outage ||
                            type == ReportType.ANEELFrequencies ||
                            type == ReportType.Area)
                        {
                            reportView = new MultiPageReportView(DataSource, type, true, false);
                        }
                        else
                        {
                            reportView = new ReportView(DataSource, type, true, false);
                        }
                    }

                    reportViews.Add(reportView);
                }
                catch { }
            }

            // The whole document is built before the save dialog opens, so its cost is paid even
            // when the user cancels.
            var doc = new FixedDocument();
            if (settings.HasCoverSheet)
            {
                doc.Pages.Add(GetCoverSheet(settings.CoverSheetTitle));
            }

            // Pages follow the order of SelectedReportTypes; a type listed twice contributes its
            // pages twice.
            foreach (var view in reportViews)
            {
                if (view is PowerReportView)
                {
                    foreach (var page in ((PowerReportView)view).Report.PageList)
                    {
                        doc.Pages.Add(page.GetPageContent());
                    }
                }
                else if (view is MultiPageReportView)
                {
                    foreach (var page in ((MultiPageReportView)view).CreatePages())
                    {
                        doc.Pages.Add(page);
                    }
                }
                else
                {
                    // A plain ReportView contributes exactly one page, its ReportContent grid.
                    doc.Pages.Add(GetPage(((ReportView)view).ReportContent));
                }
            }

            var export = new Relatorios.ReportExport(doc);
            // Suggested name built from the extended serial number; a null serial is treated as
            // empty text by the concatenation.
            string defaultFile = "report_" + DataSource.ExtendedSerialNumber + ".pdf";
            var saveDialog = new PowerSaveDialog(PowerSaveDialog.TipoArquivo.PDF, Utils.StringLocalizavel("RelatorioSalvar"), defaultFile);

            // Execute is compared with true, so a cancelled or unset result goes to the warning
            // branch and no file is written.
            if (saveDialog.Execute == true)
            {
                export.FixedDocumentToPDF(saveDialog.FileName);

                // Fewer views than selected types means at least one type failed above; the PDF is
                // still saved, but a warning status replaces the success one.
                if (reportViews.Count < settings.SelectedReportTypes.Count)
                {
                    StatusServices.StatusHandler.Default.Status = new StatusServices.WarningStatus
                    {
                        Title = Utils.StringLocalizavel("REPORT_CreatedButNotAllInfoAvailable"),
                        Description = Utils.StringLocalizavel("REPORT_CreatedButNotAllInfoAvailable")
                    };
                }
                else
                {
                    StatusServices.StatusHandler.Default.Status = new StatusServices.SuccessStatus
                    {
                        Title = Utils.StringLocalizavel("REPORT_CustomReportCreated"),
                        Description = Utils.StringLocalizavel("REPORT_CustomReportCreated")
                    };
                }
            }
            else
            {
                MessageBox.Show(Utils.StringLocalizavel("WARNING_NoReportedCreated"), Utils.StringLocalizavel("EXCECAO_Aviso"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
}
