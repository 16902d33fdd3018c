/*
 * Lets the user choose a file name, create an empty dance database there and switch the
 * application to it. The window is its own data context, and three OperationCommands drive it: one
 * changes DatabaseFileName through a save dialog, one creates the database and one closes the
 * window. Creating refuses the file of the database in use and asks before deleting an existing
 * file. It then calls DanceDatabase.CreateEmptyDatabase and runs AppContext.ChangeDatabaseCommand.
 * The window closes only when AppContext.DatabaseFileName then matches the new file name.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Serilog;
using DanceWizard.Controls;

namespace DanceWizard
{
    // Creates a new empty dance database and opens it as the database in use.

    public partial class CreateNewDatabaseWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so bindings re-read the named property; with no subscribers it
        /// does nothing.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged implementation

        private const string NewDatabaseDefaultName = "DanceWizard.mdb";

        // Window properties

        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        // Commands
        public OperationCommand ChangeDatabaseFileNameCommand { get; private set; }
        public OperationCommand CreateDatabaseCommand { get; private set; }
        public OperationCommand CancelCommand { get; private set; }

        private string __DatabaseFileName;
        public string DatabaseFileName
        {
            get { return __DatabaseFileName; }
            set
            {
                __DatabaseFileName = value;
                // Notifies on every set, even when the value is unchanged, so the bound file name
                // display follows each change.
                Notify("DatabaseFileName");
            }
        }

        public CreateNewDatabaseWindow()
        {
            InitializeComponent();

            this.Closed += CreateNewDatabaseWindow_Closed;
            Log.Information("CreateNewDatabaseWindow: Opened");

            ChangeDatabaseFileNameCommand = new OperationCommand(ChangeDatabaseFileName, o => true);
            // Creation is enabled only while the file name has non-whitespace text; an empty or
            // blank name disables it.
            CreateDatabaseCommand = new OperationCommand(CreateDatabase, o => !String.IsNullOrWhiteSpace(DatabaseFileName));
            CancelCommand = new OperationCommand(Cancel, o => true);

            // The default is DanceWizard.mdb in the application's base directory.
            DatabaseFileName = Path.Combine(AppContext.BaseDirectoryPath, NewDatabaseDefaultName);

            // Set after the commands and the default name exist, so the XAML bindings resolve
            // against this window's properties.
            this.DataContext = this;
        }

        private void CreateNewDatabaseWindow_Closed(object sender, EventArgs e)
        {
            Log.Information("CreateNewDatabaseWindow: Closed");
        }

        private void ChangeDatabaseFileName(object source)
        {
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.Title = "Select New Dance Database File";
            fileDialog.InitialDirectory = Utility.VerifiedInitialDirectoryFromFileName(DatabaseFileName);
            fileDialog.Filter = AppSettings.DatabaseFormatFilter;
            fileDialog.FileName = Path.GetFileName(DatabaseFileName);
            // The dialog's overwrite prompt is off because CreateDatabase asks its own
            // confirmation before replacing an existing file.
            fileDialog.OverwritePrompt = false;
            // If the dialog is cancelled, the file name stays as it was.
            if (!Utility.ShowFileDialog(fileDialog))
            {
                return;
            }
            DatabaseFileName = fileDialog.FileName;
        }

        //==  CreateDatabase  =======================================================
        /// <summary> Create the empty database (replacing the file after confirmation) and open it </summary>
        //============================================================================
        private void CreateDatabase(object source)
        {
            string fileName = DatabaseFileName;

            // Only the strings are compared, ignoring case, so C:\Dances\A.mdb and c:\dances\a.mdb
            // count as the database in use.
            if (String.Equals(fileName, AppContext.DatabaseFileName, StringComparison.OrdinalIgnoreCase))
            {
                CustomDialogBox.ShowDialog("Create Database Failed", CustomDialogButton.OK,
                    "The dance database\n" + fileName + "\nis in use.", "Choose another file for the new dance database.");
                return;
            }

            if (File.Exists(fileName))
            {
                CustomDialogChoice choice = CustomDialogBox.ShowDialog("Replace Database Confirmation", CustomDialogButton.YesNo,
                    "The file\n" + fileName + "\nalready exists.", "Do you want to replace it with a new empty dance database?");
                Log.Information("CreateNewDatabaseWindow: Replace {File} Choice: {Choice}", fileName, choice);
                if (choice != CustomDialogChoice.Yes)
                {
                    return;
                }

                try
                {
                    // The existing file is deleted before creation. If deletion throws, the error
                    // is logged and shown, and nothing is created.
                    File.Delete(fileName);
                }
                catch (Exception e)
                {
                    Log.Error("CreateNewDatabaseWindow: Removing {File} failed; Exception: {@Exception}", fileName, e);
                    CustomDialogBox.ShowDialog("Create Database Failed", CustomDialogButton.OK,
                        "The file\n" + fileName + "\ncannot be replaced.", e.Message);
                    return;
                }
            }

            Log.Information("CreateNewDatabaseWindow: Creating database {File}", fileName);
            // On a false result the window stays open; no message is shown here.
            if (!DanceDatabase.CreateEmptyDatabase(fileName))
            {
                return;
            }

            // Open it as the database in use (the database in use is opened again if that fails)
            AppContext.ChangeDatabaseCommand.Execute(fileName);
            // Success is judged by whether the database in use is now the new file. Otherwise the
            // window stays open and the user can choose again.
            if (!String.Equals(AppContext.DatabaseFileName, fileName, StringComparison.OrdinalIgnoreCase))
            {
                Log.Error("CreateNewDatabaseWindow: Opening the new database {File} failed", fileName);
                return;
            }

            // Closing raises Closed, whose handler logs the close.
            Close();
        } //======================================================= CreateDatabase ===

        private void Cancel(object source)
        {
            Close();
        }
    }
}
