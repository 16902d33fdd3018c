/*
 * Keeps the program's user options both in memory and in a key/value settings store. The
 * constructor reads each option from the store under a key equal to its property name, supplying a
 * default, and caches the result in a private field. Every getter returns only that cached field.
 * Every setter updates the field, writes the new value to the store under the same key, and raises
 * PropertyChanged with the property name, so bound controls and other listeners see the change.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace DanceWizard
{
    // The user's options (AppContext.AppSettings). Each is read from the settings store once, with its default,
    // and written back to it whenever it is changed (the SettingsWindow edits them). All are kept at the top
    // level of the store, where HistoryWindow also writes ShowPlaylistPaneOnHistoryWindow.
    public class AppSettings : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Raised by every setter after the new value has been cached and stored, with the property
        /// name as a plain string. Changes are not batched: setting several options raises one
        /// event for each.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName)
        {
            // The ?. call turns raising with no subscriber into a no-op instead of a
            // NullReferenceException. Handlers run synchronously on the setter's thread, before
            // the setter returns.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged implementation

        /// <summary>
        /// Kept for the object's whole lifetime. The constructor reads every option through it and
        /// each setter writes back through it.
        /// </summary>
        private readonly Settings Settings;

        // File dialog filters
        private string __AudioFileFormatFilter;
        private string __CueCardFileFormatFilter;
        private string __CueSheetFileFormatFilter;
        private string __VideoFileFormatFilter;
        private string __DanceModulesFormatFilter;
        private string __DatabaseFormatFilter;
        private string __ProgramFormatFilter;

        // Database and diagnostics
        private bool __EnableIncompleteFeatures;
        private bool __EnableDetailedAudioTraces;
        private bool __TraceCueCardProcessing;
        private bool __BackupRestoreAddDelay;
        private bool __AllowDatabaseWrites;
        private bool __SkipDatabaseUpdatePrompt;
        private bool __ScanDanceRecordsAtStartup;

        // Audio and break timer
        private bool __AudioFadeOutOnStopEnabled;
        private TimeSpan __AudioFadeOutOnStopTime;
        private bool __BreakTimeOverMessageFlashes;
        /// <summary>
        /// Only the AlarmSoundSource inside each AlarmSound reaches the store, and the constructor
        /// rebuilds these objects from it. Nothing else an AlarmSound carries is saved.
        /// </summary>
        private AlarmSound __AlarmSound;
        private AlarmSound __AlarmOverSound;
        private string __AlarmSoundSourceFile;
        private int __AlarmMinimumVolume;
        private int __AlarmMaximumVolume;
        private int __AlarmVolumeIncreaseTimeInterval;
        private TimeSpan __BreakTimerAlarmTime;

        // Cue cards
        private Color __CueCardPastCueColor;
        private Color __CueCardCurrentCueColor;
        private Color __CueCardLeadinCueColor;
        private Color __CueCardFutureCueColor;
        private bool __DisplayCueTextInBlack;

        // Dance modules and portable installation
        private bool __OverwriteModulesWithoutPrompting;
        private bool __ExportVideoFiles;
        private bool __PortableWizardIncludesVideoFiles;

        // History window
        private double __HistoryCriteriaPaneWidth;
        private double __HistoryPlaylistPaneWidth;
        private bool __ShowPlaylistPaneOnHistoryWindow;

        // Remote control
        private bool __RemoteControlEnabled;
        private bool __RemotePlayFromBookmarkOnB6;
        private TimeSpan __RemoteDuplicateButtonLockoutTime;

        //==  AppSettings  ========================================================
        /// <summary> Read every option from the settings store </summary>
        //==========================================================================
        public AppSettings(Settings settings)
        {
            Settings = settings;

            // Filter strings use the file dialog Filter format: display text and pattern
            // alternate, separated by '|', and several patterns in one entry are separated by ';'.
            // The default audio filter therefore offers two choices: the four audio extensions, or
            // All Files.
            __AudioFileFormatFilter = Settings.GetValue("AudioFileFormatFilter", "Audio Files (*.mp3;*.wav;*.aif;*.aiff)|*.mp3;*.wav;*.aif;*.aiff|All Files (*.*)|*.*");
            __CueCardFileFormatFilter = Settings.GetValue("CueCardFileFormatFilter", "Cue Card Files (*.rtf)|*.rtf|All Files (*.*)|*.*");
            __CueSheetFileFormatFilter = Settings.GetValue("CueSheetFileFormatFilter", "Cue Sheet Files (*.pdf)|*.pdf|All Files (*.*)|*.*");
            __VideoFileFormatFilter = Settings.GetValue("VideoFileFormatFilter", "Video Files (*.mp4;*.wmv;*.avi)|*.mp4;*.wmv;*.avi|All Files (*.*)|*.*");
            __DanceModulesFormatFilter = Settings.GetValue("DanceModulesFormatFilter", "Dance Modules (*.dm3)|*.dm3|All Files (*.*)|*.*");
            __DatabaseFormatFilter = Settings.GetValue("DatabaseFormatFilter", "Dance Databases (*.mdb)|*.mdb|All Files (*.*)|*.*");
            __ProgramFormatFilter = Settings.GetValue("ProgramFormatFilter", "Dance Programs (*.dwp)|*.dwp|All Files (*.*)|*.*");

            // The diagnostic and database switches all default to false, except
            // ScanDanceRecordsAtStartup below, which defaults to true.
            __EnableIncompleteFeatures = Settings.GetValue("EnableIncompleteFeatures", false);
            __EnableDetailedAudioTraces = Settings.GetValue("EnableDetailedAudioTraces", false);
            __TraceCueCardProcessing = Settings.GetValue("TraceCueCardProcessing", false);
            __BackupRestoreAddDelay = Settings.GetValue("BackupRestoreAddDelay", false);
            __AllowDatabaseWrites = Settings.GetValue("AllowDatabaseWrites", false);
            __SkipDatabaseUpdatePrompt = Settings.GetValue("SkipDatabaseUpdatePrompt", false);
            __ScanDanceRecordsAtStartup = Settings.GetValue("ScanDanceRecordsAtStartup", true);

            __AudioFadeOutOnStopEnabled = Settings.GetValue("AudioFadeOutOnStopEnabled", true);
            // Fading defaults to on, with a 2 second fade. The time is read and kept even while
            // AudioFadeOutOnStopEnabled is false.
            __AudioFadeOutOnStopTime = Settings.GetValue("AudioFadeOutOnStopTime", TimeSpan.FromSeconds(2));
            __BreakTimeOverMessageFlashes = Settings.GetValue("BreakTimeOverMessageFlashes", true);
            // The store holds an AlarmSoundSource value, and each AlarmSound is built from the
            // value read. By default the break alarm plays the next dance's music and the
            // alarm-over sound plays nothing.
            __AlarmSound = new AlarmSound(Settings.GetValue("AlarmSound", AlarmSoundSource.PlayNextDanceMusic));
            __AlarmOverSound = new AlarmSound(Settings.GetValue("AlarmOverSound", AlarmSoundSource.PlayNothing));
            // Kept as given: nothing here checks that the named file exists.
            __AlarmSoundSourceFile = Settings.GetValue("AlarmSoundSourceFile", "");
            // With the defaults, the alarm rises from 20 to 100 percent over 30 seconds. The
            // setters store any int as given: no range is enforced, and nothing keeps the minimum
            // at or below the maximum.
            __AlarmMinimumVolume = Settings.GetValue("AlarmMinimumVolume", 20);
            __AlarmMaximumVolume = Settings.GetValue("AlarmMaximumVolume", 100);
            __AlarmVolumeIncreaseTimeInterval = Settings.GetValue("AlarmVolumeIncreaseTimeInterval", 30);
            // The break length defaults to 15 minutes.
            __BreakTimerAlarmTime = Settings.GetValue("BreakTimerAlarmTime", TimeSpan.FromMinutes(15));

            // Default cue card colours: gray for past cues, red for the current cue, blue for
            // lead-in cues and black for future cues.
            __CueCardPastCueColor = Settings.GetValue("CueCardPastCueColor", Color.Gray);
            __CueCardCurrentCueColor = Settings.GetValue("CueCardCurrentCueColor", Color.Red);
            __CueCardLeadinCueColor = Settings.GetValue("CueCardLeadinCueColor", Color.Blue);
            __CueCardFutureCueColor = Settings.GetValue("CueCardFutureCueColor", Color.Black);
            __DisplayCueTextInBlack = Settings.GetValue("DisplayCueTextInBlack", false);

            __OverwriteModulesWithoutPrompting = Settings.GetValue("OverwriteModulesWithoutPrompting", false);
            __ExportVideoFiles = Settings.GetValue("ExportVideoFiles", false);
            __PortableWizardIncludesVideoFiles = Settings.GetValue("PortableWizardIncludesVideoFiles", false);

            // The d suffix makes each default a double literal, matching the double fields. The
            // pane widths default to 250 and 300.
            __HistoryCriteriaPaneWidth = Settings.GetValue("HistoryCriteriaPaneWidth", 250d);
            __HistoryPlaylistPaneWidth = Settings.GetValue("HistoryPlaylistPaneWidth", 300d);
            // A value written straight to the store under this key, rather than through the
            // property, is not seen by this instance. The field is read only here, so such a write
            // is neither returned by the getter nor announced by PropertyChanged until a new
            // AppSettings is built from the store.
            __ShowPlaylistPaneOnHistoryWindow = Settings.GetValue("ShowPlaylistPaneOnHistoryWindow", true);

            __RemoteControlEnabled = Settings.GetValue("RemoteControlEnabled", false);
            __RemotePlayFromBookmarkOnB6 = Settings.GetValue("RemotePlayFromBookmarkOnB6", false);
            // With the default of 1 second, a second press of the same button 0.4 s after the
            // first is ignored, while a press 1.5 s later is acted on.
            __RemoteDuplicateButtonLockoutTime = Settings.GetValue("RemoteDuplicateButtonLockoutTime", TimeSpan.FromSeconds(1));
        } //====================================================== AppSettings ===

        #region File dialog filters

        public string AudioFileFormatFilter
        {
            get { return __AudioFileFormatFilter; }
            // Every setter follows this order: cache, store, notify. Caching first means a
            // PropertyChanged handler that reads the property gets the new value. No setter
            // compares against the old value, so assigning the same value still writes the store
            // and raises the event.
            set { __AudioFileFormatFilter = value; Settings.SetValue("AudioFileFormatFilter", value); Notify("AudioFileFormatFilter"); }
        }

        public string CueCardFileFormatFilter
        {
            get { return __CueCardFileFormatFilter; }
            set { __CueCardFileFormatFilter = value; Settings.SetValue("CueCardFileFormatFilter", value); Notify("CueCardFileFormatFilter"); }
        }

        public string CueSheetFileFormatFilter
        {
            get { return __CueSheetFileFormatFilter; }
            set { __CueSheetFileFormatFilter = value; Settings.SetValue("CueSheetFileFormatFilter", value); Notify("CueSheetFileFormatFilter"); }
        }

        public string VideoFileFormatFilter
        {
            get { return __VideoFileFormatFilter; }
            set { __VideoFileFormatFilter = value; Settings.SetValue("VideoFileFormatFilter", value); Notify("VideoFileFormatFilter"); }
        }

        public string DanceModulesFormatFilter
        {
            get { return __DanceModulesFormatFilter; }
            set { __DanceModulesFormatFilter = value; Settings.SetValue("DanceModulesFormatFilter", value); Notify("DanceModulesFormatFilter"); }
        }

        public string DatabaseFormatFilter
        {
            get { return __DatabaseFormatFilter; }
            set { __DatabaseFormatFilter = value; Settings.SetValue("DatabaseFormatFilter", value); Notify("DatabaseFormatFilter"); }
        }

        public string ProgramFormatFilter
        {
            get { return __ProgramFormatFilter; }
            set { __ProgramFormatFilter = value; Settings.SetValue("ProgramFormatFilter", value); Notify("ProgramFormatFilter"); }
        }

        #endregion File dialog filters

        #region Database and diagnostics

        // Shows the database fields and functions that are not finished yet
        public bool EnableIncompleteFeatures
        {
            get { return __EnableIncompleteFeatures; }
            set { __EnableIncompleteFeatures = value; Settings.SetValue("EnableIncompleteFeatures", value); Notify("EnableIncompleteFeatures"); }
        }

        // Writes the audio processing traces (Verbose) to the log
        public bool EnableDetailedAudioTraces
        {
            get { return __EnableDetailedAudioTraces; }
            set { __EnableDetailedAudioTraces = value; Settings.SetValue("EnableDetailedAudioTraces", value); Notify("EnableDetailedAudioTraces"); }
        }

        // Writes the cue card highlighting traces (Verbose) to the log
        public bool TraceCueCardProcessing
        {
            get { return __TraceCueCardProcessing; }
            set { __TraceCueCardProcessing = value; Settings.SetValue("TraceCueCardProcessing", value); Notify("TraceCueCardProcessing"); }
        }

        // Slows the database backup copy down (small blocks with a pause), to watch its progress
        public bool BackupRestoreAddDelay
        {
            get { return __BackupRestoreAddDelay; }
            set { __BackupRestoreAddDelay = value; Settings.SetValue("BackupRestoreAddDelay", value); Notify("BackupRestoreAddDelay"); }
        }

        // Write to the database without asking first
        public bool AllowDatabaseWrites
        {
            get { return __AllowDatabaseWrites; }
            set { __AllowDatabaseWrites = value; Settings.SetValue("AllowDatabaseWrites", value); Notify("AllowDatabaseWrites"); }
        }

        // "Don't ask again" of the prompt to update the database for all DanceWizard features
        public bool SkipDatabaseUpdatePrompt
        {
            get { return __SkipDatabaseUpdatePrompt; }
            set { __SkipDatabaseUpdatePrompt = value; Settings.SetValue("SkipDatabaseUpdatePrompt", value); Notify("SkipDatabaseUpdatePrompt"); }
        }

        // Look for suspicious voice cue delays when the database is opened
        public bool ScanDanceRecordsAtStartup
        {
            get { return __ScanDanceRecordsAtStartup; }
            // Unlike the rest of this group, this defaults to true, so the scan runs unless the
            // user turns it off.
            set { __ScanDanceRecordsAtStartup = value; Settings.SetValue("ScanDanceRecordsAtStartup", value); Notify("ScanDanceRecordsAtStartup"); }
        }

        #endregion Database and diagnostics

        #region Audio and break timer

        public bool AudioFadeOutOnStopEnabled
        {
            get { return __AudioFadeOutOnStopEnabled; }
            set { __AudioFadeOutOnStopEnabled = value; Settings.SetValue("AudioFadeOutOnStopEnabled", value); Notify("AudioFadeOutOnStopEnabled"); }
        }

        public TimeSpan AudioFadeOutOnStopTime
        {
            get { return __AudioFadeOutOnStopTime; }
            // The string passed to Notify must match the property name exactly, because listeners
            // compare by name. It is also the store key, so renaming a property means changing
            // both strings, and values saved under the old key are then no longer read.
            set { __AudioFadeOutOnStopTime = value; Settings.SetValue("AudioFadeOutOnStopTime", value); Notify("AudioFadeOutOnStopTime"); }
        }

        public bool BreakTimeOverMessageFlashes
        {
            get { return __BreakTimeOverMessageFlashes; }
            set { __BreakTimeOverMessageFlashes = value; Settings.SetValue("BreakTimeOverMessageFlashes", value); Notify("BreakTimeOverMessageFlashes"); }
        }

        // What plays when the break is over
        public AlarmSound AlarmSound
        {
            get { return __AlarmSound; }
            // value must not be null. The field is assigned before value.AlarmSoundSource is read,
            // so a null throws after the field has changed but before anything is stored or
            // announced.
            set { __AlarmSound = value; Settings.SetValue("AlarmSound", value.AlarmSoundSource); Notify("AlarmSound"); }
        }

        // What plays when the alarm sound has ended
        public AlarmSound AlarmOverSound
        {
            get { return __AlarmOverSound; }
            // Stored the same way as AlarmSound, as its source value only, under its own key.
            set { __AlarmOverSound = value; Settings.SetValue("AlarmOverSound", value.AlarmSoundSource); Notify("AlarmOverSound"); }
        }

        public string AlarmSoundSourceFile
        {
            get { return __AlarmSoundSourceFile; }
            set { __AlarmSoundSourceFile = value; Settings.SetValue("AlarmSoundSourceFile", value); Notify("AlarmSoundSourceFile"); }
        }

        // Volume (percent) the alarm starts at
        public int AlarmMinimumVolume
        {
            get { return __AlarmMinimumVolume; }
            set { __AlarmMinimumVolume = value; Settings.SetValue("AlarmMinimumVolume", value); Notify("AlarmMinimumVolume"); }
        }

        // Volume (percent) the alarm rises to
        public int AlarmMaximumVolume
        {
            get { return __AlarmMaximumVolume; }
            set { __AlarmMaximumVolume = value; Settings.SetValue("AlarmMaximumVolume", value); Notify("AlarmMaximumVolume"); }
        }

        // Seconds the alarm takes to rise from the minimum to the maximum volume
        public int AlarmVolumeIncreaseTimeInterval
        {
            get { return __AlarmVolumeIncreaseTimeInterval; }
            set { __AlarmVolumeIncreaseTimeInterval = value; Settings.SetValue("AlarmVolumeIncreaseTimeInterval", value); Notify("AlarmVolumeIncreaseTimeInterval"); }
        }

        // Length of the break
        public TimeSpan BreakTimerAlarmTime
        {
            get { return __BreakTimerAlarmTime; }
            // The whole TimeSpan is cached and stored, and nothing here rejects a zero or negative
            // length.
            set { __BreakTimerAlarmTime = value; Settings.SetValue("BreakTimerAlarmTime", value); Notify("BreakTimerAlarmTime"); }
        }

        #endregion Audio and break timer

        #region Cue cards

        public Color CueCardPastCueColor
        {
            get { return __CueCardPastCueColor; }
            set { __CueCardPastCueColor = value; Settings.SetValue("CueCardPastCueColor", value); Notify("CueCardPastCueColor"); }
        }

        public Color CueCardCurrentCueColor
        {
            get { return __CueCardCurrentCueColor; }
            set { __CueCardCurrentCueColor = value; Settings.SetValue("CueCardCurrentCueColor", value); Notify("CueCardCurrentCueColor"); }
        }

        public Color CueCardLeadinCueColor
        {
            get { return __CueCardLeadinCueColor; }
            set { __CueCardLeadinCueColor = value; Settings.SetValue("CueCardLeadinCueColor", value); Notify("CueCardLeadinCueColor"); }
        }

        public Color CueCardFutureCueColor
        {
            get { return __CueCardFutureCueColor; }
            set { __CueCardFutureCueColor = value; Settings.SetValue("CueCardFutureCueColor", value); Notify("CueCardFutureCueColor"); }
        }

        // Show the cues still to come in the future cue colour instead of the cue card's own colours
        public bool DisplayCueTextInBlack
        {
            get { return __DisplayCueTextInBlack; }
            set { __DisplayCueTextInBlack = value; Settings.SetValue("DisplayCueTextInBlack", value); Notify("DisplayCueTextInBlack"); }
        }

        #endregion Cue cards

        #region Dance modules and portable installation

        public bool OverwriteModulesWithoutPrompting
        {
            get { return __OverwriteModulesWithoutPrompting; }
            // The three switches in this group all default to false.
            set { __OverwriteModulesWithoutPrompting = value; Settings.SetValue("OverwriteModulesWithoutPrompting", value); Notify("OverwriteModulesWithoutPrompting"); }
        }

        public bool ExportVideoFiles
        {
            get { return __ExportVideoFiles; }
            set { __ExportVideoFiles = value; Settings.SetValue("ExportVideoFiles", value); Notify("ExportVideoFiles"); }
        }

        public bool PortableWizardIncludesVideoFiles
        {
            get { return __PortableWizardIncludesVideoFiles; }
            set { __PortableWizardIncludesVideoFiles = value; Settings.SetValue("PortableWizardIncludesVideoFiles", value); Notify("PortableWizardIncludesVideoFiles"); }
        }

        #endregion Dance modules and portable installation

        #region History window

        public double HistoryCriteriaPaneWidth
        {
            get { return __HistoryCriteriaPaneWidth; }
            // Widths are plain doubles with no lower or upper limit applied here; whatever value
            // is assigned is cached and saved.
            set { __HistoryCriteriaPaneWidth = value; Settings.SetValue("HistoryCriteriaPaneWidth", value); Notify("HistoryCriteriaPaneWidth"); }
        }

        public double HistoryPlaylistPaneWidth
        {
            get { return __HistoryPlaylistPaneWidth; }
            set { __HistoryPlaylistPaneWidth = value; Settings.SetValue("HistoryPlaylistPaneWidth", value); Notify("HistoryPlaylistPaneWidth"); }
        }

        public bool ShowPlaylistPaneOnHistoryWindow
        {
            get { return __ShowPlaylistPaneOnHistoryWindow; }
            set { __ShowPlaylistPaneOnHistoryWindow = value; Settings.SetValue("ShowPlaylistPaneOnHistoryWindow", value); Notify("ShowPlaylistPaneOnHistoryWindow"); }
        }

        #endregion History window

        #region Remote control

        // Act on the buttons received from the X10 remote control
        public bool RemoteControlEnabled
        {
            get { return __RemoteControlEnabled; }
            // Defaults to false, so remote buttons are not acted on until the user turns this on.
            set { __RemoteControlEnabled = value; Settings.SetValue("RemoteControlEnabled", value); Notify("RemoteControlEnabled"); }
        }

        // DanceMaster code sets have Play from bookmark on B6 instead of A4
        public bool RemotePlayFromBookmarkOnB6
        {
            get { return __RemotePlayFromBookmarkOnB6; }
            set { __RemotePlayFromBookmarkOnB6 = value; Settings.SetValue("RemotePlayFromBookmarkOnB6", value); Notify("RemotePlayFromBookmarkOnB6"); }
        }

        // A repeat of the same button within this time is ignored
        public TimeSpan RemoteDuplicateButtonLockoutTime
        {
            get { return __RemoteDuplicateButtonLockoutTime; }
            // Any TimeSpan is stored as given, including zero or a negative value; nothing here
            // rejects either.
            set { __RemoteDuplicateButtonLockoutTime = value; Settings.SetValue("RemoteDuplicateButtonLockoutTime", value); Notify("RemoteDuplicateButtonLockoutTime"); }
        }

        #endregion Remote control
    }
}
