/*
 * Copies the open database file to a backup path the user can edit, reporting progress as it goes.
 * The window binds to itself. The constructor builds three commands and proposes a target name
 * from the database name, an optional date and the last manual backup folder. BackupNow confirms
 * any overwrite and closes the database. It then copies the file in chunks, updating a progress
 * window and checking for a cancel request, and reopens the database. Success records the folder
 * and time in AppContext, and cancellation deletes the partial file.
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
    public partial class BackupDatabaseWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public OperationCommand ChangeBackupDatabaseFileNameCommand { get; private set; }
        public OperationCommand BackupNowCommand { get; private set; }
        public OperationCommand CancelCommand { get; private set; }

        private string __BackupDatabaseFileName;
        public string BackupDatabaseFileName
        {
            get { return __BackupDatabaseFileName; }
            // Raises PropertyChanged so the bound text refreshes when code sets the name, either
            // from the file dialog or from SetDatabaseBackupFileName.
            set { __BackupDatabaseFileName = value; Notify("BackupDatabaseFileName"); }
        }
        private bool __AddDateToBackupFileName;
        public bool AddDateToBackupFileName
        {
            get { return __AddDateToBackupFileName; }
            set
            { 
                // The field must be set before SetDatabaseBackupFileName runs because that method
                // reads this property. Rebuilding the name discards any name the user picked
                // through the dialog.
                __AddDateToBackupFileName = value;
                AppContext.AddDateToManualBackupFileName = value;
                SetDatabaseBackupFileName();
                Notify("AddDateToBackupFileName"); 
            }
        }

        public BackupDatabaseWindow()
        {
            InitializeComponent();
            DataContext = this;
            this.Closed += BackupDatabaseWindow_Closed;
            Log.Information("BackupDatabaseWindow: Opened");
            CreateCommands();
            // Sets the field rather than the property, so the setter's write-back to AppContext
            // and its rebuild don't run here; the rebuild is called once explicitly below.
            __AddDateToBackupFileName = AppContext.AddDateToManualBackupFileName;
            SetDatabaseBackupFileName();
        }

        private void CreateCommands()
        {            
            ChangeBackupDatabaseFileNameCommand = new OperationCommand(ChangeBackupDatabaseFileName, o => true);
            BackupNowCommand = new OperationCommand(BackupNow, o => true);
            CancelCommand = new OperationCommand(Cancel, o => true);
        }

        /// <summary>
        /// For a database "Dances.db" with the date option on, the name becomes
        /// "Dances-yyyy_MM_dd-ManualBackup.db" with today's date filled in. It goes in the last
        /// manual backup folder, or in the default backup directory when that folder is an empty
        /// string.
        /// </summary>
        private void SetDatabaseBackupFileName()
        {
            string baseName = Path.GetFileNameWithoutExtension(AppContext.DatabaseFileName);
            string ext = Path.GetExtension(AppContext.DatabaseFileName);
            
            string newname = baseName;
            if (AddDateToBackupFileName)
            {
                newname = newname + "-" + DateTime.Now.ToString("yyyy_MM_dd");
            }
            newname = newname + "-ManualBackup" + ext;

            if (AppContext.LastManualDatabaseBackupPath != "")
            {
                BackupDatabaseFileName = Path.Combine(AppContext.LastManualDatabaseBackupPath, newname);
            }
            else
            {
                BackupDatabaseFileName = Path.Combine(AppContext.DatabaseBackupDirectoryPath, newname);
            }
        }

        private void BackupDatabaseWindow_Closed(object sender, EventArgs e)
        {
            Log.Information("BackupDatabaseWindow: Closed");
        }

        private void ChangeBackupDatabaseFileName(object source)
        {
            SaveFileDialog myDialog = new SaveFileDialog();
            myDialog.Title = "Select Database Backup Filename";          
            // Starts the dialog in the folder of the current target, falling back to the backup
            // directory when no verified folder comes back.
            myDialog.InitialDirectory = Utility.VerifiedInitialDirectoryFromFileName(BackupDatabaseFileName);
            if (String.IsNullOrWhiteSpace(myDialog.InitialDirectory))
            {
                myDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.DatabaseBackupDirectoryPath);
            }                    
            myDialog.Filter = AppSettings.DatabaseFormatFilter;
            myDialog.FileName = Path.GetFileName(BackupDatabaseFileName);
            // The overwrite prompt is off because BackupNow asks its own overwrite question before
            // copying.
            myDialog.OverwritePrompt = false;
            // A cancelled dialog leaves the current target name unchanged.
            if (!Utility.ShowFileDialog(myDialog))
            {
                return;
            }
            BackupDatabaseFileName = myDialog.FileName;
        }

        private async void BackupNow(object source)
        {
            if (File.Exists(BackupDatabaseFileName))
            {
                CustomDialogBox myDialog = new CustomDialogBox("Allow Backup File Overwrite", CustomDialogButton.YesNoCancel, Path.GetFileName(BackupDatabaseFileName) + " currently exists.", "Proceed with overwrite?");
                myDialog.ShowDialog();
                Log.Information("BackupDatabaseWindow: Overwrite existing database backup '{File}' Choice: {Choice}", BackupDatabaseFileName, myDialog.Choice);

                // Only Yes proceeds. No, Cancel or closing the box returns before the database is
                // closed or any file is touched.
                if (myDialog.Choice != CustomDialogChoice.Yes)
                {
                    return;
                }
            }
            
            BackupRestoreProgressWindow progressWindow = new BackupRestoreProgressWindow(BackupDatabaseFileName, false);
            Utility.RaiseWindowToTop(progressWindow);
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                
                // Disconnect database to avoid locks
                AppContext.CloseDatabaseForBackup();

                // File.Create truncates an existing target, so the confirmed overwrite actually
                // happens here.
                using (Stream destination = File.Create(BackupDatabaseFileName))
                {
                    // FileShare.ReadWrite lets the source open even if another handle still has it
                    // open for writing.
                    using (Stream source_file = File.Open(AppContext.DatabaseFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        long totalToRead = source_file.Length;
                        long totalRead = 0;
                        int read;
                        // The delay setting picks a smaller buffer, which gives more iterations
                        // and so more progress updates and pauses.
                        byte[] buffer = new byte[AppSettings.BackupRestoreAddDelay ? 8192 : 65536];
                        while ((read = source_file.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destination.Write(buffer, 0, read);
                            totalRead += read;
                            if (AppSettings.BackupRestoreAddDelay)
                            {
                                // This is the only await in the loop, so without the delay setting
                                // the whole copy runs on the UI thread without yielding.
                                await Task.Delay(1);
                            }
                            // Checked after each chunk is written; breaking leaves a partial file,
                            // which is deleted after the database is reopened.
                            if (progressWindow.CancelRequested)
                            {
                                progressWindow.IsCancelled = true;
                                break;
                            }
                            // Multiplying before dividing avoids integer truncation: 196608 bytes
                            // read of 262144 gives 19660800 / 262144 = 75. An empty source never
                            // enters the loop, so there is no division by zero.
                            progressWindow.PercentDone = (int)((totalRead * 100) / totalToRead);
                        }
                    }
                }
                // Runs after both streams are disposed, so the database reopens with no copy
                // handles still open.
                AppContext.ReopenDatabaseAfterBackup();
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // On failure the progress window is closed here, and the database is still
                // reopened so the application keeps working.
                progressWindow.Close();
                Mouse.OverrideCursor = null;
                Log.Error("BackupDatabaseWindow: Manual backup failed; Database: {Database} Backup: {Backup} Exception: {@Exception}", AppContext.DatabaseFileName, BackupDatabaseFileName, ex);
                CustomDialogBox.ShowDialog("Database Backup Failed", CustomDialogButton.OK, "Backup of dance database " + AppContext.DatabaseFileName + " failed.", ex.Message);
                AppContext.ReopenDatabaseAfterBackup();
                return;
            }
            // Reached only after the streams are closed and the database is reopened, so the
            // partial file can be deleted.
            if (progressWindow.IsCancelled)
            {
                Log.Warning("BackupDatabaseWindow: Manual backup cancelled; Database: {Database} Backup: {Backup}", AppContext.DatabaseFileName, BackupDatabaseFileName);
                try
                {
                    File.Delete(BackupDatabaseFileName);
                }
                catch (Exception ex)
                {
                    Log.Error("BackupDatabaseWindow: Delete partial backup failed; Backup: {Backup} Exception:{@Exception}", BackupDatabaseFileName, ex);
                    CustomDialogBox.ShowDialog("Delete Backup Failed", CustomDialogButton.OK, "Delete of partial backup " + BackupDatabaseFileName + " failed.", ex.Message);
                }               
                return;
            }
            // Remembering the folder makes SetDatabaseBackupFileName propose it the next time this
            // window opens.
            AppContext.LastManualDatabaseBackupPath = Path.GetDirectoryName(BackupDatabaseFileName);
            AppContext.LastManualDatabaseBackupDate = DateTime.Now;
            Log.Information("BackupDatabaseWindow: Manual backup successful Database: {Database} Backup: {Backup}", AppContext.DatabaseFileName, BackupDatabaseFileName);
            Close();
        }

        private void Cancel(object source)
        {
            Close();
        }
    }
}
