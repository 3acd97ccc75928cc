/*
 * Holds one bitmap in two working copies, BGR and HLS, and corrects it with lookup tables:
 * lightness normalization, gamma, saturation and white balance. Setting Bitmap rebuilds both
 * copies. Each operation writes its result back through Bitmap, so the next operation starts from
 * the corrected picture. Lightness operations go through FilterLightness on the HLS lightness
 * channel. White balance works on the BGR copy through ChartWhitebalance, either in one call or
 * split in two, where WhitebalanceCalcLUT must run before WhitebalanceRender.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Emgu.CV;
using Emgu.CV.Structure;

namespace BackgroundCorrection
{
    public class BackgroundCorrector
    {
        public const double NormalizationShift = -4;
        public const double GammaCorrection = 1.38;

        Image<Bgr, byte> imageBgr;
        Image<Hls, byte> imageHls;

        Bitmap bitmap;
        public Bitmap Bitmap
        {
            get { return bitmap; }
            set
            {
                bitmap = value;
                BitmapUpdated();
            }
        }

        void BitmapUpdated()
        {
            // Both copies come from the same bitmap, so any edit held only in the other copy is
            // replaced here.
            imageBgr = new Image<Bgr, byte>(bitmap);
            imageHls = new Image<Hls, byte>(bitmap);
        }

        public void Whitebalance(double shift = 0.0)
        {
            balance = new ChartWhitebalance();
            balance.Calculate(imageBgr, shift);
            balance.Render(imageBgr, imageBgr);

            // After a one-step white balance, the table is dropped, so WhitebalanceRender needs a
            // fresh WhitebalanceCalcLUT first.
            balance = null;

            Bitmap = imageBgr.Bitmap;
        }

        public void WhitebalanceCalcLUT(decimal shift)
        {
            balance = new ChartWhitebalance();
            balance.Calculate(imageBgr, (double)shift);
        }

        public void WhitebalanceRender()
        {
            balance.Render(imageBgr, imageBgr);
            Bitmap = imageBgr.Bitmap;
        }

        public void NormalizeBySides(double shift)
        {
            FilterLightness(lightness =>
            {
                var target = Normalization.CalculateMinLightnessBySides(lightness);
                NormalizeLightness(lightness, target, shift);
            });
        }

        public void NormalizeBySidesAvg(double shift)
        {
            FilterLightness(lightness =>
            {
                var target = Normalization.CalculateAvgLightnessBySides(lightness);
                NormalizeLightness(lightness, target, shift);
            });
        }

        static void NormalizeLightness(Image<Gray, byte> image, double target, double shift)
        {
            // Stretches so that the reference lightness plus shift maps to 255. Example: target
            // 200, shift -4 gives factor 255/196 ≈ 1.30, so 196 and above saturate at 255. The
            // divisor is kept at one level or more, so a near-black reference saturates all but 0.
            var factor = 0xff / Math.Max(target + shift, 1);
            var lut = new byte[256, 1];
            for (int i = 0; i < 256; i++)
                lut[i, 0] = (byte)Math.Min((i * factor), 0xff);

            ApplyLUT(image, lut);
        }

        private static void ApplyLUT(Image<Gray, byte> image, byte[,] lut)
        {
            using (var lutMatrix = new Matrix<byte>(lut))
            {
                // Source and destination are the same image, so the table is applied in place.
                CvInvoke.cvLUT(image, image, lutMatrix.Ptr);
            }
        }

        public void CorrectGamma(decimal gamma)
        {
            FilterLightness(lightness => CorrectGamma(lightness, (double)gamma));
        }

        static void CorrectGamma(Image<Gray, byte> image, double gamma)
        {
            var lut = new byte[256, 1];
            for (int i = 0; i < 256; i++)
            {
                // Example with gamma 1.38: i = 128 gives (0.502)^1.38 ≈ 0.386, times 255 ≈ 98.5,
                // truncated to 98. Gamma above 1 darkens midtones, while 0 and 255 map to
                // themselves.
                lut[i, 0] = (byte)(Math.Pow((double)i / 0xff, gamma) * 0xff);
            }

            ApplyLUT(image, lut);
        }

        void FilterLightness(Action<Image<Gray, byte>> filter)
        {
            // Index 1 is the L channel in HLS order. The filtered channel is written back
            // explicitly, and the HLS image then becomes the new Bitmap, which resyncs the BGR
            // copy.
            var lightness = imageHls[1];
            filter(lightness);
            imageHls[1] = lightness;
            Bitmap = imageHls.Bitmap;
        }

        public void AutoNormalize(double shift, double gamma,
            bool correctGamma = true, bool correctSaturation = true)
        {
            // Forcing the shift to -1 or lower (0 or +2 become -1) makes the divisor smaller than
            // the side average, so every pass stretches lightness upward.
            shift = Math.Min(shift, -1);

            FilterLightness(lightness =>
            {
                double target = 0.0;
                double mid = Normalization.CalculateAvgLightnessBySides(lightness);
                // An all-white border returns at once, which also skips the saturation and gamma
                // steps.
                if (mid >= 255)
                    return;

                // Example: side average 180 with shift -4 gives factor 255/176 ≈ 1.45. The average
                // is re-measured and the stretch repeated until it rises by 0.1 or less.
                while ((mid - target) > 0.1)
                {
                    NormalizeLightness(lightness, mid, shift);
                    target = mid;
                    mid = Normalization.CalculateAvgLightnessBySides(lightness);
                }

                // Saturation is changed in imageHls directly, while lightness is only written back
                // after this filter returns, so both land in the same Bitmap update.
                if (correctSaturation)
                    CorrectSaturation(gamma);

                if (correctGamma)
                    CorrectGamma(lightness, gamma);
            });
        }

        void CorrectSaturation(double gamma)
        {
            var saturation = imageHls[2];
            // Saturation gets the reciprocal exponent: for gamma 1.38 the exponent is about 0.725,
            // which lifts saturation midtones as the lightness gamma darkens them.
            CorrectGamma(saturation, 1.0/gamma);
            imageHls[2] = saturation;
        }

        ChartWhitebalance balance;
        public void CorrectColors(double gamma)
        {
            CorrectSaturation(gamma);

            Bitmap = imageHls.Bitmap;
        }
    }
}
