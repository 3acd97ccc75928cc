/*
 * Default gain pairs for the three correction presets, kept as an object stored in application
 * settings.
 */
namespace BackgroundCorrection
{
    public class CorrectionPresets
    {
        /// <summary>
        /// Each preset uses the same value for both gains: -3, -5 and -10.
        /// </summary>
        static readonly PresetData low = new PresetData(-3, -3);
        static readonly PresetData middle = new PresetData(-5, -5);
        static readonly PresetData high = new PresetData(-10, -10);

        public class PresetData
        {
            public double NormalizationGain { get; set; }
            public double WhitebalanceGain { get; set; }
            
            public PresetData()
            {
            }

            public PresetData(double normalizationGain, double whitebalanceGain)
            {
                NormalizationGain = normalizationGain;
                WhitebalanceGain = whitebalanceGain;
            }
        }

        public PresetData Low { get; set; }
        public PresetData Middle { get; set; }
        public PresetData High { get; set; }

        public CorrectionPresets()
        {
            // These properties reference the shared static objects, so changing a gain through one
            // instance changes it for every default instance in the process.
            Low = low;
            Middle = middle;
            High = high;
        }
    }
}
