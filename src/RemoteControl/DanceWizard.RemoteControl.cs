/*
 * Defines remote-control processor kinds and command ids. The single processor kind, X10, gets the
 * implicit value 0.
 */
namespace DanceWizard.RemoteControl
{
    public enum RemoteCommandProcessorType
    {
        X10
    }

    public enum RemoteCommandId
    {
        NotAssigned = 0,
        Music = 1,
        Cues = 2,
        VoiceIntros = 3,
        PlayFromBookmark = 4,
        Skip = 5,
        Playlist = 6,
        Speed = 7,
        On = 8,
        Off = 9,
        Play = 10,
        Stop = 11,
        Cancel = 12,
        Up = 13,
        Down = 14,
        /// <summary>
        /// CommandIdCount is 15, one past Down, so it counts ids 0 through 14.
        /// </summary>
        CommandIdCount = 15,
    }
}
