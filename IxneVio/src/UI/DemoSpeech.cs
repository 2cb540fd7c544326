/*
 * Speaks German demo captions through the .NET speech synthesizer, either live on the default
 * audio device or, when a record folder is given, into one WAV file per announcement with an entry
 * in a timeline file. Each text first runs through a table of pronunciation rewrites. In live mode
 * a task per prompt completes on the synthesizer's completion event. In record mode the task lasts
 * as long as the recorded audio. Every new announcement cancels the previous one first.
 */
using System.Globalization;
using System.IO;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// Deutsche Sprachausgabe für die Demo (.NET-Sprachsynthese/SAPI). Aussprachehilfen
    /// ersetzen im gesprochenen Text Strg+, IxneVio und CC/BCC.
    /// Auf Wunsch wird jede Ansage als WAV-Datei aufgezeichnet und mit
    /// Zeitmarke in einer Zeitleiste vermerkt.
    /// </summary>
    internal sealed class DemoSpeech : IDisposable
    {
        private static readonly CultureInfo German = new CultureInfo("de-DE");

        // Gesprochene Fassung: Erklärungen, "Strg+X" und "IxneVio" werden sonst Buchstabe für Buchstabe gelesen
        private static readonly (Regex Pattern, string With)[] Pronunciations =
        {
            (new Regex(@"Strg\+Umschalt\+"), "Steuerung Umschalt "),
            (new Regex(@"Strg\+"), "Steuerung "),
            (new Regex(@"\(Einfg\)"), "(Einfügen-Taste)"),
            (new Regex(@"\bIxneVio\b"), "D C E-Mail-Client"),
            (new Regex(@"\bwelnotix\.at/email-client\b"), "WelnoTix punkt at Schrägstrich E-Mail-Client"),
            (new Regex(@"\bWelnoTix\.at\b"), "WelnoTix punkt at"),
            (new Regex(@"\bCc/Bcc\b"), "Cc und Bcc"),
            (new Regex(@"\bMongoDB\b"), "Mongo D B"),
            (new Regex(@"\{\{|\}\}"), string.Empty), // Platzhalter-Klammern
            (new Regex(@"\s*[–→]\s*"), ", "), // Pausen im Erklärungstext
            (new Regex(@"…"), string.Empty),
        };

        private readonly SpeechSynthesizer _synth = new SpeechSynthesizer();
        private readonly string _recordFolder;
        /// <summary>
        /// Pending live announcement; completed by SpeakCompleted, by Cancel, or on a speak
        /// failure.
        /// </summary>
        private TaskCompletionSource _current;
        /// <summary>
        /// Identifies which prompt _current belongs to, so a late completion of an older prompt
        /// does not finish a newer task.
        /// </summary>
        private Prompt _currentPrompt;
        private CancellationTokenSource _recordCts;
        private int _recordIndex;

        public DemoSpeech(double timeFactor, string recordFolder = null)
        {
            // Prefers an enabled de-DE voice, then any enabled voice whose culture is German; if
            // neither exists the synthesizer keeps its default voice.
            var voice = _synth.GetInstalledVoices(German).FirstOrDefault(v => v.Enabled)
                        ?? _synth.GetInstalledVoices()
                            .FirstOrDefault(v => v.Enabled && v.VoiceInfo.Culture.TwoLetterISOLanguageName == "de");
            if (voice != null)
                _synth.SelectVoice(voice.VoiceInfo.Name);
            // Beim Aufnehmen festes Tempo, damit Audio (WAV) und Pausen zueinander passen
            _synth.Rate = recordFolder != null ? 1 : timeFactor > 1.2 ? -2 : timeFactor < 0.8 ? 2 : 0;

            _recordFolder = recordFolder;
            if (recordFolder != null)
            {
                // Jeder Aufnahmelauf beginnt mit einer leeren Zeitleiste; die Zeitmarken werden fortgeschrieben
                Directory.CreateDirectory(recordFolder);
                File.WriteAllText(Path.Combine(recordFolder, "timeline.txt"), string.Empty);
            }
            else
            {
                _synth.SetOutputToDefaultAudioDevice();
                _synth.SpeakCompleted += (_, e) => { if (e.Prompt == _currentPrompt) _current?.TrySetResult(); };
            }
        }

        /// <summary>Steht in Windows eine deutsche Stimme bereit?</summary>
        public static bool IsAvailable
        {
            get
            {
                // Uses a throwaway synthesizer; any exception is logged and reported as no voice
                // available.
                try
                {
                    using var synth = new SpeechSynthesizer();
                    return synth.GetInstalledVoices().Any(v => v.Enabled && v.VoiceInfo.Culture.TwoLetterISOLanguageName == "de");
                }
                catch (Exception exception)
                {
                    Log.Error("Sprachausgabe", exception);
                    return false;
                }
            }
        }

        /// <summary>Spricht den Text; der Aufruf endet, wenn die Ansage zu Ende ist.</summary>
        public Task SpeakAsync(string text, string chapter = "")
        {
            // Stops any running speech or recording wait and completes its task before the new
            // announcement starts.
            Cancel();
            if (_recordFolder != null)
                return RecordAsync(text, chapter);

            // Continuations run asynchronously, so awaiting code does not execute inline on the
            // synthesizer's event thread.
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _current = tcs;
            try
            {
                var prompt = new Prompt(Spoken(text));
                _currentPrompt = prompt;
                _synth.SpeakAsync(prompt); // Asynchron, damit der Demo-Rhythmus (Pausen zwischen Zeilen) einhaltbar bleibt
            }
            catch (Exception exception)
            {
                Log.Error("Sprachausgabe", exception);
                // A failed speak completes the task anyway, so the demo keeps going without audio.
                tcs.TrySetResult();
            }
            return tcs.Task;
        }

        private static string Spoken(string text)
        {
            foreach (var (pattern, with) in Pronunciations)
                text = pattern.Replace(text, with);
            return text;
        }

        // Gesprochenen Text als WAV aufzeichnen: ohne Lautsprecher, mit Zeitmarke je Takt
        private async Task RecordAsync(string text, string chapter)
        {
            // Only the trailing delay is cancellable; the synchronous Speak call inside the lock
            // runs to the end.
            var cts = new CancellationTokenSource();
            _recordCts = cts;
            // Numbering continues across calls, giving step-001.wav, step-002.wav and so on.
            string file = $"step-{++_recordIndex:D3}.wav";
            string path = Path.Combine(_recordFolder, file);
            try
            {
                await Task.Run(() =>
                {
                    // Dispose takes the same lock, so the synthesizer cannot be disposed during a
                    // recording.
                    lock (_synth)
                    {
                        _synth.SetOutputToWaveFile(path, new SpeechAudioFormatInfo(44100, AudioBitsPerSample.Sixteen, AudioChannel.Mono));
                        _synth.Speak(Spoken(text));
                        // Detaches the wave file before its length is read below.
                        _synth.SetOutputToNull();
                    }
                });
                // Tab-separated line of UTC ticks after the recording, file name, chapter and
                // text; OneLine keeps tabs and newlines in the text from breaking the columns.
                File.AppendAllText(Path.Combine(_recordFolder, "timeline.txt"),
                    $"{DateTime.UtcNow.Ticks}\t{file}\t{OneLine(chapter)}\t{OneLine(text)}{Environment.NewLine}");
                // Ende der aufgezeichneten Stimme plus kurzer Nachlauf
                double seconds = (new FileInfo(path).Length - 44) / 88200.0 + 0.3;
                // Example: 882044 bytes minus the 44-byte header, divided by 88200 bytes per
                // second (44100 samples × 2 bytes, mono), gives 10 s plus 0.3 s, so 10.3 s.
                await Task.Delay(TimeSpan.FromSeconds(seconds), cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Log.Error("Sprachausgabe (Aufnahme)", exception);
            }
        }

        private static string OneLine(string text)
            => Regex.Replace(text, @"[\t\r\n]+", " ");

        /// <summary>Bricht die laufende (oder kommende) Ansage ab.</summary>
        public void Cancel()
        {
            _recordCts?.Cancel();
            // In record mode the synthesizer is not cancelled; only the delay is ended through
            // _recordCts.
            if (_recordFolder == null)
            {
                try
                {
                    _synth.SpeakAsyncCancelAll();
                }
                catch (Exception exception) when (exception is InvalidOperationException or OperationCanceledException)
                {
                    // Kein Vorlesen im Gange
                }
                // Completes the pending task even if no completion event follows for the cancelled
                // prompt.
                _current?.TrySetResult();
            }
        }

        public void Dispose()
        {
            Cancel();
            lock (_synth)
                _synth.Dispose();
        }
    }
}
