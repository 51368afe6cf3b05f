namespace PCMigration.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using PCMigration.Tools;
    using Xunit;

    public class HTMLLanguageConvertTests
    {
        [Fact]
        public void LinksAreNumberedInTheOrderTheClickHandlersRead()
        {
            List<HTML_FONT_STYLE> runs = HTMLLanguageConvert.GetHTMLFromString("Accept the <a>User Agreement</a> and the <b><a>Privacy Statement</a></b>.");

            Assert.Equal("Accept the User Agreement and the Privacy Statement.", string.Concat(runs.Select(run => run.content)));
            List<HTML_FONT_STYLE> links = runs.Where(run => run.hypelink).ToList();
            Assert.Equal(new[] { "User Agreement", "Privacy Statement" }, links.Select(link => link.content));
            Assert.Equal(new[] { 0, 1 }, links.Select(link => link.hypelink_index));
            Assert.True(links[1].bold);
        }
    }
}
