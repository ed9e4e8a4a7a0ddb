/*
 * A panel that, on construction, turns on user painting, repaint on resize, painting only in
 * WM_PAINT and double buffering for its drawing.
 */
using System.Windows.Forms;

namespace Speedball2
{
    public class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel() :
            base()
        {
            SetStyle(
                     ControlStyles.UserPaint
                     | ControlStyles.ResizeRedraw
                     | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.DoubleBuffer,
                     true
                    );
            UpdateStyles();
        }
    }
}
