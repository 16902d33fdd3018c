/*
 * Lists the database's rhythms and lets the user add, edit and remove them through commands bound
 * by the XAML and by a context menu rebuilt each time it opens. Adding and editing hand off to the
 * edit rhythm window through App; editing passes a view over the current selection so that window
 * can step through it. Removal checks each selected rhythm against every dance, refuses those in
 * use, and asks once to confirm the rest before deleting them. The column layouts of the list and
 * of both dialogs are stored in Settings under the "RhythmsWindow" section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DanceWizard.Controls;
using Serilog;

namespace DanceWizard
{
    // The Rhythms window allows rhythms to be added, edited, or removed.

    public partial class RhythmsWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so that bindings re-read the named property; when nothing has
        /// subscribed, nothing happens.
        /// </summary>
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
        /// These forward to the application-wide objects on every read rather than keeping their
        /// own copies.
        /// </summary>
        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        // Commands
        public OperationCommand SizeColumnToFitCommand { get; private set; }
        public OperationCommand SizeAllColumnsToFitCommand { get; private set; }
        public OperationCommand SaveColumnLayoutCommand { get; private set; }
        public OperationCommand AddRhythmCommand { get; private set; }
        public OperationCommand EditRhythmCommand { get; private set; }
        public OperationCommand RemoveRhythmCommand { get; private set; }

        // Column information

        public string RhythmList_ColumnLayout
        {
            get
            {
                // The layout is a comma-separated list of a column name and a number after a
                // colon; the default text is returned until a layout has been stored.
                return Settings.GetValue("RhythmsWindow", "ColumnLayout",
                    "Abbreviation:90,Name:150,Beats Per Measure:110,Beats Per Minute:110,Standard Name:150,Standard Beats Per Measure:160,Standard Beats Per Minute:160");
            }
            set
            {
                // Stored on every set, so the layout the user leaves is read back the next time
                // the window opens.
                Settings.SetValue("RhythmsWindow", "ColumnLayout", value);
            }
        }

        public string DeleteRhythmColumnLayout
        {
            get
            {
                // Layout of the list of rhythms shown in the remove confirmation dialog.
                return Settings.GetValue("RhythmsWindow", "DeleteColumnLayout", "Abbreviation:90,Name:150");
            }
            set
            {
                Settings.SetValue("RhythmsWindow", "DeleteColumnLayout", value);
            }
        }

        // Column layout for the list of dances using a rhythm that cannot be removed.
        public string RhythmInUseDancesColumnLayout
        {
            get
            {
                return Settings.GetValue("RhythmsWindow", "InUseDancesLayout", "Dance Name:240,Rhythm:100,Phase:70,Choreographer:240");
            }
            set
            {
                Settings.SetValue("RhythmsWindow", "InUseDancesLayout", value);
            }
        }

        #region Initialization and Cleanup

        #region Properties

        private Rhythm __SelectedRhythm;
        public Rhythm SelectedRhythm
        {
            get { return __SelectedRhythm; }
            set
            {
                // Assigning the rhythm that is already selected raises no PropertyChanged.
                if (__SelectedRhythm != value)
                {
                    __SelectedRhythm = value;
                    Notify("SelectedRhythm");
                }
            }
        }

        #endregion

        public RhythmsWindow()
        {
            InitializeComponent();

            // The handler saves the window configuration when the window closes.
            this.Closed += new System.EventHandler(RhythmsWindow_Closed);
            Log.Information("RhythmsWindow: Opened");

            this.WindowConfiguration = new WindowConfiguration("RhythmsWindow", 900, 500, double.NaN, double.NaN, WindowState.Normal);

            // Commands must exist before DataContext is set, or the XAML bindings would find them
            // null.
            CreateCommands();

            SetupRhythmListInformation();

            // Keeps the ribbon's column menu in step with the list's column menu items.
            this.RhythmList.RibbonColumnMenuItemsChanged += new EventHandler(RhythmList_RibbonColumnMenuItemsChanged);

            // The backing field is already null here, so this raises no notification.
            this.SelectedRhythm = null;

            // Last, once the properties that the XAML binds are set
            this.DataContext = this;
        }

        private void RhythmList_RibbonColumnMenuItemsChanged(object sender, EventArgs e)
        {
            RibbonColumnMenuItems.Items.Refresh();
        }

        private void CreateCommands()
        {
            SizeColumnToFitCommand = new OperationCommand(SizeColumnToFit, o => true);
            SizeAllColumnsToFitCommand = new OperationCommand(SizeAllColumnsToFit, o => true);
            SaveColumnLayoutCommand = new OperationCommand(SaveColumnLayout, o => true);
            AddRhythmCommand = new OperationCommand(AddRhythm, o => true);
            // As for categories, a rhythm can only be edited where the database keys rhythms by ID
            EditRhythmCommand = new OperationCommand(EditRhythm, o => DanceDatabase.Configuration.RhythmHasField_ID);
            // Remove can always execute; an empty selection is handled inside RemoveRhythm.
            RemoveRhythmCommand = new OperationCommand(RemoveRhythm, o => true);
        }

        private void RhythmsWindow_Closed(object sender, System.EventArgs e)
        {
            this.WindowConfiguration.Save();
            Log.Information("RhythmsWindow: Closed");
        }

        // Set up rhythm list column information
        private void SetupRhythmListInformation()
        {
            // The same AppContext factory supplies the columns of the remove confirmation list.
            RhythmList.ColumnCollection = AppContext.CreateRhythmColumnCollection();

            // Default column sort
            RhythmList.DefaultColumnSort.Add(new CustomListViewSortDescription("Name", ListSortDirection.Ascending));
        }

        #endregion

        #region Events and Command Handling

        //** UI event handlers

        private void AddRhythm(object source)
        {
            // A new, unsaved rhythm with no navigation view.
            App.ActivateEditRhythmWindow(new Rhythm(), null);
        }

        private void EditRhythm(object source)
        {
            // With nothing selected the command does nothing, even though it can execute.
            if (RhythmList.SelectedItems.Count > 0)
            {
                // Set up a view based on the rhythms in this list view before launching 
                // the Edit window so the user can navigate through the list even though
                // the main window isn't doing the navigation.
                CollectionViewSource collection = new CollectionViewSource();
                // The view wraps only the selected rhythms, and its current item is moved to the
                // selected item so the edit window starts there.
                collection.Source = RhythmList.SelectedItems;
                ListCollectionView view = collection.View as ListCollectionView;
                view.MoveCurrentTo(RhythmList.SelectedItem);

                App.ActivateEditRhythmWindow(SelectedRhythm, view);
            }
        }

        private void RemoveRhythm(object source)
        {
            if (RhythmList.SelectedItems.Count > 0)
            {
                // Build list before asking for confirmation in case a Database Update
                // that changes the selection occurs.
                List<Rhythm> rhythms = new List<Rhythm>(RhythmList.SelectedItems.Count);
                // Copies the selection into a list that the dialogs cannot change.
                foreach (Rhythm rhythm in RhythmList.SelectedItems)
                {
                    rhythms.Add(rhythm);
                }

                // A rhythm that dances use is not removed: the dances keep their rhythm.
                List<Rhythm> unusedRhythms = new List<Rhythm>(rhythms.Count);
                foreach (Rhythm rhythm in rhythms)
                {
                    List<Dance> danceList = new List<Dance>();
                    // Every dance is scanned for each selected rhythm, so the work grows with
                    // rhythms times dances.
                    foreach (Dance dance in AppContext.DanceList)
                    {
                        if (dance.ContainsRhythm(rhythm))
                        {
                            danceList.Add(dance);
                        }
                    }

                    if (danceList.Count > 0)
                    {
                        // With three dances using it, the title reads "Rhythm <name> is in use by
                        // 3 dances."; with one, "... 1 dance."
                        string title = "Rhythm " + rhythm.DisplayName + " is in use by " + danceList.Count + ((danceList.Count > 1) ? " dances." : " dance.");
                        CustomDialogBox dialog = new CustomDialogBox("Rhythm is in use", CustomDialogButton.OK, title,
                            "A rhythm can only be removed once no dance uses it.");
                        // Each refused rhythm gets its own OK dialog listing the dances that use
                        // it; the layout the user leaves is stored back afterwards.
                        dialog.SetDisplayListInfo(RhythmInUseDancesColumnLayout, AppContext.CreateDanceColumnCollection(null), danceList, true);
                        dialog.ListDefaultColumnSort.Add(new CustomListViewSortDescription("Dance Name", ListSortDirection.Ascending));
                        dialog.ListDefaultColumnSort.Add(new CustomListViewSortDescription("Phase", ListSortDirection.Ascending));
                        dialog.ShowDialog();
                        RhythmInUseDancesColumnLayout = dialog.ListColumnLayout;
                        Log.Information("RhythmsWindow: RemoveInUseRhythm refused Rhythm: {@Rhythm} DanceCount: {Count}", rhythm, danceList.Count);
                    }
                    else
                    {
                        unusedRhythms.Add(rhythm);
                    }
                }

                // When every selected rhythm is in use, no confirmation is shown and nothing is
                // deleted.
                if (unusedRhythms.Count > 0)
                {
                    // For two rhythms this gives "Remove the following rhythms?"; for one, "Remove
                    // the following rhythm?".
                    string message = "Remove the following rhythm" + (unusedRhythms.Count > 1 ? "s?" : "?");
                    CustomDialogBox dlg = new(
                                        "Remove Rhythm Confirmation",
                                        CustomDialogButton.YesNo,
                                        message);
                    dlg.SetDisplayListInfo(DeleteRhythmColumnLayout, AppContext.CreateRhythmColumnCollection(), unusedRhythms, true);
                    dlg.ShowDialog();
                    DeleteRhythmColumnLayout = dlg.ListColumnLayout;
                    Log.Information("RhythmsWindow: RemoveRhythm Rhythms: {@RhythmList} Choice: {Choice}", unusedRhythms, dlg.Choice);

                    // Only Yes deletes; No, or closing the dialog any other way, leaves the
                    // database unchanged.
                    switch (dlg.Choice)
                    {
                        case CustomDialogChoice.Yes:

                            // Remove rhythm(s)
                            for (int i = 0; i < unusedRhythms.Count; i++)
                            {
                                // Each rhythm is deleted one at a time, in the order it was
                                // selected.
                                DanceDatabase.DeleteFromDatabase(unusedRhythms[i], false);
                            }

                            break;

                        case CustomDialogChoice.No:
                            break;
                    }
                }
            }
        }

        private void SizeColumnToFit(object source)
        {
            // The three column commands pass straight through to the list control.
            RhythmList.SizeColumnToFit(null);
        }

        private void SizeAllColumnsToFit(object source)
        {
            RhythmList.SizeAllColumnsToFit(null);
        }

        private void SaveColumnLayout(object source)
        {
            RhythmList.SaveColumnLayout(null);
        }

        // Hide unused items in the Quick Access Toolbar
        public void HideQuickAccessToolbar(object sender, RoutedEventArgs e)
        {
            Utility.HideQuickAccessToolbar(sender);
        }

        #region Mouse Events

        // Double Click: Edit the selected rhythms

        private void RhythmList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double click calls EditRhythm directly, bypassing the command's CanExecute, so
            // the same ID check is repeated here.
            if (DanceDatabase.Configuration.RhythmHasField_ID)
            {
                EditRhythm(sender);
            }
        }

        // Context Menu opened: Adjust items appropriately based on the state of the window and the current selection
        private void RhythmList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Utility.VerifyUIThread();

            // The menu belongs to the element that raised the event.
            FrameworkElement owner = e.Source as FrameworkElement;
            ContextMenu contextMenu = owner.ContextMenu;
            int numberRhythmsSelected;

            numberRhythmsSelected = RhythmList.SelectedItems.Count;

            // The menu is rebuilt on every opening because its items depend on the selection. With
            // none selected only Add Rhythm appears; with two selected and an ID field, Edit
            // Rhythms, Remove Rhythms From Database and Add Rhythm.
            contextMenu.Items.Clear();

            if (numberRhythmsSelected == 1)
            {
                if (DanceDatabase.Configuration.RhythmHasField_ID)
                {
                    Utility.AddMenuItem(contextMenu, "Edit Rhythm", EditRhythmCommand);
                }
                Utility.AddMenuItem(contextMenu, "Remove Rhythm From Database", RemoveRhythmCommand);
            }
            else if (numberRhythmsSelected > 1)
            {
                if (DanceDatabase.Configuration.RhythmHasField_ID)
                {
                    Utility.AddMenuItem(contextMenu, "Edit Rhythms", EditRhythmCommand);
                }
                Utility.AddMenuItem(contextMenu, "Remove Rhythms From Database", RemoveRhythmCommand);
            }
            Utility.AddMenuItem(contextMenu, "Add Rhythm", AddRhythmCommand);
        }
        #endregion
        #endregion
    }
}
