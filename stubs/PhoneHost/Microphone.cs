// Stand-in for the phone's microphone recorder: after Restart it sends OnBroadcast 20 ms buffers in
// real time. It hears the speaker: the WAV file named by EVSARIX_MIC plays from the moment the
// speaker stand-in starts playing, again each time playback starts; silence before and after it,
// and silence without EVSARIX_MIC.
// Permission is granted; the headphones are plugged in when EVSARIX_HEADPHONES is "on".
using System;
using System.Diagnostics;
using System.Threading;
using EvsaRix.Platform.Interfaces.Sound;
using NAudio.Wave;
using OpenAL;

namespace PhoneHost
{
    public class Microphone : RecorderInterface
    {
        const int SilenceRate = 22050;
        readonly object sync = new object();
        Thread thread;
        int generation;

        public event RecorderBroadcast OnBroadcast;

        public bool HasRecordPermission() => true;

        public bool AreHeadphonesConnected() => Environment.GetEnvironmentVariable("EVSARIX_HEADPHONES") == "on";

        public void Restart()
        {
            lock (sync)
            {
                int run = ++generation;
                thread = new Thread(() => Record(run)) { IsBackground = true, Name = "Microphone" };
                thread.Start();
            }
        }

        void Record(int run)
        {
            short[] input = Read(Environment.GetEnvironmentVariable("EVSARIX_MIC"), out int rate);
            int bufferSize = rate / 50;
            long begun = Stopwatch.GetTimestamp();
            var clock = Stopwatch.StartNew();
            for (long sent = 0; run == generation; sent += bufferSize)
            {
                var buffer = new short[bufferSize];
                long speaker = OutputDevice.StartedAt;
                // The WAV's sample heard first in this buffer: samples since the speaker started.
                long at = sent - (speaker - begun) * rate / Stopwatch.Frequency;
                for (int i = 0; speaker != 0 && i < bufferSize; i++)
                {
                    if (at + i >= 0 && at + i < input.Length)
                    {
                        buffer[i] = input[at + i];
                    }
                }
                OnBroadcast?.Invoke(buffer, rate);
                long due = (sent + bufferSize) * 1000 / rate - clock.ElapsedMilliseconds;
                if (due > 0)
                {
                    Thread.Sleep((int)due);
                }
            }
        }

        static short[] Read(string path, out int rate)
        {
            rate = SilenceRate;
            if (string.IsNullOrEmpty(path))
            {
                return new short[0];
            }
            using var reader = new WaveFileReader(path);
            var provider = reader.ToSampleProvider();
            rate = provider.WaveFormat.SampleRate;
            int channels = provider.WaveFormat.Channels;
            var samples = new float[reader.SampleCount * channels];
            int count = provider.Read(samples.AsSpan());
            var mono = new short[count / channels];
            for (int i = 0; i < mono.Length; i++)
            {
                mono[i] = (short)Math.Clamp(samples[i * channels] * short.MaxValue, short.MinValue, short.MaxValue);
            }
            return mono;
        }
    }
}
