/*
 * Edits one venue in a window that works on a copy. The copy (Venue) is changed by the user, while
 * the venue passed in (OriginalVenue) stays untouched until a save succeeds. A save goes to
 * DanceDatabase and then copies the saved values back into OriginalVenue. Navigation steps through
 * a ListCollectionView supplied by the caller. Loading, navigating and closing each first run the
 * unsaved-changes prompt, which can save, revert or refuse. The other methods expect LoadVenue to
 * have supplied a venue first.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DanceWizard.Controls;
using Serilog;

namespace DanceWizard
{
    // Edit/Add a venue

    public partial class EditVenueWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation
        
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged implementation

        // Window properties

        public WindowConfiguration WindowConfiguration { get; set; }

        /// <summary>
        /// These forward to the global App.AppContext on every read rather than holding their own
        /// references.
        /// </summary>
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        public string WindowTitle
        {
            get
            {
                // Non-negative ids mean a stored venue. NewVenueId gives one of two "Adding"
                // titles, depending on whether a name has been typed yet. Any other negative id
                // falls back to "Edit Venue".
                if (Venue.Id >= 0)
                {
                    return "Editing " + Venue.Name;
                }
                else if (Venue.Id == DanceWizard.Venue.NewVenueId)
                {
                    if (Venue.Name == "")
                    {
                        return "Adding New Venue";
                    }
                    else
                    {
                        return "Adding Venue " + Venue.Name;
                    }
                }
                return "Edit Venue";
            }
        }

        // Commands

        public OperationCommand PreviousVenueCommand { get; private set; }
        public OperationCommand NextVenueCommand { get; private set; }
        public OperationCommand DiscardChangesCommand { get; private set; }
        public OperationCommand DiscardAndCloseCommand { get; private set; }
        public OperationCommand SaveChangesCommand { get; private set; }
        public OperationCommand SaveAndCloseCommand { get; private set; }
        public OperationCommand SaveChangesAndPreviousCommand { get; private set; }
        public OperationCommand SaveChangesAndNextCommand { get; private set; }
        public OperationCommand SaveChangesAndNewCommand { get; private set; }
        public OperationCommand CloseWindowCommand { get; private set; }

        // Data

        private ListCollectionView __View;
        public Venue OriginalVenue { get; private set; }    // the venue passed in to the window
        public Venue ComparatorVenue { get; private set; }  // The OriginalVenue once it is in the database; null while a new venue
                                                            // has not yet been saved.
        public Venue Venue { get; private set; }            // A deep copy of OriginalVenue that has been modified by the user
        /// <summary>
        /// Raising "View" lets bindings that depend on the navigation view refresh when a different
        /// view is loaded.
        /// </summary>
        public ListCollectionView View { get { return __View; } set { __View = value; Notify("View"); } }   // The view of the implicit list of Venues being edited

        #region Initialization and Cleanup

        public EditVenueWindow()
        {
            InitializeComponent();

            // Closing can cancel the close through the unsaved-changes prompt; Closed only runs
            // once a close has gone through.
            this.Closing += new System.ComponentModel.CancelEventHandler(EditVenueWindow_Closing);
            this.Closed += new System.EventHandler(EditVenueWindow_Closed);
            Log.Information("EditVenueWindow: Opened");
            
            CreateCommands();

            this.WindowConfiguration = new WindowConfiguration("EditVenueWindow", 750, 460, double.NaN, double.NaN, WindowState.Normal);

            // With the window as its own DataContext, XAML bindings resolve directly against
            // Venue, WindowTitle and the command properties.
            this.DataContext = this;
        }

        private void CreateCommands()
        {
            // Navigation
            PreviousVenueCommand = new OperationCommand(PreviousVenue, o => true);
            NextVenueCommand = new OperationCommand(NextVenue, o => true);
            // Commands
            DiscardChangesCommand = new OperationCommand(DiscardChanges, o => true);
            DiscardAndCloseCommand = new OperationCommand(DiscardChangesAndClose, o => true);
            SaveChangesCommand = new OperationCommand(SaveChanges, o => true);
            SaveAndCloseCommand = new OperationCommand(SaveAndClose, o => true);
            SaveChangesAndPreviousCommand = new OperationCommand(SaveChangesAndPrevious, o => true);
            SaveChangesAndNextCommand = new OperationCommand(SaveChangesAndNext, o => true);
            SaveChangesAndNewCommand = new OperationCommand(SaveChangesAndNew, o => true);
            CloseWindowCommand = new OperationCommand(CloseWindow, o => true);
        }

        private void EditVenueWindow_Closed(object sender, System.EventArgs e)
        {
            // The window configuration is saved only after Closing was allowed to complete.
            WindowConfiguration.Save();
            Log.Information("EditVenueWindow: Closed");
        }

        public void EditVenueWindow_Closing(object sender, CancelEventArgs e)
        {
            // A false result from the prompt (the user cancelled, or chose not to discard) keeps
            // the window open.
            if (PromptDiscardUnsavedChanges())
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }


        // Returns true if the current Venue is unchanged or if user chooses to not save the unsaved changes.
        //  Returns false if user wants to save the changes (but does not implement the save.)
        public bool PromptDiscardUnsavedChanges()
        {
            // Check if any changes were made to the venue
            if (Venue != null && Venue.CompareTo(OriginalVenue) != 0)
            {
                // This message covers stored venues; a negative id replaces it with wording for a
                // new venue that has never been saved.
                string modificationMessage = "Venue " + OriginalVenue.Name + "\nhas been modified.";

                if (Venue.Id < 0)
                {
                    if (!string.IsNullOrEmpty(Venue.Name))
                    {
                        modificationMessage = "New venue " + Venue.Name + "\nhas not been saved.";
                    }
                    else
                    {
                        modificationMessage = "New venue has not been saved.";
                    }
                }

                Utility.RaiseWindowToTop(this);

                // Prompt the user

                while (true)
                {
                    // The loop only repeats when Save was chosen and SaveChanges returned false,
                    // so the user is asked again instead of losing the edits or leaving silently.
                    CustomDialogBox dlg = new CustomDialogBox("Discard Changes Confirmation", CustomDialogButton.SaveDontSaveCancel,
                        modificationMessage, "Do you want to save these changes?");
                    dlg.ShowDialog();
                    Log.Debug("EditVenueWindow: Discard unsaved changes choice {Choice}", dlg.Choice);
                        switch (dlg.Choice)
                    {
                        case CustomDialogChoice.Save:

                            if (SaveChanges())
                            {
                                return true;
                            }
                            break;

                        case CustomDialogChoice.DontSave:
                            // Reverting the copy here means any later comparison against
                            // OriginalVenue finds no change, so callers can go on without
                            // prompting again.
                            DiscardChanges();
                            return true;

                        // Cancel, and any other choice, reports that the caller must not proceed.
                        default:
                            return false;
                    }
                }
            }

            // A null Venue, or a copy equal to the original, needs no prompt.
            return true;
        }
        #endregion // Initialization and Cleanup

        // Called by VenuesWindow when an Edit or Add Venue is requested.
        // The view is the ListCollectionView containing an unfiltered view of the venues
        //  being edited.

        public void LoadVenue(Venue venue, ListCollectionView view)
        {
            // Discard unsaved changes from any loaded venue

            if (Venue != null)
            {
                // Check if any changes were made to the venue
                if (!PromptDiscardUnsavedChanges())
                {
                    // Don't load the new venue
                    return;
                }
            }

            Log.Information("EditVenueWindow: Loaded {@Venue}", venue);

            // Load new venue

            OriginalVenue = venue;
            // Edits go to a copy, so comparing Venue with OriginalVenue is how unsaved changes are
            // detected and how DiscardChanges restores them.
            this.Venue = OriginalVenue.Copy();

            if (Venue.Id >= 0)
            {
                // Allow the venue to be repeatedly saved if it's been loaded from the database
                ComparatorVenue = OriginalVenue;
            }
            else
            {
                // A new Venue has not yet been saved to the database
                //  Once it has been saved the ComparatorVenue must be set to the OriginalVenue.
                ComparatorVenue = null;
            }

            // The view may be null, as when adding a new venue; Next and Previous then do nothing.
            this.View = view;

            // Each load makes a fresh copy, so the handler is attached to the new object; this
            // keeps the title in step while the user types.
            this.Venue.PropertyChanged += WindowPropertyChanged;

            VenueNameTextBox.Focus();

            // All four are raised after the swap so every binding re-reads the newly loaded
            // objects.
            Notify("OriginalVenue");
            Notify("ComparatorVenue");
            Notify("Venue");
            Notify("WindowTitle");

            // View help file focused on the current topic

            if (Venue.Id == DanceWizard.Venue.NewVenueId)
            {
                // The help topic follows the id: NewVenueId opens the adding section and anything
                // else opens the editing section.
                Help.SetKeyword(this, "Venues.htm#AddingANewVenue");
            }
            else
            {
                Help.SetKeyword(this, "Venues.htm#EditingAVenue");
            }
        }

        //** UI event handlers

        private void VenueName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox != null)
            {
                // Setting the name raises the copy's PropertyChanged, which reaches
                // WindowPropertyChanged and refreshes the title.
                Venue.Name = textBox.Text;
            }
        }

        /// <summary>
        /// Any property change on the working copy re-raises Venue and WindowTitle, so displays
        /// derived from the whole object also update.
        /// </summary>
        private void WindowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Notify("Venue");
            Notify("WindowTitle");
        }

        private void NextVenue()
        {
            // Bounds are checked before the prompt so the user is never asked when there is
            // nowhere to move. With Count 3 and CurrentPosition 2, nothing happens. After the
            // prompt passes, the copy has been saved or reset from OriginalVenue before LoadVenue
            // repeats its own check.
            if (View != null && View.CurrentPosition < View.Count - 1 && PromptDiscardUnsavedChanges())
            {
                View.MoveCurrentToNext();

                if (View.CurrentItem != null)
                {
                    LoadVenue(View.CurrentItem as Venue, View);
                }
            }
        }

        private void PreviousVenue()
        {
            // This mirrors NextVenue: position 0 is the first item, so no move or prompt happens
            // there.
            if (View != null && View.CurrentPosition > 0 && PromptDiscardUnsavedChanges())
            {
                View.MoveCurrentToPrevious();

                if (View.CurrentItem != null)
                {
                    LoadVenue(View.CurrentItem as Venue, View);
                }
            }
        }

        private void NextVenue(object source)
        {
            Log.Debug("EditVenueWindow: NextVenue");

            // The command handlers only log and delegate; the parameterless versions are shared
            // with the save-and-navigate commands.
            NextVenue();
        }

        private void PreviousVenue(object source)
        {
            Log.Debug("EditVenueWindow: PreviousVenue");

            PreviousVenue();
        }

        // Discards changes.
        private void DiscardChanges(object source)
        {
            DiscardChanges();
        }

        public void DiscardChanges()
        {
            Log.Debug("EditVenueWindow: DiscardChanges");
            // Update overwrites the copy's fields in place, so the same object, its
            // PropertyChanged subscription and its bindings stay in use.
            Venue.Update(OriginalVenue);
            VenueNameTextBox.Focus();
            Notify("Venue");
        }

        private void DiscardChangesAndClose(object source)
        {
            DiscardChangesAndClose();
        }

        public void DiscardChangesAndClose()
        {
            Log.Debug("EditVenueWindow: DiscardChangesAndClose");

            // The revert happens before Close so the Closing handler finds no changes and closes
            // without prompting.
            Venue.Update(OriginalVenue);
            Notify("Venue");
            Close();
        }

        // Returns true if the save was successful
        public bool SaveChanges()
        {
            bool result = DanceDatabase.SaveToDatabase(Venue, false);

            // Prepare UI for the next edit if the save succeeded
            if (result)
            {
                // Copying forward and then back leaves both objects with the same field values.
                // The caller's object now shows the saved data, and the unsaved-changes comparison
                // finds nothing to report.
                OriginalVenue.Update(Venue);
                Venue.Update(OriginalVenue);

                // From here on, a new venue is treated like a stored one by whatever reads
                // ComparatorVenue.
                ComparatorVenue = OriginalVenue;

                VenueNameTextBox.Focus();

                Notify("Venue");
                Notify("OriginalVenue");
                Notify("ComparatorVenue");
            }

            return result;
        }

        // Saves changes.
        private void SaveChanges(object source)
        {
            Log.Debug("EditVenueWindow: SaveChanges");

            SaveChanges();
        }

        private void SaveAndClose(object source)
        {
            Log.Debug("EditVenueWindow: SaveAndClose");

            // On a failed save the window stays open with the user's edits intact.
            if (SaveChanges())
            {
                Close();
            }
        }

        public void SaveChangesAndNext(object source)
        {
            Log.Debug("EditVenueWindow: SaveChangesAndNext");

            if (SaveChanges())
            {
                // Navigation runs only after a successful save, so its prompt has no changes to
                // ask about.
                NextVenue();
            }
        }

        public void SaveChangesAndPrevious(object source)
        {
            Log.Debug("EditVenueWindow: SaveChangesAndPrevious");

            if (SaveChanges())
            {
                PreviousVenue();
            }
        }

        public void SaveChangesAndNew(object source)
        {
            Log.Debug("EditVenueWindow: SaveChangesAndNew");

            if (SaveChanges())
            {
                // The fresh venue starts with LoggingStyle.Dance and no view, so navigation is
                // disabled while it is being added.
                LoadVenue(new Venue() { LoggingStyle = LoggingStyle.Dance }, null);
            }
        }

        private void CloseWindow(object source)
        {
            // Closing goes through EditVenueWindow_Closing, so unsaved edits still trigger the
            // prompt.
            Close();
        }

    }
}
