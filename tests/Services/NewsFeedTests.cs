using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using DorroVik.Gadget;
using DorroVik.Properties;
using DorroVik.Welcome;
using DorroVik.Welcome.Widgets;
using Xunit;

namespace DorroVik.Tests.Services
{
    /// <summary>
    /// The welcome screen's news feed widget, spawned by name and started as the screen does, reading the RSS document at
    /// the NewsFeedAddress setting. The widget is a UserControl, whose members the tests read by reflection (they
    /// reference no WPF assembly).
    /// </summary>
    public class NewsFeedTests
    {
        /// <summary>WidgetNewsFeed.Name, the name that the welcome screen spawns the widget by.</summary>
        private const string WidgetNewsFeedName = "WidgetNewsFeed";

        private const string Feed =
            "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Notícias</title><link>http://news.example/</link><description>d</description>" +
            "<item><title>Nova versão do firmware</title><guid>http://news.example/1</guid><pubDate>Mon, 04 Mar 2024 10:00:00 GMT</pubDate><category>firmware</category></item>" +
            "<item><title>Curso de qualidade de energia</title><guid>http://news.example/2</guid><pubDate>Wed, 06 Mar 2024 10:00:00 GMT</pubDate>" +
            "<category>cursos</category><category>qualidade</category></item></channel></rss>";

        private static object Member(object widget, string name)
        {
            return widget.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).GetValue(widget);
        }

        private static List<FeedElement> Read(string address, out bool connectionError)
        {
            Settings.Default.NewsFeedAddress = address;
            IWidget widget = WidgetDescriptor.SpawnNewWidget(WidgetNewsFeedName);
            var done = new ManualResetEvent(false);
            ((INotifyPropertyChanged)widget).PropertyChanged += (s, e) => { if (e.PropertyName == "FeedList") done.Set(); };
            widget.Start();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            connectionError = (bool)Member(widget, "ConnectionError");
            return ((IEnumerable<FeedElement>)Member(widget, "FeedList")).ToList();
        }

        [Fact]
        public void The_feed_is_listed_newest_first_and_the_items_after_the_last_check_are_new()
        {
            Settings.Default.LastNewsFeedCheck = new DateTime(2024, 3, 5);
            using (var server = new LocalServer(Feed, "application/rss+xml"))
            {
                List<FeedElement> feed = Read(server.Address + "feed/", out bool connectionError);

                Assert.False(connectionError);
                Assert.Equal(new[] { "Curso de qualidade de energia", "Nova versão do firmware" }, feed.Select(f => f.Title));
                Assert.Equal(new[] { true, false }, feed.Select(f => f.IsNewFeed));
                Assert.Equal(new[] { "cursos", "qualidade" }, feed[0].Tags);
                Assert.Equal("http://news.example/2", feed[0].Link);
                Assert.Equal(new DateTime(2024, 3, 6), feed[0].DateTime);
                Assert.True(Settings.Default.LastNewsFeedCheck > DateTime.Now.AddMinutes(-5));
            }
        }

        [Fact]
        public void An_unreachable_feed_gives_an_empty_list_and_a_connection_error_and_keeps_the_last_check()
        {
            var lastCheck = new DateTime(2024, 3, 5);
            Settings.Default.LastNewsFeedCheck = lastCheck;

            List<FeedElement> feed = Read(string.Format("http://localhost:{0}/feed/", LocalServer.FreePort()), out bool connectionError);

            Assert.True(connectionError);
            Assert.Empty(feed);
            Assert.Equal(lastCheck, Settings.Default.LastNewsFeedCheck);
        }

        [Fact]
        public void With_the_manual_proxy_of_the_settings_the_feed_is_read_through_that_proxy()
        {
            ProxyManager.PROXY_OPTION option = Settings.Default.ProxyOption;
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            using (var server = new LocalServer(Feed, "application/rss+xml"))
            {
                try
                {
                    Settings.Default.ProxyOption = ProxyManager.PROXY_OPTION.MANUAL_PROXY;
                    Settings.Default.ProxyAddress = "localhost";
                    Settings.Default.ProxyPort = new Uri(server.Address).Port;

                    // news.example resolves nowhere: only the proxy can answer for it.
                    List<FeedElement> feed = Read("http://news.example/feed/", out bool connectionError);

                    Assert.False(connectionError);
                    Assert.Equal(2, feed.Count);
                }
                finally
                {
                    Settings.Default.ProxyOption = option;
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
        }
    }
}
