using System;

namespace DanceWizard
{
    // What Utility.GetAudioInfo learns about an audio file
    public class AudioFileInfo
    {
        // An audio file that could not be read
        public AudioFileInfo()
        {
            IsValid = false;
            Duration = TimeSpan.Zero;
        }

        public AudioFileInfo(TimeSpan duration)
        {
            IsValid = true;
            Duration = duration;
        }

        public bool IsValid { get; private set; }

        public TimeSpan Duration { get; private set; }
    }
}
