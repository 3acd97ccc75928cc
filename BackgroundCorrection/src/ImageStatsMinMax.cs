using System.Drawing;
using Emgu.CV;

namespace BackgroundCorrection
{
    /*
     * ImageStatsMinMax must be used to find minimum- and maximum- values in image because
     * Image.MinMax using passings values option (no possibility return image to stack).
     */
    struct ImageStatsMinMax
    {
        private double[] minValues;
        private double[] maxValues;
        private Point[] minLocations;
        private Point[] maxLocations;

        public double[] MinValues { get { return minValues; } }
        public double[] MaxValues { get { return maxValues; } }
        public Point[] MinLocations { get { return minLocations; } }
        public Point[] MaxLocations { get { return maxLocations; } }

        /// <summary>
        /// Fills per-channel arrays; on an image with a region set, the results cover only that
        /// region.
        /// </summary>
        public void Calculate<TColor, TDepth>(Image<TColor, TDepth> image)
            where TColor : struct, IColor
            where TDepth : new()
        {
            image.MinMax(out minValues, out maxValues, out minLocations, out maxLocations);
        }
    }
}
