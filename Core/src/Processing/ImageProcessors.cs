using System.Drawing;
using Mars.inPhoto.Core.Properties;

namespace Mars.inPhoto.Core.Processing
{
    /// <summary>
    /// When a processor runs: on each captured photo, or on each live frame.
    /// </summary>
    public enum ProcessorMode
    {
        Capture,
        Live
    }

    public abstract class ImageProcessor
    {
        public ProcessorMode Mode { get; set; }

        /// <summary>
        /// Gives the processed image, which may be the one passed in.
        /// </summary>
        public abstract Bitmap Process(Bitmap image);
    }

    /// <summary>
    /// Turns the image clockwise by the angle kept in the core's settings, a multiple of 90.
    /// </summary>
    public class RotateProcessor : ImageProcessor
    {
        public override Bitmap Process(Bitmap image)
        {
            switch ((Settings.Default.RotationAngle % 360 + 360) % 360)
            {
                case 90:
                    image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case 180:
                    image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 270:
                    image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }
            return image;
        }
    }

    /// <summary>
    /// Gives a copy of the image at TargetSize, or at its own size while TargetSize is empty.
    /// </summary>
    public class PreviewResizingProcessor : ImageProcessor
    {
        public Size TargetSize { get; set; }

        public override Bitmap Process(Bitmap image)
        {
            return TargetSize.IsEmpty ? new Bitmap(image) : new Bitmap(image, TargetSize);
        }
    }
}
