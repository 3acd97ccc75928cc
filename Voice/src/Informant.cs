/*
 * Speaks a fixed warning and runs a blocking countdown on the calling thread. Execute starts
 * speech asynchronously and then drives four ticks through an Rx Range. For each tick it raises
 * Tick, pumps WinForms messages and sleeps one second, so the countdown lasts about four seconds
 * (ticks 0 to 3). The Range's completion sets the AutoResetEvent that WaitCompleted waits on.
 * Availability is a static flag cleared when text-to-speech is unsupported or synthesizer setup
 * fails.
 */
using System;
using System.Reactive.Linq;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows.Forms;
using Mars.Common.Logging;
using Mars.Common.Tools;

namespace Mars.inPhoto.Voice
{
	public class Informant
	{
		public const string Text = "Attention. Look into the camera. Shooting.";
		private const int TickCount = 4;
		private static Informant instance;
		public static Informant Instance
		{
			get { return instance ?? (instance = new Informant()); }
		}

		/// <summary>
		/// Static and shared. Nothing here sets it back to true once it is cleared.
		/// </summary>
		private static bool available = true;
		public static bool Available
		{
			get { return available && Instance != null; }
		}

		internal event EventHandler<EventArgs<int>> Tick;
		internal event EventHandler Reseted;

		public static bool Enabled { get; set; }

		private static readonly TimeSpan intervalBetweenCounts = TimeSpan.FromSeconds(1);

		/// <summary>
		/// Reads the setting once, when the type is first used. Later changes reach the informant
		/// only through the Enabled setter.
		/// </summary>
		static Informant()
		{
			Enabled = Settings.Default.VoiceInformantEnabled;
		}

		private SpeechSynthesizer synthesizer;
		private readonly AutoResetEvent completed = new AutoResetEvent(false);
		private bool running = false;

		public Informant()
		{
			if (!OSUtils.IsTtsSupportedByOS())
			{
				Log.Info("Text-to-speech is not supported on the system");
				available = false;
				return;
			}
			InitSynthesizer();
		}

		private void InitSynthesizer()
		{
			try
			{
				synthesizer = new SpeechSynthesizer();
				synthesizer.SetOutputToDefaultAudioDevice();
				Log.Info(string.Format("Informant initialized. Enabled={0}", Enabled));
			}
			catch (Exception e)
			{
				HandleInitError(e);
			}
		}

		private static void HandleInitError(Exception e)
		{
			Log.Error(e.ToString());
			available = false;
			MessageBox.Show(Resources.TextSynthesizer_SpeechSynthIsNotAvailable, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public void Execute()
		{
			// Because Application.DoEvents runs between ticks, a nested Execute call can arrive
			// mid-countdown, and the running flag rejects it.
			if (!Enabled || running)
			{
                Log.DebugFormat("Informant: Execute() rejected: Enabled={0}, running={1}", Enabled, running);
				return;
			}

			Log.Debug("Informant: starting speech");
			synthesizer.SpeakAsync(Text);

			running = true;
			// OnCompleted clears running and signals completed when the Range ends.
			Observable.Range(0, TickCount)
				.Do(x => Log.DebugFormat("Informant: tick {0}", x))
				.Do(OnTick, OnCompleted)
				.Do(_ => Application.DoEvents())
				.ForEach(_ => Delay());

			WaitCompleted();
		}

		private void OnTick(int tick)
		{
			Tick.RaiseSafe(this, new EventArgs<int> {Data = tick});
		}

		private static void Delay()
		{
			Thread.Sleep(intervalBetweenCounts);
		}

		private void OnCompleted()
		{
			Log.Debug("Informant: ticks completed");
			running = false;
			completed.Set();
		}

		private void WaitCompleted()
		{
			completed.WaitOne();
		}

		/// <summary>
		/// Only raises Reseted. It does not stop the speech or the countdown.
		/// </summary>
		public void Reset()
		{
			Log.Debug("Informant: reset");
			Reseted.RaiseSafe(this, EventArgs.Empty);
		}
	}
}
