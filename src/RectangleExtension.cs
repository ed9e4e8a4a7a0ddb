/*
 * Returns the midpoint. The arithmetic right shift rounds odd sums down, so Left 0 and Right 5
 * give X 2.
 */
using System.Drawing;

namespace Speedball2
{
    public static class RectangleExtension
    {
        public static Point Center(this Rectangle rectangle)
        {
            return new Point((rectangle.Left + rectangle.Right) >> 1, (rectangle.Top + rectangle.Bottom) >> 1);
        }
    }
}
