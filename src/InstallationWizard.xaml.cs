/*
 * Runs a multi-step setup or upgrade dialog as a chain of panels, where each panel has an enter
 * action and a leave action. Enter actions set defaults and assign CurrentPanelId, which selects
 * the panel's tab and pushes it onto PanelHistory. Next runs the current panel's leave action,
 * which checks the user's choices, does any file or database work, and then calls the enter action
 * of the next panel; if that work fails, the leave action returns and the user stays on the same
 * panel. Back pops the history and runs the earlier panel's enter action again. The panels share
 * DanceDatabase, AppContext and a few flags that keep a database from being closed, created or
 * backed up twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DanceWizard.Controls;
using Serilog;

namespace DanceWizard
{
    // The installation wizard sets DanceWizard up on its first run (or when its dance database is gone): it
    // chooses the dance database (an existing one, found or searched for, or a new empty one), the My Dances
    // folder, updates an existing database for DanceWizard, enables database writes and asks about a licence.
    // As the upgrade wizard (upgrade = true) it updates the open dance database for this version of DanceWizard.
    // Its panels are the TabItems of WizardPanels (Tag = InstallationWizardPanelId), moved through with Back/Next.

    public partial class InstallationWizard : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Signature for every panel's enter and leave handler: it takes no arguments, because each
        /// handler reads and writes the wizard's own properties.
        /// </summary>
        public delegate void PanelAction();

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Bindings are refreshed only through this call, so every setter below calls it. The null
        /// check covers the time before any binding has subscribed.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged implementation

        /// <summary>
        /// Default file name for a new database; LeaveCreateNewDanceRepositoryPanel joins it to
        /// BaseDirectoryPath after trimming it.
        /// </summary>
        private const string NewDatabaseDefaultName = "DanceWizard.mdb";
        /// <summary>
        /// COM ProgId that ActivateActiveHomeMissingPanelIfNeeded looks up with
        /// Type.GetTypeFromProgID; a null result means nothing is registered under it.
        /// </summary>
        private const string ActiveHomeProgId = "X10.ActiveHome";

        #region Properties

        /// <summary>
        /// Read from App.AppContext on every access rather than cached, so AppSettings and
        /// DanceDatabase below always follow the current context.
        /// </summary>
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        // Commands
        public OperationCommand PreviousPanelCommand { get; private set; }
        public OperationCommand NextPanelCommand { get; private set; }
        public OperationCommand CancelCommand { get; private set; }
        public OperationCommand BrowseBaseDirectoryCommand { get; private set; }

        // True once the wizard has finished its work
        public bool IsSuccessful { get; private set; }

        // True when run as the upgrade wizard
        public bool IsUpgrade { get; private set; }

        /// <summary>
        /// Depends only on IsUpgrade, which is set once in the constructor, so no change
        /// notification is raised for it.
        /// </summary>
        public string WindowTitle { get { return IsUpgrade ? "DanceWizard Upgrade" : "DanceWizard Setup"; } }

        // Navigation

        private bool __BackButtonEnabled;
        /// <summary>
        /// Set only by the CurrentPanelId setter, and read by the CanExecute of
        /// PreviousPanelCommand.
        /// </summary>
        public bool BackButtonEnabled
        {
            get { return __BackButtonEnabled; }
            set { __BackButtonEnabled = value; Notify("BackButtonEnabled"); }
        }

        private bool __NextButtonEnabled;
        /// <summary>
        /// Each enter action sets this to true, except the overwrite panel, which starts it false;
        /// NextPanelCommand's CanExecute reads it.
        /// </summary>
        public bool NextButtonEnabled
        {
            get { return __NextButtonEnabled; }
            set { __NextButtonEnabled = value; Notify("NextButtonEnabled"); }
        }

        private string __NextButtonText;
        /// <summary>
        /// Set by the CurrentPanelId setter: "Finish" on the two final panels and "Next &gt;" on
        /// all others.
        /// </summary>
        public string NextButtonText
        {
            get { return __NextButtonText; }
            set { __NextButtonText = value; Notify("NextButtonText"); }
        }

        // Database choice

        // A database DanceWizard used before that still exists; null when there is none
        public string ExistingDatabaseFileName { get; private set; }

        // The database named in the settings when its file is gone; null otherwise
        public string MissingDatabaseFileName { get; private set; }

        /// <summary>
        /// Computed from MissingDatabaseFileName, which only the constructor sets, so it needs no
        /// notification.
        /// </summary>
        public bool DatabaseIsMissing { get { return MissingDatabaseFileName != null; } }

        private DatabaseChoice __DatabaseChoice;
        /// <summary>
        /// Preset by the two database choice panels each time they are entered, and read by
        /// LeaveDatabaseChoicePanel to pick the branch.
        /// </summary>
        public DatabaseChoice DatabaseChoice
        {
            get { return __DatabaseChoice; }
            set { __DatabaseChoice = value; Notify("DatabaseChoice"); }
        }

        // The database chosen or to be created
        private string __DatabaseFileName;
        /// <summary>
        /// Compared with CreatedDatabaseFileName and BackedUpDatabaseFileName using ordinary string
        /// equality, so two spellings of the same path count as different files.
        /// </summary>
        public string DatabaseFileName
        {
            get { return __DatabaseFileName; }
            set { __DatabaseFileName = value; Notify("DatabaseFileName"); }
        }

        // The My Dances folder: the database and the Music, CueCards, CueSheets, ... folders
        private string __BaseDirectoryPath;
        /// <summary>
        /// Overwritten with the database's folder when an existing database is confirmed, and
        /// replaced by its full, trimmed form in SetDanceRepository.
        /// </summary>
        public string BaseDirectoryPath
        {
            get { return __BaseDirectoryPath; }
            set { __BaseDirectoryPath = value; Notify("BaseDirectoryPath"); }
        }

        private string __NewDatabaseName;
        /// <summary>
        /// Checked for blank input and invalid file name characters only when the user leaves the
        /// new repository panel.
        /// </summary>
        public string NewDatabaseName
        {
            get { return __NewDatabaseName; }
            set { __NewDatabaseName = value; Notify("NewDatabaseName"); }
        }

        // Database updates

        private bool __BackupDatabaseChoice;
        /// <summary>
        /// Defaults to true; LeaveSuggestBackupPanel backs the database up only while this is set.
        /// </summary>
        public bool BackupDatabaseChoice
        {
            get { return __BackupDatabaseChoice; }
            set { __BackupDatabaseChoice = value; Notify("BackupDatabaseChoice"); }
        }

        private bool __UpdateDatabaseSchemaChoice;
        /// <summary>
        /// Read by LeaveQueryDatabaseUpdatePanel; when false, the schema is left as it is and the
        /// wizard goes on to the field size check.
        /// </summary>
        public bool UpdateDatabaseSchemaChoice
        {
            get { return __UpdateDatabaseSchemaChoice; }
            set { __UpdateDatabaseSchemaChoice = value; Notify("UpdateDatabaseSchemaChoice"); }
        }

        private bool __UpdateDatabaseFieldSizesChoice;
        /// <summary>
        /// Read by LeaveQueryFieldSizesPanel; when false, the field sizes are left unchanged.
        /// </summary>
        public bool UpdateDatabaseFieldSizesChoice
        {
            get { return __UpdateDatabaseFieldSizesChoice; }
            set { __UpdateDatabaseFieldSizesChoice = value; Notify("UpdateDatabaseFieldSizesChoice"); }
        }

        private bool __EnableWritesChoice;
        /// <summary>
        /// Copied into AppSettings.AllowDatabaseWrites when the user leaves the enable writes
        /// panel.
        /// </summary>
        public bool EnableWritesChoice
        {
            get { return __EnableWritesChoice; }
            set { __EnableWritesChoice = value; Notify("EnableWritesChoice"); }
        }

        // Licence

        private LicenseChoice __LicenseChoice;
        /// <summary>
        /// Defaults to Unlicensed; ActivateQueryLicensePanel moves it back to Unlicensed if the
        /// licence file behind PreExistingLicense has gone.
        /// </summary>
        public LicenseChoice LicenseChoice
        {
            get { return __LicenseChoice; }
            set { __LicenseChoice = value; Notify("LicenseChoice"); }
        }

        /// <summary>
        /// Checks the disk on every read and raises no notification by itself, so
        /// ActivateQueryLicensePanel notifies it explicitly.
        /// </summary>
        public bool PreExistingLicenseFound { get { return File.Exists(AppContext.UserLicenseFileName); } }

        // Where the backup copy of the database is made
        public string DatabaseBackupDirectoryPath { get { return AppContext.DatabaseBackupDirectoryPath; } }

        // The licence file that was refused
        private string __LicenseFileName;
        /// <summary>
        /// Set before the licence is checked, so the failure panel and its log line name the file
        /// that was refused.
        /// </summary>
        public string LicenseFileName
        {
            get { return __LicenseFileName; }
            set { __LicenseFileName = value; Notify("LicenseFileName"); }
        }

        // The database file the wizard opened to read its configuration (installation only)
        private bool DatabaseFileIsOpen;

        // The database the wizard created, so that going back and forth does not create it again
        private string CreatedDatabaseFileName;

        // The database backed up before its update, so that going back and forth does not replace the backup
        private string BackedUpDatabaseFileName;

        /// <summary>
        /// Evaluated on every read against the configuration of the database DanceDatabase has open
        /// at that moment. It is true when any feature is missing or any field needs its
        /// zero-length setting fixed.
        /// </summary>
        private bool SchemaUpdateNeeded
        {
            get
            {
                return DanceDatabase.Configuration.DatabaseFeaturesSummary != DatabaseFeaturesSummary.AllFeaturesPresent ||
                       DanceDatabase.Configuration.DatabaseAllowZeroLengthSummary != DatabaseAllowZeroLengthSummary.NoFieldsNeedFixing;
            }
        }

        /// <summary>
        /// Like SchemaUpdateNeeded, this is read afresh each time, so it is checked again after a
        /// schema update has run.
        /// </summary>
        private bool FieldSizesUpdateNeeded
        {
            get { return DanceDatabase.Configuration.DatabaseFieldSizesSummary == DatabaseFieldSizesSummary.FieldSizesNeedUpdating; }
        }

        #endregion Properties

        #region Panels

        /// <summary>
        /// Links a panel id to its tab and its two handlers; one instance exists per registered
        /// panel.
        /// </summary>
        public class PanelInfo
        {
            public InstallationWizardPanelId Id;
            public TabItem TabItem;
            public PanelAction EnterAction;
            public PanelAction LeaveAction;

            /// <summary>
            /// The asserts require a tab and both handlers, so every panel can be shown, entered
            /// and left.
            /// </summary>
            public PanelInfo(InstallationWizardPanelId id, TabItem tabItem, PanelAction enterAction, PanelAction leaveAction)
            {
                Id = id;
                TabItem = tabItem;
                EnterAction = enterAction;
                LeaveAction = leaveAction;
                Utility.Assert(TabItem != null);
                Utility.Assert(EnterAction != null);
                Utility.Assert(LeaveAction != null);
            }
        }

        /// <summary>
        /// Filled once in the constructor. Indexing it with an id that was never registered throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<InstallationWizardPanelId, PanelInfo> PanelInformation;

        /// <summary>
        /// Each panel shown is pushed here, so the top is always the current panel. Leave actions
        /// that fail push nothing.
        /// </summary>
        public Stack<PanelInfo> PanelHistory { get; private set; }

        /// <summary>
        /// Panel whose LeaveAction the Next command runs; kept in step with the top of
        /// PanelHistory.
        /// </summary>
        private PanelInfo CurrentPanelInfo;

        private InstallationWizardPanelId __CurrentPanelId;
        /// <summary>
        /// Setting this property is the single way a panel is shown, and each enter action ends by
        /// setting it.
        /// </summary>
        public InstallationWizardPanelId CurrentPanelId
        {
            get { return __CurrentPanelId; }
            // The tab is selected first, and then the panel is pushed. Back is enabled only when
            // an earlier panel exists: with [Welcome] the count is 1 and Back is off; after Next
            // the history is [Welcome, ExistingDatabaseFound], the count is 2 and Back is on.
            set
            {
                PanelInfo info = PanelInformation[value];
                WizardPanels.SelectedItem = info.TabItem;
                __CurrentPanelId = value;
                CurrentPanelInfo = info;
                PanelHistory.Push(CurrentPanelInfo);
                BackButtonEnabled = PanelHistory.Count > 1;
                NextButtonText = (value == InstallationWizardPanelId.FinalizeSetup || value == InstallationWizardPanelId.FinalizeUpgrade) ? "Finish" : "Next >";
                Log.Debug("InstallationWizard: OpenPanel: {Panel}", value);

                Notify("CurrentPanelId");
            }
        }

        /// <summary>
        /// Walks the tabs one by one, comparing each tab's Tag, which must hold an
        /// InstallationWizardPanelId or the cast throws. If no tab matches, it asserts and returns
        /// null, which PanelInfo's own assert then catches.
        /// </summary>
        private TabItem FindPanelTabItem(InstallationWizardPanelId id)
        {
            foreach (TabItem tabItem in WizardPanels.Items)
            {
                Utility.Assert(tabItem.Tag != null);
                if (id == (InstallationWizardPanelId)tabItem.Tag)
                {
                    return tabItem;
                }
            }
            Utility.Assert(false);
            return null;
        }

        /// <summary>
        /// Assigns through the indexer, so registering an id a second time replaces the earlier
        /// entry instead of throwing.
        /// </summary>
        private void SetupPanelInfo(InstallationWizardPanelId id, PanelAction enterAction, PanelAction leaveAction)
        {
            PanelInformation[id] = new PanelInfo(id, FindPanelTabItem(id), enterAction, leaveAction);
        }

        #endregion Panels

        #region Construction

        //==  InstallationWizard  ===================================================
        /// <summary> The installation wizard, or the upgrade wizard when upgrade is true </summary>
        //============================================================================
        public InstallationWizard(bool upgrade)
        {
            // Must run first: it creates WizardPanels, which the SetupPanelInfo calls search.
            InitializeComponent();

            IsUpgrade = upgrade;
            IsSuccessful = false;

            // The handler closes any database the wizard opened itself, whether the window closes
            // through Cancel, Finish or its close box.
            this.Closed += InstallationWizard_Closed;
            Log.Information("InstallationWizard: Opened Upgrade: {Upgrade}", upgrade);

            // The history and the panel map must both exist before the first CurrentPanelId
            // assignment at the end of the constructor.
            PanelHistory = new Stack<PanelInfo>();
            PanelInformation = new Dictionary<InstallationWizardPanelId, PanelInfo>();

            // Each panel id gets its own handlers, except the two database choice panels, which
            // share LeaveDatabaseChoicePanel.
            SetupPanelInfo(InstallationWizardPanelId.WelcomeToDanceWizard, ActivateWelcomePanel, LeaveWelcomePanel);
            SetupPanelInfo(InstallationWizardPanelId.UpgradeDanceWizard, ActivateUpgradePanel, LeaveUpgradePanel);
            SetupPanelInfo(InstallationWizardPanelId.ExistingDatabaseFound, ActivateExistingDatabaseFoundPanel, LeaveDatabaseChoicePanel);
            SetupPanelInfo(InstallationWizardPanelId.ExistingDatabaseNotFound, ActivateExistingDatabaseNotFoundPanel, LeaveDatabaseChoicePanel);
            SetupPanelInfo(InstallationWizardPanelId.ConfirmExistingDatabaseConfiguration, ActivateConfirmExistingDatabasePanel, LeaveConfirmExistingDatabasePanel);
            SetupPanelInfo(InstallationWizardPanelId.UseExistingDatabaseSuggestBackup, ActivateSuggestBackupPanel, LeaveSuggestBackupPanel);
            SetupPanelInfo(InstallationWizardPanelId.UseExistingDatabaseQueryDatabaseUpdate, ActivateQueryDatabaseUpdatePanel, LeaveQueryDatabaseUpdatePanel);
            SetupPanelInfo(InstallationWizardPanelId.UseExistingDatabaseQueryDatabaseUpdateFieldSizes, ActivateQueryFieldSizesPanel, LeaveQueryFieldSizesPanel);
            SetupPanelInfo(InstallationWizardPanelId.UseExistingDatabaseQueryEnableWrites, ActivateQueryEnableWritesPanel, LeaveQueryEnableWritesPanel);
            SetupPanelInfo(InstallationWizardPanelId.CreateNewDanceRepository, ActivateCreateNewDanceRepositoryPanel, LeaveCreateNewDanceRepositoryPanel);
            SetupPanelInfo(InstallationWizardPanelId.ConfirmNewDatabaseCreation, ActivateConfirmNewDatabaseCreationPanel, LeaveConfirmNewDatabaseCreationPanel);
            SetupPanelInfo(InstallationWizardPanelId.ConfirmNewDatabaseOverwrite, ActivateConfirmNewDatabaseOverwritePanel, LeaveConfirmNewDatabaseOverwritePanel);
            SetupPanelInfo(InstallationWizardPanelId.QueryLicenseConfiguration, ActivateQueryLicensePanel, LeaveQueryLicensePanel);
            SetupPanelInfo(InstallationWizardPanelId.LicenseValidationFailure, ActivateLicenseValidationFailurePanel, LeaveLicenseValidationFailurePanel);
            SetupPanelInfo(InstallationWizardPanelId.ActiveHomeMissing, ActivateActiveHomeMissingPanel, LeaveActiveHomeMissingPanel);
            SetupPanelInfo(InstallationWizardPanelId.FinalizeSetup, ActivateFinalizeSetupPanel, LeaveFinalizeSetupPanel);
            SetupPanelInfo(InstallationWizardPanelId.FinalizeUpgrade, ActivateFinalizeUpgradePanel, LeaveFinalizeUpgradePanel);

            // The CanExecute lambdas read the button flags, so Back and Next follow whatever the
            // current panel set.
            PreviousPanelCommand = new OperationCommand(PreviousPanel, o => BackButtonEnabled);
            NextPanelCommand = new OperationCommand(NextPanel, o => NextButtonEnabled);
            CancelCommand = new OperationCommand(Cancel, o => true);
            BrowseBaseDirectoryCommand = new OperationCommand(BrowseBaseDirectory, o => true);

            // Initial choices
            ExistingDatabaseFileName = AppContext.DatabaseMRUList.FirstOrDefault(File.Exists);
            // A database counts as missing only when the settings name a file that is gone. A
            // blank name counts as no database at all, so the not-found panel then suggests
            // creating a new one instead of searching.
            if (!String.IsNullOrWhiteSpace(AppContext.DatabaseFileName) && !File.Exists(AppContext.DatabaseFileName))
            {
                MissingDatabaseFileName = AppContext.DatabaseFileName;
            }
            // The upgrade works on the database that is already open, while setup starts with none
            // until the user chooses one.
            DatabaseFileName = upgrade ? AppContext.DatabaseFileName : null;
            BaseDirectoryPath = AppContext.BaseDirectoryPath;
            NewDatabaseName = NewDatabaseDefaultName;
            BackupDatabaseChoice = true;
            UpdateDatabaseSchemaChoice = true;
            UpdateDatabaseFieldSizesChoice = true;
            EnableWritesChoice = true;
            LicenseChoice = LicenseChoice.Unlicensed;
            DatabaseFileIsOpen = false;
            CreatedDatabaseFileName = null;

            // Set after every initial value, so the bindings read the defaults once rather than
            // following each assignment.
            this.DataContext = this;

            // The first panel's push makes the history count 1, which keeps Back disabled on the
            // opening panel.
            if (upgrade)
            {
                ActivateUpgradePanel();
            }
            else
            {
                ActivateWelcomePanel();
            }
        } //=================================================== InstallationWizard ===

        /// <summary>
        /// By the time Finish closes the window, LeaveFinalizeSetupPanel has already cleared
        /// DatabaseFileIsOpen, so this call does nothing then; it matters on Cancel or a close box.
        /// </summary>
        private void InstallationWizard_Closed(object sender, EventArgs e)
        {
            CloseDatabaseFile();
            Log.Information("InstallationWizard: Closed Successful: {Successful}", IsSuccessful);
        }

        #endregion Construction

        #region Panel handling

        //
        // Welcome and Upgrade panels
        //

        private void ActivateWelcomePanel()
        {
            // Entering the panel again through Back runs this again, which pushes it back onto the
            // history.
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.WelcomeToDanceWizard;
        }

        private void LeaveWelcomePanel()
        {
            // Chooses between the two choice panels from the MRU result the constructor found.
            if (ExistingDatabaseFileName != null)
            {
                ActivateExistingDatabaseFoundPanel();
            }
            else
            {
                ActivateExistingDatabaseNotFoundPanel();
            }
        }

        private void ActivateUpgradePanel()
        {
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.UpgradeDanceWizard;
        }

        private void LeaveUpgradePanel()
        {
            // The upgrade skips choosing a database and checks the configuration of the database
            // that is already open.
            ActivateDatabaseUpdatePanels();
        }

        //
        // Database choice panels: use the database found, search for one or create a new one
        //

        private void ActivateExistingDatabaseFoundPanel()
        {
            // The default is reset on every entry, including through Back, so an earlier selection
            // on this panel is replaced.
            DatabaseChoice = DatabaseChoice.UseExistingDatabase;
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.ExistingDatabaseFound;
        }

        private void ActivateExistingDatabaseNotFoundPanel()
        {
            // For example, when the settings named a database that has since been deleted, the
            // default is to search for it; when they named none, the default is to create a new
            // one.
            DatabaseChoice = DatabaseIsMissing ? DatabaseChoice.SearchForExistingDatabase : DatabaseChoice.CreateNewDatabase;
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.ExistingDatabaseNotFound;
        }

        /// <summary>
        /// Both database choice panels leave through here. Each branch ends by activating the next
        /// panel, except a cancelled file dialog.
        /// </summary>
        private void LeaveDatabaseChoicePanel()
        {
            Log.Information("InstallationWizard: Database choice: {Choice}", DatabaseChoice);

            switch (DatabaseChoice)
            {
                case DatabaseChoice.UseExistingDatabase:
                    DatabaseFileName = ExistingDatabaseFileName;
                    ActivateConfirmExistingDatabasePanel();
                    break;

                case DatabaseChoice.SearchForExistingDatabase:
                    OpenFileDialog fileDialog = new OpenFileDialog
                    {
                        Title = "Select Dance Database",
                        Filter = AppSettings.DatabaseFormatFilter,
                        CheckFileExists = true,
                        Multiselect = false
                    };
                    fileDialog.InitialDirectory = Utility.VerifiedInitialDirectory(BaseDirectoryPath);
                    // If the dialog is cancelled, no panel is activated, so the user stays on the
                    // choice panel.
                    if (Utility.ShowFileDialog(fileDialog))
                    {
                        DatabaseFileName = fileDialog.FileName;
                        ActivateConfirmExistingDatabasePanel();
                    }
                    break;

                case DatabaseChoice.CreateNewDatabase:
                    // The new database's path is built later from BaseDirectoryPath and
                    // NewDatabaseName.
                    ActivateCreateNewDanceRepositoryPanel();
                    break;
            }
        }

        //
        // ConfirmExistingDatabaseConfiguration panel: the database and its My Dances folder
        //

        private void ActivateConfirmExistingDatabasePanel()
        {
            // The dance files of a database are kept in folders beside it
            BaseDirectoryPath = Path.GetDirectoryName(DatabaseFileName);
            // BaseDirectoryPath, set just above, replaces any folder from an earlier pass; the
            // user can still change it here before SetDanceRepository runs on Next.
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.ConfirmExistingDatabaseConfiguration;
        }

        /// <summary>
        /// Creates the folders first, then opens the file to read its configuration. Either failure
        /// keeps the user on this panel.
        /// </summary>
        private void LeaveConfirmExistingDatabasePanel()
        {
            if (!SetDanceRepository())
            {
                return;
            }

            // Read the database's configuration to learn what it lacks
            CloseDatabaseFile();
            // The close above releases a file opened on an earlier pass after Back, so only one is
            // open. DatabaseFileIsOpen is set only after a successful open, so a failed open
            // leaves nothing for later closes to act on.
            try
            {
                DanceDatabase.OpenDatabaseFile(DatabaseFileName);
                DatabaseFileIsOpen = true;
            }
            catch (Exception e)
            {
                Log.Error("InstallationWizard: Open of database {File} failed; Exception: {@Exception}", DatabaseFileName, e);
                CustomDialogBox.ShowDialog("Open Dance Database Failed", CustomDialogButton.OK,
                    "Open of dance database\n" + DatabaseFileName + "\nfailed.", e.Message);
                return;
            }

            // Only now does DanceDatabase.Configuration describe the chosen file, and the update
            // checks depend on it.
            ActivateDatabaseUpdatePanels();
        }

        //
        // Database update panels: suggest a backup, update the schema, the field sizes, enable writes
        //

        private void ActivateDatabaseUpdatePanels()
        {
            // For example, a database that lacks only some features still goes to the backup
            // panel. One that needs nothing goes straight on to the writes check.
            if (SchemaUpdateNeeded || FieldSizesUpdateNeeded)
            {
                ActivateSuggestBackupPanel();
            }
            else
            {
                ActivateQueryEnableWritesPanelIfNeeded();
            }
        }

        private void ActivateSuggestBackupPanel()
        {
            // DatabaseBackupDirectoryPath raises no notification of its own, and
            // SetDanceRepository may have changed the folder it comes from.
            Notify("DatabaseBackupDirectoryPath");
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.UseExistingDatabaseSuggestBackup;
        }

        private void LeaveSuggestBackupPanel()
        {
            // A failed backup keeps the user here; clearing the check box skips the backup
            // altogether.
            if (BackupDatabaseChoice && !BackupDatabaseFile())
            {
                return;
            }

            // Checked again after the backup has reconnected the database, which decides between
            // the schema panel and the field size check.
            if (SchemaUpdateNeeded)
            {
                ActivateQueryDatabaseUpdatePanel();
            }
            else
            {
                ActivateQueryFieldSizesPanelIfNeeded();
            }
        }

        private void ActivateQueryDatabaseUpdatePanel()
        {
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.UseExistingDatabaseQueryDatabaseUpdate;
        }

        private void LeaveQueryDatabaseUpdatePanel()
        {
            Log.Information("InstallationWizard: Update database schema: {Choice}", UpdateDatabaseSchemaChoice);
            // UpdateDatabaseSchema is passed true here.
            if (UpdateDatabaseSchemaChoice)
            {
                // Also fixes the fields that do not allow zero-length text
                DanceDatabase.UpdateDatabaseSchema(true);
            }
            // Runs whatever the schema choice was, so field sizes are offered on their own as
            // well.
            ActivateQueryFieldSizesPanelIfNeeded();
        }

        /// <summary>
        /// If no field sizes need updating, the field size panel is skipped.
        /// </summary>
        private void ActivateQueryFieldSizesPanelIfNeeded()
        {
            if (FieldSizesUpdateNeeded)
            {
                ActivateQueryFieldSizesPanel();
            }
            else
            {
                ActivateQueryEnableWritesPanelIfNeeded();
            }
        }

        private void ActivateQueryFieldSizesPanel()
        {
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.UseExistingDatabaseQueryDatabaseUpdateFieldSizes;
        }

        private void LeaveQueryFieldSizesPanel()
        {
            Log.Information("InstallationWizard: Update database field sizes: {Choice}", UpdateDatabaseFieldSizesChoice);
            if (UpdateDatabaseFieldSizesChoice)
            {
                // UpdateDatabaseFieldSizes is passed true here.
                DanceDatabase.UpdateDatabaseFieldSizes(true);
            }
            ActivateQueryEnableWritesPanelIfNeeded();
        }

        private void ActivateQueryEnableWritesPanelIfNeeded()
        {
            // Asks about writes only while they are off; otherwise the wizard goes straight on to
            // the licence or the finish panel.
            if (!AppSettings.AllowDatabaseWrites)
            {
                ActivateQueryEnableWritesPanel();
            }
            else
            {
                ActivateLicenseOrFinalizePanel();
            }
        }

        private void ActivateQueryEnableWritesPanel()
        {
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.UseExistingDatabaseQueryEnableWrites;
        }

        private void LeaveQueryEnableWritesPanel()
        {
            Log.Information("InstallationWizard: Allow database writes: {Choice}", EnableWritesChoice);
            // Applied to AppSettings as soon as the user presses Next. Going Back only shows the
            // panel again and does not undo it.
            AppSettings.AllowDatabaseWrites = EnableWritesChoice;
            ActivateLicenseOrFinalizePanel();
        }

        private void ActivateLicenseOrFinalizePanel()
        {
            // The upgrade skips the licence and ActiveHome checks and goes straight to its finish
            // panel.
            if (IsUpgrade)
            {
                ActivateFinalizeUpgradePanel();
            }
            else
            {
                ActivateQueryLicensePanel();
            }
        }

        //
        // New database panels: the My Dances folder and the database name, then confirm creation or overwrite
        //

        private void ActivateCreateNewDanceRepositoryPanel()
        {
            // Next stays enabled; the name and folder are checked only when the user leaves the
            // panel.
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.CreateNewDanceRepository;
        }

        private void LeaveCreateNewDanceRepositoryPanel()
        {
            // A blank name, or one with a character such as '?' or '/', is refused. A name such as
            // " Dances.mdb " passes and is trimmed below.
            if (String.IsNullOrWhiteSpace(NewDatabaseName) || NewDatabaseName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                CustomDialogBox.ShowDialog("Database Name Not Valid", CustomDialogButton.OK,
                    "'" + NewDatabaseName + "' cannot be used as the name of the dance database.");
                return;
            }

            // Normalises BaseDirectoryPath before it is combined with the name, so
            // DatabaseFileName is a full path.
            if (!SetDanceRepository())
            {
                return;
            }

            DatabaseFileName = Path.Combine(BaseDirectoryPath, NewDatabaseName.Trim());

            // The overwrite panel appears only for a file this wizard did not create. For example,
            // after X.mdb is created and the user goes Back and then Next, the file exists but
            // matches CreatedDatabaseFileName, so the creation panel is shown and
            // CreateNewDatabase returns at once.
            if (File.Exists(DatabaseFileName) && DatabaseFileName != CreatedDatabaseFileName)
            {
                ActivateConfirmNewDatabaseOverwritePanel();
            }
            else
            {
                ActivateConfirmNewDatabaseCreationPanel();
            }
        }

        private void ActivateConfirmNewDatabaseCreationPanel()
        {
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.ConfirmNewDatabaseCreation;
        }

        private void LeaveConfirmNewDatabaseCreationPanel()
        {
            // If creation fails, the user stays on the confirmation panel and can try again.
            if (CreateNewDatabase(false))
            {
                ActivateQueryEnableWritesPanelIfNeeded();
            }
        }

        private void ActivateConfirmNewDatabaseOverwritePanel()
        {
            // The user confirms the overwrite with the check box, which enables Next
            NextButtonEnabled = false;
            CurrentPanelId = InstallationWizardPanelId.ConfirmNewDatabaseOverwrite;
        }

        private void LeaveConfirmNewDatabaseOverwritePanel()
        {
            // With true, the existing file is deleted before the empty database is created.
            if (CreateNewDatabase(true))
            {
                ActivateQueryEnableWritesPanelIfNeeded();
            }
        }

        //
        // Licence panels: every licence goes through the licence verifier
        //

        private void ActivateQueryLicensePanel()
        {
            // Drops a stale PreExistingLicense choice, for example after Back, when the licence
            // file has gone since it was chosen.
            if (LicenseChoice == LicenseChoice.PreExistingLicense && !PreExistingLicenseFound)
            {
                LicenseChoice = LicenseChoice.Unlicensed;
            }
            // Refreshes the computed flag that the panel shows.
            Notify("PreExistingLicenseFound");
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.QueryLicenseConfiguration;
        }

        private void LeaveQueryLicensePanel()
        {
            Log.Information("InstallationWizard: License choice: {Choice}", LicenseChoice);

            // Every branch goes on to the ActiveHome check, either directly or through the failure
            // panel, except a cancelled file dialog.
            switch (LicenseChoice)
            {
                case LicenseChoice.Unlicensed:
                    ActivateActiveHomeMissingPanelIfNeeded();
                    break;

                case LicenseChoice.InstallTestLicense:
                case LicenseChoice.RegisterLicense:
                    OpenFileDialog fileDialog = new OpenFileDialog
                    {
                        Title = "Select License File",
                        Filter = "License Files (*.xml)|*.xml|All Files (*.*)|*.*",
                        CheckFileExists = true,
                        Multiselect = false
                    };
                    // A cancelled dialog keeps the user on the licence panel.
                    if (!Utility.ShowFileDialog(fileDialog))
                    {
                        return;
                    }
                    LicenseFileName = fileDialog.FileName;
                    // The InstallUserLicense result alone decides between going on and showing the
                    // failure panel.
                    if (AppContext.InstallUserLicense(LicenseFileName))
                    {
                        ActivateActiveHomeMissingPanelIfNeeded();
                    }
                    else
                    {
                        ActivateLicenseValidationFailurePanel();
                    }
                    break;

                case LicenseChoice.PreExistingLicense:
                    LicenseFileName = AppContext.UserLicenseFileName;
                    // Judged by AppContext.UserLicense.IsValid; LicenseFileName is set first so
                    // the failure panel names the file.
                    if (AppContext.UserLicense.IsValid)
                    {
                        ActivateActiveHomeMissingPanelIfNeeded();
                    }
                    else
                    {
                        ActivateLicenseValidationFailurePanel();
                    }
                    break;
            }
        }

        private void ActivateLicenseValidationFailurePanel()
        {
            Log.Warning("InstallationWizard: License {File} refused; DanceWizard runs unlicensed", LicenseFileName);
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.LicenseValidationFailure;
        }

        private void LeaveLicenseValidationFailurePanel()
        {
            // A refused licence does not stop setup, which goes on unlicensed.
            ActivateActiveHomeMissingPanelIfNeeded();
        }

        //
        // ActiveHome panel: remote control is on but the X10 ActiveHome Pro SDK is not installed
        //

        private void ActivateActiveHomeMissingPanelIfNeeded()
        {
            // The panel appears only when remote control is on and no COM type is registered under
            // the ProgId. With remote control off, the lookup never runs.
            if (AppSettings.RemoteControlEnabled && Type.GetTypeFromProgID(ActiveHomeProgId) == null)
            {
                ActivateActiveHomeMissingPanel();
            }
            else
            {
                ActivateFinalizeSetupPanel();
            }
        }

        private void ActivateActiveHomeMissingPanel()
        {
            Log.Warning("InstallationWizard: Remote control is enabled but {ProgId} is not registered", ActiveHomeProgId);
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.ActiveHomeMissing;
        }

        private void LeaveActiveHomeMissingPanel()
        {
            // The panel only informs the user; setup then goes on to the finish panel.
            ActivateFinalizeSetupPanel();
        }

        //
        // Finalize panels: open the chosen database and save the choices
        //

        private void ActivateFinalizeSetupPanel()
        {
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.FinalizeSetup;
        }

        private void LeaveFinalizeSetupPanel()
        {
            // Releases the wizard's own connection so that AppContext.OpenDatabase opens the file
            // afresh as its database.
            CloseDatabaseFile();

            // On failure the user stays on the finish panel with Next still enabled and can press
            // Finish again.
            if (!AppContext.OpenDatabase(DatabaseFileName))
            {
                Log.Error("InstallationWizard: Open of database {File} failed", DatabaseFileName);
                return;
            }

            // Runs only after the database has opened, so a failed open saves nothing.
            AppContext.SaveInstallationData(App.Settings, false);

            Log.Information("InstallationWizard: Setup completed Database: {File} BaseDirectory: {Directory}", DatabaseFileName, AppContext.BaseDirectoryPath);
            // Set before Close, so the Closed handler logs the run as successful.
            IsSuccessful = true;
            Close();
        }

        private void ActivateFinalizeUpgradePanel()
        {
            NextButtonEnabled = true;
            CurrentPanelId = InstallationWizardPanelId.FinalizeUpgrade;
        }

        private void LeaveFinalizeUpgradePanel()
        {
            // The upgrade's database was never closed by the wizard, so nothing is reopened here.
            Log.Information("InstallationWizard: Upgrade completed Database: {File}", DatabaseFileName);
            IsSuccessful = true;
            Close();
        }

        #endregion Panel handling

        #region Panel work

        // Make BaseDirectoryPath the My Dances folder and create its folders
        private bool SetDanceRepository()
        {
            // A blank folder stops the step, and the caller keeps the user on its panel.
            if (String.IsNullOrWhiteSpace(BaseDirectoryPath))
            {
                CustomDialogBox.ShowDialog("My Dances Folder Missing", CustomDialogButton.OK, "Choose the folder for your dance files.");
                return false;
            }

            try
            {
                // Trimmed and made absolute. A relative path resolves against the current
                // directory, and "C:\A\..\B" becomes "C:\B"; the result is written back so the
                // panel shows it.
                AppContext.BaseDirectoryPath = Path.GetFullPath(BaseDirectoryPath.Trim());
                BaseDirectoryPath = AppContext.BaseDirectoryPath;

                // Directory.CreateDirectory does nothing for a folder that exists and creates any
                // missing parent folders.
                Directory.CreateDirectory(AppContext.BaseDirectoryPath);
                Directory.CreateDirectory(AppContext.MusicDirectoryPath);
                Directory.CreateDirectory(AppContext.CueCardDirectoryPath);
                Directory.CreateDirectory(AppContext.CueSheetDirectoryPath);
                Directory.CreateDirectory(AppContext.VoiceCuesDirectoryPath);
                Directory.CreateDirectory(AppContext.VoiceIntrosDirectoryPath);
                Directory.CreateDirectory(AppContext.VideoDirectoryPath);
                Directory.CreateDirectory(AppContext.DanceProgramDirectoryPath);
                Directory.CreateDirectory(AppContext.DatabaseBackupDirectoryPath);
                Directory.CreateDirectory(AppContext.AlarmSoundsDirectoryPath);
            }
            catch (Exception e)
            {
                // Any exception, including one from GetFullPath for a path it cannot parse, ends
                // up here and returns false.
                Log.Error("InstallationWizard: Creating the My Dances folders in {Directory} failed; Exception: {@Exception}", BaseDirectoryPath, e);
                CustomDialogBox.ShowDialog("Create Folders Failed", CustomDialogButton.OK,
                    "Creating the My Dances folders in\n" + BaseDirectoryPath + "\nfailed.", e.Message);
                return false;
            }

            Log.Information("InstallationWizard: My Dances folder: {Directory}", AppContext.BaseDirectoryPath);
            return true;
        }

        // Create the new empty database (once, even when the user goes back and forth)
        private bool CreateNewDatabase(bool overwrite)
        {
            // Makes going back and forth harmless: the same target path is never created twice.
            if (DatabaseFileName == CreatedDatabaseFileName)
            {
                return true;
            }

            // Only the overwrite panel passes true.
            if (overwrite)
            {
                // The database the wizard opened to read its configuration may be the one replaced
                CloseDatabaseFile();
                try
                {
                    // File.Delete raises no error when the file is already gone.
                    File.Delete(DatabaseFileName);
                }
                catch (Exception e)
                {
                    Log.Error("InstallationWizard: Removing database {File} failed; Exception: {@Exception}", DatabaseFileName, e);
                    CustomDialogBox.ShowDialog("Overwrite Database Failed", CustomDialogButton.OK,
                        "The dance database\n" + DatabaseFileName + "\ncannot be replaced.", e.Message);
                    return false;
                }
            }

            Log.Information("InstallationWizard: Creating database {File}", DatabaseFileName);
            // A false result keeps the user on the confirmation panel, and CreatedDatabaseFileName
            // stays unchanged.
            if (!DanceDatabase.CreateEmptyDatabase(DatabaseFileName))
            {
                return false;
            }

            // Recorded only on success, so a later retry still creates the file.
            CreatedDatabaseFileName = DatabaseFileName;
            return true;
        }

        // Copy the database to the DatabaseBackups folder before it is updated (once, even when the user goes back and forth)
        private bool BackupDatabaseFile()
        {
            // Once a file has been backed up, going Back and pressing Next again does not make a
            // second copy.
            if (DatabaseFileName == BackedUpDatabaseFileName)
            {
                return true;
            }

            // Inserts the date and a suffix before the extension: "Dances.mdb" becomes
            // "Dances-<yyyy_MM_dd>-UpgradeBackup.mdb" in the backup folder.
            string backupFileName = Path.Combine(AppContext.DatabaseBackupDirectoryPath,
                Path.GetFileNameWithoutExtension(DatabaseFileName) + "-" + DateTime.Now.ToString("yyyy_MM_dd") + "-UpgradeBackup" + Path.GetExtension(DatabaseFileName));
            // Collects failures from both the copy and the reconnection. Reconnecting is still
            // tried after a failed copy, so the database stays usable.
            bool result = true;

            // The database file cannot be copied while it is connected: disconnected as BackupDatabaseWindow does
            AppContext.CloseDatabaseForBackup();
            try
            {
                // Makes sure the backup folder exists even on the upgrade path, where
                // SetDanceRepository never ran.
                Directory.CreateDirectory(AppContext.DatabaseBackupDirectoryPath);
                Utility.CopyFile(DatabaseFileName, backupFileName);
                Log.Information("InstallationWizard: Database {File} backed up to {Backup}", DatabaseFileName, backupFileName);
                // Recorded only after the copy succeeds, so a failed backup is tried again on the
                // next Next.
                BackedUpDatabaseFileName = DatabaseFileName;
            }
            catch (Exception e)
            {
                Log.Error("InstallationWizard: Backup of database {File} to {Backup} failed; Exception: {@Exception}", DatabaseFileName, backupFileName, e);
                CustomDialogBox.ShowDialog("Backup Database Failed", CustomDialogButton.OK,
                    "Backup of dance database\n" + DatabaseFileName + "\nto\n" + backupFileName + "\nfailed.", e.Message);
                result = false;
            }

            // The upgrade wizard works on the database in use (whose music duration scan was paused too);
            // the installation wizard on the database it opened itself, which is not yet AppContext's
            if (IsUpgrade)
            {
                // The upgrade path returns here, so ConnectToDatabase below runs only for setup.
                AppContext.ReopenDatabaseAfterBackup();
                return result;
            }

            try
            {
                // The connection is restored for the file the wizard opened earlier;
                // DatabaseFileIsOpen is left as it was.
                DanceDatabase.ConnectToDatabase(DatabaseFileName);
            }
            catch (Exception e)
            {
                Log.Error("InstallationWizard: Reconnecting to database {File} failed; Exception: {@Exception}", DatabaseFileName, e);
                CustomDialogBox.ShowDialog("Reopen Dance Database Failed", CustomDialogButton.OK,
                    "Reopening dance database\n" + DatabaseFileName + "\nfailed.", e.Message);
                result = false;
            }

            return result;
        }

        // Close the database file the wizard opened to read its configuration
        private void CloseDatabaseFile()
        {
            // Acts only on a file the wizard opened itself. In the upgrade the flag stays false,
            // so AppContext's database is never closed here.
            if (DatabaseFileIsOpen)
            {
                DanceDatabase.CloseDatabase();
                DatabaseFileIsOpen = false;
            }
        }

        #endregion Panel work

        #region Commands

        /// <summary>
        /// For example, [Welcome, Found, Confirm] drops Confirm, pops Found and runs Found's enter
        /// action, which pushes it again, giving [Welcome, Found]. The enter action also resets
        /// that panel's defaults; work already done, such as schema updates, is not undone.
        /// </summary>
        private void PreviousPanel(object source)
        {
            if (PanelHistory.Count > 1)
            {
                PanelHistory.Pop();
                CurrentPanelInfo = PanelHistory.Pop();
                CurrentPanelInfo.EnterAction();
            }
        }

        private void NextPanel(object source)
        {
            // The leave action decides and activates the next panel; if it returns early, nothing
            // is pushed and the panel stays.
            CurrentPanelInfo.LeaveAction();
        }

        private void Cancel(object source)
        {
            // IsSuccessful stays false, so the caller can tell that setup did not finish.
            Log.Information("InstallationWizard: Cancelled on panel {Panel}", CurrentPanelId);
            Close();
        }

        private void BrowseBaseDirectory(object source)
        {
            // Only sets BaseDirectoryPath; the chosen folder is checked and created later, in
            // SetDanceRepository.
            OpenFolderDialog folderDialog = new OpenFolderDialog
            {
                Title = "Select the My Dances Folder",
                Multiselect = false
            };
            folderDialog.InitialDirectory = Utility.VerifiedInitialDirectory(BaseDirectoryPath);
            // ShowDialog returns a nullable bool, so a cancelled dialog (false or null) leaves the
            // path unchanged.
            if (folderDialog.ShowDialog() == true)
            {
                BaseDirectoryPath = folderDialog.FolderName;
            }
        }

        #endregion Commands
    }
}
