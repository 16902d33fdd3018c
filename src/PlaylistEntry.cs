/*
 * Holds one playlist line: its kind, an optional dance, its text, three flags and the running
 * elapsed time that the owning Playlist writes into it. Type and Dance are set only by the
 * constructors; Text, the flags and AccumulatedElapsedTime raise PropertyChanged only when their
 * value really changes. Text and flag changes also announce AnnotatedName, because that name is
 * built from them. CompareTo orders entries by kind, dance id, text and then flags, and
 * TryDestructure gives Serilog a three-field view of an entry for logging.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    // One line of a playlist: a dance (possibly marked as a teach, review or demo), a separator,
    // a double separator, a line of text or a section title.
    public class PlaylistEntry : INotifyPropertyChanged, IComparable, IDestructuringPolicy
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no one has subscribed.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged implementation

        const string DanceTeachText = " (Teach)";
        const string DanceReviewText = " (Review)";
        const string DanceDemoText = " (Demo)";

        /// <summary>
        /// Every constructor chains to the first one, which gives each field its default.
        /// </summary>
        private PlaylistEntryType __Type;
        private Dance __Dance;
        private string __Text;
        private bool __IsTeach;
        private bool __IsReview;
        private bool __IsDemo;
        private TimeSpan __AccumulatedElapsedTime;

        #region Constructors

        /// <summary>
        /// Text starts as "" and the setter and the text constructor turn null into "", so Text is
        /// never null.
        /// </summary>
        public PlaylistEntry(PlaylistEntryType type)
        {
            __Type = type;
            __Dance = null;
            __Text = "";
            __IsTeach = false;
            __IsReview = false;
            __IsDemo = false;
            __AccumulatedElapsedTime = TimeSpan.Zero;
        }

        public PlaylistEntry(PlaylistEntryType type, string text) : this(type)
        {
            __Text = text ?? "";
        }

        /// <summary>
        /// The dance is not checked. AnnotatedName treats a null dance as the name "", and
        /// CompareTo treats it as id 0.
        /// </summary>
        public PlaylistEntry(Dance dance) : this(PlaylistEntryType.Dance)
        {
            __Dance = dance;
        }

        /// <summary>
        /// Copies every field, including the elapsed time, but no PropertyChanged subscribers,
        /// since the event belongs to each instance.
        /// </summary>
        public PlaylistEntry(PlaylistEntry other) : this(other.Type, other.Text)
        {
            __Dance = other.Dance;
            __IsTeach = other.IsTeach;
            __IsReview = other.IsReview;
            __IsDemo = other.IsDemo;
            __AccumulatedElapsedTime = other.AccumulatedElapsedTime;
        }

        #endregion // Constructors

        #region Properties

        public PlaylistEntryType Type
        {
            get { return __Type; }
        }

        public Dance Dance
        {
            get { return __Dance; }
        }

        // Text of a TextString or SectionTitle entry (a section title is inserted empty and edited in place)
        public string Text
        {
            get { return __Text; }
            set
            {
                if (__Text != value)
                {
                    __Text = value ?? "";
                    // AnnotatedName is announced as well because, for text and section entries, it
                    // returns Text.
                    Notify("Text");
                    Notify("AnnotatedName");
                }
            }
        }

        public bool IsTeach
        {
            get { return __IsTeach; }
            set
            {
                if (__IsTeach != value)
                {
                    __IsTeach = value;
                    Notify("IsTeach");
                    // The flag decides the suffix of AnnotatedName, so the name is announced as
                    // well.
                    Notify("AnnotatedName");
                }
            }
        }

        public bool IsReview
        {
            get { return __IsReview; }
            set
            {
                if (__IsReview != value)
                {
                    __IsReview = value;
                    Notify("IsReview");
                    Notify("AnnotatedName");
                }
            }
        }

        public bool IsDemo
        {
            get { return __IsDemo; }
            set
            {
                if (__IsDemo != value)
                {
                    __IsDemo = value;
                    Notify("IsDemo");
                    Notify("AnnotatedName");
                }
            }
        }

        // The name shown (and sorted on) in the playlist's "Dance" column:
        // the dance name marked as teach, review or demo, or the text of a text entry.
        public string AnnotatedName
        {
            get
            {
                switch (Type)
                {
                    case PlaylistEntryType.Dance:
                        string name = Dance != null ? Dance.Name : "";
                        // Only one suffix is added: teach wins over review and review over demo.
                        // For example, an entry with both IsTeach and IsDemo set shows "Name
                        // (Teach)", even though the file keeps both flags.
                        if (IsTeach)
                        {
                            name += DanceTeachText;
                        }
                        else if (IsReview)
                        {
                            name += DanceReviewText;
                        }
                        else if (IsDemo)
                        {
                            name += DanceDemoText;
                        }
                        return name;

                    case PlaylistEntryType.TextString:
                    case PlaylistEntryType.SectionTitle:
                        return Text;

                    // Separators have no name, so their Dance column shows empty.
                    default:
                        return "";
                }
            }
        }

        // Running total of the effective play time of the dances of the playlist up to and including
        // this entry; kept up to date by the Playlist that holds the entry.
        public TimeSpan AccumulatedElapsedTime
        {
            get { return __AccumulatedElapsedTime; }
            set
            {
                // Playlist recomputes every entry on each collection change, so this check keeps
                // unchanged entries from raising events.
                if (__AccumulatedElapsedTime != value)
                {
                    __AccumulatedElapsedTime = value;
                    Notify("AccumulatedElapsedTime");
                }
            }
        }

        #endregion // Properties

        #region Methods

        // IComparable: 0 when both entries are the same playlist line (same kind, dance, text and flags)
        public int CompareTo(object o)
        {
            // A null or non-PlaylistEntry argument returns 1, which places this entry after it.
            PlaylistEntry other = o as PlaylistEntry;

            if (other == null)
            {
                return 1;
            }

            if (Type != other.Type)
            {
                // Kinds are ordered by the enum's underlying values.
                return Type.CompareTo(other.Type);
            }

            // Entries without a dance count as id 0, so two non-dance entries of the same kind
            // fall through to the text comparison.
            int danceId = Dance != null ? Dance.Id : 0;
            int otherDanceId = other.Dance != null ? other.Dance.Id : 0;
            if (danceId != otherDanceId)
            {
                return danceId.CompareTo(otherDanceId);
            }

            if (Text != other.Text)
            {
                // Ordinal comparison, so "a" and "A" are different texts.
                return String.CompareOrdinal(Text, other.Text);
            }

            if (IsTeach != other.IsTeach)
            {
                // Each flag compares false before true, so an unmarked dance sorts ahead of the
                // same dance marked Teach.
                return IsTeach.CompareTo(other.IsTeach);
            }

            if (IsReview != other.IsReview)
            {
                return IsReview.CompareTo(other.IsReview);
            }

            return IsDemo.CompareTo(other.IsDemo);
        }

        // Implement string representation for PlaylistEntry objects for logging
        public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
        {
            // Returning false lets Serilog handle any other value in its usual way.
            if (value is not PlaylistEntry entry)
            {
                result = null;
                return false;
            }

            // DisplayName is null for entries without a dance, so the logged Dance field is then
            // empty.
            var properties = new List<LogEventProperty>(3)
            {
                new LogEventProperty("Type", propertyValueFactory.CreatePropertyValue(entry.Type.ToString(), destructureObjects: false)),
                new LogEventProperty("Dance", propertyValueFactory.CreatePropertyValue(entry.Dance?.DisplayName, destructureObjects: false)),
                new LogEventProperty("AnnotatedName", propertyValueFactory.CreatePropertyValue(entry.AnnotatedName, destructureObjects: false))
            };

            result = new StructureValue(properties);
            return true;
        }

        #endregion // Methods
    }
}
