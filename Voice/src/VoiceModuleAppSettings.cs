/*
 * Registers the voice module's user-scoped settings with the profile system under the id "Voice".
 * It also turns profile callbacks into static events. The base class receives Settings.Default and
 * the setting names. Each callback property returns a new delegate that raises its event with this
 * instance as the sender.
 */
using System;
using System.Configuration;
using Mars.Common.Models;
using Mars.Common.Profiles;
using Mars.Common.Tools;

namespace Mars.inPhoto.Voice
{
	public class VoiceModuleAppSettings : ModuleAppSettings
	{
		public const string VoiceModuleId = "Voice";

		public VoiceModuleAppSettings()
		{
			// Each name matches a property of Settings.Default, so renaming a setting requires
			// updating this list.
			string[] voiceSettings = {
		    "VoiceControlEnabled",
		    "ControlSwitch",
		    "CaptureToTwain",
		    "CaptureToFile",
		    "UpdateAeAf",
		    "VoiceInformantEnabled",
		    "SapiSupportChecked",
		};
			AddConfigSettings(voiceSettings, SettingsType.User);
		}

		public override string ModuleId
		{
			get { return VoiceModuleId; }
		}

		public override ApplicationSettingsBase ModuleSettings
		{
			get { return Settings.Default; }
		}

		public override Action<string> ProfileChangedCallback
		{
			get { return name => ProfileChanged(this, new EventArgs<string> { Data = name }); }
		}

		public override Action<string> ProfileUpdatedCallback
		{
			get { return name => ProfileUpdated(this, new EventArgs<string> { Data = name }); }
		}

		public override Action ProfileSavingCallback
		{
			get { return () => ProfileSaving(this, EventArgs.Empty); }
		}

		public override Action LatestProfileModifiedCallback
		{
			get { return () => LatestProfileModified(this, EventArgs.Empty); }
		}


		/// <summary>
		/// Each event starts with an empty handler, so the callbacks can invoke it directly without
		/// a null check when nobody has subscribed.
		/// </summary>
		public static event EventHandler<EventArgs<string>> ProfileChanged = (s, e) => { };
		public static event EventHandler<EventArgs<string>> ProfileUpdated = (s, e) => { };

		public static event EventHandler ProfileSaving = (s, e) => { };
		public static event EventHandler LatestProfileModified = (s, e) => { };

	}
}
