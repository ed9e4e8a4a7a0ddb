using System;
using System.Drawing;

namespace Speedball2
{
    /// <summary>
    /// Colours read as big-endian words 0x0RGB: the ST keeps 3 bits a channel, the Amiga 4. The
    /// lookup spreads each channel's levels evenly over 0..255.
    /// </summary>
    public class Palette
    {
        public enum PaletteLookup
        {
            ST,
            Amiga
        }

        private static readonly int[] LookupST = { 0, 36, 73, 109, 146, 182, 219, 255 };
        private static readonly int[] LookupAmiga = { 0, 17, 34, 51, 68, 85, 102, 119, 136, 153, 170, 187, 204, 221, 238, 255 };

        public Color[] _colors;
        private Brush[] _brushes;

        public Palette(byte[] bytes, int offset, int count, PaletteLookup lookup)
        {
            int[] table;
            if (lookup == PaletteLookup.ST)
                table = LookupST;
            else if (lookup == PaletteLookup.Amiga)
                table = LookupAmiga;
            else
                throw new Exception();
            int mask = table.Length - 1;
            _colors = new Color[count];
            _brushes = new Brush[count];
            for (int i = 0; i < count; i++)
            {
                int word = bytes.ReadWord(offset + i * 2);
                _colors[i] = Color.FromArgb(table[(word >> 8) & mask], table[(word >> 4) & mask], table[word & mask]);
            }
        }

        public Color GetColor(int index)
        {
            return _colors[index];
        }

        public Brush GetBrush(int index)
        {
            if (_brushes[index] == null)
                _brushes[index] = new SolidBrush(_colors[index]);
            return _brushes[index];
        }
    }
}
