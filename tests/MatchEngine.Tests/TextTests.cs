/*
 * Tests for Text records, which hold a two-byte position (column, row) and glyph bytes up to a
 * 0xFF terminator. WriteNumber fills them with digit glyphs, and TextPanel draws them or writes
 * team names into them.
 */
using System;
using System.Drawing;
using Xunit;

namespace Speedball2.Tests
{
    /// <summary>
    /// Text records, the numbers written into them and the panels that draw them.
    /// </summary>
    public class TextTests
    {
        [Fact]
        public void ATextRecordEndsAtItsTerminatorAndTakesZeroPaddedDigitGlyphs()
        {
            // Reading starts at index 1 and stops before 0xFF, so the leading 9, the terminator
            // and the 0x42 after it are all left out.
            byte[] bytes = { 9, 2, 6, 0x41, 0x20, 0x41, 0x41, 0x41, 0xFF, 0x42 };
            Text text = new Text(bytes, 1);
            Assert.Equal(new byte[] { 2, 6, 0x41, 0x20, 0x41, 0x41, 0x41 }, text.Bytes);
            // Digit glyphs start at 0x5B, so 7 written as three digits at offset 4 becomes 0, 0,
            // 7.
            text.WriteNumber(7, 4, 3);
            Assert.Equal(new byte[] { 0x5B, 0x5B, 0x5B + 7 }, text.Bytes.Extract(4, 3));
            // Only the last `digits` digits are kept.
            text.WriteNumber(1234, 4, 3);
            Assert.Equal(new byte[] { 0x5B + 2, 0x5B + 3, 0x5B + 4 }, text.Bytes.Extract(4, 3));
        }

        [Fact]
        public void APanelDrawsGlyphsOnEightByFourCellsAndNeedsAPositionFirst()
        {
            // The returned match is not used; the call is made only for the state it sets up.
            Engine.NewMatch(VersionEnum.Atari);
            TextPanel panel = new TextPanel();
            using (Bitmap bitmap = new Bitmap(64, 64))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Column 2, row 6, a space, then glyph 0: drawn 8 pixels wide at (24, 24).
                panel.DrawText(g, new Text(new byte[] { 2, 6, 0x20, 0x41, 0xFF }, 0));
                // Column 2 plus one space cell gives x = 3 × 8 = 24, and row 6 gives y = 6 × 4 =
                // 24. The pixels at x 23 and 32 stay clear, so the glyph is drawn 8 wide from 24
                // to 31.
                Assert.Equal(0, bitmap.GetPixel(23, 24).A);
                Assert.Equal(255, bitmap.GetPixel(24, 24).A);
                Assert.Equal(255, bitmap.GetPixel(31, 31).A);
                Assert.Equal(0, bitmap.GetPixel(32, 24).A);
                // Text with no position bytes makes DrawText throw. Assert.Throws<Exception>
                // passes only for exactly Exception, not for a subclass.
                Assert.Throws<Exception>(() => panel.DrawText(g, new Text(new byte[] { 0x20, 0xFF }, 0)));
            }
        }

        [Fact]
        public void TheVsPanelPutsTheTeamsShortNamesOnRowsSixAndTwelve()
        {
            Match match = Engine.NewMatch(VersionEnum.Amiga);
            // Zeroing each short name's row byte shows that the VS panel writes the rows 6 and 12
            // itself.
            match._team1._textShortName.Bytes[1] = 0;
            match._team2._textShortName.Bytes[1] = 0;
            TextPanel panel = new TextPanel();
            panel._text = TextEnum.VS;
            using (Graphics g = Graphics.FromImage(new Bitmap(320, 200)))
                panel.DrawTextGeneric(match, g);
            Assert.Equal(6, match._team1._textShortName.Bytes[1]);
            Assert.Equal(12, match._team2._textShortName.Bytes[1]);
        }
    }
}
