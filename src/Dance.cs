/*
 * Holds one dance record and converts it both ways between the text columns of a Dances table row
 * and typed properties that raise change notifications. The record constructor first runs the
 * parameterless one, which creates every list and calls Clear to fill the fixed-size rhythm,
 * category and figure slots, and only then overwrites them from the columns. ToRecordData writes
 * the same columns back, turning percent volumes, play speed, delays and bookmark times into the
 * record's units. Copy, Update and GetDifferences let an editor work on a copy, copy it back, and
 * list what changed. Folders are read from App.AppContext on each access, so file paths follow its
 * current settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    // The dance record: one row of the Dances table, and what DanceWizard edits, plays and prints of it.
    public class Dance : INotifyPropertyChanged, IDestructuringPolicy
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name. Callers also pass the names of derived
        /// properties, because nothing else tells bindings that a computed getter such as Phase,
        /// DisplayName or MusicFileName now returns a new value.
        /// </summary>
        protected void Notify(string propertyName)
        {
            // With no subscriber the event is null, and the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged implementation

        /// <summary>
        /// Reads App.AppContext anew on each access, so the rhythm, category and folder lookups
        /// below use the application's current context rather than one captured when the dance was
        /// built.
        /// </summary>
        private AppContext AppContext
        {
            get { return App.AppContext; }
        }

        /// <summary>
        /// Backing fields of the notifying properties. Set them only through the properties, or
        /// bindings and the derived texts will not hear of the change.
        /// </summary>
        private int __Id;
        private string __Name;
        private string __Choreographer;
        private string __Comments;
        private string __Artist;
        private string __SongTitle;
        private int __PhaseNumeric;
        private int __SubPhase;
        private int __PlusCount;
        private int __UnphasedCount;
        private bool __IsActive;
        private bool __NeedsFixing;
        private bool __IsClassic;
        private bool __IsPreferred;
        private bool __IsHallOfFame;
        private bool __IsGoldenClassic;
        private bool __AlwaysUnmuteVoiceCues;
        private decimal? __StarsRating;
        private DateTime __ReleaseDate;
        private DateTime __DateAdded;
        private DateTime __LastModified;
        private int __PlaylistReferenceCount;
        private bool __HasCueTiming;
        private TimeSpan __MusicDuration;
        private int __MusicStartTimeInMilliseconds;
        private int __MusicVolume;
        private int __VoiceCuesVolume;
        private int __PlaySpeed;
        private VoiceCuesLocation __VoiceCuesLocation;
        private int __VoiceCuesDelayInMilliseconds;
        private TimeSpan __CueHighlightOffset;

        #region ID

        public static int ImportDanceId
        {
            get { return -2; }
        }

        /// <summary>
        /// The Id that Clear gives every new dance. A dance made with the parameterless
        /// constructor, or read from a record without an ID column, keeps it until an Id is
        /// assigned.
        /// </summary>
        public static int NewDanceId
        {
            get { return -1; }
        }

        #endregion // ID

        #region Phase Rules

        // Phase names by PhaseNumeric (0: no phase)
        public static readonly string[] PhaseNumericToName = { "", "I", "II", "III", "IV", "V", "VI" };

        // Sub-phase designators: SubPhase n is shown by designator n - 1 after the phase name (0: none)
        public static readonly string SubPhaseDesignators = "abc";

        //==  TryParsePhase  ========================================================
        /// <summary>
        /// Parse a phase text as PhaseInfoToTextConverter writes it: a phase name (or number),
        /// an optional sub-phase designator, then "+flow" and "+flow+blends" (e.g. "IV", "IVa+2", "V+0+1").
        /// A part that is not given comes back as -1 (flow, blends) or 0 (phase, sub-phase).
        /// </summary>
        /// <param name="context"> What the text belongs to, for the log </param>
        //===========================================================================
        public static bool TryParsePhase(object context, string text, out int phaseNumber, out int subPhase, out int flow, out int blends)
        {
            // The out values are first set to their "not given" results, so a failed parse leaves
            // phase 0, sub-phase 0, and flow and blends at -1. The parsed parts are held in locals
            // and copied out only once the whole text has been accepted.
            phaseNumber = 0;
            subPhase = 0;
            flow = -1;
            blends = -1;

            if (text == null)
            {
                return false;
            }

            // Splits at every '+': the first part is the phase with its sub-phase letter, the
            // second the flow count, the third the blends count. For "IVa+2" the parts are "IVa"
            // and "2". Text with three or more '+' signs gives four or more parts and is rejected
            // below.
            string[] parts = text.Trim().Split('+');
            string phaseText = parts[0].Trim();
            int parsedSubPhase = 0;
            if (phaseText.Length > 0)
            {
                // Only the last character of the phase part is checked, ignoring case: in "IVa"
                // the 'a' is designator 0, which gives sub-phase 1 and phase text "IV". No phase
                // name ends in a, b or c, so a bare name is never cut short. A phase part that is
                // only a designator, such as "b", leaves an empty phase text, which matches phase
                // 0.
                int designator = SubPhaseDesignators.IndexOf(char.ToLowerInvariant(phaseText[phaseText.Length - 1]));
                if (designator >= 0)
                {
                    parsedSubPhase = designator + 1;
                    phaseText = phaseText.Substring(0, phaseText.Length - 1).Trim();
                }
            }

            // Phase names match ignoring case, so "iv" gives 4, and the empty text matches entry
            // 0, so "" and "+2" parse as no phase. When no name matches, a plain number below the
            // array length is accepted, so "4" gives 4. "7", "-1" (NumberStyles.None allows no
            // sign) and "IX" all leave parsedPhase at -1.
            int parsedPhase = Array.FindIndex(PhaseNumericToName, name => string.Equals(name, phaseText, StringComparison.OrdinalIgnoreCase));
            if (parsedPhase < 0 && int.TryParse(phaseText, NumberStyles.None, CultureInfo.InvariantCulture, out int number) && number < PhaseNumericToName.Length)
            {
                parsedPhase = number;
            }

            int parsedFlow = -1;
            int parsedBlends = -1;
            // A valid text needs a known phase and at most three parts. Each flow or blends part
            // must then be a plain unsigned integer, so "IV+" (empty flow) and "IV+x" fail.
            // Example: "V+0+1" gives phase 5, sub-phase 0, flow 0 and blends 1.
            bool valid = parsedPhase >= 0 && parts.Length <= 3;
            if (valid && parts.Length > 1)
            {
                valid = int.TryParse(parts[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out parsedFlow);
            }
            if (valid && parts.Length > 2)
            {
                valid = int.TryParse(parts[2].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out parsedBlends);
            }

            if (!valid)
            {
                // The context names what the text belongs to (the record constructor passes the
                // dance name), so the debug entry points to the record with the unreadable phase.
                Log.Debug("Dance: TryParsePhase {Context}: '{Text}' is not a phase", context, text);
                return false;
            }

            phaseNumber = parsedPhase;
            subPhase = parsedSubPhase;
            flow = parsedFlow;
            blends = parsedBlends;
            return true;
        } //============================================== TryParsePhase ===

        //==  IsReleaseDateValid  ===================================================
        /// <summary> A release date is valid when it is not set (0001-01-01) or lies between 1900 and now </summary>
        //===========================================================================
        public static bool IsReleaseDateValid(DateTime date)
        {
            // Ticks 0 is DateTime.MinValue, the value Clear and the record constructor use for an
            // unknown date, so an unset date counts as valid.
            if (date.Ticks == 0)
            {
                return true;
            }
            // Compares against the local clock, so any later moment, including later today, is
            // invalid. The 1900 lower bound matches ToRecordData, which leaves out release dates
            // before 1900.
            return date.Year >= 1900 && date <= DateTime.Now;
        } //========================================= IsReleaseDateValid ===

        #endregion // Phase Rules

        #region Class Methods

        //==  Dance  ================================================================
        /// <summary> A new, empty dance </summary>
        //===========================================================================
        public Dance()
        {
            // The lists must exist before Clear runs, because Clear empties and refills them
            // rather than creating them.
            RhythmList = new List<Rhythm>(3);
            CategoryList = new List<Category>(4);
            PlusFiguresList = new List<string>(2);
            NotableFiguresList = new List<string>(4);
            MusicFileList = new ObservableCollection<LocalFile>();
            CueCardFileList = new ObservableCollection<LocalFile>();
            CueSheetFileList = new ObservableCollection<LocalFile>();
            StandardizedCueSheetFileList = new ObservableCollection<LocalFile>();
            VoiceCuesFileList = new ObservableCollection<LocalFile>();
            VoiceIntrosFileList = new ObservableCollection<LocalFile>();
            VideoFileList = new ObservableCollection<LocalFile>();
            BookmarkList = new BookmarkCollection();
            FixesNeededList = new ObservableCollection<FixNeeded>();
            // Clear sets every field to its new-dance value and gives the fixed-size lists their
            // slots: three rhythms, four categories, two plus figures and four notable figures.
            // The record constructor and ToRecordData index these slots by position.
            Clear();
        } //====================================================== Dance ===

        //==  Dance  ================================================================
        /// <summary>
        /// The dance of a Dances table record: column name to the column's value as text
        /// (DanceMasterV3Database.PopulateDanceSelectionList; null columns are left out).
        /// Reads the columns back the way SetDanceRecordSqlParameters writes them.
        /// </summary>
        //===========================================================================
        public Dance(Dictionary<string, string> recordData) : this()
        {
            // Copies the record with a case-insensitive comparer, so "id" and "ID" find the same
            // column. A record with two keys that differ only in case makes this copy throw
            // ArgumentException.
            var record = new Dictionary<string, string>(recordData, StringComparer.OrdinalIgnoreCase);
            string Text(string column)
            {
                // A missing column or a null value reads as "", so every helper below gets text,
                // and a record with few columns still loads with empty values.
                return record.TryGetValue(column, out string value) && value != null ? value : "";
            }
            int Number(string column)
            {
                // TryParse leaves 0 on failure, so a missing or non-numeric column reads as 0.
                // NumberStyles.Integer allows surrounding white space and a leading sign.
                int.TryParse(Text(column).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int number);
                return number;
            }
            bool Flag(string column)
            {
                // bool.TryParse accepts "True" and "False" in any letter case and gives false for
                // anything else, including an empty column.
                bool.TryParse(Text(column).Trim(), out bool flag);
                return flag;
            }
            DateTime Date(string column)
            {
                // Dates are parsed with the invariant culture, matching the invariant ToString in
                // ToRecordData. Text that does not parse gives DateTime.MinValue, the unknown
                // date.
                if (!DateTime.TryParse(Text(column), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                {
                    date = DateTime.MinValue;
                }
                return date;
            }

            // Without an ID column the Id stays NewDanceId, as set by Clear.
            if (record.ContainsKey("ID"))
            {
                Id = Number("ID");
            }
            // Name is set before the rhythms are looked up, so the warning FindRhythm logs for an
            // unknown abbreviation names this dance.
            Name = Text("Name");
            Choreographer = Text("Choreographer");
            Comments = Text("Comments");
            Artist = Text("Artist");
            SongTitle = Text("SongTitle");

            // Assigning by index works only because Clear has already made three, four, two and
            // four slots. An unknown or blank abbreviation gives AppContext.EmptyRhythm, and a
            // category name not yet known is added to the application's list.
            RhythmList[0] = FindRhythm(Text("Rhythm"));
            RhythmList[1] = FindRhythm(Text("Rhythm2"));
            RhythmList[2] = FindRhythm(Text("Rhythm3"));
            CategoryList[0] = FindCategory(Text("Category"));
            CategoryList[1] = FindCategory(Text("Category2"));
            CategoryList[2] = FindCategory(Text("Category3"));
            CategoryList[3] = FindCategory(Text("Category4"));
            PlusFiguresList[0] = Text("Plus1");
            PlusFiguresList[1] = Text("Plus2");
            NotableFiguresList[0] = Text("SigFig1");
            NotableFiguresList[1] = Text("SigFig2");
            NotableFiguresList[2] = Text("SigFig3");
            NotableFiguresList[3] = Text("SigFig4");

            // The Phase column normally holds a plain number, as PhaseNumericAsText writes it.
            // Other text, such as "IV" or "IVa+2", goes through TryParsePhase, and only its phase
            // number is kept here. A failed parse leaves phase 0.
            string phaseText = Text("Phase").Trim();
            if (!int.TryParse(phaseText, NumberStyles.None, CultureInfo.InvariantCulture, out int phase))
            {
                TryParsePhase(Name, phaseText, out phase, out _, out _, out _);
            }
            // A phase at or above the name count (7 or more) falls back to 0 so the Phase getter
            // can index PhaseNumericToName. The sub-phase is kept within 0 to 3 for the same
            // reason with SubPhaseDesignators.
            PhaseNumeric = phase < PhaseNumericToName.Length ? phase : 0;
            int subPhase = Number("SubPhase");
            SubPhase = subPhase >= 0 && subPhase <= SubPhaseDesignators.Length ? subPhase : 0;
            // A negative count becomes 0.
            PlusCount = Math.Max(0, Number("Plus"));
            UnphasedCount = Math.Max(0, Number("Unphased"));

            IsActive = Flag("Active");
            NeedsFixing = Flag("NeedsRevision");
            IsClassic = Flag("Classic");
            IsPreferred = Flag("Preferred");
            IsHallOfFame = Flag("HallOfFame");
            IsGoldenClassic = Flag("GoldenClassic");
            AlwaysUnmuteVoiceCues = Flag("AlwaysUnmuteVoiceCues");
            // Only a rating that parses is stored, so an empty or unreadable column leaves
            // StarsRating null (not rated), as Clear set it.
            if (decimal.TryParse(Text("StarsRating"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal starsRating))
            {
                StarsRating = starsRating;
            }
            ReleaseDate = Date("ReleaseDate");
            DateAdded = Date("DateAdded");
            LastModified = Date("LastModified");

            // Each file column becomes a one-element list paired with its folder from AppContext.
            // An empty column leaves the list empty, so the matching file name property reads "".
            if (Text("DanceSoundFile") != "")
            {
                MusicFileList.Add(new LocalFile(MusicDirectoryPath, Text("DanceSoundFile")));
            }
            if (Text("CueCardFile") != "")
            {
                CueCardFileList.Add(new LocalFile(CueCardDirectoryPath, Text("CueCardFile")));
            }
            if (Text("FullCuesPath") != "")
            {
                CueSheetFileList.Add(new LocalFile(CueSheetDirectoryPath, Text("FullCuesPath")));
            }
            if (Text("StandardizedCueSheet") != "")
            {
                StandardizedCueSheetFileList.Add(new LocalFile(CueSheetDirectoryPath, Text("StandardizedCueSheet")));
            }
            if (Text("QFileName") != "")
            {
                VoiceCuesFileList.Add(new LocalFile(VoiceCuesDirectoryPath, Text("QFileName")));
            }
            if (Text("VoiceIntrosFile") != "")
            {
                VoiceIntrosFileList.Add(new LocalFile(VoiceIntrosDirectoryPath, Text("VoiceIntrosFile")));
            }
            // Video files are newline delimited: a name (of a file in the video folder) or a full path
            foreach (string videoFile in Text("VideoFile").Split('\n'))
            {
                // Trim also removes a '\r' left by "\r\n" line ends, and blank lines are skipped.
                if (videoFile.Trim() != "")
                {
                    VideoFileList.Add(new LocalFile(AppContext.VideoDirectoryPath, videoFile.Trim()));
                }
            }
            // HasCueTiming is not a column. It is set by checking the disk for the cue card's .csv
            // file beside it, so it reflects the file system at load time.
            if (CueCardFileName != "")
            {
                HasCueTiming = File.Exists(Path.Combine(CueTimingDirectoryPath, CueTimingFileName));
            }

            // Volumes as Dance Master keeps them: 0 is full volume, each step 4% less;
            // voice cues in a channel of the music file have a balance of (music - voice cues volume) / 20
            int location = Number("QState");
            // A QState number outside the enum falls back to NotRecorded.
            VoiceCuesLocation = Enum.IsDefined(typeof(VoiceCuesLocation), location) ? (VoiceCuesLocation)location : VoiceCuesLocation.NotRecorded;
            // Example: Volume 5 gives 100 - 20 = 80 percent. Values above 25 clamp to 0 percent,
            // and negative ones to 100.
            MusicVolume = Math.Clamp(100 - 4 * Number("Volume"), 0, 100);
            // Only the two in-channel locations and the separate file carry a voice cues volume.
            // For any other location VoiceCuesVolume keeps the 100 that Clear set.
            switch (VoiceCuesLocation)
            {
                case VoiceCuesLocation.InLeftChannel:
                case VoiceCuesLocation.InRightChannel:
                    // Example: music at 80 percent with Balance 1 gives 80 - 20 = 60 percent for
                    // the voice cues.
                    VoiceCuesVolume = Math.Clamp(MusicVolume - 20 * Number("Balance"), 0, 100);
                    break;
                case VoiceCuesLocation.InSeparateFile:
                    // Example: QVolume 3 gives 100 - 12 = 88 percent.
                    VoiceCuesVolume = Math.Clamp(100 - 4 * Number("QVolume"), 0, 100);
                    break;
            }

            // A missing, unreadable, zero or negative factor keeps Clear's 450. Otherwise the
            // factor scales 450: 1.02 gives 459, and 0.98 gives 441.
            if (double.TryParse(Text("SpeedAdj"), NumberStyles.Float, CultureInfo.InvariantCulture, out double speedAdjustment) && speedAdjustment > 0)
            {
                PlaySpeed = (int)Math.Round(speedAdjustment * 450);
            }
            // QOffset counts tenths of a second, so 3 gives 300 ms.
            VoiceCuesDelayInMilliseconds = Number("QOffset") * 100;
            // The scroll offset and music duration columns are in milliseconds, and the
            // MusicDuration setter keeps whole milliseconds.
            CueHighlightOffset = TimeSpan.FromMilliseconds(Number("ScrollOffset"));
            MusicDuration = TimeSpan.FromMilliseconds(Number("MusicDuration"));
            MusicStartTimeInMilliseconds = Number("MusicStartOffset");

            // Bookmarks 1-9: time in tenths of a second and name
            for (int i = 1; i < 10; i++)
            {
                // Bookmark times are in tenths of a second: 125 gives 12.5 s. A slot is loaded
                // when it has a time or a non-blank name, so a named bookmark at 0 s is kept and
                // an empty slot is skipped.
                int tenths = Number("Bookmark" + i.ToString(CultureInfo.InvariantCulture));
                string name = Text("BM" + i.ToString(CultureInfo.InvariantCulture) + "Name");
                if (tenths != 0 || !string.IsNullOrWhiteSpace(name))
                {
                    BookmarkList.Add(new Bookmark(i, name, TimeSpan.FromMilliseconds(tenths * 100), null));
                }
            }
        } //====================================================== Dance ===

        //==  ToRecordData  =========================================================
        /// <summary>
        /// The dance as a Dances table record, in the column names and text forms that
        /// Dance(recordData) reads (columns that would be null are left out)
        /// </summary>
        //===========================================================================
        public Dictionary<string, string> ToRecordData()
        {
            // Every number is written with the invariant culture, so the record constructor, which
            // also parses with the invariant culture, reads it back.
            CultureInfo invariant = CultureInfo.InvariantCulture;
            var recordData = new Dictionary<string, string>();

            // Dance Master volumes, as DanceMasterV3Database.ComputeDMVolumeValues
            int volume = (100 - MusicVolume) / 4;
            // The volume divisions truncate, so a percent between steps loses its remainder. Music
            // at 92 percent writes Volume 2, which reads back as 92, but 90 also writes 2 and
            // reads back as 92.
            int qVolume = 0;
            int balance = 0;
            switch (VoiceCuesLocation)
            {
                case VoiceCuesLocation.InLeftChannel:
                case VoiceCuesLocation.InRightChannel:
                    // Balance is the gap between music and voice cues volume in 20-percent steps,
                    // so 80 and 60 give 1. Only the active location gets a value; the other column
                    // stays 0.
                    balance = (MusicVolume - VoiceCuesVolume) / 20;
                    break;
                case VoiceCuesLocation.InSeparateFile:
                    qVolume = (100 - VoiceCuesVolume) / 4;
                    break;
            }

            // A dance not yet saved writes its Id as "-1", the NewDanceId.
            recordData.Add("ID", Id.ToString(invariant));
            recordData.Add("Name", Name);
            recordData.Add("Choreographer", Choreographer);
            recordData.Add("Comments", Comments);
            // Every slot is written by position, so all three rhythm columns and, below, all four
            // category columns are present even when a slot holds the empty entry.
            recordData.Add("Rhythm", RhythmList[0].Abbreviation);
            recordData.Add("Rhythm2", RhythmList[1].Abbreviation);
            recordData.Add("Rhythm3", RhythmList[2].Abbreviation);
            // Only the phase number goes into Phase. The sub-phase, plus count and unphased count
            // have their own columns (SubPhase, Plus, Unphased), so text such as "IVa+2" is never
            // written here.
            recordData.Add("Phase", PhaseNumericAsText);
            recordData.Add("Plus", PlusCount.ToString(invariant));
            recordData.Add("Unphased", UnphasedCount.ToString(invariant));
            recordData.Add("Plus1", PlusFiguresList[0]);
            recordData.Add("Plus2", PlusFiguresList[1]);
            recordData.Add("SigFig1", NotableFiguresList[0]);
            recordData.Add("SigFig2", NotableFiguresList[1]);
            recordData.Add("SigFig3", NotableFiguresList[2]);
            recordData.Add("SigFig4", NotableFiguresList[3]);
            recordData.Add("Volume", volume.ToString(invariant));
            recordData.Add("QVolume", qVolume.ToString(invariant));
            recordData.Add("Balance", balance.ToString(invariant));
            recordData.Add("Active", IsActive ? "True" : "False");
            recordData.Add("NeedsRevision", NeedsFixing ? "True" : "False");
            recordData.Add("Classic", IsClassic ? "True" : "False");
            recordData.Add("Preferred", IsPreferred ? "True" : "False");
            // Only the first file of each kind is written, so any further files in a list are not
            // kept in the record.
            recordData.Add("DanceSoundFile", MusicFileName);
            recordData.Add("CueCardFile", CueCardFileName);
            recordData.Add("QFileName", VoiceCuesFileName);
            recordData.Add("FullCuesPath", CueSheetFileName);
            // The Speed column is always the fixed text "45"; the dance's own play speed is
            // carried only by SpeedAdj.
            recordData.Add("Speed", "45");
            // The factor is the play speed divided by 450, written as a float: 459 writes 1.02,
            // which the record constructor multiplies by 450 and rounds back to 459.
            recordData.Add("SpeedAdj", ((float)(PlaySpeed / 450.0)).ToString(invariant));
            // Truncates to tenths, so 250 ms writes 2, which reads back as 200 ms.
            recordData.Add("QOffset", (VoiceCuesDelayInMilliseconds / 100).ToString(invariant));
            recordData.Add("QState", ((int)VoiceCuesLocation).ToString(invariant));
            // The cast drops any fraction of a millisecond.
            recordData.Add("ScrollOffset", ((int)CueHighlightOffset.TotalMilliseconds).ToString(invariant));
            recordData.Add("Category", CategoryList[0].Name);
            recordData.Add("Category2", CategoryList[1].Name);
            recordData.Add("Category3", CategoryList[2].Name);
            recordData.Add("Category4", CategoryList[3].Name);
            // All nine bookmark slots are written. An empty slot is written as time 0 with name
            // "", which the record constructor skips when reading.
            for (int i = 1; i < 10; i++)
            {
                Bookmark bookmark = FindBookmark(i);
                // The cast applies to TotalMilliseconds before the division, so this is integer
                // division: 12.34 s gives 12340 / 100 = 123 tenths.
                int tenths = bookmark != null ? (int)bookmark.Timestamp.TotalMilliseconds / 100 : 0;
                recordData.Add("Bookmark" + i.ToString(invariant), tenths.ToString(invariant));
                recordData.Add("BM" + i.ToString(invariant) + "Name", bookmark != null ? bookmark.Name : "");
            }

            recordData.Add("Artist", Artist);
            recordData.Add("SongTitle", SongTitle);
            // Video files are joined with '\n', the delimiter the record constructor splits on.
            string videoFileValue = "";
            foreach (LocalFile videoFile in VideoFileList)
            {
                if (videoFileValue != "")
                {
                    videoFileValue += "\n";
                }
                // A file whose FilePath equals its OptimizedPath is written by name only; any
                // other is written as the text the LocalFile converts to. On reading, the
                // constructor pairs every line with the video folder.
                videoFileValue += videoFile.FilePath == videoFile.OptimizedPath ? videoFile.FileName : (string)videoFile;
            }
            recordData.Add("VideoFile", videoFileValue);
            recordData.Add("HallOfFame", IsHallOfFame ? "True" : "False");
            recordData.Add("GoldenClassic", IsGoldenClassic ? "True" : "False");
            // The year bound matches IsReleaseDateValid, so an unset date (year 1) writes no
            // column and reads back as DateTime.MinValue.
            if (ReleaseDate.Year >= 1900)
            {
                recordData.Add("ReleaseDate", ReleaseDate.ToString(invariant));
            }
            // An unset date is left out rather than written, and a missing column reads back as
            // MinValue.
            if (DateAdded != DateTime.MinValue)
            {
                recordData.Add("DateAdded", DateAdded.ToString(invariant));
            }
            if (LastModified != DateTime.MinValue)
            {
                recordData.Add("LastModified", LastModified.ToString(invariant));
            }
            recordData.Add("SubPhase", SubPhase.ToString(invariant));
            recordData.Add("StandardizedCueSheet", StandardizedCueSheetFileName);
            recordData.Add("MusicDuration", ((int)MusicDuration.TotalMilliseconds).ToString(invariant));
            recordData.Add("VoiceIntrosFile", VoiceIntrosFileName);
            // An unrated dance writes no StarsRating column, which reads back as null.
            if (StarsRating.HasValue)
            {
                recordData.Add("StarsRating", StarsRating.Value.ToString(invariant));
            }
            recordData.Add("AlwaysUnmuteVoiceCues", AlwaysUnmuteVoiceCues ? "True" : "False");
            recordData.Add("MusicStartOffset", MusicStartTimeInMilliseconds.ToString(invariant));

            return recordData;
        } //=============================================== ToRecordData ===

        //==  Copy  =================================================================
        /// <summary> A copy of this dance </summary>
        //===========================================================================
        public Dance Copy()
        {
            // The new dance starts cleared and then takes every field, Id included. The result is
            // a separate object with equal values, so an editor can change it without touching
            // this one.
            Dance newDance = new Dance();
            newDance.Update(this);
            return newDance;
        } //======================================================= Copy ===

        //==  Update  ===============================================================
        /// <summary> Copy every field of the other dance into this dance </summary>
        //===========================================================================
        public void Update(Dance other)
        {
            if (other == this)
            {
                return;     // the lists would be cleared before being copied from themselves
            }
            // Scalar fields go through their setters, so only values that actually differ raise
            // PropertyChanged.
            Id = other.Id;
            Name = other.Name;
            Choreographer = other.Choreographer;
            Comments = other.Comments;
            Artist = other.Artist;
            SongTitle = other.SongTitle;
            // The lists are emptied and refilled in place rather than replaced, because their
            // setters are private and bindings hold these list objects. AddRange adds the same
            // Rhythm, Category and string references the other dance holds.
            RhythmList.Clear();
            RhythmList.AddRange(other.RhythmList);
            CategoryList.Clear();
            CategoryList.AddRange(other.CategoryList);
            PlusFiguresList.Clear();
            PlusFiguresList.AddRange(other.PlusFiguresList);
            NotableFiguresList.Clear();
            NotableFiguresList.AddRange(other.NotableFiguresList);
            PhaseNumeric = other.PhaseNumeric;
            SubPhase = other.SubPhase;
            PlusCount = other.PlusCount;
            UnphasedCount = other.UnphasedCount;
            IsActive = other.IsActive;
            NeedsFixing = other.NeedsFixing;
            IsClassic = other.IsClassic;
            IsPreferred = other.IsPreferred;
            IsHallOfFame = other.IsHallOfFame;
            IsGoldenClassic = other.IsGoldenClassic;
            AlwaysUnmuteVoiceCues = other.AlwaysUnmuteVoiceCues;
            StarsRating = other.StarsRating;
            ReleaseDate = other.ReleaseDate;
            DateAdded = other.DateAdded;
            LastModified = other.LastModified;
            // Both values are copied along with the record fields, although ToRecordData writes
            // neither of them.
            PlaylistReferenceCount = other.PlaylistReferenceCount;
            HasCueTiming = other.HasCueTiming;
            // The file lists are refilled with the other dance's own LocalFile objects. Each
            // refill notifies the file name derived from its list, or VideoFileList for the video
            // list.
            ReplaceFiles(MusicFileList, other.MusicFileList, "MusicFileName");
            ReplaceFiles(CueCardFileList, other.CueCardFileList, "CueCardFileName");
            ReplaceFiles(CueSheetFileList, other.CueSheetFileList, "CueSheetFileName");
            ReplaceFiles(StandardizedCueSheetFileList, other.StandardizedCueSheetFileList, "StandardizedCueSheetFileName");
            ReplaceFiles(VoiceCuesFileList, other.VoiceCuesFileList, "VoiceCuesFileName");
            ReplaceFiles(VoiceIntrosFileList, other.VoiceIntrosFileList, "VoiceIntrosFileName");
            ReplaceFiles(VideoFileList, other.VideoFileList, "VideoFileList");
            MusicDuration = other.MusicDuration;
            MusicStartTimeInMilliseconds = other.MusicStartTimeInMilliseconds;
            MusicVolume = other.MusicVolume;
            VoiceCuesVolume = other.VoiceCuesVolume;
            PlaySpeed = other.PlaySpeed;
            VoiceCuesLocation = other.VoiceCuesLocation;
            VoiceCuesDelayInMilliseconds = other.VoiceCuesDelayInMilliseconds;
            CueHighlightOffset = other.CueHighlightOffset;
            // Each bookmark is added as its Copy rather than as the same object. The fix-needed
            // entries below are shared with the other dance.
            BookmarkList.Clear();
            foreach (Bookmark bookmark in other.BookmarkList)
            {
                BookmarkList.Add(bookmark.Copy());
            }
            FixesNeededList.Clear();
            foreach (FixNeeded fixNeeded in other.FixesNeededList)
            {
                FixesNeededList.Add(fixNeeded);
            }

            // Refilling a list in place raises no PropertyChanged for it, so the lists, and the
            // texts built from them (Rhythm, PlusFigures, NotableFigures), are notified here.
            Notify("RhythmList");
            Notify("Rhythm");
            Notify("CategoryList");
            Notify("PlusFiguresList");
            Notify("PlusFigures");
            Notify("NotableFiguresList");
            Notify("NotableFigures");
            Notify("BookmarkList");
        } //===================================================== Update ===

        /// <summary>
        /// Refills one file list in place and notifies the given name. For single-file kinds that
        /// is the derived file name property; for videos it is VideoFileList.
        /// </summary>
        private void ReplaceFiles(ObservableCollection<LocalFile> files, ObservableCollection<LocalFile> otherFiles, string propertyName)
        {
            files.Clear();
            foreach (LocalFile file in otherFiles)
            {
                files.Add(file);
            }
            Notify(propertyName);
        }

        //==  Clear  ================================================================
        /// <summary> Make this dance a new, empty dance </summary>
        //===========================================================================
        public void Clear()
        {
            // The constructor also runs Clear, so these are the values of every new dance: active,
            // unrated, full volumes, play speed 450, and no files or bookmarks.
            Id = NewDanceId;
            Name = "";
            Choreographer = "";
            Comments = "";
            Artist = "";
            SongTitle = "";
            // The lists are refilled to fixed sizes, never reallocated, so bindings to them stay
            // valid. The counts 3, 4, 2 and 4 are the positions that the record constructor and
            // ToRecordData index.
            RhythmList.Clear();
            RhythmList.AddRange(Enumerable.Repeat(AppContext.EmptyRhythm, 3));
            CategoryList.Clear();
            CategoryList.AddRange(Enumerable.Repeat(AppContext.EmptyCategory, 4));
            PlusFiguresList.Clear();
            PlusFiguresList.AddRange(Enumerable.Repeat("", 2));
            NotableFiguresList.Clear();
            NotableFiguresList.AddRange(Enumerable.Repeat("", 4));
            PhaseNumeric = 0;
            SubPhase = 0;
            PlusCount = 0;
            UnphasedCount = 0;
            IsActive = true;
            NeedsFixing = false;
            IsClassic = false;
            IsPreferred = false;
            IsHallOfFame = false;
            IsGoldenClassic = false;
            AlwaysUnmuteVoiceCues = false;
            StarsRating = null;
            ReleaseDate = DateTime.MinValue;
            DateAdded = DateTime.MinValue;
            LastModified = DateTime.MinValue;
            PlaylistReferenceCount = 0;
            HasCueTiming = false;
            // These file lists are emptied through their Clear methods so each file name property
            // is notified. The video list has no such method, so it is cleared and notified by
            // hand.
            ClearMusicFileList();
            ClearCueCardFileList();
            ClearCueSheetFileList();
            ClearStandardizedCueSheetFileList();
            ClearVoiceCuesFileList();
            ClearVoiceIntrosFileList();
            VideoFileList.Clear();
            Notify("VideoFileList");
            MusicDuration = TimeSpan.Zero;
            MusicStartTimeInMilliseconds = 0;
            MusicVolume = 100;
            VoiceCuesVolume = 100;
            PlaySpeed = 450;
            VoiceCuesLocation = VoiceCuesLocation.NotRecorded;
            VoiceCuesDelayInMilliseconds = 0;
            CueHighlightOffset = TimeSpan.Zero;
            ClearBookmarks();
            FixesNeededList.Clear();

            Notify("RhythmList");
            Notify("Rhythm");
            Notify("CategoryList");
            Notify("PlusFiguresList");
            Notify("PlusFigures");
            Notify("NotableFiguresList");
            Notify("NotableFigures");
        } //====================================================== Clear ===

        //==  GetDifferences  =======================================================
        /// <summary>
        /// The fields in which the other dance differs from this one: Key the field,
        /// Value1 this dance's value, Value2 the other dance's value
        /// </summary>
        //===========================================================================
        public DifferenceList GetDifferences(Dance other)
        {
            // Each difference holds the display key and both values as text.
            var differences = new DifferenceList();
            void Compare(string key, object value1, object value2)
            {
                // object.Equals compares boxed numbers, booleans, dates and time spans by value
                // and treats two nulls as equal, so two unrated dances show no Stars Rating
                // difference.
                if (!Equals(value1, value2))
                {
                    differences.Add(new Difference(key, value1?.ToString(), value2?.ToString()));   // text: the list sorts by it
                }
            }
            // Empty category slots are skipped and the names are joined in slot order, so the same
            // categories in a different order count as a difference.
            string Categories(Dance dance)
            {
                return string.Join(", ", dance.CategoryList.Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name));
            }
            // These file lists are compared by file name only, so the same name in different
            // folders counts as equal. Video files, compared below, use full paths.
            string Files(ObservableCollection<LocalFile> files)
            {
                return string.Join("\n", files.Select(f => f.FileName));
            }

            // Id, DateAdded, LastModified, PlaylistReferenceCount, HasCueTiming and
            // FixesNeededList are not compared. Dances that differ only in those show no
            // differences here or in AreDifferent.
            Compare("Name", Name, other.Name);
            Compare("Choreographer", Choreographer, other.Choreographer);
            Compare("Comments", Comments, other.Comments);
            Compare("Artist", Artist, other.Artist);
            Compare("Song Title", SongTitle, other.SongTitle);
            Compare("Rhythm", Rhythm, other.Rhythm);
            // Phase is compared as its display text, which covers PhaseNumeric, SubPhase,
            // PlusCount and UnphasedCount together.
            Compare("Phase", Phase, other.Phase);
            Compare("Plus Figures", PlusFigures, other.PlusFigures);
            Compare("Notable Figures", NotableFigures, other.NotableFigures);
            Compare("Categories", Categories(this), Categories(other));
            Compare("Active", IsActive, other.IsActive);
            Compare("Needs Fixing", NeedsFixing, other.NeedsFixing);
            Compare("Classic", IsClassic, other.IsClassic);
            Compare("Preferred", IsPreferred, other.IsPreferred);
            Compare("Hall Of Fame", IsHallOfFame, other.IsHallOfFame);
            Compare("Golden Classic", IsGoldenClassic, other.IsGoldenClassic);
            Compare("Stars Rating", StarsRating, other.StarsRating);
            Compare("Release Date", ReleaseDate, other.ReleaseDate);
            Compare("Music File", Files(MusicFileList), Files(other.MusicFileList));
            Compare("Cue Card File", Files(CueCardFileList), Files(other.CueCardFileList));
            Compare("Cue Sheet File", Files(CueSheetFileList), Files(other.CueSheetFileList));
            Compare("Standardized Cue Sheet File", Files(StandardizedCueSheetFileList), Files(other.StandardizedCueSheetFileList));
            Compare("Voice Cues File", Files(VoiceCuesFileList), Files(other.VoiceCuesFileList));
            Compare("Voice Intros File", Files(VoiceIntrosFileList), Files(other.VoiceIntrosFileList));
            Compare("Video Files", string.Join("\n", VideoFileList.Select(f => f.FilePath)), string.Join("\n", other.VideoFileList.Select(f => f.FilePath)));
            Compare("Music Duration", MusicDuration, other.MusicDuration);
            Compare("Music Start Time", TimeSpan.FromMilliseconds(MusicStartTimeInMilliseconds), TimeSpan.FromMilliseconds(other.MusicStartTimeInMilliseconds));
            Compare("Music Volume", MusicVolume, other.MusicVolume);
            Compare("Voice Cues Volume", VoiceCuesVolume, other.VoiceCuesVolume);
            Compare("Play Speed", PlaySpeed, other.PlaySpeed);
            Compare("Voice Cues Location", VoiceCuesLocation.Description(), other.VoiceCuesLocation.Description());
            Compare("Voice Cues Delay", VoiceCuesDelay, other.VoiceCuesDelay);
            Compare("Always Unmute Voice Cues", AlwaysUnmuteVoiceCues, other.AlwaysUnmuteVoiceCues);
            Compare("Cue Highlight Offset", CueHighlightOffset, other.CueHighlightOffset);
            // Bookmarks are compared by the collection's ToString text, so the difference shows
            // both lists as a whole.
            Compare("Bookmarks", BookmarkList.ToString(), other.BookmarkList.ToString());

            return differences;
        } //============================================= GetDifferences ===

        //==  AreDifferent  =========================================================
        /// <summary> Whether the other dance differs from this one in any field GetDifferences compares </summary>
        //===========================================================================
        public bool AreDifferent(Dance other)
        {
            // Builds the full difference list and counts it, so every field is compared even after
            // the first difference.
            return GetDifferences(other).Count > 0;
        } //=============================================== AreDifferent ===

        //==  ComputeEffectiveTime  =================================================
        /// <summary> The time a stretch of music of the given length takes at this dance's play speed </summary>
        //===========================================================================
        public TimeSpan ComputeEffectiveTime(TimeSpan time)
        {
            // A zero or negative speed returns the time unchanged, which also keeps the division
            // below from dividing by zero.
            if (PlaySpeed <= 0)
            {
                return time;
            }
            // Time scales inversely with speed. Three minutes at 468 gives 180 s × 450 / 468 ≈
            // 173.1 s, and at 441 gives about 183.7 s.
            return TimeSpan.FromTicks((long)Math.Round(time.Ticks * 450.0 / PlaySpeed));
        } //======================================= ComputeEffectiveTime ===

        // Implement string representation for Dance objects for logging
        public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
        {
            // Returning false for any other value leaves that value to Serilog's other policies or
            // its default handling.
            if (!(value is Dance dance))
            {
                result = null;
                return false;
            }

            // Only the Id, name, choreographer, rhythm and phase texts and the music file name go
            // into the log, so a logged dance stays one short structure.
            var properties = new List<LogEventProperty>
            {
                new LogEventProperty("Id", propertyValueFactory.CreatePropertyValue(dance.Id, false)),
                new LogEventProperty("Name", propertyValueFactory.CreatePropertyValue(dance.Name, false)),
                new LogEventProperty("Choreographer", propertyValueFactory.CreatePropertyValue(dance.Choreographer, false)),
                new LogEventProperty("Rhythm", propertyValueFactory.CreatePropertyValue(dance.Rhythm, false)),
                new LogEventProperty("Phase", propertyValueFactory.CreatePropertyValue(dance.Phase, false)),
                new LogEventProperty("MusicFileName", propertyValueFactory.CreatePropertyValue(dance.MusicFileName, false))
            };

            result = new StructureValue(properties);
            return true;
        }

        #endregion // Class Methods

        #region Rhythms and Categories

        // Rhythms 1-3 (AppContext.EmptyRhythm when not set)
        public List<Rhythm> RhythmList { get; private set; }

        // Categories 1-4 (AppContext.EmptyCategory when not set)
        public List<Category> CategoryList { get; private set; }

        // The rhythm names, as the lists and printouts show them
        public string Rhythm
        {
            // The names of the set rhythms, joined by '/', skipping any with an empty name; a
            // dance with no rhythms set gives "".
            get { return string.Join("/", RhythmList.Where(r => !string.IsNullOrEmpty(r.Name)).Select(r => r.Name)); }
        }

        private Rhythm FindRhythm(string abbreviation)
        {
            // A blank abbreviation gives EmptyRhythm without a warning. A non-blank one not found
            // in AppContext.RhythmList is logged and also gives EmptyRhythm, so that abbreviation
            // is not written back by ToRecordData.
            if (!string.IsNullOrWhiteSpace(abbreviation))
            {
                foreach (Rhythm rhythm in AppContext.RhythmList)
                {
                    if (string.Equals(rhythm.Abbreviation, abbreviation.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return rhythm;
                    }
                }
                Log.Warning("Dance: '{Dance}' has rhythm {Abbreviation} which is not in the rhythm list", Name, abbreviation);
            }
            return AppContext.EmptyRhythm;
        }

        // The category of that name in the category list (added to it when it is not there yet)
        private Category FindCategory(string name)
        {
            // A blank name gives EmptyCategory and is never added to the category list.
            if (string.IsNullOrWhiteSpace(name))
            {
                return AppContext.EmptyCategory;
            }
            return AppContext.AddCategory(name);
        }

        public bool ContainsRhythm(Rhythm rhythm)
        {
            return RhythmList.Contains(rhythm);
        }

        public bool ContainsCategory(Category category)
        {
            return CategoryList.Contains(category);
        }

        //==  RemoveCategory  =======================================================
        /// <summary> Remove the category from the dance; the categories after it move up </summary>
        //===========================================================================
        public void RemoveCategory(Category category)
        {
            // List.Remove takes out only the first match, and the empty entry appended keeps the
            // four slots. Example: [A, B, C, empty] without B becomes [A, C, empty, empty].
            // Nothing is notified when the category is not present.
            if (CategoryList.Remove(category))
            {
                CategoryList.Add(AppContext.EmptyCategory);
                Notify("CategoryList");
            }
        } //============================================= RemoveCategory ===

        #endregion // Rhythms and Categories

        #region Properties

        /// <summary>
        /// Like every notifying setter below, assigning a value equal to the current one raises
        /// nothing.
        /// </summary>
        public int Id
        {
            get { return __Id; }
            set
            {
                if (__Id != value)
                {
                    __Id = value;
                    Notify("Id");
                }
            }
        }

        /// <summary>
        /// Name and Choreographer also notify DisplayName, which is built from both.
        /// </summary>
        public string Name
        {
            get { return __Name; }
            set
            {
                if (__Name != value)
                {
                    __Name = value;
                    Notify("Name");
                    Notify("DisplayName");
                }
            }
        }

        // The name, with the choreographer when there is one
        public string DisplayName
        {
            get
            {
                // Both parts must be non-empty. With no name but a choreographer, the result is
                // "".
                if (Name != "" && Choreographer != "")
                {
                    return Name + " (" + Choreographer + ")";
                }
                return Name;
            }
        }

        public string Choreographer
        {
            get { return __Choreographer; }
            set
            {
                if (__Choreographer != value)
                {
                    __Choreographer = value;
                    Notify("Choreographer");
                    Notify("DisplayName");
                }
            }
        }

        public string Comments
        {
            get { return __Comments; }
            set
            {
                if (__Comments != value)
                {
                    __Comments = value;
                    Notify("Comments");
                }
            }
        }

        public string Artist
        {
            get { return __Artist; }
            set
            {
                if (__Artist != value)
                {
                    __Artist = value;
                    Notify("Artist");
                }
            }
        }

        public string SongTitle
        {
            get { return __SongTitle; }
            set
            {
                if (__SongTitle != value)
                {
                    __SongTitle = value;
                    Notify("SongTitle");
                }
            }
        }

        // Plus figures 1-2 and notable figures 1-4 ("" when not set)
        public List<string> PlusFiguresList { get; private set; }
        public List<string> NotableFiguresList { get; private set; }

        /// <summary>
        /// Blank or white-space slots are skipped, so two figures A and B give "A, B", and none
        /// gives "".
        /// </summary>
        public string PlusFigures
        {
            get { return string.Join(", ", PlusFiguresList.Where(f => !string.IsNullOrWhiteSpace(f))); }
        }

        public string NotableFigures
        {
            get { return string.Join(", ", NotableFiguresList.Where(f => !string.IsNullOrWhiteSpace(f))); }
        }

        // Phase number (index of PhaseNumericToName)
        public int PhaseNumeric
        {
            // Valid values are 0 to 6. The Phase getter indexes PhaseNumericToName with this
            // value, so any other value makes reading Phase throw.
            get { return __PhaseNumeric; }
            set
            {
                if (__PhaseNumeric != value)
                {
                    __PhaseNumeric = value;
                    Notify("PhaseNumeric");
                    Notify("Phase");
                }
            }
        }

        // The Phase column's text: the phase number, empty for no phase
        public string PhaseNumericAsText
        {
            // Zero writes "", so the Phase column stays empty for an unphased dance; the record
            // constructor reads "" back as 0.
            get { return PhaseNumeric > 0 ? PhaseNumeric.ToString(CultureInfo.InvariantCulture) : ""; }
        }

        /// <summary>
        /// 0 means no sub-phase, and 1 to 3 select a, b or c. A value above 3 makes the Phase
        /// getter throw.
        /// </summary>
        public int SubPhase
        {
            get { return __SubPhase; }
            set
            {
                if (__SubPhase != value)
                {
                    __SubPhase = value;
                    Notify("SubPhase");
                    Notify("Phase");
                }
            }
        }

        /// <summary>
        /// The plus and unphased counts both notify Phase, because both appear in its text.
        /// </summary>
        public int PlusCount
        {
            get { return __PlusCount; }
            set
            {
                if (__PlusCount != value)
                {
                    __PlusCount = value;
                    Notify("PlusCount");
                    Notify("Phase");
                }
            }
        }

        public int UnphasedCount
        {
            get { return __UnphasedCount; }
            set
            {
                if (__UnphasedCount != value)
                {
                    __UnphasedCount = value;
                    Notify("UnphasedCount");
                    Notify("Phase");
                }
            }
        }

        // The phase as the lists and printouts show it, in the form of PhaseInfoToTextConverter (e.g. "IV+2", "V+0+1")
        public string Phase
        {
            get
            {
                // Example: phase 4, sub-phase 1 and plus count 2 give "IVa+2". Once the unphased
                // count is above 0, the plus count is written before it even when it is 0, so
                // TryParsePhase finds each count in its own place.
                string phaseText = PhaseNumericToName[PhaseNumeric];
                if (SubPhase > 0)
                {
                    phaseText += SubPhaseDesignators[SubPhase - 1].ToString();
                }
                if (UnphasedCount > 0)
                {
                    phaseText += "+" + PlusCount.ToString(CultureInfo.InvariantCulture) + "+" + UnphasedCount.ToString(CultureInfo.InvariantCulture);
                }
                else if (PlusCount > 0)
                {
                    phaseText += "+" + PlusCount.ToString(CultureInfo.InvariantCulture);
                }
                return phaseText;
            }
        }

        public bool IsActive
        {
            get { return __IsActive; }
            set
            {
                if (__IsActive != value)
                {
                    __IsActive = value;
                    Notify("IsActive");
                }
            }
        }

        public bool NeedsFixing
        {
            get { return __NeedsFixing; }
            set
            {
                if (__NeedsFixing != value)
                {
                    __NeedsFixing = value;
                    Notify("NeedsFixing");
                }
            }
        }

        public bool IsClassic
        {
            get { return __IsClassic; }
            set
            {
                if (__IsClassic != value)
                {
                    __IsClassic = value;
                    Notify("IsClassic");
                }
            }
        }

        public bool IsPreferred
        {
            get { return __IsPreferred; }
            set
            {
                if (__IsPreferred != value)
                {
                    __IsPreferred = value;
                    Notify("IsPreferred");
                }
            }
        }

        public bool IsHallOfFame
        {
            get { return __IsHallOfFame; }
            set
            {
                if (__IsHallOfFame != value)
                {
                    __IsHallOfFame = value;
                    Notify("IsHallOfFame");
                }
            }
        }

        public bool IsGoldenClassic
        {
            get { return __IsGoldenClassic; }
            set
            {
                if (__IsGoldenClassic != value)
                {
                    __IsGoldenClassic = value;
                    Notify("IsGoldenClassic");
                }
            }
        }

        public bool AlwaysUnmuteVoiceCues
        {
            get { return __AlwaysUnmuteVoiceCues; }
            set
            {
                if (__AlwaysUnmuteVoiceCues != value)
                {
                    __AlwaysUnmuteVoiceCues = value;
                    Notify("AlwaysUnmuteVoiceCues");
                }
            }
        }

        // null when not rated
        public decimal? StarsRating
        {
            get { return __StarsRating; }
            set
            {
                if (__StarsRating != value)
                {
                    __StarsRating = value;
                    Notify("StarsRating");
                }
            }
        }

        // DateTime.MinValue when not known
        public DateTime ReleaseDate
        {
            // The setter accepts any date. IsReleaseDateValid is a separate check, and
            // ToRecordData writes only dates from 1900 on.
            get { return __ReleaseDate; }
            set
            {
                if (__ReleaseDate != value)
                {
                    __ReleaseDate = value;
                    Notify("ReleaseDate");
                }
            }
        }

        public DateTime DateAdded
        {
            get { return __DateAdded; }
            set
            {
                if (__DateAdded != value)
                {
                    __DateAdded = value;
                    Notify("DateAdded");
                }
            }
        }

        public DateTime LastModified
        {
            get { return __LastModified; }
            set
            {
                if (__LastModified != value)
                {
                    __LastModified = value;
                    Notify("LastModified");
                }
            }
        }

        /// <summary>
        /// Neither the record constructor nor ToRecordData reads or writes this count; Clear resets
        /// it to 0 and Update copies it.
        /// </summary>
        public int PlaylistReferenceCount
        {
            get { return __PlaylistReferenceCount; }
            set
            {
                if (__PlaylistReferenceCount != value)
                {
                    __PlaylistReferenceCount = value;
                    Notify("PlaylistReferenceCount");
                }
            }
        }

        /// <summary>
        /// Clear empties the list, and Update refills it with the other dance's own entries.
        /// </summary>
        public ObservableCollection<FixNeeded> FixesNeededList { get; private set; }

        #endregion // Properties

        #region Files

        /// <summary>
        /// Each folder is read from AppContext on every access, so a changed folder setting applies
        /// to any path built afterwards.
        /// </summary>
        public string MusicDirectoryPath
        {
            get { return AppContext.MusicDirectoryPath; }
        }

        public string CueCardDirectoryPath
        {
            get { return AppContext.CueCardDirectoryPath; }
        }

        public string CueSheetDirectoryPath
        {
            get { return AppContext.CueSheetDirectoryPath; }
        }

        public string VoiceCuesDirectoryPath
        {
            get { return AppContext.VoiceCuesDirectoryPath; }
        }

        public string VoiceIntrosDirectoryPath
        {
            get { return AppContext.VoiceIntrosDirectoryPath; }
        }

        // The cue timing file is kept beside the cue card
        public string CueTimingDirectoryPath
        {
            get { return CueCardDirectoryPath; }
        }

        // The cue card's name with the .csv extension ("" when there is no cue card)
        public string CueTimingFileName
        {
            // Example: "dance.rtf" gives "dance.csv", found in the cue card's folder.
            get { return CueCardFileName != "" ? Path.ChangeExtension(CueCardFileName, ".csv") : ""; }
        }

        /// <summary>
        /// Set by the record constructor from a check for the file on disk, and copied by Update;
        /// ToRecordData does not write it.
        /// </summary>
        public bool HasCueTiming
        {
            get { return __HasCueTiming; }
            set
            {
                if (__HasCueTiming != value)
                {
                    __HasCueTiming = value;
                    Notify("HasCueTiming");
                }
            }
        }

        public ObservableCollection<LocalFile> MusicFileList { get; private set; }
        public ObservableCollection<LocalFile> CueCardFileList { get; private set; }
        public ObservableCollection<LocalFile> CueSheetFileList { get; private set; }
        public ObservableCollection<LocalFile> StandardizedCueSheetFileList { get; private set; }
        public ObservableCollection<LocalFile> VoiceCuesFileList { get; private set; }
        public ObservableCollection<LocalFile> VoiceIntrosFileList { get; private set; }
        public ObservableCollection<LocalFile> VideoFileList { get; private set; }

        // The file names the Dances table keeps: the first file of each list ("" when none)
        public string MusicFileName
        {
            // Only the first file of each list is named here and written by ToRecordData, so later
            // files in a list exist only in memory.
            get { return MusicFileList.Count > 0 ? MusicFileList[0].FileName : ""; }
        }

        public string CueCardFileName
        {
            get { return CueCardFileList.Count > 0 ? CueCardFileList[0].FileName : ""; }
        }

        public string CueSheetFileName
        {
            get { return CueSheetFileList.Count > 0 ? CueSheetFileList[0].FileName : ""; }
        }

        public string StandardizedCueSheetFileName
        {
            get { return StandardizedCueSheetFileList.Count > 0 ? StandardizedCueSheetFileList[0].FileName : ""; }
        }

        public string VoiceCuesFileName
        {
            get { return VoiceCuesFileList.Count > 0 ? VoiceCuesFileList[0].FileName : ""; }
        }

        public string VoiceIntrosFileName
        {
            get { return VoiceIntrosFileList.Count > 0 ? VoiceIntrosFileList[0].FileName : ""; }
        }

        public bool HasMusicFileName()
        {
            return MusicFileName != "";
        }

        //==  Music, cue card, cue sheet, voice cues and voice intros files  ======
        /// <summary> Add, remove or clear the files of a kind; the file name of the kind changes with them </summary>
        //===========================================================================
        public void AddMusicFile(LocalFile file)
        {
            // The collections raise their own change events, but each file name is a computed
            // property, so it is notified after every add, remove or clear. It is notified even
            // when Remove found nothing to remove.
            MusicFileList.Add(file);
            Notify("MusicFileName");
        }

        public void RemoveMusicFile(LocalFile file)
        {
            MusicFileList.Remove(file);
            Notify("MusicFileName");
        }

        public void ClearMusicFileList()
        {
            MusicFileList.Clear();
            Notify("MusicFileName");
        }

        public void AddCueCardFile(LocalFile file)
        {
            CueCardFileList.Add(file);
            Notify("CueCardFileName");
        }

        public void RemoveCueCardFile(LocalFile file)
        {
            CueCardFileList.Remove(file);
            Notify("CueCardFileName");
        }

        public void ClearCueCardFileList()
        {
            CueCardFileList.Clear();
            Notify("CueCardFileName");
        }

        public void AddCueSheetFile(LocalFile file)
        {
            CueSheetFileList.Add(file);
            Notify("CueSheetFileName");
        }

        public void RemoveCueSheetFile(LocalFile file)
        {
            CueSheetFileList.Remove(file);
            Notify("CueSheetFileName");
        }

        public void ClearCueSheetFileList()
        {
            CueSheetFileList.Clear();
            Notify("CueSheetFileName");
        }

        public void AddStandardizedCueSheetFile(LocalFile file)
        {
            StandardizedCueSheetFileList.Add(file);
            Notify("StandardizedCueSheetFileName");
        }

        public void RemoveStandardizedCueSheetFile(LocalFile file)
        {
            StandardizedCueSheetFileList.Remove(file);
            Notify("StandardizedCueSheetFileName");
        }

        public void ClearStandardizedCueSheetFileList()
        {
            StandardizedCueSheetFileList.Clear();
            Notify("StandardizedCueSheetFileName");
        }

        public void AddVoiceCuesFile(LocalFile file)
        {
            VoiceCuesFileList.Add(file);
            Notify("VoiceCuesFileName");
        }

        public void RemoveVoiceCuesFile(LocalFile file)
        {
            VoiceCuesFileList.Remove(file);
            Notify("VoiceCuesFileName");
        }

        public void ClearVoiceCuesFileList()
        {
            VoiceCuesFileList.Clear();
            Notify("VoiceCuesFileName");
        }

        public void AddVoiceIntrosFile(LocalFile file)
        {
            VoiceIntrosFileList.Add(file);
            Notify("VoiceIntrosFileName");
        }

        public void RemoveVoiceIntrosFile(LocalFile file)
        {
            VoiceIntrosFileList.Remove(file);
            Notify("VoiceIntrosFileName");
        }

        public void ClearVoiceIntrosFileList()
        {
            VoiceIntrosFileList.Clear();
            Notify("VoiceIntrosFileName");
        } //============================================= Files of a kind ===

        //==  Video files  ==========================================================
        /// <summary> Add, remove, or move a video file by offset places within the list </summary>
        //===========================================================================
        public void AddVideoFile(LocalFile file)
        {
            VideoFileList.Add(file);
            Notify("VideoFileList");
        }

        public void RemoveVideoFile(LocalFile file)
        {
            VideoFileList.Remove(file);
            Notify("VideoFileList");
        }

        public void MoveVideoFile(LocalFile file, int offset)
        {
            // A file not in the list gives index -1 and nothing changes.
            int index = VideoFileList.IndexOf(file);
            if (index >= 0)
            {
                // The target index is kept inside the list. With three files, moving the first by
                // -1 leaves it at 0 and notifies nothing, while moving it by 5 puts it last.
                int newIndex = Math.Clamp(index + offset, 0, VideoFileList.Count - 1);
                if (newIndex != index)
                {
                    VideoFileList.Move(index, newIndex);
                    Notify("VideoFileList");
                }
            }
        } //================================================ Video files ===

        #endregion // Files

        #region Playing

        public TimeSpan MusicDuration
        {
            get { return __MusicDuration; }
            set
            {
                // Math.Round rounds halves to even, so 1234.5 ms becomes 1234 and 1235.5 ms
                // becomes 1236. Rounding before comparing stops sub-millisecond changes from
                // notifying or showing in GetDifferences.
                value = TimeSpan.FromMilliseconds(Math.Round(value.TotalMilliseconds));    // whole milliseconds, as the database keeps it
                if (__MusicDuration != value)
                {
                    __MusicDuration = value;
                    Notify("MusicDuration");
                    Notify("EffectiveMusicDuration");
                }
            }
        }

        // How long the music plays at the dance's play speed
        public TimeSpan EffectiveMusicDuration
        {
            // Recomputed on every read from MusicDuration and PlaySpeed, and both of their setters
            // notify it.
            get { return ComputeEffectiveTime(MusicDuration); }
        }

        public int MusicStartTimeInMilliseconds
        {
            get { return __MusicStartTimeInMilliseconds; }
            set
            {
                if (__MusicStartTimeInMilliseconds != value)
                {
                    __MusicStartTimeInMilliseconds = value;
                    Notify("MusicStartTimeInMilliseconds");
                    Notify("MusicStartTime");
                }
            }
        }

        // 0-100 (percent)
        public int MusicVolume
        {
            // The setter stores any value; only the record constructor clamps to 0–100 when
            // reading.
            get { return __MusicVolume; }
            set
            {
                if (__MusicVolume != value)
                {
                    __MusicVolume = value;
                    Notify("MusicVolume");
                }
            }
        }

        // 0-100 (percent)
        public int VoiceCuesVolume
        {
            get { return __VoiceCuesVolume; }
            set
            {
                if (__VoiceCuesVolume != value)
                {
                    __VoiceCuesVolume = value;
                    Notify("VoiceCuesVolume");
                }
            }
        }

        // Play speed in tenths of record RPM: 450 plays the music at its own speed
        public int PlaySpeed
        {
            // Also notifies EffectiveMusicDuration, which divides by this speed.
            get { return __PlaySpeed; }
            set
            {
                if (__PlaySpeed != value)
                {
                    __PlaySpeed = value;
                    Notify("PlaySpeed");
                    Notify("EffectiveMusicDuration");
                }
            }
        }

        /// <summary>
        /// Decides which record column, QVolume or Balance, carries the voice cues volume in
        /// ToRecordData.
        /// </summary>
        public VoiceCuesLocation VoiceCuesLocation
        {
            get { return __VoiceCuesLocation; }
            set
            {
                if (__VoiceCuesLocation != value)
                {
                    __VoiceCuesLocation = value;
                    Notify("VoiceCuesLocation");
                }
            }
        }

        /// <summary>
        /// Written in tenths of a second, so any part below 100 ms is lost when the record is
        /// saved.
        /// </summary>
        public int VoiceCuesDelayInMilliseconds
        {
            get { return __VoiceCuesDelayInMilliseconds; }
            set
            {
                if (__VoiceCuesDelayInMilliseconds != value)
                {
                    __VoiceCuesDelayInMilliseconds = value;
                    Notify("VoiceCuesDelayInMilliseconds");
                    Notify("VoiceCuesDelay");
                }
            }
        }

        public TimeSpan VoiceCuesDelay
        {
            get { return TimeSpan.FromMilliseconds(VoiceCuesDelayInMilliseconds); }
        }

        /// <summary>
        /// Written as whole milliseconds in the ScrollOffset column.
        /// </summary>
        public TimeSpan CueHighlightOffset
        {
            get { return __CueHighlightOffset; }
            set
            {
                if (__CueHighlightOffset != value)
                {
                    __CueHighlightOffset = value;
                    Notify("CueHighlightOffset");
                }
            }
        }

        #endregion // Playing

        #region Bookmarks

        public BookmarkCollection BookmarkList { get; private set; }

        //==  FindBookmark  =========================================================
        /// <summary> The bookmark with the given number (1-9), null when there is none </summary>
        //===========================================================================
        public Bookmark FindBookmark(int number)
        {
            // A linear search that returns the first bookmark with that number. AddBookmark does
            // not check numbers, so when two bookmarks share one, only the first is found and
            // written by ToRecordData.
            foreach (Bookmark bookmark in BookmarkList)
            {
                if (bookmark.Index == number)
                {
                    return bookmark;
                }
            }
            return null;
        } //=============================================== FindBookmark ===

        public void AddBookmark(Bookmark bookmark)
        {
            // The collection is notified as a property too, so displays bound to BookmarkList
            // refresh.
            BookmarkList.Add(bookmark);
            Notify("BookmarkList");
        }

        public void ClearBookmarks()
        {
            BookmarkList.Clear();
            Notify("BookmarkList");
        }

        #endregion // Bookmarks
    }
}
