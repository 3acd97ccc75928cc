/*
 * Turns recognised speech into three events: capture to TWAIN, capture to file, and update AE/AF.
 * The grammar is an optional control-switch word followed by one phrase from any of the three
 * commands, and each phrase is tagged with its command's Name. A recognised Name is looked up in
 * commandHandlers, and the matching handler raises the event carrying the command's Title. The
 * constructor must call Configure before SetGrammar so the first grammar uses the persisted
 * settings. Each setter rebuilds the grammar and logs the new configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Speech.Recognition;
using System.Text;
using Mars.Common.Logging;
using Mars.Common.Models;
using Mars.Common.Tools;

namespace Mars.inPhoto.Voice
{
	public class InPhotoCommandListener : CommandListener
	{
		private static InPhotoCommandListener instance;
		public static InPhotoCommandListener Instance
		{
			// Created on first access. The internal setter can replace or clear the instance, and
			// the next get builds a fresh one if it was cleared.
			get { return instance ?? (instance = new InPhotoCommandListener()); }
			internal set { instance = value; }
		}
		public static bool SpeechRecognitionAvailable
		{
			get { return Instance != null && Instance.Supported; }
		}

		/// <summary>
		/// Holds "None" only until Configure overwrites it from settings. With the default
		/// ControlSwitch setting of 1, it becomes "Camera".
		/// </summary>
		private string controlSwitch = ControlSwitches[0];
		/// <summary>
		/// Keyed by the static CommandInfo objects, but NotifyCommand matches entries by Name
		/// rather than by reference.
		/// </summary>
		private readonly Dictionary<CommandInfo, Action> commandHandlers = new Dictionary<CommandInfo, Action>();


		public event EventHandler<EventArgs<string>> CaptureToTwain;
		public event EventHandler<EventArgs<string>> CaptureToFile;
		public event EventHandler<EventArgs<string>> UpdateAeAf;

		private InPhotoCommandListener()
		{
			Configure();
			SetGrammar();
			InitCommandHandlers();
			Running = Settings.Default.VoiceControlEnabled;
		}

		private void Configure()
		{
			// Settings hold indexes, not values, so an index outside ControlSwitches or a choices
			// list throws here during construction.
			controlSwitch = ControlSwitches[Settings.Default.ControlSwitch];
			// Choices live on static CommandInfo members, so every listener instance shares them.
			CommandInfo.CaptureToTwain.Choices = CommandInfo.CaptureToTwainChoices[Settings.Default.CaptureToTwain].Variants;
			CommandInfo.CaptureToFile.Choices = CommandInfo.CaptureToFileChoices[Settings.Default.CaptureToFile].Variants;
			CommandInfo.UpdateAeAf.Choices = CommandInfo.UpdateAeAfChoices[Settings.Default.UpdateAeAf].Variants;
		}

		protected override void OnStarted()
		{
			LogConfig();
		}

		private void LogConfig()
		{
			var sb = new StringBuilder();
			sb.AppendLine("Voice commands configuration:")
				.Append("\t").AppendLine(GetControlSwitchLog())
				.Append("\t").AppendLine(GetCaptureToTwainLog())
				.Append("\t").AppendLine(GetCaptureToFileLog())
				.Append("\t").Append(GetUpdateAeAfLog());
			Log.InfoFormat(sb.ToString());
		}

		private string GetControlSwitchLog()
		{
			return string.Format("Control switch: {0}", controlSwitch);
		}

		private static string GetCaptureToTwainLog()
		{
			return string.Format("Capture to TWAIN: {0}", string.Join(",", CommandInfo.CaptureToTwain.Choices));
		}

		private static string GetCaptureToFileLog()
		{
			return string.Format("Capture to file: {0}", string.Join(",", CommandInfo.CaptureToFile.Choices));
		}

		private static string GetUpdateAeAfLog()
		{
			return string.Format("Update AE/AF: {0}", string.Join(",", CommandInfo.UpdateAeAf.Choices));
		}

		private static void LogControlChange(string text)
		{
			Log.InfoFormat("Voice control changed: {0}", text);
		}

		private void InitCommandHandlers()
		{
			// Each handler captures this as the sender and passes the command's Title, not its
			// Name, as the event data.
			commandHandlers[CommandInfo.CaptureToTwain] = () => CaptureToTwain.RaiseSafe(this, new EventArgs<string> { Data = CommandInfo.CaptureToTwain.Title });
			commandHandlers[CommandInfo.CaptureToFile] = () => CaptureToFile.RaiseSafe(this, new EventArgs<string> { Data = CommandInfo.CaptureToFile.Title });
			commandHandlers[CommandInfo.UpdateAeAf] = () => UpdateAeAf.RaiseSafe(this, new EventArgs<string> { Data = CommandInfo.UpdateAeAf.Title });
		}

		private void SetGrammar()
		{
			SetGrammar(CreateGrammar());
		}

		private Grammar CreateGrammar()
		{
			var captureToTwainGrammar = GetCommandGrammar(CommandInfo.CaptureToTwain);
			var captureToFileGrammar = GetCommandGrammar(CommandInfo.CaptureToFile);
			var updateAeAfGrammar = GetCommandGrammar(CommandInfo.UpdateAeAf);

			var rootGrammar = GetRootGrammar();
			// The resulting pattern is the switch word, if any, followed by one of the three
			// commands. For example, "Camera" is said first, then a capture-to-file variant.
			rootGrammar.Append(new Choices(captureToTwainGrammar, captureToFileGrammar, updateAeAfGrammar));

			return new Grammar(rootGrammar);
		}

		private GrammarBuilder GetRootGrammar()
		{
			var grammar = new GrammarBuilder
			{
				Culture = Culture,
			};
			// Index 0, "None", means no prefix word, so commands are heard on their own.
			bool controlSwitchRequired = controlSwitch != ControlSwitches[0];
			if (controlSwitchRequired)
			{
				grammar.Append(controlSwitch);
			}
			return grammar;
		}

		private static GrammarBuilder GetCommandGrammar(CommandInfo commandInfo)
		{
			var grammar = new GrammarBuilder
			{
				Culture = Culture,
			};
			grammar.Append(new Choices(commandInfo.Choices));
			// Tags any matched variant so that result.Semantics.Value carries commandInfo.Name,
			// which OnSpeechRecognized casts to string.
			grammar.Append(new SemanticResultValue(commandInfo.Name));
			return grammar;
		}

		protected override void OnSpeechRecognized(RecognitionResult result)
		{
			Log.InfoFormat("Voice command recognised: {0} -> {1}", result.Text, result.Semantics.Value);

			// Enabled is turned off while the handler runs and restored in finally, even if the
			// handler throws.
			bool enabled = Enabled;
			Enabled = false;
			try
			{
				NotifyCommand((string) result.Semantics.Value);
			}
			finally
			{
				Enabled = enabled;
			}
		}

		private void NotifyCommand(string command)
		{
			// Null when no key's Name matches. The command is then logged as a warning and
			// ignored.
			var ci = commandHandlers.Keys.FirstOrDefault(c => c.Name == command);
			if (ci == null)
			{
				Log.Warn(string.Format("Recognized, but unknown command: {0}", command));
				return;
			}
			Log.InfoFormat("Command recognized: {0}", command);
			var handler = commandHandlers[ci];
			handler();
		}

		public void SetControlSwitch(string value)
		{
			// Exact, case-sensitive match against the four known switch words.
			if (!ControlSwitches.Contains(value))
			{
				throw new ArgumentException("Unknown control switch value", "value");
			}
			// Returning early when nothing changed avoids rebuilding the grammar and writing a log
			// entry.
			if (controlSwitch == value) return;

			controlSwitch = value;
			SetGrammar();

			LogControlChange(GetControlSwitchLog());
		}

		public void SetCaptureToTwainChoices(string name)
		{
			// First throws InvalidOperationException when no entry has this name.
			var variants = CommandInfo.CaptureToTwainChoices.First(c => c.Name == name).Variants;

			// If the same Variants object is already set, the grammar is not rebuilt and nothing
			// is logged.
			if (CommandInfo.CaptureToTwain.Choices == variants) return;

			CommandInfo.CaptureToTwain.Choices = variants;
			SetGrammar();

			LogControlChange(GetCaptureToTwainLog());
		}

		public void SetCaptureToFileChoices(string name)
		{
			var variants = CommandInfo.CaptureToFileChoices.First(c => c.Name == name).Variants;

			if (CommandInfo.CaptureToFile.Choices == variants) return;

			CommandInfo.CaptureToFile.Choices = variants;
			SetGrammar();

			LogControlChange(GetCaptureToFileLog());
		}

		public void SetUpdateAeAfChoices(string name)
		{
			var variants = CommandInfo.UpdateAeAfChoices.First(c => c.Name == name).Variants;

			if (CommandInfo.UpdateAeAf.Choices == variants) return;

			CommandInfo.UpdateAeAf.Choices = variants;
			SetGrammar();

			LogControlChange(GetUpdateAeAfLog());
		}

		/// <summary>
		/// Settings.ControlSwitch is an index into this array, and entry 0 disables the prefix
		/// word.
		/// </summary>
		public static readonly string[] ControlSwitches = new string[]
		{
			"None",
			"Camera",
			"Select",
			"Function",
		};
	}
}
