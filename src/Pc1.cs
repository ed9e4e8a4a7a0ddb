using System;

namespace Speedball2
{
    /// <summary>
    /// A PC1 picture, the compressed picture format of the Atari ST: a resolution word with bit
    /// 15 set, 16 palette words, then run-length coded bitplanes. Only the palette is read, as
    /// that is all the program takes from it; the mask would only matter to the picture.
    /// </summary>
    public class Pc1
    {
        public Palette _palette;

        public Pc1(byte[] bytes, Sprite.MasksEnum mask)
        {
            if ((bytes.ReadWord(0) & 0x8000) == 0)
                throw new Exception();
            _palette = new Palette(bytes, 2, 16, Palette.PaletteLookup.ST);
        }
    }
}
