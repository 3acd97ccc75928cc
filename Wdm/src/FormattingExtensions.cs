/*
 * Formats sizes and capture capabilities for the camera log; for example, a 640 by 480 size
 * becomes "640x480".
 */
using System.Drawing;
using AForge.Video.DirectShow;

namespace Mars.inPhoto.Wdm
{
    public static class FormattingExtensions
    {
        public static string Format(this Size size)
        {
            return string.Format("{0}x{1}", size.Width, size.Height);
        }

        public static string Format(this VideoCapabilities capabilities)
        {
            // Doubled braces print literal braces around the text.
            return string.Format("{{ {0}@{1}bpp, FrameRate: Avg={2}, Max={3} }}",
                capabilities.FrameSize.Format(),
                capabilities.BitCount,
                capabilities.AverageFrameRate,
                capabilities.MaximumFrameRate);
        }
    }
}
