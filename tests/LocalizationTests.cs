using System.Globalization;
using System.Threading;
using Xunit;

namespace Desktop.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void EmbeddedTranslationTablesAreRead()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("Datei", Localization._("File"));
                Assert.Equal("Fenster", Localization._("Window [menu bar item]"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // Untranslated text loses its last [...] marker and the space before it; text without [
        // stays whole. (Read under de-DE too: the first culture read fixes the table.)
        [Fact]
        public void UntranslatedTextDropsTrailingMarker()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("Save now", Localization._("Save now [PTS 12]"));
                Assert.Equal("Keep [a] this", Localization._("Keep [a] this [b]"));
                Assert.Equal("Plain text", Localization._("Plain text"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // Each property replaces every %(name)s, null becomes empty, unknown placeholders stay.
        [Fact]
        public void FormatFillsPlaceholdersFromProperties()
        {
            var text = Localization.Format("%(count)s of %(name)s (%(count)s)%(none)s, %(other)s",
                new { count = 3, name = "Report", none = (string)null });

            Assert.Equal("3 of Report (3), %(other)s", text);
        }
    }
}
