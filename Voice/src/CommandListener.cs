/*
 * A derived class gives the grammar through SetGrammar and handles results in OnSpeechRecognized.
 * Running starts and stops the engine, while Enabled only drops results and leaves it listening.
 * When the engine can't be built, Supported stays false, and Running and SetGrammar do nothing.
 */
using System;
using System.Globalization;
using System.Speech.Recognition;
using Mars.Common.Logging;

namespace Mars.inPhoto.Voice
{
	/// <summary>
	/// Owns the speech recognition engine: loads the grammar, starts and stops recognition and
	/// hands each recognised phrase to OnSpeechRecognized while Enabled.
	/// </summary>
	public abstract class CommandListener
	{
		private static readonly CultureInfo culture = new CultureInfo("en-US");
		private readonly SpeechRecognitionEngine engine;
		private bool running;

		protected CommandListener()
		{
			// Set before the engine is built, so results are handed on from the start.
			Enabled = true;
			try
			{
				engine = new SpeechRecognitionEngine(Culture);
				engine.SetInputToDefaultAudioDevice();
				engine.SpeechRecognized += EngineOnSpeechRecognized;
				Supported = true;
			}
			catch (Exception e)
			{
				Log.Error(string.Format("Speech recognition is not available: {0}", e));
			}
		}

		public static CultureInfo Culture
		{
			get { return culture; }
		}

		public bool Supported { get; private set; }

		public bool Enabled { get; set; }

		public bool Running
		{
			get { return running; }
			set
			{
				// Setting the value it already has does nothing, so RecognizeAsync is never
				// started a second time while it runs.
				if (!Supported || running == value)
					return;
				running = value;
				if (running)
				{
					// Multiple keeps recognising after each phrase instead of stopping at the
					// first.
					engine.RecognizeAsync(RecognizeMode.Multiple);
					OnStarted();
				}
				else
					engine.RecognizeAsyncCancel();
			}
		}

		protected virtual void OnStarted()
		{
		}

		protected abstract void OnSpeechRecognized(RecognitionResult result);

		protected void SetGrammar(Grammar grammar)
		{
			if (!Supported)
				return;
			// Unloading first leaves the new grammar as the only one active.
			engine.UnloadAllGrammars();
			engine.LoadGrammar(grammar);
		}

		private void EngineOnSpeechRecognized(object sender, SpeechRecognizedEventArgs e)
		{
			if (Enabled)
				OnSpeechRecognized(e.Result);
		}
	}
}
