/*
 * Checks RomInfo's text properties. The Updates setter turns each Environment.NewLine into a
 * "#512" token. ClearField blanks the displayed fields while keeping the id, paths, passwords and
 * hashes, and a new instance already has its Intro text.
 */
using System;
using Downloader;
using Xunit;

namespace WperHelper.Tests
{
    public class RomInfoTests
    {
        [Fact]
        public void UpdatesReplacesEveryLineBreakAndReadsEmptyWhileUnset()
        {
            RomInfo rom = new RomInfo();
            Assert.Equal("", rom.Updates);

            rom.Updates = "a" + Environment.NewLine + "b" + Environment.NewLine;
            // Two line breaks, the trailing one included, give two tokens. With a Windows newline,
            // "a\r\nb\r\n" becomes "a#512b#512".
            Assert.Equal("a#512b#512", rom.Updates);
        }

        [Fact]
        public void ClearFieldResetsTheShownTextsAndKeepsIdsPathsPasswordsAndHashes()
        {
            RomInfo rom = new RomInfo
            {
                Title = "t", Version = "v", VersionOS = "os", VersionDriver = "d", IntroUrl = "u", Updates = "up",
                RomId = 7, RomPath = "p", RomDownloadURL = "url", RomPassword = "pw", ToolPassword = "tpw",
                RomHashCode = "h", ToolHashCode = "th"
            };

            rom.ClearField();

            // Title is not emptied but set to a fixed token.
            Assert.Equal("#1100", rom.Title);
            Assert.Equal(new[] { "", "", "", "", "" }, new[] { rom.Version, rom.VersionOS, rom.VersionDriver, rom.IntroUrl, rom.Updates });
            // RomId survives even though every shown string is reset.
            Assert.Equal(7, rom.RomId);
            Assert.Equal(new[] { "p", "url", "pw", "tpw", "h", "th" },
                new[] { rom.RomPath, rom.RomDownloadURL, rom.RomPassword, rom.ToolPassword, rom.RomHashCode, rom.ToolHashCode });
        }

        [Fact]
        public void IntroIsBuiltOnANewRom()
        {
            RomInfo rom = new RomInfo();
            Assert.Equal("#1158#1194#1234#1272#1312#1352#1422", rom.Intro);
        }
    }
}
