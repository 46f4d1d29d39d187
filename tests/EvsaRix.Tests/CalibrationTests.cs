using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EvsaRix.Tests
{
    public class CalibrationTests : PracticeTest
    {
        public CalibrationTests(PhoneFixture fixture) : base(fixture)
        {
        }

        /// <summary>The microphone hears the test tone (at its own rate) after the given silence.</summary>
        void HearToneAfter(double silence)
        {
            // The WAV is written at toneRate, so the silence is counted at that rate too: 0.5 s
            // becomes 22050 zero samples before the tone, followed by one second of silence.
            const int toneRate = 44100;
            Microphone(Join(new float[(int)(silence * toneRate)], ReadWav(Asset("Sine5512.wav")), new float[toneRate]), false, toneRate);
        }

        string StartCalibration()
        {
            // StartCalibration expects to already be on the intro screen, and it waits up to 20
            // seconds for the result page while the measurement runs.
            Assert.Contains("Let's set up your rehearsal space", Screen);
            Assert.StartsWith("=== CalibrationStartPage", Tap("OK"));
            Tap("Start");
            return WaitFor("=== CalibrationResultPage");
        }

        [Fact]
        public void WithoutASavedDelayASongOpensCalibrationFirst()
        {
            // Passing null invalidates the stored "recordDelay", so opening the song has to route
            // through calibration.
            SaveDelay(null);
            var screen = OpenSong("Evening Hymn");
            Assert.StartsWith("=== UniversalPopup", screen);
            Assert.Contains("Unplug your headphones", screen);
            Assert.StartsWith("=== CalibrationStartPage", Tap("OK"));
            Assert.Contains("we need to calibrate your microphone", Screen);
        }

        [Fact]
        public void AutomaticCalibrationSavesTheMeasuredDelayAndGoesOnToPractice()
        {
            SaveDelay(null);
            HearToneAfter(0.5);
            OpenSong("Morning Round");
            var result = StartCalibration();
            Assert.Contains("You're all set!", result);
            // The microphone hears the tone 500 ms after the speaker starts playing it.
            float measured = Mixer.GetRecordingDelay();
            // The accepted range is 500 ms plus or minus 30 ms.
            Assert.InRange(measured, 470f, 530f);

            Assert.StartsWith("=== SelectPartPage", Tap("Practice"));
            // After Practice, the saved delay equals the mixer's measured value exactly.
            Assert.Equal(measured, SavedDelay);
        }

        [Fact]
        public void HeadphonesPluggedInShowTheHeadsetPopupInstead()
        {
            // A null sample array clears EVSARIX_MIC, and headphones on makes Start show the
            // headset popup instead of measuring.
            Microphone(null, headphones: true);
            SaveDelay(null);
            OpenSong("Morning Round");
            Tap("OK");
            var screen = Tap("Start");
            Assert.StartsWith("=== FeedbackPopup", screen);
            Assert.Contains("Please ensure that your headset is disconnected during calibration", screen);
            Assert.StartsWith("=== CalibrationStartPage", Tap("Ok"));

            var popup = Tap("hh_calibration.png");
            Assert.StartsWith("=== CalibrationHeadPhonePopUp", popup);
            Assert.Contains("Please unplug your headphones to calibrate.", popup);
            Assert.StartsWith("=== CalibrationStartPage", Tap("OK"));
        }

        [Fact]
        public void SilenceFailsWithRetryAndManual()
        {
            SaveDelay(null);
            Microphone(Silence(2), headphones: false);
            OpenSong("Morning Round");
            var result = StartCalibration();
            Assert.Contains("Please make sure you're in a quiet space and try again.", result);
            Assert.Contains("\"Re-Calibrate Manually\"", result);
            Tap("Try Again");
            Assert.Contains("Try Again", WaitFor("=== CalibrationResultPage"));
            // After a failed run, the saved delay reads 0, which SaveDelay treats as none saved.
            Assert.Equal(0f, SavedDelay);
        }

        [Fact]
        public void ManualCalibrationStepsFromTheSavedDelayTestsAndSaves()
        {
            // Saving 200 ms makes the manual page start from "200".
            Practise("Morning Round", "Voice 1", 200);
            // The practice page's support menu: a failed run leads to the manual page.
            Microphone(Silence(2), headphones: false);
            Tap("hh_help_icon.png");
            Tap("Recalibrate Device");
            StartCalibration();
            var manual = Tap("Re-Calibrate Manually");
            Assert.Contains("Adjust the delay up or down until you hear 8 sounds.", manual);
            Assert.Contains("Label \"200\"", manual);
            Tap("hh_plus_white.png");
            Tap("hh_plus_white.png");
            // Two plus taps and one minus tap move 200 to 205, so each step is 5 ms: 200 + 5 + 5 -
            // 5.
            Assert.Contains("Label \"205\"", Tap("hh_minus_white.png"));

            Tap("PLAY AUDIO");
            Phone.Run("wait 5");
            // After PLAY AUDIO and the wait, the mixer already holds the adjusted value, before
            // Save and Continue stores it.
            Assert.Equal(205f, Mixer.GetRecordingDelay());
            Assert.Contains("You're all set!", Tap("Save and Continue"));
            Assert.StartsWith("=== SongPage", Tap("Practice"));
            Assert.Equal(205f, SavedDelay);
        }

        [Fact]
        public void RecalibrateFromThePracticeSupportMenuReloadsTheSong()
        {
            Practise("Morning Round", "Voice 2");
            HearToneAfter(0.5);
            Tap("hh_help_icon.png");
            Tap("Recalibrate Device");
            Assert.Contains("You're all set!", StartCalibration());
            var song = Tap("Practice");
            Assert.StartsWith("=== SongPage", song);
            // Index 1 is Voice 2, so reloading after recalibration keeps the chosen part.
            Assert.Equal(1, SongDto.index);
            // Practise saved 10, so a different value shows the new measurement was stored.
            Assert.NotEqual(10f, SavedDelay);
        }

        [Fact]
        public void RecalibrateFromTheProfileMenu()
        {
            Tap("Get Started");
            // Taps the element numbered 2 on the rendered screen instead of one found by its text.
            TapNumber(2);
            Assert.Contains("Let's set up your rehearsal space", Tap("Calibrate Microphone"));
            Assert.StartsWith("=== CalibrationStartPage", Tap("OK"));
        }

        [Theory]
        [InlineData(0.25)]
        [InlineData(0.4)]
        public void TestPingMeasuresTheShiftOfTheTone(double shift)
        {
            var mixer = new Sound.Mixer();
            // The test tone is 0.05 s at 1000 Hz, 0.05 s at 1500 Hz and 0.1 s at 700 Hz, 0.2 s in
            // all.
            var tone = Join(Tone(1000, 0.05), Tone(1500, 0.05), Tone(700, 0.1));
            // Sing starts feeding at once, so the tone arrives shift seconds late, and 0.6 s of
            // trailing silence gives the measurement room to finish.
            var singer = Sing(mixer, Join(Silence(shift), tone, Silence(0.6)));
            float measured = mixer.TestPing(Wav(tone), 500);
            singer.Join();
            // For a shift of 0.25 the range is 225 to 255 ms, allowing a result up to 25 ms early
            // or 5 ms late.
            Assert.InRange(measured, shift * 1000 - 25, shift * 1000 + 5);
        }

        [Fact]
        public void TestPingHearingNothingGivesNaN()
        {
            var mixer = new Sound.Mixer();
            var singer = Sing(mixer, Silence(1));
            // With only silence heard, TestPing returns NaN instead of a delay; Join waits for the
            // feeding thread so it does not outlive the test.
            Assert.True(float.IsNaN(mixer.TestPing(Asset("Sine5512.wav"), 500)));
            singer.Join();
        }
    }
}
