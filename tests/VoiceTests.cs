using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Speech.Recognition;
using System.Threading;
using System.Windows.Forms;
using Mars.Common.Models;
using Mars.Common.Profiles;
using Mars.Common.Tools;
using Mars.inPhoto.Voice;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Lines typed by a test, read by the speech stand-in as the program's standard input.
    /// </summary>
    class TypedInput : TextReader
    {
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

        public override string ReadLine()
        {
            return Lines.Take();
        }
    }

    public class VoiceTests : IsolatedTest
    {
        /// <summary>
        /// This is static because Console.SetIn is process-wide. One reader serves every test
        /// instance.
        /// </summary>
        static readonly TypedInput input = new TypedInput();
        readonly InPhotoCommandListener listener = InPhotoCommandListener.Instance;
        readonly BlockingCollection<string> raised = new BlockingCollection<string>();

        static VoiceTests()
        {
            Console.SetIn(input);
        }

        public VoiceTests()
        {
            // Recording whether the listener is enabled inside the handler shows that recognition
            // is off while a command runs, and the tests expect no " enabled" suffix.
            listener.CaptureToTwain += (s, e) => raised.Add(e.Data + (listener.Enabled ? " enabled" : ""));
            listener.CaptureToFile += (s, e) => raised.Add(e.Data);
            listener.UpdateAeAf += (s, e) => raised.Add(e.Data);
            listener.Running = true;
        }

        // Types the lines and gives the next command raised, or null when none comes.
        string Say(params string[] lines)
        {
            foreach (var line in lines)
                input.Lines.Add(line);
            string command;
            // Null means no command was raised within 3 seconds.
            if (!raised.TryTake(out command, 3000))
                return null;
            // The listener turns recognition back on once the handlers have run.
            SpinWait.SpinUntil(() => listener.Enabled, 3000);
            return command;
        }

        [Fact]
        public void TheProgramOpensItsTestForm()
        {
            // The entry point of the assembly holding TestForm runs on its own STA thread, as
            // Windows Forms requires. The test waits up to 20 seconds for the form to show and
            // closes it on its UI thread through Invoke, so that Main can return within 10
            // seconds.
            var main = typeof(TestForm).Assembly.EntryPoint;
            var program = new Thread(() => main.Invoke(null, new object[] { new string[0] }));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();

            Assert.True(SpinWait.SpinUntil(() => Application.OpenForms.OfType<TestForm>().Any(f => f.Visible), 20000));
            var form = Application.OpenForms.OfType<TestForm>().Single();
            Assert.Equal("Voice commands", form.Text);
            form.Invoke(new Action(form.Close));
            Assert.True(program.Join(10000));
        }

        [Fact]
        public void ASwitchWordAndAPhraseRaiseTheCommandWithRecognitionOffMeanwhile()
        {
            // The switch word "Camera" and the phrase come on one line.
            Assert.Equal("Capture to TWAIN", Say("Camera take a shot"));
            Assert.True(listener.Enabled);
            Assert.Equal("Capture to file", Say("take a shot", "  camera   SAVE picture "));
            Assert.Equal("Update AE/AF", Say("Camera focus"));
            listener.Enabled = false;
            // While disabled, nothing is raised within the 3-second wait.
            Assert.Null(Say("Camera focus"));
            listener.Enabled = true;
        }

        [Fact]
        public void AnUnknownSemanticValueIsLoggedAndIgnored()
        {
            var log = new StringWriter();
            var console = Console.Error;
            Console.SetError(TextWriter.Synchronized(log));
            var grammar = new GrammarBuilder();
            grammar.Append(new Choices("dance"));
            grammar.Append(new SemanticResultValue("Dance"));
            // SetGrammar is non-public on CommandListener, so reflection loads a grammar whose
            // semantic value "Dance" names no command.
            typeof(CommandListener).GetMethod("SetGrammar", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(listener, new object[] { new Grammar(grammar) });
            try
            {
                Assert.Null(Say("dance"));
                Assert.Contains("Recognized, but unknown command: Dance", log.ToString());
            }
            finally
            {
                Console.SetError(console);
                // Going through None back to Camera leaves the shared listener with the switch
                // word that the other tests type.
                listener.SetControlSwitch("None");
                listener.SetControlSwitch("Camera");
            }
        }

        [Fact]
        public void ReconfiguringChangesThePhrasesThatAreHeard()
        {
            // The first entry of each choices list is the very object used as that command's
            // choices.
            Assert.Same(CommandInfo.CaptureToTwainChoices[0].Variants, CommandInfo.CaptureToTwain.Choices);
            Assert.Same(CommandInfo.CaptureToFileChoices[0].Variants, CommandInfo.CaptureToFile.Choices);
            Assert.Same(CommandInfo.UpdateAeAfChoices[0].Variants, CommandInfo.UpdateAeAf.Choices);
            // A switch name that is not offered throws ArgumentException.
            Assert.Throws<ArgumentException>(() => listener.SetControlSwitch("Computer"));
            try
            {
                listener.SetControlSwitch("None");
                listener.SetCaptureToTwainChoices("Capture");
                listener.SetCaptureToFileChoices("Store");
                listener.SetUpdateAeAfChoices("Update");

                // After the swap the old phrase raises nothing and only the second, new phrase
                // raises the command, with no switch word now.
                Assert.Equal("Capture to TWAIN", Say("take a shot", "take a picture"));
                Assert.Equal("Capture to file", Say("save", "store picture"));
                Assert.Equal("Update AE/AF", Say("focus", "update exposure"));
            }
            finally
            {
                // The listener is a singleton, so these defaults are put back for the other tests.
                listener.SetControlSwitch("Camera");
                listener.SetCaptureToTwainChoices("Shoot");
                listener.SetCaptureToFileChoices("Save");
                listener.SetUpdateAeAfChoices("Focus");
            }
        }

        [Fact]
        public void TheCountdownSpeaksAndTicksOnceASecondAndRefusesAnotherMeanwhile()
        {
            var bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var espeak = Path.Combine(bin, "espeak-ng");
            File.WriteAllText(espeak, "#!/bin/sh\ncat > \"$0.txt\"\n");
            Process.Start("chmod", "+x " + espeak).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);

            var informant = Informant.Instance;
            var ticks = new List<int>();
            var watch = Stopwatch.StartNew();
            var times = new List<long>();
            // Calling Execute during each tick checks that a second countdown is refused while one
            // runs: the ticks must stay 0 to 3 with no repeats.
            EventHandler<EventArgs<int>> onTick = (s, e) =>
            {
                ticks.Add(e.Data);
                times.Add(watch.ElapsedMilliseconds);
                informant.Execute();
            };
            informant.Tick += onTick;
            try
            {
                // While the informant is disabled, Execute gives no ticks.
                Informant.Enabled = false;
                informant.Execute();
                Assert.Empty(ticks);

                Informant.Enabled = true;
                // The ticks are checked after this without any wait, so the test relies on Execute
                // ticking before it returns.
                informant.Execute();
            }
            finally
            {
                informant.Tick -= onTick;
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // Four ticks, each from 800 to 2000 ms after the one before it.
            Assert.Equal(new[] { 0, 1, 2, 3 }, ticks);
            for (int i = 1; i < times.Count; i++)
                Assert.InRange(times[i] - times[i - 1], 800, 2000);
            // The fake espeak-ng runs on its own, so the test waits up to 5 seconds for its file
            // to fill before comparing the trimmed text.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(espeak + ".txt") && File.ReadAllText(espeak + ".txt").Length > 0, 5000));
            Assert.Equal(Informant.Text, File.ReadAllText(espeak + ".txt").Trim());

            var reseted = false;
            EventHandler onReseted = (s, e) => reseted = true;
            informant.Reseted += onReseted;
            // Reset must raise Reseted.
            informant.Reset();
            informant.Reseted -= onReseted;
            Assert.True(reseted);
        }

        [Fact]
        public void ModuleSettingsAreRegisteredRaiseTheirEventsAndAreReadBackByAFreshDomain()
        {
            var appSettings = new VoiceModuleAppSettings();
            Assert.Equal("Voice", appSettings.ModuleId);
            // The module's settings are the Settings.Default singleton itself.
            Assert.Same(Settings.Default, appSettings.ModuleSettings);
            Assert.Equal(new[] { "VoiceControlEnabled", "ControlSwitch", "CaptureToTwain", "CaptureToFile", "UpdateAeAf", "VoiceInformantEnabled", "SapiSupportChecked" },
                appSettings.ConfigSettings.Keys);
            Assert.All(appSettings.ConfigSettings.Values, type => Assert.Equal(SettingsType.User, type));

            Assert.Equal("ProfileChanged Studio;ProfileUpdated Shop;ProfileSaving;LatestProfileModified;",
                BackgroundCorrectionSettingsTests.RaiseEachCallback(appSettings));

            Settings.Default.SapiSupportChecked = true;
            Settings.Default.Save();
            // A new domain has its own Settings.Default, so the value it reads must come from the
            // saved file. The static callback returns the value through the domain's SetData, and
            // this domain reads it with GetData.
            var fresh = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            fresh.DoCallBack(ReadSapiSupportChecked);
            Assert.Equal(true, fresh.GetData("SapiSupportChecked"));
            AppDomain.Unload(fresh);
        }

        static void ReadSapiSupportChecked()
        {
            AppDomain.CurrentDomain.SetData("SapiSupportChecked", Settings.Default.SapiSupportChecked);
        }
    }
}
