/*
 * Lets the user choose dance modules and unpacks them one after another on a background task. Each
 * extracted dance is listed with how it compares with the database dance of the same name.
 * Recognized dances that exactly match an existing dance start unchecked, and other recognized
 * dances start checked. Importing copies each checked dance's extracted files into the dance
 * folders, asking the user about clashing names, and then saves the dance to the database.
 * ExtractionsRunning blocks importing and closing while extraction runs, and closing deletes every
 * module's extraction folder.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using DanceWizard.Controls;

namespace DanceWizard
{
    // Import dance modules (.dm3). The modules chosen are unpacked on a background task; each dance is listed
    // with how it compares with the database (a new dance, the same as an existing dance, or changes to one);
    // the dances chosen are saved into the database and their files copied into the My Dances folders.
    public partial class ImportDancesWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional invoke makes this a no-op when nothing is subscribed.
        /// </summary>
        protected void Notify(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        #endregion // INotifyPropertyChanged implementation

        #region Properties

        public WindowConfiguration WindowConfiguration { get; set; }

        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        /// <summary>
        /// These are assigned in CreateCommands, and their can-execute tests read ImportList's
        /// current selection.
        /// </summary>
        public OperationCommand ShowDifferencesCommand { get; private set; }
        public OperationCommand EditDanceCommand { get; private set; }
        public OperationCommand ImportDancesCommand { get; private set; }
        public OperationCommand ToggleProcessingEnabledCommand { get; private set; }
        public OperationCommand CloseCommand { get; private set; }

        // The modules chosen (their dances are extracted into each one's ModuleProcessingPath)
        public List<DanceModule> DanceModuleList { get; private set; }

        // The dances of the modules, as the window lists them
        public ObservableCollection<DanceModuleDance> DanceList { get; private set; }

        // What the extraction and the import did
        public StringBuilderWrapper ImportProgress { get; private set; }

        /// <summary>
        /// Counts ExtractDanceModules calls under way, so if modules are chosen again during an
        /// extraction, ExtractionInProgress stays true until every batch has finished.
        /// </summary>
        private int ExtractionsRunning;
        /// <summary>
        /// Bindings learn of a change only through the Notify calls in ExtractDanceModules.
        /// </summary>
        public bool ExtractionInProgress
        {
            get { return ExtractionsRunning > 0; }
        }

        public string ImportList_ColumnLayout
        {
            get
            {
                // The "Import?" and "Status" titles match the columns built in
                // SetupImportListInformation, and the closing confirmation dialog reuses this same
                // layout.
                return Settings.GetValue("ImportDancesWindow", "ColumnLayout", "Import?:50,"
                    + "Dance Name:200,"
                    + "Rhythm:65,"
                    + "Phase:70,"
                    + "Choreographer:300,"
                    + "Status:250");
            }
            set
            {
                Settings.SetValue("ImportDancesWindow", "ColumnLayout", value);
            }
        }

        #endregion // Properties

        #region Initialization and Cleanup

        public ImportDancesWindow()
        {
            // InitializeComponent must run first, because SetupImportListInformation and the
            // command predicates use ImportList.
            InitializeComponent();
            this.Closing += ImportDancesWindow_Closing;
            this.Closed += ImportDancesWindow_Closed;
            Log.Information("ImportDancesWindow: Opened");
            this.WindowConfiguration = new WindowConfiguration("ImportDancesWindow", 900, 690, double.NaN, double.NaN, WindowState.Normal);
            CreateCommands();
            this.DanceModuleList = new List<DanceModule>();
            this.DanceList = new ObservableCollection<DanceModuleDance>();
            this.ImportProgress = new StringBuilderWrapper();
            this.ExtractionsRunning = 0;
            SetupImportListInformation();
            // DataContext is set last, after the commands, collections and columns exist, so the
            // first binding pass finds them.
            this.DataContext = this;
        }

        private void CreateCommands()
        {
            // Showing differences is enabled only when the selected dance has a non-null
            // DifferenceList.
            ShowDifferencesCommand = new OperationCommand(ShowDifferences, o => ImportList.SelectedItem is DanceModuleDance dance && dance.DifferenceList != null);
            EditDanceCommand = new OperationCommand(EditDance, o => ImportList.SelectedItem is DanceModuleDance dance && IsImportable(dance));
            // Importing stays disabled while any extraction runs or while no dance is checked.
            ImportDancesCommand = new OperationCommand(ImportDances, o => !ExtractionInProgress && DanceList.Any(dance => dance.ProcessingEnabled));
            // Toggling and closing are always enabled.
            ToggleProcessingEnabledCommand = new OperationCommand(ToggleProcessingEnabled, o => true);
            CloseCommand = new OperationCommand(CloseWindow, o => true);
        }

        private void SetupImportListInformation()
        {
            // The default sort is by name, then rhythm, then phase, all ascending.
            ImportList.DefaultColumnSort.Add(new CustomListViewSortDescription("Dance Name", ListSortDirection.Ascending));
            ImportList.DefaultColumnSort.Add(new CustomListViewSortDescription("Rhythm", ListSortDirection.Ascending));
            ImportList.DefaultColumnSort.Add(new CustomListViewSortDescription("Phase", ListSortDirection.Ascending));
            ObservableCollection<CustomListViewColumn> columnCollection = new ObservableCollection<CustomListViewColumn>();
            // The check box column is bound to ProcessingEnabled, and its cell template comes from
            // the ImportList resource "checkedListBoxTemplate", so that resource must exist.
            CustomListViewColumn columnCheckBox = new CustomListViewColumn(true, "Import?", "ProcessingEnabled", (BindingBase)null, false);
            columnCheckBox.GridViewColumn.CellTemplate = (DataTemplate)ImportList.Resources["checkedListBoxTemplate"];
            columnCollection.Add(columnCheckBox);
            columnCollection.Add(new CustomListViewColumn(false, "Status", "Status", (IValueConverter)null, true));
            // The dance columns are appended after the Import? and Status columns.
            AppContext.AddDanceColumnsToColumnsCollection("", columnCollection, null);
            ImportList.ColumnCollection = columnCollection;
        }

        private void ImportDancesWindow_Closing(object sender, CancelEventArgs e)
        {
            // The modules are still being unpacked into the folders removed on closing
            if (ExtractionInProgress)
            {
                e.Cancel = true;
                return;
            }

            // If dances are still checked, closing needs confirmation: only a Yes answer lets the
            // window close, and any other choice keeps it open.
            List<DanceModuleDance> processingEnabledList = DanceList.Where(dance => dance.ProcessingEnabled).ToList();
            if (processingEnabledList.Count > 0)
            {
                CustomDialogBox myDialog = new CustomDialogBox("Cancel Import Confirmation", CustomDialogButton.YesNo,
                    "You have the following dance" + (processingEnabledList.Count > 1 ? "s" : "") + " selected for import",
                    "Do you want to cancel the import?");
                // The dialog lists the checked dances with this window's column layout.
                myDialog.SetDisplayListInfo(ImportList_ColumnLayout, AppContext.CreateDanceColumnCollection(null), processingEnabledList, true);
                myDialog.ShowDialog();
                Log.Debug("ImportDancesWindow: Cancel import choice {Choice}", myDialog.Choice);
                e.Cancel = (myDialog.Choice != CustomDialogChoice.Yes);
            }
        }

        private void ImportDancesWindow_Closed(object sender, EventArgs e)
        {
            // This runs only after Closing has allowed the close, so no extraction is still
            // writing into these folders. Each folder is deleted recursively, and an empty path
            // means the module has none.
            foreach (DanceModule module in DanceModuleList)
            {
                if (module.ModuleProcessingPath != "")
                {
                    try
                    {
                        Directory.Delete(module.ModuleProcessingPath, true);
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is only logged, so the remaining folders are still tried
                        // and the configuration is still saved.
                        Log.Error("ImportDancesWindow: Remove temporary directory {Directory} Exception: {@Exception}", module.ModuleProcessingPath, ex);
                    }
                }
            }
            this.WindowConfiguration.Save();
            Log.Information("ImportDancesWindow: Closed");
        }

        #endregion // Initialization and Cleanup

        #region Extraction

        //==  SelectAndExtractDanceModules  =========================================
        /// <summary>
        /// Let the user choose dance modules and unpack them on a background task; the modules are in
        /// DanceModuleList when this returns, their dances are listed as they are extracted
        /// </summary>
        //===========================================================================
        public void SelectAndExtractDanceModules()
        {
            OpenFileDialog myDialog = new OpenFileDialog();
            myDialog.Title = "Select Dance Modules to Import";
            // The dialog opens in the folder last used for modules, after Utility has checked it.
            myDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.LastDanceModulePath);
            myDialog.Filter = AppSettings.DanceModulesFormatFilter;
            myDialog.Multiselect = true;
            myDialog.CheckFileExists = true;
            // If the dialog is cancelled, nothing is added and nothing is extracted.
            if (!Utility.ShowFileDialog(myDialog))
            {
                return;
            }

            // All chosen files come from one folder, so the first file's folder is remembered for
            // next time.
            AppContext.LastDanceModulePath = Path.GetDirectoryName(myDialog.FileNames[0]);
            List<DanceModule> modules = new List<DanceModule>();
            foreach (string fileName in myDialog.FileNames)
            {
                Log.Information("ImportDancesWindow: Import module '{File}'", fileName);
                DanceModule module = new DanceModule(fileName);
                // DanceModuleList collects every module chosen during the window's life so that
                // its folder can be removed on close. The local list holds only the modules chosen
                // now, so modules from earlier choices are not extracted again.
                DanceModuleList.Add(module);
                modules.Add(module);
            }
            ExtractDanceModules(modules);
        } //=============================== SelectAndExtractDanceModules ===

        /// <summary>
        /// Runs on the UI thread between awaits and extracts the modules one at a time. Each call
        /// adds to ExtractionsRunning on entry and subtracts on exit.
        /// </summary>
        private async void ExtractDanceModules(List<DanceModule> modules)
        {
            ExtractionsRunning++;
            Notify("ExtractionInProgress");
            foreach (DanceModule module in modules)
            {
                ImportProgress.AppendLine("Extracting module: " + module.ModuleFileName);
                ImportProgress.Indent();
                // ExtractDances is given the shared progress text and DanceList, so messages and
                // dances appear while the module is still being unpacked.
                await Task.Run(() => { module.ExtractDances(ImportProgress, DanceList); });
                ImportProgress.Unindent();
                ImportProgress.AppendLine("");
                Log.Information("ImportDancesWindow: Extracted module '{Module}' Dances: {Count}", module.ModuleFileName, module.DanceList.Count);

                // After the await, control is back on the UI thread, and the module's dances are
                // compared with the database. Dances with an unrecognized format are left
                // unchecked and unwatched. Exact matches start unchecked, and everything else
                // starts checked.
                foreach (DanceModuleDance dance in module.DanceList)
                {
                    if (!HasStatus(dance, ImportExportStatus.UnrecognizedFormat))
                    {
                        FindExistingDance(dance);
                        dance.ProcessingEnabled = !HasStatus(dance, ImportExportStatus.ExactMatchExistingDance);
                        // The handler is attached after the initial lookup and check state are
                        // set, so those first assignments do not trigger it.
                        dance.PropertyChanged += Dance_PropertyChanged;
                    }
                }
            }
            // This is reached only after every module in this batch has been extracted.
            ExtractionsRunning--;
            Notify("ExtractionInProgress");

            // The Import Dances button follows the end of the extraction without waiting for the next input
            CommandManager.InvalidateRequerySuggested();
        }

        // The database dance of the same name (null: none); setting it gives the dance its differences and status
        private void FindExistingDance(DanceModuleDance dance)
        {
            // The name match is an exact, case-sensitive string comparison, and the first match
            // wins.
            dance.ExistingDance = AppContext.DanceList.FirstOrDefault(existingDance => existingDance.Name == dance.Name);
        }

        // An imported dance changed (edited before import, or given a new name): compare it again
        private void Dance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These are the properties that the lookup and the import set themselves. Ignoring
            // them stops a lookup from triggering another lookup through its own ExistingDance,
            // Status or DifferenceList changes, and stops check box clicks from triggering one.
            switch (e.PropertyName)
            {
                case "ProcessingEnabled":
                case "Status":
                case "ExistingDance":
                case "DifferenceList":
                    return;
            }
            // Any other change, such as a new Name, repeats the lookup, but only for importable
            // dances. Completed or unrecognized dances are left as they are.
            if (sender is DanceModuleDance dance && IsImportable(dance))
            {
                FindExistingDance(dance);
            }
        }

        private static bool HasStatus(DanceModuleDance dance, ImportExportStatus status)
        {
            // Statuses are compared by value, through CompareTo against a new status object, where
            // 0 means equal.
            return dance.Status.CompareTo(new DanceImportExportStatus(status)) == 0;
        }

        // Extracted, compared with the database, and not imported yet
        private static bool IsImportable(DanceModuleDance dance)
        {
            // ImportCompleted and UnrecognizedFormat are not in this set, so those dances cannot
            // be imported or edited.
            return HasStatus(dance, ImportExportStatus.NoMatchingDanceInDatabase)
                || HasStatus(dance, ImportExportStatus.MatchExistingDanceWithDifferences)
                || HasStatus(dance, ImportExportStatus.ExactMatchExistingDance);
        }

        #endregion // Extraction

        #region Import

        private void ImportDances(object source)
        {
            // The checked dances are copied into a list before ImportDance starts changing their
            // ProcessingEnabled values.
            List<DanceModuleDance> dances = DanceList.Where(dance => dance.ProcessingEnabled).ToList();
            Log.Information("ImportDancesWindow: Import {Count} dances", dances.Count);
            foreach (DanceModuleDance dance in dances)
            {
                if (IsImportable(dance))
                {
                    ImportDance(dance);
                }
                else
                {
                    // A checked dance that is not importable is simply unchecked.
                    dance.ProcessingEnabled = false;
                }
            }
            // A blank line separates this run's messages from the next run's.
            ImportProgress.AppendLine("");
        }

        //==  ImportDance  ==========================================================
        /// <summary>
        /// Save the imported dance into the database, as a new dance or replacing the dance of the same name,
        /// with its files copied into the My Dances folders
        /// </summary>
        //===========================================================================
        private void ImportDance(DanceModuleDance importDance)
        {
            // A dance of the same name: replace it, import under a new name, or skip
            Dance existingDance;
            // The lookup is repeated after each NewName choice, because the new name may clash
            // too. For example, if "Waltz" is renamed to "Waltz 2" and "Waltz 2" also exists, the
            // user is asked again. Once no dance of that name exists, the loop ends with
            // existingDance null and the dance is imported as new.
            while ((existingDance = AppContext.DanceList.FirstOrDefault(dance => dance.Name == importDance.Name)) != null)
            {
                ImportDanceChoicesWindow choicesWindow = new ImportDanceChoicesWindow(importDance, DanceDatabase.Configuration.MaxLength_Dance_Name);
                choicesWindow.ShowDialog();
                Log.Information("ImportDancesWindow: '{Dance}' exists in the database; Choice: {Choice}", importDance.DisplayName, choicesWindow.Choice);
                if (choicesWindow.Choice == DanceImportChoice.Replace)
                {
                    // Replace leaves the loop with existingDance set, so the import overwrites
                    // that dance.
                    break;
                }
                if (choicesWindow.Choice == DanceImportChoice.Skip)
                {
                    ImportProgress.AppendLine("Skipped: " + importDance.DisplayName);
                    importDance.ProcessingEnabled = false;
                    return;
                }
                // NewName: the dance has been renamed, look for that name
            }

            // The saved dance is a copy, and importDance is kept for status and progress display.
            Dance dance = importDance.Copy();
            if (existingDance != null)
            {
                // What the database keeps about the dance itself stays
                dance.Id = existingDance.Id;
                // These values come from the existing dance and not from the module, and its fixes
                // are appended to whatever list Copy produced.
                dance.DateAdded = existingDance.DateAdded;
                dance.PlaylistReferenceCount = existingDance.PlaylistReferenceCount;
                foreach (FixNeeded fixNeeded in existingDance.FixesNeededList)
                {
                    dance.FixesNeededList.Add(fixNeeded);
                }
            }
            else
            {
                // A dance with no existing match gets a new id.
                dance.Id = Dance.NewDanceId;
            }

            ImportProgress.AppendLine("Importing: " + importDance.DisplayName);
            ImportProgress.Indent();
            // The database save happens only when every file copy has succeeded.
            bool success = ImportFiles(importDance, dance);
            if (success)
            {
                // HasCueTiming is set only for a dance with a cue card, by checking for the timing
                // file that ImportFiles may just have copied.
                if (dance.CueCardFileName != "")
                {
                    dance.HasCueTiming = File.Exists(Path.Combine(dance.CueTimingDirectoryPath, dance.CueTimingFileName));
                }
                success = DanceDatabase.SaveToDatabase(dance);
            }
            ImportProgress.Unindent();

            // On failure the dance stays checked and keeps its status, so it can be imported
            // again.
            if (!success)
            {
                Log.Warning("ImportDancesWindow: Import of '{Dance}' failed", importDance.DisplayName);
                ImportProgress.AppendLine("***** Import of " + importDance.DisplayName + " failed *****");
                return;
            }

            if (existingDance != null)
            {
                // Only after a successful save is the matching dance in AppContext.DanceList
                // updated to the imported values.
                existingDance.Update(dance);
            }
            Log.Information("ImportDancesWindow: Imported {@Dance}", dance);
            importDance.ProcessingEnabled = false;
            // ImportCompleted takes the dance out of the importable set, so it cannot be imported
            // a second time.
            importDance.Status = new DanceImportExportStatus(ImportExportStatus.ImportCompleted);
        } //============================================== ImportDance ===

        //==  ImportFiles  ==========================================================
        /// <summary>
        /// Copy the files extracted from the module into the My Dances folders; a file of the same name with
        /// other contents asks ImportFileChoicesWindow (replace it, copy under a new name, or skip the file).
        /// The dance's file lists follow the files as copied. False when a copy failed.
        /// </summary>
        //===========================================================================
        private bool ImportFiles(DanceModuleDance importDance, Dance dance)
        {
            // The maximum name lengths from this configuration are passed to the rename dialog.
            DatabaseConfiguration configuration = DanceDatabase.Configuration;

            foreach (DanceModuleDanceFile file in importDance.ContentFileList)
            {
                string targetPath;
                string key;
                int maxFileNameLength;
                ObservableCollection<LocalFile> fileList;
                // The module folder decides the target folder, the label used in messages and
                // dialogs, the maximum name length, and which of the dance's file lists is
                // updated.
                switch (file.Directory)
                {
                    case DanceModuleDance.MusicFolder:
                        targetPath = AppContext.MusicDirectoryPath; key = "Music"; maxFileNameLength = configuration.MaxLength_Dance_MusicFileName; fileList = dance.MusicFileList;
                        break;
                    case DanceModuleDance.CueCardFolder:
                        targetPath = AppContext.CueCardDirectoryPath; key = "Cue Card"; maxFileNameLength = configuration.MaxLength_Dance_CueCardFileName; fileList = dance.CueCardFileList;
                        break;
                    case DanceModuleDance.CueSheetFolder:
                        targetPath = AppContext.CueSheetDirectoryPath; key = "Cue Sheet"; maxFileNameLength = configuration.MaxLength_Dance_CueSheetFileName; fileList = dance.CueSheetFileList;
                        break;
                    case DanceModuleDance.StandardizedCueSheetFolder:
                        // Standardized cue sheets share the cue sheet folder, but they have their
                        // own length limit and list.
                        targetPath = AppContext.CueSheetDirectoryPath; key = "Standardized Cue Sheet"; maxFileNameLength = configuration.MaxLength_Dance_StandardizedCueSheet; fileList = dance.StandardizedCueSheetFileList;
                        break;
                    case DanceModuleDance.VoiceCuesFolder:
                        targetPath = AppContext.VoiceCuesDirectoryPath; key = "Voice Cues"; maxFileNameLength = configuration.MaxLength_Dance_VoiceCuesFileName; fileList = dance.VoiceCuesFileList;
                        break;
                    case DanceModuleDance.VoiceIntrosFolder:
                        targetPath = AppContext.VoiceIntrosDirectoryPath; key = "Voice Intros"; maxFileNameLength = configuration.MaxLength_Dance_VoiceIntrosFile; fileList = dance.VoiceIntrosFileList;
                        break;
                    case DanceModuleDance.VideoFolder:
                        targetPath = AppContext.VideoDirectoryPath; key = "Video"; maxFileNameLength = configuration.MaxLength_Dance_VideoFile; fileList = dance.VideoFileList;
                        break;
                    case DanceModuleDance.CueTimingFolder:
                        // The cue timing file is named after the cue card (which may have been renamed above)
                        targetPath = dance.CueTimingDirectoryPath; key = "Cue Timing"; maxFileNameLength = 0; fileList = null;
                        if (dance.CueTimingFileName != "")
                        {
                            file.FileName = dance.CueTimingFileName;
                        }
                        break;
                    default:
                        Log.Warning("ImportDancesWindow: '{Dance}' file {File} in unknown folder {Folder} left out", importDance.DisplayName, file.FileName, file.Directory);
                        // A file in a folder that is not known is skipped without failing the
                        // dance.
                        continue;
                }

                // The name the file has in the module, which the dance's file list holds
                string moduleFileName = Path.GetFileName(file.FullPath);
                // file.FileName can differ from the module name once the file has been renamed.
                string targetFile = Path.Combine(targetPath, file.FileName);
                bool copy = true;
                bool skip = false;
                // If a file with the same name and identical contents already exists, it is not
                // copied, but the dance's list entry is still updated. Replace overwrites the
                // file, and Skip leaves the file and its list entry as they are. NewName changes
                // file.FileName, and the loop checks that name too. For example, if song.mp3
                // exists with other contents and the user chooses song2.mp3, which is free, the
                // file is copied as song2.mp3.
                while (File.Exists(targetFile))
                {
                    if (Utility.FilesContentsAreIdentical(file.FullPath, targetFile))
                    {
                        ImportProgress.AppendLine(key + ": " + file.FileName + " (already present)");
                        copy = false;
                        break;
                    }

                    ImportFileChoicesWindow choicesWindow = new ImportFileChoicesWindow(importDance, key, file, targetPath, maxFileNameLength);
                    choicesWindow.ShowDialog();
                    Log.Information("ImportDancesWindow: '{Dance}' {Key} file {File} exists; Choice: {Choice}", importDance.DisplayName, key, targetFile, choicesWindow.Choice);
                    if (choicesWindow.Choice == DanceImportChoice.Replace)
                    {
                        break;
                    }
                    if (choicesWindow.Choice == DanceImportChoice.Skip)
                    {
                        ImportProgress.AppendLine(key + ": " + file.FileName + " skipped");
                        skip = true;
                        break;
                    }
                    // NewName: check the new name too
                    targetFile = Path.Combine(targetPath, file.FileName);
                }
                if (skip)
                {
                    continue;
                }

                if (copy)
                {
                    try
                    {
                        // A failed copy stops the whole dance: later files are not copied and
                        // false is returned.
                        Utility.CopyFile(file.FullPath, targetFile);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("ImportDancesWindow: Copy {Source} to {Target} Exception: {@Exception}", file.FullPath, targetFile, ex);
                        ImportProgress.AppendLine(key + ": copy of " + file.FileName + " failed: " + ex.Message);
                        CustomDialogBox.ShowDialog("Import File Failed", CustomDialogButton.OK,
                            "Copy of " + key + " file " + file.FileName + " to " + targetPath + " failed.", ex.Message);
                        return false;
                    }
                    ImportProgress.AppendLine(key + ": " + file.FileName);
                }

                // The dance's entry for the file names the file as copied
                if (fileList != null)
                {
                    // Every entry whose name matches the module name, ignoring case, is pointed at
                    // the copied file. In the example above, the entry for song.mp3 becomes
                    // song2.mp3 in the music folder.
                    for (int i = 0; i < fileList.Count; i++)
                    {
                        if (String.Equals(fileList[i].FileName, moduleFileName, StringComparison.OrdinalIgnoreCase))
                        {
                            fileList[i] = new LocalFile(targetPath, file.FileName);
                        }
                    }
                }
            }
            // True means each file was copied, was already present, or was skipped by choice.
            return true;
        } //============================================== ImportFiles ===

        #endregion // Import

        #region Commands

        // A view of the selected dances, for the windows that step through them
        private ListCollectionView SelectedDancesView()
        {
            CollectionViewSource collection = new CollectionViewSource();
            // The view is built over a snapshot of the selection, with the current item set to the
            // focused dance, so the opened window starts at that dance and can step through the
            // others.
            collection.Source = new List<DanceModuleDance>(ImportList.SelectedItems.Cast<DanceModuleDance>());
            ListCollectionView view = collection.View as ListCollectionView;
            view.MoveCurrentTo(ImportList.SelectedItem);
            return view;
        }

        private void ShowDifferences(object source)
        {
            if (ImportList.SelectedItem is DanceModuleDance dance)
            {
                // This is reached only when a DanceModuleDance is selected, because the command
                // predicate also requires that.
                App.ActivateImportDanceDifferencesWindow(dance, SelectedDancesView());
            }
        }

        // Edit the dance before it is imported: EditDanceWindow saves an import dance (ImportDanceId) back into it
        private void EditDance(object source)
        {
            if (ImportList.SelectedItem is DanceModuleDance dance)
            {
                App.ActivateEditDanceWindow(dance, SelectedDancesView());
            }
        }

        private void ToggleProcessingEnabled(object source)
        {
            // Each selected dance is flipped on its own, so a mixed selection stays mixed but
            // inverted.
            foreach (DanceModuleDance dance in ImportList.SelectedItems)
            {
                dance.ProcessingEnabled = !dance.ProcessingEnabled;
            }
        }

        private void CloseWindow(object source)
        {
            // Closing still goes through the Closing handler, which may cancel it.
            Close();
        }

        #endregion // Commands

        #region XAML Events

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // scroll text box to end if additional text appended
            if (e.ExtentHeightChange != 0d && sender is ScrollViewer scrollViewer)
            {
                // Scrolling by the user does not change the extent height, so only new progress
                // text triggers the jump to the bottom.
                scrollViewer.ScrollToBottom();
            }
        }

        #endregion // XAML Events
    }
}
