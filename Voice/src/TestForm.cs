/*
 * Builds a two-column layout with one row per control: checkboxes that switch the shared listener
 * and the informant on and off, one drop-down per command choice whose picked name goes to a
 * listener setter, a countdown button beside the tick label, and a list box that fills the
 * remaining height. The constructor subscribes to three listener events and two informant events,
 * and OnFormClosed removes each one, because both objects are static instances that outlive the
 * form. Handlers update controls through OnUi, because the events may come from another thread.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Mars.Common.Models;
using Mars.Common.Tools;

namespace Mars.inPhoto.Voice
{
	/// <summary>
	/// Sets the module's command listener and informant going and shows what they do.
	/// </summary>
	public class TestForm : Form
	{
		private readonly InPhotoCommandListener listener = InPhotoCommandListener.Instance;
		private readonly TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
		private readonly ListBox commands = new ListBox { Dock = DockStyle.Fill };
		private readonly Label tick = new Label { Text = "Tick: -", AutoSize = true, Anchor = AnchorStyles.Left };

		public TestForm()
		{
			Text = "Voice commands";
			ClientSize = new Size(460, 400);

			// A checkbox starts disabled when the listener or informant is not supported, so its
			// state can't be changed from this form.
			var voiceControl = new CheckBox { Text = "Voice control", Checked = listener.Running, Enabled = listener.Supported, AutoSize = true };
			voiceControl.CheckedChanged += (s, e) => listener.Running = voiceControl.Checked;
			var informant = new CheckBox { Text = "Informant", Checked = Informant.Enabled, Enabled = Informant.Available, AutoSize = true };
			informant.CheckedChanged += (s, e) => Informant.Enabled = informant.Checked;
			AddRow(voiceControl, informant);

			// Each stored setting becomes the starting index, so it must lie within the number of
			// choices, or setting SelectedIndex throws ArgumentOutOfRangeException.
			AddChoice("Control switch", InPhotoCommandListener.ControlSwitches, Settings.Default.ControlSwitch, listener.SetControlSwitch);
			AddChoice(CommandInfo.CaptureToTwain.Title, CommandInfo.CaptureToTwainChoices, Settings.Default.CaptureToTwain, listener.SetCaptureToTwainChoices);
			AddChoice(CommandInfo.CaptureToFile.Title, CommandInfo.CaptureToFileChoices, Settings.Default.CaptureToFile, listener.SetCaptureToFileChoices);
			AddChoice(CommandInfo.UpdateAeAf.Title, CommandInfo.UpdateAeAfChoices, Settings.Default.UpdateAeAf, listener.SetUpdateAeAfChoices);

			var countdown = new Button { Text = "Countdown", AutoSize = true, Enabled = Informant.Available };
			countdown.Click += (s, e) =>
			{
				Informant.Instance.Execute();
				Informant.Instance.Reset();
			};
			AddRow(countdown, tick);

			// The list box is added after every AddRow call, into the next free row, and spans
			// both columns. Its 100 percent row takes the height that the auto-sized rows leave.
			layout.Controls.Add(commands, 0, layout.RowCount);
			layout.SetColumnSpan(commands, 2);
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			layout.RowCount++;
			Controls.Add(layout);

			listener.CaptureToTwain += OnCommand;
			listener.CaptureToFile += OnCommand;
			listener.UpdateAeAf += OnCommand;
			Informant.Instance.Tick += OnTick;
			Informant.Instance.Reseted += OnReseted;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			listener.CaptureToTwain -= OnCommand;
			listener.CaptureToFile -= OnCommand;
			listener.UpdateAeAf -= OnCommand;
			Informant.Instance.Tick -= OnTick;
			Informant.Instance.Reseted -= OnReseted;
			base.OnFormClosed(e);
		}

		private void OnCommand(object sender, EventArgs<string> e)
		{
			// Each command is logged after a 24-hour time, such as "14:05:09" followed by the
			// command's data.
			OnUi(() => commands.Items.Add(string.Format("{0:HH:mm:ss} {1}", DateTime.Now, e.Data)));
		}

		private void OnTick(object sender, EventArgs<int> e)
		{
			OnUi(() => tick.Text = "Tick: " + e.Data);
		}

		private void OnReseted(object sender, EventArgs e)
		{
			OnUi(() => tick.Text = "Tick: -");
		}

		private void OnUi(Action action)
		{
			// Invoke blocks the raising thread until the UI thread has run the action.
			if (InvokeRequired)
				Invoke(action);
			else
				action();
		}

		private void AddRow(Control left, Control right)
		{
			layout.Controls.Add(left, 0, layout.RowCount);
			layout.Controls.Add(right, 1, layout.RowCount);
			layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			layout.RowCount++;
		}

		private void AddChoice(string title, CommandChoice[] choices, int selected, Action<string> choose)
		{
			AddChoice(title, choices.Select(c => c.Name).ToArray(), selected, choose);
		}

		private void AddChoice(string title, string[] names, int selected, Action<string> choose)
		{
			var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
			box.Items.AddRange(names);
			// The index is set before the handler is attached, so the initial selection does not
			// call the setter.
			box.SelectedIndex = selected;
			box.SelectedIndexChanged += (s, e) => choose((string)box.SelectedItem);
			AddRow(new Label { Text = title, AutoSize = true, Anchor = AnchorStyles.Left }, box);
		}
	}
}
