/*
 * Plays one dance at a time through a DancePlayer and keeps the rest of the window in step with
 * it. LoadDance works on a copy of the dance, with OriginalDance holding the saved one, and builds
 * the player, cue sheets and cue list; UnloadDance stops the dance, writes the cue timing and
 * disposes the player. All starting, pausing and stopping goes through the DancePlayerState
 * setter, which logs the history when the state reaches Stopped. Player stops and remote commands
 * are queued to the Dispatcher, and a quarter-second clock tick refreshes the time and the cue
 * highlighting. CueCardTiming holds the cue line and timing file format.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NAudio.Wave;
using Serilog;
using DanceWizard.Controls;
using DanceWizard.RemoteControl;
using DanceWizard.RemoteControl.X10;

namespace DanceWizard
{
    // The Play window plays a dance: its music and voice cues (DancePlayer), with its cue card
    // (highlighted as the music passes the cues' times, and timed in the Timing mode), cue sheets,
    // video and details; it logs the dance to the history, marks fixes needed, plays from bookmarks,
    // moves through the playlist and acts on the buttons of the remote control.

    public partial class PlayWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so that bindings and the command buttons read the named property
        /// again.
        /// </summary>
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
        /// Each reads through App on every get, so it gives the application's current objects
        /// rather than copies taken when the window opened.
        /// </summary>
        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        // Commands
        public OperationCommand TogglePlayBothCommand { get; private set; }
        public OperationCommand TogglePlayMusicCommand { get; private set; }
        public OperationCommand TogglePlayVoiceCommand { get; private set; }
        public OperationCommand StopCommand { get; private set; }
        public OperationCommand ToggleVoiceIntroCommand { get; private set; }
        public OperationCommand PreviousEntryCommand { get; private set; }
        public OperationCommand NextEntryCommand { get; private set; }
        public OperationCommand CueCardModeCommand { get; private set; }     // The Timing and Testing modes
        public OperationCommand MarkCueCommand { get; private set; }
        public OperationCommand PlayFromBookmarkCommand { get; private set; }
        public OperationCommand EditBookmarksCommand { get; private set; }
        public OperationCommand MarkFixNeededCommand { get; private set; }
        public OperationCommand RemoveFixNeededCommand { get; private set; }
        public OperationCommand PlayVideoCommand { get; private set; }
        public OperationCommand PauseVideoCommand { get; private set; }
        public OperationCommand StopVideoCommand { get; private set; }
        public OperationCommand SaveChangesCommand { get; private set; }
        public OperationCommand CloseCommand { get; private set; }

        // Private Constants
        private const double HistoryLoggingThreshold = 0.5;     // Part of the music that must have played for the dance to be logged
        private const int RemoteVolumeStep = 4;                 // The volumes are kept in steps of 4%
        private const int RemoteSpeedStep = 5;                  // Half an RPM
        private const int MinimumPlaySpeed = 360;               // Same range as the speed slider
        private const int MaximumPlaySpeed = 540;
        /// <summary>
        /// In the Skip mode, Up and Down move the position by this amount.
        /// </summary>
        private static readonly TimeSpan RemoteSkipTime = TimeSpan.FromSeconds(5);
        /// <summary>
        /// A PlaybackStopped within this margin of the end counts as the end of the music and stops
        /// the dance.
        /// </summary>
        private static readonly TimeSpan EndOfMusicMargin = TimeSpan.FromSeconds(1);

        // Private Variables
        private DancePlayer DancePlayer;
        /// <summary>
        /// Not null only while a voice intro is playing. IsVoiceIntroPlaying is derived from it,
        /// and StopVoiceIntro disposes the player and clears it.
        /// </summary>
        private AudioPlayer VoiceIntrosPlayer;
        /// <summary>
        /// Backing field of DancePlayerState. It is written directly, without the setter's side
        /// effects, when a player is created or disposed and when playing fails.
        /// </summary>
        private PlayingState __DancePlayerState;
        /// <summary>
        /// Also the position reported by CurrentTime whenever the music is not sounding.
        /// </summary>
        private TimeSpan PausedTime;                            // Where playing goes on from while stopped or paused
        private bool __IsMusicMuted;
        private bool __IsVoiceMuted;
        private CueCardMode __CueCardMode;
        private RemoteCommandMode __RemoteCommandMode;
        private Bookmark __SelectedBookmark;
        private FixNeeded __SelectedFixNeeded;
        private LocalFile __SelectedVideoFile;
        /// <summary>
        /// One Cue per non-blank line of the cue card, in text order. A cue's CueListIndex is both
        /// its position here and its number in the cue timing file.
        /// </summary>
        private readonly List<Cue> CueList = new List<Cue>();
        private int NextCueIndex;                               // The cue the Timing mode times next
        /// <summary>
        /// The current cue index and highlight flag that UpdateCueHighlighting last drew. It
        /// redraws only when either of them changes; -1 means no cue is current.
        /// </summary>
        private int HighlightedCueIndex;
        private bool CueHighlightingEnabled;
        /// <summary>
        /// Set by MarkCue. WriteCueTiming writes only while this is set and then clears it, so
        /// repeated calls write the file once.
        /// </summary>
        private bool CueTimingChanged;
        /// <summary>
        /// The processors this window has hooked, kept so that exactly these are unhooked even
        /// after AppContext's list has changed.
        /// </summary>
        private readonly List<RemoteCommandProcessor> SubscribedRemoteProcessors = new List<RemoteCommandProcessor>();

        #region Properties

        // Dance properties
        public Dance OriginalDance { get; private set; }
        /// <summary>
        /// The working copy that this window edits. OriginalDance keeps the saved state, and
        /// SaveChanges copies Dance into it after writing to the database.
        /// </summary>
        public Dance Dance { get; private set; }
        public PlaylistEntry PlaylistEntry { get; private set; }
        public CueCard CueCard { get; private set; }

        /// <summary>
        /// Uses the playlist entry's annotated name when the dance was played from the playlist,
        /// and the dance's display name otherwise.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                if (Dance == null)
                {
                    return "Play";
                }
                return "Playing " + (PlaylistEntry != null ? PlaylistEntry.AnnotatedName : Dance.DisplayName);
            }
        }

        public PlayingState DancePlayerState
        {
            get { return __DancePlayerState; }
            set
            {
                // A change takes effect only when the value differs and a loaded player exists.
                // Otherwise the value is dropped; for example, Play with no player does nothing.
                if ((value != __DancePlayerState) && (DancePlayer != null) && DancePlayer.IsLoaded)
                {
                    PlayingState oldState = __DancePlayerState;
                    // The position is read before the state changes, because CurrentTime reads the
                    // live player while playing and PausedTime otherwise. This value is where a
                    // pause resumes and what LogDanceHistory measures.
                    TimeSpan playedTime = CurrentTime;
                    __DancePlayerState = value;
                    try
                    {
                        switch (value)
                        {
                            case PlayingState.Stopped:
                                // Stopping resets the resume point, so the next Play starts at
                                // 0:00. The output fades out over the configured time when fading
                                // is enabled.
                                PausedTime = TimeSpan.Zero;
                                DancePlayer.Stop(AppSettings.AudioFadeOutOnStopEnabled ? AppSettings.AudioFadeOutOnStopTime : TimeSpan.Zero);
                                break;
                            case PlayingState.MusicAndVoicePaused:
                                // Stop the output where it is, so the position stands still while paused
                                PausedTime = playedTime;
                                DancePlayer.Stop();
                                break;
                            case PlayingState.PlayingVoiceMusicPaused:
                                // StartPlaying gets the old state so it can tell a resume from
                                // stopped or paused, which seeks to PausedTime, from a change of
                                // which streams sound.
                                StartPlaying(oldState, (isMusicPaused: true, isVoicePaused: false));
                                break;
                            case PlayingState.PlayingMusicVoicePaused:
                                StartPlaying(oldState, (isMusicPaused: false, isVoicePaused: true));
                                break;
                            case PlayingState.PlayingMusicAndVoice:
                                StartPlaying(oldState, (isMusicPaused: false, isVoicePaused: false));
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure falls back to Stopped at the start, so the commands and
                        // later calls see Stopped rather than the state that was requested.
                        Log.Error("PlayWindow: Player state {State} Exception: {@Exception}", value, ex);
                        __DancePlayerState = PlayingState.Stopped;
                        PausedTime = TimeSpan.Zero;
                        DancePlayer.Stop();
                        _ = CustomDialogBox.ShowDialog("Audio Player Failure", CustomDialogButton.OK,
                            "Error playing the music.", ex.Message);
                    }
                    // These notifications are also raised after a failure, so the buttons and the
                    // time display show the fallback Stopped state.
                    Notify("DancePlayerState");
                    Notify("CurrentTime");
                    Notify("TimeRemaining");

                    // Stop, end of music, remote Stop, UnloadDance and a playing failure all
                    // arrive here with the position from before the stop. LogDanceHistory decides
                    // whether enough was played.
                    if (__DancePlayerState == PlayingState.Stopped)
                    {
                        LogDanceHistory(playedTime);
                    }
                }
            }
        }

        // Position in the music; moving it moves the playing
        public TimeSpan CurrentTime
        {
            get
            {
                if (DancePlayer == null)
                {
                    return TimeSpan.Zero;
                }
                // While sounding, the player's live position is used; otherwise PausedTime, which
                // is where playing resumes.
                TimeSpan time = IsPlaying ? DancePlayer.CurrentTime : PausedTime;
                // Capped at TotalTime, so the display never runs past the end. For example, a
                // position of 3:05.2 on a 3:05 track reads 3:05.
                return time < DancePlayer.TotalTime ? time : DancePlayer.TotalTime;
            }
            set
            {
                if (DancePlayer != null)
                {
                    // Clamped into 0..TotalTime. For example, skipping back 5 s at 0:03 lands on
                    // 0:00, and skipping past the end lands on TotalTime.
                    TimeSpan time = value > TimeSpan.Zero ? value : TimeSpan.Zero;
                    if (time > DancePlayer.TotalTime)
                    {
                        time = DancePlayer.TotalTime;
                    }
                    // While sounding, the player seeks at once. While stopped or paused only
                    // PausedTime moves, and StartPlaying seeks there when playing resumes.
                    if (IsPlaying)
                    {
                        DancePlayer.CurrentTime = time;
                    }
                    else
                    {
                        PausedTime = time;
                    }
                    Notify("CurrentTime");
                    Notify("TimeRemaining");
                    // After a jump the highlighted cue follows the new position at once, without
                    // waiting for the next clock tick.
                    UpdateCueHighlighting();
                }
            }
        }

        public TimeSpan TotalTime
        {
            // Zero until a player is loaded.
            get { return DancePlayer != null ? DancePlayer.TotalTime : TimeSpan.Zero; }
        }

        // Time the rest of the music takes at the dance's play speed
        public TimeSpan TimeRemaining
        {
            get
            {
                // Zero when no dance is loaded or when the position has reached the end; otherwise
                // Dance.ComputeEffectiveTime is given the music time still to play.
                if (Dance == null || TotalTime <= CurrentTime)
                {
                    return TimeSpan.Zero;
                }
                return Dance.ComputeEffectiveTime(TotalTime - CurrentTime);
            }
        }

        public bool IsMusicMuted
        {
            get { return __IsMusicMuted; }
            set
            {
                __IsMusicMuted = value;
                if (DancePlayer != null)
                {
                    // The player takes both mute flags as one pair, so each setter passes the
                    // other stored flag unchanged. With no player the flags are only stored, and
                    // LoadDancePlayer applies them.
                    DancePlayer.IsMuted = (__IsMusicMuted, __IsVoiceMuted);
                }
                Notify("IsMusicMuted");
            }
        }

        public bool IsVoiceMuted
        {
            get { return __IsVoiceMuted; }
            set
            {
                __IsVoiceMuted = value;
                if (DancePlayer != null)
                {
                    DancePlayer.IsMuted = (__IsMusicMuted, __IsVoiceMuted);
                }
                Notify("IsVoiceMuted");
            }
        }

        public bool IsVoiceIntroPlaying
        {
            get { return VoiceIntrosPlayer != null; }
        }

        public CueCardMode CueCardMode
        {
            get { return __CueCardMode; }
            set
            {
                // Leaving the Timing mode writes the cue times recorded so far before the mode
                // changes.
                if (value != __CueCardMode)
                {
                    Log.Debug("PlayWindow: CueCardMode {Mode}", value);
                    if (__CueCardMode == CueCardMode.Timing)
                    {
                        WriteCueTiming();
                    }
                    __CueCardMode = value;
                    // For example, with cues 0 to 4 timed and the music inside cue 2, timing
                    // resumes at cue 3. With no timed cue at or before the position,
                    // FindCurrentCue gives -1 and timing starts at cue 0.
                    if (__CueCardMode == CueCardMode.Timing)
                    {
                        // Go on timing from the cue after the one playing now
                        NextCueIndex = FindCurrentCue(CurrentTime) + 1;
                    }
                    UpdateCueHighlighting();
                    Notify("CueCardMode");
                }
            }
        }

        public RemoteCommandMode RemoteCommandMode
        {
            get { return __RemoteCommandMode; }
            set
            {
                // Notifies on every set, even when the mode is unchanged.
                __RemoteCommandMode = value;
                Notify("RemoteCommandMode");
            }
        }

        public Bookmark SelectedBookmark
        {
            get { return __SelectedBookmark; }
            set
            {
                if (__SelectedBookmark != value)
                {
                    __SelectedBookmark = value;
                    Notify("SelectedBookmark");
                }
            }
        }

        public FixNeeded SelectedFixNeeded
        {
            get { return __SelectedFixNeeded; }
            set
            {
                if (__SelectedFixNeeded != value)
                {
                    __SelectedFixNeeded = value;
                    Notify("SelectedFixNeeded");
                }
            }
        }

        public LocalFile SelectedVideoFile
        {
            get { return __SelectedVideoFile; }
            set
            {
                // Changing the video stops the one loaded and points the player at the new file,
                // or clears the source for null. The new video is not started.
                if (__SelectedVideoFile != value)
                {
                    __SelectedVideoFile = value;
                    VideoPlayer.Stop();
                    VideoPlayer.Source = value != null ? new Uri(value.FilePath) : null;
                    Notify("SelectedVideoFile");
                }
            }
        }

        // The music is sounding (not stopped and not paused)
        private bool IsPlaying
        {
            // True in the three states in which music, voice or both are sounding.
            get { return (DancePlayerState != PlayingState.Stopped) && (DancePlayerState != PlayingState.MusicAndVoicePaused); }
        }

        #endregion // Properties

        #region Initialization and Cleanup

        public PlayWindow()
        {
            InitializeComponent();
            // Closing can be cancelled over unsaved changes; Closed does the final cleanup.
            Closing += PlayWindow_Closing;
            Closed += PlayWindow_Closed;

            Log.Information("PlayWindow: Opened");

            CreateCommands();

            WindowConfiguration = new WindowConfiguration("PlayWindow", 1000, 800, double.NaN, double.NaN, WindowState.Normal);

            // Set relative data binding context
            DataContext = this;

            // There is no active player until a dance is loaded
            DancePlayer = null;
            VoiceIntrosPlayer = null;
            // The backing fields are set directly: the DancePlayerState setter does nothing
            // without a player, and the CueCardMode setter would try to write cue timing.
            __DancePlayerState = PlayingState.Stopped;
            __CueCardMode = CueCardMode.Playing;
            __RemoteCommandMode = RemoteCommandMode.Modeless;

            // The cue card box is a Windows Forms control, so it takes a System.Drawing colour and
            // raises Windows Forms key events.
            CueCardTextBox.BackColor = System.Drawing.Color.White;
            CueCardTextBox.KeyDown += CueCardTextBox_KeyDown;
            CueCardTextBox.PropertyChanged += CueCardTextBox_PropertyChanged;

            // Reopens on the tab saved when the window last closed, with the cue card tab as the
            // default.
            SelectTab(Settings.GetValue("PlayWindow", "SelectedTab", PlayWindowTabId.CueCard));

            // The shared clock keeps the time display moving. PlayWindow_Closed removes this
            // handler so the clock stops calling into a closed window.
            App.OneQuarterSecondClock.Tick += OneQuarterSecondClock_Tick;

            // Hooks the processors present now and hooks them again whenever the application's
            // list of processors changes.
            AppContext.RemoteProcessorList.CollectionChanged += RemoteProcessorList_CollectionChanged;
            SubscribeRemoteProcessors();
        }

        private void CreateCommands()
        {
            // Audio Player Functions

            TogglePlayBothCommand = new OperationCommand(TogglePlayBoth,
                delegate (object o) { return DancePlayer != null && DancePlayer.IsLoaded; }); // CanExecute

            // The play toggles are enabled only while a player has loaded its audio.
            TogglePlayMusicCommand = new OperationCommand(TogglePlayMusic,
                delegate (object o) { return DancePlayer != null && DancePlayer.IsLoaded; }); // CanExecute

            TogglePlayVoiceCommand = new OperationCommand(TogglePlayVoice,
                delegate (object o) { return DancePlayer != null && DancePlayer.IsLoaded; }); // CanExecute

            // Stop stays enabled while the dance is paused, so a pause can still be turned into a
            // stop.
            StopCommand = new OperationCommand(Stop,
                delegate (object o) { return DancePlayerState != PlayingState.Stopped; }); // CanExecute

            // Needs only a voice intro file name; whether the file exists is checked when the
            // intro is played.
            ToggleVoiceIntroCommand = new OperationCommand(ToggleVoiceIntro,
                delegate (object o) { return Dance != null && Dance.VoiceIntrosFileName != ""; }); // CanExecute

            // Playlist

            PreviousEntryCommand = new OperationCommand(PreviousEntry,
                delegate (object o) { return FindPlaylistDance(-1) >= 0; }); // CanExecute

            NextEntryCommand = new OperationCommand(NextEntry,
                delegate (object o) { return FindPlaylistDance(1) >= 0; }); // CanExecute

            // Cue card, bookmarks and fixes needed

            CueCardModeCommand = new OperationCommand(o => CueCardMode = (CueCardMode)o,
                delegate (object o) { return AppContext.IsFeatureEnabled(LicensedFeature.CueCardTimingAndKaraoke); }); // CanExecute

            // Enabled in the Timing mode while a cue at or after NextCueIndex is still left to
            // time.
            MarkCueCommand = new OperationCommand(MarkCue,
                delegate (object o) { return CueCardMode == CueCardMode.Timing && NextCueIndex < CueList.Count; }); // CanExecute

            PlayFromBookmarkCommand = new OperationCommand(PlayFromBookmark,
                delegate (object o) { return SelectedBookmark != null && DancePlayer != null && DancePlayer.IsLoaded; }); // CanExecute

            EditBookmarksCommand = new OperationCommand(EditBookmarks,
                delegate (object o) { return Dance != null; }); // CanExecute

            // Needs a dance stored in the database (Id of 0 or more), a database with a
            // FixesNeeded table, and the licence feature.
            MarkFixNeededCommand = new OperationCommand(MarkFixNeeded,
                delegate (object o) { return Dance != null && Dance.Id >= 0 && DanceDatabase.Configuration.HasTable_FixesNeeded
                                             && AppContext.IsFeatureEnabled(LicensedFeature.AdvancedFixesNeededFeature); }); // CanExecute

            RemoveFixNeededCommand = new OperationCommand(RemoveFixNeeded,
                delegate (object o) { return SelectedFixNeeded != null && AppContext.IsFeatureEnabled(LicensedFeature.AdvancedFixesNeededFeature); }); // CanExecute

            // Video

            PlayVideoCommand = new OperationCommand(PlayVideo,
                delegate (object o) { return SelectedVideoFile != null && AppContext.IsFeatureEnabled(LicensedFeature.VideoPlayerFeature); }); // CanExecute

            PauseVideoCommand = new OperationCommand(PauseVideo,
                delegate (object o) { return SelectedVideoFile != null && AppContext.IsFeatureEnabled(LicensedFeature.VideoPlayerFeature); }); // CanExecute

            StopVideoCommand = new OperationCommand(StopVideo,
                delegate (object o) { return SelectedVideoFile != null && AppContext.IsFeatureEnabled(LicensedFeature.VideoPlayerFeature); }); // CanExecute

            // Main Functions

            SaveChangesCommand = new OperationCommand(SaveChanges,
                delegate (object o) { return Dance != null && Dance.AreDifferent(OriginalDance); }); // CanExecute

            CloseCommand = new OperationCommand(Close,
                delegate (object o) { return true; }); // CanExecute
        }

        private void PlayWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the save prompt cancels the close and leaves the dance loaded. Otherwise
            // the dance is unloaded, which can log history and write cue timing.
            if (!PromptSaveChanges())
            {
                e.Cancel = true;
                return;
            }
            UnloadDance();
        }

        private void PlayWindow_Closed(object sender, EventArgs e)
        {
            // When the application shuts down the window closes without Closing
            WriteCueTiming();
            // These steps repeat those of UnloadDance. Each does nothing once its work is done:
            // WriteCueTiming after CueTimingChanged is cleared, and StopVoiceIntro and
            // DisposeDancePlayer after their player is null.
            StopVoiceIntro();
            DisposeDancePlayer();
            VideoPlayer.Close();

            // The handlers on the shared clock, on the remote processors and on their list are
            // removed so they stop calling into this window.
            App.OneQuarterSecondClock.Tick -= OneQuarterSecondClock_Tick;
            AppContext.RemoteProcessorList.CollectionChanged -= RemoteProcessorList_CollectionChanged;
            UnsubscribeRemoteProcessors();
            CueCardTextBox.KeyDown -= CueCardTextBox_KeyDown;
            CueCardTextBox.PropertyChanged -= CueCardTextBox_PropertyChanged;
            if (Dance != null)
            {
                Dance.PropertyChanged -= Dance_PropertyChanged;
            }

            // A tab's Tag holds its PlayWindowTabId, and that id is saved for the next opening.
            TabItem selectedTab = PlayWindowTabs.SelectedItem as TabItem;
            if (selectedTab != null)
            {
                Settings.SetValue("PlayWindow", "SelectedTab", (PlayWindowTabId)selectedTab.Tag);
            }
            WindowConfiguration.Save();

            Log.Information("PlayWindow: Closed");
        }

        private void SelectTab(PlayWindowTabId tabId)
        {
            // Selects the tab whose Tag equals the id. With no match, the tab control keeps its
            // own selection.
            foreach (TabItem tabItem in PlayWindowTabs.Items)
            {
                if ((PlayWindowTabId)tabItem.Tag == tabId)
                {
                    tabItem.IsSelected = true;
                }
            }
        }

        #endregion // Initialization and Cleanup

        #region Loading Dances

        //==  LoadDance  ============================================================
        /// <summary> Play the dance of the playlist entry (teach and review are logged with it) </summary>
        //===========================================================================
        public void LoadDance(PlaylistEntry playlistEntry)
        {
            LoadDance(playlistEntry.Dance, playlistEntry);
        } //=================================================== LoadDance ===

        //==  LoadDance  ============================================================
        /// <summary> Load the dance for playing; playlistEntry is null when it is not played from the playlist </summary>
        //===========================================================================
        public void LoadDance(Dance dance, PlaylistEntry playlistEntry)
        {
            // Ask about unsaved changes and finish the dance loaded so far

            if (Dance != null)
            {
                // Cancelling the save prompt keeps the current dance and ignores the new one.
                if (!PromptSaveChanges())
                {
                    return;
                }
                // The old dance is stopped first, which can log it to the history and ask for a
                // head count before the new dance replaces it.
                UnloadDance();
            }

            Log.Information("PlayWindow: Loaded {@Dance} Entry: {@Entry}", dance, playlistEntry);

            // Load new dance object

            OriginalDance = dance;
            if (OriginalDance.Id >= 0)
            {
                // Fixes needed are read only for a dance stored in the database, and they are read
                // into the original before the copy is made.
                DanceDatabase.PopulateFixesNeededList(OriginalDance);
            }
            // Every edit in this window goes to the copy. Comparing it with the original through
            // AreDifferent drives the save prompt and the Save command.
            Dance = OriginalDance.Copy();
            Dance.PropertyChanged += Dance_PropertyChanged;
            CueCard = new CueCard(Dance);

            PlaylistEntry = playlistEntry;
            if (playlistEntry != null)
            {
                // Playing an entry makes it the playlist's current entry, so Previous and Next
                // count from it. An entry no longer in the playlist leaves the index unchanged.
                int index = AppContext.Playlist.IndexOf(playlistEntry);
                if (index >= 0)
                {
                    AppContext.PlayListCurrentIndex = index;
                }
            }

            SelectedBookmark = null;
            SelectedFixNeeded = null;
            // Otherwise the mute flags carry over from the previous dance; dances with this flag
            // always start with voice cues on.
            if (Dance.AlwaysUnmuteVoiceCues)
            {
                IsVoiceMuted = false;
            }

            // Initialize dance player, cue sheets, cue card and video

            LoadDancePlayer();
            ShowCueSheets();
            LoadCueCard();

            // Update display

            Notify("OriginalDance");
            Notify("Dance");
            Notify("PlaylistEntry");
            Notify("WindowTitle");
            Notify("DancePlayerState");
            Notify("CurrentTime");
            Notify("TotalTime");
            Notify("TimeRemaining");

            // After Notify("Dance"): the video selector must show the dance's video list before one of them is selected
            SelectedVideoFile = Dance.VideoFileList.FirstOrDefault();
        } //=================================================== LoadDance ===

        // Stop the dance (which logs it to the history when it has been played), save its cue timing and release the player
        private void UnloadDance()
        {
            if (Dance == null)
            {
                return;
            }

            // Order matters here. Stopping while the player still exists lets the state setter run
            // and log the history, and cue timing is written while Dance is still this dance. Only
            // then is the player disposed.
            StopVoiceIntro();
            DancePlayerState = PlayingState.Stopped;
            WriteCueTiming();
            DisposeDancePlayer();
            VideoPlayer.Stop();
            Dance.PropertyChanged -= Dance_PropertyChanged;
        }

        private void LoadDancePlayer()
        {
            // Set directly because the setter does nothing until a loaded player exists.
            __DancePlayerState = PlayingState.Stopped;
            PausedTime = TimeSpan.Zero;

            try
            {
                // The player also takes the playlist entry; LogDanceHistory reads its IsTeach and
                // IsReview.
                DancePlayer = new DancePlayer(Dance, PlaylistEntry);
                DancePlayer.IsMuted = (IsMusicMuted, IsVoiceMuted);
                DancePlayer.PlaybackStopped += DancePlayer_PlaybackStopped;
            }
            catch (Exception ex)
            {
                // With no player, the play commands stay disabled and the state setter ignores
                // changes, so the dance is shown without sound.
                Log.Error("PlayWindow: Audio player initialization Dance: {@Dance} Exception: {@Exception}", Dance, ex);
                DancePlayer = null;
                _ = CustomDialogBox.ShowDialog("Audio Player Initialization Failed", CustomDialogButton.OK,
                    "Error initializing audio player.", ex.Message);
            }
        }

        private void DisposeDancePlayer()
        {
            if (DancePlayer != null)
            {
                // The handler is removed before disposing. The sender check in the handler covers
                // a callback that is already queued.
                DancePlayer.PlaybackStopped -= DancePlayer_PlaybackStopped;
                DancePlayer.Dispose();
                DancePlayer = null;
            }
            __DancePlayerState = PlayingState.Stopped;
            PausedTime = TimeSpan.Zero;
        }

        private void ShowCueSheets()
        {
            // An empty file name means the dance has no such sheet, and the viewer is given null.
            CueSheetViewer.CueSheet = Dance.CueSheetFileName != "" ? Path.Combine(Dance.CueSheetDirectoryPath, Dance.CueSheetFileName) : null;
            StandardizedCueSheetViewer.CueSheet = Dance.StandardizedCueSheetFileName != "" ? Path.Combine(Dance.CueSheetDirectoryPath, Dance.StandardizedCueSheetFileName) : null;
        }

        private void Dance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts to changes made to the working copy outside this window, such as by the
            // bookmarks window, which is handed this Dance.
            switch (e.PropertyName)
            {
                case "DisplayName":
                    Notify("WindowTitle");
                    break;
                case "CueSheetFileName":
                case "StandardizedCueSheetFileName":
                    ShowCueSheets();
                    break;
                case "CueCardFileName":
                    // The edit window has saved another cue card
                    CueCard cueCard = new CueCard(Dance);
                    // Only a new path reloads the card, which rebuilds the cue list from that file
                    // and reads its timing.
                    if (cueCard.FilePath != CueCard.FilePath)
                    {
                        CueCard = cueCard;
                        LoadCueCard();
                    }
                    break;
                case "VideoFileList":
                    // The selected video stays selected while it is still in the list; otherwise
                    // the first video is selected, or none.
                    if (!Dance.VideoFileList.Contains(SelectedVideoFile))
                    {
                        SelectedVideoFile = Dance.VideoFileList.FirstOrDefault();
                    }
                    break;
                // The offset shifts the time used for highlighting, so the highlight is recomputed
                // at once.
                case "CueHighlightOffset":
                    UpdateCueHighlighting();
                    break;
            }
        }

        //==  PromptSaveChanges  ====================================================
        /// <summary> Offer to save the changes made to the dance (speed, volumes, bookmarks) </summary>
        /// <returns> false when the user cancels </returns>
        //===========================================================================
        private bool PromptSaveChanges()
        {
            if (Dance != null && Dance.AreDifferent(OriginalDance))
            {
                Utility.RaiseWindowToTop(this);
                // The loop asks again when saving fails, so the user can then choose Don't Save or
                // Cancel. Any choice other than Save or Don't Save returns false.
                while (true)
                {
                    CustomDialogChoice choice = CustomDialogBox.ShowDialog("Save Changes Confirmation", CustomDialogButton.SaveDontSaveCancel,
                        OriginalDance.DisplayName + "\nhas been modified.", "Do you want to save these changes?");
                    Log.Debug("PlayWindow: Save changes choice {Choice}", choice);
                    switch (choice)
                    {
                        case CustomDialogChoice.Save:
                            if (SaveChanges())
                            {
                                return true;
                            }
                            break;
                        case CustomDialogChoice.DontSave:
                            return true;
                        default:
                            return false;
                    }
                }
            }
            return true;
        } //=========================================== PromptSaveChanges ===

        private bool SaveChanges()
        {
            // The working copy is written first. Only after a successful write is it copied into
            // OriginalDance.
            if (DanceDatabase.SaveToDatabase(Dance, false))
            {
                OriginalDance.Update(Dance);
                Notify("OriginalDance");
                return true;
            }
            return false;
        }

        private void SaveChanges(object source)
        {
            Log.Debug("PlayWindow: SaveChanges");
            SaveChanges();
        }

        private void Close(object source)
        {
            Close();
        }

        #endregion // Loading Dances

        #region Playing

        private void OneQuarterSecondClock_Tick(object sender, EventArgs e)
        {
            // While stopped or paused the position does not move, so nothing is refreshed.
            if (IsPlaying)
            {
                Notify("CurrentTime");
                Notify("TimeRemaining");
                UpdateCueHighlighting();
            }
        }

        private void StartPlaying(PlayingState oldState, (bool isMusicPaused, bool isVoicePaused) isPaused)
        {
            // The break is over: an activated break timer and its alarm music end when a dance plays
            if (AppContext.BreakTimerActivated)
            {
                App.CloseBreakTimerWindow();
                AppContext.BreakTimerActivated = false;
            }
            if ((oldState == PlayingState.Stopped) || (oldState == PlayingState.MusicAndVoicePaused))
            {
                // End a fade out still going on and go on from where playing was stopped or paused
                DancePlayer.Stop();
                // For example, after a pause at 1:20 playing resumes at 1:20, and after Stop it
                // resumes at 0:00.
                DancePlayer.CurrentTime = PausedTime;
            }
            // When the old state was already sounding, only the pause pair changes and the
            // position is not moved; for example, going from music alone to music and voice
            // carries on where it is.
            DancePlayer.IsPaused = isPaused;
            DancePlayer.Play();
        }

        // The output device has stopped: at the end of the music, after a fade out, or after being stopped
        private void DancePlayer_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            // The work is queued to the window's Dispatcher so the state and bindings change on
            // the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A player that was replaced or disposed before the queued work runs is ignored.
                if ((DancePlayer == null) || (sender != DancePlayer))
                {
                    return;
                }
                if (DancePlayerState == PlayingState.Stopped)
                {
                    // A fade out has ended: release the output device
                    DancePlayer.Stop();
                }
                else if (IsPlaying && ((e.Exception != null) || (DancePlayer.CurrentTime >= DancePlayer.TotalTime - EndOfMusicMargin)))
                {
                    // An error, or a stop within EndOfMusicMargin of the end, ends the dance; a
                    // 3:00 track stopping at 2:59.5 counts as ended. A stop caused by pausing is
                    // ignored because IsPlaying is already false then.
                    Log.Information("PlayWindow: End of music {Dance}", Dance.DisplayName);
                    DancePlayerState = PlayingState.Stopped;
                }
            }));
        }

        private void PlayMusic()
        {
            // Adds the music to whatever is sounding. From stopped or paused, it starts the music
            // alone.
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

        private void PlayCues()
        {
            // Adds the voice cues to whatever is sounding. From stopped or paused, it starts the
            // voice alone.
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

        private void PlayBoth()
        {
            // Works from any state; when both are already playing, the setter ignores the
            // unchanged value.
            DancePlayerState = PlayingState.PlayingMusicAndVoice;
        }

        private void PauseMusic()
        {
            // Takes the music out and keeps the voice. With only the music sounding, both end up
            // paused.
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

        private void PauseCues()
        {
            // Takes the voice out and keeps the music. With only the voice sounding, both end up
            // paused.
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

        private void PauseBoth()
        {
            // Stopped stays Stopped, so PausedTime stays at the start instead of becoming a resume
            // point.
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

        private void StopMusicAndCues()
        {
            DancePlayerState = PlayingState.Stopped;
        }

        private void TogglePlayMusic(object source)
        {
            Log.Debug("PlayWindow: TogglePlayMusic State: {@State}", DancePlayerState);
            // For example, music and voice becomes voice only, and voice only becomes music and
            // voice.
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

        private void TogglePlayVoice(object source)
        {
            Log.Debug("PlayWindow: TogglePlayVoice State: {@State}", DancePlayerState);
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

        private void TogglePlayBoth(object source)
        {
            Log.Debug("PlayWindow: TogglePlayBoth State: {@State}", DancePlayerState);
            // Any state short of both sounding starts both, and only music and voice pauses; music
            // only becomes music and voice.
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

        private void Stop(object source)
        {
            Log.Debug("PlayWindow: Stop State: {@State}", DancePlayerState);
            StopMusicAndCues();
        }

        #endregion // Playing

        #region Voice Intros

        private void ToggleVoiceIntro(object source)
        {
            if (IsVoiceIntroPlaying)
            {
                StopVoiceIntro();
            }
            else
            {
                PlayVoiceIntro();
            }
            // The Voice Intro toggle button shows whether it plays, also when it could not be started
            Notify("IsVoiceIntroPlaying");
        }

        // Play the dance's voice intro (an announcement of the dance) on its own player
        private void PlayVoiceIntro()
        {
            // A new intro replaces any intro still playing.
            StopVoiceIntro();
            if (Dance == null || Dance.VoiceIntrosFileName == "")
            {
                return;
            }

            string fileName = Path.Combine(Dance.VoiceIntrosDirectoryPath, Dance.VoiceIntrosFileName);
            if (!File.Exists(fileName))
            {
                Log.Warning("PlayWindow: Voice intros file {File} not found", fileName);
                _ = CustomDialogBox.ShowDialog("Voice Intros File Missing", CustomDialogButton.OK, "Voice intros file '" + fileName + "' not found.");
                return;
            }

            Log.Information("PlayWindow: Playing voice intro {File}", fileName);
            try
            {
                VoiceIntrosPlayer = new AudioPlayer();
                // Maps the 0 to 100 voice cue volume to 0 to 1, so 80 gives 0.8; the second value
                // of the pair is 0.
                VoiceIntrosPlayer.Volume = (Dance.VoiceCuesVolume / 100f, 0f);
                VoiceIntrosPlayer.LoadAudio(fileName, AudioProcessingStyle.MixStereoChannels);
                VoiceIntrosPlayer.PlaybackStopped += VoiceIntrosPlayer_PlaybackStopped;
                VoiceIntrosPlayer.Play();
            }
            catch (Exception ex)
            {
                Log.Error("PlayWindow: Voice intro {File} Exception: {@Exception}", fileName, ex);
                // A failed start disposes the partly built player, so IsVoiceIntroPlaying reads
                // false.
                StopVoiceIntro();
                _ = CustomDialogBox.ShowDialog("Audio Player Failure", CustomDialogButton.OK,
                    "Error playing the voice intro.", ex.Message);
            }
            Notify("IsVoiceIntroPlaying");
        }

        private void StopVoiceIntro()
        {
            if (VoiceIntrosPlayer != null)
            {
                VoiceIntrosPlayer.PlaybackStopped -= VoiceIntrosPlayer_PlaybackStopped;
                VoiceIntrosPlayer.Dispose();
                VoiceIntrosPlayer = null;
                Notify("IsVoiceIntroPlaying");
            }
        }

        private void VoiceIntrosPlayer_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only the intro that is still current is cleared. One already replaced by a newer
                // intro was disposed by StopVoiceIntro.
                if (sender == VoiceIntrosPlayer)
                {
                    StopVoiceIntro();
                }
            }));
        }

        #endregion // Voice Intros

        #region History

        //==  LogDanceHistory  ======================================================
        /// <summary>
        /// Once the dance has been played (playing stopped or ended past half of the music), log it to the
        /// history of the current venue, with the teach and review flags of its playlist entry and, when the
        /// venue asks for head counts, the number of dancers on the floor
        /// </summary>
        //===========================================================================
        private void LogDanceHistory(TimeSpan playedTime)
        {
            // Logged at most once per loaded player through DanceHistoryLogged, and never for a
            // dance not stored in the database.
            if ((DancePlayer == null) || DancePlayer.DanceHistoryLogged || (OriginalDance.Id < 0))
            {
                return;
            }
            // For example, a 3:00 track stopped at 1:29 logs nothing, and stopped at 1:30 or later
            // it logs. A track of zero length never logs.
            if ((DancePlayer.TotalTime <= TimeSpan.Zero) || (playedTime.TotalSeconds < DancePlayer.TotalTime.TotalSeconds * HistoryLoggingThreshold))
            {
                return;
            }

            Venue venue = AppContext.CurrentVenue;
            // No entry is made without a current venue or for a venue that does not log per dance.
            if ((venue == null) || (venue.LoggingStyle != LoggingStyle.Dance))
            {
                return;
            }
            // The flag is set before the head count dialog opens, so re-entering here during that
            // dialog cannot log the dance twice.
            DancePlayer.DanceHistoryLogged = true;

            int headCount = 0;
            if (venue.AskForHeadCounts)
            {
                FloorCountWindow floorCountWindow = new FloorCountWindow(OriginalDance);
                // The dialog is owned by this window only while it is visible; otherwise it opens
                // without an owner.
                if (IsVisible)
                {
                    floorCountWindow.Owner = this;
                }
                floorCountWindow.ShowDialog();
                headCount = floorCountWindow.HeadCount;
            }

            // The history records OriginalDance, the saved dance, with the teach and review flags
            // of the player built for the playlist entry.
            History history = new History(-1, OriginalDance, venue, DateTime.Now, headCount, DancePlayer.IsTeach, DancePlayer.IsReview);
            Log.Information("PlayWindow: LogDanceHistory {@History}", history);
            DanceDatabase.AddHistoryToDatabase(history);
        } //============================================= LogDanceHistory ===

        #endregion // History

        #region Playlist

        // Index of the nearest dance of the playlist before (step -1) or after (step 1) the current entry, -1 when there is none
        private int FindPlaylistDance(int step)
        {
            Playlist playlist = AppContext.Playlist;
            if (playlist == null)
            {
                return -1;
            }
            // Starts one step from the current index, capped at Count, and walks until it finds a
            // dance entry. From index 2 with step 1, where entry 3 is not a dance and entry 4 is,
            // it gives 4; an index past the end with step -1 starts at the last entry.
            for (int index = Math.Min(AppContext.PlayListCurrentIndex, playlist.Count) + step; (index >= 0) && (index < playlist.Count); index += step)
            {
                if ((playlist[index].Type == PlaylistEntryType.Dance) && (playlist[index].Dance != null))
                {
                    return index;
                }
            }
            return -1;
        }

        private void MoveInPlaylist(int step)
        {
            int index = FindPlaylistDance(step);
            if (index >= 0)
            {
                Log.Debug("PlayWindow: Playlist entry {Index}", index);
                // LoadDance shows the save prompt; cancelling it leaves this dance and the
                // playlist index as they were.
                LoadDance(AppContext.Playlist[index]);
            }
        }

        private void PreviousEntry(object source)
        {
            MoveInPlaylist(-1);
        }

        private void NextEntry(object source)
        {
            MoveInPlaylist(1);
        }

        #endregion // Playlist

        #region Bookmarks and Fixes Needed

        private void PlayFromBookmark(Bookmark bookmark)
        {
            // Nothing happens without a bookmark or a player.
            if ((bookmark == null) || (DancePlayer == null))
            {
                return;
            }
            Log.Debug("PlayWindow: PlayFromBookmark {@Bookmark}", bookmark);
            SelectedBookmark = bookmark;
            CurrentTime = bookmark.Timestamp;
            // Starts both only when nothing is sounding; while playing, only the position jumps.
            if (!IsPlaying)
            {
                PlayBoth();
            }
        }

        private void PlayFromBookmark(object source)
        {
            // The command parameter can be a bookmark; anything else falls back to the selected
            // bookmark.
            PlayFromBookmark((source as Bookmark) ?? SelectedBookmark);
        }

        private void BookmarkList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PlayFromBookmark(SelectedBookmark);
        }

        private void EditBookmarks(object source)
        {
            App.ActivateEditBookmarksWindow(Dance, CueCard);
        }

        // Record the moment playing now as needing a fix
        private void MarkFixNeeded(object source)
        {
            // Whole milliseconds: the FixesNeeded table keeps the timestamp as an integer, and removal matches on it
            TimeSpan timestamp = TimeSpan.FromMilliseconds((int)CurrentTime.TotalMilliseconds);
            // A null result means no record was added, and the lists and flags stay as they were.
            FixNeeded fixNeeded = DanceDatabase.AddFixNeededRecord(Dance, DateTime.Now, timestamp);
            if (fixNeeded != null)
            {
                // Added to the original dance, whose fixes list was read from the database.
                OriginalDance.FixesNeededList.Add(fixNeeded);

                // The fixes needed of a dance are only read when the dance is marked as needing fixing
                if (!OriginalDance.NeedsFixing)
                {
                    OriginalDance.NeedsFixing = true;
                    // Set on both copies so the working copy matches the original over this flag;
                    // the original is saved directly.
                    Dance.NeedsFixing = true;
                    DanceDatabase.SaveToDatabase(OriginalDance, true);
                }
            }
        }

        private void RemoveFixNeeded(object source)
        {
            FixNeeded fixNeeded = SelectedFixNeeded;
            // The database record is removed first, and the list changes only when that succeeds.
            if (fixNeeded != null && DanceDatabase.RemoveFixNeededRecord(Dance, fixNeeded))
            {
                OriginalDance.FixesNeededList.Remove(fixNeeded);
                SelectedFixNeeded = null;
            }
        }

        #endregion // Bookmarks and Fixes Needed

        #region Video

        private void PlayVideo(object source)
        {
            VideoPlayer.Play();
        }

        private void PauseVideo(object source)
        {
            VideoPlayer.Pause();
        }

        private void StopVideo(object source)
        {
            VideoPlayer.Stop();
        }

        #endregion // Video

        #region Cue Card

        //==  LoadCueCard  ==========================================================
        /// <summary> Show the dance's cue card, make its cues and read their times from the cue timing file </summary>
        //===========================================================================
        private void LoadCueCard()
        {
            // All cue state is reset first, so a card that fails to load leaves an empty cue list
            // with nothing highlighted.
            CueList.Clear();
            NextCueIndex = 0;
            HighlightedCueIndex = -1;
            CueHighlightingEnabled = false;
            CueTimingChanged = false;
            CueCardTextBox.Clear();

            // The messages below are shown in the box in place of the card.
            if (CueCard.FilePath == null)
            {
                CueCardTextBox.Text = "Dance has no cue card.";
                return;
            }
            if (!File.Exists(CueCard.FilePath))
            {
                Log.Warning("PlayWindow: Cue card file {File} not found", CueCard.FilePath);
                CueCardTextBox.Text = "Cue card file '" + CueCard.FilePath + "' not found.";
                return;
            }

            try
            {
                CueCardTextBox.LoadFile(CueCard.FilePath);
            }
            catch (Exception ex)
            {
                Log.Warning("PlayWindow: Cue card file {File} Exception: {@Exception}", CueCard.FilePath, ex);
                CueCardTextBox.Text = "Cue card file '" + CueCard.FilePath + "' could not be read.\n" + ex.Message;
                return;
            }
            // Cues are built only after the file has loaded, since they keep offsets into the
            // box's text.
            CueCardTextBox.SetInnerMargins(20, 10, 20, 0);

            CreateCueList();
            ReadCueTiming();
            UpdateCueHighlighting();
        } //================================================= LoadCueCard ===

        // Each line of the cue card that is not blank is a cue; the colours of its text are kept to restore them
        private void CreateCueList()
        {
            string text = CueCardTextBox.Text;

            // Drawing is suspended while each character is selected to read its colour.
            CueCardTextBox.SuspendDrawing();
            foreach ((int start, int length) in CueCardTiming.FindCueLines(text))
            {
                Cue cue = new Cue(CueCardTextBox, start);
                cue.Length = length;
                cue.Text = text.Substring(start, length);
                cue.CueListIndex = CueList.Count;

                // Runs of one colour are merged. A 10-character cue with 4 red characters and then
                // 6 black ones keeps two entries: (start, 4) and (start + 4, 6).
                for (int i = start; i < start + length; i++)
                {
                    CueCardTextBox.Select(i, 1);
                    System.Drawing.Color color = CueCardTextBox.SelectionColor;
                    TextColor lastTextColor = cue.TextColorList.Count > 0 ? cue.TextColorList[cue.TextColorList.Count - 1] : null;
                    if ((lastTextColor != null) && (lastTextColor.Color == color))
                    {
                        lastTextColor.Length++;
                    }
                    else
                    {
                        cue.TextColorList.Add(new TextColor(color, i, 1));
                    }
                }

                CueList.Add(cue);
            }
            // The selection used to read the colours is cleared, and the card is scrolled back to
            // the top.
            CueCardTextBox.DeselectAll();
            CueCardTextBox.SelectionStart = 0;
            CueCardTextBox.ScrollToCaret();
            CueCardTextBox.ResumeDrawing();

            Log.Debug("PlayWindow: Cue card {File} has {Count} cues", CueCard.FilePath, CueList.Count);
        }

        private void ReadCueTiming()
        {
            // Without a timing file name, or without the file, every cue stays untimed.
            if (Dance.CueTimingFileName == "")
            {
                return;
            }
            string fileName = Path.Combine(Dance.CueTimingDirectoryPath, Dance.CueTimingFileName);
            if (!File.Exists(fileName))
            {
                return;
            }

            try
            {
                foreach (KeyValuePair<int, TimeSpan> timing in CueCardTiming.Parse(File.ReadAllLines(fileName)))
                {
                    // Numbers beyond the card's cues are ignored; a line for cue 40 on a card of
                    // 30 cues is skipped.
                    if (timing.Key < CueList.Count)
                    {
                        CueList[timing.Key].TimeStamp = timing.Value;
                    }
                }
                Log.Information("PlayWindow: Read cue timing {File}", fileName);
            }
            catch (Exception ex)
            {
                // A read error is only logged; times already set on cues before the error are
                // kept.
                Log.Warning("PlayWindow: Cue timing file {File} Exception: {@Exception}", fileName, ex);
            }
        }

        // Write the times recorded in the Timing mode back to the cue timing file
        private void WriteCueTiming()
        {
            if (!CueTimingChanged || (Dance == null) || (Dance.CueTimingFileName == ""))
            {
                return;
            }
            // Cleared before writing, so a failed write is not repeated by later calls unless more
            // cues are marked.
            CueTimingChanged = false;

            string fileName = Path.Combine(Dance.CueTimingDirectoryPath, Dance.CueTimingFileName);
            try
            {
                // Only cues with a valid time are written, each under its CueListIndex. Cue 0 at
                // 1.5 s and cue 2 at 7.25 s write "0,1500" and "2,7250".
                File.WriteAllLines(fileName, CueCardTiming.Format(CueList.Where(cue => cue.TimeStampIsValid())
                    .Select(cue => new KeyValuePair<int, TimeSpan>(cue.CueListIndex, cue.TimeStamp))));
                // Set on both copies so the working copy matches the original over this flag.
                Dance.HasCueTiming = true;
                OriginalDance.HasCueTiming = true;
                Log.Information("PlayWindow: Wrote cue timing {File}", fileName);
            }
            catch (Exception ex)
            {
                Log.Error("PlayWindow: Cue timing file {File} Exception: {@Exception}", fileName, ex);
                _ = CustomDialogBox.ShowDialog("Cue Timing Not Saved", CustomDialogButton.OK,
                    "Cue timing file '" + fileName + "' could not be written.", ex.Message);
            }
        }

        // Index of the last timed cue at or before the time, -1 when there is none
        private int FindCurrentCue(TimeSpan time)
        {
            int currentIndex = -1;
            // Scans every cue instead of stopping at the first later one, because cues timed by
            // double click need not rise with the index. Times 0:00, 0:10, untimed and 0:30 at
            // 0:20 give 1.
            for (int i = 0; i < CueList.Count; i++)
            {
                if (CueList[i].TimeStampIsValid() && (CueList[i].TimeStamp <= time))
                {
                    currentIndex = i;
                }
            }
            return currentIndex;
        }

        // Index of the cue at the character offset of the cue card (the cue of its line or the one before), -1 when there is none
        private int FindCueAtOffset(int offset)
        {
            int index = -1;
            // Cues are in text order, so the scan stops at the first cue that starts after the
            // offset. Cues at 0, 12 and 30 with offset 20 give 1; an offset before the first cue
            // gives -1.
            for (int i = 0; (i < CueList.Count) && (CueList[i].StartOffset <= offset); i++)
            {
                index = i;
            }
            return index;
        }

        //==  UpdateCueHighlighting  ================================================
        /// <summary>
        /// Colour the cues: in the Playing and Testing modes by the time of the music (moved on by the dance's
        /// cue highlight offset), when the cues have times; in the Timing mode by the cues timed so far.
        /// The current cue is scrolled into view.
        /// </summary>
        //===========================================================================
        private void UpdateCueHighlighting()
        {
            if ((CueList.Count == 0) || (Dance == null))
            {
                return;
            }

            int currentIndex;
            bool highlight;
            if (CueCardMode == CueCardMode.Timing)
            {
                // In the Timing mode the last cue timed is the current cue, and the next cue is
                // the lead-in.
                currentIndex = NextCueIndex - 1;
                highlight = true;
            }
            else
            {
                // For example, music at 1:00 with an offset of 0.5 s highlights as if at 1:00.5.
                currentIndex = FindCurrentCue(CurrentTime + Dance.CueHighlightOffset);
                // Highlighting needs at least one timed cue and the licence. Without them every
                // cue is drawn as Future with no highlight.
                highlight = CueList.Any(cue => cue.TimeStampIsValid()) && AppContext.IsFeatureEnabled(LicensedFeature.CueCardTimingAndKaraoke);
            }
            // Nothing is redrawn while the current cue and the highlight flag stay the same, so
            // most clock ticks return here.
            if ((currentIndex == HighlightedCueIndex) && (highlight == CueHighlightingEnabled))
            {
                return;
            }

            CueCardTextBox.SuspendDrawing();
            for (int i = 0; i < CueList.Count; i++)
            {
                if (highlight)
                {
                    // With current cue 3, cues 0 to 2 are Past, 3 is Current, 4 is Leadin and the
                    // rest are Future. With current -1, cue 0 is the lead-in.
                    CueState state = (i < currentIndex) ? CueState.Past :
                                     (i == currentIndex) ? CueState.Current :
                                     (i == currentIndex + 1) ? CueState.Leadin : CueState.Future;
                    CueList[i].SetCueState(state, true);
                }
                else
                {
                    CueList[i].SetCueState(CueState.Future, false);
                    // Highlighting is removed only when switching it off, not on every redraw.
                    if (CueHighlightingEnabled)
                    {
                        CueList[i].SetCueHighlighting(false);
                    }
                }
            }
            if (highlight && (currentIndex >= 0))
            {
                // The line of the current cue is scrolled into view.
                CueCardTextBox.ScrollLineIntoView(CueCardTextBox.GetLineFromCharIndex(CueList[currentIndex].StartOffset), 0.3);
            }
            CueCardTextBox.ResumeDrawing();

            HighlightedCueIndex = currentIndex;
            CueHighlightingEnabled = highlight;
        } //======================================= UpdateCueHighlighting ===

        // Timing mode: the time of the music now is the time of the next cue
        private void MarkCue()
        {
            if ((CueCardMode != CueCardMode.Timing) || (NextCueIndex >= CueList.Count))
            {
                return;
            }
            // Timing at 0:42.3 gives the next cue 0:42.3 and moves on. After the last cue,
            // NextCueIndex equals Count, which disables Mark Cue.
            CueList[NextCueIndex].TimeStamp = CurrentTime;
            Log.Debug("PlayWindow: MarkCue {@Cue}", CueList[NextCueIndex]);
            NextCueIndex++;
            CueTimingChanged = true;
            UpdateCueHighlighting();
        }

        private void MarkCue(object source)
        {
            MarkCue();
        }

        // Space in the cue card marks the next cue in the Timing mode
        private void CueCardTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if ((CueCardMode == CueCardMode.Timing) && (e.KeyCode == System.Windows.Forms.Keys.Space))
            {
                MarkCue();
                // Marking the key as handled and suppressed keeps the space out of the cue card
                // text.
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        // A double click on a cue times it (Timing mode) or plays from the cue before it (Testing mode)
        private void CueCardTextBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of SelectedTextOffset are acted on.
            if (e.PropertyName != "SelectedTextOffset")
            {
                return;
            }
            // An offset before the first cue finds no cue.
            int index = FindCueAtOffset(CueCardTextBox.SelectedTextOffset);
            if (index < 0)
            {
                return;
            }

            switch (CueCardMode)
            {
                case CueCardMode.Timing:
                    // The chosen cue is timed at the current position, and timing goes on from the
                    // cue after it.
                    NextCueIndex = index;
                    MarkCue();
                    break;
                case CueCardMode.Testing:
                    int previousIndex = index - 1;
                    // Playing starts at the nearest timed cue before the chosen one. Choosing cue
                    // 5, with cue 4 untimed and cue 3 at 0:50, starts at 0:50; with no timed cue
                    // before it, playing starts at 0:00.
                    while ((previousIndex >= 0) && !CueList[previousIndex].TimeStampIsValid())
                    {
                        previousIndex--;
                    }
                    CurrentTime = previousIndex >= 0 ? CueList[previousIndex].TimeStamp : TimeSpan.Zero;
                    // Starts both when nothing is sounding; while playing, only the position
                    // moves.
                    if (!IsPlaying)
                    {
                        PlayBoth();
                    }
                    break;
            }
        }

        #endregion // Cue Card

        #region Remote Control

        private void RemoteProcessorList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SubscribeRemoteProcessors();
        }

        private void SubscribeRemoteProcessors()
        {
            // Unhooking first keeps a processor from being hooked twice when the list changes.
            UnsubscribeRemoteProcessors();
            foreach (RemoteCommandProcessor processor in AppContext.RemoteProcessorList)
            {
                processor.CommandReceived += RemoteCommandProcessor_CommandReceived;
                SubscribedRemoteProcessors.Add(processor);
            }
        }

        private void UnsubscribeRemoteProcessors()
        {
            foreach (RemoteCommandProcessor processor in SubscribedRemoteProcessors)
            {
                processor.CommandReceived -= RemoteCommandProcessor_CommandReceived;
            }
            SubscribedRemoteProcessors.Clear();
        }

        // The commands arrive on the receiver's thread. Every code set receives every press: of the code sets that
        // share the press's codes (the house code, and for On and Off the unit codes), only the first one acts on it
        private void RemoteCommandProcessor_CommandReceived(object sender, RemoteCommandReceivedEventArgs e)
        {
            RemoteCommandId commandId = e.RemoteCommand.Id;
            X10CommandProcessor processor = (X10CommandProcessor)sender;
            // The values are read on the receiving thread before queuing, so the queued work does
            // not read the event arguments later.
            bool isUpOrDown = e.RemoteButton == RemoteButton.Up || e.RemoteButton == RemoteButton.Down;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The first X10 processor in the list with the same house code acts, and for
                // buttons other than Up and Down it must also have the same lowest unit code. With
                // two code sets on one house code, Up and Down reach only the first set.
                if (AppContext.RemoteProcessorList.OfType<X10CommandProcessor>().FirstOrDefault(p => p.HouseCode == processor.HouseCode &&
                        (isUpOrDown || p.UnitCodeRange.Minimum == processor.UnitCodeRange.Minimum)) == processor)
                {
                    ProcessRemoteCommand(commandId);
                }
            }));
        }

        //==  ProcessRemoteCommand  =================================================
        /// <summary>
        /// Act on a remote control button. Music, Cues, Voice Intros, Play From Bookmark, Skip, Playlist
        /// and Speed choose what the On, Off, Up and Down buttons act on; Play and Stop play and stop
        /// (the voice intro in the Voice Intros mode); Cancel leaves the mode.
        /// </summary>
        //===========================================================================
        private void ProcessRemoteCommand(RemoteCommandId commandId)
        {
            // Commands are ignored when no dance is loaded or without the remote control licence.
            if ((Dance == null) || !AppContext.IsFeatureEnabled(LicensedFeature.RemoteControlSupport))
            {
                return;
            }
            Log.Information("PlayWindow: Remote command {Command} Mode: {Mode}", commandId, RemoteCommandMode);

            switch (commandId)
            {
                case RemoteCommandId.Music:
                    RemoteCommandMode = RemoteCommandMode.Music;
                    break;
                case RemoteCommandId.Cues:
                    RemoteCommandMode = RemoteCommandMode.Cues;
                    break;
                case RemoteCommandId.VoiceIntros:
                    RemoteCommandMode = RemoteCommandMode.VoiceIntros;
                    break;
                case RemoteCommandId.PlayFromBookmark:
                    RemoteCommandMode = RemoteCommandMode.PlayFromBookmark;
                    // Plays from the selected bookmark, or from the first one when none is
                    // selected. With no bookmarks, only the mode changes.
                    PlayFromBookmark(SelectedBookmark ?? Dance.BookmarkList.FirstOrDefault());
                    break;
                case RemoteCommandId.Skip:
                    RemoteCommandMode = RemoteCommandMode.Skip;
                    break;
                case RemoteCommandId.Playlist:
                    RemoteCommandMode = RemoteCommandMode.Playlist;
                    break;
                case RemoteCommandId.Speed:
                    RemoteCommandMode = RemoteCommandMode.Speed;
                    break;
                case RemoteCommandId.On:
                    RemoteOnOff(true);
                    break;
                case RemoteCommandId.Off:
                    RemoteOnOff(false);
                    break;
                case RemoteCommandId.Play:
                    if (RemoteCommandMode == RemoteCommandMode.VoiceIntros)
                    {
                        PlayVoiceIntro();
                    }
                    else
                    {
                        PlayBoth();
                    }
                    break;
                case RemoteCommandId.Stop:
                    if (RemoteCommandMode == RemoteCommandMode.VoiceIntros)
                    {
                        StopVoiceIntro();
                    }
                    else
                    {
                        StopMusicAndCues();
                    }
                    break;
                case RemoteCommandId.Cancel:
                    RemoteCommandMode = RemoteCommandMode.Modeless;
                    break;
                case RemoteCommandId.Up:
                    RemoteUpDown(1);
                    break;
                case RemoteCommandId.Down:
                    RemoteUpDown(-1);
                    break;
            }
        } //======================================== ProcessRemoteCommand ===

        // On and Off: music or voice cues on (unmuted) or off (muted), voice intro played or stopped; otherwise play or pause
        private void RemoteOnOff(bool on)
        {
            switch (RemoteCommandMode)
            {
                case RemoteCommandMode.Music:
                    // On unmutes and Off mutes.
                    IsMusicMuted = !on;
                    break;
                case RemoteCommandMode.Cues:
                    IsVoiceMuted = !on;
                    break;
                case RemoteCommandMode.VoiceIntros:
                    if (on)
                    {
                        PlayVoiceIntro();
                    }
                    else
                    {
                        StopVoiceIntro();
                    }
                    break;
                // In the other modes, including Modeless, On plays both and Off pauses both.
                default:
                    if (on)
                    {
                        PlayBoth();
                    }
                    else
                    {
                        PauseBoth();
                    }
                    break;
            }
        }

        // Up (step 1) and Down (step -1): louder or softer, faster or slower, skip forward or back, next or previous bookmark or playlist dance
        private void RemoteUpDown(int step)
        {
            switch (RemoteCommandMode)
            {
                case RemoteCommandMode.Music:
                    // Music volume 98 with Up gives 100 through the clamp, and 2 with Down gives
                    // 0.
                    Dance.MusicVolume = Math.Clamp(Dance.MusicVolume + step * RemoteVolumeStep, 0, 100);
                    break;
                case RemoteCommandMode.Cues:
                    Dance.VoiceCuesVolume = Math.Clamp(Dance.VoiceCuesVolume + step * RemoteVolumeStep, 0, 100);
                    break;
                case RemoteCommandMode.Speed:
                    // A speed of 0 or less is taken as 450 before the step. 450 with Up gives 455,
                    // and 540 with Up stays at 540.
                    int playSpeed = Dance.PlaySpeed > 0 ? Dance.PlaySpeed : 450;
                    Dance.PlaySpeed = Math.Clamp(playSpeed + step * RemoteSpeedStep, MinimumPlaySpeed, MaximumPlaySpeed);
                    break;
                case RemoteCommandMode.Skip:
                    // The step scales RemoteSkipTime by its ticks, so Down at 0:12 gives 0:07. The
                    // CurrentTime setter clamps the result at either end.
                    CurrentTime = CurrentTime + TimeSpan.FromTicks(step * RemoteSkipTime.Ticks);
                    break;
                case RemoteCommandMode.Playlist:
                    MoveInPlaylist(step);
                    break;
                case RemoteCommandMode.PlayFromBookmark:
                    if (Dance.BookmarkList.Count > 0)
                    {
                        // With no selection, Up and Down both go to the first bookmark. Otherwise
                        // the index moves by one and is clamped, so Up at the last bookmark plays
                        // it again.
                        int index = SelectedBookmark != null ? Dance.BookmarkList.IndexOf(SelectedBookmark) + step : 0;
                        PlayFromBookmark(Dance.BookmarkList[Math.Clamp(index, 0, Dance.BookmarkList.Count - 1)]);
                    }
                    break;
            }
        }

        #endregion // Remote Control
    }

    //==  CueCardTiming  ===============================================================
    /// <summary>
    /// The cues of a cue card and its cue timing file. A cue is a line of the cue card's text that is not
    /// blank; the cue timing file (Dance.CueTimingFileName, beside the cue card) has a line
    /// "cue number,milliseconds" for each cue whose time is known, cues numbered from 0.
    /// </summary>
    //==================================================================================
    public static class CueCardTiming
    {
        // Start and length of each line of the text that is not blank
        public static List<(int start, int length)> FindCueLines(string text)
        {
            List<(int start, int length)> lines = new List<(int start, int length)>();
            int start = 0;
            while (start < text.Length)
            {
                // Lines are split on '\n' only. A '\r' left at a line's end is whitespace, so a
                // line holding only '\r' still counts as blank.
                int end = text.IndexOf('\n', start);
                if (end < 0)
                {
                    end = text.Length;
                }
                // For example, "A\n\n  \nB" gives (0, 1) and (6, 1); the empty line and the line
                // of spaces are skipped.
                if (!string.IsNullOrWhiteSpace(text.Substring(start, end - start)))
                {
                    lines.Add((start, end - start));
                }
                start = end + 1;
            }
            return lines;
        }

        // Cue number to time; lines that are not "number,milliseconds" are left out
        public static Dictionary<int, TimeSpan> Parse(IEnumerable<string> lines)
        {
            Dictionary<int, TimeSpan> timings = new Dictionary<int, TimeSpan>();
            foreach (string line in lines)
            {
                // Fields after the second are ignored. "3, 1500" gives cue 3 at 1.5 s, while
                // "3;1500", "-1,0" and "3,1.5" are skipped; a repeated cue number keeps the time
                // of its last line.
                string[] fields = line.Split(',');
                if ((fields.Length >= 2) &&
                    int.TryParse(fields[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) &&
                    int.TryParse(fields[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int milliseconds) &&
                    (index >= 0) && (milliseconds >= 0))
                {
                    timings[index] = TimeSpan.FromMilliseconds(milliseconds);
                }
            }
            return timings;
        }

        public static List<string> Format(IEnumerable<KeyValuePair<int, TimeSpan>> timings)
        {
            // Milliseconds are truncated to whole numbers, so 1500.7 ms writes 1500, the integer
            // form that Parse reads back.
            return timings.Select(timing => timing.Key.ToString(CultureInfo.InvariantCulture) + "," +
                ((int)timing.Value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture)).ToList();
        }
    }
}
