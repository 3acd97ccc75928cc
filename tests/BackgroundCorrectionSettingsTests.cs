using System;
using System.Configuration;
using System.Linq;
using BackgroundCorrection;
using Mars.Common.Profiles;
using Mars.Common.Tools;
using Xunit;

namespace Tests
{
    public class BackgroundCorrectionSettingsTests : IsolatedTest
    {
        static ApplicationSettingsBase ReadAfresh(ApplicationSettingsBase settings)
        {
            return (ApplicationSettingsBase)Activator.CreateInstance(settings.GetType());
        }

        [Fact]
        public void PresetsComeFromTheDefaultsSavedOnTheFirstRun()
        {
            var presets = CorrectionPreset.Presets.ToList();

            Assert.Equal(new[] { "Low", "Middle", "High" }, presets.Select(p => p.Name));
            Assert.Equal(new[] { "Low", "Middle", "High" }, presets.Select(p => p.Title));
            Assert.Equal(new[] { -3.0, -5.0, -10.0 }, presets.Select(p => p.NormalizationGain));
            Assert.Equal(new[] { -3.0, -5.0, -10.0 }, presets.Select(p => p.WhitebalanceGain));
            var saved = (CorrectionPresets)ReadAfresh(new BackgroundCorrectionAppSettings().ModuleSettings)["Presets"];
            Assert.Equal(-10.0, saved.High.NormalizationGain);
        }

        [Fact]
        public void FindByNameIgnoresCaseAndGivesEmptyForAnUnknownName()
        {
            Assert.Equal("High", CorrectionPreset.FindByName("hIGH").Name);
            Assert.Same(CorrectionPreset.Empty, CorrectionPreset.FindByName("Strongest"));
        }

        [Fact]
        public void ModuleSettingsAreRegisteredRaiseTheirEventsAndAreReadBack()
        {
            var appSettings = new BackgroundCorrectionAppSettings();
            Assert.Equal("BackgroundCorrection", appSettings.ModuleId);
            Assert.Equal(new[] { "Enabled", "Mode", "Preset", "ProcessPreview", "Presets" }, appSettings.ConfigSettings.Keys);
            Assert.All(appSettings.ConfigSettings.Values, type => Assert.Equal(SettingsType.ModuleGeneral, type));

            var raised = "";
            EventHandler<EventArgs<string>> changed = (s, e) => raised += "changed " + e.Data + ";";
            EventHandler<EventArgs<string>> updated = (s, e) => raised += "updated " + e.Data + ";";
            EventHandler saving = (s, e) => raised += "saving;";
            EventHandler modified = (s, e) => raised += "modified;";
            BackgroundCorrectionAppSettings.ProfileChanged += changed;
            BackgroundCorrectionAppSettings.ProfileUpdated += updated;
            BackgroundCorrectionAppSettings.ProfileSaving += saving;
            BackgroundCorrectionAppSettings.LatestProfileModified += modified;
            appSettings.ProfileChangedCallback("Studio");
            appSettings.ProfileUpdatedCallback("Shop");
            appSettings.ProfileSavingCallback();
            appSettings.LatestProfileModifiedCallback();
            BackgroundCorrectionAppSettings.ProfileChanged -= changed;
            BackgroundCorrectionAppSettings.ProfileUpdated -= updated;
            BackgroundCorrectionAppSettings.ProfileSaving -= saving;
            BackgroundCorrectionAppSettings.LatestProfileModified -= modified;
            Assert.Equal("changed Studio;updated Shop;saving;modified;", raised);

            var settings = appSettings.ModuleSettings;
            Assert.Same(settings, new BackgroundCorrectionAppSettings().ModuleSettings);
            settings["Enabled"] = true;
            settings["Preset"] = "High";
            settings.Save();
            var fresh = ReadAfresh(settings);
            Assert.Equal(true, fresh["Enabled"]);
            Assert.Equal("High", fresh["Preset"]);
            Assert.Equal(false, fresh["ProcessPreview"]);
        }
    }
}
