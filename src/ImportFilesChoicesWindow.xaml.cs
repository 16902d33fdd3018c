/*
 * Asks the user what to do with one dance content file during import: replace it, save it under a
 * new name, or skip it. The chosen action is left in Choice when the window closes. The static
 * LastChoice carries each answer to the next dialog. There it sets the initial Choice, and once
 * content has rendered the matching button gets focus, so repeated imports can accept the same
 * answer quickly.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace DanceWizard
{
    public partial class ImportFileChoicesWindow
    {
        public WindowConfiguration WindowConfiguration { get; set; }

        private string TargetPath;
        private int MaxFileNameLength;

        public AppContext AppContext => App.AppContext;
        public AppSettings AppSettings => AppContext.AppSettings;

        public DanceImportChoice Choice {get; set;}
        public OperationCommand ReplaceCommand { get; private set; }
        public OperationCommand ChooseNewNameCommand { get; private set; }
        public OperationCommand SkipCommand { get; private set; }

        public DanceModuleDance Dance { get; set; }
        public string Key { get; set; }
        public DanceModuleDanceFile DanceContentFile { get; set; }

        // Store last dialog choice for next time around
        static DanceImportChoice LastChoice = DanceImportChoice.NewName;

        public ImportFileChoicesWindow(DanceModuleDance dance, string key, DanceModuleDanceFile file, string targetPath, int maxFileNameLength)
        {
            InitializeComponent();
            WindowConfiguration = new WindowConfiguration("ImportFileChoicesWindow", 530, 330);
            DataContext = this;

            // Focus is set after the content has rendered, when the buttons can take keyboard
            // focus.
            ContentRendered += ImportChangedFileChoicesWindow_ContentRendered;
            Closed += ImportChangedFileChoicesWindow_Closed;

            // If the window is closed without pressing a button, Choice keeps this value, and the
            // close handler stores it again as LastChoice.
            Choice = LastChoice;

            Dance = dance;
            Key = key;
            DanceContentFile = file;
            TargetPath = targetPath;
            MaxFileNameLength = maxFileNameLength;

            ReplaceCommand = new OperationCommand(ReplaceSelected, o => true);
            ChooseNewNameCommand = new OperationCommand(ChooseNewNameSelected, o => true);
            SkipCommand = new OperationCommand(SkipSelected, o => true);
        }

        private void ImportChangedFileChoicesWindow_ContentRendered(object sender, EventArgs e)
        {
            switch (Choice)
            {
                case DanceImportChoice.Skip:
                    SkipFileButton.Focus();
                    break;
                case DanceImportChoice.Replace:
                    ReplaceFileButton.Focus();
                    break;
                case DanceImportChoice.NewName:
                    ChooseNewNameButton.Focus();
                    break;
            }
        }

        private void ImportChangedFileChoicesWindow_Closed(object sender, EventArgs e)
        {
            WindowConfiguration.Save();

            // Remember choice for next item
            LastChoice = Choice;
        }

        private void ReplaceSelected(object source)
        {
            Choice = DanceImportChoice.Replace;

            Close();
        }

        private void ChooseNewNameSelected(object source)
        {
            // The current file's extension both filters the dialog and is appended when the user
            // types a name without one.
            string extension = Path.GetExtension(DanceContentFile.FileName);

            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Please Select New Name for " + Key + " File";
            saveFileDialog.InitialDirectory = Utility.VerifiedInitialDirectory(TargetPath);
            saveFileDialog.Filter = Key + " files|*" + extension;
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.OverwritePrompt = false;

            string fileName;
            // Cancelling the save dialog returns without changing Choice or closing, so the user
            // stays in this window.
            while (true)
            {
                if (!Utility.ShowFileDialog(saveFileDialog))
                    return;

                // Only the file name is kept; any folder picked in the dialog is dropped, and
                // TargetPath only sets the starting folder.
                fileName = Path.GetFileName(saveFileDialog.FileName);
                if (Path.GetExtension(fileName) == "")
                    fileName = fileName + extension;

                // Zero means no limit. Example: with a limit of 12, "routine.mp3" (11 characters)
                // is accepted, while "longroutine.mp3" (15) shows the warning and reopens the
                // dialog.
                if (MaxFileNameLength == 0 || fileName.Length <= MaxFileNameLength)
                    break;

                Controls.CustomDialogBox.ShowDialog("Filename Too Long", CustomDialogButton.OK, "The file name '" + fileName + "' is too long", "(more than " + MaxFileNameLength + " characters).", "Please a different name.");
            }

            // This changes the DanceModuleDanceFile object passed in by the caller, so the new
            // name is visible to the caller once the window closes.
            DanceContentFile.FileName = fileName;
            Choice = DanceImportChoice.NewName;

            Close();
        }

        private void SkipSelected(object source)
        {
            Choice = DanceImportChoice.Skip;

            Close();
        }
    }
}
