/*
 * Tests of the packed build number and its range check, and of the object type read from an id.
 */
using System;
using Xunit;

namespace Desktop.Tests
{
    public class BuildTests
    {
        // Each version part takes two decimal digits, major first.
        [Fact]
        public void BuildNumberPacksTwoDigitsPerPart()
        {
            Assert.Equal(1020304, Build.GetBuildNumber(new Version(1, 2, 3, 4)));
            Assert.Equal(99999999, Build.GetBuildNumber(new Version(99, 99, 99, 99)));
        }

        // A part over 99 would overlap its neighbour, so each one is checked.
        [Fact]
        public void BuildNumberRejectsAPartOver99()
        {
            Assert.Throws<Exception>(() => Build.GetBuildNumber(new Version(100, 0, 0, 0)));
            Assert.Throws<Exception>(() => Build.GetBuildNumber(new Version(0, 100, 0, 0)));
            Assert.Throws<Exception>(() => Build.GetBuildNumber(new Version(0, 0, 100, 0)));
            Assert.Throws<Exception>(() => Build.GetBuildNumber(new Version(0, 0, 0, 100)));
        }

        // Ids shorter than six characters have no type; navigation ids have a fixed one.
        [Fact]
        public void ShortAndNavigationIdsHaveFixedTypes()
        {
            Assert.Equal(-1, Ids.GetType("thr:A"));
            Assert.Equal(Ids.THREAD, Ids.GetType("temp:A"));
            Assert.Equal(Ids.NAVIGATION_OBJECT, Ids.GetType("navigation:abc"));
        }

        // The type character follows a four-character prefix, or "temp:".
        [Fact]
        public void TypeCharacterFollowsThePrefix()
        {
            Assert.Equal(Ids.THREAD, Ids.GetType("thr:Axyz"));
            Assert.Equal(1, Ids.GetType("temp:Bxyz"));
        }

        // A-Z, a-z and 0-9 map to 0-25, 26-51 and 52-61.
        [Fact]
        public void TypeCharacterRangesFollowEachOther()
        {
            Assert.Equal(25, Ids.GetType("abc:Zxyz"));
            Assert.Equal(26, Ids.GetType("abc:axyz"));
            Assert.Equal(51, Ids.GetType("abc:zxyz"));
            Assert.Equal(52, Ids.GetType("abc:0xyz"));
            Assert.Equal(61, Ids.GetType("abc:9xyz"));
        }

        // Any other type character is an error.
        [Fact]
        public void UnknownTypeCharacterThrows()
        {
            Assert.Throws<Exception>(() => Ids.GetType("abc:#xyz"));
        }
    }
}
