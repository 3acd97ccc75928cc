/*
 * Exposes three named correction presets, Low, Middle and High, built from the CorrectionPresets
 * object kept in application settings, plus an Empty fallback. The static constructor creates
 * Empty, then the list, then loads. If no presets are stored yet, defaults are saved first.
 * Initialize is public so callers can reload; LoadPresets clears and refills the list. FindByName
 * returns Empty for any unmatched name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BackgroundCorrection.Properties;

namespace BackgroundCorrection
{
    public class CorrectionPreset
    {
        public static readonly CorrectionPreset Empty;
        static readonly List<CorrectionPreset> presets;

        public static IEnumerable<CorrectionPreset> Presets { get { return presets; } }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public double NormalizationGain { get; private set; }

        public double WhitebalanceGain { get; private set; }

        static CorrectionPreset()
        {
            // The parameterless PresetData leaves both gains at 0.
            Empty = new CorrectionPreset(new CorrectionPresets.PresetData(),
                "Empty", "Empty");

            // The list must exist before Initialize, because LoadPresets clears it.
            presets = new List<CorrectionPreset>();
            Initialize();
        }

        public static void Initialize()
        {
            if (Settings.Default.Presets == null)
                SaveDefaultPresets();

            LoadPresets();
        }

        private static void LoadPresets()
        {
            presets.Clear();
            // Name is the fixed key FindByName matches; Title comes from resources and is what
            // ToString shows.
            presets.Add(new CorrectionPreset(Settings.Default.Presets.Low, "Low", Resources.Presets_Low));
            presets.Add(new CorrectionPreset(Settings.Default.Presets.Middle, "Middle", Resources.Presets_Middle));
            presets.Add(new CorrectionPreset(Settings.Default.Presets.High, "High", Resources.Presets_High));
        }

        private static void SaveDefaultPresets()
        {
            Settings.Default.Presets = new CorrectionPresets();
            Settings.Default.Save();
        }

        public static CorrectionPreset FindByName(string profileName)
        {
            // The match ignores case and culture, so "low" finds Low. A null or unknown name
            // matches nothing and yields Empty.
            return Presets.SingleOrDefault(e => e.Name.Equals(profileName, StringComparison.InvariantCultureIgnoreCase))
                ?? Empty;
        }

        private CorrectionPreset(CorrectionPresets.PresetData data,
            string name, string title)
        {
            NormalizationGain = data.NormalizationGain;
            WhitebalanceGain = data.WhitebalanceGain;

            Name = name;
            Title = title;
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
