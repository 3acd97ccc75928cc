/*
 * Estimates a reference lightness of a grayscale image, mostly from its border. It takes either
 * the average or the minimum over 5-pixel strips along the four sides or 5×5 squares in the four
 * corners, and also offers whole-image max and average. Each border method moves the source's ROI
 * to a region, measures it and clears the ROI, leaving the image whole again. BackgroundCorrector
 * uses the side average and side minimum as the level to stretch toward white. Images need at
 * least 5 pixels per side for the regions to fit.
 */
using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace BackgroundCorrection
{
    class Normalization
    {
        /// <summary>
        /// Width in pixels of the border strips and the side of the corner squares.
        /// </summary>
        private const int WindowSize = 5;

        public static double CalculateMaxLightness(Image<Gray, byte> source)
        {
            var stats = new ImageStatsMinMax();
            stats.Calculate(source);
            // Index 0 is the only channel of a gray image.
            return stats.MaxValues[0];
        }

        public static double CalculateAvgLightness(Image<Gray, byte> source)
        {
            return source.GetAverage().Intensity;
        }

        public static double CalculateAvgLightnessByCorners(Image<Gray, byte> source)
        {
            double result = 0;
            var size = source.Size;
            source.ROI = new Rectangle(0, 0, WindowSize, WindowSize);
            // The four corner means are weighted equally: 10, 20, 30 and 40 give 25.
            result += source.GetAverage().Intensity;

            source.ROI = new Rectangle(size.Width - WindowSize, 0, WindowSize, WindowSize);
            result += source.GetAverage().Intensity;

            source.ROI = new Rectangle(0, size.Height - WindowSize, WindowSize, WindowSize);
            result += source.GetAverage().Intensity;

            source.ROI = new Rectangle(size.Width - WindowSize, size.Height - WindowSize,
                WindowSize, WindowSize);
            result += source.GetAverage().Intensity;

            source.ROI = Rectangle.Empty;
            return result / 4;
        }

        public static double CalculateMinLightnessByCorners(Image<Gray, byte> source)
        {
            // 256 is above any byte value, so the first corner's minimum always replaces it.
            double result = 256;
            var mms = new ImageStatsMinMax();

            source.ROI = new Rectangle(0, 0, WindowSize, WindowSize);
            mms.Calculate(source);
            // The ROI is cleared after each measurement, so the next rectangle is set on the full
            // image.
            source.ROI = Rectangle.Empty;
            result = Math.Min(mms.MinValues[0], result);

            source.ROI = new Rectangle(source.Width - WindowSize, 0, WindowSize, WindowSize);
            mms.Calculate(source);
            source.ROI = Rectangle.Empty;
            result = Math.Min(mms.MinValues[0], result);

            source.ROI = new Rectangle(0, source.Height - WindowSize, WindowSize, WindowSize);
            mms.Calculate(source);
            source.ROI = Rectangle.Empty;
            result = Math.Min(mms.MinValues[0], result);

            source.ROI = new Rectangle(source.Width - WindowSize, source.Height - WindowSize, 
                WindowSize, WindowSize);
            mms.Calculate(source);
            source.ROI = Rectangle.Empty;
            result = Math.Min(mms.MinValues[0], result);

            return result;
        }

        public static double CalculateMinLightnessBySides(Image<Gray, byte> source)
        {
            double result = 256;
            var mms = new ImageStatsMinMax();

            // Top and bottom strips span the full width, and left and right span the full height,
            // so the corners fall in two strips.
            source.ROI = new Rectangle(0, 0, source.Width, WindowSize);
            mms.Calculate(source);
            source.ROI = Rectangle.Empty;
            result = Math.Min(mms.MinValues[0], result);

            source.ROI = new Rectangle(source.Width - WindowSize, 0, WindowSize, source.Height);
            mms.Calculate(source);
            source.ROI = Rectangle.Empty;
            result = Math.Min(mms.MinValues[0], result);

            source.ROI = new Rectangle(0, source.Height - WindowSize, source.Width, WindowSize);
            mms.Calculate(source);
            source.ROI = Rectangle.Empty;
            result = Math.Min(mms.MinValues[0], result);

            source.ROI = new Rectangle(0, 0, WindowSize, source.Height);
            mms.Calculate(source);
            source.ROI = Rectangle.Empty;
            result = Math.Min(mms.MinValues[0], result);

            return result;
        }

        public static double CalculateAvgLightnessBySides(Image<Gray, byte> source)
        {
            double result = 0;
            var size = source.Size;
            // Each strip's mean counts equally regardless of its length. On a 100×10 image, the
            // 500-pixel top strip weighs the same as the 50-pixel right strip.
            source.ROI = new Rectangle(0, 0, size.Width, WindowSize);
            result += source.GetAverage().Intensity;

            source.ROI = new Rectangle(size.Width - WindowSize, 0, WindowSize, size.Height);
            result += source.GetAverage().Intensity;


            source.ROI = new Rectangle(0, size.Height - WindowSize, size.Width, WindowSize);
            result += source.GetAverage().Intensity;

            source.ROI = new Rectangle(0, 0, WindowSize, size.Height);
            result += source.GetAverage().Intensity;

            source.ROI = Rectangle.Empty;
            // Mean of the four strip means.
            return result / 4;
        }
    }
}
