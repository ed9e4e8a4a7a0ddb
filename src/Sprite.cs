using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Speedball2
{
    /// <summary>
    /// Decodes bitplane frames into bitmaps. A pixel's colour index takes one bit from each
    /// plane, plane 0 lowest, the leftmost pixel in the highest bit of a byte.
    /// </summary>
    public static class Sprite
    {
        public enum MasksEnum
        {
            Opaque,
            Transparent
        }

        /// <summary>
        /// Planar: each frame holds its planes one after another, each plane `height` rows of
        /// width / 8 bytes. Interleaved: each row holds its planes in turn, `interleave` bytes of
        /// each plane at a time.
        /// </summary>
        public enum ModesEnum
        {
            Interleaved,
            Planar
        }

        /// <summary>
        /// Decodes `count` frames of width x height from `offset`. colorOffset is added to every
        /// colour index before the palette is looked up. Transparent leaves the pixels of index 0
        /// clear.
        /// </summary>
        public static Bitmap[] CreateBitmaps(byte[] bytes, int offset, int count, int width, int height, int bitplanes, ModesEnum mode, int interleave, Palette palette, int colorOffset, MasksEnum mask)
        {
            int rowBytes = width / 8;
            int frameBytes = rowBytes * height * bitplanes;
            Bitmap[] bitmaps = new Bitmap[count];
            int[] pixels = new int[width * height];
            for (int frame = 0; frame < count; frame++)
            {
                int frameOffset = offset + frame * frameBytes;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int index = 0;
                        for (int plane = 0; plane < bitplanes; plane++)
                        {
                            int address;
                            if (mode == ModesEnum.Planar)
                                address = frameOffset + (plane * height + y) * rowBytes + x / 8;
                            else if (mode == ModesEnum.Interleaved)
                            {
                                int chunk = x / 8 / interleave;
                                address = frameOffset + y * rowBytes * bitplanes + (chunk * bitplanes + plane) * interleave + x / 8 % interleave;
                            }
                            else
                                throw new Exception();
                            if ((bytes[address] & (0x80 >> (x % 8))) != 0)
                                index |= 1 << plane;
                        }
                        if (index == 0 && mask == MasksEnum.Transparent)
                            pixels[y * width + x] = 0;
                        else
                            pixels[y * width + x] = palette.GetColor(index + colorOffset).ToArgb();
                    }
                }
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < height; y++)
                    Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
                bitmap.UnlockBits(data);
                bitmaps[frame] = bitmap;
            }
            return bitmaps;
        }
    }
}
