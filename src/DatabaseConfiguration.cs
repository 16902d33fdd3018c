/*
 * Stores many flags, counts, maximum lengths and zero-length allowances, each behind its own
 * property, and condenses them into three computed summary values. Every property setter funnels
 * into Notify, which announces the changed name and then all three summary names, reusing one
 * cached event-args object per name. Reset and Copy instead write the backing fields in bulk and
 * announce only the three summaries. The summaries are not stored: each read recounts the current
 * values, and two of them also consult DatabaseFormat, the app-wide EnableIncompleteFeatures
 * setting or the DatabaseFieldLimits members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DanceWizard;

/// <summary>
/// No value is validated: any int, including zero or a negative number, and any bool is stored as
/// given. A new instance has DatabaseFormat.Unknown and an empty field-info dictionary, and every
/// other flag, count and length keeps its language default. So the zero-length flags start as false
/// here, but Reset sets them to true.
/// </summary>
public class DatabaseConfiguration : INotifyPropertyChanged {
    /// <summary>
    /// Backing field for DatabaseFormat. In the summaries its only effect is that DanceWizardFormat
    /// adds the MusicStartOffset flag to the features count.
    /// </summary>
    private DatabaseFormat __DatabaseFormat;
    /// <summary>
    /// Presence flags read by DatabaseFeaturesSummary. Artist, SongTitle and VideoFile also decide
    /// whether their maximum length is included in DatabaseFieldSizesSummary.
    /// </summary>
    private bool __DanceHasField_Artist;
    private bool __DanceHasField_DateAdded;
    private bool __DanceHasField_LastModified;
    private bool __DanceHasField_SongTitle;
    private bool __DanceHasField_VideoFile;
    private bool __DanceHasField_HallOfFame;
    private bool __DanceHasField_GoldenClassic;
    private bool __DanceHasField_ReleaseDate;
    private bool __DanceHasField_SubPhase;
    /// <summary>
    /// Integer counts that nothing in this class reads except their own getters. No summary uses
    /// them, so changing one raises the three summary notifications without altering any summary
    /// result. Reset zeroes them and Copy copies them.
    /// </summary>
    private int __DanceFieldCount_Bookmark;
    private int __DanceFieldCount_Category;
    private int __DanceFieldCount_Choreographer;
    private int __DanceFieldCount_Rhythm;
    private int __DanceFieldCount_PlusFigure;
    private int __DanceFieldCount_NotableFigure;
    /// <summary>
    /// More presence flags. StandardizedCueSheet and VoiceIntrosFile also gate their length checks
    /// in the field-size summary. MusicStartOffset and VoiceIntrosFile count toward the features
    /// summary only under conditions checked there, and no summary counts SongID.
    /// </summary>
    private bool __DanceHasField_StandardizedCueSheet;
    private bool __DanceHasField_MusicDuration;
    private bool __DanceHasField_VoiceIntrosFile;
    private bool __DanceHasField_StarsRating;
    private bool __DanceHasField_AlwaysUnmuteVoiceCues;
    private bool __DanceHasField_MusicStartOffset;
    private bool __DanceHasField_SongID;
    /// <summary>
    /// Flags for the category, rhythm, venue and history tables, all counted by the features
    /// summary. RhythmHasField_BeatsPerMinute and VenueHasField_ContactEmail also gate the matching
    /// length checks in the field-size summary.
    /// </summary>
    private bool __CategoryHasField_ID;
    private bool __RhythmHasField_BeatsPerMeasure;
    private bool __RhythmHasField_BeatsPerMinute;
    private bool __RhythmHasField_ID;
    private bool __VenueHasField_ContactEmail;
    private bool __HistoryHasField_WasTaught;
    private bool __HistoryHasField_WasReviewed;
    /// <summary>
    /// Whether the FixesNeeded and BugReports tables exist, plus an index flag for FixesNeeded. All
    /// three count toward the features summary, and none of them gates any other check.
    /// </summary>
    private bool __HasTable_FixesNeeded;
    private bool __FixesNeededField_DanceId_IsIndexed;
    private bool __HasTable_BugReports;
    /// <summary>
    /// Recorded maximum lengths. DatabaseFieldSizesSummary compares 31 of these 37 against
    /// DatabaseFieldLimits. Dance_Rhythm, Dance_PlusCount, Dance_UnphasedCount, Dance_Category,
    /// Venue_AddressContinued and BugReports_ShortDescription are stored, reset and copied but
    /// never compared.
    /// </summary>
    private int __MaxLength_Dance_Name;
    private int __MaxLength_Dance_Choreographer;
    private int __MaxLength_Dance_SongTitle;
    private int __MaxLength_Dance_Artist;
    private int __MaxLength_Dance_VideoFile;
    private int __MaxLength_Dance_StandardizedCueSheet;
    private int __MaxLength_Dance_Comments;
    private int __MaxLength_Dance_Rhythm;
    private int __MaxLength_Dance_PhaseNumeric;
    private int __MaxLength_Dance_PlusCount;
    private int __MaxLength_Dance_UnphasedCount;
    private int __MaxLength_Dance_PlusFigure;
    private int __MaxLength_Dance_NotableFigure;
    private int __MaxLength_Dance_MusicFileName;
    private int __MaxLength_Dance_CueCardFileName;
    private int __MaxLength_Dance_VoiceCuesFileName;
    private int __MaxLength_Dance_VoiceIntrosFile;
    private int __MaxLength_Dance_CueSheetFileName;
    private int __MaxLength_Dance_PlaySpeed;
    private int __MaxLength_Dance_Category;
    private int __MaxLength_Dance_BookmarkName;
    private int __MaxLength_Rhythm_Name;
    private int __MaxLength_Rhythm_Abbreviation;
    private int __MaxLength_Rhythm_BeatsPerMinute;
    private int __MaxLength_Venue_Name;
    private int __MaxLength_Venue_Address;
    private int __MaxLength_Venue_ContactName;
    private int __MaxLength_Venue_Phone;
    private int __MaxLength_Venue_Notes;
    private int __MaxLength_Venue_AddressContinued;
    private int __MaxLength_Venue_HallName;
    private int __MaxLength_Venue_ContactPhone;
    private int __MaxLength_Venue_ContactEmail;
    private int __MaxLength_Category_Name;
    private int __MaxLength_RemoteCodes_TransmitterName;
    private int __MaxLength_RemoteCodes_Code;
    private int __MaxLength_BugReports_ShortDescription;
    /// <summary>
    /// One flag per text field, 38 in all. DatabaseAllowZeroLengthSummary counts each of them, and
    /// true is the satisfied state there. Reset sets every one to true, while a newly constructed
    /// instance leaves them at the bool default of false.
    /// </summary>
    private bool __AllowZeroLength_Dance_Name;
    private bool __AllowZeroLength_Dance_Choreographer;
    private bool __AllowZeroLength_Dance_SongTitle;
    private bool __AllowZeroLength_Dance_Artist;
    private bool __AllowZeroLength_Dance_VideoFile;
    private bool __AllowZeroLength_Dance_StandardizedCueSheet;
    private bool __AllowZeroLength_Dance_Comments;
    private bool __AllowZeroLength_Dance_Rhythm;
    private bool __AllowZeroLength_Dance_PhaseNumeric;
    private bool __AllowZeroLength_Dance_PlusCount;
    private bool __AllowZeroLength_Dance_UnphasedCount;
    private bool __AllowZeroLength_Dance_PlusFigure;
    private bool __AllowZeroLength_Dance_NotableFigure;
    private bool __AllowZeroLength_Dance_MusicFileName;
    private bool __AllowZeroLength_Dance_CueCardFileName;
    private bool __AllowZeroLength_Dance_VoiceCuesFileName;
    private bool __AllowZeroLength_Dance_VoiceIntrosFile;
    private bool __AllowZeroLength_Dance_CueSheetFileName;
    private bool __AllowZeroLength_Dance_PlaySpeed;
    private bool __AllowZeroLength_Dance_Category;
    private bool __AllowZeroLength_Dance_BookmarkName;
    private bool __AllowZeroLength_Rhythm_Name;
    private bool __AllowZeroLength_Rhythm_Abbreviation;
    private bool __AllowZeroLength_Rhythm_BeatsPerMinute;
    private bool __AllowZeroLength_Venue_Name;
    private bool __AllowZeroLength_Venue_Address;
    private bool __AllowZeroLength_Venue_ContactName;
    private bool __AllowZeroLength_Venue_Phone;
    private bool __AllowZeroLength_Venue_Notes;
    private bool __AllowZeroLength_Venue_AddressContinued;
    private bool __AllowZeroLength_Venue_HallName;
    private bool __AllowZeroLength_Venue_ContactPhone;
    private bool __AllowZeroLength_Venue_ContactEmail;
    private bool __AllowZeroLength_Category_Name;
    private bool __AllowZeroLength_RemoteCodes_TransmitterName;
    private bool __AllowZeroLength_RemoteCodes_Code;
    private bool __AllowZeroLength_BugReports_Guid;
    private bool __AllowZeroLength_BugReports_ShortDescription;
    /// <summary>
    /// Map from name to System.Type. This class only creates, replaces and shares the dictionary.
    /// No summary reads it, and edits to its contents raise no notification.
    /// </summary>
    private Dictionary<string, System.Type> __DanceTable_FieldInfo;

    /// <summary>
    /// Raised through Notify, Reset and Copy. Each of these checks for null first, so while no
    /// handler is attached no event args are created or cached.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged for one name. It creates the event-args object on first use and
    /// reuses it afterwards, so repeated changes to the same property allocate only once. The cache
    /// is a readonly field whose initializer runs before any constructor body, so it already exists
    /// when the constructor's own setter calls arrive.
    /// </summary>
    private void NotifyChange(string propertyName) {
        if (propertyChangeCache != null) {
            // On a miss, TryGetValue leaves eventArg null. The new object is stored under the same
            // name, so the next call for that name finds it in the cache.
            if (!propertyChangeCache.TryGetValue(propertyName, out var eventArg)) {
                eventArg = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                propertyChangeCache[propertyName] = eventArg;
            }

            // Hands the cached args to the private overload, which checks the event for null
            // itself, so this method does not need that check before raising.
            Notify(eventArg);
        }
    }
    /// <summary>
    /// Lowest layer. It invokes every attached handler with this object as the sender, or does
    /// nothing when no handler is attached.
    /// </summary>
    private void Notify(PropertyChangedEventArgs e) {
        if (PropertyChanged != null) {
            PropertyChanged(this, e);
        }
    }
    /// <summary>
    /// Entry point for every setter. When at least one handler is attached, it announces the
    /// changed property and then each of the three summaries: four events, in that order, because a
    /// setter may alter a summary's result. With no handler attached it returns at once and leaves
    /// the cache untouched. Because the method is protected, a derived class can announce its own
    /// names this way, and the summary names will follow them too.
    /// </summary>
    protected void Notify(string propertyName) {
        if (PropertyChanged != null) {
            NotifyChange(propertyName);

            // The summary names are announced after every change, including changes to values no
            // summary reads, such as the DanceFieldCount properties or DanceTable_FieldInfo.
            // Listeners bound to the summaries then re-read getters that recount every flag.
            NotifyChange(nameof(DatabaseFeaturesSummary));
            NotifyChange(nameof(DatabaseFieldSizesSummary));
            NotifyChange(nameof(DatabaseAllowZeroLengthSummary));
        }
    }

    /// <summary>
    /// Unlike most setters below, this one has no equality check. Assigning the current value still
    /// raises four events when a handler is attached. The value affects DatabaseFeaturesSummary,
    /// where only DanceWizardFormat adds the MusicStartOffset flag to the count.
    /// </summary>
    public DatabaseFormat DatabaseFormat {
        get {
            return __DatabaseFormat;
        }
        set {
            __DatabaseFormat = value;
            Notify(nameof(DatabaseFormat));
        }
    }

    /// <summary>
    /// Shows the guarded setter pattern that most properties use: the field is written and Notify
    /// runs only when the new value differs. Example: changing false to true raises the name plus
    /// the three summaries, while assigning true again raises nothing.
    /// </summary>
    public bool DanceHasField_Artist {
        get => __DanceHasField_Artist;
        set {
            // Because the comparison comes first, a same-value assignment leaves the field, the
            // event cache and all listeners untouched.
            if (value != __DanceHasField_Artist) {
                __DanceHasField_Artist = value;
                Notify("DanceHasField_Artist");
            }
        }
    }

    public bool DanceHasField_DateAdded {
        get => __DanceHasField_DateAdded;
        set {
            if (value != __DanceHasField_DateAdded) {
                __DanceHasField_DateAdded = value;
                Notify("DanceHasField_DateAdded");
            }
        }
    }

    public bool DanceHasField_LastModified {
        get => __DanceHasField_LastModified;
        set {
            if (value != __DanceHasField_LastModified) {
                __DanceHasField_LastModified = value;
                Notify("DanceHasField_LastModified");
            }
        }
    }

    public bool DanceHasField_SongTitle {
        get => __DanceHasField_SongTitle;
        set {
            if (value != __DanceHasField_SongTitle) {
                __DanceHasField_SongTitle = value;
                Notify("DanceHasField_SongTitle");
            }
        }
    }

    public bool DanceHasField_VideoFile {
        get => __DanceHasField_VideoFile;
        set {
            if (value != __DanceHasField_VideoFile) {
                __DanceHasField_VideoFile = value;
                Notify("DanceHasField_VideoFile");
            }
        }
    }

    public bool DanceHasField_HallOfFame {
        get => __DanceHasField_HallOfFame;
        set {
            if (value != __DanceHasField_HallOfFame) {
                __DanceHasField_HallOfFame = value;
                Notify("DanceHasField_HallOfFame");
            }
        }
    }

    public bool DanceHasField_GoldenClassic {
        get => __DanceHasField_GoldenClassic;
        set {
            if (value != __DanceHasField_GoldenClassic) {
                __DanceHasField_GoldenClassic = value;
                Notify("DanceHasField_GoldenClassic");
            }
        }
    }

    public bool DanceHasField_ReleaseDate {
        get => __DanceHasField_ReleaseDate;
        set {
            if (value != __DanceHasField_ReleaseDate) {
                __DanceHasField_ReleaseDate = value;
                Notify("DanceHasField_ReleaseDate");
            }
        }
    }

    public bool DanceHasField_SubPhase {
        get => __DanceHasField_SubPhase;
        set {
            if (value != __DanceHasField_SubPhase) {
                __DanceHasField_SubPhase = value;
                Notify("DanceHasField_SubPhase");
            }
        }
    }

    /// <summary>
    /// The same guarded pattern, using nameof instead of a string literal; both give the same name.
    /// Any int is stored, negative values included, and no summary reads this count.
    /// </summary>
    public int DanceFieldCount_Bookmark {
        get {
            return __DanceFieldCount_Bookmark;
        }
        set {
            if (value != __DanceFieldCount_Bookmark) {
                __DanceFieldCount_Bookmark = value;
                Notify(nameof(DanceFieldCount_Bookmark));
            }
        }
    }

    public int DanceFieldCount_Category {
        get => __DanceFieldCount_Category;
        set {
            if (value != __DanceFieldCount_Category) {
                __DanceFieldCount_Category = value;
                Notify("DanceFieldCount_Category");
            }
        }
    }

    public int DanceFieldCount_Choreographer {
        get => __DanceFieldCount_Choreographer;
        set {
            if (value != __DanceFieldCount_Choreographer) {
                __DanceFieldCount_Choreographer = value;
                Notify("DanceFieldCount_Choreographer");
            }
        }
    }

    public int DanceFieldCount_Rhythm {
        get => __DanceFieldCount_Rhythm;
        set {
            if (value != __DanceFieldCount_Rhythm) {
                __DanceFieldCount_Rhythm = value;
                Notify("DanceFieldCount_Rhythm");
            }
        }
    }

    public int DanceFieldCount_PlusFigure {
        get => __DanceFieldCount_PlusFigure;
        set {
            if (value != __DanceFieldCount_PlusFigure) {
                __DanceFieldCount_PlusFigure = value;
                Notify("DanceFieldCount_PlusFigure");
            }
        }
    }

    public int DanceFieldCount_NotableFigure {
        get => __DanceFieldCount_NotableFigure;
        set {
            if (value != __DanceFieldCount_NotableFigure) {
                __DanceFieldCount_NotableFigure = value;
                Notify("DanceFieldCount_NotableFigure");
            }
        }
    }

    /// <summary>
    /// Unguarded setter: the field is overwritten and Notify runs on every assignment, equal or
    /// not. Writing back the same value therefore raises the property event and all three summary
    /// events again. This flag counts in the features summary and decides whether
    /// MaxLength_Dance_StandardizedCueSheet enters the field-size summary.
    /// </summary>
    public bool DanceHasField_StandardizedCueSheet {
        get => __DanceHasField_StandardizedCueSheet;
        set {
            __DanceHasField_StandardizedCueSheet = value;
            Notify("DanceHasField_StandardizedCueSheet");
        }
    }

    /// <summary>
    /// Also unguarded, so every assignment raises events. The features summary counts this flag
    /// unconditionally.
    /// </summary>
    public bool DanceHasField_MusicDuration {
        get => __DanceHasField_MusicDuration;
        set {
            __DanceHasField_MusicDuration = value;
            Notify("DanceHasField_MusicDuration");
        }
    }

    /// <summary>
    /// Unguarded, and it affects two summaries differently. It counts toward features only while
    /// EnableIncompleteFeatures is on, yet it gates the VoiceIntrosFile length check in the
    /// field-size summary whatever that setting is.
    /// </summary>
    public bool DanceHasField_VoiceIntrosFile {
        get => __DanceHasField_VoiceIntrosFile;
        set {
            __DanceHasField_VoiceIntrosFile = value;
            Notify("DanceHasField_VoiceIntrosFile");
        }
    }

    /// <summary>
    /// Unguarded, so every assignment raises events. The features summary counts this flag
    /// unconditionally.
    /// </summary>
    public bool DanceHasField_StarsRating {
        get => __DanceHasField_StarsRating;
        set {
            __DanceHasField_StarsRating = value;
            Notify("DanceHasField_StarsRating");
        }
    }

    /// <summary>
    /// Unguarded. It is the last of the 13 Dance flags that the features summary counts before its
    /// two conditional blocks.
    /// </summary>
    public bool DanceHasField_AlwaysUnmuteVoiceCues {
        get => __DanceHasField_AlwaysUnmuteVoiceCues;
        set {
            __DanceHasField_AlwaysUnmuteVoiceCues = value;
            Notify("DanceHasField_AlwaysUnmuteVoiceCues");
        }
    }

    /// <summary>
    /// Guarded, with the comparison written the other way round to the same effect. The features
    /// summary counts it only while DatabaseFormat is DanceWizardFormat. Under any other format,
    /// its value affects no summary.
    /// </summary>
    public bool DanceHasField_MusicStartOffset {
        get => __DanceHasField_MusicStartOffset;
        set {
            if (__DanceHasField_MusicStartOffset != value) {
                __DanceHasField_MusicStartOffset = value;
                Notify("DanceHasField_MusicStartOffset");
            }
        }
    }

    /// <summary>
    /// Guarded. No summary reads this flag, so a change raises the three summary notifications
    /// while every summary result stays the same.
    /// </summary>
    public bool DanceHasField_SongID {
        get => __DanceHasField_SongID;
        set {
            if (__DanceHasField_SongID != value) {
                __DanceHasField_SongID = value;
                Notify("DanceHasField_SongID");
            }
        }
    }

    /// <summary>
    /// Guarded. It is one of the ten non-Dance flags that the features summary counts
    /// unconditionally.
    /// </summary>
    public bool CategoryHasField_ID {
        get => __CategoryHasField_ID;
        set {
            if (value != __CategoryHasField_ID) {
                __CategoryHasField_ID = value;
                Notify("CategoryHasField_ID");
            }
        }
    }

    /// <summary>
    /// Guarded. The features summary counts it, but unlike RhythmHasField_BeatsPerMinute it gates
    /// no length check.
    /// </summary>
    public bool RhythmHasField_BeatsPerMeasure {
        get => __RhythmHasField_BeatsPerMeasure;
        set {
            if (value != __RhythmHasField_BeatsPerMeasure) {
                __RhythmHasField_BeatsPerMeasure = value;
                Notify("RhythmHasField_BeatsPerMeasure");
            }
        }
    }

    /// <summary>
    /// Besides counting toward features, this flag decides whether MaxLength_Rhythm_BeatsPerMinute
    /// is compared in the field-size summary. Turning it off drops that check, which can change the
    /// result from FieldSizesNeedUpdating to FieldSizesAreUpToDate when that length was the only
    /// one below its limit.
    /// </summary>
    public bool RhythmHasField_BeatsPerMinute {
        get => __RhythmHasField_BeatsPerMinute;
        set {
            if (value != __RhythmHasField_BeatsPerMinute) {
                __RhythmHasField_BeatsPerMinute = value;
                Notify("RhythmHasField_BeatsPerMinute");
            }
        }
    }

    public bool RhythmHasField_ID {
        get => __RhythmHasField_ID;
        set {
            if (value != __RhythmHasField_ID) {
                __RhythmHasField_ID = value;
                Notify("RhythmHasField_ID");
            }
        }
    }

    /// <summary>
    /// Counts toward features and gates the MaxLength_Venue_ContactEmail comparison. While it is
    /// false, that length is ignored however small it is.
    /// </summary>
    public bool VenueHasField_ContactEmail {
        get => __VenueHasField_ContactEmail;
        set {
            if (value != __VenueHasField_ContactEmail) {
                __VenueHasField_ContactEmail = value;
                Notify("VenueHasField_ContactEmail");
            }
        }
    }

    /// <summary>
    /// Guarded. The two History flags count toward features only and gate no other check.
    /// </summary>
    public bool HistoryHasField_WasTaught {
        get => __HistoryHasField_WasTaught;
        set {
            if (value != __HistoryHasField_WasTaught) {
                __HistoryHasField_WasTaught = value;
                Notify("HistoryHasField_WasTaught");
            }
        }
    }

    public bool HistoryHasField_WasReviewed {
        get => __HistoryHasField_WasReviewed;
        set {
            if (value != __HistoryHasField_WasReviewed) {
                __HistoryHasField_WasReviewed = value;
                Notify("HistoryHasField_WasReviewed");
            }
        }
    }

    /// <summary>
    /// Guarded table flag, counted by the features summary unconditionally.
    /// </summary>
    public bool HasTable_FixesNeeded {
        get => __HasTable_FixesNeeded;
        set {
            if (value != __HasTable_FixesNeeded) {
                __HasTable_FixesNeeded = value;
                Notify("HasTable_FixesNeeded");
            }
        }
    }

    /// <summary>
    /// Guarded. The features summary counts it on its own and does not check that
    /// HasTable_FixesNeeded is also true, so this flag can be true while the table flag is false.
    /// </summary>
    public bool FixesNeededField_DanceId_IsIndexed {
        get => __FixesNeededField_DanceId_IsIndexed;
        set {
            if (value != __FixesNeededField_DanceId_IsIndexed) {
                __FixesNeededField_DanceId_IsIndexed = value;
                Notify("FixesNeededField_DanceId_IsIndexed");
            }
        }
    }

    /// <summary>
    /// Unguarded. This flag gates nothing: the two BugReports zero-length flags are counted, and
    /// the BugReports_ShortDescription length is never compared, whether this is true or false.
    /// </summary>
    public bool HasTable_BugReports {
        get => __HasTable_BugReports;
        set {
            __HasTable_BugReports = value;
            Notify("HasTable_BugReports");
        }
    }

    /// <summary>
    /// Guarded length pattern. The stored value is compared with
    /// DatabaseFieldLimits.MaxLength_Dance_Name using &gt;=, so any value at or above that limit
    /// counts as up to date. Anything below it, zero included, does not.
    /// </summary>
    public int MaxLength_Dance_Name {
        get {
            return __MaxLength_Dance_Name;
        }
        set {
            if (value != __MaxLength_Dance_Name) {
                __MaxLength_Dance_Name = value;
                Notify(nameof(MaxLength_Dance_Name));
            }
        }
    }

    /// <summary>
    /// Compared unconditionally in the field-size summary, like Dance_Name.
    /// </summary>
    public int MaxLength_Dance_Choreographer {
        get {
            return __MaxLength_Dance_Choreographer;
        }
        set {
            if (value != __MaxLength_Dance_Choreographer) {
                __MaxLength_Dance_Choreographer = value;
                Notify(nameof(MaxLength_Dance_Choreographer));
            }
        }
    }

    /// <summary>
    /// Compared only while DanceHasField_SongTitle is true. Otherwise the field-size summary
    /// ignores its value.
    /// </summary>
    public int MaxLength_Dance_SongTitle {
        get {
            return __MaxLength_Dance_SongTitle;
        }
        set {
            if (value != __MaxLength_Dance_SongTitle) {
                __MaxLength_Dance_SongTitle = value;
                Notify(nameof(MaxLength_Dance_SongTitle));
            }
        }
    }

    /// <summary>
    /// Compared only while DanceHasField_Artist is true. Otherwise the field-size summary neither
    /// counts nor checks it.
    /// </summary>
    public int MaxLength_Dance_Artist {
        get {
            return __MaxLength_Dance_Artist;
        }
        set {
            if (value != __MaxLength_Dance_Artist) {
                __MaxLength_Dance_Artist = value;
                Notify(nameof(MaxLength_Dance_Artist));
            }
        }
    }

    /// <summary>
    /// Compared only while DanceHasField_VideoFile is true.
    /// </summary>
    public int MaxLength_Dance_VideoFile {
        get {
            return __MaxLength_Dance_VideoFile;
        }
        set {
            if (value != __MaxLength_Dance_VideoFile) {
                __MaxLength_Dance_VideoFile = value;
                Notify(nameof(MaxLength_Dance_VideoFile));
            }
        }
    }

    /// <summary>
    /// Unguarded, unlike the lengths around it, so every assignment raises events. Compared only
    /// while DanceHasField_StandardizedCueSheet is true.
    /// </summary>
    public int MaxLength_Dance_StandardizedCueSheet {
        get {
            return __MaxLength_Dance_StandardizedCueSheet;
        }
        set {
            __MaxLength_Dance_StandardizedCueSheet = value;
            Notify(nameof(MaxLength_Dance_StandardizedCueSheet));
        }
    }

    public int MaxLength_Dance_Comments {
        get {
            return __MaxLength_Dance_Comments;
        }
        set {
            if (value != __MaxLength_Dance_Comments) {
                __MaxLength_Dance_Comments = value;
                Notify(nameof(MaxLength_Dance_Comments));
            }
        }
    }

    /// <summary>
    /// Guarded. The field-size summary does not compare this length, so its value has no effect on
    /// any summary result.
    /// </summary>
    public int MaxLength_Dance_Rhythm {
        get {
            return __MaxLength_Dance_Rhythm;
        }
        set {
            if (value != __MaxLength_Dance_Rhythm) {
                __MaxLength_Dance_Rhythm = value;
                Notify(nameof(MaxLength_Dance_Rhythm));
            }
        }
    }

    public int MaxLength_Dance_PhaseNumeric {
        get {
            return __MaxLength_Dance_PhaseNumeric;
        }
        set {
            if (value != __MaxLength_Dance_PhaseNumeric) {
                __MaxLength_Dance_PhaseNumeric = value;
                Notify(nameof(MaxLength_Dance_PhaseNumeric));
            }
        }
    }

    /// <summary>
    /// The field-size summary compares neither this length nor MaxLength_Dance_UnphasedCount.
    /// </summary>
    public int MaxLength_Dance_PlusCount {
        get {
            return __MaxLength_Dance_PlusCount;
        }
        set {
            if (value != __MaxLength_Dance_PlusCount) {
                __MaxLength_Dance_PlusCount = value;
                Notify(nameof(MaxLength_Dance_PlusCount));
            }
        }
    }

    public int MaxLength_Dance_UnphasedCount {
        get {
            return __MaxLength_Dance_UnphasedCount;
        }
        set {
            if (value != __MaxLength_Dance_UnphasedCount) {
                __MaxLength_Dance_UnphasedCount = value;
                Notify(nameof(MaxLength_Dance_UnphasedCount));
            }
        }
    }

    public int MaxLength_Dance_PlusFigure {
        get {
            return __MaxLength_Dance_PlusFigure;
        }
        set {
            if (value != __MaxLength_Dance_PlusFigure) {
                __MaxLength_Dance_PlusFigure = value;
                Notify(nameof(MaxLength_Dance_PlusFigure));
            }
        }
    }

    public int MaxLength_Dance_NotableFigure {
        get {
            return __MaxLength_Dance_NotableFigure;
        }
        set {
            if (value != __MaxLength_Dance_NotableFigure) {
                __MaxLength_Dance_NotableFigure = value;
                Notify(nameof(MaxLength_Dance_NotableFigure));
            }
        }
    }

    public int MaxLength_Dance_MusicFileName {
        get {
            return __MaxLength_Dance_MusicFileName;
        }
        set {
            if (value != __MaxLength_Dance_MusicFileName) {
                __MaxLength_Dance_MusicFileName = value;
                Notify(nameof(MaxLength_Dance_MusicFileName));
            }
        }
    }

    public int MaxLength_Dance_CueCardFileName {
        get {
            return __MaxLength_Dance_CueCardFileName;
        }
        set {
            if (value != __MaxLength_Dance_CueCardFileName) {
                __MaxLength_Dance_CueCardFileName = value;
                Notify(nameof(MaxLength_Dance_CueCardFileName));
            }
        }
    }

    public int MaxLength_Dance_VoiceCuesFileName {
        get {
            return __MaxLength_Dance_VoiceCuesFileName;
        }
        set {
            if (value != __MaxLength_Dance_VoiceCuesFileName) {
                __MaxLength_Dance_VoiceCuesFileName = value;
                Notify(nameof(MaxLength_Dance_VoiceCuesFileName));
            }
        }
    }

    /// <summary>
    /// Unguarded. Compared only while DanceHasField_VoiceIntrosFile is true; the
    /// EnableIncompleteFeatures setting plays no part in that check.
    /// </summary>
    public int MaxLength_Dance_VoiceIntrosFile {
        get {
            return __MaxLength_Dance_VoiceIntrosFile;
        }
        set {
            __MaxLength_Dance_VoiceIntrosFile = value;
            Notify(nameof(MaxLength_Dance_VoiceIntrosFile));
        }
    }

    public int MaxLength_Dance_CueSheetFileName {
        get {
            return __MaxLength_Dance_CueSheetFileName;
        }
        set {
            if (value != __MaxLength_Dance_CueSheetFileName) {
                __MaxLength_Dance_CueSheetFileName = value;
                Notify(nameof(MaxLength_Dance_CueSheetFileName));
            }
        }
    }

    public int MaxLength_Dance_PlaySpeed {
        get {
            return __MaxLength_Dance_PlaySpeed;
        }
        set {
            if (value != __MaxLength_Dance_PlaySpeed) {
                __MaxLength_Dance_PlaySpeed = value;
                Notify(nameof(MaxLength_Dance_PlaySpeed));
            }
        }
    }

    /// <summary>
    /// The field-size summary does not compare this length.
    /// </summary>
    public int MaxLength_Dance_Category {
        get {
            return __MaxLength_Dance_Category;
        }
        set {
            if (value != __MaxLength_Dance_Category) {
                __MaxLength_Dance_Category = value;
                Notify(nameof(MaxLength_Dance_Category));
            }
        }
    }

    public int MaxLength_Dance_BookmarkName {
        get {
            return __MaxLength_Dance_BookmarkName;
        }
        set {
            if (value != __MaxLength_Dance_BookmarkName) {
                __MaxLength_Dance_BookmarkName = value;
                Notify(nameof(MaxLength_Dance_BookmarkName));
            }
        }
    }

    /// <summary>
    /// Rhythm_Name and Rhythm_Abbreviation are compared unconditionally. Rhythm_BeatsPerMinute
    /// below depends on RhythmHasField_BeatsPerMinute.
    /// </summary>
    public int MaxLength_Rhythm_Name {
        get {
            return __MaxLength_Rhythm_Name;
        }
        set {
            if (value != __MaxLength_Rhythm_Name) {
                __MaxLength_Rhythm_Name = value;
                Notify(nameof(MaxLength_Rhythm_Name));
            }
        }
    }

    public int MaxLength_Rhythm_Abbreviation {
        get {
            return __MaxLength_Rhythm_Abbreviation;
        }
        set {
            if (value != __MaxLength_Rhythm_Abbreviation) {
                __MaxLength_Rhythm_Abbreviation = value;
                Notify(nameof(MaxLength_Rhythm_Abbreviation));
            }
        }
    }

    /// <summary>
    /// Compared only while RhythmHasField_BeatsPerMinute is true.
    /// </summary>
    public int MaxLength_Rhythm_BeatsPerMinute {
        get {
            return __MaxLength_Rhythm_BeatsPerMinute;
        }
        set {
            if (value != __MaxLength_Rhythm_BeatsPerMinute) {
                __MaxLength_Rhythm_BeatsPerMinute = value;
                Notify(nameof(MaxLength_Rhythm_BeatsPerMinute));
            }
        }
    }

    public int MaxLength_Venue_Name {
        get {
            return __MaxLength_Venue_Name;
        }
        set {
            if (value != __MaxLength_Venue_Name) {
                __MaxLength_Venue_Name = value;
                Notify(nameof(MaxLength_Venue_Name));
            }
        }
    }

    public int MaxLength_Venue_Address {
        get {
            return __MaxLength_Venue_Address;
        }
        set {
            if (value != __MaxLength_Venue_Address) {
                __MaxLength_Venue_Address = value;
                Notify(nameof(MaxLength_Venue_Address));
            }
        }
    }

    public int MaxLength_Venue_ContactName {
        get {
            return __MaxLength_Venue_ContactName;
        }
        set {
            if (value != __MaxLength_Venue_ContactName) {
                __MaxLength_Venue_ContactName = value;
                Notify(nameof(MaxLength_Venue_ContactName));
            }
        }
    }

    public int MaxLength_Venue_Phone {
        get {
            return __MaxLength_Venue_Phone;
        }
        set {
            if (value != __MaxLength_Venue_Phone) {
                __MaxLength_Venue_Phone = value;
                Notify(nameof(MaxLength_Venue_Phone));
            }
        }
    }

    public int MaxLength_Venue_Notes {
        get {
            return __MaxLength_Venue_Notes;
        }
        set {
            if (value != __MaxLength_Venue_Notes) {
                __MaxLength_Venue_Notes = value;
                Notify(nameof(MaxLength_Venue_Notes));
            }
        }
    }

    /// <summary>
    /// The field-size summary does not compare this length. It compares every other Venue length,
    /// ContactEmail only when its presence flag is set.
    /// </summary>
    public int MaxLength_Venue_AddressContinued {
        get {
            return __MaxLength_Venue_AddressContinued;
        }
        set {
            if (value != __MaxLength_Venue_AddressContinued) {
                __MaxLength_Venue_AddressContinued = value;
                Notify(nameof(MaxLength_Venue_AddressContinued));
            }
        }
    }

    public int MaxLength_Venue_HallName {
        get {
            return __MaxLength_Venue_HallName;
        }
        set {
            if (value != __MaxLength_Venue_HallName) {
                __MaxLength_Venue_HallName = value;
                Notify(nameof(MaxLength_Venue_HallName));
            }
        }
    }

    public int MaxLength_Venue_ContactPhone {
        get {
            return __MaxLength_Venue_ContactPhone;
        }
        set {
            if (value != __MaxLength_Venue_ContactPhone) {
                __MaxLength_Venue_ContactPhone = value;
                Notify(nameof(MaxLength_Venue_ContactPhone));
            }
        }
    }

    /// <summary>
    /// Compared only while VenueHasField_ContactEmail is true.
    /// </summary>
    public int MaxLength_Venue_ContactEmail {
        get {
            return __MaxLength_Venue_ContactEmail;
        }
        set {
            if (value != __MaxLength_Venue_ContactEmail) {
                __MaxLength_Venue_ContactEmail = value;
                Notify(nameof(MaxLength_Venue_ContactEmail));
            }
        }
    }

    public int MaxLength_Category_Name {
        get {
            return __MaxLength_Category_Name;
        }
        set {
            if (value != __MaxLength_Category_Name) {
                __MaxLength_Category_Name = value;
                Notify(nameof(MaxLength_Category_Name));
            }
        }
    }

    /// <summary>
    /// The RemoteCodes lengths are compared unconditionally, and no presence flag for that table
    /// gates them.
    /// </summary>
    public int MaxLength_RemoteCodes_TransmitterName {
        get {
            return __MaxLength_RemoteCodes_TransmitterName;
        }
        set {
            if (value != __MaxLength_RemoteCodes_TransmitterName) {
                __MaxLength_RemoteCodes_TransmitterName = value;
                Notify(nameof(MaxLength_RemoteCodes_TransmitterName));
            }
        }
    }

    public int MaxLength_RemoteCodes_Code {
        get {
            return __MaxLength_RemoteCodes_Code;
        }
        set {
            if (value != __MaxLength_RemoteCodes_Code) {
                __MaxLength_RemoteCodes_Code = value;
                Notify(nameof(MaxLength_RemoteCodes_Code));
            }
        }
    }

    /// <summary>
    /// Unguarded. The field-size summary never compares this length, whatever HasTable_BugReports
    /// says.
    /// </summary>
    public int MaxLength_BugReports_ShortDescription {
        get {
            return __MaxLength_BugReports_ShortDescription;
        }
        set {
            __MaxLength_BugReports_ShortDescription = value;
            Notify(nameof(MaxLength_BugReports_ShortDescription));
        }
    }

    /// <summary>
    /// Guarded zero-length pattern. In DatabaseAllowZeroLengthSummary true is the satisfied state,
    /// so switching a flag to false moves that summary toward needing fixes.
    /// </summary>
    public bool AllowZeroLength_Dance_Name {
        get {
            return __AllowZeroLength_Dance_Name;
        }
        set {
            if (value != __AllowZeroLength_Dance_Name) {
                __AllowZeroLength_Dance_Name = value;
                Notify(nameof(AllowZeroLength_Dance_Name));
            }
        }
    }

    public bool AllowZeroLength_Dance_Choreographer {
        get {
            return __AllowZeroLength_Dance_Choreographer;
        }
        set {
            if (value != __AllowZeroLength_Dance_Choreographer) {
                __AllowZeroLength_Dance_Choreographer = value;
                Notify(nameof(AllowZeroLength_Dance_Choreographer));
            }
        }
    }

    public bool AllowZeroLength_Dance_SongTitle {
        get {
            return __AllowZeroLength_Dance_SongTitle;
        }
        set {
            if (value != __AllowZeroLength_Dance_SongTitle) {
                __AllowZeroLength_Dance_SongTitle = value;
                Notify(nameof(AllowZeroLength_Dance_SongTitle));
            }
        }
    }

    public bool AllowZeroLength_Dance_Artist {
        get {
            return __AllowZeroLength_Dance_Artist;
        }
        set {
            if (value != __AllowZeroLength_Dance_Artist) {
                __AllowZeroLength_Dance_Artist = value;
                Notify(nameof(AllowZeroLength_Dance_Artist));
            }
        }
    }

    public bool AllowZeroLength_Dance_VideoFile {
        get {
            return __AllowZeroLength_Dance_VideoFile;
        }
        set {
            if (value != __AllowZeroLength_Dance_VideoFile) {
                __AllowZeroLength_Dance_VideoFile = value;
                Notify(nameof(AllowZeroLength_Dance_VideoFile));
            }
        }
    }

    /// <summary>
    /// Unguarded, so every assignment raises events. The zero-length summary counts it
    /// unconditionally.
    /// </summary>
    public bool AllowZeroLength_Dance_StandardizedCueSheet {
        get {
            return __AllowZeroLength_Dance_StandardizedCueSheet;
        }
        set {
            __AllowZeroLength_Dance_StandardizedCueSheet = value;
            Notify(nameof(AllowZeroLength_Dance_StandardizedCueSheet));
        }
    }

    public bool AllowZeroLength_Dance_Comments {
        get {
            return __AllowZeroLength_Dance_Comments;
        }
        set {
            if (value != __AllowZeroLength_Dance_Comments) {
                __AllowZeroLength_Dance_Comments = value;
                Notify(nameof(AllowZeroLength_Dance_Comments));
            }
        }
    }

    public bool AllowZeroLength_Dance_Rhythm {
        get {
            return __AllowZeroLength_Dance_Rhythm;
        }
        set {
            if (value != __AllowZeroLength_Dance_Rhythm) {
                __AllowZeroLength_Dance_Rhythm = value;
                Notify(nameof(AllowZeroLength_Dance_Rhythm));
            }
        }
    }

    public bool AllowZeroLength_Dance_PhaseNumeric {
        get {
            return __AllowZeroLength_Dance_PhaseNumeric;
        }
        set {
            if (value != __AllowZeroLength_Dance_PhaseNumeric) {
                __AllowZeroLength_Dance_PhaseNumeric = value;
                Notify(nameof(AllowZeroLength_Dance_PhaseNumeric));
            }
        }
    }

    public bool AllowZeroLength_Dance_PlusCount {
        get {
            return __AllowZeroLength_Dance_PlusCount;
        }
        set {
            if (value != __AllowZeroLength_Dance_PlusCount) {
                __AllowZeroLength_Dance_PlusCount = value;
                Notify(nameof(AllowZeroLength_Dance_PlusCount));
            }
        }
    }

    public bool AllowZeroLength_Dance_UnphasedCount {
        get {
            return __AllowZeroLength_Dance_UnphasedCount;
        }
        set {
            if (value != __AllowZeroLength_Dance_UnphasedCount) {
                __AllowZeroLength_Dance_UnphasedCount = value;
                Notify(nameof(AllowZeroLength_Dance_UnphasedCount));
            }
        }
    }

    public bool AllowZeroLength_Dance_PlusFigure {
        get {
            return __AllowZeroLength_Dance_PlusFigure;
        }
        set {
            if (value != __AllowZeroLength_Dance_PlusFigure) {
                __AllowZeroLength_Dance_PlusFigure = value;
                Notify(nameof(AllowZeroLength_Dance_PlusFigure));
            }
        }
    }

    public bool AllowZeroLength_Dance_NotableFigure {
        get {
            return __AllowZeroLength_Dance_NotableFigure;
        }
        set {
            if (value != __AllowZeroLength_Dance_NotableFigure) {
                __AllowZeroLength_Dance_NotableFigure = value;
                Notify(nameof(AllowZeroLength_Dance_NotableFigure));
            }
        }
    }

    public bool AllowZeroLength_Dance_MusicFileName {
        get {
            return __AllowZeroLength_Dance_MusicFileName;
        }
        set {
            if (value != __AllowZeroLength_Dance_MusicFileName) {
                __AllowZeroLength_Dance_MusicFileName = value;
                Notify(nameof(AllowZeroLength_Dance_MusicFileName));
            }
        }
    }

    public bool AllowZeroLength_Dance_CueCardFileName {
        get {
            return __AllowZeroLength_Dance_CueCardFileName;
        }
        set {
            if (value != __AllowZeroLength_Dance_CueCardFileName) {
                __AllowZeroLength_Dance_CueCardFileName = value;
                Notify(nameof(AllowZeroLength_Dance_CueCardFileName));
            }
        }
    }

    public bool AllowZeroLength_Dance_VoiceCuesFileName {
        get {
            return __AllowZeroLength_Dance_VoiceCuesFileName;
        }
        set {
            if (value != __AllowZeroLength_Dance_VoiceCuesFileName) {
                __AllowZeroLength_Dance_VoiceCuesFileName = value;
                Notify(nameof(AllowZeroLength_Dance_VoiceCuesFileName));
            }
        }
    }

    /// <summary>
    /// Unguarded. The zero-length summary counts it unconditionally, whereas the features summary
    /// counts the matching presence flag only while EnableIncompleteFeatures is on.
    /// </summary>
    public bool AllowZeroLength_Dance_VoiceIntrosFile {
        get {
            return __AllowZeroLength_Dance_VoiceIntrosFile;
        }
        set {
            __AllowZeroLength_Dance_VoiceIntrosFile = value;
            Notify(nameof(AllowZeroLength_Dance_VoiceIntrosFile));
        }
    }

    public bool AllowZeroLength_Dance_CueSheetFileName {
        get {
            return __AllowZeroLength_Dance_CueSheetFileName;
        }
        set {
            if (value != __AllowZeroLength_Dance_CueSheetFileName) {
                __AllowZeroLength_Dance_CueSheetFileName = value;
                Notify(nameof(AllowZeroLength_Dance_CueSheetFileName));
            }
        }
    }

    public bool AllowZeroLength_Dance_PlaySpeed {
        get {
            return __AllowZeroLength_Dance_PlaySpeed;
        }
        set {
            if (value != __AllowZeroLength_Dance_PlaySpeed) {
                __AllowZeroLength_Dance_PlaySpeed = value;
                Notify(nameof(AllowZeroLength_Dance_PlaySpeed));
            }
        }
    }

    public bool AllowZeroLength_Dance_Category {
        get {
            return __AllowZeroLength_Dance_Category;
        }
        set {
            if (value != __AllowZeroLength_Dance_Category) {
                __AllowZeroLength_Dance_Category = value;
                Notify(nameof(AllowZeroLength_Dance_Category));
            }
        }
    }

    public bool AllowZeroLength_Dance_BookmarkName {
        get {
            return __AllowZeroLength_Dance_BookmarkName;
        }
        set {
            if (value != __AllowZeroLength_Dance_BookmarkName) {
                __AllowZeroLength_Dance_BookmarkName = value;
                Notify(nameof(AllowZeroLength_Dance_BookmarkName));
            }
        }
    }

    public bool AllowZeroLength_Rhythm_Name {
        get {
            return __AllowZeroLength_Rhythm_Name;
        }
        set {
            if (value != __AllowZeroLength_Rhythm_Name) {
                __AllowZeroLength_Rhythm_Name = value;
                Notify(nameof(AllowZeroLength_Rhythm_Name));
            }
        }
    }

    public bool AllowZeroLength_Rhythm_Abbreviation {
        get {
            return __AllowZeroLength_Rhythm_Abbreviation;
        }
        set {
            if (value != __AllowZeroLength_Rhythm_Abbreviation) {
                __AllowZeroLength_Rhythm_Abbreviation = value;
                Notify(nameof(AllowZeroLength_Rhythm_Abbreviation));
            }
        }
    }

    public bool AllowZeroLength_Rhythm_BeatsPerMinute {
        get {
            return __AllowZeroLength_Rhythm_BeatsPerMinute;
        }
        set {
            if (value != __AllowZeroLength_Rhythm_BeatsPerMinute) {
                __AllowZeroLength_Rhythm_BeatsPerMinute = value;
                Notify(nameof(AllowZeroLength_Rhythm_BeatsPerMinute));
            }
        }
    }

    public bool AllowZeroLength_Venue_Name {
        get {
            return __AllowZeroLength_Venue_Name;
        }
        set {
            if (value != __AllowZeroLength_Venue_Name) {
                __AllowZeroLength_Venue_Name = value;
                Notify(nameof(AllowZeroLength_Venue_Name));
            }
        }
    }

    public bool AllowZeroLength_Venue_Address {
        get {
            return __AllowZeroLength_Venue_Address;
        }
        set {
            if (value != __AllowZeroLength_Venue_Address) {
                __AllowZeroLength_Venue_Address = value;
                Notify(nameof(AllowZeroLength_Venue_Address));
            }
        }
    }

    public bool AllowZeroLength_Venue_ContactName {
        get {
            return __AllowZeroLength_Venue_ContactName;
        }
        set {
            if (value != __AllowZeroLength_Venue_ContactName) {
                __AllowZeroLength_Venue_ContactName = value;
                Notify(nameof(AllowZeroLength_Venue_ContactName));
            }
        }
    }

    public bool AllowZeroLength_Venue_Phone {
        get {
            return __AllowZeroLength_Venue_Phone;
        }
        set {
            if (value != __AllowZeroLength_Venue_Phone) {
                __AllowZeroLength_Venue_Phone = value;
                Notify(nameof(AllowZeroLength_Venue_Phone));
            }
        }
    }

    public bool AllowZeroLength_Venue_Notes {
        get {
            return __AllowZeroLength_Venue_Notes;
        }
        set {
            if (value != __AllowZeroLength_Venue_Notes) {
                __AllowZeroLength_Venue_Notes = value;
                Notify(nameof(AllowZeroLength_Venue_Notes));
            }
        }
    }

    public bool AllowZeroLength_Venue_AddressContinued {
        get {
            return __AllowZeroLength_Venue_AddressContinued;
        }
        set {
            if (value != __AllowZeroLength_Venue_AddressContinued) {
                __AllowZeroLength_Venue_AddressContinued = value;
                Notify(nameof(AllowZeroLength_Venue_AddressContinued));
            }
        }
    }

    public bool AllowZeroLength_Venue_HallName {
        get {
            return __AllowZeroLength_Venue_HallName;
        }
        set {
            if (value != __AllowZeroLength_Venue_HallName) {
                __AllowZeroLength_Venue_HallName = value;
                Notify(nameof(AllowZeroLength_Venue_HallName));
            }
        }
    }

    public bool AllowZeroLength_Venue_ContactPhone {
        get {
            return __AllowZeroLength_Venue_ContactPhone;
        }
        set {
            if (value != __AllowZeroLength_Venue_ContactPhone) {
                __AllowZeroLength_Venue_ContactPhone = value;
                Notify(nameof(AllowZeroLength_Venue_ContactPhone));
            }
        }
    }

    public bool AllowZeroLength_Venue_ContactEmail {
        get {
            return __AllowZeroLength_Venue_ContactEmail;
        }
        set {
            if (value != __AllowZeroLength_Venue_ContactEmail) {
                __AllowZeroLength_Venue_ContactEmail = value;
                Notify(nameof(AllowZeroLength_Venue_ContactEmail));
            }
        }
    }

    public bool AllowZeroLength_Category_Name {
        get {
            return __AllowZeroLength_Category_Name;
        }
        set {
            if (value != __AllowZeroLength_Category_Name) {
                __AllowZeroLength_Category_Name = value;
                Notify(nameof(AllowZeroLength_Category_Name));
            }
        }
    }

    public bool AllowZeroLength_RemoteCodes_TransmitterName {
        get {
            return __AllowZeroLength_RemoteCodes_TransmitterName;
        }
        set {
            if (value != __AllowZeroLength_RemoteCodes_TransmitterName) {
                __AllowZeroLength_RemoteCodes_TransmitterName = value;
                Notify(nameof(AllowZeroLength_RemoteCodes_TransmitterName));
            }
        }
    }

    public bool AllowZeroLength_RemoteCodes_Code {
        get {
            return __AllowZeroLength_RemoteCodes_Code;
        }
        set {
            if (value != __AllowZeroLength_RemoteCodes_Code) {
                __AllowZeroLength_RemoteCodes_Code = value;
                Notify(nameof(AllowZeroLength_RemoteCodes_Code));
            }
        }
    }

    /// <summary>
    /// Unguarded. The zero-length summary counts it even while HasTable_BugReports is false.
    /// </summary>
    public bool AllowZeroLength_BugReports_Guid {
        get {
            return __AllowZeroLength_BugReports_Guid;
        }
        set {
            __AllowZeroLength_BugReports_Guid = value;
            Notify(nameof(AllowZeroLength_BugReports_Guid));
        }
    }

    /// <summary>
    /// Unguarded, and counted by the zero-length summary whatever the BugReports table flag says.
    /// </summary>
    public bool AllowZeroLength_BugReports_ShortDescription {
        get {
            return __AllowZeroLength_BugReports_ShortDescription;
        }
        set {
            __AllowZeroLength_BugReports_ShortDescription = value;
            Notify(nameof(AllowZeroLength_BugReports_ShortDescription));
        }
    }

    /// <summary>
    /// Replaces the dictionary reference and announces on every assignment, even for the same
    /// instance or for null. Edits made through the dictionary itself raise nothing. Nothing in
    /// this class dereferences the value, so a null stays stored until the next set, Reset or Copy.
    /// </summary>
    public Dictionary<string, System.Type> DanceTable_FieldInfo {
        get => __DanceTable_FieldInfo;
        set {
            __DanceTable_FieldInfo = value;
            Notify("DanceTable_FieldInfo");
        }
    }

    /// <summary>
    /// Holds one PropertyChangedEventArgs per property name, created lazily by NotifyChange. It
    /// grows by at most one entry per distinct name, and neither Reset nor Copy clears it.
    /// </summary>
    readonly Dictionary<string, PropertyChangedEventArgs> propertyChangeCache = new();

    /// <summary>
    /// Fields not set here keep their language defaults. Those defaults match Reset for every field
    /// except the zero-length flags, which are false here but true after Reset.
    /// </summary>
    public DatabaseConfiguration() {
        // PropertyChanged is still null at this point, so this assignment raises nothing and
        // caches no event args.
        DatabaseFormat = DatabaseFormat.Unknown;
        DanceTable_FieldInfo = new Dictionary<string, Type>();
    }

    /// <summary>
    /// Restores defaults by writing the backing fields directly, so no per-property events fire.
    /// Afterwards the features summary reads NoFeaturesPresent and the zero-length summary reads
    /// NoFieldsNeedFixing. The size summary depends on the limits, because each zero length counts
    /// as up to date only if its limit is zero or less.
    /// </summary>
    public void Reset() {
        // The format goes back to Unknown as well, so MusicStartOffset drops out of the features
        // count after a Reset.
        __DatabaseFormat = DatabaseFormat.Unknown;
        __DanceHasField_Artist = false;
        __DanceHasField_DateAdded = false;
        __DanceHasField_LastModified = false;
        __DanceHasField_SongTitle = false;
        __DanceHasField_VideoFile = false;
        __DanceHasField_HallOfFame = false;
        __DanceHasField_GoldenClassic = false;
        __DanceHasField_ReleaseDate = false;
        __DanceHasField_SubPhase = false;
        __DanceFieldCount_Bookmark = 0;
        __DanceFieldCount_Category = 0;
        __DanceFieldCount_Choreographer = 0;
        __DanceFieldCount_Rhythm = 0;
        __DanceFieldCount_PlusFigure = 0;
        __DanceFieldCount_NotableFigure = 0;
        __DanceHasField_StandardizedCueSheet = false;
        __DanceHasField_MusicDuration = false;
        __DanceHasField_VoiceIntrosFile = false;
        __DanceHasField_StarsRating = false;
        __DanceHasField_AlwaysUnmuteVoiceCues = false;
        __DanceHasField_MusicStartOffset = false;
        __DanceHasField_SongID = false;
        __CategoryHasField_ID = false;
        __RhythmHasField_BeatsPerMeasure = false;
        __RhythmHasField_BeatsPerMinute = false;
        __RhythmHasField_ID = false;
        __VenueHasField_ContactEmail = false;
        __HistoryHasField_WasTaught = false;
        __HistoryHasField_WasReviewed = false;
        __HasTable_FixesNeeded = false;
        __FixesNeededField_DanceId_IsIndexed = false;
        __HasTable_BugReports = false;
        __MaxLength_Dance_Name = 0;
        __MaxLength_Dance_Choreographer = 0;
        __MaxLength_Dance_SongTitle = 0;
        __MaxLength_Dance_Artist = 0;
        __MaxLength_Dance_VideoFile = 0;
        __MaxLength_Dance_StandardizedCueSheet = 0;
        __MaxLength_Dance_Comments = 0;
        __MaxLength_Dance_Rhythm = 0;
        __MaxLength_Dance_PhaseNumeric = 0;
        __MaxLength_Dance_PlusCount = 0;
        __MaxLength_Dance_UnphasedCount = 0;
        __MaxLength_Dance_PlusFigure = 0;
        __MaxLength_Dance_NotableFigure = 0;
        __MaxLength_Dance_MusicFileName = 0;
        __MaxLength_Dance_CueCardFileName = 0;
        __MaxLength_Dance_VoiceCuesFileName = 0;
        __MaxLength_Dance_VoiceIntrosFile = 0;
        __MaxLength_Dance_CueSheetFileName = 0;
        __MaxLength_Dance_PlaySpeed = 0;
        __MaxLength_Dance_Category = 0;
        __MaxLength_Dance_BookmarkName = 0;
        __MaxLength_Rhythm_Name = 0;
        __MaxLength_Rhythm_Abbreviation = 0;
        __MaxLength_Rhythm_BeatsPerMinute = 0;
        __MaxLength_Venue_Name = 0;
        __MaxLength_Venue_Address = 0;
        __MaxLength_Venue_ContactName = 0;
        __MaxLength_Venue_Phone = 0;
        __MaxLength_Venue_Notes = 0;
        __MaxLength_Venue_AddressContinued = 0;
        __MaxLength_Venue_HallName = 0;
        __MaxLength_Venue_ContactPhone = 0;
        __MaxLength_Venue_ContactEmail = 0;
        __MaxLength_Category_Name = 0;
        __MaxLength_RemoteCodes_TransmitterName = 0;
        __MaxLength_RemoteCodes_Code = 0;
        __MaxLength_BugReports_ShortDescription = 0;
        // Zero-length flags reset to true, the opposite of the other booleans. This makes
        // DatabaseAllowZeroLengthSummary read NoFieldsNeedFixing right after Reset.
        __AllowZeroLength_Dance_Name = true;
        __AllowZeroLength_Dance_Choreographer = true;
        __AllowZeroLength_Dance_SongTitle = true;
        __AllowZeroLength_Dance_Artist = true;
        __AllowZeroLength_Dance_VideoFile = true;
        __AllowZeroLength_Dance_StandardizedCueSheet = true;
        __AllowZeroLength_Dance_Comments = true;
        __AllowZeroLength_Dance_Rhythm = true;
        __AllowZeroLength_Dance_PhaseNumeric = true;
        __AllowZeroLength_Dance_PlusCount = true;
        __AllowZeroLength_Dance_UnphasedCount = true;
        __AllowZeroLength_Dance_PlusFigure = true;
        __AllowZeroLength_Dance_NotableFigure = true;
        __AllowZeroLength_Dance_MusicFileName = true;
        __AllowZeroLength_Dance_CueCardFileName = true;
        __AllowZeroLength_Dance_VoiceCuesFileName = true;
        __AllowZeroLength_Dance_VoiceIntrosFile = true;
        __AllowZeroLength_Dance_CueSheetFileName = true;
        __AllowZeroLength_Dance_PlaySpeed = true;
        __AllowZeroLength_Dance_Category = true;
        __AllowZeroLength_Dance_BookmarkName = true;
        __AllowZeroLength_Rhythm_Name = true;
        __AllowZeroLength_Rhythm_Abbreviation = true;
        __AllowZeroLength_Rhythm_BeatsPerMinute = true;
        __AllowZeroLength_Venue_Name = true;
        __AllowZeroLength_Venue_Address = true;
        __AllowZeroLength_Venue_ContactName = true;
        __AllowZeroLength_Venue_Phone = true;
        __AllowZeroLength_Venue_Notes = true;
        __AllowZeroLength_Venue_AddressContinued = true;
        __AllowZeroLength_Venue_HallName = true;
        __AllowZeroLength_Venue_ContactPhone = true;
        __AllowZeroLength_Venue_ContactEmail = true;
        __AllowZeroLength_Category_Name = true;
        __AllowZeroLength_RemoteCodes_TransmitterName = true;
        __AllowZeroLength_RemoteCodes_Code = true;
        __AllowZeroLength_BugReports_Guid = true;
        __AllowZeroLength_BugReports_ShortDescription = true;
        // Assigns a new dictionary instead of clearing the old one, so any other holder of the
        // previous reference, such as an instance it was copied into, keeps its entries.
        __DanceTable_FieldInfo = new Dictionary<string, Type>();

        // Announces only the three summaries, with new event args that bypass the cache. Handlers
        // listening for an individual property name receive nothing here, including for
        // DatabaseFormat.
        if (PropertyChanged != null) {
            PropertyChanged(this, new PropertyChangedEventArgs("DatabaseFeaturesSummary"));
            PropertyChanged(this, new PropertyChangedEventArgs("DatabaseFieldSizesSummary"));
            PropertyChanged(this, new PropertyChangedEventArgs("DatabaseAllowZeroLengthSummary"));
        }
    }

    /// <summary>
    /// Overwrites every backing field with the other instance's values, again bypassing the
    /// setters. Each instance keeps its own event handlers and event-args cache; Copy copies
    /// neither. Copying an instance into itself writes each field back unchanged and still raises
    /// the summary events when handlers are attached.
    /// </summary>
    public void Copy(DatabaseConfiguration other) {
        // Passing null throws a NullReferenceException here, on the first read, before any field
        // of this instance has changed.
        __DatabaseFormat = other.__DatabaseFormat;
        __DanceHasField_Artist = other.__DanceHasField_Artist;
        __DanceHasField_DateAdded = other.__DanceHasField_DateAdded;
        __DanceHasField_LastModified = other.__DanceHasField_LastModified;
        __DanceHasField_SongTitle = other.__DanceHasField_SongTitle;
        __DanceHasField_VideoFile = other.__DanceHasField_VideoFile;
        __DanceHasField_HallOfFame = other.__DanceHasField_HallOfFame;
        __DanceHasField_GoldenClassic = other.__DanceHasField_GoldenClassic;
        __DanceHasField_ReleaseDate = other.__DanceHasField_ReleaseDate;
        __DanceHasField_SubPhase = other.__DanceHasField_SubPhase;
        __DanceFieldCount_Bookmark = other.__DanceFieldCount_Bookmark;
        __DanceFieldCount_Category = other.__DanceFieldCount_Category;
        __DanceFieldCount_Choreographer = other.__DanceFieldCount_Choreographer;
        __DanceFieldCount_Rhythm = other.__DanceFieldCount_Rhythm;
        __DanceFieldCount_PlusFigure = other.__DanceFieldCount_PlusFigure;
        __DanceFieldCount_NotableFigure = other.__DanceFieldCount_NotableFigure;
        __DanceHasField_StandardizedCueSheet = other.__DanceHasField_StandardizedCueSheet;
        __DanceHasField_MusicDuration = other.__DanceHasField_MusicDuration;
        __DanceHasField_VoiceIntrosFile = other.__DanceHasField_VoiceIntrosFile;
        __DanceHasField_StarsRating = other.__DanceHasField_StarsRating;
        __DanceHasField_AlwaysUnmuteVoiceCues = other.__DanceHasField_AlwaysUnmuteVoiceCues;
        __DanceHasField_MusicStartOffset = other.__DanceHasField_MusicStartOffset;
        __DanceHasField_SongID = other.__DanceHasField_SongID;
        __CategoryHasField_ID = other.__CategoryHasField_ID;
        __RhythmHasField_BeatsPerMeasure = other.__RhythmHasField_BeatsPerMeasure;
        __RhythmHasField_BeatsPerMinute = other.__RhythmHasField_BeatsPerMinute;
        __RhythmHasField_ID = other.__RhythmHasField_ID;
        __VenueHasField_ContactEmail = other.__VenueHasField_ContactEmail;
        __HistoryHasField_WasTaught = other.__HistoryHasField_WasTaught;
        __HistoryHasField_WasReviewed = other.__HistoryHasField_WasReviewed;
        __HasTable_FixesNeeded = other.__HasTable_FixesNeeded;
        __FixesNeededField_DanceId_IsIndexed = other.__FixesNeededField_DanceId_IsIndexed;
        __HasTable_BugReports = other.__HasTable_BugReports;
        __MaxLength_Dance_Name = other.__MaxLength_Dance_Name;
        __MaxLength_Dance_Choreographer = other.__MaxLength_Dance_Choreographer;
        __MaxLength_Dance_SongTitle = other.__MaxLength_Dance_SongTitle;
        __MaxLength_Dance_Artist = other.__MaxLength_Dance_Artist;
        __MaxLength_Dance_VideoFile = other.__MaxLength_Dance_VideoFile;
        __MaxLength_Dance_StandardizedCueSheet = other.__MaxLength_Dance_StandardizedCueSheet;
        __MaxLength_Dance_Comments = other.__MaxLength_Dance_Comments;
        __MaxLength_Dance_Rhythm = other.__MaxLength_Dance_Rhythm;
        __MaxLength_Dance_PhaseNumeric = other.__MaxLength_Dance_PhaseNumeric;
        __MaxLength_Dance_PlusCount = other.__MaxLength_Dance_PlusCount;
        __MaxLength_Dance_UnphasedCount = other.__MaxLength_Dance_UnphasedCount;
        __MaxLength_Dance_PlusFigure = other.__MaxLength_Dance_PlusFigure;
        __MaxLength_Dance_NotableFigure = other.__MaxLength_Dance_NotableFigure;
        __MaxLength_Dance_MusicFileName = other.__MaxLength_Dance_MusicFileName;
        __MaxLength_Dance_CueCardFileName = other.__MaxLength_Dance_CueCardFileName;
        __MaxLength_Dance_VoiceCuesFileName = other.__MaxLength_Dance_VoiceCuesFileName;
        __MaxLength_Dance_VoiceIntrosFile = other.__MaxLength_Dance_VoiceIntrosFile;
        __MaxLength_Dance_CueSheetFileName = other.__MaxLength_Dance_CueSheetFileName;
        __MaxLength_Dance_PlaySpeed = other.__MaxLength_Dance_PlaySpeed;
        __MaxLength_Dance_Category = other.__MaxLength_Dance_Category;
        __MaxLength_Dance_BookmarkName = other.__MaxLength_Dance_BookmarkName;
        __MaxLength_Rhythm_Name = other.__MaxLength_Rhythm_Name;
        __MaxLength_Rhythm_Abbreviation = other.__MaxLength_Rhythm_Abbreviation;
        __MaxLength_Rhythm_BeatsPerMinute = other.__MaxLength_Rhythm_BeatsPerMinute;
        __MaxLength_Venue_Name = other.__MaxLength_Venue_Name;
        __MaxLength_Venue_Address = other.__MaxLength_Venue_Address;
        __MaxLength_Venue_ContactName = other.__MaxLength_Venue_ContactName;
        __MaxLength_Venue_Phone = other.__MaxLength_Venue_Phone;
        __MaxLength_Venue_Notes = other.__MaxLength_Venue_Notes;
        __MaxLength_Venue_AddressContinued = other.__MaxLength_Venue_AddressContinued;
        __MaxLength_Venue_HallName = other.__MaxLength_Venue_HallName;
        __MaxLength_Venue_ContactPhone = other.__MaxLength_Venue_ContactPhone;
        __MaxLength_Venue_ContactEmail = other.__MaxLength_Venue_ContactEmail;
        __MaxLength_Category_Name = other.__MaxLength_Category_Name;
        __MaxLength_RemoteCodes_TransmitterName = other.__MaxLength_RemoteCodes_TransmitterName;
        __MaxLength_RemoteCodes_Code = other.__MaxLength_RemoteCodes_Code;
        __MaxLength_BugReports_ShortDescription = other.__MaxLength_BugReports_ShortDescription;
        __AllowZeroLength_Dance_Name = other.__AllowZeroLength_Dance_Name;
        __AllowZeroLength_Dance_Choreographer = other.__AllowZeroLength_Dance_Choreographer;
        __AllowZeroLength_Dance_SongTitle = other.__AllowZeroLength_Dance_SongTitle;
        __AllowZeroLength_Dance_Artist = other.__AllowZeroLength_Dance_Artist;
        __AllowZeroLength_Dance_VideoFile = other.__AllowZeroLength_Dance_VideoFile;
        __AllowZeroLength_Dance_StandardizedCueSheet = other.__AllowZeroLength_Dance_StandardizedCueSheet;
        __AllowZeroLength_Dance_Comments = other.__AllowZeroLength_Dance_Comments;
        __AllowZeroLength_Dance_Rhythm = other.__AllowZeroLength_Dance_Rhythm;
        __AllowZeroLength_Dance_PhaseNumeric = other.__AllowZeroLength_Dance_PhaseNumeric;
        __AllowZeroLength_Dance_PlusCount = other.__AllowZeroLength_Dance_PlusCount;
        __AllowZeroLength_Dance_UnphasedCount = other.__AllowZeroLength_Dance_UnphasedCount;
        __AllowZeroLength_Dance_PlusFigure = other.__AllowZeroLength_Dance_PlusFigure;
        __AllowZeroLength_Dance_NotableFigure = other.__AllowZeroLength_Dance_NotableFigure;
        __AllowZeroLength_Dance_MusicFileName = other.__AllowZeroLength_Dance_MusicFileName;
        __AllowZeroLength_Dance_CueCardFileName = other.__AllowZeroLength_Dance_CueCardFileName;
        __AllowZeroLength_Dance_VoiceCuesFileName = other.__AllowZeroLength_Dance_VoiceCuesFileName;
        __AllowZeroLength_Dance_VoiceIntrosFile = other.__AllowZeroLength_Dance_VoiceIntrosFile;
        __AllowZeroLength_Dance_CueSheetFileName = other.__AllowZeroLength_Dance_CueSheetFileName;
        __AllowZeroLength_Dance_PlaySpeed = other.__AllowZeroLength_Dance_PlaySpeed;
        __AllowZeroLength_Dance_Category = other.__AllowZeroLength_Dance_Category;
        __AllowZeroLength_Dance_BookmarkName = other.__AllowZeroLength_Dance_BookmarkName;
        __AllowZeroLength_Rhythm_Name = other.__AllowZeroLength_Rhythm_Name;
        __AllowZeroLength_Rhythm_Abbreviation = other.__AllowZeroLength_Rhythm_Abbreviation;
        __AllowZeroLength_Rhythm_BeatsPerMinute = other.__AllowZeroLength_Rhythm_BeatsPerMinute;
        __AllowZeroLength_Venue_Name = other.__AllowZeroLength_Venue_Name;
        __AllowZeroLength_Venue_Address = other.__AllowZeroLength_Venue_Address;
        __AllowZeroLength_Venue_ContactName = other.__AllowZeroLength_Venue_ContactName;
        __AllowZeroLength_Venue_Phone = other.__AllowZeroLength_Venue_Phone;
        __AllowZeroLength_Venue_Notes = other.__AllowZeroLength_Venue_Notes;
        __AllowZeroLength_Venue_AddressContinued = other.__AllowZeroLength_Venue_AddressContinued;
        __AllowZeroLength_Venue_HallName = other.__AllowZeroLength_Venue_HallName;
        __AllowZeroLength_Venue_ContactPhone = other.__AllowZeroLength_Venue_ContactPhone;
        __AllowZeroLength_Venue_ContactEmail = other.__AllowZeroLength_Venue_ContactEmail;
        __AllowZeroLength_Category_Name = other.__AllowZeroLength_Category_Name;
        __AllowZeroLength_RemoteCodes_TransmitterName = other.__AllowZeroLength_RemoteCodes_TransmitterName;
        __AllowZeroLength_RemoteCodes_Code = other.__AllowZeroLength_RemoteCodes_Code;
        __AllowZeroLength_BugReports_Guid = other.__AllowZeroLength_BugReports_Guid;
        __AllowZeroLength_BugReports_ShortDescription = other.__AllowZeroLength_BugReports_ShortDescription;
        // Copies the reference, not the entries. Afterwards both instances share one dictionary,
        // so a key added through either one is visible through the other until one of them is
        // Reset or given a new dictionary.
        __DanceTable_FieldInfo = other.__DanceTable_FieldInfo;

        // As in Reset, only the summary names are raised, each with a new event-args object.
        if (PropertyChanged != null) {
            PropertyChanged(this, new PropertyChangedEventArgs("DatabaseFeaturesSummary"));
            PropertyChanged(this, new PropertyChangedEventArgs("DatabaseFieldSizesSummary"));
            PropertyChanged(this, new PropertyChangedEventArgs("DatabaseAllowZeroLengthSummary"));
        }
    }

    /// <summary>
    /// Recounts on every read. Each candidate flag adds one to fieldCount and, if true, one to
    /// fieldsPresent. Thirteen Dance flags and ten other flags are always counted, so fieldCount is
    /// 23, 24 or 25 depending on the two conditional blocks. DanceHasField_SongID and the
    /// DanceFieldCount values play no part.
    /// </summary>
    public DatabaseFeaturesSummary DatabaseFeaturesSummary {
        get {
            // fieldsPresent can never exceed fieldCount, because each increment of it follows an
            // increment of fieldCount for the same flag.
            var fieldCount = 0;
            var fieldsPresent = 0;

            // Each pair of lines counts one candidate and then, if the flag is true, one present
            // feature.
            fieldCount++;
            if (DanceHasField_Artist)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_DateAdded)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_LastModified)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_SongTitle)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_VideoFile)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_HallOfFame)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_GoldenClassic)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_ReleaseDate)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_SubPhase)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_StandardizedCueSheet)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_MusicDuration)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_StarsRating)
                fieldsPresent++;
            fieldCount++;
            if (DanceHasField_AlwaysUnmuteVoiceCues)
                fieldsPresent++;
            // MusicStartOffset is a candidate only under DanceWizardFormat. With Unknown or any
            // other format it adds to neither counter, so its value cannot change the result.
            if (DatabaseFormat == DatabaseFormat.DanceWizardFormat) {
                fieldCount++;
                if (DanceHasField_MusicStartOffset)
                    fieldsPresent++;
            }
            // This app setting is read on each get. Changing the setting goes through no setter
            // here, so this object raises nothing when it changes.
            if (App.AppContext.AppSettings.EnableIncompleteFeatures) {
                fieldCount++;
                if (DanceHasField_VoiceIntrosFile)
                    fieldsPresent++;
            }
            // The remaining ten flags cover the other tables and are counted whatever the format
            // or settings.
            fieldCount++;
            if (CategoryHasField_ID)
                fieldsPresent++;
            fieldCount++;
            if (RhythmHasField_BeatsPerMeasure)
                fieldsPresent++;
            fieldCount++;
            if (RhythmHasField_BeatsPerMinute)
                fieldsPresent++;
            fieldCount++;
            if (RhythmHasField_ID)
                fieldsPresent++;
            fieldCount++;
            if (VenueHasField_ContactEmail)
                fieldsPresent++;
            fieldCount++;
            if (HistoryHasField_WasTaught)
                fieldsPresent++;
            fieldCount++;
            if (HistoryHasField_WasReviewed)
                fieldsPresent++;
            fieldCount++;
            if (HasTable_FixesNeeded)
                fieldsPresent++;
            fieldCount++;
            if (FixesNeededField_DanceId_IsIndexed)
                fieldsPresent++;
            fieldCount++;
            if (HasTable_BugReports)
                fieldsPresent++;

            // Example with a format other than DanceWizardFormat and the setting off: fieldCount
            // is 23, so 0 present gives NoFeaturesPresent, 22 gives SomeFeaturesPresent and 23
            // gives AllFeaturesPresent. Turning the setting on makes fieldCount 24, so the same 23
            // flags give SomeFeaturesPresent unless DanceHasField_VoiceIntrosFile is also true.
            if (fieldsPresent == 0)
                return DatabaseFeaturesSummary.NoFeaturesPresent;
            else if (fieldsPresent < fieldCount)
                return DatabaseFeaturesSummary.SomeFeaturesPresent;
            else
                return DatabaseFeaturesSummary.AllFeaturesPresent;
        }
    }

    /// <summary>
    /// Counts all 38 zero-length flags. Here fieldsPresent counts the flags that are true, and the
    /// outcome names read the other way round: none true gives AllFieldsNeedFixing, all true gives
    /// NoFieldsNeedFixing.
    /// </summary>
    public DatabaseAllowZeroLengthSummary DatabaseAllowZeroLengthSummary {
        get {
            var fieldCount = 0;
            var fieldsPresent = 0;

            // Every block is unconditional, so fieldCount always ends at 38 and only fieldsPresent
            // varies.
            fieldCount++;
            if (AllowZeroLength_Dance_Name)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_Choreographer)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_SongTitle)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_Artist)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_VideoFile)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_StandardizedCueSheet)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_Comments)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_Rhythm)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_PhaseNumeric)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_PlusCount)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_UnphasedCount)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_PlusFigure)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_NotableFigure)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_MusicFileName)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_CueCardFileName)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_VoiceCuesFileName)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_VoiceIntrosFile)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_CueSheetFileName)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_PlaySpeed)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_Category)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Dance_BookmarkName)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Rhythm_Name)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Rhythm_Abbreviation)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Rhythm_BeatsPerMinute)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_Name)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_Address)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_ContactName)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_Phone)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_Notes)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_AddressContinued)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_HallName)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_ContactPhone)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Venue_ContactEmail)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_Category_Name)
                fieldsPresent++;
            // The BugReports flags are counted even when HasTable_BugReports is false. A false
            // flag here still prevents NoFieldsNeedFixing when that table flag is off.
            fieldCount++;
            if (AllowZeroLength_BugReports_Guid)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_BugReports_ShortDescription)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_RemoteCodes_TransmitterName)
                fieldsPresent++;
            fieldCount++;
            if (AllowZeroLength_RemoteCodes_Code)
                fieldsPresent++;

            // Example: 37 of 38 flags true gives SomeFieldsNeedFixing. A newly constructed
            // instance, whose flags default to false, reads AllFieldsNeedFixing, while the same
            // instance after Reset reads NoFieldsNeedFixing.
            if (fieldsPresent == 0)
                return DatabaseAllowZeroLengthSummary.AllFieldsNeedFixing;
            else if (fieldsPresent < fieldCount)
                return DatabaseAllowZeroLengthSummary.SomeFieldsNeedFixing;
            else
                return DatabaseAllowZeroLengthSummary.NoFieldsNeedFixing;
        }
    }

    /// <summary>
    /// Counts how many recorded lengths reach their DatabaseFieldLimits counterpart. Twenty-four
    /// lengths are always compared and seven more only when their presence flag is true, so
    /// fieldCount runs from 24 to 31 and is never zero. Unlike the other two summaries, this one
    /// has only two outcomes.
    /// </summary>
    public DatabaseFieldSizesSummary DatabaseFieldSizesSummary {
        get {
            var fieldCount = 0;
            var fieldsOnDefaultSize = 0;

            // Each test uses >=, so a recorded length above the limit also counts as up to date.
            // Only a smaller value, zero included, counts against.
            fieldCount++;
            if (MaxLength_Dance_Name >= DatabaseFieldLimits.MaxLength_Dance_Name)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_Choreographer >= DatabaseFieldLimits.MaxLength_Dance_Choreographer)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_Comments >= DatabaseFieldLimits.MaxLength_Dance_Comments)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_PhaseNumeric >= DatabaseFieldLimits.MaxLength_Dance_PhaseNumeric)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_PlusFigure >= DatabaseFieldLimits.MaxLength_Dance_PlusFigure)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_NotableFigure >= DatabaseFieldLimits.MaxLength_Dance_NotableFigure)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_MusicFileName >= DatabaseFieldLimits.MaxLength_Dance_MusicFileName)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_CueCardFileName >= DatabaseFieldLimits.MaxLength_Dance_CueCardFileName)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_VoiceCuesFileName >= DatabaseFieldLimits.MaxLength_Dance_VoiceCuesFileName)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_CueSheetFileName >= DatabaseFieldLimits.MaxLength_Dance_CueSheetFileName)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_PlaySpeed >= DatabaseFieldLimits.MaxLength_Dance_PlaySpeed)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Dance_BookmarkName >= DatabaseFieldLimits.MaxLength_Dance_BookmarkName)
                fieldsOnDefaultSize++;
            // Flag-gated block. While the flag is false, the length is neither counted nor
            // compared, so a zero or small value stored for it cannot make the result
            // FieldSizesNeedUpdating.
            if (DanceHasField_Artist) {
                fieldCount++;
                if (MaxLength_Dance_Artist >= DatabaseFieldLimits.MaxLength_Dance_Artist)
                    fieldsOnDefaultSize++;
            }
            if (DanceHasField_SongTitle) {
                fieldCount++;
                if (MaxLength_Dance_SongTitle >= DatabaseFieldLimits.MaxLength_Dance_SongTitle)
                    fieldsOnDefaultSize++;
            }
            if (DanceHasField_VideoFile) {
                fieldCount++;
                if (MaxLength_Dance_VideoFile >= DatabaseFieldLimits.MaxLength_Dance_VideoFile)
                    fieldsOnDefaultSize++;
            }
            if (DanceHasField_StandardizedCueSheet) {
                fieldCount++;
                if (MaxLength_Dance_StandardizedCueSheet >= DatabaseFieldLimits.MaxLength_Dance_StandardizedCueSheet)
                    fieldsOnDefaultSize++;
            }
            // Gated only by DanceHasField_VoiceIntrosFile, without the EnableIncompleteFeatures
            // check that the features summary applies to the same flag.
            if (DanceHasField_VoiceIntrosFile) {
                fieldCount++;
                if (MaxLength_Dance_VoiceIntrosFile >= DatabaseFieldLimits.MaxLength_Dance_VoiceIntrosFile)
                    fieldsOnDefaultSize++;
            }
            // Rhythm name and abbreviation are compared regardless of any flag.
            fieldCount++;
            if (MaxLength_Rhythm_Name >= DatabaseFieldLimits.MaxLength_Rhythm_Name)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Rhythm_Abbreviation >= DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation)
                fieldsOnDefaultSize++;
            // This check is included only while RhythmHasField_BeatsPerMinute is true.
            if (RhythmHasField_BeatsPerMinute) {
                fieldCount++;
                if (MaxLength_Rhythm_BeatsPerMinute >= DatabaseFieldLimits.MaxLength_Rhythm_BeatsPerMinute)
                    fieldsOnDefaultSize++;
            }
            // Seven Venue lengths are compared unconditionally, starting here. AddressContinued is
            // not compared at all.
            fieldCount++;
            if (MaxLength_Venue_Name >= DatabaseFieldLimits.MaxLength_Venue_Name)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Venue_HallName >= DatabaseFieldLimits.MaxLength_Venue_HallName)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Venue_Phone >= DatabaseFieldLimits.MaxLength_Venue_Phone)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Venue_Address >= DatabaseFieldLimits.MaxLength_Venue_Address)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Venue_ContactName >= DatabaseFieldLimits.MaxLength_Venue_ContactName)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Venue_ContactPhone >= DatabaseFieldLimits.MaxLength_Venue_ContactPhone)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_Venue_Notes >= DatabaseFieldLimits.MaxLength_Venue_Notes)
                fieldsOnDefaultSize++;
            // ContactEmail joins the comparison only while VenueHasField_ContactEmail is true.
            if (VenueHasField_ContactEmail) {
                fieldCount++;
                if (MaxLength_Venue_ContactEmail >= DatabaseFieldLimits.MaxLength_Venue_ContactEmail)
                    fieldsOnDefaultSize++;
            }
            // Category and RemoteCodes lengths complete the unconditional set of 24.
            fieldCount++;
            if (MaxLength_Category_Name >= DatabaseFieldLimits.MaxLength_Category_Name)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_RemoteCodes_TransmitterName >= DatabaseFieldLimits.MaxLength_RemoteCodes_TransmitterName)
                fieldsOnDefaultSize++;
            fieldCount++;
            if (MaxLength_RemoteCodes_Code >= DatabaseFieldLimits.MaxLength_RemoteCodes_Code)
                fieldsOnDefaultSize++;

            // Every compared length must reach its limit. Example: with the 24 unconditional
            // lengths at their limits and DanceHasField_Artist true, a MaxLength_Dance_Artist one
            // below its limit gives 24 of 25 and FieldSizesNeedUpdating. With that flag false, the
            // same values give 24 of 24 and FieldSizesAreUpToDate.
            if (fieldsOnDefaultSize == fieldCount)
                return DatabaseFieldSizesSummary.FieldSizesAreUpToDate;
            else
                return DatabaseFieldSizesSummary.FieldSizesNeedUpdating;
        }
    }
}
