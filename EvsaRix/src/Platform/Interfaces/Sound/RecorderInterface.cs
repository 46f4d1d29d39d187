namespace EvsaRix.Platform.Interfaces.Sound
{
    /// <summary>
    /// One buffer from the microphone: 16-bit mono samples taken at sampleRate.
    /// </summary>
    public delegate void RecorderBroadcast(short[] samples, int sampleRate);

    /// <summary>
    /// The platform's microphone recorder, reached through DependencyService. Once Restart has run
    /// it keeps raising OnBroadcast with the microphone buffers as they arrive.
    /// </summary>
    public interface RecorderInterface
    {
        event RecorderBroadcast OnBroadcast;

        bool HasRecordPermission();

        bool AreHeadphonesConnected();

        void Restart();
    }
}
