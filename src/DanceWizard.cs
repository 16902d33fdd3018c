/*
 * Declares the shared value sets of the DanceWizard namespace: enumerations for playlists, cues,
 * playback, import and export, dialogs, database setup, licensing, wizards and copying, plus three
 * callback delegate types. There is no logic here. Every member is either given its number
 * explicitly or, in the few that are not, receives it from the language, so reordering members
 * never changes a stored or compared value.
 */
using System;

namespace DanceWizard
{
    public enum PlaylistType
    {
        Primary = 0,
        Secondary = 1,
        Other = 2,
    }

    public enum Timing
    {
        CurrentCue = 0,
        NextCue = 1,
    }

    /// <summary>
    /// Mode and CueCardMode declare the same names with the same numbers, yet they are separate
    /// types, so moving a value between them needs an explicit cast that keeps the number, e.g.
    /// Testing stays 2.
    /// </summary>
    public enum Mode
    {
        Playing = 0,
        Timing = 1,
        Testing = 2,
    }

    /// <summary>
    /// The numbers rise from Past to Future, so a plain comparison follows the declared sequence,
    /// e.g. Leadin (1) &lt; Current (2).
    /// </summary>
    public enum CueState
    {
        Past = 0,
        Leadin = 1,
        Current = 2,
        Future = 3,
    }

    /// <summary>
    /// Each name states which of music and voice is running: 1 is music with voice paused, 2 is the
    /// reverse, 3 is both, and 4 is both paused.
    /// </summary>
    public enum PlayingState
    {
        Stopped = 0,
        PlayingMusicVoicePaused = 1,
        PlayingVoiceMusicPaused = 2,
        PlayingMusicAndVoice = 3,
        MusicAndVoicePaused = 4,
    }

    public enum PlaylistEntryType
    {
        Dance = 0,
        Separator = 1,
        DoubleSeparator = 2,
        TextString = 3,
        SectionTitle = 4,
    }

    public enum AlarmSoundSource
    {
        PlayNothing = 0,
        PlayCurrentDanceMusic = 1,
        PlayNextDanceMusic = 2,
        PlaySelectedAudioFile = 3
    }

    public enum DanceModuleFormat
    {
        /// <summary>
        /// Unknown is 0, so a field of this type that was never assigned reads as Unknown.
        /// </summary>
        Unknown = 0,
        DanceMaster3Format = 1,
        DanceWizardExportFormat = 2,
    }

    public enum ImportExportStatus
    {
        Unknown = 0,
        UnrecognizedFormat = 1,
        ExtractionInProgress = 2,
        NoMatchingDanceInDatabase = 3,
        MatchExistingDanceWithDifferences = 4,
        ExactMatchExistingDance = 5,
        ImportCompleted = 6,
        ReadyForExport = 7,
        PackagingInProgress = 8,
        ExportCompleted = 9,
    }

    public enum DanceImportChoice
    {
        Unknown = 0,
        Skip = 1,
        Replace = 2,
        NewName = 3,
    }

    public enum OverwriteChoice
    {
        Update = 0,
        Replace = 1,
    }

    public enum DatabaseAction
    {
        NoAction = 0,
        UpgradeDatabaseAction = 1,
        MigrateDatabaseAction = 2,
    }

    public enum CustomDialogButton
    {
        OK = 0,
        OKCancel = 1,
        YesNo = 2,
        YesNoCancel = 3,
        YesNoSkipCancel = 4,
        SaveDontSave = 5,
        SaveDontSaveCancel = 6,
        EmailNowOK = 7,
        CopyMoveCancel = 8,
        RegisterLicenseOK = 9,
    }

    /// <summary>
    /// These numbers do not line up with CustomDialogButton: OK is 1 here but 0 there, and None
    /// takes 0. Casting a button value to a choice therefore does not map names to names.
    /// </summary>
    public enum CustomDialogChoice
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 3,
        No = 4,
        Skip = 5,
        Save = 6,
        DontSave = 7,
        EmailNow = 8,
        Copy = 9,
        Move = 10,
        RegisterLicense = 11,
    }

    public enum PageOrientation
    {
        Portrait = 0,
        Landscape = 1,
    }

    public enum AudioProcessingStyle
    {
        NoProcessing = 0,
        MixStereoChannels = 1,
        ExtractLeftChannel = 2,
        ExtractRightChannel = 3,
    }

    public enum PlayerState
    {
        Stopped = 0,
        Playing = 1,
        Paused = 2,
    }

    public enum BackgroundDurationScanState
    {
        Completed = 0,
        Running = 1,
        Paused = 2,
    }

    /// <summary>
    /// The classes are numbered in ascending order from Unknown (0) to Professional (5), so numeric
    /// comparisons follow this sequence.
    /// </summary>
    public enum LicenseClass
    {
        Unknown = 0,
        Unlicensed = 1,
        Test = 2,
        Basic = 3,
        Standard = 4,
        Professional = 5,
    }

    public enum LicenseKey
    {
        V1Alpha = 0,
        V1Beta = 1,
        V1Release = 2,
        /// <summary>
        /// CurrentKey shares the value 2 with V1Release, so the two compare equal. Enum.ToString on
        /// 2 may return either name.
        /// </summary>
        CurrentKey = 2,
    }

    public enum LicensedFeature
    {
        AdvancedModuleImportAndExportFeature = 0,
        CueCardTimingAndKaraoke = 1,
        RemoteControlSupport = 2,
        AdvancedFixesNeededFeature = 3,
        VideoPlayerFeature = 4,
        PortableDanceWizard = 5,
    }

    public enum LicensedFeatureState
    {
        Disabled = 0,
        Enabled = 1,
        EnabledDuringPreReleaseTesting = 2,
        EnabledDuringTrialPeriod = 3,
    }

    public enum VoiceCuesLocation
    {
        /// <summary>
        /// The Description text is readable only through reflection; ToString still yields the
        /// member name, e.g. InRightChannel rather than "Right Channel".
        /// </summary>
        [System.ComponentModel.Description("Not Recorded")] NotRecorded = 0,
        [System.ComponentModel.Description("Separate File")] InSeparateFile = 1,
        [System.ComponentModel.Description("Right Channel")] InRightChannel = 2,
        [System.ComponentModel.Description("Left Channel")] InLeftChannel = 3,
    }

    public enum VenueType
    {
        /// <summary>
        /// Numbering starts at 1, so default(VenueType) is 0, a value with no named member.
        /// </summary>
        Club = 1,
        Class = 2,
        Festival = 3,
        Special = 4,
        Weekend = 5,
        Practice = 6,
        Other = 7,
    }

    public enum InstallationWizardPanelId
    {
        /// <summary>
        /// The ids run consecutively from 0 to 18 with no gaps.
        /// </summary>
        WelcomeToDanceWizard = 0,
        UpgradeDanceWizard = 1,
        ExistingDatabaseFound = 2,
        UseExistingDatabaseSuggestBackup = 3,
        UseExistingDatabaseQueryDatabaseUpdate = 4,
        UseExistingDatabaseQueryDatabaseUpdateFieldSizes = 5,
        UseExistingDatabaseQueryEnableWrites = 6,
        ExistingDatabaseNotFound = 7,
        CreateNewDanceRepository = 8,
        ConfirmExistingDatabaseConfiguration = 9,
        ConfirmNewDatabaseCreation = 10,
        ConfirmNewDatabaseOverwrite = 11,
        QueryLicenseConfiguration = 12,
        LicenseValidationFailure = 13,
        ActiveHomeMissing = 14,
        PreReleaseStatement = 15,
        UnlicensedTrialPeriod = 16,
        FinalizeSetup = 17,
        FinalizeUpgrade = 18,
    }

    public enum DatabaseChoice
    {
        UseExistingDatabase = 0,
        SearchForExistingDatabase = 1,
        CreateNewDatabase = 2,
    }

    public enum DatabaseFormat
    {
        Unknown = 0,
        DanceMasterCompatible = 1,
        DanceWizardFormat = 2,
    }

    public enum DatabaseFieldSizesSummary
    {
        FieldSizesNeedUpdating = 0,
        FieldSizesAreUpToDate = 1,
    }

    public enum DatabaseAllowZeroLengthSummary
    {
        AllFieldsNeedFixing = 0,
        SomeFieldsNeedFixing = 1,
        NoFieldsNeedFixing = 2,
    }

    public enum DatabaseFeaturesSummary
    {
        NoFeaturesPresent = 0,
        SomeFeaturesPresent = 1,
        AllFeaturesPresent = 2,
    }

    public enum LicenseChoice
    {
        Unlicensed = 0,
        InstallTestLicense = 1,
        RegisterLicense = 2,
        PreExistingLicense = 3,
    }

    public enum LoggingStyle
    {
        None = 0,
        Dance = 1,
    }

    public enum PortableWizardPanelId
    {
        Overview = 0,
        PickDrive = 1,
        ConfirmOverwrite = 2,
        PrepareCopy = 3,
        PerformCopy = 4,
    }

    public enum RemoteCommandMode
    {
        Modeless = 0,
        Music = 1,
        Cues = 2,
        VoiceIntros = 3,
        PlayFromBookmark = 4,
        Skip = 5,
        Playlist = 6,
        Speed = 7,
    }

    /// <summary>
    /// The type parameters are contravariant, so a handler taking object can stand in for one
    /// taking string. This applies only to reference-type arguments, not to value types such as
    /// int.
    /// </summary>
    public delegate bool ReportCopyProgress<in T1, in T2>(T1 arg1, T2 arg2);
    public delegate bool ReportTallyProgress<in T1, in T2, in T3>(T1 arg1, T2 arg2, T3 arg3);
    /// <summary>
    /// The callback receives the caller's state object and the bytes moved since the previous call,
    /// and its return value is one of the CopyFileCallbackAction members.
    /// </summary>
    public delegate CopyFileCallbackAction CopyFileCallback(object state, long deltaBytesTransferred);

    public enum CopyFileCallbackAction
    {
        Continue = 0,
        Cancel = 1,
        Stop = 2,
        Quiet = 3,
    }

    /// <summary>
    /// All is 11, the bitwise OR of 1, 2 and 8. So (options &amp; All) == All holds only when all
    /// three flags are set.
    /// </summary>
    [Flags]
    public enum CopyFileOptions
    {
        None = 0,
        FailIfDestinationExists = 1,
        Restartable = 2,
        AllowDecryptedDestination = 8,
        All = 11,
    }

    public enum PlayWindowTabId
    {
        CueCard = 0,
        CueCardEditor = 1,
        CueSheet = 2,
        StandardizedCueSheet = 3,
        Video = 4,
        Details = 5,
    }

    public enum CueCardMode
    {
        Playing = 0,
        Timing = 1,
        Testing = 2,
    }
}
