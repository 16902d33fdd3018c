using System;
using System.ComponentModel;
using System.Windows;
using Serilog;

namespace DanceWizard
{
    // The splash window shows DanceWizard's name and version while DanceWizard starts: it opens the dance
    // database named in the settings (running the installation wizard when there is none, and the upgrade
    // wizard when the database needs updating), then opens the selection window and closes itself.

    public partial class SplashWindow : Window, INotifyPropertyChanged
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

        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        private string __StatusText;
        public string StatusText
        {
            get { return __StatusText; }
            set
            {
                __StatusText = value;
                Notify("StatusText");
            }
        }

        //==  SplashWindow  =========================================================
        /// <summary> Show the splash window; the start-up work begins once it is drawn </summary>
        //============================================================================
        public SplashWindow()
        {
            InitializeComponent();

            this.DataContext = this;

            this.Closed += SplashWindow_Closed;
            Log.Information("SplashWindow: Opened");

            StatusText = "Opening the dance database ...";

            Show();
        } //========================================================= SplashWindow ===

        private void SplashWindow_Closed(object sender, EventArgs e)
        {
            Log.Information("SplashWindow: Closed");
        }

        // The start-up work is done once the splash is on the screen
        private void SplashWindow_ContentRendered(object sender, EventArgs e)
        {
            this.ContentRendered -= SplashWindow_ContentRendered;
            StartDanceWizard();
        }

        //==  StartDanceWizard  =====================================================
        /// <summary>
        /// Open the dance database (or set one up with the installation wizard), update it if it needs it,
        /// then open the selection window; the program exits when a wizard does not succeed
        /// </summary>
        //============================================================================
        private void StartDanceWizard()
        {
            if (AppContext.OpenDatabase(AppContext.DatabaseFileName))
            {
                if (DatabaseNeedsUpgrade())
                {
                    Log.Information("SplashWindow: Database {File} needs updating; running the upgrade wizard", AppContext.DatabaseFileName);
                    if (!App.RunUpgradeWizard())
                    {
                        ExitDanceWizard("upgrade");
                        return;
                    }
                }
            }
            else
            {
                Log.Information("SplashWindow: No dance database open ({File}); running the installation wizard", AppContext.DatabaseFileName);
                if (!App.RunInstallationWizard())
                {
                    ExitDanceWizard("installation");
                    return;
                }
            }

            App.ActivateSelectionWindow();

            // Shown after the selection window so that it is not hidden behind it
            if (AppContext.ManualBackupReminderIsDue)
            {
                App.ActivateBackupDatabaseReminderWindow();
            }

            Close();
        } //===================================================== StartDanceWizard ===

        // OpenDatabase asks itself about the missing features and the zero-length fields; the field sizes
        // are updated by the upgrade wizard, unless the user chose not to be asked about database updates.
        private bool DatabaseNeedsUpgrade()
        {
            return !AppSettings.SkipDatabaseUpdatePrompt &&
                   DanceDatabase.Configuration.DatabaseFieldSizesSummary == DatabaseFieldSizesSummary.FieldSizesNeedUpdating;
        }

        private void ExitDanceWizard(string wizard)
        {
            Log.Warning("SplashWindow: The {Wizard} wizard did not complete; DanceWizard exits", wizard);
            Application.Current.Shutdown();
        }
    }
}
