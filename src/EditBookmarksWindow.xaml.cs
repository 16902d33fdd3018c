/*
 * Lets the user edit a dance's bookmarks on a working copy and then save them to the dance or
 * throw the edits away. LoadBookmarks fills two parallel collections: OriginalBookmarkList keeps
 * what the dance had, and BookmarkList holds copies that the bound UI edits. Any close attempt
 * runs through the Closing handler, which compares the two lists and asks whether to save or
 * discard. Saving turns the working list into the new original, pushes only non-empty bookmarks
 * into the Dance, and builds fresh working copies. LoadBookmarks must run before the title or
 * prompt are used, because both read Dance.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Serilog;
using DanceWizard.Controls;

namespace DanceWizard
{
    public partial class EditBookmarksWindow : Window, INotifyPropertyChanged
    {
        #region " INotifyPropertyChanged "
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property. Bindings only refresh on these calls,
        /// since the properties themselves never raise it.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public WindowConfiguration WindowConfiguration { get; set; }

        public Dance Dance { get; private set; }
        public CueCard CueCard { get; private set; }

        public Bookmark SelectedBookmark { get; set; }

        public BookmarkCollection BookmarkList { get; private set; }
        public BookmarkCollection OriginalBookmarkList { get; private set; }

        #region " Commands "
        public OperationCommand ClearBookmarkCommand { get; private set; }

        public OperationCommand DiscardChangesCommand { get; private set; }
        public OperationCommand DiscardAndCloseCommand { get; private set; }
        public OperationCommand SaveChangesCommand { get; private set; }
        public OperationCommand SaveAndCloseCommand { get; private set; }

        public OperationCommand CloseWindowCommand { get; private set; }
        #endregion

        /// <summary>
        /// Reads Dance, so it needs LoadBookmarks to run first; LoadBookmarks notifies it once
        /// Dance is set.
        /// </summary>
        public string WindowTitle
        {
            get { return "Editing Bookmarks " + Dance.DisplayName; }
        }

        public EditBookmarksWindow()
        {
            InitializeComponent();

            this.Closing += this.EditBookmarksWindow_Closing;
            this.Closed += this.EditBookmarksWindow_Closed;

            Serilog.Log.Information("EditBookmarksWindow: Opened");

            this.CreateCommands();

            WindowConfiguration = new WindowConfiguration("BookmarksWindow", 900, 630);

            // The window binds to itself, so the command and list properties are reached straight
            // from the XAML bindings.
            DataContext = this;

            this.SelectedBookmark = null;
            this.OriginalBookmarkList = new BookmarkCollection();
            this.BookmarkList = new BookmarkCollection();
            // This handler is attached to this instance only. SaveChanges later replaces
            // BookmarkList, and the new collection has no such handler.
            this.BookmarkList.CollectionChanged += (sender, e) =>
            {
                Notify("BookmarkList");
            };
        }

        private void CreateCommands()
        {
            this.ClearBookmarkCommand = new OperationCommand(ClearBookmark, (object o) => true);
            this.DiscardChangesCommand = new OperationCommand(DiscardChanges, (object o) => true);
            this.DiscardAndCloseCommand = new OperationCommand(DiscardAndClose, (object o) => true);
            this.SaveChangesCommand = new OperationCommand(SaveChanges, (object o) => true);
            this.SaveAndCloseCommand = new OperationCommand(SaveAndClose, (object o) => true);
            this.CloseWindowCommand = new OperationCommand(CloseWindow, (object o) => true);
        }

        /// <summary>
        /// Always seeds nine blank bookmarks, numbered 1 to 9, ahead of the dance's own bookmarks.
        /// A dance with two bookmarks gives eleven entries in each list. The original list keeps
        /// the instances and the working list gets copies, so edits never touch the originals.
        /// </summary>
        public void LoadBookmarks(Dance dance, CueCard cueCard)
        {
            this.Dance = dance;
            this.CueCard = cueCard;
            Notify("WindowTitle");
            this.OriginalBookmarkList.Clear();
            this.BookmarkList.Clear();

            for (int i = 1; i < 10; i++)
            {
                Bookmark bookmark = new Bookmark(i, "", TimeSpan.Zero, null);

                OriginalBookmarkList.Add(bookmark);
                BookmarkList.Add(bookmark.Copy());
            }

            foreach (Bookmark bookmark in Dance.BookmarkList)
            {
                OriginalBookmarkList.Add(bookmark);
                BookmarkList.Add(bookmark.Copy());
            }
        }

        /// <summary>
        /// Closing goes ahead only when the prompt allows it; a Cancel answer keeps the window
        /// open.
        /// </summary>
        public void EditBookmarksWindow_Closing(object sender, CancelEventArgs e)
        {
            Utility.VerifyUIThread();
            if (PromptDiscardUnsavedChanges())
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns true when the caller may go on, because the lists match, the user saved, or the
        /// user discarded. It returns false only when the user picks neither Save nor Don't Save.
        /// </summary>
        public bool PromptDiscardUnsavedChanges()
        {
            Utility.VerifyUIThread();
            if (OriginalBookmarkList.CompareTo(BookmarkList) != 0)
            {
                String message = Dance.DisplayName + "\nbookmarks have been modified.";

                // A negative Id replaces the dance-named message with a general one.
                if (Dance.Id < 0)
                {
                    message = "Bookmarks have not been saved.";
                }

                Utility.RaiseWindowToTop(this);
                // The loop shows the dialog again if a save reports failure, so the user can still
                // pick another option.
                while (true)
                {
                    CustomDialogBox dialogBox = new CustomDialogBox("Discard Changes Confirmation", CustomDialogButton.SaveDontSaveCancel, message, "Do you want to save these changes?");
                    dialogBox.ShowDialog();

                    Log.Debug("EditBookmarksWindow: Discard unsaved changes choice {Choice}", dialogBox.Choice);
                    switch (dialogBox.Choice)
                    {
                        case CustomDialogChoice.Save:
                            if (SaveChanges() == true)
                            {
                                return true;
                            }

                            break;
                        case CustomDialogChoice.DontSave:
                            DiscardChanges();
                            return true;
                        default:
                            return false;
                    }
                }
            }

            return true;
        }

        private void EditBookmarksWindow_Closed(object sender, EventArgs e)
        {
            this.WindowConfiguration.Save();
            Serilog.Log.Information("EditBookmarksWindow: Closed");
        }
        #region " Commands "
        /// <summary>
        /// Expects the bookmark number 1 to 9 as the command parameter and ignores any other kind
        /// of parameter. It appends a blank bookmark with that number to the working list.
        /// </summary>
        private void ClearBookmark(object source)
        {
            if (source is int)
            {
                int number = (int)source;
                Utility.Assert(number >= 1 && number <= 9);
                BookmarkList.Add(new Bookmark(number, "", TimeSpan.Zero, null));
            }
        }

        private void DiscardChanges(object source)
        {
            Log.Debug("EditBookmarksWindow: DiscardChanges");
            DiscardChanges();
        }

        /// <summary>
        /// Discarding first makes the two lists match again, so the Closing prompt that Close
        /// triggers passes without asking.
        /// </summary>
        private void DiscardAndClose(object source)
        {
            Log.Debug("EditBookmarksWindow: DiscardChangesAndClose");
            DiscardChanges();
            this.Close();
        }

        /// <summary>
        /// Rebuilds the working list from fresh copies of the originals, so the originals stay
        /// unchanged for later comparisons.
        /// </summary>
        private void DiscardChanges()
        {
            this.BookmarkList.Clear();
            foreach (Bookmark bookmark in OriginalBookmarkList)
            {
                BookmarkList.Add(bookmark.Copy());
            }
        }

        private void SaveChanges(object source)
        {
            Log.Debug("EditBookmarksWindow: SaveChanges");

            SaveChanges();
        }

        private void SaveAndClose(object source)
        {
            Log.Debug("EditBookmarksWindow: SaveChangesAndClose");
            // Closes only after a successful save, so the Closing prompt then sees matching lists.
            if (SaveChanges() == true)
            {
                this.Close();
            }
        }

        private bool SaveChanges()
        {
            // The edited collection itself becomes the new original, and a new working collection
            // of copies is built from it below.
            OriginalBookmarkList = BookmarkList;
            BookmarkList = new BookmarkCollection();

            Dance.ClearBookmarks();

            foreach (Bookmark bookmark in OriginalBookmarkList)
            {
                // A bookmark with a blank name and a zero timestamp is left out of the dance but
                // stays in both lists. For example, slot 3 with no name at 1:05 is saved, while an
                // untouched slot is not.
                if (string.IsNullOrWhiteSpace(bookmark.Name) == false ||
                    bookmark.Timestamp != TimeSpan.Zero)
                {
                    Dance.AddBookmark(bookmark);
                }

                BookmarkList.Add(bookmark.Copy());
            }

            // Both list properties now point to new objects, so bindings have to be told directly.
            Notify("OriginalBookmarkList");
            Notify("BookmarkList");

            return true;
        }

        private void CloseWindow(object source)
        {
            this.Close();
        }
        #endregion
    }
}
