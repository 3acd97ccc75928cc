/*
 * Registers the background correction module's general settings (Enabled, Mode, Preset,
 * ProcessPreview, Presets) with the module settings base, and exposes the profile lifecycle hooks
 * as callbacks that raise static events. Each callback property returns a new delegate that raises
 * the matching event with this instance as sender. Profile name callbacks put the name in
 * EventArgs<string>.Data. The module id constant is also what the settings provider passes to its
 * base.
 */
using System;
using System.Configuration;
using Mars.Common.Profiles;
using Mars.Common.Tools;

namespace BackgroundCorrection
{
    public class BackgroundCorrectionAppSettings : ModuleAppSettings
    {
        public const string BackgroundCorrectionModuleId = "BackgroundCorrection";

        /// <summary>
        /// The empty delegate initializer lets each callback raise the event without a null check.
        /// Because the events are static, subscribers stay attached for the process lifetime,
        /// whatever happens to any settings instance.
        /// </summary>
        public static event EventHandler<EventArgs<string>> ProfileChanged =
            delegate { };

        public static event EventHandler<EventArgs<string>> ProfileUpdated =
            delegate { };

        public static event EventHandler ProfileSaving =
            delegate { };

        public static event EventHandler LatestProfileModified =
            delegate { };

        public BackgroundCorrectionAppSettings()
        {
            // Only these five settings of Properties.Settings are passed to AddConfigSettings as
            // general module settings.
            var settingsGlobal = PropertiesFor<Properties.Settings>()
                .Property(_ => _.Enabled)
                .Property(_ => _.Mode)
                .Property(_ => _.Preset)
                .Property(_ => _.ProcessPreview)
                .Property(_ => _.Presets)
                .GetNames();

            AddConfigSettings(settingsGlobal, SettingsType.ModuleGeneral);
        }

        public override string ModuleId { get { return BackgroundCorrectionModuleId; } }

        public override ApplicationSettingsBase ModuleSettings { get { return Properties.Settings.Default; } }
        public override Action<string> ProfileChangedCallback { get { return name => ProfileChanged(this, new EventArgs<string> { Data = name }); } }

        public override Action<string> ProfileUpdatedCallback { get { return name => ProfileUpdated(this, new EventArgs<string> { Data = name }); } }

        public override Action ProfileSavingCallback { get { return () => ProfileSaving(this, EventArgs.Empty); } }

        public override Action LatestProfileModifiedCallback { get { return () => LatestProfileModified(this, EventArgs.Empty); } }
    }
}
