/*
 * Provides a WPF window for editing one dance at a time against an unchanged baseline, with file
 * attachments, audio preview, saving and moving through a list of dances. LoadDance keeps the
 * caller's object as OriginalDance and binds the UI to a working copy in Dance; save copies the
 * edits back, and discard copies the baseline over the edits. Buttons reach the methods through
 * OperationCommand properties created before DataContext is set. Audio preview is a state machine
 * driven through the DancePlayerState setter, with a 50 ms timer reading the voice-cue delay back.
 * PromptDiscardUnsavedChanges guards loading, moving to another dance, copying and closing, so
 * unsaved edits are saved or dropped first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using System.Collections.ObjectModel;
using System.Data;
using System.Collections.Generic;
using System.Windows.Data;
using File = System.IO.File;
using Path = System.IO.Path;
using Microsoft.Win32;
using Serilog;

namespace DanceWizard
    {
    public partial class EditDanceWindow: Window, INotifyPropertyChanged
        { 
            /// <summary>
            /// Holds the persisted size of this window under the name "EditWindow". The constructor
            /// creates it, CueSheetExpanded and the SizeChanged handler read and update its height,
            /// and the Closed handler saves it.
            /// </summary>
            public WindowConfiguration WindowConfiguration { get; set; }

            // Shortcut properties
            public Settings Settings { get { return App.Settings; } }
            /// <summary>
            /// These read through App on every access, so they always return whatever App currently
            /// holds rather than a value captured when the window was built.
            /// </summary>
            public AppContext AppContext { get { return App.AppContext; } }
            public AppSettings AppSettings { get { return AppContext.AppSettings; } }
            public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

            // Command objects
            public OperationCommand NextDanceCommand { get; private set; }
            public OperationCommand PreviousDanceCommand { get; private set; }
            public OperationCommand DiscardChangesCommand { get; private set; }
            public OperationCommand DiscardChangesAndCloseCommand { get; private set; }
            public OperationCommand SaveChangesCommand { get; private set; }
            public OperationCommand SaveChangesAndCloseCommand { get; private set; }
            public OperationCommand SaveChangesAndNewCommand { get; private set; }
            public OperationCommand SaveChangesAndPreviousCommand { get; private set; }
            public OperationCommand SaveChangesAndNextCommand { get; private set; }
            public OperationCommand ExportDanceCommand { get; private set; }
            public OperationCommand CopyDanceCommand { get; private set; }
            public OperationCommand CloseCommand { get; private set; }
            public OperationCommand TogglePlayMusicComand { get; private set; }
            public OperationCommand TogglePlayVoiceComand { get; private set; }            
            public OperationCommand TogglePlayBothCommand { get; private set; }
            public OperationCommand StopCommand { get; private set; }
            public OperationCommand SelectMusicFileCommand { get; private set; }
            public OperationCommand RemoveMusicFileCommand { get; private set; }
            public OperationCommand SelectCueCardFileCommand { get; private set; }
            public OperationCommand RemoveCueCardFileCommand { get; private set; }         
            public OperationCommand SelectCueSheetFileCommand { get; private set; }
            public OperationCommand RemoveCueSheetFileCommand { get; private set; }
            public OperationCommand SelectVoiceCuesFileCommand { get; private set; }
            public OperationCommand RemoveVoiceCuesFileCommand { get; private set; }
            public OperationCommand SelectVoiceIntrosFileCommand { get; private set; }
            public OperationCommand RemoveVoiceIntrosFileCommand { get; private set; }
            public OperationCommand AddVideoFileCommand { get; private set; }
            public OperationCommand RemoveVideoFileCommand { get; private set; }
            public OperationCommand MoveVideoFileUpCommand { get; private set; }
            public OperationCommand MoveVideoFileDownCommand { get; private set; }
            public OperationCommand SelectStandardizedCueSheetCommand { get; private set; }
            public OperationCommand RemoveStandardizedCueSheetFileCommand { get; private set; }

            // Notification object
            public event PropertyChangedEventHandler? PropertyChanged;
            /// <summary>
            /// Property names are passed as literal strings, so renaming a bound property also
            /// needs the matching Notify argument changed, or the binding silently stops
            /// refreshing.
            /// </summary>
            protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

            // Public properties
            public string WindowTitle { 
                // Recomputed only when "WindowTitle" is notified: by LoadDance, a rhythm change,
                // or a DisplayName change on the working dance.
                get 
                {
                    // Checks run in order, so a non-negative Id always means an existing dance.
                    // Only ids that fail this test are compared with the new and import markers.
                    // For example, a new dance with Name "" shows "Adding New Dance", and it
                    // becomes "Adding <display name>" once a name is typed.
                    if (Dance.Id >= 0)
                    {
                        return "Editing " + Dance.DisplayName;
                    }
                    else if (Dance.Id == Dance.NewDanceId)
                    {
                        if (Dance.Name == "")
                        {
                            return "Adding New Dance";
                        }
                        else
                        {
                            return "Adding " + Dance.DisplayName;
                        }
                    }
                    else if (Dance.Id == Dance.ImportDanceId)
                    {
                        return "Editing (pre-import) " + Dance.DisplayName;
                    }
                    else
                    {
                        return "Edit Dance";
                    }
                }
            }

            // Private Constants
            private const int TimerIntervalMilliseconds = 50;

            // Private Variables
            private DispatcherTimer? Timer;
            /// <summary>
            /// Null until LoadDancePlayer succeeds. It stays null when incomplete features are off,
            /// when the dance has no music file, or when player construction throws.
            /// </summary>
            private DancePlayer? DancePlayer;
            /// <summary>
            /// Backing field for DancePlayerState. PromptDiscardUnsavedChanges writes it directly
            /// to force Stopped without running the setter's side effects.
            /// </summary>
            private PlayingState __DancePlayerState;
            /// <summary>
            /// These four hold the values the UI edits. PlusCount and UnphasedCount may be -1 here
            /// while the Dance object keeps 0; see their setters.
            /// </summary>
            private int __PhaseNumeric;
            private int __SubPhase;
            private int __PlusCount;
            private int __UnphasedCount;
            /// <summary>
            /// Border brush the date picker had at construction, restored when a valid release date
            /// is picked after an invalid one turned the border red.
            /// </summary>
            private Brush? DatePickerBorderBrush;
            /// <summary>
            /// Set by SaveChanges to the first category's name when that name changed, otherwise
            /// null. The constructor starts it as "".
            /// </summary>
            private string? LastCategoryName;

            // Dance properties
            public Dance OriginalDance { get; private set; }
            /// <summary>
            /// For an existing dance this is the caller's object, so edits saved here reach it even
            /// after this window closes. For a new dance it is null until the first successful save
            /// sets it.
            /// </summary>
            public Dance ComparatorDance { get; private set; }
            /// <summary>
            /// The working copy bound to the UI. Every edit goes here first; AreDifferent against
            /// OriginalDance decides whether there are unsaved changes.
            /// </summary>
            public Dance Dance { get; private set; } 
            /// <summary>
            /// Every change of preview state goes through this setter. Leaving Stopped rebuilds the
            /// player first. Then the new state is applied as a pair of pause flags plus Play, and
            /// the timer runs while playing. Assigning the current value does nothing and raises no
            /// notification.
            /// </summary>
            public PlayingState DancePlayerState
            {
                get { return __DancePlayerState; }
                set 
                {
                    if (value != __DancePlayerState)
                    {
                        // LoadDancePlayer sets this property to Stopped itself. Because the
                        // backing field is still Stopped at this point, that inner assignment is a
                        // no-op and does not recurse. So every start from Stopped disposes and
                        // recreates the player, and reloads the delay from Dance.
                        if (__DancePlayerState == PlayingState.Stopped)
                        {
                            LoadDancePlayer();
                        }
                        __DancePlayerState = value;
                        // If no player could be built, the state still changes and is notified,
                        // but nothing plays and the timer is not started.
                        if (DancePlayer != null)
                        {
                            switch (__DancePlayerState)
                            {
                                case PlayingState.Stopped:
                                    // Writes the delay last read by Timer_Tick back into the
                                    // working dance before stopping. Stopping therefore counts as
                                    // an edit when the delay moved during playback.
                                    Dance.VoiceCuesDelayInMilliseconds = VoiceCuesDelayInMilliseconds;
                                    Timer.Stop();
                                    DancePlayer.Stop(TimeSpan.Zero);
                                    break;
                                case PlayingState.MusicAndVoicePaused:
                                    // Play is called even when both channels are paused, so the
                                    // player is running with both outputs paused rather than
                                    // stopped.
                                    DancePlayer.IsPaused = (true, true);
                                    DancePlayer.Play();
                                    Timer.Start();
                                    break;
                                case PlayingState.PlayingVoiceMusicPaused:
                                    DancePlayer.IsPaused = (isMusicPaused: true, isVoicePaused: false);
                                    DancePlayer.Play();
                                    Timer.Start();
                                    break;
                                case PlayingState.PlayingMusicVoicePaused:
                                    DancePlayer.IsPaused = (isMusicPaused: false, isVoicePaused: true);
                                    DancePlayer.Play();
                                    Timer.Start();
                                    break;
                                case PlayingState.PlayingMusicAndVoice:
                                    DancePlayer.IsPaused = (isMusicPaused: false, isVoicePaused: false);
                                    DancePlayer.Play();
                                    Timer.Start();
                                    break;
                            }
                        }
                        Notify("DancePlayerState");
                    }
                }
            }
            /// <summary>
            /// Writes through to the working dance only on an actual change. The comparison is
            /// against this window's field, not Dance, so it matters which was set last.
            /// </summary>
            public int PhaseNumeric
            {
                get { return __PhaseNumeric; }
                set 
                {
                    if (__PhaseNumeric != value)
                    {
                        __PhaseNumeric = value;
                        Dance.PhaseNumeric = value;
                        Notify("PhaseNumeric");
                    }
                }
            }
            public int SubPhase
            {
                get { return __SubPhase; }
                set 
                {
                    if (__SubPhase != value)
                    {
                        __SubPhase = value;
                        Dance.SubPhase = value;
                        Notify("SubPhase");
                    }
                }
            }
            /// <summary>
            /// The window keeps the raw value, including -1, while the dance receives negatives
            /// clamped to 0. For example, setting -1 stores -1 here and 0 in Dance.PlusCount.
            /// </summary>
            public int PlusCount
            {
                get { return __PlusCount; }
                set 
                {
                    if (__PlusCount != value)
                    {
                        __PlusCount = value;
                        Dance.PlusCount = value < 0 ? 0 : value;
                        Notify("PlusCount");
                    }
                }
            }
            /// <summary>
            /// Same clamping as PlusCount: -1 here leaves Dance.UnphasedCount at 0.
            /// </summary>
            public int UnphasedCount
            {
                get { return __UnphasedCount; }
                set 
                {
                    if ( __UnphasedCount != value)
                    {
                        __UnphasedCount = value;
                        Dance.UnphasedCount = value < 0 ? 0 : value;
                        Notify("UnphasedCount");
                    }
                }
            }
            private ListCollectionView? __View;
            /// <summary>
            /// The list view NextDance and PreviousDance walk through. Null for new and copied
            /// dances, which makes both navigation methods do nothing. The setter always notifies,
            /// even when the same view is assigned again.
            /// </summary>
            public ListCollectionView? View
            {
                get { return __View; }
                set
                {
                    __View = value;
                    Notify("View");
                }
            }
            public LocalFile? __SelectedMusicFile = null;
            /// <summary>
            /// Tracks the item selected in the music file list (by binding, judging from the
            /// notify), and is read by RemoveMusicFile. The other Selected*File properties below
            /// follow the same pattern for their own lists, notifying only when the reference
            /// changes.
            /// </summary>
            public LocalFile? SelectedMusicFile
            {
                get { return __SelectedMusicFile; }
                set
                {
                    if (value != __SelectedMusicFile)
                    {
                        __SelectedMusicFile = value;
                        Notify("SelectedMusicFile");
                    }
                }
            }
            public LocalFile? __SelectedCueCardFile = null;
            public LocalFile? SelectedCueCardFile
            {
                get { return __SelectedCueCardFile; }
                set
                {
                    if (value != __SelectedCueCardFile)
                    {
                        __SelectedCueCardFile = value;
                        Notify("SelectedCueCardFile");
                    }
                }
            }
            public LocalFile? __SelectedCueSheetFile = null;
            public LocalFile? SelectedCueSheetFile
            {
                get { return __SelectedCueSheetFile; }
                set
                {
                    if (value != __SelectedCueSheetFile)
                    {
                        __SelectedCueSheetFile = value;
                        Notify("SelectedCueSheetFile");
                    }
                }
            }
            public LocalFile? __SelectedStandardizedCueSheetFile = null;
            public LocalFile? SelectedStandardizedCueSheetFile
            {
                get { return __SelectedStandardizedCueSheetFile; }
                set
                {
                    if (value != __SelectedStandardizedCueSheetFile)
                    {
                        __SelectedStandardizedCueSheetFile = value;
                        Notify("SelectedStandardizedCueSheetFile");
                    }
                }
            }
            public LocalFile? __SelectedVoiceCuesFile = null;
            public LocalFile? SelectedVoiceCuesFile
            {
                get { return __SelectedVoiceCuesFile; }
                set
                {
                    if (value != __SelectedVoiceCuesFile)
                    {
                        __SelectedVoiceCuesFile = value;
                        Notify("SelectedVoiceCuesFile");
                    }
                }
            }
            public LocalFile? __SelectedVoiceIntrosFile = null;
            public LocalFile? SelectedVoiceIntrosFile
            {
                get { return __SelectedVoiceIntrosFile; }
                set
                {
                    if (value != __SelectedVoiceIntrosFile)
                    {
                        __SelectedVoiceIntrosFile = value;
                        Notify("SelectedVoiceIntrosFile");
                    }
                }
            }
            public LocalFile? __SelectedVideoFile = null;
            public LocalFile? SelectedVideoFile
            {
                get { return __SelectedVideoFile; }
                set
                {
                    if (value != __SelectedVideoFile)
                    {
                        __SelectedVideoFile = value;
                        Notify("SelectedVideoFile");
                    }
                }
            }
            private int __VoiceCuesDelayInMilliseconds = 0;
            /// <summary>
            /// Live copy of the voice-cue delay. LoadDancePlayer fills it from the dance,
            /// Timer_Tick refreshes it during playback, and the Stopped branch of DancePlayerState
            /// copies it back. The setter notifies on every assignment, so a binding refreshes even
            /// if the value is unchanged.
            /// </summary>
            public int VoiceCuesDelayInMilliseconds
                {
                    get { return __VoiceCuesDelayInMilliseconds; }
                    set
                    {
                        __VoiceCuesDelayInMilliseconds = value;
                        Notify("VoiceCuesDelayInMilliseconds");
                    }
                }
            private bool __CueSheetExpanded;
            /// <summary>
            /// Expanding restores the remembered height, and collapsing shrinks the window to
            /// MinHeight. The remembered height itself is only updated by the SizeChanged handler
            /// while expanded.
            /// </summary>
            public bool CueSheetExpanded
            { 
                get { return __CueSheetExpanded; }
                set
                {
                    __CueSheetExpanded = value;
                    Notify("CueSheetExpanded");
                    if (value)
                    {
                        Height = WindowConfiguration.CurrentHeight;
                    }
                    else
                    {
                        Height = MinHeight;
                    }
                }
            }

            // AddCategoryColumnLayout property is so XAML bindings can do their default thing
            public string AddCategoryColumnLayout
            {
                get
                {
                    // The same layout string is passed to the new-category confirmation dialog in
                    // SaveChanges.
                    return @"Category:200";
                }
                set { }
                // NOTE: Don't actually store AddCategoryColumnLayout in the database,
                // it will interfere with what the user has sorted columns as.
            }

            /// <summary>
            /// Commands are built before DataContext is set, because their properties raise no
            /// notifications. WindowConfiguration must exist before CueSheetExpanded is assigned,
            /// because that setter reads its height. SizeChanged is hooked only after the initial
            /// expand or collapse, so the initial resize is not recorded as a user choice.
            /// </summary>
            public EditDanceWindow()
            {
                InitializeComponent();
                Closed += EditDanceWindow_Closed;
                Closing += EditDanceWindow_Closing;

                // Only one log line marks opening. The Closed handler logs the matching close.
                Log.Information($"EditDanceWindow: Opened");

                CreateCommands();

                // The stored height is raised to at least 830, the same floor the SizeChanged
                // handler enforces while the cue sheet is expanded. For example, a saved height of
                // 700 becomes 830 before the window first expands.
                WindowConfiguration = new WindowConfiguration("EditWindow", 900, 640, double.NaN, double.NaN, WindowState.Normal);
                if (WindowConfiguration.CurrentHeight < 830)
                {
                    WindowConfiguration.CurrentHeight = 830;
                }
                // Captures the picker's default border before any validation can turn it red, so
                // ReleaseDateChanged can restore it.
                DatePickerBorderBrush = ReleaseDatePicker.BorderBrush;

                // Set relative data binding context
                DataContext = this;

                // Configure timer interval
                Timer = new DispatcherTimer();
                // The timer only samples the player's delay; playback itself does not depend on
                // it.
                Timer.Interval = TimeSpan.FromMilliseconds(TimerIntervalMilliseconds);
                Timer.Tick += Timer_Tick;                

                // Initialize selected files to none
                SelectedCueSheetFile = null;
                SelectedVideoFile = null;

                // Restores whether the cue sheet was expanded last time. The Closed handler writes
                // this setting back.
                CueSheetExpanded = Settings.GetValue("EditWindow", "CueSheetExpanded", false);
                this.SizeChanged += EditDanceWindow_SizeChanged;

                // There is no active player until a dance is loaded
                DancePlayer = null;

                // Save the last category name to know when to move the category number to the end
                LastCategoryName = "";

                // Drag and drop files, if incomplete features are enabled.
                if (AppSettings.EnableIncompleteFeatures)
                {
                    // Dropping files is allowed only when incomplete features are enabled.
                    // Otherwise EditWindow_Drop is never attached.
                    this.AllowDrop = true;
                    Drop += EditWindow_Drop;
                }
            }

            /// <summary>
            /// Records user resizes only while the cue sheet is expanded, because collapsed height
            /// is always MinHeight. A height of 830 or more is remembered. Anything smaller is
            /// pushed back to 830, for example a drag to 700 snaps the window to 830 and stores
            /// 830.
            /// </summary>
            private void EditDanceWindow_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                if (e.HeightChanged && CueSheetExpanded)
                {
                    if (((this.Height != double.NaN) && (this.Height >= 830)))
                    {
                        WindowConfiguration.CurrentHeight = this.Height;
                    }
                    else
                    {
                        this.Height = 830;
                        WindowConfiguration.CurrentHeight = this.Height;
                    }
                }
            }
            /// <summary>
            /// Each command maps to a method taking object. Several of those are thin wrappers that
            /// log and call the parameterless overload, so code paths like SaveChangesAndNext can
            /// reuse the same logic without going through a command.
            /// </summary>
            private void CreateCommands()
            {
                // Main Functions

                NextDanceCommand = new OperationCommand(NextDance,
                    delegate (object o) { return true; }); // CanExecute

                PreviousDanceCommand = new OperationCommand(PreviousDance,
                    delegate (object o) { return true; }); // CanExecute

                DiscardChangesCommand = new OperationCommand(DiscardChanges,
                    delegate (object o) { return true; }); // CanExecute

                DiscardChangesAndCloseCommand = new OperationCommand(DiscardChangesAndClose,
                    delegate (object o) { return true; }); // CanExecute

                SaveChangesCommand = new OperationCommand(SaveChanges,
                    delegate (object o) { return true; }); // CanExecute

                SaveChangesAndCloseCommand = new OperationCommand(SaveChangesAndClose,
                    delegate (object o) { return true; }); // CanExecute

                SaveChangesAndPreviousCommand = new OperationCommand(SaveChangesAndPrevious,
                    delegate (object o) { return true; }); // CanExecute

                SaveChangesAndNextCommand = new OperationCommand(SaveChangesAndNext,
                    delegate (object o) { return true; }); // CanExecute

                SaveChangesAndNewCommand = new OperationCommand(SaveChangesAndNew,
                    delegate (object o) { return true; }); // CanExecute

                ExportDanceCommand = new OperationCommand(ExportDance,
                    delegate (object o) { return true; }); // CanExecute

                CopyDanceCommand = new OperationCommand(CopyDance,
                    delegate (object o) { return true; }); // CanExecute

                CloseCommand = new OperationCommand(Close,
                    delegate (object o) { return true; }); // CanExecute

                // Audio Player Functions

                TogglePlayMusicComand = new OperationCommand(TogglePlayMusic,
                    delegate (object o) { return true; }); // CanExecute

                TogglePlayVoiceComand = new OperationCommand(TogglePlayVoice,
                    delegate (object o) { return true; }); // CanExecute

                TogglePlayBothCommand = new OperationCommand(TogglePlayBoth,
                    delegate (object o) { return true; }); // CanExecute

                StopCommand = new OperationCommand(Stop,
                    delegate (object o) { return true; }); // CanExecute

                // File Handling

                SelectMusicFileCommand = new OperationCommand(SelectMusicFile,
                    delegate (object o) { return true; }); // CanExecute

                RemoveMusicFileCommand = new OperationCommand(RemoveMusicFile,
                    delegate (object o) { return true; }); // CanExecute

                SelectCueCardFileCommand = new OperationCommand(SelectCueCardFile,
                    delegate (object o) { return true; }); // CanExecute

                RemoveCueCardFileCommand = new OperationCommand(RemoveCueCardFile,
                    delegate (object o) { return true; }); // CanExecute

                SelectCueSheetFileCommand = new OperationCommand(SelectCueSheetFile,
                    delegate (object o) { return true; }); // CanExecute

                RemoveCueSheetFileCommand = new OperationCommand(RemoveCueSheetFile,
                    delegate (object o) { return true; }); // CanExecute

                SelectVoiceCuesFileCommand = new OperationCommand(SelectVoiceCuesFile,
                    delegate (object o) { return true; }); // CanExecute

                SelectVoiceIntrosFileCommand = new OperationCommand(SelectVoiceIntrosFile,
                    delegate (object o) { return true; }); // CanExecute

                RemoveVoiceCuesFileCommand = new OperationCommand(RemoveVoiceCuesFile,
                    delegate (object o) { return true; }); // CanExecute

                RemoveVoiceIntrosFileCommand = new OperationCommand(RemoveVoiceIntrosFile,
                    delegate (object o) { return true; }); // CanExecute

                AddVideoFileCommand = new OperationCommand(AddVideoFile,
                    delegate (object o) { return true; }); // CanExecute

                RemoveVideoFileCommand = new OperationCommand(RemoveVideoFile,
                    delegate (object o) { return true; }); // CanExecute

                MoveVideoFileUpCommand = new OperationCommand(MoveVideoFileUp,
                    delegate (object o) { return true; }); // CanExecute

                MoveVideoFileDownCommand = new OperationCommand(MoveVideoFileDown,
                    delegate (object o) { return true; }); // CanExecute

                SelectStandardizedCueSheetCommand = new OperationCommand(SelectStandardizedCueSheet,
                    delegate (object o) { return true; }); // CanExecute

                RemoveStandardizedCueSheetFileCommand = new OperationCommand(RemoveStandardizedCueSheetFile,
                    delegate (object o) { return true; }); // CanExecute
            }
            /// <summary>
            /// Persists layout only. The dance has already been saved or discarded by the Closing
            /// handler, which runs before Closed.
            /// </summary>
            private void EditDanceWindow_Closed(object? sender, EventArgs e)
            {
                WindowConfiguration.Save();
                Settings.SetValue("EditWindow", "CueSheetExpanded", CueSheetExpanded);

                Log.Information($"EditDanceWindow: Closed");
            }
            /// <summary>
            /// Closing proceeds only when the unsaved-changes prompt returns true. Choosing Cancel
            /// there keeps the window open with edits intact.
            /// </summary>
            public void EditDanceWindow_Closing(object? sender, CancelEventArgs e)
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
            /// <summary>
            /// Returns true when it is safe to replace or drop the current dance, and false when
            /// the user cancelled. Playback is always stopped first, even if the user then cancels.
            /// </summary>
            public bool PromptDiscardUnsavedChanges()
            {
                if (DancePlayer != null)
                {
                    Timer.Stop();
                    DancePlayer.Stop(TimeSpan.Zero);
                    // Writing the backing field skips the setter's Stopped branch. That branch
                    // would copy VoiceCuesDelayInMilliseconds into Dance just before the
                    // comparison below, so bypassing it keeps a simple stop from appearing as a
                    // change.
                    __DancePlayerState = PlayingState.Stopped;
                    Notify("DancePlayerState");
                }
                if (Dance != null)
                {
                    // If nothing differs from the baseline, no dialog is shown and the method
                    // falls through to return true.
                    if (Dance.AreDifferent(OriginalDance))
                    {
                        string line2 = OriginalDance.DisplayName + "\nhas been modified.";
                        // A negative Id means the dance was never saved, so the message names it
                        // as new. The "has been modified" text uses the baseline's name instead.
                        if (Dance.Id < 0)
                        {
                            if (!string.IsNullOrEmpty(Dance.DisplayName))
                                line2 = "New dance " + Dance.DisplayName + "\nhas not been saved.";
                            else
                                line2 = "New dance has not been saved.";
                        }
                        Utility.RaiseWindowToTop(this);
                        // The dialog repeats only when Save was chosen and SaveChanges returned
                        // false, for example when new categories were declined or the database
                        // save failed. Every other choice leaves the loop with a result.
                        while (true)
                        {
                            var customDialog = new Controls.CustomDialogBox("Discard Changes Confirmation", CustomDialogButton.SaveDontSaveCancel,
                                line2, "Do you want to save these changes?");
                            customDialog.ShowDialog();
                            Log.Debug("EditDanceWindow: Discard unsaved changes choice {Choice}", customDialog.Choice);
                            switch (customDialog.Choice)
                            {
                                case CustomDialogChoice.Save:  // Save
                                    // SaveChanges can itself show a category confirmation.
                                    // Answering No there lands back in this loop rather than
                                    // closing.
                                    if (SaveChanges())
                                    {
                                        return true;
                                    }
                                    break;
                                // Reverts the working copy so later checks, such as the one in
                                // LoadDance after navigation, find nothing to ask about.
                                case CustomDialogChoice.DontSave:  // Don't Save
                                    DiscardChanges();
                                    return true;
                                // Cancel, and any other choice the dialog may report, leaves the
                                // edits untouched and tells the caller to stop.
                                default:  // Cancel
                                    return false;
                            }
                        }
                    }
                }

                return true;
            }
            /// <summary>
            /// Makes the passed dance the baseline and edits a copy of it. The view, if any,
            /// enables next and previous navigation. If the user cancels the unsaved-changes
            /// prompt, the current dance stays loaded and nothing else happens.
            /// </summary>
            public void LoadDance(Dance dance, ListCollectionView? view)
            {
                // Ask about unsaved changes

                if (Dance != null)
                {
                    // On the first load Dance is null, so there is nothing to prompt about.
                    if (!PromptDiscardUnsavedChanges())
                    {
                        return;
                    }
                }

                Log.Information("EditDanceWindow: Loaded {@Dance}", dance);

                // Load new dance object

                OriginalDance = dance;
                // Bindings only ever see the copy. The caller's object changes only through
                // SaveChanges, or through Clear just below for new dances.
                Dance = OriginalDance.Copy();
                if (Dance.Id >= 0)      // Existing dance
                {
                    // Use the passed in pointer to update so updates happen even if window is closed
                    ComparatorDance = OriginalDance;
                }
                else                    // New dance
                {
                    ComparatorDance = null;
                }
                // Clear runs after Copy, so the baseline used by unsaved-change checks is the
                // cleared object while the working copy holds whatever the caller passed in.
                if (OriginalDance.Id == Dance.NewDanceId)
                {
                    OriginalDance.Clear();
                }

                // Null for new and copied dances, which disables navigation for them.
                View = view;

                // Initialize dance data

                Dance.PropertyChanged += Dance_PropertyChanged;

                // Copies the dance's counts into the window fields; each setter writes back to
                // Dance only if the window value actually changes.
                PhaseNumeric = Dance.PhaseNumeric;
                SubPhase = Dance.SubPhase;
                PlusCount = Dance.PlusCount;
                UnphasedCount = Dance.UnphasedCount;
                // A zero unphased count becomes -1 on the window side, and a zero plus count also
                // becomes -1 when both are zero. Dance keeps 0 because the setters clamp. For
                // example, 0 and 0 show as -1 and -1, while 3 and 0 stay 3 and 0.
                if (UnphasedCount == 0)
                {
                    UnphasedCount = -1;
                    if (PlusCount == 0)
                    {
                        PlusCount = -1;
                    }
                }

                // Initialize dance player

                LoadDancePlayer();

                // Leave focus on the dance name for the next dance

                DanceNameTextBox.Focus();

                // Update display

                Notify("OriginalDance");
                Notify("ComparatorDance");
                Notify("Dance");
                Notify("WindowTitle");
                // Points the cue sheet viewer at the full path, or clears it when the dance has no
                // cue sheet. Dance_PropertyChanged repeats this when the file name changes later.
                if (Dance.CueSheetFileName != "")
                {
                    CueSheetViewer.CueSheet = Path.Combine(Dance.CueSheetDirectoryPath, Dance.CueSheetFileName);
                }
                else
                {
                    CueSheetViewer.CueSheet = null;
                }
                // Chooses which help topic the window opens, by the same Id markers WindowTitle
                // uses.
                if (Dance.Id == Dance.NewDanceId)
                {
                    Help.SetKeyword(this, "AddingAndEditingDances.htm#AddingANewDance");
                }
                else if (Dance.Id == Dance.ImportDanceId)
                {
                    Help.SetKeyword(this, "DanceModules.htm#EditingaDanceBeforeImport");
                }
                else
                {
                    Help.SetKeyword(this, "AddingAndEditingDances.htm#EditingADance");
                }
                // Refreshes the music duration from the file when the database tracks it, so a
                // stale stored duration is corrected on load.
                SetAudioInfo();
            }
            /// <summary>
            /// Forces Stopped and throws away any previous player, then builds a new one for the
            /// current Dance when allowed. The DancePlayerState setter calls it whenever playback
            /// starts from Stopped, so each play after a stop uses fresh settings.
            /// </summary>
            public void LoadDancePlayer()
            {
                // Before doing anything, stop any playing music and reset state, and release the previous player
                DancePlayerState = PlayingState.Stopped;
                // Disposal follows the stop so the old player is not released while still playing.
                DancePlayer?.Dispose();
                DancePlayer = null;

                // Resets the displayed delay from the dance, discarding any value read from a
                // previous player that was not written back.
                VoiceCuesDelayInMilliseconds = Dance.VoiceCuesDelayInMilliseconds;

                if (AppSettings.EnableIncompleteFeatures)
                {
                    // Create the player for the new dance
                    if (Dance.MusicFileName != "")
                    {
                        try
                        {
                            DancePlayer = new DancePlayer(Dance, null);

                            // PlaySpeed is divided by 450 to get the tempo factor: 450 gives 1.0,
                            // and 495 gives 1.1. Volumes are percentages scaled to 0–1, so 80
                            // becomes 0.8 for the music or the voice channel.
                            DancePlayer.Tempo = (float)Dance.PlaySpeed / 450f;
                            DancePlayer.Volume = (Dance.MusicVolume / 100f, Dance.VoiceCuesVolume / 100f);
                            DancePlayer.IsMuted = (false, false);
                        }
                        catch (Exception ex)
                        {
                            // On failure the dialog is shown and DancePlayer stays null, so later
                            // play requests change state without producing sound.
                            _ = Controls.CustomDialogBox.ShowDialog("Audio Player Initialization Failed", CustomDialogButton.OK,
                                $"Error initializing audio player.", ex.Message);
                        }
                    }
                }
            }
            /// <summary>
            /// Copies typed text straight into the working dance on every keystroke; DisplayName
            /// changes then update the title through Dance_PropertyChanged.
            /// </summary>
            private void DanceName_TextChanged(object sender, TextChangedEventArgs e)
            {
                if (sender is TextBox)
                    Dance.Name = ((TextBox)sender).Text;
            }
            
            /// <summary>
            /// Rhythm presumably feeds the display name and title, so both are refreshed whenever
            /// the selection changes.
            /// </summary>
            private void Rhythm_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                Notify("Dance");
                Notify("WindowTitle");
            }
            /// <summary>
            /// Re-notifies Dance so dependent bindings refresh. ComparatorDance is also re-notified
            /// only when Dance and OriginalDance compare equal.
            /// </summary>
            private void Figures_TextChanged(object sender, RoutedEventArgs e)
            {
                Notify("Dance");
                if (Dance == OriginalDance)
                {
                    Notify("ComparatorDance");
                }
            }
            /// <summary>
            /// Reacts to edits on the working copy. A new music file stops playback so the next
            /// play rebuilds the player with it; a new cue sheet retargets the viewer. A new voice
            /// cues file matters only when cues live in a separate file. Dance is re-notified for
            /// every property.
            /// </summary>
            private void Dance_PropertyChanged(object? sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "DisplayName":
                        Notify("WindowTitle");
                        break;
                    case "MusicFileName":
                        StopMusicAndCues();
                        break;
                    case "CueSheetFileName":
                        if (Dance.CueSheetFileName != "")
                        {
                            CueSheetViewer.CueSheet = Path.Combine(Dance.CueSheetDirectoryPath, Dance.CueSheetFileName);
                        }
                        else
                        {
                            CueSheetViewer.CueSheet = null;
                        }
                        break;
                    case "VoiceCuesFileName":
                        if (Dance.VoiceCuesLocation == VoiceCuesLocation.InSeparateFile)
                        {
                            StopMusicAndCues();
                        }
                        break;
                }
                Notify("Dance");
            }
            /// <summary>
            /// Only runs when the database configuration has a duration field and the dance names a
            /// music file. Any failure or invalid result leaves the existing duration unchanged.
            /// </summary>
            private void SetAudioInfo()
            {
                if (DanceDatabase.Configuration.DanceHasField_MusicDuration && Dance.HasMusicFileName())
                {
                    // Update duration
                    try
                    {
                        // The path is built from the dance's music directory plus its file name,
                        // not from where the user picked the file.
                        AudioFileInfo audioInfo = Utility.GetAudioInfo(Path.Combine(Dance.MusicDirectoryPath, Dance.MusicFileName));
                        if (audioInfo.IsValid)
                        {
                            Dance.MusicDuration = audioInfo.Duration;
                        }
                    }
                    catch { }
                }
            }
            /// <summary>
            /// After one file is chosen, fills other empty attachment slots with same-named files
            /// that already exist in their folders and fit the database length limits. For base
            /// "Waltz" it tries Waltz.mp3 for music and voice cues, Waltz.rtf, Waltz.pdf and "Waltz
            /// (Standardized).pdf" in the cue sheet folder, and Waltz.mp3 for voice intros. Slots
            /// already filled are never replaced. The cue-timing flag is recomputed on every call,
            /// whatever else matched.
            /// </summary>
            private void AutoCompleteFileNames(string baseName)
            {
                string suggestedFileName = "";

                // MP3

                suggestedFileName = baseName + ".mp3";
                // When called right after choosing a music file this slot is already filled, so
                // the music step only acts when starting from another file type.
                if (Dance.MusicFileName.Length == 0)
                {
                    if (suggestedFileName.Length <= DanceDatabase.Configuration.MaxLength_Dance_MusicFileName)
                    {
                        if (File.Exists(Path.Combine(Dance.MusicDirectoryPath, suggestedFileName)))
                        {
                            // Clearing before adding keeps a single entry in the list, matching
                            // what the Select* methods do.
                            Dance.ClearMusicFileList();
                            Dance.AddMusicFile(new LocalFile(Dance.MusicDirectoryPath, suggestedFileName));
                            SetAudioInfo();
                        }
                    }
                }

                // RTF (cue card)

                suggestedFileName = baseName + ".rtf";
                if (Dance.CueCardFileName.Length == 0)
                {
                    if (suggestedFileName.Length <= DanceDatabase.Configuration.MaxLength_Dance_CueCardFileName)
                    {
                        if (File.Exists(Path.Combine(Dance.CueCardDirectoryPath, suggestedFileName)))
                        {
                            Dance.ClearCueCardFileList();
                            Dance.AddCueCardFile(new LocalFile(Dance.CueCardDirectoryPath, suggestedFileName));
                        }
                    }
                }

                // PDF (cue sheet)

                suggestedFileName = baseName + ".pdf";
                if (Dance.CueSheetFileName.Length == 0)
                {
                    if (suggestedFileName.Length <= DanceDatabase.Configuration.MaxLength_Dance_CueSheetFileName)
                    {
                        if (File.Exists(Path.Combine(Dance.CueSheetDirectoryPath, suggestedFileName)))
                        {
                            Dance.ClearCueSheetFileList();
                            Dance.AddCueSheetFile(new LocalFile(Dance.CueSheetDirectoryPath, suggestedFileName));
                        }
                    }
                }

                // PDF (standardized cue sheet)

                suggestedFileName = baseName + " (Standardized).pdf";
                if (Dance.StandardizedCueSheetFileName.Length == 0)
                {
                    if (suggestedFileName.Length <= DanceDatabase.Configuration.MaxLength_Dance_StandardizedCueSheet)
                    {
                        if (File.Exists(Path.Combine(Dance.CueSheetDirectoryPath, suggestedFileName)))
                        {
                            Dance.ClearStandardizedCueSheetFileList();
                            Dance.AddStandardizedCueSheetFile(new LocalFile(Dance.CueSheetDirectoryPath, suggestedFileName));
                        }
                    }
                }

                // MP3 (voice cues)

                suggestedFileName = baseName + ".mp3";
                if (Dance.VoiceCuesFileName.Length == 0)
                {
                    if (suggestedFileName.Length <= DanceDatabase.Configuration.MaxLength_Dance_VoiceCuesFileName)
                    {
                        if (File.Exists(Path.Combine(Dance.VoiceCuesDirectoryPath, suggestedFileName)))
                        {
                            Dance.ClearVoiceCuesFileList();
                            Dance.AddVoiceCuesFile(new LocalFile(Dance.VoiceCuesDirectoryPath, suggestedFileName));
                            // Finding a matching voice cues file also switches the dance to
                            // separate-file cues; none of the other matches change any other
                            // setting.
                            Dance.VoiceCuesLocation = VoiceCuesLocation.InSeparateFile;
                        }
                    }
                }

                // MP3 (voice intros)

                suggestedFileName = baseName + ".mp3";
                // Voice intros are considered only when the database configuration has that field.
                if (DanceDatabase.Configuration.DanceHasField_VoiceIntrosFile && (Dance.VoiceIntrosFileName.Length == 0))
                {
                    if (suggestedFileName.Length <= DanceDatabase.Configuration.MaxLength_Dance_VoiceIntrosFile)
                    {
                        if (File.Exists(Path.Combine(Dance.VoiceIntrosDirectoryPath, suggestedFileName)))
                        {
                            Dance.ClearVoiceIntrosFileList();
                            Dance.AddVoiceIntrosFile(new LocalFile(Dance.VoiceIntrosDirectoryPath, suggestedFileName));
                        }
                    }
                }

                // CSV (cue timing)

                Dance.HasCueTiming = File.Exists(Path.Combine(Dance.CueTimingDirectoryPath, Dance.CueTimingFileName));
            }

            /// <summary>
            /// Shows an open dialog until the user picks an acceptable file or cancels. The file
            /// must have a short enough name and be in the target folder, or be copied or moved
            /// there. Returns only the file name, or null on cancel or copy/move failure. On
            /// success, selectedDirectory is the folder the user picked from, even when the file
            /// was copied or moved elsewhere.
            /// </summary>
            public string SelectFile(string dialogTitle, string targetDirectory, string filter, 
                bool checkExists, bool multiselect, int maxFileNameLength, out string selectedDirectory)
            {
                //
                // Show the open file dialog window
                //

                var fileDialog = new OpenFileDialog();
                fileDialog.Title = dialogTitle;
                fileDialog.InitialDirectory = Utility.VerifiedInitialDirectory(targetDirectory);
                fileDialog.Filter = filter;
                fileDialog.CheckFileExists = checkExists;
                fileDialog.Multiselect = multiselect;

                // Set first so the out parameter has a value on every return path, including an
                // immediate cancel.
                selectedDirectory = targetDirectory;

                // Every continue below shows the dialog again with the same settings, so the user
                // can choose another file after an error or after cancelling the copy/move
                // question.
                while (true)
                {
                    if (Utility.ShowFileDialog(fileDialog) == false)
                    {
                        return null;
                    }

                    // Only the first file name is read, so a multiselect dialog still yields one
                    // file here.
                    string fileName = Path.GetFileName(fileDialog.FileName);

                    //
                    // Handle file name too long
                    //

                    if (fileName.Length > maxFileNameLength)
                    {
                        _ = Controls.CustomDialogBox.ShowDialog("Filename Too Long", CustomDialogButton.OK,
                            "The file name '" + fileName + "' is too long",
                            "(more than " + maxFileNameLength.ToString() + " characters).",
                            "Please rename this file and try again.");
                        continue;  // Try again!
                    }

                    // Exact string comparison of folder paths, so differences in case or a
                    // trailing separator count as a different folder and lead on to the
                    // identical-file check.
                    if (Path.GetDirectoryName(fileDialog.FileName) == targetDirectory)
                    {
                        break;
                    }

                    //
                    // Handle file in wrong folder
                    //

                    string destinationFilePath = Path.Combine(targetDirectory, fileName);

                    //
                    // If the file exists, and is identical, just use it
                    //

                    if (File.Exists(destinationFilePath) && Utility.FilesContentsAreIdentical(fileDialog.FileName, destinationFilePath))
                    {
                        // An identical file already in the target folder is reused and no copy is
                        // made.
                        break;
                    }

                    //
                    // Otherwise ask the user what to do
                    //

                    var customDialog = new Controls.CustomDialogBox("File In Wrong Folder", CustomDialogButton.CopyMoveCancel,
                        fileName + "\nis not located in the correct folder.", "Should DanceWizard copy or move the file?");
                    customDialog.ShowDialog();
                    // Cancelling the copy/move question returns to the file dialog, not to the
                    // caller.
                    if (customDialog.Choice == CustomDialogChoice.Cancel)
                    {
                        continue;
                    }

                    //
                    // If there is already a file in the selected folder with the same name, we can't do anything
                    //

                    if (File.Exists(destinationFilePath))
                    {
                        // A different file with the same name already exists in the target folder.
                        // Nothing is overwritten; the user must rename and try again.
                        _ = Controls.CustomDialogBox.ShowDialog("File Already Exists", CustomDialogButton.OK,
                            fileName + " would overwrite an existing file\n" + " in the " + targetDirectory + "folder.",
                            "Please rename this file and try again.");
                        continue;  // Try again!
                    }

                    //
                    // Copy/move the file
                    //

                    bool success = false;
                    // A choice that is neither Copy nor Move leaves success false, and the loop
                    // shows the dialog again.
                    if (customDialog.Choice == CustomDialogChoice.Copy)
                    {
                        //
                        // Copy the file
                        //

                        try
                        {
                            // The false argument refuses to overwrite, matching the existence
                            // check above.
                            System.IO.File.Copy(fileDialog.FileName, destinationFilePath, false);
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            Log.Error("EditDanceWindow: Copy File: {File} to {Destination} Exception: {@Exception}", fileDialog.FileName, destinationFilePath, ex);
                            _ = Controls.CustomDialogBox.ShowDialog("Copy File Failed", CustomDialogButton.OK,
                                "Failure copying file " + fileName + " to\n", Utility.FileNameForDisplay(targetDirectory) + " folder",
                                ex.Message);
                            return null;  // Fail!
                        }
                    }
                    else if (customDialog.Choice == CustomDialogChoice.Move)
                    {
                        //
                        // Move the file
                        //

                        try
                        {
                            // Moving removes the source, so the returned selectedDirectory names a
                            // folder that no longer holds the file.
                            System.IO.File.Move(fileDialog.FileName, destinationFilePath);
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            Log.Error("EditDanceWindow: Move File: {File} to {Destination} Exception: {@Exception}", fileDialog.FileName, destinationFilePath, ex);
                            _ = Controls.CustomDialogBox.ShowDialog("Move File Failed", CustomDialogButton.OK,
                                "Failure moving file " + fileName + " to\n", Utility.FileNameForDisplay(targetDirectory) + " folder",
                                ex.Message);
                            return null;  // Fail!
                        }
                    }
                    if (success)
                    {
                        break;
                    }
                }

                // Computed from the dialog's file, which is the source location, not
                // targetDirectory.
                selectedDirectory = Path.GetDirectoryName(fileDialog.FileName);
                return Path.GetFileName(fileDialog.FileName);
            }
            /// <summary>
            /// Applies SelectFile's checks to a single path already chosen, such as a dropped file.
            /// Returns true when the file is usable from targetDirectory and false on a long name,
            /// cancel, name clash, failure or any unrecognised choice. It never asks again.
            /// </summary>
            public bool HandleSelectedFile(string targetDirectory, int maxFileNameLength, string fileName)
            {
                string shortName = Path.GetFileName(fileName);

                //
                // Handle file name too long
                //

                if (shortName.Length > maxFileNameLength)
                {
                    _ = Controls.CustomDialogBox.ShowDialog("Filename Too Long", CustomDialogButton.OK,
                        "The file name '" + shortName + "' is too long",
                        "(more than " + maxFileNameLength.ToString() + " characters).",
                        "Please rename this file and try again.");
                    return false;  // Fail!
                }

                // Same exact string comparison as in SelectFile: case or a trailing separator
                // makes the folder count as different.
                if (Path.GetDirectoryName(fileName) == targetDirectory)
                {
                    return true;  // Success!
                }

                //
                // Handle file in wrong folder
                //

                string destinationFilePath = Path.Combine(targetDirectory, shortName);

                //
                // If the file exists, and is identical, just use it
                //

                if (File.Exists(destinationFilePath) && Utility.FilesContentsAreIdentical(fileName, destinationFilePath))
                {
                    return true;  // Success!
                }

                //
                // Otherwise ask the user what to do
                //

                var customDialog = new Controls.CustomDialogBox("File In Wrong Folder", CustomDialogButton.CopyMoveCancel,
                    shortName + "\nis not located in the correct folder.", "Should DanceWizard copy or move the file?");
                customDialog.ShowDialog();
                // Cancel here rejects this file only; the drop handler goes on to the next dropped
                // file.
                if (customDialog.Choice == CustomDialogChoice.Cancel)
                {
                    return false;  // Cancel!
                }

                //
                // If there is already a file in the selected folder with the same name, we can't do anything
                //

                if (File.Exists(destinationFilePath))
                {
                    _ = Controls.CustomDialogBox.ShowDialog("File Already Exists", CustomDialogButton.OK,
                        shortName + " would overwrite an existing file\n" + " in the " + targetDirectory + "folder.",
                        "Please rename this file and try again.");
                    return false;  // Fail!
                }

                //
                // Copy/move the file
                //

                if (customDialog.Choice == CustomDialogChoice.Copy)
                {
                    //
                    // Copy the file
                    //

                    try
                    {
                        System.IO.File.Copy(fileName, destinationFilePath, false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("EditDanceWindow: Copy File: {File} to {Destination} Exception: {@Exception}", fileName, destinationFilePath, ex);
                        _ = Controls.CustomDialogBox.ShowDialog("Copy File Failed", CustomDialogButton.OK,
                            "Failure copying file " + shortName + " to\n", Utility.FileNameForDisplay(targetDirectory) + " folder",
                            ex.Message);
                        return false;  // Fail!
                    }
                    return true;  // Success!
                }
                else if (customDialog.Choice == CustomDialogChoice.Move)
                {
                    //
                    // Move the file
                    //

                    try
                    {
                        System.IO.File.Move(fileName, destinationFilePath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("EditDanceWindow: Move File: {File} to {Destination} Exception: {@Exception}", fileName, destinationFilePath, ex);
                        _ = Controls.CustomDialogBox.ShowDialog("Move File Failed", CustomDialogButton.OK,
                            "Failure moving file " + shortName + " to\n", Utility.FileNameForDisplay(targetDirectory) + " folder",
                            ex.Message);
                        return false;  // Fail!
                    }
                    return true;  // Success!
                }

                // Reached only if the dialog reports something other than Copy, Move or Cancel.
                return false;  // Unknown command!
            }
            /// <summary>
            /// Replaces the music list with the chosen file, refreshes the duration, then fills
            /// other empty slots from the same base name. Changing the music file stops playback
            /// through Dance_PropertyChanged.
            /// </summary>
            public void SelectMusicFile(object source)
            {
                string dialogTitle = "Select Music File";
                if (Dance.Name != "")
                {
                    dialogTitle = dialogTitle + " for " + Dance.DisplayName;
                }
                // The picker starts in, and files are copied into, the app's music folder, while
                // the LocalFile below uses the dance's music directory. The chosen file is
                // expected under that path.
                string selectedFileName = SelectFile(dialogTitle, AppContext.MusicDirectoryPath, AppSettings.AudioFileFormatFilter, true, false,
                    DanceDatabase.Configuration.MaxLength_Dance_MusicFileName, out string selectedDirectory);
                if (selectedFileName == null)
                    return;

                Log.Debug("EditDanceWindow: SelectMusicFile: {FileName} from {Directory}", selectedFileName, selectedDirectory);
                // The list is cleared first, so the dance keeps exactly one music file after a
                // selection.
                Dance.ClearMusicFileList();
                Dance.AddMusicFile(new LocalFile(Dance.MusicDirectoryPath, selectedFileName));
                SetAudioInfo();

                // The music slot is already filled, so auto-completion only fills the other
                // attachment types.
                AutoCompleteFileNames(Path.GetFileNameWithoutExtension(selectedFileName));
            }
            /// <summary>
            /// Removes the selected file and keeps a sensible selection. The same index now holds
            /// the following item, or else the previous index is used, or, with the list empty,
            /// nothing is selected and focus returns to the name box. For example, removing index 2
            /// of 3 selects index 1, and removing the only item selects -1.
            /// </summary>
            public void RemoveMusicFile(object source)
            {
                if (SelectedMusicFile != null)
                {
                    Log.Debug("EditDanceWindow: RemoveMusicFile: {FileName}", SelectedMusicFile.FileName);
                    // The index is read before removal, because removing the item changes the
                    // list's selection.
                    int selectedIndex = MusicFileListView.SelectedIndex;
                    Dance.RemoveMusicFile(SelectedMusicFile);
                    if (selectedIndex < Dance.MusicFileList.Count)
                    {
                        MusicFileListView.SelectedIndex = selectedIndex;
                    }
                    else if (selectedIndex > 0)
                    {
                        MusicFileListView.SelectedIndex = selectedIndex - 1;
                    }
                    else
                    {
                        MusicFileListView.SelectedIndex = -1;
                        DanceNameTextBox.Focus();
                    }
                }
            }
            /// <summary>
            /// Same flow as SelectMusicFile for the cue card slot, without a duration refresh.
            /// </summary>
            public void SelectCueCardFile(object source)
            {
                string dialogTitle = "Select Cue Card File";
                if (Dance.Name != "")
                {
                    dialogTitle = dialogTitle + " for " + Dance.DisplayName;
                }
                string selectedFileName = SelectFile(dialogTitle, AppContext.CueCardDirectoryPath, AppSettings.CueCardFileFormatFilter, true, false,
                    DanceDatabase.Configuration.MaxLength_Dance_CueCardFileName, out string selectedDirectory);
                if (selectedFileName == null)
                    return;

                Log.Debug("EditDanceWindow: SelectCueCardFile: {FileName} from {Directory}", selectedFileName, selectedDirectory);
                Dance.ClearCueCardFileList();
                Dance.AddCueCardFile(new LocalFile(Dance.CueCardDirectoryPath, selectedFileName));

                AutoCompleteFileNames(Path.GetFileNameWithoutExtension(selectedFileName));
            }
            /// <summary>
            /// Same reselection rules as RemoveMusicFile, applied to the cue card list.
            /// </summary>
            public void RemoveCueCardFile(object source)
            {
                if (SelectedCueCardFile != null)
                {
                    Log.Debug("EditDanceWindow: RemoveCueCardFile: {FileName}", SelectedCueCardFile.FileName);
                    int selectedIndex = CueCardFileListView.SelectedIndex;
                    Dance.RemoveCueCardFile(SelectedCueCardFile);
                    if (selectedIndex < Dance.CueCardFileList.Count)
                    {
                        CueCardFileListView.SelectedIndex = selectedIndex;
                    }
                    else if (selectedIndex > 0)
                    {
                        CueCardFileListView.SelectedIndex = selectedIndex - 1;
                    }
                    else
                    {
                        CueCardFileListView.SelectedIndex = -1;
                        DanceNameTextBox.Focus();
                    }
                }
            }
            /// <summary>
            /// Same flow for the cue sheet. The new name also makes Dance_PropertyChanged point the
            /// cue sheet viewer at the file.
            /// </summary>
            public void SelectCueSheetFile(object source)
            {
                string dialogTitle = "Select Cue Sheet File";
                if (Dance.Name != "")
                {
                    dialogTitle = dialogTitle + " for " + Dance.DisplayName;
                }
                string selectedFileName = SelectFile(dialogTitle, AppContext.CueSheetDirectoryPath, AppSettings.CueSheetFileFormatFilter, true, false,
                    DanceDatabase.Configuration.MaxLength_Dance_CueSheetFileName, out string selectedDirectory);
                if (selectedFileName == null)
                    return;

                Log.Debug("EditDanceWindow: SelectCueSheetFile: {FileName} from {Directory}", selectedFileName, selectedDirectory);
                Dance.ClearCueSheetFileList();
                Dance.AddCueSheetFile(new LocalFile(Dance.CueSheetDirectoryPath, selectedFileName));

                AutoCompleteFileNames(Path.GetFileNameWithoutExtension(selectedFileName));
            }
            /// <summary>
            /// Same reselection rules, applied to the cue sheet list.
            /// </summary>
            public void RemoveCueSheetFile(object source)
            {
                if (SelectedCueSheetFile != null)
                {
                    Log.Debug("EditDanceWindow: RemoveCueSheetFile: {FileName}", SelectedCueSheetFile.FileName);
                    int selectedIndex = CueSheetFileListView.SelectedIndex;
                    Dance.RemoveCueSheetFile(SelectedCueSheetFile);
                    if (selectedIndex < Dance.CueSheetFileList.Count)
                    {
                        CueSheetFileListView.SelectedIndex = selectedIndex;
                    }
                    else if (selectedIndex > 0)
                    {
                        CueSheetFileListView.SelectedIndex = selectedIndex - 1;
                    }
                    else
                    {
                        CueSheetFileListView.SelectedIndex = -1;
                        DanceNameTextBox.Focus();
                    }
                }
            }
            /// <summary>
            /// Same flow for voice cues. If cues are stored in a separate file,
            /// Dance_PropertyChanged stops playback when the name changes.
            /// </summary>
            public void SelectVoiceCuesFile(object source)
            {
                string dialogTitle = "Select Voice Cues File";
                if (Dance.Name != "")
                {
                    dialogTitle = dialogTitle + " for " + Dance.DisplayName;
                }
                string selectedFileName = SelectFile(dialogTitle, AppContext.VoiceCuesDirectoryPath, AppSettings.AudioFileFormatFilter, true, false,
                    DanceDatabase.Configuration.MaxLength_Dance_VoiceCuesFileName, out string selectedDirectory);
                if (selectedFileName == null)
                    return;

                Log.Debug("EditDanceWindow: SelectVoiceCuesFile: {FileName} from {Directory}", selectedFileName, selectedDirectory);
                Dance.ClearVoiceCuesFileList();
                Dance.AddVoiceCuesFile(new LocalFile(Dance.VoiceCuesDirectoryPath, selectedFileName));

                AutoCompleteFileNames(Path.GetFileNameWithoutExtension(selectedFileName));
            }
            /// <summary>
            /// Same reselection rules, applied to the voice cues list.
            /// </summary>
            public void RemoveVoiceCuesFile(object source)
            {
                if (SelectedVoiceCuesFile != null)
                {
                    Log.Debug("EditDanceWindow: RemoveVoiceCuesFile: {FileName}", SelectedVoiceCuesFile.FileName);
                    int selectedIndex = VoiceCuesFileListView.SelectedIndex;
                    Dance.RemoveVoiceCuesFile(SelectedVoiceCuesFile);
                    if (selectedIndex < Dance.VoiceCuesFileList.Count)
                    {
                        VoiceCuesFileListView.SelectedIndex = selectedIndex;
                    }
                    else if (selectedIndex > 0)
                    {
                        VoiceCuesFileListView.SelectedIndex = selectedIndex - 1;
                    }
                    else
                    {
                        VoiceCuesFileListView.SelectedIndex = -1;
                        DanceNameTextBox.Focus();
                    }
                }
            }
            /// <summary>
            /// Same flow for voice intros. The length limit comes from the voice-intros field
            /// configuration.
            /// </summary>
            public void SelectVoiceIntrosFile(object source)
            {
                string dialogTitle = "Select Voice Intros File";
                if (Dance.Name != "")
                {
                    dialogTitle = dialogTitle + " for " + Dance.DisplayName;
                }
                string selectedFileName = SelectFile(dialogTitle, AppContext.VoiceIntrosDirectoryPath, AppSettings.AudioFileFormatFilter, true, false,
                    DanceDatabase.Configuration.MaxLength_Dance_VoiceIntrosFile, out string selectedDirectory);
                if (selectedFileName == null)
                    return;

                Log.Debug("EditDanceWindow: SelectVoiceIntrosFile: {FileName} from {Directory}", selectedFileName, selectedDirectory);
                Dance.ClearVoiceIntrosFileList();
                Dance.AddVoiceIntrosFile(new LocalFile(Dance.VoiceIntrosDirectoryPath, selectedFileName));

                AutoCompleteFileNames(Path.GetFileNameWithoutExtension(selectedFileName));
            }
            /// <summary>
            /// Same reselection rules, applied to the voice intros list.
            /// </summary>
            public void RemoveVoiceIntrosFile(object source)
            {
                if (SelectedVoiceIntrosFile != null)
                {
                    Log.Debug("EditDanceWindow: RemoveVoiceIntrosFile: {FileName}", SelectedVoiceIntrosFile.FileName);
                    int selectedIndex = VoiceIntrosFileListView.SelectedIndex;
                    Dance.RemoveVoiceIntrosFile(SelectedVoiceIntrosFile);
                    if (selectedIndex < Dance.VoiceIntrosFileList.Count)
                    {
                        VoiceIntrosFileListView.SelectedIndex = selectedIndex;
                    }
                    else if (selectedIndex > 0)
                    {
                        VoiceIntrosFileListView.SelectedIndex = selectedIndex - 1;
                    }
                    else
                    {
                        VoiceIntrosFileListView.SelectedIndex = -1;
                        DanceNameTextBox.Focus();
                    }
                }
            }
            /// <summary>
            /// Unlike the other file types, videos are appended rather than replacing the list,
            /// several can be chosen at once, and no folder check, copy or move is done.
            /// </summary>
            public void AddVideoFile(object source)
            {
                //
                // Show the open file dialog window
                //

                var fileDialog = new OpenFileDialog();
                fileDialog.Title = "Select Video File";
                if (Dance.Name != "")
                {
                    fileDialog.Title = fileDialog.Title + " for " + Dance.DisplayName;
                }
                fileDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.VideoDirectoryPath);
                fileDialog.Filter = AppSettings.VideoFileFormatFilter;
                fileDialog.CheckFileExists = false;
                fileDialog.Multiselect = true;

                // Pre-fills the dialog with the music file's name changed to .mp4 when such a file
                // exists in the video folder, for example Waltz.mp3 suggests Waltz.mp4.
                if (Dance.MusicFileName.Length > 0)
                {
                    string suggestedFileName = Path.ChangeExtension(Dance.MusicFileName, ".mp4");
                    if (File.Exists(Path.Combine(AppContext.VideoDirectoryPath, suggestedFileName)))
                    {
                        fileDialog.FileName = suggestedFileName;
                    }
                }

                while (true)
                {
                    if (Utility.ShowFileDialog(fileDialog) == false)
                    {
                        return;
                    }

                    // Each chosen file is added, selected and scrolled into view in turn, so the
                    // last one ends up selected. Each also triggers auto-completion from its own
                    // base name.
                    foreach (string filename in fileDialog.FileNames)
                    {
                        Log.Debug("EditDanceWindow: AddVideoFile: {FileName}", filename);
                        // FileNames holds full paths, and the path is passed as given together
                        // with the video folder.
                        var localfile = new LocalFile(AppContext.VideoDirectoryPath, filename);
                        Dance.AddVideoFile(localfile);
                        VideoFileListView.SelectedItem = localfile;
                        VideoFileListView.ScrollIntoView(VideoFileListView.SelectedItem);

                        AutoCompleteFileNames(Path.GetFileNameWithoutExtension(filename));
                    }
                    break;
                }
            }
            /// <summary>
            /// Same reselection rules as the other remove methods, except focus stays where it is
            /// when the list becomes empty.
            /// </summary>
            public void RemoveVideoFile(object? source)
            {
                if (SelectedVideoFile != null)
                {
                    Log.Debug("EditDanceWindow: RemoveVideoFile: {FileName}", SelectedVideoFile.FileName);
                    int selectedIndex = VideoFileListView.SelectedIndex;
                    Dance.RemoveVideoFile(SelectedVideoFile);
                    if (selectedIndex < Dance.VideoFileList.Count)
                    {
                        VideoFileListView.SelectedIndex = selectedIndex;
                    }
                    else if (selectedIndex > 0)
                    {
                        VideoFileListView.SelectedIndex = selectedIndex - 1;
                    }
                    else
                    {
                        VideoFileListView.SelectedIndex = -1;
                    }
                }
            }
            /// <summary>
            /// Moves the selected video one place earlier. Reselecting afterwards keeps the moved
            /// item highlighted and visible.
            /// </summary>
            public void MoveVideoFileUp(object source)
            {
                if (SelectedVideoFile != null)
                {
                    Dance.MoveVideoFile(SelectedVideoFile, -1);
                    VideoFileListView.SelectedItem = SelectedVideoFile;
                    VideoFileListView.ScrollIntoView(VideoFileListView.SelectedItem);
                }
            }
            /// <summary>
            /// Same as MoveVideoFileUp, but one place later.
            /// </summary>
            public void MoveVideoFileDown(object source)
            {
                if (SelectedVideoFile != null)
                {
                    Dance.MoveVideoFile(SelectedVideoFile, 1);
                    VideoFileListView.SelectedItem = SelectedVideoFile;
                    VideoFileListView.ScrollIntoView(VideoFileListView.SelectedItem);
                }
            }
            public void SelectStandardizedCueSheet(object source)
            {
                string dialogTitle = "Select Standardized Sheet File";
                if (Dance.Name != "")
                {
                    dialogTitle = dialogTitle + " for " + Dance.DisplayName;
                }
                string selectedFileName = SelectFile(dialogTitle, AppContext.CueSheetDirectoryPath,
                    AppSettings.CueSheetFileFormatFilter, true, false,
                    DanceDatabase.Configuration.MaxLength_Dance_StandardizedCueSheet,
                    out string selectedDirectory);
                if (selectedFileName == null)
                    return;

                Log.Debug("EditDanceWindow: SelectStandardizedCueSheetFile: {FileName} from {Directory}", selectedFileName, selectedDirectory);
                Dance.ClearStandardizedCueSheetFileList();
                Dance.AddStandardizedCueSheetFile(new LocalFile(Dance.CueSheetDirectoryPath, selectedFileName));

                AutoCompleteFileNames(Path.GetFileNameWithoutExtension(selectedFileName));
            }
            public void RemoveStandardizedCueSheetFile(object source)
            {
                if (SelectedStandardizedCueSheetFile != null)
                {
                    Log.Debug("EditDanceWindow: RemoveStandardizedCueSheetFile: {FileName}", SelectedStandardizedCueSheetFile.FileName);
                    int selectedIndex = StandardizedCueSheetFileListView.SelectedIndex;
                    Dance.RemoveStandardizedCueSheetFile(SelectedStandardizedCueSheetFile);
                    if (selectedIndex < Dance.StandardizedCueSheetFileList.Count)
                    {
                        StandardizedCueSheetFileListView.SelectedIndex = selectedIndex;
                    }
                    else if (selectedIndex > 0)
                    {
                        StandardizedCueSheetFileListView.SelectedIndex = selectedIndex - 1;
                    }
                    else
                    {
                        StandardizedCueSheetFileListView.SelectedIndex = -1;
                        DanceNameTextBox.Focus();
                    }
                }
            }
            /// <summary>
            /// Moves only when not already at the last item and the unsaved-changes prompt allows
            /// it. The check runs before moving, so a cancel leaves the view position unchanged.
            /// The prompt inside LoadDance then finds the dance already saved or reverted.
            /// </summary>
            public void NextDance()
            {
                if (View != null)
                {
                    if (View.CurrentPosition < View.Count - 1 && PromptDiscardUnsavedChanges())
                    {
                        View.MoveCurrentToNext();
                        if (View.CurrentItem != null)
                        {
                            LoadDance(View.CurrentItem as Dance, View);
                        }
                    }
                }
            }
            /// <summary>
            /// Mirror of NextDance, stopping at position 0.
            /// </summary>
            public void PreviousDance()
            {
                if (View != null)
                {
                    if (View.CurrentPosition > 0 && PromptDiscardUnsavedChanges())
                    {
                        View.MoveCurrentToPrevious();
                        if (View.CurrentItem != null)
                        {
                            LoadDance(View.CurrentItem as Dance, View);
                        }
                    }
                }
            }
            /// <summary>
            /// Command entry points that log and delegate. SaveChangesAndNext and
            /// SaveChangesAndPrevious call the parameterless versions directly.
            /// </summary>
            public void NextDance(object source)
            {
                Log.Debug("EditDanceWindow: NextDance");
                NextDance();
            }
            public void PreviousDance(object source)
            {
                Log.Debug("EditDanceWindow: PreviousDance");
                PreviousDance();
            }
            private void DiscardChanges(object source)
            {
                DiscardChanges();
            }
            /// <summary>
            /// Overwrites the working copy with the baseline. The window-side counts are then reset
            /// with the same -1 rule LoadDance uses, since their setters do not watch the dance.
            /// </summary>
            public void DiscardChanges()
            {
                Log.Debug("EditDanceWindow: DiscardChanges");
                Dance.Update(OriginalDance);

                PhaseNumeric = Dance.PhaseNumeric;
                SubPhase = Dance.SubPhase;
                PlusCount = Dance.PlusCount;
                UnphasedCount = Dance.UnphasedCount;
                // Example: a baseline with plus count 0 and unphased count 0 brings both window
                // fields back to -1, while the dance keeps 0.
                if (UnphasedCount == 0)
                {
                    UnphasedCount = -1;
                    if (PlusCount == 0)
                    {
                        PlusCount = -1;
                    }
                }

                DanceNameTextBox.Focus();
                Notify("Dance");
            }
            private void DiscardChangesAndClose(object source)
            {
                DiscardChangesAndClose();
            }
            /// <summary>
            /// Reverts before closing, so the Closing handler's prompt finds no difference and the
            /// window closes without asking.
            /// </summary>
            public void DiscardChangesAndClose()
            {
                Log.Debug("EditDanceWindow: DiscardChangesAndClose");
                Dance.Update(OriginalDance);
                Notify("Dance");
                Close();
            }
            /// <summary>
            /// Returns true when the edits were accepted. Regular dances need confirmation of any
            /// new categories and a successful database save; dances waiting for import skip the
            /// database entirely. On success the baseline, the comparator and any play window
            /// showing the same Id receive the edits.
            /// </summary>
            public bool SaveChanges()
            {
                bool success;

                if (Dance.Id != Dance.ImportDanceId)
                {
                    // Ask about making new categories

                    List<Category> newCategories = new List<Category>(Dance.CategoryList.Count);
                    foreach (Category category in Dance.CategoryList)
                    {
                        // Categories typed in but not yet in the database carry the new-category
                        // Id. They are collected so the user can confirm creating them.
                        if (category.Id == Category.NewCategoryId)
                        {
                            newCategories.Add(category);
                        }
                    }
                    if (newCategories.Count > 0)
                    {
                        Controls.CustomDialogBox customDialogBox;
                        if (newCategories.Count > 1)
                        {
                            customDialogBox = new Controls.CustomDialogBox("Create New Categories", CustomDialogButton.YesNo,
                                "Create the following categories?");
                        }
                        else
                        {
                            customDialogBox = new Controls.CustomDialogBox("Create New Category", CustomDialogButton.YesNo,
                                "Create the following category?");
                        }
                        customDialogBox.SetDisplayListInfo(AddCategoryColumnLayout, AppContext.CreateCategoryColumnCollection(),
                            newCategories, true);
                        customDialogBox.ShowDialog();
                        // Any answer other than Yes aborts the whole save and returns false, so
                        // nothing is written and nothing is synced.
                        switch (customDialogBox.Choice)
                        {
                            case CustomDialogChoice.Yes:
                                break;
                            default:  // No or Cancel
                                return false;  // Cancel!
                        }
                    }

                    // If dance has been fixed, update database
                    if (!Dance.NeedsFixing && OriginalDance.NeedsFixing)
                    {
                        // Remove the original dance from the FixesNeeded table
                        DanceDatabase.RemoveFixesNeededRecords(Dance, false);
                    }

                    // Update the name of the last category for a potential subsequently new Dance
                    if (Dance.CategoryList[0].Name != OriginalDance.CategoryList[0].Name)
                    {
                        // Uses the first category of both dances, so each must have at least one
                        // category here.
                        LastCategoryName = Dance.CategoryList[0].Name;
                    }
                    else
                    {
                        LastCategoryName = null;
                    }

                    // The false argument is passed through unchanged; its meaning is defined by
                    // SaveToDatabase.
                    success = DanceDatabase.SaveToDatabase(Dance, false);
                }
                else
                {
                    // Importing a dance, no database update
                    success = true;
                }

                if (success)
                {
                    // The edits are copied into the baseline and then back, so both objects end up
                    // equal and later unsaved-change checks report nothing. For an import dance
                    // this is the only place the caller's object receives the edits.
                    OriginalDance.Update(Dance);
                    Dance.Update(OriginalDance);
                    // After the first save of a new dance, ComparatorDance changes from null to
                    // the baseline.
                    ComparatorDance = OriginalDance;
                    Notify("Dance");
                    Notify("OriginalDance");
                    Notify("ComparatorDance");
                    // If the play window is running the same dance, update it, too
                    if ((App.PlayWindow != null) && (Dance.Id == App.PlayWindow.Dance.Id))
                    {
                        // The play window is matched by Id, and both its baseline and its working
                        // dance are overwritten, replacing any unsaved edits it had.
                        App.PlayWindow.OriginalDance.Update(Dance);
                        App.PlayWindow.Dance.Update(Dance);
                    }
                }

                return success;
            }
            /// <summary>
            /// Focus returns to the name box whether or not the save succeeded.
            /// </summary>
            public void SaveChanges(object source)
            {
                Log.Debug("EditDanceWindow: SaveChanges");
                SaveChanges();
                DanceNameTextBox.Focus();
            }
            /// <summary>
            /// A failed or cancelled save keeps the window open with the edits.
            /// </summary>
            public void SaveChangesAndClose(object source)
            {
                Log.Debug("EditDanceWindow: SaveChangesAndClose");
 
                if (SaveChanges())
                {
                    Close();
                }
            }
            /// <summary>
            /// NextDance prompts again, but the dance has just been saved, so it normally moves
            /// straight on.
            /// </summary>
            public void SaveChangesAndNext(object source)
            {
                Log.Debug("EditDanceWindow: SaveChangesAndNext");

                if (SaveChanges())
                {
                    NextDance();
                }
            }
            public void SaveChangesAndPrevious(object source)
            {
                Log.Debug("EditDanceWindow: SaveChangesAndPrevious");

                if (SaveChanges())
                {
                    PreviousDance();
                }
            }
            /// <summary>
            /// Starts a blank dance with no view, so next and previous do nothing until another
            /// dance is loaded from a list.
            /// </summary>
            public void SaveChangesAndNew(object source)
            {
                Log.Debug("EditDanceWindow: SaveChangesAndNew");
                if (SaveChanges())
                {
                    LoadDance(new Dance(), null);
                }
            }
            /// <summary>
            /// Wraps the working copy, including unsaved edits, in a one-item view, because the
            /// export window takes a collection view.
            /// </summary>
            private void ExportDance(object source)
            {
                Log.Debug("EditDanceWindow: ExportDance");

                var danceCollection = new ObservableCollection<Dance>();
                danceCollection.Add(Dance);

                var collectionViewSource = new CollectionViewSource();
                collectionViewSource.Source = danceCollection;
                var danceCollectionView = collectionViewSource.View as ListCollectionView;

                // Open the export dances window for this dance
                App.ActivateExportDancesWindow(danceCollectionView);
            }
            /// <summary>
            /// Runs only after unsaved edits are saved or dropped. The copy gets a unique name, a
            /// new-dance Id and a playlist reference count of 0, then is loaded with no view.
            /// LoadDance clears the copy's baseline object, so the loaded copy shows as unsaved
            /// until it is saved.
            /// </summary>
            private void CopyDance(object source)
            {
                Log.Debug("EditDanceWindow: CopyDance");

                // Ask about unsaved changes
                if (PromptDiscardUnsavedChanges())
                {
                    Dance newDance = Dance.Copy();
                    newDance.PlaylistReferenceCount = 0;
                    // Suffixes are tried in order " (Copy)", " (Copy 2)", " (Copy 3)" and so on,
                    // checked against every dance name in AppContext.DanceList. For example, if
                    // "Waltz (Copy)" exists, the copy becomes "Waltz (Copy 2)".
                    int which = 1;
                    while (true)
                    {
                        if (which == 1)
                        {
                            newDance.Name = Dance.Name + " (Copy)";
                        }
                        else
                        {
                            newDance.Name = Dance.Name + " (Copy " + which.ToString() + ")";
                        }
                        if (AppContext.DanceList.Any(x => x.Name == newDance.Name))
                        {
                            // This name already exists, try again
                            which++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Marking it as new makes LoadDance treat it as unsaved, and the title reads
                    // "Adding ...".
                    newDance.Id = Dance.NewDanceId;
                    LoadDance(newDance, null);
                }
            }
            private void Close(object source)
            {
                Close();
            }
            /// <summary>
            /// Runs every 50 ms while playing or paused, mirroring the player's right-channel delay
            /// into VoiceCuesDelayInMilliseconds. The Stopped branch of DancePlayerState later
            /// stores that value in the dance.
            /// </summary>
            private void Timer_Tick(System.Object? sender, EventArgs e)
            {
                if (DancePlayerState != PlayingState.Stopped)
                {
                    // Whole milliseconds only: a delay of 120.7 ms is truncated to 120.
                    VoiceCuesDelayInMilliseconds = (int)DancePlayer.RightChannelDelay.TotalMilliseconds;
                }
            }
            /// <summary>
            /// Turns music on and leaves the voice channel as it was. From Stopped or both paused
            /// this gives music-only, from voice-only it gives both, and it does nothing if music
            /// is already playing.
            /// </summary>
            private void PlayMusic()
            {
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                    case PlayingState.MusicAndVoicePaused:
                        DancePlayerState = PlayingState.PlayingMusicVoicePaused;
                        break;
                    case PlayingState.PlayingVoiceMusicPaused:
                        DancePlayerState = PlayingState.PlayingMusicAndVoice;
                        break;
                    case PlayingState.PlayingMusicVoicePaused:
                    case PlayingState.PlayingMusicAndVoice:
                        break;
                }
            }
            /// <summary>
            /// Mirror of PlayMusic for the voice channel.
            /// </summary>
            private void PlayCues()
            {
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                    case PlayingState.MusicAndVoicePaused:
                        DancePlayerState = PlayingState.PlayingVoiceMusicPaused;
                        break;
                    case PlayingState.PlayingMusicVoicePaused:
                        DancePlayerState = PlayingState.PlayingMusicAndVoice;
                        break;
                    case PlayingState.PlayingVoiceMusicPaused:
                    case PlayingState.PlayingMusicAndVoice:
                        break;
                }
            }
            /// <summary>
            /// Always asks for both channels. If coming from Stopped, the setter rebuilds the
            /// player first.
            /// </summary>
            private void PlayBoth()
            {
                DancePlayerState = PlayingState.PlayingMusicAndVoice;
            }
            /// <summary>
            /// Pauses music and keeps voice as it was: both playing becomes voice-only, and
            /// music-only becomes both paused. It never stops.
            /// </summary>
            private void PauseMusic()
            {
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                    case PlayingState.PlayingVoiceMusicPaused:
                    case PlayingState.MusicAndVoicePaused:
                        break;
                    case PlayingState.PlayingMusicVoicePaused:
                        DancePlayerState = PlayingState.MusicAndVoicePaused;
                        break;
                    case PlayingState.PlayingMusicAndVoice:
                        DancePlayerState = PlayingState.PlayingVoiceMusicPaused;
                        break;
                }
            }
            /// <summary>
            /// Mirror of PauseMusic for the voice channel.
            /// </summary>
            private void PauseCues()
            {
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                    case PlayingState.PlayingMusicVoicePaused:
                    case PlayingState.MusicAndVoicePaused:
                        break;
                    case PlayingState.PlayingVoiceMusicPaused:
                        DancePlayerState = PlayingState.MusicAndVoicePaused;
                        break;
                    case PlayingState.PlayingMusicAndVoice:
                        DancePlayerState = PlayingState.PlayingMusicVoicePaused;
                        break;
                }
            }
            /// <summary>
            /// Pauses every playing channel, for example voice-only becomes both paused. It does
            /// nothing when stopped or already fully paused.
            /// </summary>
            private void PauseBoth()
            {
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                    case PlayingState.MusicAndVoicePaused:
                        break;
                    case PlayingState.PlayingMusicVoicePaused:
                    case PlayingState.PlayingVoiceMusicPaused:
                    case PlayingState.PlayingMusicAndVoice:
                        DancePlayerState = PlayingState.MusicAndVoicePaused;
                        break;
                }
            }
            /// <summary>
            /// Any non-stopped state goes to Stopped, which writes the delay back into the dance.
            /// The next play rebuilds the player.
            /// </summary>
            private void StopMusicAndCues()
            {
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                        break;
                    case PlayingState.PlayingMusicVoicePaused:
                    case PlayingState.PlayingVoiceMusicPaused:
                    case PlayingState.MusicAndVoicePaused:
                    case PlayingState.PlayingMusicAndVoice:
                        DancePlayerState = PlayingState.Stopped;
                        break;
                }
            }
            /// <summary>
            /// Toggles music on or off based on the current state. Example: Stopped, then
            /// TogglePlayMusic gives music-only, then TogglePlayVoice gives both, then
            /// TogglePlayBoth gives both paused.
            /// </summary>
            private void TogglePlayMusic(object source)
            {
                Log.Debug("EditDanceWindow: TogglePlayMusic State: {@State}", DancePlayerState);
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                    case PlayingState.PlayingVoiceMusicPaused:
                    case PlayingState.MusicAndVoicePaused:
                        PlayMusic();
                        break;
                    case PlayingState.PlayingMusicVoicePaused:
                    case PlayingState.PlayingMusicAndVoice:
                        PauseMusic();
                        break;
                }
            }
            /// <summary>
            /// Toggles the voice channel in the same way TogglePlayMusic toggles music.
            /// </summary>
            private void TogglePlayVoice(object source)
            {
                Log.Debug("EditDanceWindow: TogglePlayVoice State: {@State}", DancePlayerState);
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                    case PlayingState.PlayingMusicVoicePaused:
                    case PlayingState.MusicAndVoicePaused:
                        PlayCues();
                        break;
                    case PlayingState.PlayingVoiceMusicPaused:
                    case PlayingState.PlayingMusicAndVoice:
                        PauseCues();
                        break;
                }

            }
            /// <summary>
            /// Starts both channels from any state except both playing, which it pauses instead of
            /// stopping.
            /// </summary>
            private void TogglePlayBoth(object source)
            {
                Log.Debug("EditDanceWindow: TogglePlayBoth State: {@State}", DancePlayerState);
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                    case PlayingState.PlayingMusicVoicePaused:
                    case PlayingState.PlayingVoiceMusicPaused:
                    case PlayingState.MusicAndVoicePaused:
                        PlayBoth();
                        break;
                    case PlayingState.PlayingMusicAndVoice:
                        PauseBoth();
                        break;
                }

            }  
            /// <summary>
            /// The only command that fully stops playback.
            /// </summary>
            private void Stop(object source)
            {
                Log.Debug("EditDanceWindow: Stop State: {@State}", DancePlayerState);
                switch (DancePlayerState)
                {
                    case PlayingState.Stopped:
                        break;
                    case PlayingState.PlayingMusicVoicePaused:
                    case PlayingState.PlayingVoiceMusicPaused:
                    case PlayingState.MusicAndVoicePaused:
                    case PlayingState.PlayingMusicAndVoice:
                        StopMusicAndCues();
                        break;
                }
            }
            /// <summary>
            /// Validates the picked date with the dance. Invalid dates turn the border red and move
            /// the calendar display to today; valid dates restore the original border.
            /// </summary>
            private void ReleaseDateChanged(object sender, SelectionChangedEventArgs e)
            {
                if ((e.AddedItems.Count > 0) && (e.AddedItems[0] is DateTime))
                {
                    var newDate = (DateTime)e.AddedItems[0];
                    // The date is checked but not assigned here, so storing it is left to whatever
                    // binding the picker uses.
                    if (Dance.IsReleaseDateValid(newDate))
                    {
                        ReleaseDatePicker.BorderBrush = DatePickerBorderBrush;

                        // If the system converts a "0" date to a DateTime, it sets
                        // it to 1/1/0001, so reset the DisplayDate to today.
                        if (newDate.Ticks == 0)
                        {
                            ReleaseDatePicker.DisplayDate = DateTime.Now;
                        }
                    }
                    else
                    {
                        // A new brush is created on each invalid pick, and the saved default brush
                        // is kept untouched for restoring later.
                        ReleaseDatePicker.BorderBrush = new SolidColorBrush(Colors.Red);
                        ReleaseDatePicker.DisplayDate = DateTime.Now;
                    }
                }
            }
            /// <summary>
            /// Sorts dropped files by extension into the cue card, cue sheet and music slots, after
            /// HandleSelectedFile applies the same folder checks as the picker. Other extensions
            /// are ignored, and no auto-completion runs. When several files of one type are
            /// dropped, each accepted one replaces the previous, so the last one wins.
            /// </summary>
            private void EditWindow_Drop(object sender, DragEventArgs e)
            {
                // If the user has dropped some files
                if (e.Data.GetData(DataFormats.FileDrop) is string[] fileNames)
                {
                    // Process files...
                    foreach (string file in fileNames)
                    {
                        // Lower-casing makes ".PDF" and ".pdf" match the same case. Voice cues and
                        // videos are not handled here, even though they can use the same
                        // extensions.
                        string fileExtension = Path.GetExtension(file).ToLower();
                        switch (fileExtension)
                        {
                            case ".rtf":
                                if (HandleSelectedFile(AppContext.CueCardDirectoryPath, DanceDatabase.Configuration.MaxLength_Dance_CueCardFileName, file))
                                {
                                    Dance.ClearCueCardFileList();
                                    Dance.AddCueCardFile(new LocalFile(Dance.CueCardDirectoryPath, Path.GetFileName(file)));
                                }
                                break;
                            case ".pdf":
                                if (HandleSelectedFile(AppContext.CueSheetDirectoryPath, DanceDatabase.Configuration.MaxLength_Dance_CueSheetFileName, file))
                                {
                                    Dance.ClearCueSheetFileList();
                                    Dance.AddCueSheetFile(new LocalFile(Dance.CueSheetDirectoryPath, Path.GetFileName(file)));
                                }
                                break;
                            case ".mp3":
                                // A dropped .mp3 always goes to the music slot and refreshes the
                                // duration, just as choosing one in the picker does.
                                if (HandleSelectedFile(AppContext.MusicDirectoryPath, DanceDatabase.Configuration.MaxLength_Dance_MusicFileName, file))
                                {
                                    Dance.ClearMusicFileList();
                                    Dance.AddMusicFile(new LocalFile(Dance.MusicDirectoryPath, Path.GetFileName(file)));
                                    SetAudioInfo();
                                }
                                break;
                        }
                    }
                }
            }
    } // Class EditDanceWindow
} // Namespace DanceWizard
