using System;

namespace EvsaRix.App.Enigne
{
    public static class Manager
    {
        public static Sound.Capture SoundCapture;
        public static Sound.Mixer SoundMixer;

        public static Communications.Engine CommsManager;
        public static LocalDB.Database LocalDatabase;

        /// <summary>
        /// Creates a new database and communications engine on each call, replacing any earlier
        /// ones, and hands both the database and the failure callback to the engine.
        /// </summary>
        public static void Start(Action OnlineFailAction)
        {
            LocalDatabase = new LocalDB.Database();
            CommsManager = new Communications.Engine();
            CommsManager.Start(LocalDatabase, OnlineFailAction);
        }


        public static void RebootSoundRecorder(Platform.Interfaces.Sound.RecorderInterface recorder, int retries = 0)
        {
            // The mixer, the capture and the broadcast subscription are set up only on the first
            // call, so repeated reboots restart the recorder without attaching the handler again.
            if (SoundMixer == null)
            {
                SoundMixer = new Sound.Mixer();
                SoundCapture = new Sound.Capture(recorder, SoundMixer);
                recorder.OnBroadcast += SoundMixer.RecordingBufferRecieve;
            }
            recorder.Restart();
            SoundMixer.prePlay();
        }
    }
}
