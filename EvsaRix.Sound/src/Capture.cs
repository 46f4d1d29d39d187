using EvsaRix.Platform.Interfaces.Sound;

namespace EvsaRix.Sound
{
    /// <summary>
    /// Pairs the platform recorder with the mixer that receives its buffers (Manager subscribes
    /// the mixer to the recorder's OnBroadcast when it builds this).
    /// </summary>
    public class Capture
    {
        private readonly RecorderInterface recorder;
        private readonly Mixer mixer;

        public Capture(RecorderInterface recorder, Mixer mixer)
        {
            this.recorder = recorder;
            this.mixer = mixer;
        }
    }
}
