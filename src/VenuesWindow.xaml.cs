/*
 * Lists the database's venues in a custom list view whose columns can be resized, sorted and
 * saved. Add and edit open the shared edit window through App. Removal is confirmed in a dialog
 * that lists the chosen venues before each one is deleted. Column layouts for the main list and
 * the confirmation list are kept in Settings under the "VenuesWindow" section. The window
 * subscribes to changes in the database configuration when it is built and unsubscribes when it
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using DanceWizard.Controls;
using System.Printing;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Markup;
using Serilog;
using System.Windows.Controls.Ribbon;

namespace DanceWizard
{
    // The Venues window allows venues to be added, edited, or deleted.

    public partial class VenuesWindow : Window, INotifyPropertyChanged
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
        /// These are pass-throughs to the global App objects, read on each access.
        /// </summary>
        public Settings Settings { get { return App.Settings; } }
        public AppContext AppContext { get { return App.AppContext; } }
        public AppSettings AppSettings { get { return AppContext.AppSettings; } }
        public DanceDatabase DanceDatabase { get { return AppContext.DanceDatabase; } }

        // Commands
        public OperationCommand SizeColumnToFitCommand { get; private set; }
        public OperationCommand SizeAllColumnsToFitCommand { get; private set; }
        public OperationCommand SaveColumnLayoutCommand { get; private set; }
        public OperationCommand AddVenueCommand { get; private set; }
        public OperationCommand EditVenueCommand { get; private set; }
        public OperationCommand RemoveVenueCommand { get; private set; }

        // Column information

        public string VenueList_ColumnLayout
        {
            get
            {
                // The third argument is a default layout made of comma-separated "header:number"
                // pairs, one pair for each column.
                return Settings.GetValue("VenuesWindow", "ColumnLayout",
                    "Name:140,Hall:110,Venue Type:75,Logging:55,Head Counts ?:85,Address:130,Phone:110,Contact Name:130,Contact Phone:110,Contact Email:120,Notes:225");
            }
            set
            {
                Settings.SetValue("VenuesWindow", "ColumnLayout", value);
            }
        }

        public string DeleteVenueColumnLayout
        {
            get
            {
                // This layout belongs to the list inside the removal confirmation dialog;
                // RemoveVenue reads it before the dialog opens and stores it afterwards.
                return Settings.GetValue("VenuesWindow", "DeleteColumnLayout",
                    "Name:140,Hall:110,Venue Type:75");
            }
            set
            {
                Settings.SetValue("VenuesWindow", "DeleteColumnLayout", value);
            }
        }

        #region Initialization and Cleanup

        #region Properties

        private Venue __SelectedVenue;
        public Venue SelectedVenue
        {
            get { return __SelectedVenue; }
            set
            {
                // Notification fires only when a different reference is assigned.
                if (__SelectedVenue != value)
                {
                    __SelectedVenue = value;
                    Notify("SelectedVenue");
                }
            }
        }

        #endregion

        public VenuesWindow()
        {
            InitializeComponent();

            // The window is its own DataContext, so XAML binds straight to its commands, layouts
            // and SelectedVenue.
            this.DataContext = this;

            this.Closed += new System.EventHandler(VenuesWindow_Closed);
            Log.Information("VenuesWindow: Opened");

            this.WindowConfiguration = new WindowConfiguration("VenuesWindow", 1200, 600, double.NaN, double.NaN, WindowState.Normal);

            CreateCommands();

            // This also subscribes to Configuration.PropertyChanged, which VenuesWindow_Closed
            // removes again so the database configuration no longer calls into a closed window.
            SetupVenueListInformation();

            // The ribbon's column menu is refreshed whenever the list reports that its column menu
            // items have changed.
            this.VenueList.RibbonColumnMenuItemsChanged += new EventHandler(VenueList_RibbonColumnMenuItemsChanged);

            this.SelectedVenue = null;
        }

        private void VenueList_RibbonColumnMenuItemsChanged(object sender, EventArgs e)
        {
            RibbonColumnMenuItems.Items.Refresh();
        }

        private void CreateCommands()
        {
            SizeColumnToFitCommand = new OperationCommand(SizeColumnToFit, o => true);
            SizeAllColumnsToFitCommand = new OperationCommand(SizeAllColumnsToFit, o => true);
            SaveColumnLayoutCommand = new OperationCommand(SaveColumnLayout, o => true);
            AddVenueCommand = new OperationCommand(AddVenue, o => true);
            EditVenueCommand = new OperationCommand(EditVenue, o => true);
            RemoveVenueCommand = new OperationCommand(RemoveVenue, o => true);
        }

        private void VenuesWindow_Closed(object sender, System.EventArgs e)
        {
            this.WindowConfiguration.Save();
            // This undoes the subscription made in SetupVenueListInformation.
            DanceDatabase.Configuration.PropertyChanged -= Configuration_PropertyChanged;
            Log.Information("VenuesWindow: Closed");
        }

        // Set up venue list column information
        private void SetupVenueListInformation()
        {
            // The same column factory also supplies the columns for the removal dialog, so both
            // lists show the same kinds of columns.
            VenueList.ColumnCollection = AppContext.CreateVenueColumnCollection();

            // Default multiple column sort
            VenueList.DefaultColumnSort.Add(new CustomListViewSortDescription("Name", ListSortDirection.Ascending));

            DanceDatabase.Configuration.PropertyChanged += Configuration_PropertyChanged;
        }

        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any configuration property change rebuilds the optional venue columns in the
            // existing column collection.
            AppContext.UpdateOptionalVenueColumnsInColumnsCollection("", VenueList.ColumnCollection);
        }

        #endregion

        #region Events and Command Handling

        //** UI event handlers

        private void AddVenue(object source)
        {
            // A null view means the edit window cannot navigate away from the new venue.
            App.ActivateEditVenueWindow(new Venue() { LoggingStyle = LoggingStyle.Dance }, null);
        }

        private void EditVenue(object source)
        {
            // With nothing selected, the edit command does nothing.
            if (VenueList.SelectedItems.Count > 0)
            {
                // Set up a view based on the venues in this list view before launching 
                // the Edit window so the user can navigate through the list even though
                // the main window isn't doing the navigation.
                CollectionViewSource collection = new CollectionViewSource();
                // The view covers only the selected venues, so navigation in the edit window stays
                // within the selection. For example, with three venues selected and the focused
                // one second, the view starts at position 1, and Previous and Next reach the other
                // two.
                collection.Source = VenueList.SelectedItems;
                ListCollectionView view = collection.View as ListCollectionView;
                view.MoveCurrentTo(VenueList.SelectedItem);

                App.ActivateEditVenueWindow(SelectedVenue, view);
            }
        }

        private void RemoveVenue(object source)
        {
            if (VenueList.SelectedItems.Count > 0)
            {
                // Build list before asking for confirmation in case a Database Update
                // that changes the selection occurs.
                List<Venue> venues = new List<Venue>(VenueList.SelectedItems.Count);
                foreach (Venue venue in VenueList.SelectedItems)
                {
                    venues.Add(venue);
                }

                // One venue gives "Remove the following venue?"; two or more give "...venues?".
                string message = "Remove the following venue" + (venues.Count > 1 ? "s?" : "?");
                CustomDialogBox dlg = new(
                                    "Remove Venue Confirmation",
                                    CustomDialogButton.YesNo,
                                    message);
                dlg.SetDisplayListInfo(DeleteVenueColumnLayout, AppContext.CreateVenueColumnCollection(), venues, true);
                dlg.ShowDialog();
                // The dialog's column layout is stored whatever the choice, so resizing done in
                // the dialog persists.
                DeleteVenueColumnLayout = dlg.ListColumnLayout;

                switch(dlg.Choice)
                {
                    case CustomDialogChoice.Yes:

                        // Remove venue(s)
                        for (int i = 0; i < venues.Count; i++)
                        {
                            // Each venue is deleted with its own call, in selection order.
                            AppContext.DanceDatabase.DeleteFromDatabase(venues[i], false);
                        }

                        break;

                    // No, and any other choice, leaves the database unchanged.
                    case CustomDialogChoice.No:
                        break;
                }
            }
        }

        private void SizeColumnToFit(object source)
        {
            // These delegate to the list view with a null parameter.
            VenueList.SizeColumnToFit(null);
        }

        private void SizeAllColumnsToFit(object source)
        {
            VenueList.SizeAllColumnsToFit(null);
        }

        private void SaveColumnLayout(object source)
        {
            VenueList.SaveColumnLayout(null);
        }

        // Hide unused items in the Quick Access Toolbar
        public void HideQuickAccessToolbar(object sender, RoutedEventArgs e)
        {
            Utility.HideQuickAccessToolbar(sender);
        }

        #region Mouse Events

        // Double Click: Edit the selected venues

        private void VenueList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click runs the same path as the edit command, so it does nothing when no
            // venue is selected.
            EditVenue(sender);
        }

        // Context Menu opened: Adjust items appropriately based on the state of the window and the current selection
        private void VenueList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Utility.VerifyUIThread();

            // The menu is rebuilt on each opening. With no selection only "Add Venue" appears.
            // With one venue the labels are singular, and with more than one they are plural,
            // using the same commands.
            FrameworkElement owner = e.Source as FrameworkElement;
            ContextMenu contextMenu = owner.ContextMenu;
            int numberVenuesSelected;
            
            numberVenuesSelected = VenueList.SelectedItems.Count;

            contextMenu.Items.Clear();

            if (numberVenuesSelected == 1)
            {
                Utility.AddMenuItem(contextMenu, "Edit Venue", EditVenueCommand);
                Utility.AddMenuItem(contextMenu, "Remove Venue From Database", RemoveVenueCommand);
            }
            else if (numberVenuesSelected > 1)
            {
                Utility.AddMenuItem(contextMenu, "Edit Venues", EditVenueCommand);
                Utility.AddMenuItem(contextMenu, "Remove Venues From Database", RemoveVenueCommand);
            }
            Utility.AddMenuItem(contextMenu, "Add Venue", AddVenueCommand);
        }
        #endregion
        #endregion
    }
}
