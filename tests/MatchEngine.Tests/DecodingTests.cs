/*
 * Checks the decoding the rest of the engine builds on. It covers big-endian reads and writes on
 * byte arrays, palette words turned into colours under the ST and Amiga lookups, planar and
 * interleaved bitplanes turned into bitmaps, and the palette taken from a PC1 header. Each test
 * builds a few bytes by hand, then checks the decoded values or single pixels against a fixed
 * four-colour palette.
 */
using System;
using System.Drawing;
using Xunit;

namespace Speedball2.Tests
{
    /// <summary>
    /// Big-endian reads, palettes, bitplane decoding and the PC1 palette, which every sprite bank
    /// and record rests on.
    /// </summary>
    public class DecodingTests
    {
        [Fact]
        public void ReadsAreBigEndianAndSignedOnlyWhereAsked()
        {
            // Offset 4 holds 0xFF 0xFE. As a word that is 65534 unsigned or -2 signed, and as a
            // byte it is 255 or -1. The string read at offset 6 gives the two characters before
            // the final zero byte.
            byte[] bytes = { 0x46, 0x4F, 0x52, 0x4D, 0xFF, 0xFE, 0x41, 0x42, 0x00 };
            Assert.Equal(0x464F524DL, bytes.ReadLong(0));
            Assert.Equal(0xFFFE, bytes.ReadWord(4));
            Assert.Equal(-2, bytes.ReadWordSigned(4));
            Assert.Equal(0xFF, bytes.ReadByte(4));
            Assert.Equal(-1, bytes.ReadByteSigned(4));
            Assert.Equal("AB", bytes.ReadString(6));
            // The high byte goes first, so 0x1234 comes back through Extract as 0x12 then 0x34.
            bytes.WriteWord(4, 0x1234);
            Assert.Equal(new byte[] { 0x12, 0x34 }, bytes.Extract(4, 2));
            Assert.Equal(new byte[] { 1, 2, 3 }, ExtensionByte.Concat(new byte[] { 1 }, new byte[] { 2, 3 }));
        }

        [Fact]
        public void PaletteWordsSpreadThreeBitsOnTheSTAndFourOnTheAmiga()
        {
            byte[] words = { 0x07, 0x24, 0x0F, 0x84 };
            Palette st = new Palette(words, 0, 1, Palette.PaletteLookup.ST);
            Palette amiga = new Palette(words, 2, 1, Palette.PaletteLookup.Amiga);
            // The palette words are 0x0724 and 0x0F84. The ST keeps three bits per channel, with 7
            // giving 255, so 2 gives 73 and 4 gives 146. The Amiga keeps four bits at 17 per step,
            // so 0xF gives 255, 8 gives 136 and 4 gives 68.
            Assert.Equal(Color.FromArgb(255, 73, 146).ToArgb(), st.GetColor(0).ToArgb());
            Assert.Equal(Color.FromArgb(255, 136, 68).ToArgb(), amiga.GetColor(0).ToArgb());
            Assert.Equal(amiga.GetColor(0), ((SolidBrush)amiga.GetBrush(0)).Color);
        }

        /// <summary>
        /// The words 0x0000, 0x0F00, 0x00F0 and 0x000F make index 0 black, 1 red, 2 green and 3
        /// blue, so every two-plane value shows as a distinct colour.
        /// </summary>
        static readonly Palette FourColours = new Palette(new byte[] { 0x00, 0x00, 0x0F, 0x00, 0x00, 0xF0, 0x00, 0x0F }, 0, 4, Palette.PaletteLookup.Amiga);

        static void AssertPixel(Bitmap bitmap, int x, int y, int index)
        {
            Assert.Equal(FourColours.GetColor(index).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void PlanarFramesHoldTheirPlanesOneAfterAnotherPlaneZeroLowest()
        {
            // Two 8x2 frames of 2 planes: plane 0 rows, then plane 1 rows.
            byte[] bytes = { 0x80, 0x01, 0x80, 0x00, 0x00, 0x00, 0x40, 0x00 };
            // Frame 0 is bytes 0-3: plane 0 rows 0x80 and 0x01, then plane 1 rows 0x80 and 0x00.
            // So (0,0) has both bits (index 3) and (7,1) has plane 0 only (index 1). Frame 1's one
            // set bit, 0x40 in plane 1 row 0, makes (1,0) index 2.
            Bitmap[] frames = Sprite.CreateBitmaps(bytes, 0, 2, 8, 2, 2, Sprite.ModesEnum.Planar, -1, FourColours, 0, Sprite.MasksEnum.Transparent);
            Assert.Equal(2, frames.Length);
            AssertPixel(frames[0], 0, 0, 3);
            AssertPixel(frames[0], 7, 1, 1);
            AssertPixel(frames[1], 1, 0, 2);
            // Index 0 stays clear under Transparent and is painted under Opaque.
            Assert.Equal(0, frames[0].GetPixel(1, 0).A);
            // Only the first frame is asked for, and its pixel (1,0) has no bit in either plane.
            Bitmap opaque = Sprite.CreateBitmaps(bytes, 0, 1, 8, 2, 2, Sprite.ModesEnum.Planar, -1, FourColours, 0, Sprite.MasksEnum.Opaque)[0];
            AssertPixel(opaque, 1, 0, 0);
        }

        [Fact]
        public void InterleavedRowsTakeEachPlaneInTurnInterleaveBytesAtATime()
        {
            // 32 pixels, 2 planes, 2 bytes of each plane at a time: two 16-pixel groups.
            byte[] groups = { 0x80, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01 };
            // Each 16 pixels take two bytes of plane 0, then two of plane 1. The first group sets
            // only pixel 0 in plane 0 (index 1). The second sets pixel 31 in both planes (index
            // 3), and pixel 16 has no bit.
            Bitmap wide = Sprite.CreateBitmaps(groups, 0, 1, 32, 1, 2, Sprite.ModesEnum.Interleaved, 2, FourColours, 0, Sprite.MasksEnum.Opaque)[0];
            AssertPixel(wide, 0, 0, 1);
            AssertPixel(wide, 16, 0, 0);
            AssertPixel(wide, 31, 0, 3);
            // One byte of each plane at a time.
            Bitmap narrow = Sprite.CreateBitmaps(new byte[] { 0x80, 0x01, 0x00, 0x00 }, 0, 1, 16, 1, 2, Sprite.ModesEnum.Interleaved, 1, FourColours, 0, Sprite.MasksEnum.Opaque)[0];
            // Here the order is plane 0 then plane 1 for pixels 0-7, then the same for 8-15. So
            // 0x80 in plane 0 gives pixel 0 index 1, and 0x01 in plane 1 gives pixel 7 index 2.
            AssertPixel(narrow, 0, 0, 1);
            AssertPixel(narrow, 7, 0, 2);
            AssertPixel(narrow, 15, 0, 0);
        }

        [Fact]
        public void Pc1PaletteFollowsTheResolutionWord()
        {
            // The palette words start at offset 2. The words 0x0700 and 0x0070 must come out as
            // full red and full green, 255 from a 7, which is the three-bit ST spread.
            byte[] bytes = new byte[34];
            bytes[0] = 0x80;
            bytes[2] = 0x07;
            bytes[5] = 0x70;
            Pc1 pc1 = new Pc1(bytes, Sprite.MasksEnum.Opaque);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), pc1._palette.GetColor(0).ToArgb());
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), pc1._palette.GetColor(1).ToArgb());
            // Without the compression bit it is not a PC1 picture.
            bytes[0] = 0x00;
            // Assert.Throws wants exactly System.Exception, so a derived exception type would fail
            // this check.
            Assert.Throws<Exception>(() => new Pc1(bytes, Sprite.MasksEnum.Opaque));
        }
    }
}
