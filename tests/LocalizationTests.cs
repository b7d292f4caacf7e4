/*
 * Tests of the interface-string translation. The translation table is read once per process, under
 * the first culture that asks, so every test here runs under de-DE.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Desktop.Tests
{
    public class LocalizationTests : IDisposable
    {
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public LocalizationTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        // The embedded resources (Strings_de, the caption images) are read at run time; a
        // translation wins over the marker rule.
        [Fact]
        public void EmbeddedResourcesAreRead()
        {
            Assert.Equal(20, Properties.Resources.close_2x.Height);
            Assert.Equal("Datei", Localization._("File"));
            Assert.Equal("Fenster", Localization._("Window [menu bar item]"));
        }

        // Untranslated text loses its last [...] marker and the space before it; text without [
        // stays whole.
        [Fact]
        public void UntranslatedTextDropsTrailingMarker()
        {
            Assert.Equal("Save now", Localization._("Save now [PTS 12]"));
            Assert.Equal("Keep [a] this", Localization._("Keep [a] this [b]"));
            Assert.Equal("Plain text", Localization._("Plain text"));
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
