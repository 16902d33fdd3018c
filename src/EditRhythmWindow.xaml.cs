/*
 * Edits one rhythm through a working copy (Rhythm) of the rhythm passed in (OriginalRhythm), and
 * compares the two to find unsaved changes. Before the window closes or another rhythm loads, the
 * user is asked whether to save those changes. LoadRhythm must run before any command that touches
 * Rhythm: it sets the original, the copy, ComparatorRhythm and the View used for previous/next
 * navigation. SaveChanges checks the beats per minute text and the rhythm, then takes one of two
 * paths. A stored rhythm is updated, and the dances using it are saved again if its abbreviation
 * changed; a new rhythm is added and the saved object becomes the original. The window is its own
 * DataContext, and Notify keeps the bound fields and the title current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using DanceWizard.Controls;
using Serilog;

namespace DanceWizard
{
    // Edit/Add a rhythm

    public partial class EditRhythmWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Raised through Notify; since DataContext is the window itself, every binding to these
        /// properties refreshes from it.
        /// </summary>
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
        /// These read through App on each access, so they always return what App holds at that
        /// moment.
        /// </summary>
        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        /// <summary>
        /// Built from the working copy, so it follows the user's typing. Id &gt;= 0 marks a stored
        /// rhythm and NewRhythmId marks an unsaved new one. For example, a new rhythm with an empty
        /// DisplayName gives "Adding New Rhythm". Any other negative id falls through to "Edit
        /// Rhythm".
        /// </summary>
        public string WindowTitle
        {
            get
            {
                if (Rhythm == null)
                {
                    return "Edit Rhythm";
                }
                else if (Rhythm.Id >= 0)
                {
                    return "Editing " + Rhythm.DisplayName;
                }
                else if (Rhythm.Id == DanceWizard.Rhythm.NewRhythmId)
                {
                    if (Rhythm.DisplayName == "")
                    {
                        return "Adding New Rhythm";
                    }
                    else
                    {
                        return "Adding Rhythm " + Rhythm.DisplayName;
                    }
                }
                return "Edit Rhythm";
            }
        }

        // Column layout for the dances updated when the abbreviation of a rhythm in use changes.
        public string UpdateDancesColumnLayout
        {
            get
            {
                // The default string is returned when nothing has been stored under this section
                // and key.
                return Settings.GetValue("EditRhythmWindow", "UpdateDancesLayout", "Dance Name:240,Rhythm:100,Phase:70,Choreographer:240");
            }
            set
            {
                // SaveChanges assigns this after the in-use dialog closes, so column changes made
                // in that dialog persist.
                Settings.SetValue("EditRhythmWindow", "UpdateDancesLayout", value);
            }
        }

        // Commands

        public OperationCommand PreviousRhythmCommand { get; private set; }
        public OperationCommand NextRhythmCommand { get; private set; }
        public OperationCommand UseStandardValuesCommand { get; private set; }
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
        public Rhythm OriginalRhythm { get; private set; }    // the rhythm passed in to the window
        public Rhythm ComparatorRhythm { get; private set; }  // The OriginalRhythm once it is in the database; null while a new rhythm
                                                              // has not yet been saved.
        public Rhythm Rhythm { get; private set; }            // A copy of OriginalRhythm that has been modified by the user
        /// <summary>
        /// Previous/Next move through this view's current position; a null view turns navigation
        /// off, as after SaveChangesAndNew.
        /// </summary>
        public ListCollectionView View { get { return __View; } set { __View = value; Notify("View"); } }   // The view of the implicit list of Rhythms being edited

        // The beats per minute as typed ("min - max"); the rhythm is given the range once the text is one
        private string __BeatsPerMinuteText;
        /// <summary>
        /// The typed text is kept even when it does not parse, so the user can go on typing.
        /// Rhythm.BeatsPerMinute keeps the last range that was accepted, which is why SaveChanges
        /// parses the text again.
        /// </summary>
        public string BeatsPerMinuteText
        {
            get { return __BeatsPerMinuteText; }
            set
            {
                __BeatsPerMinuteText = value;

                BeatsPerMinuteRange beatsPerMinute = ParseBeatsPerMinute(value);
                if (beatsPerMinute != null)
                {
                    // Requires a loaded rhythm: the setter dereferences Rhythm.
                    Rhythm.BeatsPerMinute = beatsPerMinute;
                }

                Notify("BeatsPerMinuteText");
            }
        }

        #region Initialization and Cleanup

        public EditRhythmWindow()
        {
            InitializeComponent();

            // Closing may cancel the close through the unsaved-changes prompt; Closed runs only
            // after a close has gone through.
            this.Closing += new System.ComponentModel.CancelEventHandler(EditRhythmWindow_Closing);
            this.Closed += new System.EventHandler(EditRhythmWindow_Closed);
            Log.Information("EditRhythmWindow: Opened");

            // The command properties raise no change notification, so they must exist before
            // DataContext is assigned below for the bindings to see them.
            CreateCommands();

            this.WindowConfiguration = new WindowConfiguration("EditRhythmWindow", 700, 300, double.NaN, double.NaN, WindowState.Normal);

            this.DataContext = this;
        }

        private void CreateCommands()
        {
            // Navigation
            PreviousRhythmCommand = new OperationCommand(PreviousRhythm, o => true);
            NextRhythmCommand = new OperationCommand(NextRhythm, o => true);
            // Commands
            UseStandardValuesCommand = new OperationCommand(UseStandardValues, o => Rhythm != null && (Rhythm.DefaultRhythmName != "" || Rhythm.HasDefaultBeatsPerMeasure || Rhythm.HasDefaultBeatsPerMinute));
            DiscardChangesCommand = new OperationCommand(DiscardChanges, o => true);
            DiscardAndCloseCommand = new OperationCommand(DiscardChangesAndClose, o => true);
            SaveChangesCommand = new OperationCommand(SaveChanges, o => true);
            SaveAndCloseCommand = new OperationCommand(SaveAndClose, o => true);
            SaveChangesAndPreviousCommand = new OperationCommand(SaveChangesAndPrevious, o => true);
            SaveChangesAndNextCommand = new OperationCommand(SaveChangesAndNext, o => true);
            SaveChangesAndNewCommand = new OperationCommand(SaveChangesAndNew, o => true);
            CloseWindowCommand = new OperationCommand(CloseWindow, o => true);
        }

        private void EditRhythmWindow_Closed(object sender, System.EventArgs e)
        {
            // Runs after the close is final, so the layout is stored only for windows that
            // actually close.
            WindowConfiguration.Save();
            Log.Information("EditRhythmWindow: Closed");
        }

        /// <summary>
        /// Cancelling keeps the window open. That happens when the user cancels the prompt or
        /// leaves it by any choice other than Save or Don't Save.
        /// </summary>
        public void EditRhythmWindow_Closing(object sender, CancelEventArgs e)
        {
            if (PromptDiscardUnsavedChanges())
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        // Returns true if the current Rhythm is unchanged or if user chooses to not save the unsaved changes.
        //  Returns false if user wants to save the changes (but does not implement the save.)
        public bool PromptDiscardUnsavedChanges()
        {
            // Check if any changes were made to the rhythm
            if (Rhythm != null && Rhythm.CompareTo(OriginalRhythm) != 0)
            {
                // For a new rhythm (Id < 0) the message below names the working copy, because that
                // is where the name being typed lives.
                string modificationMessage = "Rhythm " + OriginalRhythm.DisplayName + "\nhas been modified.";

                if (Rhythm.Id < 0)
                {
                    if (!string.IsNullOrEmpty(Rhythm.DisplayName))
                    {
                        modificationMessage = "New rhythm " + Rhythm.DisplayName + "\nhas not been saved.";
                    }
                    else
                    {
                        modificationMessage = "New rhythm has not been saved.";
                    }
                }

                Utility.RaiseWindowToTop(this);

                // Prompt the user

                while (true)
                {
                    CustomDialogBox dlg = new CustomDialogBox("Discard Changes Confirmation", CustomDialogButton.SaveDontSaveCancel,
                        modificationMessage, "Do you want to save these changes?");
                    dlg.ShowDialog();
                    Log.Debug("EditRhythmWindow: Discard unsaved changes choice {Choice}", dlg.Choice);
                    switch (dlg.Choice)
                    {
                        case CustomDialogChoice.Save:

                            if (SaveChanges())
                            {
                                return true;
                            }
                            break;

                        case CustomDialogChoice.DontSave:
                            // Reverting the copy makes it compare equal to the original, so later
                            // checks in LoadRhythm or Closing find nothing unsaved.
                            DiscardChanges();
                            return true;

                        default:
                            return false;
                    }
                }
            }

            return true;
        }
        #endregion // Initialization and Cleanup

        // Called by App.ActivateEditRhythmWindow when an Edit or Add Rhythm is requested.
        // The view is the ListCollectionView containing an unfiltered view of the rhythms
        //  being edited.

        public void LoadRhythm(Rhythm rhythm, ListCollectionView view)
        {
            // Discard unsaved changes from any loaded rhythm

            if (Rhythm != null)
            {
                // Check if any changes were made to the rhythm
                if (!PromptDiscardUnsavedChanges())
                {
                    // Don't load the new rhythm
                    return;
                }
            }

            Log.Information("EditRhythmWindow: Loaded {@Rhythm}", rhythm);

            // Load new rhythm

            OriginalRhythm = rhythm;
            // Edits go to the copy, so the original, which lists and dances may hold, is unchanged
            // until a save succeeds.
            this.Rhythm = OriginalRhythm.Copy();

            // A non-negative id means the rhythm came from the database, so saves take the update
            // path.
            if (Rhythm.Id >= 0)
            {
                // Allow the rhythm to be repeatedly saved if it's been loaded from the database
                ComparatorRhythm = OriginalRhythm;
            }
            else
            {
                // A new Rhythm has not yet been saved to the database
                //  Once it has been saved the ComparatorRhythm must be set to the OriginalRhythm.
                ComparatorRhythm = null;
            }

            this.View = view;

            // Each property change of the copy refreshes the Rhythm bindings and the window title.
            this.Rhythm.PropertyChanged += WindowPropertyChanged;

            // Rebuilds the text from the loaded range without going through the setter.
            RefreshBeatsPerMinuteText();

            RhythmAbbreviationTextBox.Focus();

            Notify("OriginalRhythm");
            Notify("ComparatorRhythm");
            Notify("Rhythm");
            Notify("WindowTitle");
        }

        // The range the text gives ("min - max" or nothing), or null when the text is not one (a single value cannot be
        // stored: the Rhythms table keeps the text form of Range, which is empty when minimum and maximum are equal)
        public static BeatsPerMinuteRange ParseBeatsPerMinute(string text)
        {
            // Returns null when parsing throws, when the range is not valid, or when the minimum
            // is negative. A range whose minimum equals its maximum is refused unless IsSet is
            // false.
            try
            {
                BeatsPerMinuteRange beatsPerMinute = BeatsPerMinuteRange.Parse(text);
                if (beatsPerMinute.IsValid() && beatsPerMinute.Minimum >= 0 && (beatsPerMinute.Minimum != beatsPerMinute.Maximum || !beatsPerMinute.IsSet))
                {
                    return beatsPerMinute;
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return null;
        }

        private void RefreshBeatsPerMinuteText()
        {
            // Writes the field directly, so the setter does not parse the text again and reassign
            // the range it came from.
            __BeatsPerMinuteText = Rhythm.BeatsPerMinute.ToString();
            Notify("BeatsPerMinuteText");
        }

        //** UI event handlers

        private void WindowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Notify("Rhythm");
            Notify("WindowTitle");
        }

        private void NextRhythm()
        {
            // Bounds are checked before prompting. For example, with Count 5 and CurrentPosition 4
            // nothing happens. After the prompt has saved or discarded, the copy equals the
            // original, so the second check inside LoadRhythm asks nothing.
            if (View != null && View.CurrentPosition < View.Count - 1 && PromptDiscardUnsavedChanges())
            {
                View.MoveCurrentToNext();

                if (View.CurrentItem != null)
                {
                    LoadRhythm(View.CurrentItem as Rhythm, View);
                }
            }
        }

        private void PreviousRhythm()
        {
            if (View != null && View.CurrentPosition > 0 && PromptDiscardUnsavedChanges())
            {
                View.MoveCurrentToPrevious();

                if (View.CurrentItem != null)
                {
                    LoadRhythm(View.CurrentItem as Rhythm, View);
                }
            }
        }

        /// <summary>
        /// Command entry point; the source argument is not used.
        /// </summary>
        private void NextRhythm(object source)
        {
            Log.Debug("EditRhythmWindow: NextRhythm");

            NextRhythm();
        }

        private void PreviousRhythm(object source)
        {
            Log.Debug("EditRhythmWindow: PreviousRhythm");

            PreviousRhythm();
        }

        // Sets the name, beats per measure and beats per minute that are standard for the abbreviation
        private void UseStandardValues(object source)
        {
            Log.Debug("EditRhythmWindow: UseStandardValues {Abbreviation}", Rhythm.Abbreviation);

            // Each value is replaced only when a standard exists for it, so a partial standard
            // leaves the other fields as the user set them.
            if (Rhythm.DefaultRhythmName != "")
            {
                Rhythm.Name = Rhythm.DefaultRhythmName;
            }

            if (Rhythm.HasDefaultBeatsPerMeasure)
            {
                Rhythm.BeatsPerMeasure = Rhythm.DefaultBeatsPerMeasure;
            }

            if (Rhythm.HasDefaultBeatsPerMinute)
            {
                Rhythm.BeatsPerMinute = Rhythm.DefaultBeatsPerMinute;
                // The text box binds to BeatsPerMinuteText rather than to the range, so the text
                // must be rebuilt here.
                RefreshBeatsPerMinuteText();
            }
        }

        // Discards changes.
        private void DiscardChanges(object source)
        {
            DiscardChanges();
        }

        public void DiscardChanges()
        {
            Log.Debug("EditRhythmWindow: DiscardChanges");
            // Copies the original's values into the existing copy object, so the PropertyChanged
            // handler attached in LoadRhythm stays attached.
            Rhythm.Update(OriginalRhythm);
            RefreshBeatsPerMinuteText();
            RhythmAbbreviationTextBox.Focus();
            Notify("Rhythm");
        }

        private void DiscardChangesAndClose(object source)
        {
            DiscardChangesAndClose();
        }

        public void DiscardChangesAndClose()
        {
            Log.Debug("EditRhythmWindow: DiscardChangesAndClose");

            // Reverting before Close lets the Closing prompt find no changes, so the window closes
            // without asking.
            Rhythm.Update(OriginalRhythm);
            Notify("Rhythm");
            Close();
        }

        // Returns true if the save was successful
        public bool SaveChanges()
        {
            // Checks the text rather than Rhythm.BeatsPerMinute, because the range keeps its last
            // accepted value while the text may not parse.
            if (ParseBeatsPerMinute(BeatsPerMinuteText) == null)
            {
                CustomDialogBox.ShowDialog("Rhythm Not Saved", CustomDialogButton.OK,
                    "The beats per minute \"" + BeatsPerMinuteText + "\" are not a range.",
                    "Enter the slowest and the fastest beats per minute, for example 84 - 98.");
                return false;
            }

            if (!Rhythm.IsValid)
            {
                CustomDialogBox.ShowDialog("Rhythm Not Saved", CustomDialogButton.OK,
                    "A rhythm needs a name and an abbreviation,",
                    "and no other rhythm may have the same name or abbreviation.");
                return false;
            }

            bool result;

            // A non-null ComparatorRhythm selects the update path; null means the rhythm has never
            // been added.
            if (ComparatorRhythm != null)
            {
                // Rhythm is being edited

                Utility.Assert(ComparatorRhythm == OriginalRhythm);

                // The dances store the abbreviation of their rhythms: when it changes they are saved again.
                List<Dance> danceListOfRhythmInUse = new List<Dance>();

                // Dances are gathered only when the abbreviation changes. They are found by
                // whether they contain the original rhythm object.
                if (Rhythm.Abbreviation != OriginalRhythm.Abbreviation)
                {
                    foreach (Dance dance in AppContext.DanceList)
                    {
                        if (dance.ContainsRhythm(OriginalRhythm))
                        {
                            danceListOfRhythmInUse.Add(dance);
                        }
                    }
                }

                if (danceListOfRhythmInUse.Count > 0)
                {
                    int count = danceListOfRhythmInUse.Count;
                    string display = OriginalRhythm.DisplayName + " is in use by " + count.ToString() +
                        (count > 1 ? " dances." : " dance.");
                    CustomDialogBox question = new CustomDialogBox("Rhythm " + OriginalRhythm.DisplayName + " is in use",
                        CustomDialogButton.YesNo, display, "Changing the abbreviation to " + Rhythm.Abbreviation +
                        " will update the following dances.", "Proceed with this change?");
                    question.SetDisplayListInfo(UpdateDancesColumnLayout, AppContext.CreateDanceColumnCollection(null),
                        danceListOfRhythmInUse, true);
                    question.ListDefaultColumnSort.Add(new CustomListViewSortDescription("Dance Name", ListSortDirection.Ascending));
                    question.ListDefaultColumnSort.Add(new CustomListViewSortDescription("Phase", ListSortDirection.Ascending));
                    question.ShowDialog();
                    // The dialog's column layout is stored whatever the user answers.
                    UpdateDancesColumnLayout = question.ListColumnLayout;
                    Log.Information("EditRhythmWindow: ChangeInUseAbbreviation Rhythm: {@Rhythm} DanceCount: {Count} Choice: {Choice}",
                        OriginalRhythm, count, question.Choice);

                    // Any answer other than Yes returns before anything is written to the
                    // database.
                    if (question.Choice != CustomDialogChoice.Yes)
                    {
                        return false;
                    }
                }

                // Update the rhythm in the database before the dances that are using it

                result = DanceDatabase.SaveToDatabase(Rhythm, false);

                // OriginalRhythm takes the edits, so every list and dance holding it sees them.
                // The copy is then refreshed from it so the two compare equal and no unsaved
                // change is reported.
                if (result)
                {
                    // The dances hold the OriginalRhythm, so they are saved with its new abbreviation
                    OriginalRhythm.Update(Rhythm);
                    Rhythm.Update(OriginalRhythm);

                    foreach (Dance dance in danceListOfRhythmInUse)
                    {
                        // Dances are saved one at a time, and the first failure stops the loop
                        // with result false. The rhythm and any dances saved earlier stay saved.
                        result = DanceDatabase.SaveToDatabase(dance, true);
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // New rhythm: once added, the rhythm itself is in the rhythm lists, so it becomes the original
                //  and a new copy is edited.

                result = DanceDatabase.SaveToDatabase(Rhythm, false);

                if (result)
                {
                    // The saved copy becomes the original, and a fresh copy is edited. The handler
                    // moves to the new copy so the old object no longer drives the title. Setting
                    // ComparatorRhythm makes the next save update instead of adding again.
                    this.Rhythm.PropertyChanged -= WindowPropertyChanged;
                    OriginalRhythm = Rhythm;
                    Rhythm = OriginalRhythm.Copy();
                    Rhythm.PropertyChanged += WindowPropertyChanged;
                    ComparatorRhythm = OriginalRhythm;
                }
            }

            // Prepare UI for the next edit
            RefreshBeatsPerMinuteText();

            RhythmAbbreviationTextBox.Focus();

            Notify("Rhythm");
            Notify("OriginalRhythm");
            Notify("ComparatorRhythm");
            Notify("WindowTitle");

            return result;
        }

        // Saves changes.
        private void SaveChanges(object source)
        {
            Log.Debug("EditRhythmWindow: SaveChanges");

            SaveChanges();
        }

        private void SaveAndClose(object source)
        {
            Log.Debug("EditRhythmWindow: SaveAndClose");

            // After a successful save the copy equals the original, so Close passes the Closing
            // prompt without asking.
            if (SaveChanges())
            {
                Close();
            }
        }

        public void SaveChangesAndNext(object source)
        {
            Log.Debug("EditRhythmWindow: SaveChangesAndNext");

            if (SaveChanges())
            {
                // The save has already made the copy match the original, so NextRhythm's prompt
                // finds no changes.
                NextRhythm();
            }
        }

        public void SaveChangesAndPrevious(object source)
        {
            Log.Debug("EditRhythmWindow: SaveChangesAndPrevious");

            if (SaveChanges())
            {
                PreviousRhythm();
            }
        }

        public void SaveChangesAndNew(object source)
        {
            Log.Debug("EditRhythmWindow: SaveChangesAndNew");

            if (SaveChanges())
            {
                // The null view turns off previous/next until a rhythm is loaded with a view
                // again.
                LoadRhythm(new Rhythm(), null);
            }
        }

        private void CloseWindow(object source)
        {
            // Goes through EditRhythmWindow_Closing, so unsaved changes are still prompted for.
            Close();
        }

    }
}
