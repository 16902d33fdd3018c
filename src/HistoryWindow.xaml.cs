/*
 * Shows dance history records in a sortable list, narrowed by a HistorySelectionFilter, and offers
 * commands to play, add to the playlist, remove or change the venue of the selected records. The
 * constructor binds the window to itself, builds the commands, sets up the list columns and the
 * filter, and subscribes to database configuration changes so that optional columns follow the
 * current configuration. The context menu is rebuilt each time it opens, based on how many records
 * are selected. Closing the window saves its configuration and detaches the ribbon-column and
 * configuration handlers. Column layouts and pane widths are kept in Settings under the
 * "HistoryWindow" section.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Serilog;

namespace DanceWizard
{
    public partial class HistoryWindow : Window, INotifyPropertyChanged
    {
        public System.Windows.Data.CollectionViewSource HistoryCollection;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so that XAML bindings on this window refresh. The null check
        /// covers the case where nothing has subscribed yet.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Public properties

        // WindowConfiguration
        // -----
        public WindowConfiguration WindowConfiguration { get; set; }

        /// <summary>
        /// These accessors read through App on every call rather than caching, so each read returns
        /// whatever App.Settings and App.AppContext hold at that moment.
        /// </summary>
        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }
        #endregion


        #region Public commands
        // Public commands

        public OperationCommand SavePaneLayoutCommand { get; private set; }
        public OperationCommand SizeColumnToFitCommand { get; private set; }
        public OperationCommand SizeAllColumnsToFitCommand { get; private set; }
        public OperationCommand SaveColumnLayoutCommand { get; private set; }
        public OperationCommand PlayDanceCommand { get; private set; }
        public OperationCommand EditHistoryRecordCommand { get; private set; }
        public OperationCommand RemoveHistoryRecordCommand { get; private set; }
        public OperationCommand AddDanceToPlaylistCommand { get; private set; }
        public OperationCommand ModifyHistoryRecordVenueCommand { get; private set; }
        public OperationCommand ResetFilterCommand { get; private set; }
        #endregion

        #region Owned Window Column Order

        /// <summary>
        /// Layouts are stored as comma-separated Name:value pairs. The history list default gives
        /// NaN as the value for every column, while the playlist default uses numbers such as 200.
        /// </summary>
        public string HistoryList_ColumnLayout
        {
            get => Settings.GetValue("HistoryWindow", "ColumnLayout", "Date:NaN,Venue:NaN,Dance Name:NaN,Rhythm:NaN,Phase:NaN,Choreographer:NaN");
            set => Settings.SetValue("HistoryWindow", "ColumnLayout", value);
        }

        public string Playlist_ColumnLayout
        {
            get => Settings.GetValue("HistoryWindow", "PlaylistColumnLayout", "Dance:200,Rhythm:80,Phase:50,Elapsed:80");
            set => Settings.SetValue("HistoryWindow", "PlaylistColumnLayout", value);
        }

        /// <summary>
        /// Read just before the removal confirmation dialog opens and written back after it closes,
        /// so column changes made in that dialog carry over to the next one.
        /// </summary>
        public string DeleteHistoryColumnLayout
        {
            get => Settings.GetValue("HistoryWindow", "DeleteColumnLayout", "Date:NaN,Venue:NaN,Dance Name:NaN");
            set => Settings.SetValue("HistoryWindow", "DeleteColumnLayout", value);
        }

        #endregion

        #region Filter Interface Properties 
        // Filter Variables
        private HistorySelectionFilter __HistorySelectionFilter;
        private History __SelectedHistory;

        /// <summary>
        /// Unlike SelectedHistory, this setter notifies on every assignment, even when the same
        /// filter is assigned again.
        /// </summary>
        public HistorySelectionFilter HistorySelectionFilter
        {

            get { return __HistorySelectionFilter; }
            set
            {
                __HistorySelectionFilter = value;
                Notify("HistorySelectionFilter");
            }
        }

        public History SelectedHistory
        {

            get { return __SelectedHistory; }
            set
            {
                // Assigning the value it already holds raises no notification, which keeps
                // selection bindings from firing redundantly.
                if (__SelectedHistory != value)
                {
                    __SelectedHistory = value;
                    Notify("SelectedHistory");
                }
            }
        }

        #endregion

        #region Constructor

        public HistoryWindow()
        {
            InitializeComponent();
            // Makes the window its own binding source, so the XAML binds directly to the
            // properties and commands declared here.
            DataContext = this;

            Closed += HistoryWindow_Closed;
            Log.Information("HistoryWindow: Opened");
            // Registers the window under the "HistoryWindow" key with a default size of 1200 by
            // 800. The Closed handler saves it.
            WindowConfiguration = new WindowConfiguration("HistoryWindow", 1200, 800);

            // Commands
            CreateCommands();

            // Setup history list information
            SetupHistoryListInformation();

            HistoryList.RibbonColumnMenuItemsChanged += HistoryList_RibbonColumnMenuItemsChanged;
            // The backing field is already null at this point, so because of the equality check in
            // the setter this assignment raises no notification.
            SelectedHistory = null;
        }

        /// <summary>
        /// The ribbon's column menu shows items supplied by the list, so its view is refreshed
        /// whenever the list reports that those items changed.
        /// </summary>
        private void HistoryList_RibbonColumnMenuItemsChanged(object sender, EventArgs e)
        {
            RibbonColumnMenuItems.Items.Refresh();
        }

        /// <summary>
        /// Every command's can-execute predicate returns true, so each handler has to guard its own
        /// preconditions, such as a missing selection.
        /// </summary>
        private void CreateCommands()
        {
            // Pane commands
            SavePaneLayoutCommand = new OperationCommand(SavePaneLayout, o => true);

            // Column commands
            SizeColumnToFitCommand = new OperationCommand(SizeColumnToFit, o => true);
            SizeAllColumnsToFitCommand = new OperationCommand(SizeAllColumnsToFit, f => true);
            SaveColumnLayoutCommand = new OperationCommand(SaveColumnLayout, f => true);

            // Dance commands
            PlayDanceCommand = new OperationCommand(PlayDance, o => true);
            EditHistoryRecordCommand = new OperationCommand(EditHistoryRecord, o => true);
            RemoveHistoryRecordCommand = new OperationCommand(RemoveHistoryRecord, o => true);
            AddDanceToPlaylistCommand = new OperationCommand(AddDanceToPlaylist, o => true);
            ModifyHistoryRecordVenueCommand = new OperationCommand(ModifyHistoryRecordVenue, o => true);

            // History Selector
            ResetFilterCommand = new OperationCommand(ResetFilter, o => true);
        }

        private void HistoryWindow_Closed(object sender, EventArgs e)
        {
            WindowConfiguration.Save();
            Log.Information("HistoryWindow: Closed");
            HistoryList.RibbonColumnMenuItemsChanged -= HistoryList_RibbonColumnMenuItemsChanged;
            // DanceDatabase is reached through App.AppContext, so without this line the
            // configuration would keep a reference to the closed window and keep updating its
            // columns.
            DanceDatabase.Configuration.PropertyChanged -= Configuration_PropertyChanged;
        }

        private void SetupHistoryListInformation()
        {
            // Setup the columns for the history list, and default sorting order
            HistoryList.ColumnCollection = AppContext.CreateHistoryColumnCollection();
            // Sorts by Date descending, so the newest records appear first until the user picks
            // another sort.
            HistoryList.DefaultColumnSort.Add(new Controls.CustomListViewSortDescription("Date", System.ComponentModel.ListSortDirection.Descending));

            // Create a filter to use to control what's in the history list
            HistorySelectionFilter = new HistorySelectionFilter();
            HistorySelectionFilter.RhythmSelectorItems = AppContext.RhythmFilterList;
            // The filter starts with the empty rhythm and empty category ids selected.
            HistorySelectionFilter.SelectRhythm(Rhythm.EmptyRhythmId);
            HistorySelectionFilter.SelectCategory(Category.EmptyCategoryId);

            // Set up the columns, and watch for the configuration change of optional columns
            DanceDatabase.Configuration.PropertyChanged += Configuration_PropertyChanged;

        }

        /// <summary>
        /// Reacts to any configuration property change without checking its name. History columns
        /// are updated with an empty prefix and dance columns with the "Dance." prefix, both in the
        /// same column collection.
        /// </summary>
        private void Configuration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AppContext.UpdateOptionalHistoryColumnsInColumnsCollection("", HistoryList.ColumnCollection);
            AppContext.UpdateOptionalDanceColumnsInColumnsCollection("Dance.", HistoryList.ColumnCollection);
        }

        #endregion

        #region Command Methods

        private void PlayDance(object source)
        {
            Log.Debug("HistoryWindow: PlayDance");

            // Acts only on SelectedHistory. With several rows selected it plays whichever record
            // that property holds.
            if (SelectedHistory != null)
            {
                App.ActivatePlayWindow(SelectedHistory.Dance);
            }
        }
        private void EditHistoryRecord(object source)
        {
            Log.Debug("HistoryWindow: EditHistoryRecord");

            if (SelectedHistory != null)
            {
            }
        }

        private void SizeColumnToFit(object source)
        {
            Log.Debug("HistoryWindow: SizeColumnToFit");
            HistoryList.SizeColumnToFit();
        }
        private void SizeAllColumnsToFit(object source)
        {
            Log.Debug("HistoryWindow: SizeAllColumnsToFit");
            HistoryList.SizeAllColumnsToFit();
        }

        private void SaveColumnLayout(object source)
        {
            Log.Debug("HistoryWindow: SaveColumnLayout");
            HistoryList.SaveColumnLayout();

        }

        /// <summary>
        /// Appends one PlaylistEntry per selected row. A dance that appears in two history rows is
        /// added twice, and an empty selection adds nothing.
        /// </summary>
        private void AddDanceToPlaylist(object source)
        {
            foreach (var item in HistoryList.SelectedItems)
            {
                var history = (History)item;
                Log.Debug("HistoryWindow: AddDanceToPlaylist Dance: {Dance}", history.Dance.DisplayName);
                AppContext.Playlist.Add(new PlaylistEntry(history.Dance));
            }

        }

        private void RemoveHistoryRecord(object source)
        {
            if (HistoryList.SelectedItems.Count > 0)
            {

                // Fill a list of histories to be deleted
                List<History> deleteList = new(HistoryList.SelectedItems.Count);
                // The selection is copied first, so the dialog and the deletion loop work on a
                // fixed list even though removing records could change the selection.
                foreach (var history in HistoryList.SelectedItems)
                {
                    deleteList.Add((History)history);
                }

                // For example, one selected record gives "Remove the following history record?"
                // and three give "Remove the following history records?".
                string message = "Remove the following history record" + (deleteList.Count > 1 ? "s?" : "?");
                var customMessageBox = new Controls.CustomDialogBox("Remove History Confirmation", CustomDialogButton.YesNo, message);
                customMessageBox.SetDisplayListInfo(DeleteHistoryColumnLayout, AppContext.CreateHistoryColumnCollection(), deleteList, true);
                customMessageBox.ShowDialog();
                // The dialog's column layout is saved whatever the user chooses, including when
                // they decline.
                DeleteHistoryColumnLayout = customMessageBox.ListColumnLayout;
                Log.Information("HistoryWindow: RemoveHistoryRecords Records: {@HistoryList} Choice: {Choice}", deleteList, customMessageBox.Choice);
                // Only Yes continues to the deletion. Every other choice returns and leaves the
                // database untouched.
                switch (customMessageBox.Choice)
                {
                    case CustomDialogChoice.Yes:
                        break;

                    default:
                        // Anything but Yes, just exit
                        return;
                }

                // Records are removed one at a time through the database in the order they were
                // copied.
                for (int i = 0; i < deleteList.Count; i++)
                {
                    AppContext.DanceDatabase.RemoveHistoryFromDatabase(deleteList[i]);
                }
            }
        }

        private void ModifyHistoryRecordVenue(object source)
        {
            // The command parameter must be a Venue. Any other value, including null, makes the
            // command do nothing.
            Venue venue = source as Venue;
            if (venue != null)
            {
                // Fill a list of histories to be changed
                List<History> changeList = new(HistoryList.SelectedItems.Count);
                foreach (var history in HistoryList.SelectedItems)
                {
                    changeList.Add((History)history);
                }
                foreach (var history in changeList)
                {
                    // Logging happens before the assignment, so OldVenue records the venue being
                    // replaced.
                    Log.Debug("HistoryWindow: ModifyHistoryRecordVenue Date: {Date} Dance: {Dance} OldVenue: {OldVenue} NewVenue: {NewVenue}",
                        history.Date, history.Dance.DisplayName, history.Venue.Name, venue.Name);
                    history.Venue = venue;
                    // Each record is written back separately after its venue changes, so the
                    // database receives one update per selected record.
                    AppContext.DanceDatabase.UpdateHistoryInDatabase(history);
                }
            }
        }

        private void ResetFilter(object source)
        {
            HistorySelectionFilter.Reset();
        }

        /// <summary>
        /// Does the same as PlayDance but also logs the full record. With nothing selected, a
        /// double-click is ignored.
        /// </summary>
        private void HistoryList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedHistory != null)
            {
                Log.Debug("HistoryWindow: DoubleClick {@History}", SelectedHistory);
                App.ActivatePlayWindow(SelectedHistory.Dance);
            }
        }

        private void SavePaneLayout(object source)
        {
            Log.Debug("HistoryWindow: SavePanelLayout CriteriaWidth: {CriteriaWidth} ShowPlaylistPane: {PlaylistPane} PlaylistPaneWidth: {PlaylistWidth}",
                CriteriaPane.ActualWidth, AppSettings.ShowPlaylistPaneOnHistoryWindow, PlaylistPane.ActualWidth);

            // Pane widths are stored through AppSettings, while the playlist-pane visibility flag
            // is written to Settings directly with no section name.
            AppSettings.HistoryCriteriaPaneWidth = CriteriaPane.ActualWidth;
            AppSettings.HistoryPlaylistPaneWidth = PlaylistPane.ActualWidth;
            Settings.SetValue("ShowPlaylistPaneOnHistoryWindow", AppSettings.ShowPlaylistPaneOnHistoryWindow);
        }

        #endregion

        #region Event Handlers
        // We hide the quick access toolbar in the window when the window is loaded as the quick access toolbar won't be
        // connected to the Ribbon until after the ribbon is tied to the window
        public void HideQuickAccessToolbar(object sender, RoutedEventArgs e)
        {
            Utility.HideQuickAccessToolbar(sender);
        }

        private void HistoryList_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Verify user is on UI thread
            Utility.VerifyUIThread();

            // The menu being opened belongs to the element that raised the event, and that
            // element's items are replaced here.
            FrameworkElement fe = e.Source as FrameworkElement;
            System.Windows.Controls.ContextMenu cm = fe.ContextMenu;

            // Clear out any old context menu items
            int selectedCount = HistoryList.SelectedItems.Count;
            // Clearing first stops items from piling up across openings. When nothing is selected,
            // the menu is left empty.
            cm.Items.Clear();
            // Play Dance is offered only for a single selection, because PlayDance acts on one
            // record.
            if (selectedCount == 1)
            {
                Utility.AddMenuItem(cm, "Play Dance", PlayDanceCommand);
                Utility.AddMenuItem(cm, "Add Dance to Playlist", AddDanceToPlaylistCommand);
                Utility.AddMenuItem(cm, "Remove History Record", RemoveHistoryRecordCommand);
                Utility.AddVenueListMenuItem(cm, "Change Venue of History Record", AppContext.VenueList, ModifyHistoryRecordVenueCommand);
            }
            else if (selectedCount > 1)
            {
                // For multiple selections the labels switch to plural forms and the same commands
                // act on every selected record.
                Utility.AddMenuItem(cm, "Add Dances to Playlist", AddDanceToPlaylistCommand);
                Utility.AddMenuItem(cm, "Remove History Records", RemoveHistoryRecordCommand);
                Utility.AddVenueListMenuItem(cm, "Change Venue of History Records", AppContext.VenueList, ModifyHistoryRecordVenueCommand);
            }
        }
        #endregion
    }
}
