/*
 * Counts down a break on the app's shared one-second clock, then plays an alarm sound whose volume
 * rises on a quarter-second timer. The constructor copies the alarm settings from AppSettings into
 * properties that raise change notifications, so the window's bindings can show and edit them.
 * StartBreakTimer subscribes to the clock, and the tick handler lowers TimeRemaining until it
 * reaches zero. At zero it loads and plays the chosen source and runs the volume ramp. When that
 * track stops while the timer is still running, the "over" sound is loaded and played.
 * StopBreakTimer and closing the window undo the subscription and stop playback.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DanceWizard.Controls;
using Microsoft.Win32;
using NAudio.Wave;
using Serilog;


namespace DanceWizard
{
    /// <summary>
    /// Wraps an AlarmSoundSource so the choice can be shown as readable text; ToString has text for
    /// four sources and falls back to the type name for any other value.
    /// </summary>
    public class AlarmSound
    {
        public AlarmSoundSource AlarmSoundSource { get; private set; }

        public AlarmSound(AlarmSoundSource alarmSoundSource)
        {
            this.AlarmSoundSource = alarmSoundSource;
        }

        public override string ToString()
        {
            switch (AlarmSoundSource)
            {
                case AlarmSoundSource.PlayNothing:
                    return "Play nothing";

                case AlarmSoundSource.PlayCurrentDanceMusic:
                    return "Start playing current dance";

                case AlarmSoundSource.PlayNextDanceMusic:
                    return "Start playing next dance from playlist";

                case AlarmSoundSource.PlaySelectedAudioFile:
                    return "Start playing selected audio file";
            }
            return base.ToString();
        }
    }

    public partial class BreakTimerWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for a property given by its string name, so each name passed must
        /// match a bound property exactly or the binding won't refresh.
        /// </summary>
        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        // Constructor -----------------------------------------------------------------
        public BreakTimerWindow()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach the properties and commands below directly.
            this.DataContext = this;

            // Every can-execute predicate returns true, so these commands are never disabled.
            ChangeAlarmSoundFileCommand = new OperationCommand(ChangeAlarmSoundFile, o => true);
            StartTimerCommand = new OperationCommand(StartTimer, o => true);
            StopTimerCommand = new OperationCommand(StopTimer, o => true);
            CancelTimerCommand = new OperationCommand(CancelTimer, o => true);

            WindowConfiguration = new WindowConfiguration("BreakTimerWindow", 600, 500);

            // Handle window Close event
            this.Closed += BreakTimerWindow_Closed;

            // MusicTimer only drives the volume ramp; it is started by the one-second tick after
            // StartMusic succeeds and stops itself once maximum volume is reached.
            MusicTimer = new System.Windows.Threading.DispatcherTimer();
            MusicTimer.Tick += MusicTimer_QuarterSecondTick;
            MusicTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);

            // Settings are copied once here; the property setters below only store the value and
            // notify, so this class never writes edits back to AppSettings.
            this.BreakTimeOverMessageFlashes = AppSettings.BreakTimeOverMessageFlashes;
            this.AlarmSound = AppSettings.AlarmSound;
            this.AlarmOverSound = AppSettings.AlarmOverSound;
            this.AlarmSoundSourceFile = AppSettings.AlarmSoundSourceFile;
            this.AlarmMinimumVolume = AppSettings.AlarmMinimumVolume;
            this.AlarmMaximumVolume = AppSettings.AlarmMaximumVolume;
            this.AlarmVolumeIncreaseTimeInterval = AppSettings.AlarmVolumeIncreaseTimeInterval;
            this.ExpirationTime = AppSettings.BreakTimerAlarmTime;
            Log.Information("BreakTimerWindow: Initialized MinVolume: {MinVolume} MaxVolume: {MaxVolume} Time: {Time}", AlarmMinimumVolume, AlarmMaximumVolume, AlarmVolumeIncreaseTimeInterval);

            this.AudioPlayer = new AudioPlayer();
            // Stopping playback raises this event, which is how the "over" sound gets chained
            // after the alarm sound ends.
            this.AudioPlayer.PlaybackStopped += MusicPlayer_PlaybackStopped;

            this.BreakTimerIsRunning = false;
            // Remaining time starts at the full expiration time, so the display shows the whole
            // break before the timer is started.
            this.TimeRemaining = this.ExpirationTime;

            // A local copy of the playlist index; LoadAlarmSoundFile advances this copy when
            // picking the next dance, not the index held by AppContext.
            this.PlayListCurrentIndex = this.AppContext.PlayListCurrentIndex;
        }


        // Private fields --------------------------------------------------------------
        private AlarmSound __AlarmSound;
        private AlarmSound __AlarmOverSound;
        private string __AlarmSoundSourceFile;
        private int __AlarmMinimumVolume;
        private int __AlarmMaximumVolume;
        private int __AlarmVolumeIncreaseTimeInterval;
        private TimeSpan __ExpirationTime;
        private TimeSpan __TimeRemaining;
        private bool __BreakTimerIsRunning;

        private System.Windows.Threading.DispatcherTimer MusicTimer;
        private AudioPlayer AudioPlayer;
        /// <summary>
        /// A fraction of full volume, derived from the percentage settings by dividing by 100 (for
        /// example, 30 becomes 0.3).
        /// </summary>
        private double MusicVolume;
        /// <summary>
        /// The number of quarter-second ticks the ramp lasts; it is recomputed on every tick from
        /// the current interval setting.
        /// </summary>
        private int MusicVolumeIncreaseCount = 0;
        private int MusicTickIntervalCount = 0;
        private int PlayListCurrentIndex;
        /// <summary>
        /// Counts one-second ticks after expiry so the label can alternate colour when flashing is
        /// on.
        /// </summary>
        private int BreakTimerTickCount;

        // Public properties -----------------------------------------------------------
        #region # Public Properties -----------------------------------------------------------

        public OperationCommand ChangeAlarmSoundFileCommand { get; private set; }
        public OperationCommand StartTimerCommand { get; private set; }
        public OperationCommand StopTimerCommand { get; private set; }
        public OperationCommand CancelTimerCommand { get; private set; }
        public AppContext AppContext { get => App.AppContext; }
        public AppSettings AppSettings { get => AppContext.AppSettings; }
        public WindowConfiguration WindowConfiguration { get; set; }
        #endregion // Public properties ---------------------------------------------------

        #region # Personalized properties -------------------------------------------------
        // BreakAlarm properties -------------------------------------------------
        public AlarmSound AlarmSound
        {
            get { return __AlarmSound; }
            set
            {
                __AlarmSound = value;
                Notify("AlarmSound");
            }
        }
        public AlarmSound AlarmOverSound
        {
            get { return __AlarmOverSound; }
            set
            {
                __AlarmOverSound = value;
                Notify("AlarmOverSound");
            }
        }
        public bool BreakTimeOverMessageFlashes { get; set; }
        public string AlarmSoundSourceFile
        {
            get { return __AlarmSoundSourceFile; }
            set
            {
                // The derived file name is notified too, because it is computed from this path and
                // has no setter of its own.
                if (value != __AlarmSoundSourceFile)
                {
                    __AlarmSoundSourceFile = value;
                    Notify("AlarmSoundSourceFile");
                    Notify("AlarmSoundSourceFileName");
                }
            }
        }
        public string AlarmSoundSourceFileName
        {
            get
            {
                // Only the name part of the path is returned; for example, C:\Music\waltz.mp3
                // gives waltz.mp3.
                return Path.GetFileName(this.AlarmSoundSourceFile);
            }
        }

        /// <summary>
        /// Both volume bounds are percentages; the ramp interpolates between them and divides by
        /// 100 before passing the result to the player.
        /// </summary>
        public int AlarmMinimumVolume
        {
            get { return __AlarmMinimumVolume; }
            set
            {
                __AlarmMinimumVolume = value;
                Notify("AlarmMinimumVolume");
            }
        }
        public int AlarmMaximumVolume
        {
            get { return __AlarmMaximumVolume; }
            set
            {
                __AlarmMaximumVolume = value;
                Notify("AlarmMaximumVolume");
            }
        }
        /// <summary>
        /// The number of seconds the ramp takes to go from the minimum to the maximum volume.
        /// </summary>
        public int AlarmVolumeIncreaseTimeInterval
        {
            get { return __AlarmVolumeIncreaseTimeInterval; }
            set
            {
                __AlarmVolumeIncreaseTimeInterval = value;
                Notify("AlarmVolumeIncreaseTimeInterval");
            }
        }
        public TimeSpan ExpirationTime
        {
            get { return __ExpirationTime; }
            set
            {
                if (value != __ExpirationTime)
                {
                    __ExpirationTime = value;
                    Notify("ExpirationTime");
                }
            }
        }
        public TimeSpan TimeRemaining
        {
            get { return __TimeRemaining; }
            set
            {
                if (value != __TimeRemaining)
                {
                    __TimeRemaining = value;
                    Notify("TimeRemaining");
                }
            }
        }
        public bool BreakTimerIsRunning
        {
            get { return __BreakTimerIsRunning; }
            set
            {
                if (value != __BreakTimerIsRunning)
                {
                    __BreakTimerIsRunning = value;
                    Notify("BreakTimerIsRunning");
                }
            }
        }
        #endregion /Personalized properties -----------------------------------------

        #region # Public functions ------------------------------------------------------------
        /// <summary>
        /// This starts the break countdown
        /// </summary>
        public void StartBreakTimer()
        {
            Log.Information("BreakTimerWindow: Timer started Expiration: {Time}", ExpirationTime);
            this.AppContext.BreakTimerActivated = true;
            this.BreakTimerIsRunning = true;

            // Counters and the volume are reset here, so a restart after a stop begins a fresh
            // countdown at minimum volume.
            this.BreakTimerTickCount = 0;
            this.TimeRemaining = this.ExpirationTime;
            this.MusicVolume = ((float)this.AlarmMinimumVolume / 100f);
            this.MusicTickIntervalCount = 0;
            // Each call adds one subscription to the shared clock, and StopBreakTimer removes one.
            // Calls must pair up, or the handler runs more than once per tick.
            App.OneSecondClock.Tick += this.BreakTimer_OneSecondTick;
        }
        public void StopBreakTimer()
        {
            if (this.BreakTimerIsRunning)
            {
                Log.Information("BreakTimerWindow: Timer stopped");
            }
            // Removing a handler that is not subscribed does nothing, so StopBreakTimer can be
            // called when the timer is idle, as the Closed handler does.
            App.OneSecondClock.Tick -= this.BreakTimer_OneSecondTick;
            this.MusicTimer.Stop();
            TimeSpan fadeOut = TimeSpan.Zero;
            // Playback fades out over the configured time only when the setting is enabled;
            // otherwise it stops at once with a zero fade.
            if (this.AppSettings.AudioFadeOutOnStopEnabled)
            {
                fadeOut = this.AppSettings.AudioFadeOutOnStopTime;
            }
            this.AudioPlayer.Stop(fadeOut);
            this.TimeRemaining = this.ExpirationTime;
            this.BreakTimerIsRunning = false;

            // Expiry and flashing turn the label red, so it is set back to black for the next run.
            this.BreakTimeRemainingLabel.Foreground = Brushes.Black;
        }
        #endregion // Public functions ------------------------------------------------------

        #region # Private functions -----------------------------------------------------------
        private void BreakTimer_OneSecondTick(object sender, EventArgs e)
        {
            // Once TimeRemaining reaches exactly zero, later ticks take the else branch and only
            // change the label colour.
            if (TimeRemaining != TimeSpan.Zero)
            {
                // Decrement the remaining time on Break
                TimeRemaining -= App.OneSecondClock.Interval;
                // Values below zero are clamped. For example, 90.5 seconds counts down on 1-second
                // ticks to 0.5, then to -0.5, which becomes zero, and the alarm fires on that
                // tick.
                if (TimeRemaining.TotalMilliseconds <= 0)
                {
                    TimeRemaining = TimeSpan.Zero;
                    Log.Information("BreakTimerWindow: Timer has expired");
                    // The ramp timer starts only if a file was actually loaded and played; with
                    // PlayNothing, only the label turns red.
                    if (StartMusic())
                    {
                        this.MusicTimer.Start();
                    }
                    this.BreakTimerTickCount = 0;
                    BreakTimeRemainingLabel.Foreground = Brushes.Red;

                }
            }
            else
            {
                // Break time over
                if (this.BreakTimeOverMessageFlashes)
                {
                    // With the counter starting at zero, odd ticks show black and even ticks show
                    // red, so the label toggles every second.
                    BreakTimerTickCount++;
                    if (this.BreakTimerTickCount % 2 == 0)
                    {
                        BreakTimeRemainingLabel.Foreground = Brushes.Red;
                    }
                    else
                    {
                        BreakTimeRemainingLabel.Foreground = Brushes.Black;
                    }

                }
                else
                {
                    BreakTimeRemainingLabel.Foreground = Brushes.Red;

                }
            }

        }
        private void MusicTimer_QuarterSecondTick(object sender, EventArgs e)
        {
            this.MusicTickIntervalCount++;
            // The ramp length is measured in ticks; for example, a 10-second interval at 0.25
            // seconds gives 40 ticks. An interval of 0 gives 0 ticks, so the first tick jumps
            // straight to maximum volume.
            this.MusicVolumeIncreaseCount = (int)(this.AlarmVolumeIncreaseTimeInterval / this.MusicTimer.Interval.TotalSeconds);
            if (MusicTickIntervalCount >= MusicVolumeIncreaseCount)
            {
                // The ramp ends by setting maximum volume exactly and stopping the timer, so later
                // ticks can't overshoot.
                this.MusicVolume = this.AlarmMaximumVolume / 100d;
                this.MusicTimer.Stop();
            }
            else
            {
                // This interpolates linearly. With minimum 20, maximum 80, 40 ticks and tick 10:
                // (20 + 60 × 10 / 40) / 100 = 0.35.
                this.MusicVolume = (this.AlarmMinimumVolume + (double)(this.AlarmMaximumVolume - this.AlarmMinimumVolume) * (double)this.MusicTickIntervalCount / this.MusicVolumeIncreaseCount) / 100d;
            }
            this.AudioPlayer.Volume = ((float)this.MusicVolume, 0);
        }
        private bool StartMusic()
        {
            // Volume is reset to the minimum before loading, so the alarm starts quietly and the
            // ramp raises it.
            this.MusicVolume = ((float)this.AlarmMinimumVolume / 100f);
            LoadAlarmSoundFile(this.AlarmSound.AlarmSoundSource);

            // IsLoaded decides whether the caller starts the ramp; no source chosen or a failed
            // load means nothing plays.
            if (this.AudioPlayer.IsLoaded)
            {
                this.AudioPlayer.Play();
                return true;
            }
            else return false;
        }
        private void LoadAlarmSoundFile(AlarmSoundSource soundSource)
        {
            string alarmSoundSourceFile = null;
            Log.Information("BreakTimerWindow: {$Source}", soundSource);
            switch (soundSource)
            {
                case AlarmSoundSource.PlayCurrentDanceMusic:
                case AlarmSoundSource.PlayNextDanceMusic:
                    // PlayNextDanceMusic with a non-empty playlist searches forward. It makes at
                    // most Count steps and takes the first Dance entry after the current index.
                    // For example, with Count 4 and index 3, it checks entries 0, 1, 2 and 3. With
                    // an empty playlist, it falls through to the current-dance branch.
                    if (soundSource == AlarmSoundSource.PlayNextDanceMusic && AppContext.Playlist.Count > 0)
                    {
                        for (int i = 0; i < AppContext.Playlist.Count; i++)
                        {
                            // The index is pre-incremented and then wrapped by the modulo. It is
                            // kept between calls, so each load moves further along the playlist.
                            PlayListCurrentIndex = ++PlayListCurrentIndex % AppContext.Playlist.Count;
                            PlaylistEntry entry = AppContext.Playlist[PlayListCurrentIndex];
                            if (entry != null && entry.Type == PlaylistEntryType.Dance)
                            {
                                alarmSoundSourceFile = Path.Combine(AppContext.MusicDirectoryPath, entry.Dance.MusicFileName);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The current dance comes from the open play window; when there is none,
                        // the selected alarm file is used instead.
                        if (App.PlayWindow != null)
                        {
                            Dance dance = App.PlayWindow.Dance;
                            alarmSoundSourceFile = Path.Combine(AppContext.MusicDirectoryPath, dance.MusicFileName);
                        }
                        else
                        {
                            alarmSoundSourceFile = this.AlarmSoundSourceFile;
                        }
                    }
                    break;

                case AlarmSoundSource.PlaySelectedAudioFile:
                    alarmSoundSourceFile = this.AlarmSoundSourceFile;
                    break;
                default:
                    break;
            }
            // The path is still null for PlayNothing or when no dance entry was found, and then
            // nothing is loaded.
            if (alarmSoundSourceFile != null)
            {
                Log.Information("BreakTimerWindow: Playing {File}", alarmSoundSourceFile);
                try
                {
                    // Defaults are a stereo mix at normal tempo; they apply unless the path
                    // matches a dance's music file.
                    AudioProcessingStyle audioProcessingStyle = AudioProcessingStyle.MixStereoChannels;
                    this.AudioPlayer.Tempo = 1f;
                    this.AudioPlayer.Volume = ((float)this.MusicVolume, 0);
                    // When the file belongs to a known dance, the extracted channel is the one
                    // opposite the channel holding the voice cues. The dance's play speed sets the
                    // tempo: 450 gives 1.0 and 405 gives 0.9.
                    foreach (Dance dance in this.AppContext.DanceList)
                    {
                        if (alarmSoundSourceFile == Path.Combine(this.AppContext.MusicDirectoryPath, dance.MusicFileName))
                        {
                            switch (dance.VoiceCuesLocation)
                            {
                                case VoiceCuesLocation.NotRecorded:
                                    audioProcessingStyle = AudioProcessingStyle.MixStereoChannels;
                                    break;
                                case VoiceCuesLocation.InLeftChannel:
                                    audioProcessingStyle = AudioProcessingStyle.ExtractRightChannel;
                                    break;
                                case VoiceCuesLocation.InRightChannel:
                                    audioProcessingStyle = AudioProcessingStyle.ExtractLeftChannel;
                                    break;
                                case VoiceCuesLocation.InSeparateFile:
                                    audioProcessingStyle = AudioProcessingStyle.MixStereoChannels;
                                    break;
                            }
                            this.AudioPlayer.Tempo = ((float)dance.PlaySpeed / 450f);
                            break;

                        }
                    }
                    this.AudioPlayer.LoadAudio(alarmSoundSourceFile, audioProcessingStyle);

                }
                catch (Exception e)
                {
                    CustomDialogBox.ShowDialog
                  (
                        "Audio Player Initialization Failed", CustomDialogButton.OK,
                        "Error initializing audio player.",
                        e.Message
                  );
                }
            }

        }
        private void MusicPlayer_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            // When you stop the BreakTimer Alarm, that will force the Playback to Stop
            // You have to filter that out. You can tell by whether the Break Timer is running.
            // If it is not, then don't start the Over Sound.
            if(this.BreakTimerIsRunning)
            {
                // The ended track is stopped before a different file is loaded into the same
                // player.
                this.AudioPlayer.Stop();
                // PlayNothing and any other value leave the player silent; the three playable
                // sources share the same load-and-play path.
                switch (this.AlarmOverSound.AlarmSoundSource)
                {
                    case AlarmSoundSource.PlayCurrentDanceMusic:
                    case AlarmSoundSource.PlayNextDanceMusic:
                    case AlarmSoundSource.PlaySelectedAudioFile:
                        LoadAlarmSoundFile(this.AlarmOverSound.AlarmSoundSource);
                        this.AudioPlayer.Play();
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The command parameter is ignored by all three timer commands.
        /// </summary>
        public void StartTimer(object source)
        {
            StartBreakTimer();
        }
        public void StopTimer(object source)
        {
            StopBreakTimer();
        }
        public void CancelTimer(object source)
        {
            // Closing runs BreakTimerWindow_Closed, which does the actual stopping and cleanup.
            Close();
        }

        private void ChangeAlarmSoundFile(object source)
        {
            // Get the name of the audio file to use as the alarm sound
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Select Alarm Sound File";
            ofd.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.MusicDirectoryPath);
            ofd.Filter = AppSettings.AudioFileFormatFilter;
            ofd.CheckFileExists = true;
            ofd.Multiselect = false;
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no change; setting the property updates the shown file name.
            if (ofd.ShowDialog() == true)
            {
                AlarmSoundSourceFile = ofd.FileName;
            }
        }
        #endregion //Private functions -------------------------------------------------------
        #region # Event/Command handlers ---------------------------------------------------

        private void BreakTimerWindow_Closed(object sender, EventArgs e)
        {
            // The timer is stopped before disposal, so no clock tick or ramp tick can reach the
            // player after it is disposed.
            StopBreakTimer();
            this.AudioPlayer.Dispose();
            WindowConfiguration.Save();
        }
 
        #endregion // Event Handlers -------------------------------------------
    }

}
