/*
 * A settings provider keyed by the voice module's id.
 */
using Mars.Common.Profiles;

namespace Mars.inPhoto.Voice
{
	internal class VoiceSettingsProvider : CoreSettingsProvider
	{
		public VoiceSettingsProvider()
			: base(VoiceModuleAppSettings.VoiceModuleId)
		{
		}
	}
}
