// Stands in for the OpenAL output device (native "openal32") the phone played the mixer's sound
// through: a source fed with queued 16-bit mono PCM. Here a background thread consumes the queue at
// the sample rate in real time; when the environment variable EVSARIX_SPEAKER names a file, what
// was played is written there as a WAV file. StartedAt tells the microphone stand-in when playback
// last started, as a phone's microphone hears its speaker.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace OpenAL
{
    public class OutputDevice
    {
        private readonly object sync = new object();
        private readonly Queue<short[]> queue = new Queue<short[]>();
        private int headOffset;
        private int queued;
        private long played;
        private readonly FileStream wav;
        private long wavBytes;
        private bool cleared = true;

        /// <summary>
        /// When a device last began to play after being opened or cleared (a Stopwatch timestamp,
        /// 0 before any).
        /// </summary>
        public static long StartedAt { get; private set; }

        public int SampleRate { get; }

        public OutputDevice(int sampleRate)
        {
            SampleRate = sampleRate;
            string path = Environment.GetEnvironmentVariable("EVSARIX_SPEAKER");
            if (!string.IsNullOrEmpty(path))
            {
                wav = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
                WriteWavHeader();
            }
            new Thread(Run) { IsBackground = true, Name = "OpenAL output" }.Start();
        }

        /// <summary>Samples queued and not yet played.</summary>
        public int QueuedSamples { get { lock (sync) return queued; } }

        /// <summary>Samples played since the device was opened.</summary>
        public long PlayedSamples { get { lock (sync) return played; } }

        public void Queue(short[] samples, int count)
        {
            if (count <= 0)
                return;
            short[] copy = new short[count];
            Array.Copy(samples, copy, count);
            lock (sync)
            {
                queue.Enqueue(copy);
                queued += count;
            }
        }

        /// <summary>Drops whatever is queued and not yet played.</summary>
        public void Clear()
        {
            lock (sync)
            {
                queue.Clear();
                headOffset = 0;
                queued = 0;
                cleared = true;
            }
        }

        private void Run()
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (true)
            {
                Thread.Sleep(5);
                double now = clock.Elapsed.TotalSeconds;
                int due = (int)((now - last) * SampleRate);
                if (due <= 0)
                    continue;
                last += (double)due / SampleRate;

                short[] taken;
                lock (sync)
                {
                    // A starved source plays nothing: the samples it could not play are not owed.
                    int n = Math.Min(due, queued);
                    taken = new short[n];
                    int done = 0;
                    while (done < n)
                    {
                        short[] head = queue.Peek();
                        int part = Math.Min(n - done, head.Length - headOffset);
                        Array.Copy(head, headOffset, taken, done, part);
                        done += part;
                        headOffset += part;
                        if (headOffset == head.Length)
                        {
                            queue.Dequeue();
                            headOffset = 0;
                        }
                    }
                    queued -= n;
                    played += n;
                    if (n > 0 && cleared)
                    {
                        cleared = false;
                        StartedAt = Stopwatch.GetTimestamp();
                    }
                }
                if (wav != null && taken.Length > 0)
                    AppendWav(taken);
            }
        }

        private void WriteWavHeader()
        {
            var w = new BinaryWriter(wav);
            w.Write(new[] { 'R', 'I', 'F', 'F' });
            w.Write(36 + (int)wavBytes);
            w.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(SampleRate);
            w.Write(SampleRate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(new[] { 'd', 'a', 't', 'a' });
            w.Write((int)wavBytes);
            w.Flush();
        }

        private void AppendWav(short[] samples)
        {
            byte[] bytes = new byte[samples.Length * 2];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            wav.Seek(0, SeekOrigin.End);
            wav.Write(bytes, 0, bytes.Length);
            wavBytes += bytes.Length;
            // The sizes are rewritten each time so the file is a valid WAV at any moment.
            wav.Seek(0, SeekOrigin.Begin);
            WriteWavHeader();
            wav.Flush();
        }
    }
}
