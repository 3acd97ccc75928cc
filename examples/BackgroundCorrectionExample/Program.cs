/*
 * Takes three arguments, looks the preset up by name, then normalizes the loaded bitmap and
 * white-balances it, in that order. It saves the result and exits with 0, or with 1 on wrong usage
 * or an unknown preset.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using BackgroundCorrection;

namespace BackgroundCorrectionExample
{
    /// <summary>
    /// Whitens the background of a photo: BackgroundCorrectionExample input output preset.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: BackgroundCorrectionExample <input photo> <output.png> <Low|Middle|High>");
                return 1;
            }

            var preset = CorrectionPreset.FindByName(args[2]);
            // An unknown name is recognized by comparing with CorrectionPreset.Empty.
            if (preset == CorrectionPreset.Empty)
            {
                Console.Error.WriteLine("Unknown preset: {0}", args[2]);
                return 1;
            }

            var corrector = new BackgroundCorrector { Bitmap = new Bitmap(args[0]) };
            corrector.AutoNormalize(preset.NormalizationGain, BackgroundCorrector.GammaCorrection);
            corrector.Whitebalance(preset.WhitebalanceGain);
            // The output is always PNG, whatever extension the second argument has.
            corrector.Bitmap.Save(args[1], ImageFormat.Png);
            Console.WriteLine("Corrected with preset {0}: {1}", preset.Title, args[1]);
            return 0;
        }
    }
}
