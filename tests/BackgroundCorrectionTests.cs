/*
 * Tests BackgroundCorrector on small synthetic bitmaps. Photo draws a 60x40 background, a
 * 3-pixel-wide darker band on the left and a blue 20x16 subject at (20,12). Pixel (50,5) is
 * sampled as background, (30,20) as subject and (1,20) as band. Most checks use ranges or
 * thresholds, and exact equality is asked only where two ways of computing must agree or nothing
 * should change.
 */
using System;
using System.Drawing;
using BackgroundCorrection;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;

namespace Tests
{
    public class BackgroundCorrectionTests : IsolatedTest
    {
        // A grey background with a warm cast, a darker band on the left border and a blue subject.
        static Bitmap Photo(Color background, int bandDarker = 30)
        {
            var bitmap = new Bitmap(60, 40);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(background);
                // Color.FromArgb throws for a negative component, so bandDarker may not exceed the
                // smallest channel. CastGrey less 30 gives 160,148,120, and a bandDarker of 180 on
                // grey 180 gives a black band.
                g.FillRectangle(new SolidBrush(Color.FromArgb(background.R - bandDarker, background.G - bandDarker, background.B - bandDarker)), 0, 0, 3, 40);
                g.FillRectangle(new SolidBrush(Color.FromArgb(40, 60, 120)), 20, 12, 20, 16);
            }
            return bitmap;
        }

        /// <summary>
        /// The warm cast has red above green above blue, so white balance has something to
        /// neutralise.
        /// </summary>
        static readonly Color CastGrey = Color.FromArgb(190, 178, 150);

        static void AssertWhite(Color c)
        {
            // Two levels of slack allow for rounding in the correction.
            Assert.True(c.R >= 253 && c.G >= 253 && c.B >= 253, c.ToString());
        }

        [Fact]
        public void PresetCorrectionMakesTheBackgroundWhiteAndNeutralAndKeepsTheSubject()
        {
            var preset = CorrectionPreset.FindByName("Middle");
            var corrector = new BackgroundCorrector { Bitmap = Photo(CastGrey) };

            corrector.AutoNormalize(preset.NormalizationGain, BackgroundCorrector.GammaCorrection);
            corrector.Whitebalance(preset.WhitebalanceGain);

            AssertWhite(corrector.Bitmap.GetPixel(50, 5));
            // The subject starts at 40,60,120, whose brightness is (120+40)/2/255, about 0.31, so
            // it must stay dark rather than be lifted towards the background.
            Assert.True(corrector.Bitmap.GetPixel(30, 20).GetBrightness() < 0.5f);
        }

        [Fact]
        public void WhitebalanceNeutralisesTheCastAndATableRendersTheSame()
        {
            var once = new BackgroundCorrector { Bitmap = Photo(CastGrey) };
            once.Whitebalance(-2);
            var background = once.Bitmap.GetPixel(50, 5);
            // After balancing, red and blue of the background may differ by at most 2, and green
            // must be nearly full.
            Assert.True(Math.Abs(background.R - background.B) <= 2 && background.G >= 250, background.ToString());

            var twoSteps = new BackgroundCorrector { Bitmap = Photo(CastGrey) };
            twoSteps.WhitebalanceCalcLUT(-2);
            twoSteps.WhitebalanceRender();
            // Computing the table and then rendering must give pixels exactly equal to a single
            // Whitebalance call, on both background and subject.
            Assert.Equal(background, twoSteps.Bitmap.GetPixel(50, 5));
            Assert.Equal(once.Bitmap.GetPixel(30, 20), twoSteps.Bitmap.GetPixel(30, 20));
        }

        [Fact]
        public void WhitebalanceLeavesAFlatImage()
        {
            var flat = new Bitmap(20, 20);
            using (var g = Graphics.FromImage(flat))
                g.Clear(CastGrey);
            var corrector = new BackgroundCorrector { Bitmap = flat };
            corrector.Whitebalance();
            // An image of one colour is left exactly as it was.
            Assert.Equal(CastGrey.ToArgb(), corrector.Bitmap.GetPixel(10, 10).ToArgb());
        }

        [Fact]
        public void NormalizingBySidesStretchesFromTheDarkestBandAndBySidesAvgFromTheMean()
        {
            var bySides = new BackgroundCorrector { Bitmap = Photo(Color.FromArgb(180, 180, 180)) };
            bySides.NormalizeBySides(BackgroundCorrector.NormalizationShift);
            // NormalizeBySides stretches from the darkest side band, so even the band itself
            // becomes white.
            AssertWhite(bySides.Bitmap.GetPixel(1, 20));
            AssertWhite(bySides.Bitmap.GetPixel(50, 5));

            var byAverage = new BackgroundCorrector { Bitmap = Photo(Color.FromArgb(180, 180, 180)) };
            byAverage.NormalizeBySidesAvg(BackgroundCorrector.NormalizationShift);
            AssertWhite(byAverage.Bitmap.GetPixel(50, 5));
            // NormalizeBySidesAvg stretches from the mean, so the band only lightens to between
            // 200 and 240, and the subject stays below 0.7 brightness.
            Assert.InRange(byAverage.Bitmap.GetPixel(1, 20).R, 200, 240);
            Assert.True(byAverage.Bitmap.GetPixel(30, 20).GetBrightness() < 0.7f);

            var blackBand = new BackgroundCorrector { Bitmap = Photo(Color.FromArgb(180, 180, 180), 180) };
            blackBand.NormalizeBySides(BackgroundCorrector.NormalizationShift);
            // A completely black band must still leave the background white.
            AssertWhite(blackBand.Bitmap.GetPixel(50, 5));
        }

        [Fact]
        public void TheCornerAverageMeasuresAllFourCorners()
        {
            var bitmap = new Bitmap(10, 10);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Black);
                g.FillRectangle(Brushes.White, 5, 5, 5, 5);
            }
            var lightness = new Image<Gray, byte>(bitmap);

            // The image is black except for a white lower-right quarter, so one of the four
            // corners reads 255 and the mean is 255/4 = 63.75, compared to 3 decimal places.
            Assert.Equal(255 / 4.0, Normalization.CalculateAvgLightnessByCorners(lightness), 3);
            // The measurement leaves the image at its full 10x10 size.
            Assert.Equal(new Size(10, 10), lightness.Size);
        }

        [Fact]
        public void GammaDarkensMidtonesAndCorrectColorsRaisesSaturation()
        {
            var bitmap = new Bitmap(3, 1);
            bitmap.SetPixel(0, 0, Color.FromArgb(128, 128, 128));
            bitmap.SetPixel(1, 0, Color.Black);
            bitmap.SetPixel(2, 0, Color.White);
            var gamma = new BackgroundCorrector { Bitmap = bitmap };
            gamma.CorrectGamma((decimal)BackgroundCorrector.GammaCorrection);
            // Mid grey 128 must fall to between 95 and 100, while black and white, the ends of the
            // curve, stay fixed.
            Assert.InRange(gamma.Bitmap.GetPixel(0, 0).R, 95, 100);
            Assert.Equal(Color.Black.ToArgb(), gamma.Bitmap.GetPixel(1, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), gamma.Bitmap.GetPixel(2, 0).ToArgb());

            var muted = Color.FromArgb(150, 120, 110);
            var colors = new BackgroundCorrector { Bitmap = Photo(muted) };
            colors.CorrectColors(BackgroundCorrector.GammaCorrection);
            // On a muted reddish background the saturation must rise by more than 0.05.
            Assert.True(colors.Bitmap.GetPixel(50, 5).GetSaturation() > muted.GetSaturation() + 0.05f);
        }

        [Fact]
        public void AutoNormalizeLeavesAnImageWithAFullyWhiteBorder()
        {
            var corrector = new BackgroundCorrector { Bitmap = Photo(Color.White, 0) };

            // With an all-white border, AutoNormalize has nothing to stretch.
            corrector.AutoNormalize(-5, BackgroundCorrector.GammaCorrection);

            var subject = corrector.Bitmap.GetPixel(30, 20);
            // The subject must stay within 2 of its drawn 40,60,120 on each channel.
            Assert.InRange(subject.R, 38, 42);
            Assert.InRange(subject.G, 58, 62);
            Assert.InRange(subject.B, 118, 122);
        }
    }
}
