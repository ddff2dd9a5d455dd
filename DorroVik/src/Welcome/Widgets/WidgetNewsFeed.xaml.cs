/*
 * Downloads an RSS 2.0 news feed on a background worker and shows its items newest first. Start
 * creates the worker. DoWork fetches the feed through DownloadFeed, turns each item into a
 * FeedElement and records the check time in settings. The completion handler then publishes the
 * list through FeedList, whose change notification refreshes bindings. A failed download yields an
 * empty list and sets ConnectionError, and the Maximize option doubles or halves the grid size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel.Syndication;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace DorroVik.Welcome.Widgets
{

    /// <summary>
    /// Interaction logic for WidgetNewsFeed.xaml
    /// </summary>
    public partial class WidgetNewsFeed : UserControl, DorroVik.Gadget.IWidget, INotifyPropertyChanged, IWidgetDescriptor
    {
        #region PropertyChangedEvent

        public event PropertyChangedEventHandler PropertyChanged;

        public const string Name = "WidgetNewsFeed";
        /// <summary>
        /// Tracks whether the grid is currently doubled, so Maximize alternates between doubling
        /// and halving.
        /// </summary>
        private bool _IsGadgetLarge;


        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Properties

        private BackgroundWorker bw;


        private IEnumerable<FeedElement> _FeedList;
        [Obfuscation(Feature = "renaming")]
        public IEnumerable<FeedElement> FeedList
        {
            get { return _FeedList; }
            set
            {
                // This is a reference comparison, and each download produces a new sequence, so
                // every completed download raises a notification.
                if (value != _FeedList)
                {
                    _FeedList = value;
                    NotifyPropertyChanged("FeedList");
                }
            }
        }

        private bool _ConnectionError;
        [Obfuscation(Feature = "renaming")]
        public bool ConnectionError
        {
            get { return _ConnectionError; }
            set
            {
                if (value != _ConnectionError)
                {
                    _ConnectionError = value;
                    NotifyPropertyChanged("ConnectionError");
                }
            }
        }

        #endregion

        #region CallBacks

        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // DoWork stores an IEnumerable<FeedElement> on both success and failure (empty on
            // failure), so the cast gives a sequence in either case.
            IEnumerable<FeedElement> l = e.Result as IEnumerable<FeedElement>;
            FeedList = l;            
        }

        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                SyndicationFeed q = DownloadFeed();
                List<FeedElement> fel = new List<FeedElement>();

                foreach (var item in q.Items)
                {
                    // IsNewFeed compares the publish date at midnight with the full previous check
                    // time. An item published later on the same day as that check therefore counts
                    // as not new.
                    FeedElement fe = new FeedElement()
                    {
                        IsNewFeed = item.PublishDate.Date > DorroVik.Properties.Settings.Default.LastNewsFeedCheck,
                        Title = item.Title.Text,
                        Tags = item.Categories.Select(x => x.Name).ToList(),
                        Date = item.PublishDate.Date.ToShortDateString(),
                        DateTime = item.PublishDate.Date,
                        Link = item.Id ?? string.Empty
                    };
                    fel.Add(fe);
                }
                // This is set only after all items are built, so the comparison above uses the
                // previous check. The next download will mark as new only items dated after today.
                DorroVik.Properties.Settings.Default.LastNewsFeedCheck = DateTime.Now;

                // The sort uses the date only and is stable, so items that share a day keep their
                // feed order. The result is a deferred query over fel.
                e.Result = fel.OrderByDescending(x => x.DateTime);
                ConnectionError = false;
            }
            catch (Exception ex)
            {
                // Any error, whether from the download or from reading an item, replaces the
                // partial list with an empty one.
                e.Result = new List<FeedElement>();
                ConnectionError = true;
            }
        }
        #endregion

        private SyndicationFeed DownloadFeed()
        {
            // The current default proxy is saved so it can be put back once the feed has been
            // read.
            var proxy = WebRequest.DefaultWebProxy;

            string fd = DorroVik.Properties.Settings.Default.NewsFeedAddress;

            // The system proxy chosen for the feed address becomes the default while XmlTextReader
            // fetches the URL.
            WebRequest.DefaultWebProxy = ProxyManager.GetSystemProxy(fd);

            Rss20FeedFormatter formatter = new Rss20FeedFormatter();
            XmlTextReader xmlRD = new XmlTextReader(fd);
            // A DOCTYPE in the feed is skipped rather than processed or rejected.
            xmlRD.DtdProcessing = DtdProcessing.Ignore;

            formatter.ReadFrom(xmlRD);

            WebRequest.DefaultWebProxy = proxy;

            return formatter.Feed;
        }

        #region Constructor

        public WidgetNewsFeed()
        {
            InitializeComponent();
            // Alpha 220 of 255 makes the green background slightly see-through.
            Background = new SolidColorBrush(new System.Windows.Media.Color()
            {
                A=0xDC,
                R=0x4E,
                G=0xD7,
                B=0x66,
            });
        }

        #endregion
        #region IWidget Membros

        public void Start()
        {
            // A new worker is built on each call. BackgroundWorker raises the completion handler
            // on the thread that started it, here the UI thread.
            bw = new BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            bw.RunWorkerAsync();

        }

        public void OnShowOptions(DorroVik.Gadget.OptionButtonTypes type)
        {

            // Only Maximize is handled; other option types are ignored. For example, a 200 by 150
            // grid becomes 400 by 300, and the next Maximize returns it to 200 by 150.
            if (type.Equals(DorroVik.Gadget.OptionButtonTypes.Maximize))
            {
                if (_IsGadgetLarge == false)
                {
                    grid.Height = grid.Height * 2;
                    grid.Width = grid.Width * 2;
                    _IsGadgetLarge = true;
                }
                else
                {
                    grid.Height = grid.Height / 2;
                    grid.Width = grid.Width / 2;
                    _IsGadgetLarge = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Link comes from the item Id and is empty when the item has none. An absolute http or
        /// https URI opens through the shell.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Uri uri = (sender as Hyperlink).NavigateUri;
            if (uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }



        #region IWidgetDescriptor Members

        public string WidgetName
        {
            get { return Name; }
        }

        public string ImagePath
        {
            get
            { return "../../img/Widgets/32_feed.png"; }
        }


        public string WidgetToolTip
        {
            get
            { return Utils.StringLocalizavel("WIDGET_NewsFeed"); }
        }

        public Brush WidgetColor
        {
            get
            { return System.Windows.Media.Brushes.DarkGreen; }
        }

        /// <summary>
        /// Detaching is allowed here, whereas the weather widget returns false.
        /// </summary>
        public bool CanBeDeattached
        {
            get
            { return true; }
        }

        public bool HasAllDragMode
        {
            get
            { return false; }
        }

        #endregion
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class FeedElement
    {
        public string Title { get; set; }
        public List<string> Tags { get; set; }
        public string Date { get; set; }
        public bool IsNewFeed { get; set; }
        public DateTime DateTime { get; set; }
        public string Link { get; set; }
    }
}
