/*
 * Tests for the background-correction module's settings: the three presets written as defaults on
 * the first run, case-insensitive preset lookup, and the module's app settings object. ReadAfresh
 * gives a new instance of a settings class, so a test can tell a saved value from one held in
 * memory. RaiseEachCallback attaches to four static events, calls the matching profile callbacks
 * and returns what was raised, and VoiceTests uses it for the voice module too.
 */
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
        /// <summary>
        /// A new instance of the same ApplicationSettingsBase subclass has no cached values, so its
        /// indexer loads them from the saved user configuration.
        /// </summary>
        static ApplicationSettingsBase ReadAfresh(ApplicationSettingsBase settings)
        {
            return (ApplicationSettingsBase)Activator.CreateInstance(settings.GetType());
        }

        // Calls each profile callback and gives the static events raised, in order, with their data.
        internal static string RaiseEachCallback(ModuleAppSettings appSettings)
        {
            var raised = "";
            // These are looked up as static events: handlers are added with a null target, which
            // works only for static events.
            var events = new[] { "ProfileChanged", "ProfileUpdated", "ProfileSaving", "LatestProfileModified" }
                .Select(name => appSettings.GetType().GetEvent(name)).ToList();
            // Each event's delegate type decides what is recorded. A plain EventHandler adds only
            // the name, and EventHandler<EventArgs<string>> adds the data too, so
            // ProfileChangedCallback("Studio") gives "ProfileChanged Studio;".
            var handlers = events.Select(e => e.EventHandlerType == typeof(EventHandler)
                ? (Delegate)new EventHandler((s, a) => raised += e.Name + ";")
                : new EventHandler<EventArgs<string>>((s, a) => raised += e.Name + " " + a.Data + ";")).ToList();
            for (int i = 0; i < events.Count; i++)
                events[i].AddEventHandler(null, handlers[i]);
            appSettings.ProfileChangedCallback("Studio");
            appSettings.ProfileUpdatedCallback("Shop");
            appSettings.ProfileSavingCallback();
            appSettings.LatestProfileModifiedCallback();
            // The handlers are detached so that these static events don't keep calling this
            // closure during later tests.
            for (int i = 0; i < events.Count; i++)
                events[i].RemoveEventHandler(null, handlers[i]);
            return raised;
        }

        [Fact]
        public void PresetsComeFromTheDefaultsSavedOnTheFirstRun()
        {
            var presets = CorrectionPreset.Presets.ToList();

            Assert.Equal(new[] { "Low", "Middle", "High" }, presets.Select(p => p.Name));
            Assert.Equal(new[] { "Low", "Middle", "High" }, presets.Select(p => p.Title));
            Assert.Equal(new[] { -3.0, -5.0, -10.0 }, presets.Select(p => p.NormalizationGain));
            Assert.Equal(new[] { -3.0, -5.0, -10.0 }, presets.Select(p => p.WhitebalanceGain));
            // Reading through a fresh instance shows that the first-run defaults reached the
            // store, not just memory.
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

            Assert.Equal("ProfileChanged Studio;ProfileUpdated Shop;ProfileSaving;LatestProfileModified;", RaiseEachCallback(appSettings));

            var settings = appSettings.ModuleSettings;
            // Two app-settings objects share one ModuleSettings instance.
            Assert.Same(settings, new BackgroundCorrectionAppSettings().ModuleSettings);
            settings["Enabled"] = true;
            settings["Preset"] = "High";
            settings.Save();
            var fresh = ReadAfresh(settings);
            Assert.Equal(true, fresh["Enabled"]);
            Assert.Equal("High", fresh["Preset"]);
            // ProcessPreview was never set, so the fresh instance reads its default, false.
            Assert.Equal(false, fresh["ProcessPreview"]);
        }
    }
}
