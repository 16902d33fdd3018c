/*
 * The backup is picked through an open-file dialog, and the restore command is enabled only while
 * that file exists. Restoring asks for confirmation and lets the playlist save or discard its
 * changes. It then closes the database and copies the backup in chunks into a file named after the
 * database with ".restore" added, reporting percent done and polling for cancel after each chunk.
 * A complete copy is moved over the database file and the database is opened again. A cancelled or
 * failed copy is deleted and the database reopened. Only a successful restore closes the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.ComponentModel;
using Microsoft.Win32;
using Serilog;
using DanceWizard.Controls;

namespace DanceWizard
{
    // Restore the dance database from a backup: the backup chosen is copied over the database file
    // (through BackupRestoreProgressWindow, with progress and cancel) while the database is closed,
    // and the restored database is read again.
    public partial class RestoreDatabaseWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public OperationCommand ChangeRestoreDatabaseFileNameCommand { get; private set; }
        public OperationCommand RestoreNowCommand { get; private set; }
        public OperationCommand CancelCommand { get; private set; }

        private string __RestoreDatabaseFileName;
        public string RestoreDatabaseFileName
        {
            get { return __RestoreDatabaseFileName; }
            set { __RestoreDatabaseFileName = value; Notify("RestoreDatabaseFileName"); }
        }

        public RestoreDatabaseWindow()
        {
            InitializeComponent();
            this.Closed += RestoreDatabaseWindow_Closed;
            Log.Information("RestoreDatabaseWindow: Opened");
            CreateCommands();
            // With an empty name File.Exists is false, so the restore command stays disabled until
            // a backup is chosen.
            RestoreDatabaseFileName = "";
            DataContext = this;
        }

        private void CreateCommands()
        {
            ChangeRestoreDatabaseFileNameCommand = new OperationCommand(ChangeRestoreDatabaseFileName, o => true);
            // File.Exists is checked each time the command state is queried, so a backup removed
            // after being chosen disables the command again.
            RestoreNowCommand = new OperationCommand(RestoreNow, o => File.Exists(RestoreDatabaseFileName));
            CancelCommand = new OperationCommand(Cancel, o => true);
        }

        private void RestoreDatabaseWindow_Closed(object sender, EventArgs e)
        {
            Log.Information("RestoreDatabaseWindow: Closed");
        }

        private void ChangeRestoreDatabaseFileName(object source)
        {
            OpenFileDialog myDialog = new OpenFileDialog();
            myDialog.Title = "Select Database Backup to Restore";
            // The folder of the last manual backup is tried first; when there is none, or it
            // yields no directory, the backup directory is used instead.
            if (AppContext.LastManualDatabaseBackupPath != "")
            {
                myDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.LastManualDatabaseBackupPath);
            }
            if (String.IsNullOrWhiteSpace(myDialog.InitialDirectory))
            {
                myDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.DatabaseBackupDirectoryPath);
            }
            myDialog.Filter = AppSettings.DatabaseFormatFilter;
            myDialog.CheckFileExists = true;
            // A cancelled dialog keeps the name chosen before.
            if (!Utility.ShowFileDialog(myDialog))
            {
                return;
            }
            RestoreDatabaseFileName = myDialog.FileName;
        }

        /// <summary>
        /// Declared async void so that the copy loop can await its optional delay and let the
        /// window show progress between chunks.
        /// </summary>
        private async void RestoreNow(object source)
        {
            CustomDialogBox myDialog = new CustomDialogBox("Confirm Database Restore", CustomDialogButton.YesNo,
                "Replace the dance database " + AppContext.DatabaseFileName + " with the backup " + RestoreDatabaseFileName + "?",
                "Changes made to the database since this backup will be lost.");
            myDialog.ShowDialog();
            Log.Information("RestoreDatabaseWindow: Restore database '{Database}' from '{File}' Choice: {Choice}", AppContext.DatabaseFileName, RestoreDatabaseFileName, myDialog.Choice);
            if (myDialog.Choice != CustomDialogChoice.Yes)
            {
                return;
            }

            // The playlist holds dances of the database replaced: its changes are saved or discarded first, as ChangeDatabase does
            if (App.SelectionWindow != null && !App.SelectionWindow.PlaylistView.DiscardUnsavedChanges())
            {
                return;
            }

            // The backup is copied beside the database first, so that a cancelled or failed copy leaves the database as it was
            string restoredCopyFileName = AppContext.DatabaseFileName + ".restore";

            // Created before the try so that the catch can close it if the copy fails.
            BackupRestoreProgressWindow progressWindow = new BackupRestoreProgressWindow(RestoreDatabaseFileName, true);
            Utility.RaiseWindowToTop(progressWindow);
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Disconnect database to avoid locks
                AppContext.CloseDatabaseForBackup();

                // File.Create replaces any copy left under the same name by an earlier attempt.
                using (Stream destination = File.Create(restoredCopyFileName))
                {
                    // The backup is only read, and FileShare.ReadWrite lets it open even while
                    // another process holds it open for writing.
                    using (Stream source_file = File.Open(RestoreDatabaseFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        long totalToRead = source_file.Length;
                        long totalRead = 0;
                        int read;
                        // Smaller chunks are used when the delay is on, so progress moves in finer
                        // steps: a 1 MB backup takes 128 reads of 8192 bytes, each followed by a
                        // delay of at least 1 ms.
                        byte[] buffer = new byte[AppSettings.BackupRestoreAddDelay ? 8192 : 65536];
                        while ((read = source_file.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destination.Write(buffer, 0, read);
                            totalRead += read;
                            if (AppSettings.BackupRestoreAddDelay)
                            {
                                await Task.Delay(1);
                            }
                            // Cancel is checked after each written chunk; the partial copy left
                            // behind is deleted below.
                            if (progressWindow.CancelRequested)
                            {
                                progressWindow.IsCancelled = true;
                                break;
                            }
                            // The multiplication is done in long before dividing, so large files
                            // do not overflow: 65536 of 262144 bytes gives 25. An empty backup
                            // never reaches this line, since its first Read returns 0.
                            progressWindow.PercentDone = (int)((totalRead * 100) / totalToRead);
                        }
                    }
                }
                // The database file was never touched, so the partial copy is deleted and the same
                // database reopened.
                if (progressWindow.IsCancelled)
                {
                    File.Delete(restoredCopyFileName);
                    AppContext.ReopenDatabaseAfterBackup();
                }
                else
                {
                    // Only a complete copy reaches this point; the move, with overwrite set,
                    // replaces the database file.
                    File.Move(restoredCopyFileName, AppContext.DatabaseFileName, true);

                    // The lists hold the replaced database: read the restored one into them (the playlist emptied, not "modified")
                    App.SelectionWindow?.PlaylistView.ClearPlaylist();
                    AppContext.OpenDatabase(AppContext.DatabaseFileName);
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // The progress window is closed only if it is still shown.
                if (progressWindow.IsVisible)
                {
                    progressWindow.Close();
                }
                Mouse.OverrideCursor = null;
                Log.Error("RestoreDatabaseWindow: Restore failed; Database: {Database} Backup: {Backup} Exception: {@Exception}", AppContext.DatabaseFileName, RestoreDatabaseFileName, ex);
                CustomDialogBox.ShowDialog("Database Restore Failed", CustomDialogButton.OK, "Restore of dance database " + AppContext.DatabaseFileName + " failed.", ex.Message);
                // The partial copy is deleted in its own try, so a failed delete is only logged
                // and the database is still reopened; deleting a file that was never created does
                // not throw.
                try
                {
                    File.Delete(restoredCopyFileName);
                }
                catch (Exception deleteException)
                {
                    Log.Error("RestoreDatabaseWindow: Delete partial copy failed; File: {File} Exception:{@Exception}", restoredCopyFileName, deleteException);
                }
                AppContext.ReopenDatabaseAfterBackup();
                return;
            }
            // A cancelled restore keeps this window open so that another backup can be chosen.
            if (progressWindow.IsCancelled)
            {
                Log.Warning("RestoreDatabaseWindow: Restore cancelled; Database: {Database} Backup: {Backup}", AppContext.DatabaseFileName, RestoreDatabaseFileName);
                return;
            }
            Log.Information("RestoreDatabaseWindow: Restore successful Database: {Database} Backup: {Backup}", AppContext.DatabaseFileName, RestoreDatabaseFileName);
            Close();
        }

        private void Cancel(object source)
        {
            Close();
        }
    }
}
