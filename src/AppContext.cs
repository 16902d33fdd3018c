using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using DanceWizard.Controls;
using DanceWizard.RemoteControl;
using DanceWizard.RemoteControl.X10;

namespace DanceWizard
{
    // The application context (App.AppContext): the program's folders, log, options and licence, the open dance
    // database and the lists it fills, which the windows bind, the column sets of the lists, and the values
    // DanceWizard remembers in the settings store (App.Settings).
    //
    // Folders: the program folder (DanceWizardLocation) holds the program, the help file, the licence agreement
    // and the release notes. The dance data lives under BaseDirectoryPath ("My Dances" in the user's Documents):
    // the database and the Music, CueCards, CueSheets, VoiceCues, VoiceIntros, Videos, DancePrograms,
    // DatabaseBackups and AlarmSounds folders; the licence file is License.xml in the user's Documents.
    // A portable installation (PortableInstallationWizard) has the settings database file beside the program,
    // and "My Dances" and "My Documents" there too; its settings hold the paths relative to the program folder.
    public class AppContext : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged implementation

        /// <summary>
        /// This is the most entries the database most-recently-used list keeps.
        /// </summary>
        private const int MaximumDatabaseMRUCount = 8;

        private string __BaseDirectoryPath;
        private string __DatabaseFileName;
        private DateTime __CurrentTime;
        private int __PlayListCurrentIndex;
        private bool IsPortableInstallation;
        private string MyDocumentsPath;
        private LoggingLevelSwitch LogLevelSwitch;

        private Settings Settings { get { return App.Settings; } }

        #region Initialization

        public AppContext()
        {
            __BaseDirectoryPath = "";
            __DatabaseFileName = "";
            // -1 means no playlist entry has been played.
            __PlayListCurrentIndex = -1;
        }

        //==  Initialize  =========================================================
        /// <summary>
        /// Set up the program at start-up: version, folders, log, options, lists, licence, help and remote control
        /// </summary>
        //==========================================================================
        public void Initialize()
        {
            // Dance modules name their entries in code page 437 (DanceModule.cs), which .NET provides only on request
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            DanceWizardVersion = typeof(AppContext).Assembly.GetName().Version.ToString();
            __CurrentTime = DateTime.Now;

            // Folders of the program and of its data
            DanceWizardLocation = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // DanceWizardLocation has no trailing separator because it was trimmed above.
            // ToStoredPath relies on this when it adds exactly one separator.
            IsPortableInstallation = File.Exists(Path.Combine(DanceWizardLocation, SettingsDatabaseFileName));

            string programDataPath;
            string defaultBaseDirectoryPath;
            if (IsPortableInstallation)
            {
                programDataPath = DanceWizardLocation;
                // A portable installation keeps its documents and dance data inside the program
                // folder.
                MyDocumentsPath = Path.Combine(DanceWizardLocation, "My Documents");
                defaultBaseDirectoryPath = Path.Combine(DanceWizardLocation, "My Dances");
            }
            else
            {
                // A non-portable installation keeps its temporary files and logs under
                // LocalApplicationData\DanceWizard.
                programDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DanceWizard");
                MyDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                defaultBaseDirectoryPath = Path.Combine(MyDocumentsPath, "My Dances");
            }

            UnpackDirectoryPath = Path.Combine(programDataPath, "Unpack");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(UnpackDirectoryPath);

            // Logging starts before the options are read, so that the rest of start-up is logged.
            // The level starts at Debug.
            StartLogging(Path.Combine(programDataPath, "Logs"));
            Log.Information("==========  DanceWizard {Version} Starting  ==========", DanceWizardVersion);
            Log.Information("AppContext: Location: {Location} Portable: {Portable}", DanceWizardLocation, IsPortableInstallation);

            // Options and remembered locations
            AppSettings = new AppSettings(Settings);
            AppSettings.PropertyChanged += AppSettings_PropertyChanged;
            // This call must follow the creation of AppSettings, because UpdateLogLevel reads its
            // trace options.
            UpdateLogLevel();

            // This read must follow the setting of DanceWizardLocation and IsPortableInstallation,
            // because both stored-path conversions depend on them. The default is passed in its
            // stored form so that it converts back like any stored value.
            __BaseDirectoryPath = FromStoredPath(Settings.GetValue("BaseDirectoryPath", ToStoredPath(defaultBaseDirectoryPath)));
            __DatabaseFileName = FromStoredPath(Settings.GetValue("DatabaseFileName", ""));
            Log.Information("AppContext: BaseDirectory: {Directory} Database: {Database}", BaseDirectoryPath, DatabaseFileName);

            // The entries that stand for "no rhythm", "all rhythms", "no category", "all venues" and a lost venue
            EnglishUS_TextInfo = new CultureInfo("en-US", false).TextInfo;
            // EmptyRhythm and AllRhythms share EmptyRhythmId. Only their names and abbreviations
            // tell them apart.
            EmptyRhythm = new Rhythm(Rhythm.EmptyRhythmId, "", "", 0, new BeatsPerMinuteRange());
            AllRhythms = new Rhythm(Rhythm.EmptyRhythmId, "All", "AL", 0, new BeatsPerMinuteRange());
            EmptyCategory = new Category(Category.EmptyCategoryId, "");
            // AllVenues has Id 0, the same value CurrentVenue stores when no venue is chosen.
            AllVenues = new Venue(0, "All");
            NonExtantVenue = new Venue(-3, "Unknown Venue");

            RemoteCommandsById = CreateRemoteCommands();
            RemoteProcessorList.CollectionChanged += RemoteProcessorList_CollectionChanged;
            Playlist = new Playlist(PlaylistType.Primary, true);

            DanceDatabase = new DanceMasterV3Database();
            // The command can always run. A null parameter opens the file dialog.
            ChangeDatabaseCommand = new OperationCommand(ChangeDatabase, o => true);

            // The licence is read before the remote control starts, because StartRemoteControl
            // checks the licensed feature.
            ReadUserLicense();

            // WPF accepts only one metadata override per type for a dependency property, so
            // Initialize must run only once.
            Help.FilenameProperty.OverrideMetadata(typeof(FrameworkElement), new PropertyMetadata(Path.Combine(DanceWizardLocation, "DanceWizard.chm")));

            if (AppSettings.RemoteControlEnabled)
            {
                StartRemoteControl();
            }
        } //======================================================= Initialize ===

        private void AppSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "EnableDetailedAudioTraces":
                case "TraceCueCardProcessing":
                    UpdateLogLevel();
                    break;

                case "RemoteControlEnabled":
                    // Turning the option on starts a receiver only when none exists. Turning it
                    // off leaves a running receiver as it is.
                    if (AppSettings.RemoteControlEnabled && X10Receiver == null)
                    {
                        StartRemoteControl();
                    }
                    break;
            }
        }

        #endregion Initialization

        #region Version, log, options, time

        public string DanceWizardVersion { get; private set; }

        public AppSettings AppSettings { get; private set; }

        public TextInfo EnglishUS_TextInfo { get; private set; }

        // Set every second by the application clock
        public DateTime CurrentTime
        {
            get { return __CurrentTime; }
            // A change notice is raised on every set, even when the value is unchanged.
            set { __CurrentTime = value; Notify("CurrentTime"); }
        }

        //==  StartLogging  =======================================================
        /// <summary> Log to a daily file in the program's data folder </summary>
        //==========================================================================
        private void StartLogging(string logDirectoryPath)
        {
            Directory.CreateDirectory(logDirectoryPath);
            LogLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Debug);

            // Serilog puts the date into the file name before ".log". A new file starts each day,
            // the last 10 are kept, and shared lets more than one running copy write to them.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(LogLevelSwitch)
                .Destructure.With(new SelfDestructuringPolicy())
                .WriteTo.File(Path.Combine(logDirectoryPath, "DanceWizard-.log"),
                              rollingInterval: RollingInterval.Day, retainedFileCountLimit: 10, shared: true)
                .CreateLogger();
        } //===================================================== StartLogging ===

        public void StopLogging()
        {
            Log.CloseAndFlush();
        }

        // The audio and cue card traces are written at the Verbose level
        private void UpdateLogLevel()
        {
            // Verbose is used when either trace option is on. Otherwise the level is Debug.
            LogLevelSwitch.MinimumLevel = (AppSettings.EnableDetailedAudioTraces || AppSettings.TraceCueCardProcessing)
                ? LogEventLevel.Verbose : LogEventLevel.Debug;
        }

        // The classes of DanceWizard choose what of them is logged by implementing IDestructuringPolicy for themselves
        private class SelfDestructuringPolicy : IDestructuringPolicy
        {
            public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
            {
                IDestructuringPolicy policy = value as IDestructuringPolicy;
                // A SelfDestructuringPolicy passed as the value is excluded, so that this policy
                // never calls itself. Returning false lets Serilog destructure the value in its
                // usual way.
                if (policy != null && !(value is SelfDestructuringPolicy))
                {
                    return policy.TryDestructure(value, propertyValueFactory, out result);
                }
                result = null;
                return false;
            }
        }

        #endregion Version, log, options, time

        #region Folders and files

        // The program folder
        public string DanceWizardLocation { get; private set; }

        // The dance data folder ("My Dances"); the installation wizard may choose another one
        public string BaseDirectoryPath
        {
            get { return __BaseDirectoryPath; }
            set
            {
                // The folder paths below are computed from this value on each read. They raise no
                // change notice of their own.
                __BaseDirectoryPath = value;
                Settings.SetValue("BaseDirectoryPath", ToStoredPath(value));
                Notify("BaseDirectoryPath");
            }
        }

        // Temporary folder for unpacked dance modules and print previews
        public string UnpackDirectoryPath { get; private set; }

        public string SettingsDatabaseFileName { get { return Settings.DefaultDatabaseFileName; } }

        public string UserLicenseFileName { get { return Path.Combine(MyDocumentsPath, "License.xml"); } }

        public string LicenseAgreementFileName { get { return Path.Combine(DanceWizardLocation, "LicenseAgreement.xps"); } }

        public string ReleaseNotesFileName { get { return Path.Combine(DanceWizardLocation, "ReleaseNotes.xps"); } }

        public string MusicDirectoryName { get { return "Music"; } }
        /// <summary>
        /// Example: with BaseDirectoryPath "D:\My Dances" this is "D:\My Dances\Music".
        /// </summary>
        public string MusicDirectoryPath { get { return Path.Combine(BaseDirectoryPath, MusicDirectoryName); } }

        public string CueCardDirectoryName { get { return "CueCards"; } }
        public string CueCardDirectoryPath { get { return Path.Combine(BaseDirectoryPath, CueCardDirectoryName); } }

        public string CueSheetDirectoryName { get { return "CueSheets"; } }
        public string CueSheetDirectoryPath { get { return Path.Combine(BaseDirectoryPath, CueSheetDirectoryName); } }

        public string VoiceCuesDirectoryName { get { return "VoiceCues"; } }
        public string VoiceCuesDirectoryPath { get { return Path.Combine(BaseDirectoryPath, VoiceCuesDirectoryName); } }

        public string VoiceIntrosDirectoryName { get { return "VoiceIntros"; } }
        public string VoiceIntrosDirectoryPath { get { return Path.Combine(BaseDirectoryPath, VoiceIntrosDirectoryName); } }

        public string VideoDirectoryName { get { return "Videos"; } }
        public string VideoDirectoryPath { get { return Path.Combine(BaseDirectoryPath, VideoDirectoryName); } }

        public string DanceProgramDirectoryName { get { return "DancePrograms"; } }
        public string DanceProgramDirectoryPath { get { return Path.Combine(BaseDirectoryPath, DanceProgramDirectoryName); } }

        public string DatabaseBackupDirectoryName { get { return "DatabaseBackups"; } }
        public string DatabaseBackupDirectoryPath { get { return Path.Combine(BaseDirectoryPath, DatabaseBackupDirectoryName); } }

        public string AlarmSoundsDirectoryName { get { return "AlarmSounds"; } }
        public string AlarmSoundsDirectoryPath { get { return Path.Combine(BaseDirectoryPath, AlarmSoundsDirectoryName); } }

        // A portable installation keeps the paths inside the program folder relative to it
        private string ToStoredPath(string path)
        {
            // The prefix ends with a separator, so that a sibling folder whose name starts the
            // same way is not cut. Example: with the program in E:\DanceWizard, "E:\DanceWizard\My
            // Dances\Dances" is stored as "My Dances\Dances", while "E:\DanceWizardOld\Dances" is
            // stored unchanged.
            string prefix = DanceWizardLocation + Path.DirectorySeparatorChar;
            if (IsPortableInstallation && !String.IsNullOrEmpty(path) && path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return path.Substring(prefix.Length);
            }
            return path;
        }

        private string FromStoredPath(string path)
        {
            // Rooted paths and paths in a non-portable installation are returned as they are. Only
            // a relative path in a portable installation is joined to the program folder.
            if (IsPortableInstallation && !String.IsNullOrEmpty(path) && !Path.IsPathRooted(path))
            {
                return Path.Combine(DanceWizardLocation, path);
            }
            return path;
        }

        #endregion Folders and files

        #region Licence

        public UserLicense UserLicense { get; private set; }

        //==  ReadUserLicense  ====================================================
        /// <summary>
        /// Read the licence file. DanceWizard has no public key to verify a licence signature with, so no
        /// licence file is accepted and the user licence stays Unlicensed.
        /// </summary>
        //==========================================================================
        private void ReadUserLicense()
        {
            // The same UserLicense object is kept across reads, so that bindings to it stay valid.
            // Initialize resets it each time.
            if (UserLicense == null)
            {
                UserLicense = new UserLicense();
            }
            UserLicense.Initialize();

            if (File.Exists(UserLicenseFileName) && LicenseFileIsValid(UserLicenseFileName))
            {
                Log.Information("AppContext: License {File} verified", UserLicenseFileName);
            }

            Log.Information("AppContext: License: {@License}", UserLicense);
        } //================================================== ReadUserLicense ===

        //==  InstallUserLicense  =================================================
        /// <summary> Install a licence file the user chose, when its signature verifies </summary>
        /// <returns> false when the licence is refused </returns>
        //==========================================================================
        public bool InstallUserLicense(string fileName)
        {
            if (!LicenseFileIsValid(fileName))
            {
                return false;
            }

            Directory.CreateDirectory(MyDocumentsPath);
            // An installed licence file replaces any earlier one.
            File.Copy(fileName, UserLicenseFileName, true);
            Log.Information("AppContext: License {File} installed as {LicenseFile}", fileName, UserLicenseFileName);
            ReadUserLicense();
            return true;
        } //=============================================== InstallUserLicense ===

        private bool LicenseFileIsValid(string fileName)
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    // A malformed file makes Load throw. The exception is logged below and the
                    // file is refused.
                    Standard.Licensing.License license = Standard.Licensing.License.Load(stream);
                    if (license.VerifySignature(null))
                    {
                        return true;
                    }
                    Log.Warning("AppContext: License {File} signature is not valid", fileName);
                }
            }
            catch (Exception e)
            {
                Log.Warning("AppContext: License {File} cannot be read; Exception: {@Exception}", fileName, e);
            }
            return false;
        }

        public bool IsFeatureEnabled(LicensedFeature feature)
        {
            // A feature counts as enabled only when the licence itself is valid and the licence
            // enables that feature.
            return UserLicense.IsValid && UserLicense.IsFeatureEnabled(feature);
        }

        public LicensedFeatureState GetFeatureState(LicensedFeature feature)
        {
            return IsFeatureEnabled(feature) ? LicensedFeatureState.Enabled : LicensedFeatureState.Disabled;
        }

        #endregion Licence

        #region Music durations

        private int __MusicDurationScanNumber;

        // The background scan that stores the music durations the database does not hold yet
        public BackgroundDurationScanState MusicDurationScanState { get; private set; }

        //==  ScanMusicDurations  =================================================
        /// <summary>
        /// Measure, in the background, the music of each dance whose duration the database does not hold yet and
        /// store it (DanceDatabase.UpdateMusicDuration), so that playlists can add up their times. The scan pauses
        /// while the database is closed for a backup, and ends when a database is opened or a write is refused.
        /// </summary>
        //==========================================================================
        private async void ScanMusicDurations()
        {
            // The scan remembers the open count it started under. OpenDatabase raises
            // __MusicDurationScanNumber, so a scan of an earlier database sees a different number
            // at its next check and returns without storing anything.
            int scanNumber = __MusicDurationScanNumber;
            // Unasked: only where database writes are allowed without a prompt
            if (!DanceDatabase.Configuration.DanceHasField_MusicDuration || !AppSettings.AllowDatabaseWrites)
            {
                MusicDurationScanState = BackgroundDurationScanState.Completed;
                return;
            }

            MusicDurationScanState = BackgroundDurationScanState.Running;
            Log.Information("AppContext: Music duration scan of {File} started", DatabaseFileName);
            // The list is copied first because DanceList can be emptied and filled again while the
            // scan waits at an await. Enumerating the live collection would then fail.
            foreach (Dance dance in DanceList.Where(d => d.MusicDuration == TimeSpan.Zero && d.HasMusicFileName()).ToList())
            {
                string musicFileName = Path.Combine(dance.MusicDirectoryPath, dance.MusicFileName);
                // The file is measured on a thread-pool thread. The dance is stored only after the
                // pause and open-count checks below, so a measurement finished during a backup
                // waits until the database is reconnected.
                AudioFileInfo info = await Task.Run(() => Utility.GetAudioInfo(musicFileName));
                // While the database is closed for a backup, the scan checks once a second. It
                // leaves the loop when the backup ends or when another database is opened.
                while (MusicDurationScanState == BackgroundDurationScanState.Paused && scanNumber == __MusicDurationScanNumber)
                {
                    await Task.Delay(1000);
                }
                if (scanNumber != __MusicDurationScanNumber)
                {
                    return;
                }
                // A file that cannot be measured is skipped and its duration stays zero. A refused
                // write ends the scan, which is then marked Completed.
                if (info.IsValid && !DanceDatabase.UpdateMusicDuration(dance, info.Duration))
                {
                    break;
                }
            }
            MusicDurationScanState = BackgroundDurationScanState.Completed;
            Log.Information("AppContext: Music duration scan of {File} ended", DatabaseFileName);
        } //============================================= ScanMusicDurations ===

        #endregion Music durations

        #region Remote control

        public X10Receiver X10Receiver { get; private set; }

        public Dictionary<RemoteCommandId, RemoteCommand> RemoteCommandsById { get; private set; }

        public ObservableCollection<RemoteCommandProcessor> RemoteProcessorList { get; } = new ObservableCollection<RemoteCommandProcessor>();

        private static Dictionary<RemoteCommandId, RemoteCommand> CreateRemoteCommands()
        {
            Dictionary<RemoteCommandId, RemoteCommand> commands = new Dictionary<RemoteCommandId, RemoteCommand>();

            commands[RemoteCommandId.NotAssigned] = new RemoteCommand(RemoteCommandId.NotAssigned, "Not Assigned", "");
            commands[RemoteCommandId.Music] = new RemoteCommand(RemoteCommandId.Music, "Music");
            commands[RemoteCommandId.Cues] = new RemoteCommand(RemoteCommandId.Cues, "Cues");
            commands[RemoteCommandId.VoiceIntros] = new RemoteCommand(RemoteCommandId.VoiceIntros, "Voice Intros");
            commands[RemoteCommandId.PlayFromBookmark] = new RemoteCommand(RemoteCommandId.PlayFromBookmark, "Play From Bookmark", "Bookmark");
            commands[RemoteCommandId.Skip] = new RemoteCommand(RemoteCommandId.Skip, "Skip");
            commands[RemoteCommandId.Playlist] = new RemoteCommand(RemoteCommandId.Playlist, "Playlist");
            commands[RemoteCommandId.Speed] = new RemoteCommand(RemoteCommandId.Speed, "Speed");
            commands[RemoteCommandId.On] = new RemoteCommand(RemoteCommandId.On, "On");
            commands[RemoteCommandId.Off] = new RemoteCommand(RemoteCommandId.Off, "Off");
            commands[RemoteCommandId.Play] = new RemoteCommand(RemoteCommandId.Play, "Play");
            commands[RemoteCommandId.Stop] = new RemoteCommand(RemoteCommandId.Stop, "Stop");
            commands[RemoteCommandId.Cancel] = new RemoteCommand(RemoteCommandId.Cancel, "Cancel");
            commands[RemoteCommandId.Up] = new RemoteCommand(RemoteCommandId.Up, "Up", "Bright");
            commands[RemoteCommandId.Down] = new RemoteCommand(RemoteCommandId.Down, "Down", "Dim");

            return commands;
        }

        private void StartRemoteControl()
        {
            // Without the licensed feature no receiver is created, and X10Receiver stays null.
            if (!IsFeatureEnabled(LicensedFeature.RemoteControlSupport))
            {
                Log.Information("AppContext: X10 remote control needs a license");
                return;
            }
            try
            {
                // If the constructor throws, X10Receiver stays null. Turning RemoteControlEnabled
                // on again then retries the start.
                X10Receiver = new X10Receiver();
                UpdateActiveCommandProcessors();
                Log.Information("AppContext: X10 remote control receiver started");
            }
            catch (Exception e)
            {
                Log.Error("AppContext: X10 remote control receiver failed to start; Exception: {@Exception}", e);
            }
        }

        // The receiver passes what it receives to the command processors of the open database
        private void RemoteProcessorList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateActiveCommandProcessors();
        }

        private void UpdateActiveCommandProcessors()
        {
            if (X10Receiver != null)
            {
                // The receiver's processors are replaced as a whole, so they always match
                // RemoteProcessorList after a change to it.
                X10Receiver.ActiveCommandProcessors.Clear();
                X10Receiver.ActiveCommandProcessors.AddRange(RemoteProcessorList);
            }
        }

        #endregion Remote control

        #region Database

        public DanceDatabase DanceDatabase { get; private set; }

        // The database file in use (the last one opened)
        public string DatabaseFileName
        {
            get { return __DatabaseFileName; }
        }

        // The settings section of the values kept for each database
        public string DatabaseSpecificSettingsKey
        {
            // The key is the stored form of the path, so in a portable installation it is relative
            // to the program folder. With no database it is null.
            get { return String.IsNullOrWhiteSpace(DatabaseFileName) ? null : ToStoredPath(DatabaseFileName); }
        }

        // The databases opened lately, the one in use first
        public IEnumerable<string> DatabaseMRUList
        {
            get
            {
                List<string> fileNames = new List<string>();
                if (!String.IsNullOrWhiteSpace(DatabaseFileName))
                {
                    fileNames.Add(DatabaseFileName);
                }
                // Entries are separated by "|", and empty entries are dropped. Files already
                // listed, ignoring case, are not added again.
                foreach (string storedFileName in Settings.GetValue("DatabaseMRUList", "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string fileName = FromStoredPath(storedFileName);
                    if (!fileNames.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                    {
                        fileNames.Add(fileName);
                    }
                }
                return fileNames;
            }
        }

        // Parameter: the database file to change to; null to choose it with a file dialog
        public OperationCommand ChangeDatabaseCommand { get; private set; }

        //==  OpenDatabase  =======================================================
        /// <summary>
        /// Open a dance database (closing the one in use), with the prompts to update it, and read it into the
        /// lists; on success it becomes DatabaseFileName and heads the most-recently-used list
        /// </summary>
        /// <returns> false when the file does not exist or cannot be opened </returns>
        //==========================================================================
        public bool OpenDatabase(string fileName)
        {
            // The music duration scan of the database in use ends here
            __MusicDurationScanNumber++;

            // The open count above is raised even when this check fails, so a failed open also
            // ends the scan of the database in use.
            if (String.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
            {
                Log.Warning("AppContext: OpenDatabase: {File} does not exist", fileName);
                return false;
            }

            // The database in use is closed before the new one is tried. If that open fails,
            // nothing is open until the caller opens a database again.
            if (DanceDatabase.DatabaseFileName != null)
            {
                DanceDatabase.CloseDatabase();
            }

            // The second argument asks the database to prompt before updating the file, unless the
            // user chose to skip that prompt.
            if (!DanceDatabase.OpenDatabase(fileName, !AppSettings.SkipDatabaseUpdatePrompt))
            {
                return false;
            }

            RememberDatabaseFileName(fileName);
            Log.Information("AppContext: Database {File} opened", fileName);
            // ScanMusicDurations is async void. It runs until its first await and then returns, so
            // OpenDatabase does not wait for the scan.
            ScanMusicDurations();
            return true;
        } //===================================================== OpenDatabase ===

        private void RememberDatabaseFileName(string fileName)
        {
            // Duplicates are compared ignoring case, the new file goes first, and at most
            // MaximumDatabaseMRUCount entries are kept. Example: with 8 entries stored and a 9th
            // file opened, the new file heads the list and the oldest entry is dropped.
            List<string> fileNames = DatabaseMRUList.Where(name => !String.Equals(name, fileName, StringComparison.OrdinalIgnoreCase)).ToList();
            fileNames.Insert(0, fileName);
            Settings.SetValue("DatabaseMRUList", String.Join("|", fileNames.Take(MaximumDatabaseMRUCount).Select(ToStoredPath)));

            // The most-recently-used list is rebuilt before __DatabaseFileName changes.
            // DatabaseMRUList puts the database in use first, so the previous database stays in
            // the list as the second entry.
            __DatabaseFileName = fileName;
            Settings.SetValue("DatabaseFileName", ToStoredPath(fileName));
            Notify("DatabaseFileName");
            Notify("DatabaseSpecificSettingsKey");
            Notify("DatabaseMRUList");
            // CurrentVenue is read from the section of DatabaseSpecificSettingsKey, so it changes
            // with the database file.
            Notify("CurrentVenue");
        }

        //==  ChangeDatabase  =====================================================
        /// <summary>
        /// Change to another database. The lists are emptied and filled again in place, so the windows that
        /// show them stay valid; if the other database cannot be opened, the one in use is opened again.
        /// </summary>
        //==========================================================================
        private void ChangeDatabase(object parameter)
        {
            string fileName = parameter as string;

            if (fileName == null)
            {
                Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "Select Dance Database",
                    Filter = AppSettings.DatabaseFormatFilter,
                    CheckFileExists = true,
                    Multiselect = false
                };
                fileDialog.InitialDirectory = Utility.VerifiedInitialDirectoryFromFileName(DatabaseFileName);
                if (!Utility.ShowFileDialog(fileDialog))
                {
                    return;
                }
                fileName = fileDialog.FileName;
            }

            // Choosing the file already in use, in any letter case, reloads nothing.
            if (String.Equals(fileName, DatabaseFileName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            Log.Information("AppContext: ChangeDatabase from {OldFile} to {NewFile}", DatabaseFileName, fileName);

            // The playlist holds dances of the database in use: its changes are saved or discarded, then it is emptied
            if (App.SelectionWindow != null)
            {
                // The user can cancel here. In that case the database in use stays open and the
                // playlist is left as it is.
                if (!App.SelectionWindow.PlaylistView.DiscardUnsavedChanges())
                {
                    return;
                }
                App.SelectionWindow.PlaylistView.ClearPlaylist();
            }

            // OpenDatabase has already closed the database in use when the new file fails to open,
            // which is why the previous file is opened again. An empty previous name only logs a
            // warning and returns false.
            string previousFileName = DatabaseFileName;
            if (!OpenDatabase(fileName))
            {
                Log.Warning("AppContext: ChangeDatabase to {File} failed; reopening {PreviousFile}", fileName, previousFileName);
                OpenDatabase(previousFileName);
            }
        } //=================================================== ChangeDatabase ===

        //==  CloseDatabaseForBackup  =============================================
        /// <summary> Disconnect from the database file so that it can be copied; the lists stay as they are </summary>
        //==========================================================================
        public void CloseDatabaseForBackup()
        {
            Log.Information("AppContext: CloseDatabaseForBackup {File}", DatabaseFileName);
            DanceDatabase.CloseDatabase();
            // Only a running scan is paused. It then waits in its one-second loop until
            // ReopenDatabaseAfterBackup sets it running again.
            if (MusicDurationScanState == BackgroundDurationScanState.Running)
            {
                MusicDurationScanState = BackgroundDurationScanState.Paused;
            }
            // The pooled OleDb connection and the catalog's ADO connection keep the file open until released
            System.Data.OleDb.OleDbConnection.ReleaseObjectPool();
            // The collection and the wait for finalizers let the released connection objects close
            // their file handles before the file is copied.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        } //=========================================== CloseDatabaseForBackup ===

        //==  ReopenDatabaseAfterBackup  ==========================================
        /// <summary> Connect to the database file again after it has been copied </summary>
        //==========================================================================
        public void ReopenDatabaseAfterBackup()
        {
            Log.Information("AppContext: ReopenDatabaseAfterBackup {File}", DatabaseFileName);
            try
            {
                // If reconnecting fails, a paused scan stays Paused and keeps waiting until
                // another database is opened.
                DanceDatabase.ConnectToDatabase(DatabaseFileName);
                if (MusicDurationScanState == BackgroundDurationScanState.Paused)
                {
                    MusicDurationScanState = BackgroundDurationScanState.Running;
                }
            }
            catch (Exception e)
            {
                Log.Error("AppContext: ReopenDatabaseAfterBackup {File} Exception: {@Exception}", DatabaseFileName, e);
                CustomDialogBox.ShowDialog("Reopen Dance Database Failed", CustomDialogButton.OK,
                    "Reopening dance database\n" + DatabaseFileName + "\nfailed.", e.Message);
            }
        } //======================================== ReopenDatabaseAfterBackup ===

        //==  ClearAllDatabaseData  ===============================================
        /// <summary> Empty every list the database fills (before a database is read) </summary>
        //==========================================================================
        public void ClearAllDatabaseData()
        {
            // The playlist holds dances of the database
            Playlist.Clear();
            // -1 means no playlist entry has been played.
            PlayListCurrentIndex = -1;

            HistoryList.Clear();
            DanceList.Clear();
            DanceDictionary.Clear();
            ChoreographerList.Clear();
            RhythmList.Clear();
            RhythmSelectionList.Clear();
            RhythmFilterList.Clear();
            CategoryList.Clear();
            VenueList.Clear();
            VenueFilterList.Clear();
            VenueDictionary.Clear();
            // Emptying this list also empties the receiver's active processors through
            // RemoteProcessorList_CollectionChanged.
            RemoteProcessorList.Clear();
        } //============================================= ClearAllDatabaseData ===

        #endregion Database

        #region Dances and choreographers

        public ObservableCollection<Dance> DanceList { get; } = new ObservableCollection<Dance>();

        public Dictionary<int, Dance> DanceDictionary { get; } = new Dictionary<int, Dance>();

        // The choreographers of the dances, sorted
        public ObservableCollection<string> ChoreographerList { get; } = new ObservableCollection<string>();

        public Dance FindDanceById(int id)
        {
            Dance dance;
            return DanceDictionary.TryGetValue(id, out dance) ? dance : null;
        }

        public void AddChoreographers(Dance dance)
        {
            // The name is trimmed and blank names are skipped. The duplicate check is
            // case-sensitive, but the order ignores case, so names differing only in case are both
            // listed, next to each other.
            string choreographer = (dance.Choreographer ?? "").Trim();
            if (choreographer != "" && !ChoreographerList.Contains(choreographer))
            {
                int index = 0;
                // This is a linear insertion that keeps the list sorted. A new name goes before
                // the first name that is equal or greater.
                while (index < ChoreographerList.Count &&
                       String.Compare(ChoreographerList[index], choreographer, StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    index++;
                }
                ChoreographerList.Insert(index, choreographer);
            }
        }

        public void PopulateChoreographerList()
        {
            ChoreographerList.Clear();
            foreach (Dance dance in DanceList)
            {
                AddChoreographers(dance);
            }
            Log.Information("AppContext: Choreographer Count {Count}", ChoreographerList.Count);
        }

        #endregion Dances and choreographers

        #region Rhythms

        public ObservableCollection<Rhythm> RhythmList { get; } = new ObservableCollection<Rhythm>();

        // The rhythms to choose from for a dance, EmptyRhythm first
        public ObservableCollection<Rhythm> RhythmSelectionList { get; } = new ObservableCollection<Rhythm>();

        // The rhythms to filter by, AllRhythms first
        public ObservableCollection<Rhythm> RhythmFilterList { get; } = new ObservableCollection<Rhythm>();

        public Rhythm EmptyRhythm { get; private set; }

        public Rhythm AllRhythms { get; private set; }

        // "Don't ask again" of the start-up prompts to correct rhythm names and beats per minute
        public bool ScanRhythmNamesAtStartupEnabled
        {
            get { return Settings.GetValue("ScanRhythmNamesAtStartupEnabled", true); }
            set { Settings.SetValue("ScanRhythmNamesAtStartupEnabled", value); Notify("ScanRhythmNamesAtStartupEnabled"); }
        }

        public bool ScanRhythmBPMInfoAtStartupEnabled
        {
            get { return Settings.GetValue("ScanRhythmBPMInfoAtStartupEnabled", true); }
            set { Settings.SetValue("ScanRhythmBPMInfoAtStartupEnabled", value); Notify("ScanRhythmBPMInfoAtStartupEnabled"); }
        }

        #endregion Rhythms

        #region Categories

        // The categories, sorted by name
        public ObservableCollection<Category> CategoryList { get; } = new ObservableCollection<Category>();

        public Category EmptyCategory { get; private set; }

        //==  AddCategory  ========================================================
        /// <summary> The category with this name, added to the list when there is none </summary>
        //==========================================================================
        public Category AddCategory(string name)
        {
            // name must not be null. It is trimmed before it is compared and stored.
            string categoryName = name.Trim();
            Category category = CategoryList.FirstOrDefault(c => String.Equals(c.Name, categoryName, StringComparison.CurrentCultureIgnoreCase));

            if (category == null)
            {
                category = new Category(Category.NewCategoryId, categoryName);
                InsertCategory(category);
            }
            return category;
        } //====================================================== AddCategory ===

        public void AddCategory(Category category)
        {
            if (!CategoryList.Contains(category))
            {
                // The saved category takes the place of one of its name that was listed only from the dances
                CategoryList.Remove(CategoryList.FirstOrDefault(c => String.Equals(c.Name, category.Name, StringComparison.CurrentCultureIgnoreCase)));
                InsertCategory(category);
            }
        }

        public void RemoveCategory(Category category)
        {
            CategoryList.Remove(category);
        }

        //==  PopulateCategoryList  ===============================================
        /// <summary> Add the categories that dances use but the Categories table does not hold </summary>
        //==========================================================================
        public void PopulateCategoryList()
        {
            foreach (Dance dance in DanceList)
            {
                foreach (Category category in dance.CategoryList)
                {
                    // EmptyCategory, blank names, and categories already listed by reference or by
                    // name (ignoring case) are skipped.
                    if (category != EmptyCategory && !String.IsNullOrWhiteSpace(category.Name) && !CategoryList.Contains(category) &&
                        !CategoryList.Any(c => String.Equals(c.Name, category.Name, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        InsertCategory(category);
                    }
                }
            }
            Log.Information("AppContext: Category Count {Count}", CategoryList.Count);
        } //============================================= PopulateCategoryList ===

        private void InsertCategory(Category category)
        {
            int index = 0;
            // Names that compare equal ignoring case are inserted before the existing entry.
            while (index < CategoryList.Count &&
                   String.Compare(CategoryList[index].Name, category.Name, StringComparison.CurrentCultureIgnoreCase) < 0)
            {
                index++;
            }
            CategoryList.Insert(index, category);
        }

        #endregion Categories

        #region Venues and history

        public ObservableCollection<Venue> VenueList { get; } = new ObservableCollection<Venue>();

        // The venues to filter by, AllVenues first
        public ObservableCollection<Venue> VenueFilterList { get; } = new ObservableCollection<Venue>();

        public Dictionary<int, Venue> VenueDictionary { get; } = new Dictionary<int, Venue>();

        public Venue AllVenues { get; private set; }

        // Stands for the venue of a history record whose venue is no longer in the database
        public Venue NonExtantVenue { get; private set; }

        public Venue FindVenueById(int id)
        {
            Venue venue;
            return VenueDictionary.TryGetValue(id, out venue) ? venue : null;
        }

        // The venue that the dances played are logged to (PlayWindow), chosen on the main window
        public Venue CurrentVenue
        {
            // The venue is stored for each database; 0 is stored when none is chosen. An Id
            // missing from VenueDictionary gives null.
            get { return FindVenueById(Settings.GetValue(DatabaseSpecificSettingsKey, "CurrentVenueId", 0)); }
            set
            {
                // The venue selector of the main window sets null when the venue list is emptied to read a
                // database (again): the choice of that database is kept
                if ((value == null) && (VenueList.Count == 0))
                {
                    return;
                }
                // A null venue is stored as Id 0.
                Settings.SetValue(DatabaseSpecificSettingsKey, "CurrentVenueId", value == null ? 0 : value.Id);
                Notify("CurrentVenue");
            }
        }

        public ObservableCollection<History> HistoryList { get; } = new ObservableCollection<History>();

        // The history window shows the dances of this many days by default
        public int HistoryDateRangeInDays
        {
            get { return Settings.GetValue("HistoryDateRangeInDays", 30); }
            set { Settings.SetValue("HistoryDateRangeInDays", value); Notify("HistoryDateRangeInDays"); }
        }

        #endregion Venues and history

        #region Playlist and break timer

        public Playlist Playlist { get; private set; }

        // The entry of the playlist played last
        public int PlayListCurrentIndex
        {
            get { return __PlayListCurrentIndex; }
            set { __PlayListCurrentIndex = value; Notify("PlayListCurrentIndex"); }
        }

        // Set once the break timer has been used
        public bool BreakTimerActivated
        {
            get { return Settings.GetValue("BreakTimerActivated", false); }
            set { Settings.SetValue("BreakTimerActivated", value); Notify("BreakTimerActivated"); }
        }

        #endregion Playlist and break timer

        #region Values remembered for each database

        private string GetDatabasePath(string key, string defaultPath)
        {
            string path = Settings.GetValue(DatabaseSpecificSettingsKey, key, "");
            // An empty stored value means the default. Defaults built from BaseDirectoryPath
            // follow its value at the time of reading.
            return String.IsNullOrEmpty(path) ? defaultPath : FromStoredPath(path);
        }

        private void SetDatabasePath(string key, string path)
        {
            // null is stored as "", which reads back as the default path.
            Settings.SetValue(DatabaseSpecificSettingsKey, key, ToStoredPath(path ?? ""));
        }

        public string LastDanceProgramPath
        {
            get { return GetDatabasePath("LastDanceProgramPath", DanceProgramDirectoryPath); }
            set { SetDatabasePath("LastDanceProgramPath", value); Notify("LastDanceProgramPath"); }
        }

        public string LastDanceModulePath
        {
            get { return GetDatabasePath("LastDanceModulePath", BaseDirectoryPath); }
            set { SetDatabasePath("LastDanceModulePath", value); Notify("LastDanceModulePath"); }
        }

        public string LastPrintPlaylistSaveAsPath
        {
            get { return GetDatabasePath("LastPrintPlaylistSaveAsPath", DanceProgramDirectoryPath); }
            set { SetDatabasePath("LastPrintPlaylistSaveAsPath", value); Notify("LastPrintPlaylistSaveAsPath"); }
        }

        // "" until a manual backup is made
        public string LastManualDatabaseBackupPath
        {
            get { return GetDatabasePath("LastManualBackupPath", ""); }
            set { SetDatabasePath("LastManualBackupPath", value); Notify("LastManualDatabaseBackupPath"); }
        }

        // DateTime.MinValue until a manual backup is made
        public DateTime LastManualDatabaseBackupDate
        {
            // DateTime.MinValue means no manual backup has been made for this database.
            get { return Settings.GetValue(DatabaseSpecificSettingsKey, "LastManualBackupDate", DateTime.MinValue); }
            set
            {
                Settings.SetValue(DatabaseSpecificSettingsKey, "LastManualBackupDate", value);
                Notify("LastManualDatabaseBackupDate");
                Notify("ManualBackupReminderIsDue");
            }
        }

        public bool AddDateToManualBackupFileName
        {
            get { return Settings.GetValue(DatabaseSpecificSettingsKey, "AddDateToManualBackupFileName", true); }
            set { Settings.SetValue(DatabaseSpecificSettingsKey, "AddDateToManualBackupFileName", value); Notify("AddDateToManualBackupFileName"); }
        }

        public bool ManualBackupRemindersEnabled
        {
            get { return Settings.GetValue(DatabaseSpecificSettingsKey, "ManualBackupRemindersEnabled", true); }
            set
            {
                Settings.SetValue(DatabaseSpecificSettingsKey, "ManualBackupRemindersEnabled", value);
                Notify("ManualBackupRemindersEnabled");
                Notify("ManualBackupReminderIsDue");
            }
        }

        public int ManualBackupReminderAfterDays
        {
            get { return Settings.GetValue(DatabaseSpecificSettingsKey, "ManualBackupReminderAfterDays", 30); }
            set
            {
                Settings.SetValue(DatabaseSpecificSettingsKey, "ManualBackupReminderAfterDays", value);
                Notify("ManualBackupReminderAfterDays");
                Notify("ManualBackupReminderIsDue");
            }
        }

        // True when reminders are on for the open database and its last manual backup is at least ManualBackupReminderAfterDays old
        public bool ManualBackupReminderIsDue
        {
            get
            {
                // With no database open, a reminder is never due.
                return !String.IsNullOrWhiteSpace(DatabaseFileName) &&
                       BackupDatabaseReminder.IsReminderDue(ManualBackupRemindersEnabled, ManualBackupReminderAfterDays, LastManualDatabaseBackupDate, DateTime.Now);
            }
        }

        //==  SaveInstallationData  ===============================================
        /// <summary>
        /// Write the installation's locations and the values kept for the database in use to a settings store,
        /// with their current values (defaults included). A portable copy takes only the database in use, so its
        /// list of recent databases starts empty.
        /// </summary>
        //==========================================================================
        public void SaveInstallationData(Settings settings, bool portable)
        {
            Log.Information("AppContext: SaveInstallationData Portable: {Portable}", portable);

            // ToStoredPath shortens paths according to this installation's portability, not that
            // of the target store.
            settings.SetValue("BaseDirectoryPath", ToStoredPath(BaseDirectoryPath));
            settings.SetValue("DatabaseFileName", ToStoredPath(DatabaseFileName));
            // A portable copy starts with an empty most-recently-used list.
            settings.SetValue("DatabaseMRUList", portable ? "" : String.Join("|", DatabaseMRUList.Select(ToStoredPath)));

            // The values are written under the key of the database in use. The getters return
            // defaults for unset values, so defaults are written too.
            string section = DatabaseSpecificSettingsKey;
            settings.SetValue(section, "LastDanceProgramPath", ToStoredPath(LastDanceProgramPath));
            settings.SetValue(section, "LastDanceModulePath", ToStoredPath(LastDanceModulePath));
            settings.SetValue(section, "LastPrintPlaylistSaveAsPath", ToStoredPath(LastPrintPlaylistSaveAsPath));
            settings.SetValue(section, "LastManualBackupPath", ToStoredPath(LastManualDatabaseBackupPath));
            settings.SetValue(section, "LastManualBackupDate", LastManualDatabaseBackupDate);
            settings.SetValue(section, "AddDateToManualBackupFileName", AddDateToManualBackupFileName);
            settings.SetValue(section, "ManualBackupRemindersEnabled", ManualBackupRemindersEnabled);
            settings.SetValue(section, "ManualBackupReminderAfterDays", ManualBackupReminderAfterDays);
        } //============================================= SaveInstallationData ===

        #endregion Values remembered for each database

        #region List columns

        private readonly IValueConverter DateDisplayConverter = new DateConverter();
        private readonly IValueConverter YesNoConverter = new BooleanToTextConverter { TrueText = "Yes", FalseText = "No" };

        // Shows a duration as m:ss (h:mm:ss from an hour on)
        public IValueConverter MusicDurationConverter { get; } = new MusicDurationConverter();

        private static CustomListViewColumn NewColumn(bool alwaysVisible, string columnName, string displayMemberName, IValueConverter converter = null)
        {
            return new CustomListViewColumn(alwaysVisible, columnName, displayMemberName, converter);
        }

        // Adds the column when the database has its field and removes it when it has not
        private static void UpdateOptionalColumn(ObservableCollection<CustomListViewColumn> columns, bool databaseHasField,
                                                 string columnName, string displayMemberName, IValueConverter converter = null)
        {
            // Columns are matched by their exact, case-sensitive ColumnName.
            CustomListViewColumn column = columns.FirstOrDefault(c => c.ColumnName == columnName);
            if (databaseHasField && column == null)
            {
                // An optional column is appended at the end and is never marked always visible.
                columns.Add(NewColumn(false, columnName, displayMemberName, converter));
            }
            else if (!databaseHasField && column != null)
            {
                columns.Remove(column);
            }
        }

        //==  Dance columns  ======================================================
        /// <summary> Columns of a list of dances; prefix is the path from the list's items to the dance ("Dance.") </summary>
        //==========================================================================
        public ObservableCollection<CustomListViewColumn> CreateDanceColumnCollection(string prefix = null)
        {
            ObservableCollection<CustomListViewColumn> columns = new ObservableCollection<CustomListViewColumn>();
            // A null prefix means the items are the dances themselves.
            AddDanceColumnsToColumnsCollection(prefix ?? "", columns, null);
            return columns;
        }

        // columnNames: the dance columns to add; null for all of them
        public void AddDanceColumnsToColumnsCollection(string prefix, ObservableCollection<CustomListViewColumn> columns, IEnumerable<string> columnNames)
        {
            ObservableCollection<CustomListViewColumn> danceColumns = new ObservableCollection<CustomListViewColumn>
            {
                NewColumn(true, "Dance Name", prefix + "Name"),
                NewColumn(false, "Rhythm", prefix + "Rhythm"),
                NewColumn(false, "Phase", prefix + "Phase"),
                NewColumn(false, "Choreographer", prefix + "Choreographer")
            };
            // The optional dance columns follow the four fixed ones.
            UpdateOptionalDanceColumnsInColumnsCollection(prefix, danceColumns);

            foreach (CustomListViewColumn column in danceColumns)
            {
                // The columns keep the order of danceColumns; the order of columnNames does not
                // matter.
                if (columnNames == null || columnNames.Contains(column.ColumnName))
                {
                    columns.Add(column);
                }
            }
        }

        public void UpdateOptionalDanceColumnsInColumnsCollection(string prefix, ObservableCollection<CustomListViewColumn> columns)
        {
            DatabaseConfiguration configuration = DanceDatabase.Configuration;

            UpdateOptionalColumn(columns, configuration.DanceHasField_Artist, "Artist", prefix + "Artist");
            UpdateOptionalColumn(columns, configuration.DanceHasField_SongTitle, "Song Title", prefix + "SongTitle");
            UpdateOptionalColumn(columns, configuration.DanceHasField_ReleaseDate, "Release Date", prefix + "ReleaseDate", DateDisplayConverter);
            UpdateOptionalColumn(columns, configuration.DanceHasField_DateAdded, "Date Added", prefix + "DateAdded", DateDisplayConverter);
            UpdateOptionalColumn(columns, configuration.DanceHasField_LastModified, "Last Modified", prefix + "LastModified", DateDisplayConverter);
            UpdateOptionalColumn(columns, configuration.DanceHasField_MusicDuration, "Music Duration", prefix + "MusicDuration", MusicDurationConverter);
            UpdateOptionalColumn(columns, configuration.DanceHasField_StarsRating, "Stars", prefix + "StarsRating");
        }

        //==  History columns  ====================================================
        /// <summary> Columns of the history list: the record's own, then those of its dance </summary>
        //==========================================================================
        public ObservableCollection<CustomListViewColumn> CreateHistoryColumnCollection()
        {
            ObservableCollection<CustomListViewColumn> columns = new ObservableCollection<CustomListViewColumn>
            {
                NewColumn(true, "Date", "Date", DateDisplayConverter),
                NewColumn(false, "Venue", "Venue.Name"),
                NewColumn(false, "Floor", "Floor")
            };
            // The history record's own optional columns use the prefix "" and come before the
            // dance columns, which go through "Dance.".
            UpdateOptionalHistoryColumnsInColumnsCollection("", columns);
            AddDanceColumnsToColumnsCollection("Dance.", columns, null);
            return columns;
        }

        public void UpdateOptionalHistoryColumnsInColumnsCollection(string prefix, ObservableCollection<CustomListViewColumn> columns)
        {
            DatabaseConfiguration configuration = DanceDatabase.Configuration;

            UpdateOptionalColumn(columns, configuration.HistoryHasField_WasTaught, "Taught", prefix + "WasTaught", YesNoConverter);
            UpdateOptionalColumn(columns, configuration.HistoryHasField_WasReviewed, "Reviewed", prefix + "WasReviewed", YesNoConverter);
        }

        //==  Venue columns  ======================================================
        public ObservableCollection<CustomListViewColumn> CreateVenueColumnCollection()
        {
            ObservableCollection<CustomListViewColumn> columns = new ObservableCollection<CustomListViewColumn>
            {
                NewColumn(true, "Name", "Name"),
                NewColumn(false, "Hall", "Hall"),
                NewColumn(false, "Venue Type", "VenueType"),
                NewColumn(false, "Logging", "LoggingStyle"),
                NewColumn(false, "Head Counts ?", "AskForHeadCounts", YesNoConverter),
                NewColumn(false, "Address", "Address"),
                NewColumn(false, "Phone", "Phone"),
                NewColumn(false, "Contact Name", "ContactName"),
                NewColumn(false, "Contact Phone", "ContactPhone"),
                NewColumn(false, "Notes", "Notes")
            };
            UpdateOptionalVenueColumnsInColumnsCollection("", columns);
            return columns;
        }

        public void UpdateOptionalVenueColumnsInColumnsCollection(string prefix, ObservableCollection<CustomListViewColumn> columns)
        {
            UpdateOptionalColumn(columns, DanceDatabase.Configuration.VenueHasField_ContactEmail, "Contact Email", prefix + "ContactEmail");
        }

        //==  Category and rhythm columns  ========================================
        public ObservableCollection<CustomListViewColumn> CreateCategoryColumnCollection()
        {
            return new ObservableCollection<CustomListViewColumn>
            {
                NewColumn(true, "Category", "Name"),
                NewColumn(false, "Dance Count", "DanceCount")
            };
        }

        public ObservableCollection<CustomListViewColumn> CreateRhythmColumnCollection()
        {
            return new ObservableCollection<CustomListViewColumn>
            {
                NewColumn(false, "Abbreviation", "Abbreviation"),
                NewColumn(true, "Name", "Name"),
                NewColumn(false, "Beats Per Measure", "BeatsPerMeasure"),
                NewColumn(false, "Beats Per Minute", "BeatsPerMinute"),
                NewColumn(false, "Standard Name", "DefaultRhythmName"),
                NewColumn(false, "Standard Beats Per Measure", "DefaultBeatsPerMeasure"),
                NewColumn(false, "Standard Beats Per Minute", "DefaultBeatsPerMinute"),
                NewColumn(false, "Dance Count", "DanceCount")
            };
        }

        #endregion List columns
    }
}
