/*
 * Holds maximum-length values for named fields, one public static integer each. The segment after
 * MaxLength_ sorts them into Dance, Rhythm, Venue, Category, RemoteCodes and BugReports. The class
 * has no methods, so any check against these values happens wherever they are read.
 */
namespace DanceWizard
{
    /// <summary>
    /// Without an access modifier the class is internal to its assembly; its fields are neither
    /// const nor readonly, so a reassignment changes the value every reader sees.
    /// </summary>
    class DatabaseFieldLimits
    {
        public static int MaxLength_Dance_Name = 80;
        public static int MaxLength_Dance_Choreographer = 128;
        public static int MaxLength_Dance_Comments = 255;
        public static int MaxLength_Dance_PhaseNumeric = 4;
        public static int MaxLength_Dance_PlusFigure = 80;
        public static int MaxLength_Dance_NotableFigure = 80;
        public static int MaxLength_Dance_MusicFileName = 80;
        public static int MaxLength_Dance_CueCardFileName = 80;
        public static int MaxLength_Dance_VoiceCuesFileName = 80;
        public static int MaxLength_Dance_CueSheetFileName = 80;
        public static int MaxLength_Dance_PlaySpeed = 3;
        public static int MaxLength_Dance_BookmarkName = 80;
        public static int MaxLength_Dance_Artist = 255;
        public static int MaxLength_Dance_SongTitle = 255;
        public static int MaxLength_Dance_VideoFile = 255;
        public static int MaxLength_Dance_StandardizedCueSheet = 80;
        public static int MaxLength_Dance_VoiceIntrosFile = 80;
        public static int MaxLength_Rhythm_Name = 40;
        public static int MaxLength_Rhythm_Abbreviation = 8;
        public static int MaxLength_Rhythm_BeatsPerMinute = 10;
        public static int MaxLength_Venue_Name = 80;
        public static int MaxLength_Venue_HallName = 80;
        /// <summary>
        /// The venue phone and contact phone share the limit of 15, so a value fitting one fits the
        /// other.
        /// </summary>
        public static int MaxLength_Venue_Phone = 15;
        public static int MaxLength_Venue_Address = 80;
        public static int MaxLength_Venue_ContactName = 80;
        public static int MaxLength_Venue_ContactPhone = 15;
        public static int MaxLength_Venue_ContactEmail = 255;
        public static int MaxLength_Venue_Notes = 255;
        public static int MaxLength_Category_Name = 80;
        public static int MaxLength_RemoteCodes_TransmitterName = 80;
        public static int MaxLength_RemoteCodes_Code = 255;
        /// <summary>
        /// Among BugReports fields, only the short description has a limit listed here.
        /// </summary>
        public static int MaxLength_BugReports_ShortDescription = 255;
    }
}
