/*
 * The window's commands, filter and selectors are built in the constructor and bound to its XAML
 * through a DataContext set to the window itself. Many commands open another window through App.
 * The dance commands act on the selection of DanceList, copying it first to a list, or to a
 * ListCollectionView for the windows that step through it. The category selector is rebuilt
 * whenever the category list changes, keeping the chosen category while it still exists. Closing
 * asks the playlist and every other window first, and shuts the application down only once none of
 * them refuses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DanceWizard.Controls;
using Serilog;

namespace DanceWizard
{
    // The selection window is DanceWizard's main window: the dance list, filtered by search text, rhythm, phase
    // and category, the current playlist, and the ribbon that leads to every other window. Closing it ends
    // the program.

    public partial class SelectionWindow : Window, INotifyPropertyChanged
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

        public WindowConfiguration WindowConfiguration { get; set; }

        /// <summary>
        /// These pass straight through to App on each get, so they follow the current AppContext
        /// and database.
        /// </summary>
        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        // File tab commands (Controls/MyFileRibbonTab.xaml)
        public OperationCommand CreateNewDatabaseCommand { get; private set; }
        public OperationCommand BackupDatabaseCommand { get; private set; }
        public OperationCommand RestoreDatabaseCommand { get; private set; }
        public OperationCommand CreatePortableInstallationCommand { get; private set; }
        public OperationCommand ExitCommand { get; private set; }

        // Dance commands
        public OperationCommand PlayDanceCommand { get; private set; }
        public OperationCommand AddDanceCommand { get; private set; }
        public OperationCommand EditDanceCommand { get; private set; }
        public OperationCommand RemoveDanceCommand { get; private set; }
        public OperationCommand AddDanceToPlaylistCommand { get; private set; }
        public OperationCommand ExportDancesCommand { get; private set; }
        public OperationCommand ImportDancesCommand { get; private set; }
        public OperationCommand ResetFilterCommand { get; private set; }
        public OperationCommand SizeColumnToFitCommand { get; private set; }
        public OperationCommand SizeAllColumnsToFitCommand { get; private set; }
        public OperationCommand SaveColumnLayoutCommand { get; private set; }

        // Playlist commands
        public OperationCommand EditPlaylistCommand { get; private set; }
        public OperationCommand PrintPlaylistCommand { get; private set; }
        public OperationCommand ShowBreakTimerCommand { get; private set; }
        public OperationCommand StartBreakTimerCommand { get; private set; }

        // Tools commands
        public OperationCommand HistoryCommand { get; private set; }
        public OperationCommand VenuesCommand { get; private set; }
        public OperationCommand RhythmsCommand { get; private set; }
        public OperationCommand CategoriesCommand { get; private set; }
        public OperationCommand SettingsCommand { get; private set; }

        // Help commands
        public OperationCommand LicenseAgreementCommand { get; private set; }
        public OperationCommand ReleaseNotesCommand { get; private set; }
        public OperationCommand LicensedFeaturesCommand { get; private set; }
        public OperationCommand ReportBugCommand { get; private set; }
        public OperationCommand BugReportsCommand { get; private set; }

        // Column information

        public string DanceList_ColumnLayout
        {
            // Each layout is a comma-separated list of column name and width, such as
            // "Rhythm:100", kept in the settings under the SelectionWindow section, with the
            // string here passed to GetValue as its default.
            get { return Settings.GetValue("SelectionWindow", "ColumnLayout", "Dance Name:250,Rhythm:100,Phase:60,Choreographer:180"); }
            set { Settings.SetValue("SelectionWindow", "ColumnLayout", value); }
        }

        public string Playlist_ColumnLayout
        {
            // The playlist columns, kept under their own key.
            get { return Settings.GetValue("SelectionWindow", "PlaylistColumnLayout", "Dance:200,Rhythm:80,Phase:50,Elapsed:80"); }
            set { Settings.SetValue("SelectionWindow", "PlaylistColumnLayout", value); }
        }

        public string DeleteDanceColumnLayout
        {
            // Layout of the dance list shown in the remove confirmation dialog of RemoveDance.
            get { return Settings.GetValue("SelectionWindow", "DeleteColumnLayout", "Dance Name:250,Rhythm:100,Phase:60,Choreographer:180"); }
            set { Settings.SetValue("SelectionWindow", "DeleteColumnLayout", value); }
        }

        #region Filter Interface Properties

        private DanceSelectionFilter __DanceSelectionFilter;
        /// <summary>
        /// Replacing the filter object raises a change notification, so the bound filter controls
        /// follow the new one.
        /// </summary>
        public DanceSelectionFilter DanceSelectionFilter
        {
            get { return __DanceSelectionFilter; }
            set
            {
                __DanceSelectionFilter = value;
                Notify("DanceSelectionFilter");
            }
        }

        // The phases to filter by: any phase, then the phase names of Dance.PhaseNumericToName
        public List<KeyValuePair<int, string>> PhaseSelectorItems { get; private set; }

        // The categories to filter by: EmptyCategory (any category), then the categories
        public ObservableCollection<Category> CategorySelectorItems { get; private set; }

        private Dance __SelectedDance;
        public Dance SelectedDance
        {
            get { return __SelectedDance; }
            set
            {
                // Notifies only on a real change, so setting the same dance twice raises nothing.
                if (__SelectedDance != value)
                {
                    __SelectedDance = value;
                    Notify("SelectedDance");
                }
            }
        }

        #endregion

        #region Initialization and Cleanup

        public SelectionWindow()
        {
            InitializeComponent();

            this.Closing += SelectionWindow_Closing;
            this.Closed += SelectionWindow_Closed;
            Log.Information("SelectionWindow: Opened");

            this.WindowConfiguration = new WindowConfiguration("SelectionWindow", 1300, 800, double.NaN, double.NaN, WindowState.Normal);

            CreateCommands();

            // Also builds the filter and the selectors, and subscribes to category and
            // configuration changes that SelectionWindow_Closed unsubscribes.
            SetupDanceListInformation();

            // The ribbon's column menu is refreshed whenever DanceList reports that its column
            // menu items changed; the handler is removed on close.
            this.DanceList.RibbonColumnMenuItemsChanged += DanceList_RibbonColumnMenuItemsChanged;

            // No dance is selected at start, so PlayDance does nothing until the list selects one.
            this.SelectedDance = null;

            // Bound once the commands and the filter exist
            this.DataContext = this;
        }

        private void DanceList_RibbonColumnMenuItemsChanged(object sender, EventArgs e)
        {
            RibbonColumnMenuItems.Items.Refresh();
        }

        private void CreateCommands()
        {
            // File tab
            CreateNewDatabaseCommand = new OperationCommand(o => App.ActivateCreateNewDatabaseWindow(), o => true);
            BackupDatabaseCommand = new OperationCommand(o => App.ActivateBackupDatabaseWindow(), o => true);
            RestoreDatabaseCommand = new OperationCommand(o => App.ActivateRestoreDatabaseWindow(), o => true);
            // Enabled only while the PortableDanceWizard licensed feature is enabled, checked each
            // time the command state is queried.
            CreatePortableInstallationCommand = new OperationCommand(o => App.ActivatePortableInstallationWindow(),
                                                                      o => AppContext.IsFeatureEnabled(LicensedFeature.PortableDanceWizard));
            // Exit only closes this window; SelectionWindow_Closing may still cancel it, and
            // SelectionWindow_Closed ends the program.
            ExitCommand = new OperationCommand(o => Close(), o => true);

            // Dances
            PlayDanceCommand = new OperationCommand(PlayDance, o => true);
            AddDanceCommand = new OperationCommand(AddDance, o => true);
            EditDanceCommand = new OperationCommand(EditDance, o => true);
            RemoveDanceCommand = new OperationCommand(RemoveDance, o => true);
            AddDanceToPlaylistCommand = new OperationCommand(AddDanceToPlaylist, o => true);
            ExportDancesCommand = new OperationCommand(ExportDances, o => true);
            ImportDancesCommand = new OperationCommand(o => App.ActivateImportDancesWindow(), o => true);
            ResetFilterCommand = new OperationCommand(ResetFilter, o => true);
            SizeColumnToFitCommand = new OperationCommand(SizeColumnToFit, o => true);
            SizeAllColumnsToFitCommand = new OperationCommand(SizeAllColumnsToFit, o => true);
            SaveColumnLayoutCommand = new OperationCommand(SaveColumnLayout, o => true);

            // Playlist
            EditPlaylistCommand = new OperationCommand(o => App.ActivateEditPlaylistWindow(), o => true);
            // The print window gets the current View of the playlist's view source, as it is shown
            // on screen.
            PrintPlaylistCommand = new OperationCommand(o => App.ActivatePrintPlaylistWindow(PlaylistView.PlaylistViewSource.View), o => true);
            ShowBreakTimerCommand = new OperationCommand(o => App.ActivateBreakTimerWindow(false), o => true);
            // Disabled while a break timer window exists and its timer is running; with no timer
            // window it is always enabled.
            StartBreakTimerCommand = new OperationCommand(o => App.ActivateBreakTimerWindow(true),
                                                          o => App.BreakTimerWindow == null || !App.BreakTimerWindow.BreakTimerIsRunning);

            // Tools
            HistoryCommand = new OperationCommand(o => App.ActivateHistoryWindow(), o => true);
            VenuesCommand = new OperationCommand(o => App.ActivateVenuesWindow(), o => true);
            RhythmsCommand = new OperationCommand(o => App.ActivateRhythmsWindow(), o => true);
            CategoriesCommand = new OperationCommand(o => App.ActivateCategoriesWindow(), o => true);
            SettingsCommand = new OperationCommand(o => App.ActivateSettingsWindow(), o => true);

            // Help
            LicenseAgreementCommand = new OperationCommand(o => App.ActivateLicenseAgreementWindow(), o => true);
            ReleaseNotesCommand = new OperationCommand(o => App.ActivateReleaseNotesWindow(), o => true);
            LicensedFeaturesCommand = new OperationCommand(o => App.ActivateLicensedFeaturesWindow(), o => true);
            ReportBugCommand = new OperationCommand(o => App.ActivateReportBugWindow(), o => true);
            BugReportsCommand = new OperationCommand(o => App.ActivateBugReportsWindow(), o => true);
        }

        // Set up the dance list columns, its default sort and the filter
        private void SetupDanceListInformation()
        {
            // The columns come from AppContext, the same factory RemoveDance uses for its
            // confirmation dialog.
            DanceList.ColumnCollection = AppContext.CreateDanceColumnCollection();
            DanceList.DefaultColumnSort.Add(new CustomListViewSortDescription("Dance Name", ListSortDirection.Ascending));

            PhaseSelectorItems = new List<KeyValuePair<int, string>>();
            // The first entry uses DanceSelectionFilter.AnyPhase as its key and reads "All". Phase
            // 0 is labelled "None" instead of its table name, and each other phase number keys its
            // name in Dance.PhaseNumericToName.
            PhaseSelectorItems.Add(new KeyValuePair<int, string>(DanceSelectionFilter.AnyPhase, "All"));
            for (int phase = 0; phase < Dance.PhaseNumericToName.Length; phase++)
            {
                PhaseSelectorItems.Add(new KeyValuePair<int, string>(phase, phase == 0 ? "None" : Dance.PhaseNumericToName[phase]));
            }

            // Created empty here and filled by UpdateCategorySelectorItems only after the filter
            // exists, since filling it reads and sets the filter's selected category.
            CategorySelectorItems = new ObservableCollection<Category>();

            DanceSelectionFilter = new DanceSelectionFilter();
            // The rhythm choices come from AppContext.RhythmFilterList.
            DanceSelectionFilter.RhythmSelectorItems = AppContext.RhythmFilterList;
            DanceSelectionFilter.Reset();

            UpdateCategorySelectorItems();
            // Any change to the category list rebuilds the selector; the handler is removed in
            // SelectionWindow_Closed.
            AppContext.CategoryList.CollectionChanged += CategoryList_CollectionChanged;

            // A change to the database configuration updates the optional dance columns of the
            // list.
            DanceDatabase.Configuration.PropertyChanged += Configuration_PropertyChanged;
        }

        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AppContext.UpdateOptionalDanceColumnsInColumnsCollection("", DanceList.ColumnCollection);
        }

        private void CategoryList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCategorySelectorItems();
        }

        private void UpdateCategorySelectorItems()
        {
            // The current choice is kept aside before the selector is emptied, so that it can be
            // restored after the rebuild.
            Category selectedCategory = DanceSelectionFilter.SelectedCategory;

            CategorySelectorItems.Clear();
            CategorySelectorItems.Add(AppContext.EmptyCategory);
            foreach (Category category in AppContext.CategoryList)
            {
                CategorySelectorItems.Add(category);
            }

            // If the category was removed, or none was chosen, the filter falls back to
            // EmptyCategory; deleting the selected category, for example, resets the filter to any
            // category.
            DanceSelectionFilter.SelectedCategory = CategorySelectorItems.Contains(selectedCategory) ? selectedCategory : AppContext.EmptyCategory;
        }

        // Unsaved playlist changes are saved or discarded before the program ends
        private void SelectionWindow_Closing(object sender, CancelEventArgs e)
        {
            // A false result cancels the close, and the program stays open with the playlist as it
            // was.
            if (!PlaylistView.DiscardUnsavedChanges())
            {
                e.Cancel = true;
                return;
            }

            // The other windows are closed first, while they can still ask to save their changes (and refuse)
            foreach (Window window in Application.Current.Windows.OfType<Window>().Where(window => window != this).ToList())
            {
                // The windows are copied to a list first, because each Close removes a window from
                // Application.Current.Windows, which would otherwise be enumerated while it
                // changes.
                window.Close();
            }
            // A window that refused to close is still visible, so the program close is cancelled;
            // windows already closed stay closed.
            if (Application.Current.Windows.OfType<Window>().Any(window => window != this && window.IsVisible))
            {
                e.Cancel = true;
            }
        }

        private void SelectionWindow_Closed(object sender, EventArgs e)
        {
            this.WindowConfiguration.Save();
            // The handlers added during setup are removed, so the category list and database
            // configuration keep no reference to the closed window.
            AppContext.CategoryList.CollectionChanged -= CategoryList_CollectionChanged;
            DanceDatabase.Configuration.PropertyChanged -= Configuration_PropertyChanged;
            DanceList.RibbonColumnMenuItemsChanged -= DanceList_RibbonColumnMenuItemsChanged;
            Log.Information("SelectionWindow: Closed");

            // The application is ended explicitly once this window has closed.
            Application.Current.Shutdown();
        }

        #endregion

        #region Events and Command Handling

        // A view of the selected dances, positioned on the selected dance, for the windows that step through them
        private ListCollectionView SelectedDancesView()
        {
            // The selection is copied so that later selection changes in DanceList do not alter
            // the view handed on.
            List<Dance> dances = new List<Dance>(DanceList.SelectedItems.Count);
            foreach (Dance dance in DanceList.SelectedItems)
            {
                dances.Add(dance);
            }

            CollectionViewSource collection = new CollectionViewSource();
            collection.Source = dances;
            // A CollectionViewSource over a List gives a ListCollectionView, so the cast yields
            // the view.
            ListCollectionView view = collection.View as ListCollectionView;
            // The current item is DanceList.SelectedItem, so the receiving window starts at that
            // dance rather than at the first in the list.
            view.MoveCurrentTo(DanceList.SelectedItem);
            return view;
        }

        private void PlayDance(object source)
        {
            // Nothing happens when no dance is selected, for example after a double click on an
            // empty list.
            if (SelectedDance != null)
            {
                Log.Debug("SelectionWindow: PlayDance Dance: {Dance}", SelectedDance.DisplayName);
                App.ActivatePlayWindow(SelectedDance);
            }
        }

        private void AddDance(object source)
        {
            Log.Debug("SelectionWindow: AddDance");
            // A new, empty Dance goes to the edit window; it is not added to the database here.
            App.ActivateEditDanceWindow(new Dance());
        }

        private void EditDance(object source)
        {
            if (DanceList.SelectedItems.Count > 0)
            {
                // Passes SelectedDance as the dance to show first, along with the view of the
                // whole selection.
                App.ActivateEditDanceWindow(SelectedDance, SelectedDancesView());
            }
        }

        private void RemoveDance(object source)
        {
            if (DanceList.SelectedItems.Count > 0)
            {
                // Build the list before asking for confirmation in case the selection changes
                List<Dance> dances = new List<Dance>(DanceList.SelectedItems.Count);
                foreach (Dance dance in DanceList.SelectedItems)
                {
                    dances.Add(dance);
                }

                // Plural wording is used for two or more; one dance reads "Remove the following
                // dance from the database?".
                string message = "Remove the following dance" + (dances.Count > 1 ? "s from the database?" : " from the database?");
                CustomDialogBox dialog = new CustomDialogBox("Remove Dance Confirmation", CustomDialogButton.YesNo, message);
                dialog.SetDisplayListInfo(DeleteDanceColumnLayout, AppContext.CreateDanceColumnCollection(), dances, true);
                dialog.ShowDialog();
                // The log records the count and the choice, not the dances themselves.
                Log.Information("SelectionWindow: RemoveDances Dances: {Count} Choice: {Choice}", dances.Count, dialog.Choice);

                if (dialog.Choice != CustomDialogChoice.Yes)
                {
                    return;
                }

                // Each dance is deleted on its own; a failed delete skips that dance and the loop
                // goes on with the rest.
                for (int i = 0; i < dances.Count; i++)
                {
                    // Playlist entries are removed only for a dance whose delete succeeded, and
                    // all its entries go, however many times it was added.
                    if (DanceDatabase.DeleteFromDatabase(dances[i]))
                    {
                        // A removed dance can no longer be played from the playlist
                        foreach (PlaylistEntry entry in AppContext.Playlist.Where(entry => entry.Dance == dances[i]).ToList())
                        {
                            // Matching entries are collected with ToList first, since removing
                            // from the playlist while enumerating the Where query over it would
                            // break the enumeration.
                            AppContext.Playlist.Remove(entry);
                        }
                    }
                }
            }
        }

        private void AddDanceToPlaylist(object source)
        {
            // Each selected dance becomes a new entry, so a dance already in the playlist is added
            // again; with nothing selected, nothing is added.
            foreach (Dance dance in DanceList.SelectedItems)
            {
                Log.Debug("SelectionWindow: AddDanceToPlaylist Dance: {Dance}", dance.DisplayName);
                AppContext.Playlist.Add(new PlaylistEntry(dance));
            }
        }

        private void ExportDances(object source)
        {
            // Export needs at least one selected dance.
            if (DanceList.SelectedItems.Count > 0)
            {
                App.ActivateExportDancesWindow(SelectedDancesView());
            }
        }

        private void ResetFilter(object source)
        {
            // Calls the same Reset used when the filter was created.
            DanceSelectionFilter.Reset();
        }

        private void SizeColumnToFit(object source)
        {
            // null is passed as the command parameter that the list methods take.
            DanceList.SizeColumnToFit(null);
        }

        private void SizeAllColumnsToFit(object source)
        {
            DanceList.SizeAllColumnsToFit(null);
        }

        private void SaveColumnLayout(object source)
        {
            DanceList.SaveColumnLayout(null);
        }

        // Hide unused items in the Quick Access Toolbar
        public void HideQuickAccessToolbar(object sender, RoutedEventArgs e)
        {
            Utility.HideQuickAccessToolbar(sender);
        }

        #region Mouse Events

        // Double Click: play the selected dance
        private void DanceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double click plays SelectedDance, not necessarily the row under the pointer, and
            // does nothing when no dance is selected.
            PlayDance(sender);
        }

        // Context Menu opened: the items that suit the current selection
        private void DanceList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Utility.VerifyUIThread();

            // The menu belongs to the element that raised the event and is rebuilt on every
            // opening to fit the current selection count.
            FrameworkElement owner = e.Source as FrameworkElement;
            ContextMenu contextMenu = owner.ContextMenu;
            int numberDancesSelected = DanceList.SelectedItems.Count;

            // Cleared first so that items from the previous opening do not pile up.
            contextMenu.Items.Clear();

            // A single dance gets Play, which a multiple selection lacks, and a plain Export item.
            if (numberDancesSelected == 1)
            {
                Utility.AddMenuItem(contextMenu, "Play Dance", PlayDanceCommand);
                Utility.AddMenuItem(contextMenu, "Add Dance to Playlist", AddDanceToPlaylistCommand);
                Utility.AddMenuItem(contextMenu, "Edit Dance Information", EditDanceCommand);
                Utility.AddMenuItem(contextMenu, "Export Dance Module", ExportDancesCommand);
                Utility.AddMenuSeparator(contextMenu);
                Utility.AddMenuItem(contextMenu, "Remove Dance From Database", RemoveDanceCommand);
            }
            else if (numberDancesSelected > 1)
            {
                Utility.AddMenuItem(contextMenu, "Add Dances to Playlist", AddDanceToPlaylistCommand);
                Utility.AddMenuItem(contextMenu, "Edit Dance Information", EditDanceCommand);
                // Exporting several modules is a licensed menu item whose state comes from the
                // AdvancedModuleImportAndExportFeature.
                Utility.AddLicensedMenuItem(AppContext.GetFeatureState(LicensedFeature.AdvancedModuleImportAndExportFeature),
                                            contextMenu, "Export Multiple Dance Modules", ExportDancesCommand);
                Utility.AddMenuSeparator(contextMenu);
                Utility.AddMenuItem(contextMenu, "Remove Dances From Database", RemoveDanceCommand);
            }
            else
            {
                // With no dance selected, only Add Dance is offered.
                Utility.AddMenuItem(contextMenu, "Add Dance", AddDanceCommand);
            }
        }
        #endregion
        #endregion
    }
}
