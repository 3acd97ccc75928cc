/*
 * Core settings provider tied to this module by passing the shared module id constant to its base.
 */
using Mars.Common.Profiles;

namespace BackgroundCorrection
{
    internal class BackgroundCorrectionSettingsProvider : CoreSettingsProvider
    {
        public BackgroundCorrectionSettingsProvider()
            : base(BackgroundCorrectionAppSettings.BackgroundCorrectionModuleId)
        {
        }
    }
}
