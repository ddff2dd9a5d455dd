using System.Collections;
using System.Linq;
using System.Resources;
using DorroVik.DataView.Reports;
using Xunit;

namespace DorroVik.Tests.Reports
{
    public class ReportPageTests
    {
        /// <summary>
        /// The monthly digest view and the slide toggle load their pages by pack URI (a missing one throws when the
        /// report opens, or when a relay's switch is built): both are compiled into DorroVik's resources.
        /// </summary>
        [Fact]
        public void The_pages_that_the_digest_view_and_the_slide_toggle_load_are_in_the_program()
        {
            var assembly = typeof(MonthDigestReportView).Assembly;
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("DorroVik.g.resources")))
            {
                var names = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();

                Assert.Contains("tools/dataview/reports/monthdigest/monthdigestreportview.baml", names);
                Assert.Contains("templates/togglebutton.baml", names);
            }
        }
    }
}
