// Stand-in for Emgu CV, which no registry serves here: a managed 8-bit image with only the
// members that the background correction module calls. It converts BGR to HLS and back as
// OpenCV does for 8-bit images (hue halved to 0-179, lightness and saturation on 0-255), and
// BGR to gray by the usual luma weights.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    /// <summary>
    /// Pixels are kept row by row with the channels interleaved; only byte depth is supported.
    /// </summary>
    public class Image<TColor, TDepth>
        where TColor : struct, IColor
        where TDepth : new()
    {
        private readonly int width;
        private readonly int height;
        private readonly int channels;
        private readonly byte[] data;
        private Rectangle roi;

        internal Image(int width, int height)
        {
            this.width = width;
            this.height = height;
            channels = new TColor().Dimension;
            // Every depth is stored as bytes here, while Emgu CV keeps the depth it is given.
            data = new byte[width * height * channels];
        }

        public Image(Bitmap bitmap)
            : this(bitmap.Width, bitmap.Height)
        {
            var bgr = ReadBgr(bitmap);
            if (typeof(TColor) == typeof(Bgr))
                Buffer.BlockCopy(bgr, 0, data, 0, bgr.Length);
            else if (typeof(TColor) == typeof(Hls))
                for (int i = 0; i < bgr.Length; i += 3)
                    HlsConversion.FromBgr(bgr, data, i);
            else
                for (int i = 0; i < data.Length; i++)
                    data[i] = (byte)Math.Round(0.114 * bgr[i * 3] + 0.587 * bgr[i * 3 + 1] + 0.299 * bgr[i * 3 + 2]);
        }

        public Bitmap Bitmap
        {
            get
            {
                var bgr = new byte[width * height * 3];
                if (typeof(TColor) == typeof(Bgr))
                    Buffer.BlockCopy(data, 0, bgr, 0, bgr.Length);
                else if (typeof(TColor) == typeof(Hls))
                    for (int i = 0; i < bgr.Length; i += 3)
                        HlsConversion.ToBgr(data, bgr, i);
                else
                    for (int i = 0; i < bgr.Length; i++)
                        bgr[i] = data[i / 3];
                return WriteBgr(bgr, width, height);
            }
        }

        /// <summary>
        /// The region that Size, Width, Height, GetAverage and MinMax work on, kept inside the
        /// image; Rectangle.Empty clears it.
        /// </summary>
        public Rectangle ROI
        {
            get { return roi.IsEmpty ? new Rectangle(0, 0, width, height) : roi; }
            set { roi = value.IsEmpty ? Rectangle.Empty : Rectangle.Intersect(value, new Rectangle(0, 0, width, height)); }
        }

        public Size Size { get { return ROI.Size; } }

        public int Width { get { return ROI.Width; } }

        public int Height { get { return ROI.Height; } }

        /// <summary>
        /// A copy of one channel of the whole image.
        /// </summary>
        public Image<Gray, byte> this[int channel]
        {
            get
            {
                // The whole image is copied here whatever the ROI, while Emgu CV's channel image
                // has the size of the ROI.
                var result = new Image<Gray, byte>(width, height);
                for (int i = 0; i < result.data.Length; i++)
                    result.data[i] = data[i * channels + channel];
                return result;
            }
            set
            {
                for (int i = 0; i < value.data.Length; i++)
                    data[i * channels + channel] = value.data[i];
            }
        }

        public TColor GetAverage()
        {
            var sums = new double[4];
            var region = ROI;
            for (int y = region.Top; y < region.Bottom; y++)
                for (int x = region.Left; x < region.Right; x++)
                    for (int c = 0; c < channels; c++)
                        sums[c] += data[(y * width + x) * channels + c];

            double count = Math.Max(region.Width * region.Height, 1);
            IColor color = new TColor();
            color.MCvScalar = new MCvScalar(sums[0] / count, sums[1] / count, sums[2] / count, sums[3] / count);
            return (TColor)color;
        }

        /// <summary>
        /// Per channel, the lowest and highest values in the region and where they first stand,
        /// relative to the region.
        /// </summary>
        public void MinMax(out double[] minValues, out double[] maxValues, out Point[] minLocations, out Point[] maxLocations)
        {
            minValues = new double[channels];
            maxValues = new double[channels];
            minLocations = new Point[channels];
            maxLocations = new Point[channels];
            var region = ROI;
            for (int c = 0; c < channels; c++)
            {
                minValues[c] = double.MaxValue;
                maxValues[c] = double.MinValue;
                for (int y = region.Top; y < region.Bottom; y++)
                    for (int x = region.Left; x < region.Right; x++)
                    {
                        var value = data[(y * width + x) * channels + c];
                        if (value < minValues[c])
                        {
                            minValues[c] = value;
                            minLocations[c] = new Point(x - region.Left, y - region.Top);
                        }
                        if (value > maxValues[c])
                        {
                            maxValues[c] = value;
                            maxLocations[c] = new Point(x - region.Left, y - region.Top);
                        }
                    }
            }
        }

        internal void SetFromLut(Image<Gray, byte> source, byte[,] lut)
        {
            // The table is applied to every pixel, with the ROI ignored, while OpenCV's LUT works
            // only on the ROI.
            for (int i = 0; i < data.Length; i++)
                data[i] = lut[source.data[i], 0];
        }

        private static byte[] ReadBgr(Bitmap bitmap)
        {
            int w = bitmap.Width, h = bitmap.Height;
            var result = new byte[w * h * 3];
            var locked = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < h; y++)
                    Marshal.Copy(locked.Scan0 + y * locked.Stride, result, y * w * 3, w * 3);
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
            return result;
        }

        private static Bitmap WriteBgr(byte[] bgr, int w, int h)
        {
            var bitmap = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            var locked = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < h; y++)
                    Marshal.Copy(bgr, y * w * 3, locked.Scan0 + y * locked.Stride, w * 3);
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
            return bitmap;
        }
    }

    internal static class HlsConversion
    {
        public static void FromBgr(byte[] bgr, byte[] hls, int i)
        {
            double b = bgr[i] / 255.0, g = bgr[i + 1] / 255.0, r = bgr[i + 2] / 255.0;
            double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            double l = (max + min) / 2, h = 0, s = 0;
            double delta = max - min;
            if (delta > 1e-7)
            {
                s = l < 0.5 ? delta / (max + min) : delta / (2 - max - min);
                if (max == r)
                    h = 60 * (g - b) / delta;
                else if (max == g)
                    h = 60 * (b - r) / delta + 120;
                else
                    h = 60 * (r - g) / delta + 240;
                if (h < 0)
                    h += 360;
            }
            hls[i] = (byte)Math.Round(h / 2);
            hls[i + 1] = (byte)Math.Round(l * 255);
            hls[i + 2] = (byte)Math.Round(s * 255);
        }

        public static void ToBgr(byte[] hls, byte[] bgr, int i)
        {
            double h = hls[i] * 2 / 360.0, l = hls[i + 1] / 255.0, s = hls[i + 2] / 255.0;
            double r = l, g = l, b = l;
            if (s > 0)
            {
                double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
                double p = 2 * l - q;
                r = HueToChannel(p, q, h + 1 / 3.0);
                g = HueToChannel(p, q, h);
                b = HueToChannel(p, q, h - 1 / 3.0);
            }
            bgr[i] = (byte)Math.Round(b * 255);
            bgr[i + 1] = (byte)Math.Round(g * 255);
            bgr[i + 2] = (byte)Math.Round(r * 255);
        }

        private static double HueToChannel(double p, double q, double t)
        {
            t -= Math.Floor(t);
            if (t < 1 / 6.0)
                return p + (q - p) * 6 * t;
            if (t < 1 / 2.0)
                return q;
            if (t < 2 / 3.0)
                return p + (q - p) * (2 / 3.0 - t) * 6;
            return p;
        }
    }
}
