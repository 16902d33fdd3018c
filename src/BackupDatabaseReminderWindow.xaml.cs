using System;
using System.ComponentModel;
using System.Windows;
using Serilog;

namespace DanceWizard
{
    // Reminds the user to back up the dance database when the last manual backup is older than the
    // database's reminder settings allow; shown at start-up when AppContext.ManualBackupReminderIsDue says so.
    public partial class BackupDatabaseReminderWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public AppContext AppContext { get { return App.AppContext; } }
        public OperationCommand BackupNowCommand { get; private set; }
        public OperationCommand CloseCommand { get; private set; }

        // e.g. "The dance database was last backed up on 3/1/2024 (45 days ago)."
        public string LastBackupText { get; private set; }

        public BackupDatabaseReminderWindow()
        {
            InitializeComponent();
            this.Closed += BackupDatabaseReminderWindow_Closed;
            BackupNowCommand = new OperationCommand(BackupNow, o => true);
            CloseCommand = new OperationCommand(CloseWindow, o => true);

            DateTime lastBackupDate = AppContext.LastManualDatabaseBackupDate;
            if (lastBackupDate == DateTime.MinValue)
            {
                LastBackupText = "The dance database " + AppContext.DatabaseFileName + " has not been backed up yet.";
            }
            else
            {
                LastBackupText = "The dance database " + AppContext.DatabaseFileName + " was last backed up on " + lastBackupDate.ToShortDateString()
                    + " (" + BackupDatabaseReminder.DaysSinceBackup(lastBackupDate, DateTime.Now) + " days ago).";
            }
            DataContext = this;
            Log.Information("BackupDatabaseReminderWindow: Opened; Last backup: {Date} Remind after days: {Days}", lastBackupDate, AppContext.ManualBackupReminderAfterDays);
        }

        private void BackupDatabaseReminderWindow_Closed(object sender, EventArgs e)
        {
            Log.Information("BackupDatabaseReminderWindow: Closed");
        }

        private void BackupNow(object source)
        {
            Close();
            App.ActivateBackupDatabaseWindow();
        }

        private void CloseWindow(object source)
        {
            Close();
        }
    }

    // The date arithmetic of the backup reminder (no WPF)
    public static class BackupDatabaseReminder
    {
        //==  DaysSinceBackup  ======================================================
        /// <summary> Whole calendar days from the last backup to now </summary>
        //===========================================================================
        public static int DaysSinceBackup(DateTime lastBackupDate, DateTime now)
        {
            return (now.Date - lastBackupDate.Date).Days;
        } //============================================ DaysSinceBackup ===

        //==  IsReminderDue  ========================================================
        /// <summary>
        /// True when reminders are enabled and at least reminderAfterDays days have passed since the last
        /// manual backup (DateTime.MinValue: never backed up, so always due)
        /// </summary>
        //===========================================================================
        public static bool IsReminderDue(bool remindersEnabled, int reminderAfterDays, DateTime lastBackupDate, DateTime now)
        {
            if (!remindersEnabled)
            {
                return false;
            }
            return DaysSinceBackup(lastBackupDate, now) >= reminderAfterDays;
        } //============================================== IsReminderDue ===
    }
}
