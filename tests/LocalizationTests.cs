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
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
