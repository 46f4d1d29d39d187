using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reactive.Linq;
using System.Threading;
using EvsaRix.App.Enigne;
using EvsaRix.Platform.Interfaces.FileHandler;
using NAudio.Wave;
using ObsaVia.DTO.Device;
using Xamarin.Forms;
using Xunit;

namespace EvsaRix.Tests
{
    /// <summary>
    /// Steps shared by the practice and calibration tests: opening a default song as a guest,
    /// the microphone and headphone settings of the phone stand-in, generated WAV files, and a
    /// look at the page on top.
    /// </summary>
    public abstract class PracticeTest : PhoneTest, IDisposable
    {
        protected const int Rate = 22050;
        readonly List<string> files = new List<string>();

        protected PracticeTest(PhoneFixture fixture) : base(fixture)
        {
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EVSARIX_MIC", null);
            Environment.SetEnvironmentVariable("EVSARIX_HEADPHONES", null);
            files.ForEach(File.Delete);
        }

        /// <summary>The delay the app keeps for the user (0 or null: none saved).</summary>
        protected void SaveDelay(float? ms)
        {
            Phone.Ui.Invoke(() =>
            {
                if (ms == null)
                    Akavache.BlobCache.UserAccount.InvalidateObject<float>("recordDelay").Wait();
                else
                    Manager.CommsManager.SetRecordDelay(ms.Value);
                return 0;
            });
        }

        protected float SavedDelay => Phone.Ui.Invoke(() => Manager.CommsManager.GetRecordDelay());

        protected void Microphone(float[] samples, bool headphones, int rate = Rate)
        {
            Environment.SetEnvironmentVariable("EVSARIX_MIC", samples == null ? null : Wav(samples, rate));
            Environment.SetEnvironmentVariable("EVSARIX_HEADPHONES", headphones ? "on" : null);
        }

        /// <summary>Get Started, the default songbook, the song: the first screen after the song's row.</summary>
        protected string OpenSong(string title)
        {
            Assert.Contains("Get Started", Screen);
            Tap("Get Started");
            Tap("Getting Started");
            return Tap(title);
        }

        /// <summary>Opens a song with a saved delay and picks a part, up to the song page.</summary>
        protected string Practise(string title, string part, float delay = 10)
        {
            SaveDelay(delay);
            Assert.Contains(part, OpenSong(title));
            Tap(part);
            var screen = Tap("Select Part");
            if (screen.StartsWith("=== PracticeHelp"))
                screen = Tap("Let's do this");
            Assert.StartsWith("=== SongPage", screen);
            return screen;
        }

        protected void TapNumber(int number) => Phone.Run("tap " + number);

        /// <summary>Waits (up to the time given) until the screen holds the text.</summary>
        protected string WaitFor(string text, double seconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!Screen.Contains(text) && DateTime.UtcNow < deadline)
                Phone.Run("wait 0.5");
            Assert.Contains(text, Screen);
            return Screen;
        }

        protected Page TopPage => Phone.Ui.Invoke(() => PhoneHost.Screen.TopPage());

        protected static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        protected SongScreenDTO SongDto => Field<SongScreenDTO>(TopPage, "DTO");

        protected static Sound.Mixer Mixer => Manager.SoundMixer;

        protected static string Asset(string name) => DependencyService.Get<IFileHandler>().GetCommonAssetPath(name, false);

        /// <summary>A temporary 16-bit mono WAV file at the mixer's rate, deleted after the test.</summary>
        protected string Wav(float[] samples, int rate = Rate)
        {
            var path = Path.Combine(Path.GetTempPath(), "evsarix-" + Guid.NewGuid().ToString("N") + ".wav");
            using (var writer = new WaveFileWriter(path, new WaveFormat(rate, 16, 1)))
                writer.WriteSamples(samples, 0, samples.Length);
            files.Add(path);
            return path;
        }

        protected string TempFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "evsarix-" + Guid.NewGuid().ToString("N"));
            files.Add(path);
            return path;
        }

        protected static float[] Tone(double hz, double seconds, float amplitude = 0.3f)
        {
            return Enumerable.Range(0, (int)(seconds * Rate)).Select(i => amplitude * (float)Math.Sin(2 * Math.PI * hz * i / Rate)).ToArray();
        }

        protected static float[] Silence(double seconds) => new float[(int)(seconds * Rate)];

        protected static float[] Join(params float[][] parts) => parts.SelectMany(p => p).ToArray();

        protected static float[] ReadWav(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new WaveFileReader(stream))
            {
                var provider = reader.ToSampleProvider();
                var samples = new float[reader.SampleCount];
                int read = provider.Read(samples.AsSpan());
                return samples.Take(read).ToArray();
            }
        }

        /// <summary>The microphone: sends the samples in real time, 5 ms a buffer, as the recorder does.</summary>
        protected static Thread Sing(Sound.Mixer mixer, float[] samples)
        {
            var thread = new Thread(() =>
            {
                var clock = System.Diagnostics.Stopwatch.StartNew();
                int size = Rate / 200;
                for (int sent = 0; sent < samples.Length; sent += size)
                {
                    var buffer = samples.Skip(sent).Take(size).Select(s => (short)(s * short.MaxValue)).ToArray();
                    mixer.RecordingBufferRecieve(buffer, Rate);
                    long due = (sent + size) * 1000L / Rate - clock.ElapsedMilliseconds;
                    if (due > 0)
                        Thread.Sleep((int)due);
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>The power of one frequency in the samples (Goertzel).</summary>
        protected static double Power(float[] samples, double hz)
        {
            double k = 2 * Math.Cos(2 * Math.PI * hz / Rate), s1 = 0, s2 = 0;
            foreach (float x in samples)
            {
                double s = x + k * s1 - s2;
                s2 = s1;
                s1 = s;
            }
            return (s1 * s1 + s2 * s2 - k * s1 * s2) / samples.Length;
        }
    }
}
