/*
 * Builds a per-channel white balance lookup table from the brightest and darkest small blocks of
 * an image, then applies it to a BGR image. Calculate converts the chosen white and black to
 * linear light with the inverse of the Rec. 709 transfer curve. It then derives gains that map
 * black to 0 and white to 1, and re-encodes each of the 256 input levels through the forward curve
 * into the lut field. Render must follow Calculate. It does nothing when the last Calculate found
 * a channel whose white is not brighter than its black.
 */
using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace BackgroundCorrection
{
    internal class ChartWhitebalance
    {
        public enum Chart
        {
            AbsoluteBlackandWhite,
            MacBethColorCheckerChart,
            QP201,
            Medicol104
        }

        public enum Settings
        {
            ChartName,
            UseSecondary,
            AutoBlackWhite,
            Info
        }
        const Chart SelectedChart = Chart.AbsoluteBlackandWhite;

        Bgr white;
        /// <summary>
        /// When true, the table pins the black sample to zero as well as white to full scale; when
        /// false, only a white gain is applied.
        /// </summary>
        bool useBlack = true;
        Bgr black;
        bool applyLUT;
        /// <summary>
        /// When true, Calculate searches the image for white and black; when false, it reuses the
        /// white and black already stored.
        /// </summary>
        bool autoBlackWhite = true;

        public void Calculate(Image<Bgr, byte> source, double shift)
        {
            var imageBounds = new Rectangle(Point.Empty, source.Size);
            Calculate(source, imageBounds, shift);
        }

        public void Calculate(Image<Bgr, byte> source, Rectangle bounds, double shift)
        {
            if (autoBlackWhite)
            {
                // The shift is tripled because intensities are sums of three channels. With shift
                // -4, a later block replaces white only if it is more than 12 summed levels
                // brighter, so earlier bright blocks win ties.
                var underShift = shift * 3;
                // Seeds are the opposite extremes, so blocks brighter or darker than them can
                // replace them.
                white = new Bgr(Color.Black);
                black = new Bgr(Color.White);

                double whiteMaxIntensity = white.Red + white.Green + white.Blue;
                double blackMinIntensity = black.Red + black.Green + black.Blue;
                // 5×5 blocks step by 3 pixels and overlap by 2. For height 20, y runs 0, 3, …, 12,
                // so the last block covers rows 12–16.
                for (int y = bounds.Top; y <= bounds.Bottom - 6; y += 3)
                {
                    for (int x = bounds.Left; x <= bounds.Right - 6; x += 3)
                    {
                        var testBounds = new Rectangle(x, y, 5, 5);
                        source.ROI = testBounds;

                        var avg = source.GetAverage();
                        double intensity = avg.Red + avg.Green + avg.Blue;
                        if (intensity + underShift > whiteMaxIntensity)
                        {
                            white = avg;
                            whiteMaxIntensity = intensity;
                        }

                        if (intensity < blackMinIntensity)
                        {
                            black = avg;
                            blackMinIntensity = intensity;
                        }
                    }
                }

                // The ROI is cleared so later operations on source see the whole image again.
                source.ROI = Rectangle.Empty;
            }

            // The default scale of 255 turns byte levels into 0..1 linear values.
            Bgr actualWhite = InverseGammaCorrection(white);
            Bgr actualBlack = InverseGammaCorrection(black);
            var actual = actualWhite.MCvScalar.ToArray();
            var low = actualBlack.MCvScalar.ToArray();
            for (int i = 0; i <= 2; i++)
            {
                // For example, a flat image gives the same block for white and black. Then no
                // table is built, and Render leaves images unchanged until a later Calculate
                // succeeds.
                if (actual[i] <= low[i])
                {
                    applyLUT = false;
                    return;
                }
            }

            // Compute Correction.  It is performed in linear domain.
            var target = new double[] { 1, 1, 1 };
            var targetBlack = new double[3]; // Black should be black.
            if (useBlack)
            {
                var gain = new double[3];
                for (int i = 0; i <= 2; i++)
                    gain[i] = (target[i] - targetBlack[i]) / (actual[i] - low[i]);

                for (int i = 0; i <= 255; i++)
                {
                    var transform = InverseGammaCorrection(i);
                    for (int ch = 0; ch <= 2; ch++)
                        lut[i, ch] = (byte)Math.Min(Math.Round(GammaCorrection((transform - low[ch]) * gain[ch] + targetBlack[ch])), 255);
                }
            }
            else
            {
                var gain = new double[3];
                for (int i = 0; i <= 2; i++)
                    gain[i] = target[i] / actual[i];

                for (int i = 0; i <= 255; i++)
                {
                    var transform = InverseGammaCorrection(i);
                    for (int ch = 0; ch <= 2; ch++)
                        lut[i, ch] = (byte)Math.Min(Math.Round(GammaCorrection(transform * gain[ch])), 255);
                }
            }

            applyLUT = true;
        }

        public void Render(Image<Bgr, byte> dst, Image<Bgr, byte> src)
        {
            var imageBounds = new Rectangle(Point.Empty, src.Size);
            Render(dst, src, imageBounds);
        }

        /// <summary>
        /// Copies one channel's column into a 256×1 table for a single-channel cvLUT call.
        /// </summary>
        private byte[,] GetLut(int channel)
        {
            var temp = new byte[256, 1];
            for (int i = 0; i <= 255; i++)
                temp[i, 0] = lut[i, channel];
            return temp;
        }

        /// <summary>
        /// Each of the three channels of src is taken out, passed through its own column of the
        /// table and written back.
        /// </summary>
        public void Render(Image<Bgr, byte> dst, Image<Bgr, byte> src, Rectangle bounds)
        {
            if (!applyLUT)
                return;

            for (int i = 0; i < 3; i++)
            {
                var lut = GetLut(i);
                using (var lutMatrix = new Matrix<byte>(lut))
                {
                    var image = src[i];
                    CvInvoke.cvLUT(image, image, lutMatrix);
                    src[i] = image;
                }
            }
        }

        readonly byte[,] lut = new byte[256, 3];

        public double[] GammaCorrection(double[] value, double scale = 255)
        {
            var result = new double[value.Length];
            for (int i = 0; i <= value.Length - 1; i++)
            {
                result[i] = GammaCorrection(value[i], scale);
            }
            return result;
        }

        public double GammaCorrection(double value, double scale = 255)
        {
            if (value > 0.018)
            {
                if (value >= 1)
                    return scale;
                // Rec. 709 encoding: example 0.5 gives 1.099·0.5^0.45 − 0.099 ≈ 0.706, times 255 ≈
                // 180. Inputs of 1 or more clamp to scale, and negative inputs clamp to 0.
                return (1.099 * Math.Pow(value, 0.45) - 0.099) * scale;
            }
            else
            {
                if (value < 0)
                    return 0;
                return 4.5 * value * scale;
            }
        }

        public double InverseGammaCorrection(double value, double scale = 255)
        {
            if (scale != 1)
                value = value / scale;
            // 0.081 is 4.5 × 0.018, where the forward curve switches pieces, and 2.2222 is about
            // 1/0.45. Example: 128 → 0.502 → about 0.26 linear.
            if (value <= 0.081)
                return value / 4.5;
            return Math.Pow((value + 0.099) / 1.099, 2.22222222);
        }

        private Bgr InverseGammaCorrection(Bgr value)
        {
            return new Bgr
            {
                Red = InverseGammaCorrection(value.Red),
                Green = InverseGammaCorrection(value.Green),
                Blue = InverseGammaCorrection(value.Blue)
            };
        }
    }
}
