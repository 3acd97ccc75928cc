// Stand-in for System.Speech.Recognition, which Mono lacks: the microphone is the program's
// standard input, one typed line one utterance, matched (case and spacing ignored) against the
// phrases that the loaded grammars allow.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace System.Speech.Recognition
{
    public enum RecognizeMode
    {
        Multiple
    }

    public class SpeechRecognitionEngine
    {
        private readonly List<Grammar> grammars = new List<Grammar>();
        private volatile bool recognizing;
        private Thread listener;

        /// <summary>
        /// The culture is ignored here, while the System.Speech engine picks the installed
        /// recognizer for that culture.
        /// </summary>
        public SpeechRecognitionEngine(CultureInfo culture)
        {
        }

        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

        /// <summary>
        /// From now on each line of the standard input is heard; it is recognised only while
        /// recognition runs.
        /// </summary>
        public void SetInputToDefaultAudioDevice()
        {
            if (listener != null)
                return;
            listener = new Thread(Listen) { IsBackground = true, Name = "Speech input" };
            listener.Start();
        }

        public void LoadGrammar(Grammar grammar)
        {
            lock (grammars)
                grammars.Add(grammar);
        }

        public void UnloadAllGrammars()
        {
            lock (grammars)
                grammars.Clear();
        }

        /// <summary>
        /// The mode is ignored, and recognition goes on until RecognizeAsyncCancel, as it does with
        /// Multiple in System.Speech.
        /// </summary>
        public void RecognizeAsync(RecognizeMode recognizeMode)
        {
            recognizing = true;
        }

        public void RecognizeAsyncCancel()
        {
            // Here recognition only stops, and no RecognizeCompleted event is raised, whereas
            // System.Speech raises one when it is cancelled.
            recognizing = false;
        }

        private void Listen()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (recognizing)
                    Recognize(line);
            }
        }

        private void Recognize(string line)
        {
            Phrase heard;
            lock (grammars)
                heard = grammars.SelectMany(g => g.Phrases).FirstOrDefault(p => p.Key == Phrase.KeyOf(line));
            if (heard == null)
                return;

            var handler = SpeechRecognized;
            if (handler != null)
                handler(this, new SpeechRecognizedEventArgs(new RecognitionResult(heard.Text, heard.Value)));
        }
    }

    public class Grammar
    {
        public Grammar(GrammarBuilder builder)
        {
            Phrases = builder.Phrases.ToList();
        }

        internal IList<Phrase> Phrases { get; private set; }
    }

    /// <summary>
    /// A sequence of words, choices and semantic values, kept as every phrase that it allows.
    /// </summary>
    public class GrammarBuilder
    {
        private List<Phrase> phrases = new List<Phrase> { new Phrase(string.Empty, null) };

        public CultureInfo Culture { get; set; }

        internal IEnumerable<Phrase> Phrases { get { return phrases; } }

        public void Append(string phrase)
        {
            Append(new[] { new Phrase(phrase, null) });
        }

        public void Append(Choices alternateChoices)
        {
            Append(alternateChoices.Phrases);
        }

        public void Append(SemanticResultValue semanticValue)
        {
            Append(new[] { new Phrase(string.Empty, semanticValue.Value) });
        }

        private void Append(IEnumerable<Phrase> next)
        {
            phrases = phrases.SelectMany(first => next, (first, second) => first.Then(second)).ToList();
        }
    }

    public class Choices
    {
        public Choices(params string[] phrases)
        {
            Phrases = phrases.Select(p => new Phrase(p, null)).ToList();
        }

        public Choices(params GrammarBuilder[] alternateChoices)
        {
            Phrases = alternateChoices.SelectMany(g => g.Phrases).ToList();
        }

        internal IList<Phrase> Phrases { get; private set; }
    }

    public class SemanticResultValue
    {
        public SemanticResultValue(object value)
        {
            Value = value;
        }

        internal object Value { get; private set; }
    }

    internal class Phrase
    {
        public Phrase(string text, object value)
        {
            Text = string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            Value = value;
        }

        public string Text { get; private set; }

        public object Value { get; private set; }

        public string Key { get { return KeyOf(Text); } }

        public static string KeyOf(string text)
        {
            return string.Join(" ", text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();
        }

        /// <summary>
        /// This phrase followed by another; the later semantic value wins.
        /// </summary>
        public Phrase Then(Phrase next)
        {
            return new Phrase(Text + " " + next.Text, next.Value ?? Value);
        }
    }

    public class SemanticValue
    {
        internal SemanticValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class RecognitionResult
    {
        internal RecognitionResult(string text, object value)
        {
            Text = text;
            Semantics = new SemanticValue(value);
        }

        public string Text { get; private set; }

        public SemanticValue Semantics { get; private set; }
    }

    public class SpeechRecognizedEventArgs : EventArgs
    {
        internal SpeechRecognizedEventArgs(RecognitionResult result)
        {
            Result = result;
        }

        public RecognitionResult Result { get; private set; }
    }
}
