/*
 * Builds a report page around a content grid chosen by report type, then either shows it in a
 * dockable tab or keeps it for export. The constructor stores the blob and flags, and
 * CreateContentGrid makes the type-specific grid. PrepareContent then stacks header, optional
 * watermark, that grid and optional footer into the three rows of mainContent. In view mode the
 * page becomes the single page of a FixedDocument inside a DocumentViewer, hosted by an AvalonDock
 * tab whose activation, load and close are relayed as events. Closing the tab drops the blob and
 * disposes the grid. Comment and tool calls are forwarded to the grid through interfaces.
 */
using DorroVik.Data;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DorroVik.DataView.Reports
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class ReportView : IAvalonView, IDisposable
    {
        /// <summary>
        /// Raised by the tab's IsActiveDocumentChanged handler with this view as sender. OnDeselect
        /// can also raise Deselected with a caller-supplied sender.
        /// </summary>
        public event EventHandler Selected;
        public event EventHandler Deselected;
        public event EventHandler Closed;
        /// <summary>
        /// DocumentContent_Loaded raises this at most once per view, guarded by _notLoaded and the
        /// tab's DataContext flag. OnLoad forwards any sender unguarded.
        /// </summary>
        public event RoutedEventHandler Loaded;

        public ReportType Type { get; set; }
        public AvalonDock.DocumentContent DocumentContent { get; set; }
        public DocumentViewer DocumentViewer { get; set; }
        public string ReportTitle { get; set; }
        public System.Windows.Documents.FixedDocument Document { get; set; }
        public Grid ReportContent { get; set; }
        public Grid mainContent { get; set; }
        public bool HasPreferences { get; set; }
        /// <summary>
        /// Set only by CreateContent, from the content grid's tool content.
        /// </summary>
        public object ExtraContent { get; private set; }
        /// <summary>
        /// Returns the same field as GetDataSource, which becomes null once the tab is closed.
        /// </summary>
        public SuperBlob TheBlob => _blob;
        /// <summary>
        /// When true, no viewer or tab exists, and ReportContent is built inside CreateContentGrid
        /// instead.
        /// </summary>
        public bool ViewToExport { get; private set; }

        /// <summary>
        /// The type-specific grid that sits in the CONTENT row. In this class's CreateContentGrid,
        /// ANEELDisturbances and any unlisted type leave it unset.
        /// </summary>
        private Grid _contentGrid;
        protected bool _addFooter = true;
        protected SuperBlob _blob;
        protected string _areaName;
        /// <summary>
        /// Row indexes into mainContent: 0 header, 1 content, 2 footer, matching the three rows
        /// PrepareContent adds in that order.
        /// </summary>
        private const int HEADER = 0;
        protected const int CONTENT = 1;
        protected const int FOOTER = 2;
        /// <summary>
        /// Fixed heights in device-independent units for the header and footer rows. The middle row
        /// takes the remaining height.
        /// </summary>
        protected const int HeaderHeight = 30;
        protected const int FooterHeight = 30;
        public Grid _SelectedReport;
        /// <summary>
        /// Gives the watermark image 10% opacity. The watermark shares the content row with the
        /// report grid.
        /// </summary>
        internal const double WATERMARK_OPACITY = 0.1;

        /// <summary>
        /// Makes the tab's load handling run only once, because WPF can raise Loaded again each
        /// time an element re-enters the visual tree.
        /// </summary>
        private bool _notLoaded = true;

        public ReportView()
        {
        }

        /// <summary>
        /// Order matters: CreateContentGrid and PrepareContent read _blob, _addFooter and ViewToExport, so
        /// these are set first. In export mode no viewer or tab is built, and CreateContentGrid
        /// builds ReportContent instead.
        /// </summary>
        public ReportView(SuperBlob blob, ReportType type, bool viewToExport = false, bool addFooter = true)
        {
            _blob = blob;
            _addFooter = addFooter;
            ViewToExport = viewToExport;
            // Type is assigned only after this call, so CreateContentGrid and its overrides must
            // use the parameter, not the Type property, which still holds its default here.
            CreateContentGrid(type);
            Type = type;
            if (!viewToExport)
            {
                // PrepareDocumentViewer must run first: the tab built next takes DocumentViewer as
                // its Content and sets its Tag.
                PrepareDocumentViewer();
                PrepareDocumentContent();
                // Scales the single page to fit the viewer's width.
                DocumentViewer.FitToMaxPagesAcross();
                DocumentViewer.Focus();
            }
        }

        internal Grid GetContentGrid()
        {
            return _contentGrid;
        }

        internal void OnDeselect(object sender, EventArgs e)
        {
            Deselected?.Invoke(sender, e);
        }

        internal void OnLoad(object sender, RoutedEventArgs e)
        {
            Loaded?.Invoke(sender, e);
        }

        internal void OnClose(object sender, EventArgs e)
        {
            Closed?.Invoke(sender, e);
        }

        /// <summary>
        /// Hook called by RefreshPowerReportView just before the content grid is recreated. It is
        /// empty in this class.
        /// </summary>
        internal virtual void PrepareForRefresh(ReportType type)
        {
        }

        internal virtual void RestaureEvents(ReportType type)
        {

        }

        /// <summary>
        /// Each handled type does the same steps. It builds its grid from _blob, stores the area
        /// name used in the tab title, sets HasPreferences, and sets an upper-cased localized
        /// title. In export mode it builds ReportContent right away, because no viewer will call
        /// PrepareContent.
        /// </summary>
        protected virtual void CreateContentGrid(ReportType type)
        {
            switch (type)
            {
                case ReportType.ANEELFlicker:
                    ANEELFlickerReportView anf = new ANEELFlickerReportView(_blob);
                    // The flicker grid exposes its area name through GetInfo(); the other grids
                    // have an AreaName property.
                    _areaName = anf.GetInfo().AreaName;
                    _contentGrid = anf;
                    HasPreferences = true;
                    // The title is set before PrepareContent because CreateReportHeader reads
                    // ReportTitle.
                    ReportTitle = Utils.StringLocalizavel("REPORT_TitleFlicker").ToUpper();
                    if (ViewToExport)
                    {
                        ReportContent = PrepareContent();
                    }

                    break;
                case ReportType.ANEELHarmonics:
                    ANEELHarmonicsReportView ahr = new ANEELHarmonicsReportView(_blob);
                    _areaName = ahr.AreaName;
                    _contentGrid = ahr;
                    HasPreferences = true;
                    ReportTitle = Utils.StringLocalizavel("REPORT_TitleHarmonics").ToUpper();
                    if (ViewToExport)
                    {
                        ReportContent = PrepareContent();
                    }
                    break;
                case ReportType.ANEELUnbalance:
                    ANEELUnbalanceReportView anu = new ANEELUnbalanceReportView(_blob);
                    _areaName = anu.AreaName;
                    _contentGrid = anu;
                    HasPreferences = true;
                    ReportTitle = Utils.StringLocalizavel("REPORT_TitleUnbalance").ToUpper();
                    if (ViewToExport)
                    {
                        ReportContent = PrepareContent();
                    }
                    break;
                case ReportType.MonthDigest:
                    MonthDigestReportView mdr = new MonthDigestReportView(_blob);
                    _areaName = mdr.AreaName;
                    _contentGrid = mdr;
                    HasPreferences = true;
                    ReportTitle = Utils.StringLocalizavel("REPORT_TitleMonthDigest").ToUpper();
                    if (ViewToExport)
                    {
                        ReportContent = PrepareContent();
                    }
                    break;
                // Nothing is set for this type here: _contentGrid, _areaName, ReportTitle and
                // HasPreferences keep their current values.
                case ReportType.ANEELDisturbances:
                    break;
            }
        }

        protected virtual void CustomizeDocumentContent(AvalonDock.DocumentContent doc)
        {
            // With a localized word L and an area A, the title becomes "L A". A null _areaName
            // formats as an empty string, leaving "L " with a trailing space.
            doc.Title = String.Format("{0} {1}", Utils.StringLocalizavel("DROPDOWNBUTTON_Relatorio"), _areaName);
        }

        protected void PrepareDocumentContent()
        {
            // DataContext starts as false and serves as a once-only flag read and set by
            // DocumentContent_Loaded.
            DocumentContent = new AvalonDock.DocumentContent()
            {
                Uid = "Report",
                Icon = new BitmapImage(new Uri("../../../img/Relatorio/16_report.png", UriKind.RelativeOrAbsolute)),
                DataContext = false,
                Content = DocumentViewer,
                IsCloseable = true
            };
            // Lets code that only holds the viewer get back to this view.
            DocumentViewer.Tag = this;
            CustomizeDocumentContent(DocumentContent);

            DocumentContent.Loaded += DocumentContent_Loaded;
            DocumentContent.Closed += DocumentContent_Closed;
            // Re-raises activation changes with this view, not the tab, as sender. The cast
            // assumes the source is a DocumentContent.
            DocumentContent.IsActiveDocumentChanged += (object src, EventArgs e) =>
            {
                if ((src as AvalonDock.DocumentContent).IsActiveDocument)
                {
                    Selected?.Invoke(this, e);
                } 
                else
                {
                    Deselected?.Invoke(this, e);
                }
            };
        }

        protected virtual void PrepareDocumentViewer()
        {
            // ReportContent must exist before CreateDocument, which places it on the page.
            ReportContent = PrepareContent();

            Document = CreateDocument();

            DocumentViewer = new DocumentViewer()
            {
                Document = Document
            };
            CustomizeDocumentViewer(DocumentViewer);
        }

        protected virtual Grid PrepareContent()
        {

            // Each call replaces mainContent with a new grid. The rows are HeaderHeight,
            // star-sized content, and FooterHeight.
            mainContent = new Grid();
            mainContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(HeaderHeight) });
            mainContent.RowDefinitions.Add(new RowDefinition());
            mainContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(FooterHeight) });
            mainContent.Children.Add(CreateReportHeader());
            // InsertWaterMark returns null when UseWatermark is off, so nothing is added then.
            // Otherwise the watermark goes into the content row before the content grid, so it
            // renders beneath it. The call builds a new PageHeader each time.
            if (InsertWaterMark() != null)
            {
                mainContent.Children.Add(InsertWaterMark());
            }
            // A WPF element can have only one parent, so _contentGrid must be detached before it
            // is added here again; GetPage does this first.
            InsertContentGrid();
            // _addFooter comes from the constructor's addFooter argument.
            if (_addFooter)
            {
                mainContent.Children.Add(CreateReportFooter());
            }

            return mainContent;
        }

        protected virtual void InsertContentGrid()
        {
            Grid.SetColumn(_contentGrid, 0);
            Grid.SetRow(_contentGrid, CONTENT);
            mainContent.Children.Add(_contentGrid);
        }

        /// <summary>
        /// With UseWatermark on, the custom header image goes on the left at height 23. If it fails
        /// to load, the bundled image is used instead. With UseWatermark off, only the bundled
        /// image appears on the left, at height 25. The title is centered across all three columns
        /// either way.
        /// </summary>
        public virtual Grid CreateReportHeader()
        {
            PageHeader header = new PageHeader();
            BitmapImage orgImage = null;
            Image img = null;
            if (Properties.Settings.Default.UseWatermark)
            {
                try
                {
                    orgImage = new BitmapImage(new Uri(Properties.Settings.Default.CustomReportImageHeader, UriKind.Absolute));
                }
                catch (Exception)
                {
                    // The fallback overwrites the in-memory ReportImageHeader setting. That makes
                    // the check below match, so no second, right-hand logo is added.
                    Properties.Settings.Default.ReportImageHeader = "pack://application:,,,/img/theme/watermark.png";
                    orgImage = new BitmapImage(new Uri(Properties.Settings.Default.ReportImageHeader, UriKind.Absolute));
                }
                img = new Image
                {
                    Source = orgImage,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Stretch = Stretch.Uniform,
                    Height = 23
                };
                Grid.SetColumn(img, 0);
                Grid.SetRow(img, 0);
                header.Children.Add(img);

                // This tests ReportImageHeader, not the custom path just loaded. The bundled logo
                // is added in column 2 whenever that setting holds any other value.
                if (Properties.Settings.Default.ReportImageHeader != "pack://application:,,,/img/theme/watermark.png")
                {
                    orgImage = new BitmapImage(new Uri("pack://application:,,,/img/theme/watermark.png", UriKind.Absolute));
                    img = new Image
                    {
                        Source = orgImage,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Top,
                        Stretch = Stretch.Uniform,
                        Height = 23
                    };
                    Grid.SetColumn(img, 2);
                    Grid.SetRow(img, 0);
                    header.Children.Add(img);
                }
            }
            else
            {
                orgImage = new BitmapImage(new Uri("pack://application:,,,/img/theme/watermark.png", UriKind.Absolute));
                img = new Image
                {
                    Source = orgImage,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Stretch = Stretch.Uniform,
                    Height = 25
                };
                Grid.SetColumn(img, 0);
                Grid.SetRow(img, 0);
                header.Children.Add(img);
            }

            // The span of 3 covers the image columns 0 and 2. CreateTextBlockAt centers the text
            // by default.
            TextBlock tb = CreateTextBlockAt(0, 0, ReportTitle, isBold: true, columnSpan: 3);
            tb.VerticalAlignment = VerticalAlignment.Center;
            header.Children.Add(tb);

            return header;
        }

        protected virtual Grid CreateReportFooter()
        {
            Grid footer = new Grid();

            // The footer text is chosen in this order. XML import gives GeradoPorXML. Equipment
            // origin plus a content grid that is an IPRODISTReport reporting IsPRODISTConformant
            // gives GeradoPorAneel. Anything else gives GeradoPor.
            var equipmentOrigin = SuperBlob.DATA_ORIGIN.EQUIPMENT == _blob.DataOrigin;
            var footerString = _blob.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT ?
                                   Utils.StringLocalizavel("REPORT_GeradoPorXML") :
                                   equipmentOrigin && _contentGrid is IPRODISTReport && (_contentGrid as IPRODISTReport).IsPRODISTConformant ?
                                       Utils.StringLocalizavel("REPORT_GeradoPorAneel") :
                                       Utils.StringLocalizavel("REPORT_GeradoPor");

            // Two 15-unit rows add up to the 30-unit FooterHeight. Both texts sit in row 0: the
            // source text in the left column and the creation stamp in the right.
            footer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            footer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            footer.ColumnDefinitions.Add(new ColumnDefinition());
            footer.ColumnDefinitions.Add(new ColumnDefinition());

            footer.Children.Add(CreateTextBlockAt(0, 0, footerString, HorizontalAlignment.Left, fontsize: 11));
            // DateTime.Now is formatted with the current culture at build time, so every rebuild
            // of the footer restamps the date.
            footer.Children.Add(CreateTextBlockAt(1, 0, String.Format("{0} {1}", Utils.StringLocalizavel("REPORT_DiaCriacao"), DateTime.Now), HorizontalAlignment.Right, fontsize: 11));

            Grid.SetColumn(footer, 0);
            Grid.SetRow(footer, FOOTER);

            return footer;
        }

        public virtual System.Windows.Documents.FixedDocument CreateDocument()
        {
            // A single page with a 38-unit margin on every side. Because ReportContent becomes the
            // page's child, it cannot be placed in another parent at the same time.
            System.Windows.Documents.FixedDocument doc = new System.Windows.Documents.FixedDocument();
            System.Windows.Documents.FixedPage page = new System.Windows.Documents.FixedPage
            {
                Margin = new Thickness(38)
            };
            page.Children.Add(ReportContent);

            System.Windows.Documents.PageContent pageC = new System.Windows.Documents.PageContent();
            (pageC as System.Windows.Markup.IAddChild).AddChild(page);

            doc.Pages.Add(pageC);

            return doc;
        }

        /// <summary>
        /// Leaves FontSize unset when fontsize is null, so the inherited size applies. Column, row
        /// and span are set as attached Grid properties.
        /// </summary>
        public static TextBlock CreateTextBlockAt(int col, int row, string text, 
            HorizontalAlignment Alignment = HorizontalAlignment.Center, bool isBold = false, int columnSpan = 1, int? fontsize = null)
        {
            TextBlock tb = new TextBlock
            {
                Text = text,
                HorizontalAlignment = Alignment,
                FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal
            };
            if (fontsize.HasValue)
            {
                tb.FontSize = fontsize.Value;
            }
            Grid.SetColumnSpan(tb, columnSpan);
            Grid.SetColumn(tb, col);
            Grid.SetRow(tb, row);

            return tb;
        }

        /// <summary>
        /// Each true flag gives a side thickness of 1. For example, Top and Left true gives
        /// Thickness(1, 1, 0, 0) in Left, Top, Right, Bottom order, drawn in black.
        /// </summary>
        private Border SetBorders(int col, int row, ValidBorder vb)
        {
            Thickness thickness = new Thickness
            {
                Top = vb.Top ? 1 : 0,
                Left = vb.Left ? 1 : 0,
                Right = vb.Right ? 1 : 0,
                Bottom = vb.Bottom ? 1 : 0
            };

            Border customBorder = new Border
            {
                BorderThickness = thickness,
                BorderBrush = Brushes.Black
            };

            Grid.SetColumn(customBorder, col);
            Grid.SetRow(customBorder, row);

            return customBorder;
        }

        /// <summary>
        /// Indexing a missing key yields null, and the as-cast also yields null for a non-Style
        /// value. Any exception is swallowed, so the viewer keeps its default look.
        /// </summary>
        internal static void CustomizeDocumentViewer(DocumentViewer documentViewer)
        {
            try
            {
                documentViewer.Style = Application.Current.Resources["DOCUMENT_VIEWER"] as Style;
            }
            catch { }
        }

        private void DocumentContent_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first load only, this focuses the tab and raises Loaded. It raises Loaded
            // only if DataContext is not already true, and then sets it to true.
            var doc = sender as AvalonDock.DocumentContent;
            if (_notLoaded)
            {
                doc.Focus();
                _notLoaded = false;
                // Null or false both count as not yet loaded.
                if (!((bool?)doc.DataContext ?? false))
                {
                    doc.DataContext = true;
                    Loaded?.Invoke(this, e);
                }
                
            }
        }

        private void DocumentContent_Closed(object sender, EventArgs e)
        {
            // Tears down in this order: blob, content grid, page grids, tab and document. Closed
            // is raised last, so its handlers see the cleared state.
            _blob = null;
            ClearContentGrid();
            ReportContent?.Children.Clear();
            ReportContent = null;
            mainContent?.Children.Clear();
            mainContent = null;
            DocumentContent = null;
            Document = null;
            Closed?.Invoke(this, e);
        }

        private void ClearContentGrid()
        {
            // Only these four grid types are disposed. Any other content grid is just dropped.
            AreaReportView tgrid;
            if ((tgrid = (_contentGrid as AreaReportView)) != null)
            {
                tgrid.Dispose();
            }
            else if (_contentGrid is ANEELDisturbancesReportView dgrid)
            {
                dgrid.Dispose();
            }
            else if (_contentGrid is ANEELFrequenciesReportView fgrid)
            {
                fgrid.Dispose();
            }
            else if (_contentGrid is OutageReportView ogrid)
            {
                ogrid.Dispose();
            }

            _contentGrid = null;
        }

        /// <summary>
        /// Rebuilds mainContent in place, so mainContent must still exist; it is null after close.
        /// Unlike PrepareContent, this always adds the footer, whatever _addFooter is.
        /// </summary>
        internal virtual void RefreshPowerReportView()
        {
            // Rebuilds header, watermark, content grid and footer using the stored Type and
            // current _blob. The watermark code matches InsertWaterMark, except that its fallback
            // also rewrites the ReportImageHeader setting.
            mainContent.Children.Clear();
            mainContent.Children.Add(CreateReportHeader());
            if (Properties.Settings.Default.UseWatermark)
            {
                PageHeader pageHeader = new PageHeader();
                pageHeader.Border.Visibility = Visibility.Hidden;
                pageHeader.Height = 400;

                BitmapImage orgImage = null;
                try
                {
                    orgImage = new BitmapImage(new Uri(Properties.Settings.Default.CustomReportImageHeader, UriKind.Absolute));
                }
                catch (Exception)
                {
                    Properties.Settings.Default.ReportImageHeader = "pack://application:,,,/img/theme/watermark.png";
                    orgImage = new BitmapImage(new Uri(Properties.Settings.Default.ReportImageHeader, UriKind.Absolute));
                }
                Image img = new Image
                {
                    Source = orgImage,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = 500,
                    Opacity = WATERMARK_OPACITY,
                    Stretch = System.Windows.Media.Stretch.Uniform
                };
                Grid.SetRow(img, 0);
                Grid.SetColumnSpan(img, 3);
                Grid.SetColumn(img, 0);
                pageHeader.Children.Add(img);

                Grid.SetColumn(pageHeader, 0);
                Grid.SetRow(pageHeader, CONTENT);
                mainContent.Children.Add(pageHeader);
            }

            // The subclass hook runs before the new grid is created, so it still sees the old
            // _contentGrid.
            PrepareForRefresh(Type);
            CreateContentGrid(Type);
            InsertContentGrid();
            mainContent.Children.Add(CreateReportFooter());
        }

        /// <summary>
        /// Returns null when UseWatermark is off. Otherwise it returns a borderless 400-high
        /// PageHeader placed in the content row, holding a centered 500-wide image at
        /// WATERMARK_OPACITY. The custom image is tried first, falling back to the bundled one
        /// without touching settings.
        /// </summary>
        public PageHeader InsertWaterMark()
        {
            if (Properties.Settings.Default.UseWatermark)
            {
                PageHeader pageHeader = new PageHeader();
                pageHeader.Border.Visibility = Visibility.Hidden;
                pageHeader.Height = 400;

                BitmapImage orgImage = null;
                try
                {
                    orgImage = new BitmapImage(new Uri(Properties.Settings.Default.CustomReportImageHeader, UriKind.Absolute));
                }
                catch
                {
                    orgImage = new BitmapImage(new Uri("pack://application:,,,/img/theme/watermark.png", UriKind.Absolute));
                }
                Image img = new Image
                {
                    Source = orgImage,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = 500,
                    Opacity = WATERMARK_OPACITY,
                    Stretch = Stretch.Uniform
                };
                Grid.SetRow(img, 0);
                Grid.SetColumnSpan(img, 3);
                Grid.SetColumn(img, 0);
                pageHeader.Children.Add(img);

                Grid.SetColumn(pageHeader, 0);
                Grid.SetRow(pageHeader, CONTENT);
                return pageHeader;
            }
            return null;
        }

        public virtual void Dispose()
        {
        }

        public SuperBlob GetDataSource()
        {
            return _blob;
        }

        /// <summary>
        /// Does nothing when the content grid lacks IReportWithComments.
        /// </summary>
        internal virtual void ReloadWithComments(string comments)
        {
            (_contentGrid as IReportWithComments)?.ReloadWithComments(comments);
        }

        /// <summary>
        /// This and the two comment calls below use a plain cast, so they throw
        /// NullReferenceException unless IsReportWithComments is true.
        /// </summary>
        internal virtual void HideComments()
        {
            (_contentGrid as IReportWithComments).HideComments();
        }

        internal virtual string GetReportComments()
        {
            return (_contentGrid as IReportWithComments).GetCurrentComments();
        }

        internal virtual bool IsReportWithComments => _contentGrid is IReportWithComments;
        internal virtual bool IsCommentEnabled()
        {
            return (_contentGrid as IReportWithComments).IsCommentEnabled;
        }

        internal virtual bool IsReportWithTools => _contentGrid is IReportWithTools;
        /// <summary>
        /// Like InsertGroupName, this needs IsReportWithTools to be true, or the cast yields null
        /// and the call throws.
        /// </summary>
        internal virtual object InsertContent()
        {
            return (_contentGrid as IReportWithTools).InsertContent();
        }

        internal virtual string InsertGroupName()
        {
            return (_contentGrid as IReportWithTools).InsertGroupName();
        }

        /// <summary>
        /// Stores the content grid's tool content in ExtraContent, so IsReportWithTools must be
        /// true.
        /// </summary>
        internal void CreateContent()
        {
            ExtraContent = InsertContent();
        }

        /// <summary>
        /// Each call builds a fresh page through PrepareContent, replacing mainContent and reusing
        /// the same _contentGrid, which first leaves the page that export mode built. The margin
        /// matches CreateDocument.
        /// </summary>
        internal virtual System.Windows.Documents.PageContent GetPage()
        {
            System.Windows.Documents.FixedPage page = new System.Windows.Documents.FixedPage
            {
                Margin = new Thickness(38)
            };
            mainContent?.Children.Remove(_contentGrid);
            page.Children.Add(PrepareContent());

            System.Windows.Documents.PageContent pageC = new System.Windows.Documents.PageContent();
            (pageC as System.Windows.Markup.IAddChild).AddChild(page);

            return pageC;
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public enum ReportAction
        {
            OpenReport,
            ExportReport
        }
    }
}
