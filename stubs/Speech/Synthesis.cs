// Stand-in for System.Speech.Synthesis, which Mono lacks: the loudspeaker is Debian's espeak-ng,
// which is handed the text and speaks it while the caller goes on.
using System.Diagnostics;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer
    {
        public void SetOutputToDefaultAudioDevice()
        {
        }

        public void SpeakAsync(string textToSpeak)
        {
            var startInfo = new ProcessStartInfo("espeak-ng", "--stdin")
            {
                UseShellExecute = false,
                RedirectStandardInput = true
            };
            using (var espeak = Process.Start(startInfo))
            {
                espeak.StandardInput.WriteLine(textToSpeak);
                espeak.StandardInput.Close();
            }
        }
    }
}
