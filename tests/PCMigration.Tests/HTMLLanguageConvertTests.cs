/*
 * Checks how GetHTMLFromString splits tagged text into runs: the tags vanish from the content, and
 * each run carries its own bold, colour and link state.
 */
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
            // The second link sits inside <b>, so its run is both bold and a link.
            List<HTML_FONT_STYLE> runs = HTMLLanguageConvert.GetHTMLFromString("Accept the <a>User Agreement</a> and the <b><a>Privacy Statement</a></b>.");

            Assert.Equal("Accept the User Agreement and the Privacy Statement.", string.Concat(runs.Select(run => run.content)));
            List<HTML_FONT_STYLE> links = runs.Where(run => run.hyperlink).ToList();
            Assert.Equal(new[] { "User Agreement", "Privacy Statement" }, links.Select(link => link.content));
            // Links are numbered from 0 in the order their <a> tags open.
            Assert.Equal(new[] { 0, 1 }, links.Select(link => link.hyperlink_index));
            Assert.True(links[1].bold);
        }

        [Fact]
        public void EveryRunOfOneLinkTakesThatLinksIndex()
        {
            // Styling inside one <a> splits it into several runs that share one index; the next
            // <a> takes the next number.
            List<HTML_FONT_STYLE> links = HTMLLanguageConvert.GetHTMLFromString("<a>Read <b>this</b></a> or <a>that</a>").Where(run => run.hyperlink).ToList();

            Assert.Equal(new[] { "Read ", "this", "that" }, links.Select(link => link.content));
            Assert.Equal(new[] { 0, 0, 1 }, links.Select(link => link.hyperlink_index));
        }

        [Fact]
        public void ColourValuesKeepTheirHexDigitC()
        {
            Assert.Equal(0x0C0C0C, HTMLLanguageConvert.GetHTMLFromString("<c#0C0C0C>grey</c>").Single().color);
        }

        [Fact]
        public void TextWithAGreaterThanSignIsKept()
        {
            // A '>' outside any tag stays text, both alone and after a closed tag.
            Assert.Equal("a > b", HTMLLanguageConvert.GetHTMLFromString("a > b").Single().content);
            Assert.Equal("Size: 1 MB > 0", string.Concat(HTMLLanguageConvert.GetHTMLFromString("Size: <b>1 MB</b> > 0").Select(run => run.content)));
        }
    }
}
