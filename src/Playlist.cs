using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Text;
using Serilog;
using DanceWizard.Controls;

namespace DanceWizard
{
    // A playlist: the entries PlaylistView shows (AppContext.Playlist is the main one). It keeps each entry's
    // AccumulatedElapsedTime and its own Duration up to date, and loads and saves the playlist file.
    //
    // Playlist file: a UTF-8 text file, one entry per line, fields separated by a tab:
    //     Dance<TAB>dance id<TAB>flags<TAB>dance name     flags: "", or any of Teach,Review,Demo joined by ','
    //     Separator
    //     DoubleSeparator
    //     TextString<TAB>text
    //     SectionTitle<TAB>text
    // The dance is found again by its id; the name is only there for the reader and for reporting a dance
    // that is no longer in the database. In text and names \ is written as \\, a tab as \t, a line break as \n
    // and a carriage return as \r. Empty lines are ignored.
    public class Playlist : ObservableCollection<PlaylistEntry>
    {
        #region INotifyPropertyChanged implementation

        // ObservableCollection's PropertyChanged is protected; this one is public and also carries its "Count"
        public new event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            PropertyChanged?.Invoke(this, e);
        }

        protected void Notify(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged implementation

        const string DanceNameColumnText = "Dance Name";
        const string RhythmColumnText = "Rhythm";
        const string PhaseColumnText = "Phase";
        const string ChoreographerColumnText = "Choreographer";
        const string PlusFiguresColumnText = "Plus Figures";
        const string NotableFiguresColumnText = "Notable Figures";
        const string DanceTeachText = " (Teach)";
        const string DanceReviewText = " (Review)";
        const string DanceDemoText = " (Demo)";
        const string ColumnSeperatorText = "    ";

        const string TeachFlag = "Teach";
        const string ReviewFlag = "Review";
        const string DemoFlag = "Demo";

        private string __FileName;
        private TimeSpan __Duration;
        private readonly bool TrackDanceChanges;

        public AppContext AppContext
        {
            get { return App.AppContext; }
        }

        #region Constructor

        /// <summary>
        /// trackDanceChanges: true for a playlist that is shown: it also follows changes of its dances' effective
        /// music duration (music duration found later, play speed changed) to keep the elapsed times and the duration current.
        /// false for a plain list of entries, such as PlaylistView's copy of the last saved playlist, which is
        /// only compared and must not hang on the dances' events.
        /// </summary>
        public Playlist(PlaylistType type, bool trackDanceChanges)
        {
            Type = type;
            TrackDanceChanges = trackDanceChanges;
            __FileName = null;
            __Duration = TimeSpan.Zero;
        }

        #endregion // Constructor

        #region Properties

        public PlaylistType Type { get; private set; }

        // The playlist file last loaded or saved; null for a new (or cleared) playlist
        public string FileName
        {
            get { return __FileName; }
            private set
            {
                if (__FileName != value)
                {
                    __FileName = value;
                    Notify("FileName");
                }
            }
        }

        // Sum of the effective play times of the dances of the playlist
        public TimeSpan Duration
        {
            get { return __Duration; }
            private set
            {
                if (__Duration != value)
                {
                    __Duration = value;
                    Notify("Duration");
                }
            }
        }

        #endregion // Properties

        #region Collection changes

        protected override void InsertItem(int index, PlaylistEntry item)
        {
            base.InsertItem(index, item);
            WatchDance(item);
        }

        protected override void SetItem(int index, PlaylistEntry item)
        {
            UnwatchDance(this[index]);
            base.SetItem(index, item);
            WatchDance(item);
        }

        protected override void RemoveItem(int index)
        {
            UnwatchDance(this[index]);
            base.RemoveItem(index);
        }

        // Clearing starts a new playlist, which has no file yet
        protected override void ClearItems()
        {
            foreach (PlaylistEntry entry in this)
            {
                UnwatchDance(entry);
            }
            base.ClearItems();
            FileName = null;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            UpdateElapsedTimes();
        }

        private void WatchDance(PlaylistEntry entry)
        {
            if (TrackDanceChanges && entry != null && entry.Dance != null)
            {
                entry.Dance.PropertyChanged += Dance_PropertyChanged;
            }
        }

        private void UnwatchDance(PlaylistEntry entry)
        {
            if (TrackDanceChanges && entry != null && entry.Dance != null)
            {
                entry.Dance.PropertyChanged -= Dance_PropertyChanged;
            }
        }

        private void Dance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "EffectiveMusicDuration")
            {
                return;
            }

            // The music duration may be found by a background scan: update on the UI thread
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(UpdateElapsedTimes));
            }
            else
            {
                UpdateElapsedTimes();
            }
        }

        //==  UpdateElapsedTimes  ===================================================
        /// <summary> Recompute the running elapsed time of every entry and the playlist duration </summary>
        private void UpdateElapsedTimes()
        {
            TimeSpan elapsed = TimeSpan.Zero;
            foreach (PlaylistEntry entry in this)
            {
                if (entry.Type == PlaylistEntryType.Dance && entry.Dance != null)
                {
                    elapsed += entry.Dance.EffectiveMusicDuration;
                }
                entry.AccumulatedElapsedTime = elapsed;
            }
            Duration = elapsed;
        } //============================================== UpdateElapsedTimes ===

        #endregion // Collection changes

        #region Load and Save

        //==  Load  =================================================================
        /// <summary> Replace the entries with those of a playlist file </summary>
        public bool Load(string fileName)
        {
            List<PlaylistEntry> entries;
            List<string> missingDances = new List<string>();
            try
            {
                entries = ParseLines(File.ReadAllLines(fileName), AppContext.FindDanceById, missingDances);
            }
            catch (Exception e)
            {
                Log.Error("Playlist: Load {File} Exception: {@Exception}", fileName, e);
                CustomDialogBox.ShowDialog("Load Playlist Failed", CustomDialogButton.OK,
                    "Loading playlist " + fileName + " failed.", e.Message);
                return false;
            }

            Clear();
            foreach (PlaylistEntry entry in entries)
            {
                Add(entry);
            }
            FileName = fileName;
            AppContext.LastDanceProgramPath = Path.GetDirectoryName(fileName);

            Log.Information("Playlist: {Type} Loaded {File} Entries: {Count}", Type, fileName, Count);

            if (missingDances.Count > 0)
            {
                Log.Warning("Playlist: {File} Dances not in the database: {@Dances}", fileName, missingDances);
                CustomDialogBox.ShowDialog("Playlist Dances Missing", CustomDialogButton.OK,
                    "These dances of playlist " + Path.GetFileName(fileName) + " are not in the database and were left out:",
                    String.Join("\n", missingDances));
            }
            return true;
        } //============================================== Load ===

        //==  Save  =================================================================
        /// <summary> Write the entries in the order of the view (as the user sees them) to a playlist file </summary>
        public bool Save(string fileName, ICollectionView view)
        {
            try
            {
                File.WriteAllLines(fileName, FormatLines(view));
            }
            catch (Exception e)
            {
                Log.Error("Playlist: Save {File} Exception: {@Exception}", fileName, e);
                CustomDialogBox.ShowDialog("Save Playlist Failed", CustomDialogButton.OK,
                    "Saving playlist " + fileName + " failed.", e.Message);
                return false;
            }

            FileName = fileName;
            AppContext.LastDanceProgramPath = Path.GetDirectoryName(fileName);
            Log.Information("Playlist: {Type} Saved {File} Entries: {Count}", Type, fileName, Count);
            return true;
        } //============================================== Save ===

        //==  FormatLines  ==========================================================
        /// <summary> The lines of the playlist file for the given entries </summary>
        public static List<string> FormatLines(IEnumerable entries)
        {
            List<string> lines = new List<string>();
            foreach (PlaylistEntry entry in entries)
            {
                switch (entry.Type)
                {
                    case PlaylistEntryType.Dance:
                        List<string> flags = new List<string>();
                        if (entry.IsTeach)
                        {
                            flags.Add(TeachFlag);
                        }
                        if (entry.IsReview)
                        {
                            flags.Add(ReviewFlag);
                        }
                        if (entry.IsDemo)
                        {
                            flags.Add(DemoFlag);
                        }
                        lines.Add(entry.Type.ToString() + "\t" + entry.Dance.Id.ToString() + "\t" + String.Join(",", flags) + "\t" + Escape(entry.Dance.Name));
                        break;

                    case PlaylistEntryType.TextString:
                    case PlaylistEntryType.SectionTitle:
                        lines.Add(entry.Type.ToString() + "\t" + Escape(entry.Text));
                        break;

                    default:
                        lines.Add(entry.Type.ToString());
                        break;
                }
            }
            return lines;
        } //============================================== FormatLines ===

        //==  ParseLines  ===========================================================
        /// <summary>
        /// The entries of the lines of a playlist file. A dance that findDanceById does not find is left out
        /// and its name and id are added to missingDances. Throws FormatException on a line that is not an entry.
        /// </summary>
        public static List<PlaylistEntry> ParseLines(IEnumerable<string> lines, Func<int, Dance> findDanceById, List<string> missingDances)
        {
            List<PlaylistEntry> entries = new List<PlaylistEntry>();
            int lineNumber = 0;
            foreach (string line in lines)
            {
                lineNumber++;
                if (String.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                string[] fields = line.Split('\t');
                if (!Enum.IsDefined(typeof(PlaylistEntryType), fields[0]))
                {
                    throw new FormatException("Line " + lineNumber + " is not a playlist entry: " + line);
                }
                PlaylistEntryType type = (PlaylistEntryType)Enum.Parse(typeof(PlaylistEntryType), fields[0]);

                switch (type)
                {
                    case PlaylistEntryType.Dance:
                        int danceId;
                        if (fields.Length < 4 || !Int32.TryParse(fields[1], out danceId))
                        {
                            throw new FormatException("Line " + lineNumber + " is not a playlist dance: " + line);
                        }
                        Dance dance = findDanceById(danceId);
                        if (dance == null)
                        {
                            missingDances.Add(Unescape(fields[3]) + " (id " + danceId + ")");
                            continue;
                        }
                        PlaylistEntry danceEntry = new PlaylistEntry(dance);
                        foreach (string flag in fields[2].Split(',', StringSplitOptions.RemoveEmptyEntries))
                        {
                            switch (flag.Trim())
                            {
                                case TeachFlag:
                                    danceEntry.IsTeach = true;
                                    break;
                                case ReviewFlag:
                                    danceEntry.IsReview = true;
                                    break;
                                case DemoFlag:
                                    danceEntry.IsDemo = true;
                                    break;
                                default:
                                    throw new FormatException("Line " + lineNumber + " has an unknown flag '" + flag + "': " + line);
                            }
                        }
                        entries.Add(danceEntry);
                        break;

                    case PlaylistEntryType.TextString:
                    case PlaylistEntryType.SectionTitle:
                        entries.Add(new PlaylistEntry(type, fields.Length > 1 ? Unescape(fields[1]) : ""));
                        break;

                    default:
                        entries.Add(new PlaylistEntry(type));
                        break;
                }
            }
            return entries;
        } //============================================== ParseLines ===

        private static string Escape(string text)
        {
            if (text == null)
            {
                return "";
            }
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string text)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    i++;
                    switch (text[i])
                    {
                        case 't':
                            builder.Append('\t');
                            break;
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 'r':
                            builder.Append('\r');
                            break;
                        default:
                            builder.Append(text[i]);
                            break;
                    }
                }
                else
                {
                    builder.Append(text[i]);
                }
            }
            return builder.ToString();
        }

        #endregion // Load and Save

        #region Text

        //==  ToString  =============================================================
        /// <summary>
        /// The entries as the fixed-width text of PrintPlaylistWindow's text export, without its titles and footer
        /// (for the clipboard): columns Dance Name (marked teach/review/demo), Rhythm, Phase, Choreographer and, when
        /// asked for, Plus Figures and Notable Figures; separators, text lines and section titles as lines of
        /// '-', '=' and '*' that are at least minimumWidth wide.
        /// </summary>
        public static string ToString(IEnumerable entries, int minimumWidth, bool includePlusFigures, bool includeNotableFigures)
        {
            List<string> headers = new List<string> { DanceNameColumnText, RhythmColumnText, PhaseColumnText, ChoreographerColumnText };
            if (includePlusFigures)
            {
                headers.Add(PlusFiguresColumnText);
            }
            if (includeNotableFigures)
            {
                headers.Add(NotableFiguresColumnText);
            }

            int[] columnWidth = new int[headers.Count];
            for (int i = 0; i < headers.Count; i++)
            {
                columnWidth[i] = headers[i].Length;
            }

            List<KeyValuePair<PlaylistEntry, List<string>>> rows = new List<KeyValuePair<PlaylistEntry, List<string>>>();
            foreach (PlaylistEntry entry in entries)
            {
                List<string> cells = null;
                if (entry.Type == PlaylistEntryType.Dance)
                {
                    string dance = entry.Dance.Name ?? "";
                    if (entry.IsTeach)
                    {
                        dance += DanceTeachText;
                    }
                    else if (entry.IsReview)
                    {
                        dance += DanceReviewText;
                    }
                    else if (entry.IsDemo)
                    {
                        dance += DanceDemoText;
                    }
                    cells = new List<string> { dance, entry.Dance.Rhythm ?? "", entry.Dance.Phase ?? "", entry.Dance.Choreographer ?? "" };
                    if (includePlusFigures)
                    {
                        cells.Add(entry.Dance.PlusFigures ?? "");
                    }
                    if (includeNotableFigures)
                    {
                        cells.Add(entry.Dance.NotableFigures ?? "");
                    }
                    for (int i = 0; i < cells.Count; i++)
                    {
                        columnWidth[i] = Math.Max(columnWidth[i], cells[i].Length);
                    }
                }
                rows.Add(new KeyValuePair<PlaylistEntry, List<string>>(entry, cells));
            }

            int width = (headers.Count - 1) * ColumnSeperatorText.Length;
            foreach (int w in columnWidth)
            {
                width += w;
            }
            width = Math.Max(width, minimumWidth);

            StringBuilder text = new StringBuilder();
            text.AppendLine(JoinColumns(headers, columnWidth));
            List<string> underline = new List<string>();
            foreach (int w in columnWidth)
            {
                underline.Add(new String('=', w));
            }
            text.AppendLine(JoinColumns(underline, columnWidth));

            PlaylistEntryType previousType = PlaylistEntryType.Dance;
            foreach (KeyValuePair<PlaylistEntry, List<string>> row in rows)
            {
                PlaylistEntry entry = row.Key;
                switch (entry.Type)
                {
                    case PlaylistEntryType.Dance:
                        text.AppendLine(JoinColumns(row.Value, columnWidth));
                        break;

                    case PlaylistEntryType.Separator:
                        text.AppendLine(new String('-', width));
                        break;

                    case PlaylistEntryType.DoubleSeparator:
                        text.AppendLine(new String('=', width));
                        break;

                    case PlaylistEntryType.TextString:
                        text.AppendLine(entry.Text);
                        break;

                    case PlaylistEntryType.SectionTitle:
                        if (previousType != PlaylistEntryType.SectionTitle)
                        {
                            text.AppendLine(new String('*', width));
                        }
                        text.AppendLine(entry.Text);
                        text.AppendLine(new String('*', width));
                        break;
                }
                previousType = entry.Type;
            }
            return text.ToString();
        } //============================================== ToString ===

        private static string JoinColumns(List<string> cells, int[] columnWidth)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < cells.Count; i++)
            {
                if (i > 0)
                {
                    line.Append(ColumnSeperatorText);
                }
                line.Append(cells[i].PadRight(columnWidth[i]));
            }
            return line.ToString();
        }

        #endregion // Text
    }
}
