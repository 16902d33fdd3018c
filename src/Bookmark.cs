/*
 * Models a named, timed marker in a dance and an ordered list of such markers that reports edits
 * to bound views. A Bookmark raises PropertyChanged for each value it changes, and it can take its
 * name and time from a Cue. It writes itself to Serilog as a structure of Index, Name, Timestamp
 * and, if set, Cue. BookmarkCollection keeps bookmarks sorted by Index with one per Index and
 * listens to each member it adds. It turns any member's property change into a Replace collection
 * event at that member's position.
 */
using DanceWizard.Controls;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DanceWizard
{
    public class Bookmark : INotifyPropertyChanged, IComparable, IDestructuringPolicy
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Both properties resolve through the global App.AppContext on every access. The Name
        /// setter reads the configured maximum length through them, so that context must exist
        /// before any Bookmark is built.
        /// </summary>
        public AppContext AppContext { get { return App.AppContext; } }
        public DanceDatabase DanceDatabase { get { return this.AppContext.DanceDatabase; } }

        protected void Notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Name and Cue are set through their setters here, so even an empty bookmark reads the
        /// database configuration. No handler can be attached yet, so the change notices raised
        /// here reach nobody.
        /// </summary>
        public Bookmark()
        {
            this.Index = -1;
            this.Name = "";
            this.Timestamp = new TimeSpan();
            this.Cue = null;
        }

        public Bookmark(int index, string name, TimeSpan timestamp, Cue cue)
            : this()
        {
            this.Index = index;
            this.Name = name;
            // The timestamp is passed through Utility.AdjustTimeSpanGranularity with 100 before it
            // is stored; a timestamp later taken from a Cue is not.
            this.Timestamp = Utility.AdjustTimeSpanGranularity(timestamp, 100);
            // Assigns the backing field rather than Cue, because the Cue setter would replace the
            // name and timestamp just given with ones derived from the cue.
            this.__Cue = cue;
        }

        public int CompareTo(object obj)
        {
            // Anything that is not a Bookmark, null included, returns 1, so this bookmark sorts
            // after it.
            if (!(obj is Bookmark target))
            {
                return 1;
            }

            // Orders by Index, then Name with culture-aware string comparison, then Timestamp. The
            // Cue is not compared, so bookmarks that match on all three compare equal. Example:
            // Index 2 against Index 5 gives a negative result without looking at names.
            return this.Index != target.Index ? this.Index.CompareTo(target.Index) :
                this.Name    != target.Name    ? this.Name.CompareTo(target.Name) :
                this.Timestamp != target.Timestamp ? this.Timestamp.CompareTo(target.Timestamp) :
                0;
        }

        public virtual Bookmark Copy()
        {
            Bookmark bookmark = new Bookmark();
            bookmark.Update(this);
            return bookmark;
        }

        public virtual void Update(Bookmark other)
        {
            this.Index = other.Index;
            // Cue is copied before Name and Timestamp because its setter overwrites both. Copying
            // them afterwards keeps the source's own name and timestamp, even when they differ
            // from what the cue would produce.
            this.Cue = other.Cue;
            this.Name = other.Name;
            this.Timestamp = other.Timestamp;
        }

        /// <summary>
        /// For any other type this returns false, so Serilog falls back to its other policies. For
        /// a Bookmark it builds a structured value from the properties that AddLogEventProperties
        /// lists.
        /// </summary>
        public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
        {
            if (!(value is Bookmark bookmark))
            {
                result = null;
                return false;
            }

            List<LogEventProperty> logEventPropertyList = new List<LogEventProperty>(50);
            bookmark.AddLogEventProperties(propertyValueFactory, logEventPropertyList);
            result = new StructureValue(logEventPropertyList);
            return true;
        }

        public void AddLogEventProperties(ILogEventPropertyValueFactory propertyValueFactory, List<LogEventProperty> logEventPropertyList)
        {
            logEventPropertyList.Add(new LogEventProperty("Index", propertyValueFactory.CreatePropertyValue(this.Index)));
            logEventPropertyList.Add(new LogEventProperty("Name", propertyValueFactory.CreatePropertyValue(this.Name)));
            logEventPropertyList.Add(new LogEventProperty("Timestamp", propertyValueFactory.CreatePropertyValue(this.Timestamp)));
            // When no cue is set, the Cue property is left out entirely rather than logged as
            // null.
            if (this.Cue != null)
            {
                logEventPropertyList.Add(new LogEventProperty("Cue", propertyValueFactory.CreatePropertyValue(this.Cue)));
            }
        }

        private int __Index;
        public int Index
        {
            get
            {
                return this.__Index;
            }
            set
            {
                // Notifies only on a real change, which also limits the Replace events that
                // BookmarkCollection raises for this bookmark.
                if (value != this.__Index)
                {
                    this.__Index = value;
                    this.Notify("Index");
                }
            }
        }

        private string __Name;
        public string Name
        {
            get
            {
				return this.__Name;
            }
            set
            {
                if (value != this.__Name)
                {
                    // Stored text is cut to MaxLength_Dance_BookmarkName characters; with a limit
                    // of 5, "Promenade" is stored as "Prome". Once Name holds text, setting it to
                    // null reaches the Substring call on value and throws.
                    this.__Name = value.Substring(0, Math.Min(value.Length, this.DanceDatabase.Configuration.MaxLength_Dance_BookmarkName));
                    this.Notify("Name");
                }
            }
        }

        private TimeSpan __Timestamp;
        public TimeSpan Timestamp
        {
            get { return this.__Timestamp; }
            set
            {
                if (value != this.__Timestamp)
                {
                    this.__Timestamp = value;
                    this.Notify("Timestamp");
                }
            }
        }

        public override string ToString()
        {
            // Example: Index 3, Name Swing and a Timestamp of 65.2 seconds give BM3: 'Swing'
            // Timestamp: 00:01:05.2000000.
            return "BM" + this.Index.ToString() + ": '" + this.Name + "' Timestamp: " + this.Timestamp.ToString();
        }

        private Cue __Cue;
        public Cue Cue
        {
            get { return this.__Cue; }
            set
            {
                // Unlike the other setters, this one always notifies, even when the same cue is
                // assigned again. It always rewrites Name and Timestamp, and those raise their own
                // notices when they change.
                this.__Cue = value;
                
                if (this.__Cue != null)
                {
                    this.Name = value.ToString();
                    // A cue whose timestamp is not valid sets the bookmark to zero time rather
                    // than keeping its previous timestamp.
                    if (value.TimeStampIsValid())
                    {
                        this.Timestamp = value.TimeStamp;
                    }
                    else
                    {
                        this.Timestamp = new TimeSpan();
                    }
                }
                else
                {
                    this.Name = "";
                    this.Timestamp = new TimeSpan();
                }

                this.Notify("Cue");
            }
        }
    }


    public class BookmarkCollection : System.Collections.ObjectModel.ObservableCollection<Bookmark>, IComparable
    {
        public int CompareTo(object obj)
        {
            // NOTE: this comparison only works if the bookmark list is sorted by Index in the same way for both sets of bookmarks
            // Else need to do a full O(N^2) comparison of every item in the bookmark list, regardless of Index

            BookmarkCollection bm = obj as BookmarkCollection;

            if (bm != null)
            {
                // A shorter list sorts first, whatever its contents.
                if (this.Count != bm.Count) return this.Count.CompareTo(bm.Count);

                for (int i = 0; i < this.Count; i++)
                {
                    // The reference check skips the field comparison when both lists hold the same
                    // Bookmark object.
                    if (this[i] != bm[i])
                    {
                        int bmCompare = this[i].CompareTo(bm[i]);

                        if (bmCompare != 0)
                            return bmCompare;
                    }
                }

                return 0;
            }
            else
                return 1;
        }

        /// <summary>
        /// This method is declared on this class and hides the inherited Add. Only calls made
        /// through a BookmarkCollection reference get the sorting and the subscription. Calls
        /// through Collection&lt;Bookmark&gt; or ICollection&lt;Bookmark&gt; use the base Add.
        /// </summary>
        public void Add(Bookmark bm)
        {
            bm.PropertyChanged += this.Bookmark_PropertyChanged;

            for (int i = 0; i < this.Count; i++)
            {
                // The walk relies on the list already being sorted by Index. Example: with indexes
                // 1, 3 and 5, adding Index 4 inserts at position 2. Adding another Index 3 removes
                // the old one, which the Remove below also unsubscribes, and puts the new one at
                // position 1. Changing Index after insertion does not re-sort.
                if (bm.Index == this[i].Index)
                {
                    this.Remove(this[i]);
                    this.InsertItem(i, bm);
                    return;
                }
                else if (bm.Index < this[i].Index)
                {
                    this.InsertItem(i, bm);
                    return;
                }
            }

            // An Index larger than every existing one goes to the end.
            base.Add(bm);
        }

        /// <summary>
        /// Like Add, this hides the inherited member, so the handler is detached only when removal
        /// goes through this method.
        /// </summary>
        public void Remove(Bookmark bm)
        {
            bm.PropertyChanged -= this.Bookmark_PropertyChanged;
            base.Remove(bm);
        }

        /// <summary>
        /// Raises Replace with the same bookmark as old and new item, so bound views refresh that
        /// row. Its position is looked up on each change. A Cue assignment can fire this up to
        /// three times, for Name, Timestamp and Cue.
        /// </summary>
        private void Bookmark_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raise CollectionChanged event for the Replace of this Bookmark
            System.Collections.Specialized.NotifyCollectionChangedEventArgs ncce = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                                                System.Collections.Specialized.NotifyCollectionChangedAction.Replace,
                                                newItem: sender,
                                                oldItem: sender,
                                                index: this.IndexOf((Bookmark)sender));
            this.OnCollectionChanged(ncce);
        }

        public override string ToString()
        {
            // An empty collection yields an empty string; bookmarks are otherwise separated by
            // newlines with no trailing newline.
            System.Text.StringBuilder sb = new System.Text.StringBuilder("", 200);

            foreach (Bookmark bm in this)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\n");
                }
                sb.Append(bm.ToString());
            }
            return sb.ToString();
        }
    }
}
