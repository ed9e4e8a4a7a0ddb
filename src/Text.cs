using System.Collections.Generic;

namespace Speedball2
{
    /// <summary>
    /// A text record as TextPanel.DrawText walks it: a byte below 0x20 and the byte after it are
    /// a column and a row, 0x20 is a space, any other byte is glyph byte - 0x41 of the 36-glyph
    /// match font. The record ends at the terminator 0xFF, which is not kept in Bytes. The font
    /// holds the letters A to Z at 0x41..0x5A and the digits 0 to 9 at 0x5B..0x64.
    /// </summary>
    public class Text
    {
        public const int Terminator = 0xFF;
        public const int Digit0 = 0x5B;

        public byte[] Bytes;

        public Text(byte[] bytes, int offset)
        {
            List<byte> list = new List<byte>();
            while (bytes[offset] != Terminator)
                list.Add(bytes[offset++]);
            Bytes = list.ToArray();
        }

        /// <summary>
        /// Writes the value as `digits` digit glyphs from Bytes[index], padded with zeros on the
        /// left: 7 on 3 digits gives 0, 0, 7. Higher digits than `digits` are dropped.
        /// </summary>
        public void WriteNumber(int value, int index, int digits)
        {
            for (int i = digits - 1; i >= 0; i--)
            {
                Bytes[index + i] = (byte)(Digit0 + value % 10);
                value /= 10;
            }
        }
    }
}
