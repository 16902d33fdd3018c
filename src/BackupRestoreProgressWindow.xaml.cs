using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Serilog;

namespace DanceWizard
{
    // Progress of a database backup or restore: the file being written or read, a progress bar and a
    // Cancel button. The copier (BackupDatabaseWindow, RestoreDatabaseWindow) sets PercentDone as it goes
    // and polls CancelRequested; the window closes itself when the copy reaches 100% or is cancelled.
    public partial class BackupRestoreProgressWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public OperationCommand CancelCommand { get; private set; }

        // What is being done, e.g. "Backing up the dance database to"
        public string OperationText { get; private set; }

        // The backup file written or read
        public string FileName { get; private set; }

        private bool IsClosed;

        private bool __CancelRequested;
        public bool CancelRequested
        {
            get { return __CancelRequested; }
            private set { __CancelRequested = value; Notify("CancelRequested"); }
        }

        private bool __IsCancelled;
        public bool IsCancelled
        {
            get { return __IsCancelled; }
            set
            {
                __IsCancelled = value;
                Notify("IsCancelled");
                if (value)
                {
                    CloseWindow();
                }
            }
        }

        private int __PercentDone;
        public int PercentDone
        {
            get { return __PercentDone; }
            set
            {
                __PercentDone = value;
                Notify("PercentDone");
                if (value >= 100)
                {
                    CloseWindow();
                }
            }
        }

        public BackupRestoreProgressWindow(string fileName, bool isRestore)
        {
            InitializeComponent();
            FileName = fileName;
            if (isRestore)
            {
                Title = "Restore Database";
                OperationText = "Restoring the dance database from " + Path.GetFileName(fileName);
            }
            else
            {
                Title = "Backup Database";
                OperationText = "Backing up the dance database to " + Path.GetFileName(fileName);
            }
            CancelCommand = new OperationCommand(Cancel, o => !CancelRequested);
            DataContext = this;
            this.Closing += BackupRestoreProgressWindow_Closing;
            this.Closed += BackupRestoreProgressWindow_Closed;
            Log.Information("BackupRestoreProgressWindow: Opened; File: {File} Restore: {Restore}", fileName, isRestore);
        }

        private void BackupRestoreProgressWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closed by the user while the copy is running: ask the copier to stop
            if (PercentDone < 100 && !IsCancelled)
            {
                CancelRequested = true;
            }
        }

        private void BackupRestoreProgressWindow_Closed(object sender, EventArgs e)
        {
            IsClosed = true;
            Log.Information("BackupRestoreProgressWindow: Closed; PercentDone: {Percent} Cancelled: {Cancelled}", PercentDone, IsCancelled);
        }

        private void CloseWindow()
        {
            if (!IsClosed)
            {
                Close();
            }
        }

        private void Cancel(object source)
        {
            Log.Information("BackupRestoreProgressWindow: Cancel requested");
            CancelRequested = true;
        }
    }
}
