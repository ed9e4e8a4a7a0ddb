/*
 * Rounds each dimension up to a whole number, so 10.2 × 3.0 becomes 11 × 3.
 */
using System;
using System.Drawing;

namespace Speedball2
{
    public static class SizeFExtension
    {
        public static Size ToSizeCeiling(this SizeF sizeF)
        {
            return new Size((int)Math.Ceiling(sizeF.Width), (int)Math.Ceiling(sizeF.Height));
        }
    }
}
