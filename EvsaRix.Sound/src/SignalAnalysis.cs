using System;
using System.Collections.Generic;

namespace EvsaRix.Sound
{
    /// <summary>
    /// Pitch of a sung window (normalised autocorrelation) and the lag of a known signal inside a
    /// recording (normalised cross-correlation).
    /// </summary>
    internal static class SignalAnalysis
    {
        private const double LowestHz = 60;
        private const double HighestHz = 1100;

        public static double Rms(float[] x)
        {
            double sum = 0;
            foreach (float v in x)
                sum += v * v;
            return x.Length == 0 ? 0 : Math.Sqrt(sum / x.Length);
        }

        /// <summary>
        /// The pitch of the window as a fractional MIDI note, or 0 when it has none clear enough.
        /// Of the autocorrelation peaks nearly as strong as the best one, the one nearest to
        /// expectedMidi is taken (when it is above 0), which keeps octave slips off the expected
        /// note; otherwise the first such peak.
        /// </summary>
        public static double PitchMidi(float[] x, int sampleRate, int expectedMidi)
        {
            int n = x.Length;
            int minLag = (int)(sampleRate / HighestHz);
            int maxLag = Math.Min(n / 2, (int)(sampleRate / LowestHz));
            if (maxLag <= minLag + 2)
                return 0;

            // Normalised square difference: 2 r(t) / (energy of both overlapping parts), in -1..1.
            var nsdf = new double[maxLag + 2];
            for (int lag = 0; lag <= maxLag + 1; lag++)
            {
                double r = 0, m = 0;
                for (int i = 0; i + lag < n; i++)
                {
                    r += x[i] * x[i + lag];
                    m += x[i] * x[i] + x[i + lag] * x[i + lag];
                }
                nsdf[lag] = m > 0 ? 2 * r / m : 0;
            }

            // One peak per positive stretch after the first fall below zero.
            var peaks = new List<int>();
            int lagAt = 1;
            while (lagAt <= maxLag && nsdf[lagAt] > 0)
                lagAt++;
            int best = -1;
            for (; lagAt <= maxLag; lagAt++)
            {
                if (nsdf[lagAt] > 0)
                {
                    if (best < 0 || nsdf[lagAt] > nsdf[best])
                        best = lagAt;
                }
                else if (best >= 0)
                {
                    if (best >= minLag)
                        peaks.Add(best);
                    best = -1;
                }
            }
            if (best >= minLag)
                peaks.Add(best);
            if (peaks.Count == 0)
                return 0;

            double highest = 0;
            foreach (int p in peaks)
                highest = Math.Max(highest, nsdf[p]);
            if (highest < 0.5)
                return 0;

            double chosen = 0;
            double chosenDistance = double.MaxValue;
            foreach (int p in peaks)
            {
                if (nsdf[p] < 0.85 * highest)
                    continue;
                // Parabolic interpolation around the peak.
                double a = nsdf[p - 1], b = nsdf[p], c = nsdf[p + 1];
                double den = a - 2 * b + c;
                double lag = den != 0 ? p + 0.5 * (a - c) / den : p;
                double midi = 69 + 12 * Math.Log(sampleRate / lag / 440.0, 2);
                if (expectedMidi <= 0)
                    return midi;
                double distance = Math.Abs(midi - expectedMidi);
                if (distance < chosenDistance)
                {
                    chosen = midi;
                    chosenDistance = distance;
                }
            }
            return chosen;
        }

        /// <summary>
        /// The offset (in samples) of signal inside recording where their normalised correlation is
        /// highest, and that correlation (0..1). -1 when the recording is shorter than the signal.
        /// </summary>
        public static int FindLag(float[] signal, float[] recording, out double correlation)
        {
            correlation = 0;
            int n = signal.Length;
            if (n == 0 || recording.Length < n)
                return -1;

            double signalEnergy = 0;
            foreach (float v in signal)
                signalEnergy += v * v;
            var prefix = new double[recording.Length + 1];
            for (int i = 0; i < recording.Length; i++)
                prefix[i + 1] = prefix[i] + recording[i] * recording[i];

            int bestLag = -1;
            for (int lag = 0; lag + n <= recording.Length; lag++)
            {
                double windowEnergy = prefix[lag + n] - prefix[lag];
                if (windowEnergy <= 0 || signalEnergy <= 0)
                    continue;
                double sum = 0;
                for (int i = 0; i < n; i++)
                    sum += signal[i] * recording[lag + i];
                double c = sum / Math.Sqrt(signalEnergy * windowEnergy);
                if (c > correlation)
                {
                    correlation = c;
                    bestLag = lag;
                }
            }
            return bestLag;
        }
    }
}
