using System.Drawing;
using System.Linq;
using AForge.Video.DirectShow;

namespace Mars.inPhoto.Wdm
{
    public static class VideoCapabilitiesExtensions
    {
        /// <summary>
        /// The capability of that frame size, or null when the device offers none.
        /// </summary>
        public static VideoCapabilities FindBy(this VideoCapabilities[] capabilities, Size frameSize)
        {
            return capabilities.FirstOrDefault(c => c.FrameSize == frameSize);
        }
    }
}
