using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls.Ribbon;
using System.Windows.Threading;
using System.Windows.Documents;
using DanceWizard.Controls;
using Serilog;

namespace DanceWizard
{
    // Class which supports display and mananagement of the Categories window
    public partial class CategoriesWindow : Window, INotifyPropertyChanged
    {
        // Constructor
        public CategoriesWindow()
        {
            this.InitializeComponent();
            this.DataContext = this;
            this.Closed += this.CategoriesWindow_Closed;
            Log.Information("CategoriesWindow: Opened");
            this.WindowConfiguration = new WindowConfiguration("CategoriesWindow", 450, 300, double.NaN, double.NaN, WindowState.Normal);
            this.CreateCommands();
            this.SetupCategoryListInformation();
            // The ribbon's column menu is refreshed whenever the list changes its column menu
            // items.
            this.CategoryList.RibbonColumnMenuItemsChanged += CategoryList_RibbonColumnMenuItemsChanged;
            // The field is already null, so this raises no notification.
            this.SelectedCategory = null;
        }

        // PropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(String propertyName)
        {
            // With no subscribers the event is null, so it is checked before raising.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //*********************************
        // Public Properties
        //*********************************
        // Window layout information.
        public WindowConfiguration WindowConfiguration { get; set; }

        // Dance Wizard application Settings property.
        public Settings Settings
        {
            get { return App.Settings; }
        }

        // Dance Wizard application AppContext property.
        public AppContext AppContext
        {
            get { return App.AppContext; }
        }

        // Dance Wizard application AppSettings property.
        public AppSettings AppSettings
        {
            get { return this.AppContext.AppSettings; }
        }

        // Dance Wizard Database for the selected Studio
        public DanceDatabase DanceDatabase
        {
            get { return this.AppContext.DanceDatabase; }
        }

        // Command to resize a column to fit its contents.
        public OperationCommand SizeColumnToFitCommand { get; private set; }

        // Command to resize all columns to fit their contents.
        public OperationCommand SizeAllColumnsToFitCommand { get; private set; }

        // Command to save our current column layout in the database.
        public OperationCommand SaveColumnLayoutCommand { get; private set; }

        // Command to add a category.
        public OperationCommand AddCategoryCommand { get; private set; }

        // Command to edit a category.
        public OperationCommand EditCategoryCommand { get; private set; }

        // Command to remove a category.
        public OperationCommand RemoveCategoryCommand { get; private set; }

        // Column layout for the categories list from settings.
        public String CategoryList_ColumnLayout
        {
            get
            {
                // The layout is comma-separated "Column:width" pairs. The default makes Category
                // 210 wide and Dance Count 90.
                return this.Settings.GetValue("CategoriesWindow", "ColumnLayout", "Category:210,Dance Count:90");
            }
            set
            {
                this.Settings.SetValue("CategoriesWindow", "ColumnLayout", value);
            }
        }

        // Column layout for the removed categories use and those in use list from settings.
        public String DeleteCategoryColumnLayout
        {
            get
            {
                // This uses the same "Column:width" format and is used by the confirmation dialog
                // listing unused categories.
                return this.Settings.GetValue("CategoriesWindow", "DeleteColumnLayout", "Category:210");
            }
            set
            {
                this.Settings.SetValue("CategoriesWindow", "DeleteColumnLayout", value);
            }
        }

        // The selected category.
        private Category __SelectedCategory;
        public Category SelectedCategory
        {
            get { return __SelectedCategory; }
            set
            {
                // Notify fires only on a real change, so setting the same category again raises
                // nothing.
                if (__SelectedCategory != value)
                {
                    __SelectedCategory = value;
                    Notify("SelectedCategory");
                }
            }
        }

        // Column layout for UpdateDances when a category is removed from the list from settings.
        public String UpdateDancesColumnLayout
        {
            get
            {
                // This is the layout of the dance list shown when an in-use category is about to
                // be removed.
                return this.Settings.GetValue("CategoriesWindow", "UpdateDancesLayout", "Dance Name:240,Phase:70,Choreographer:240");
            }
            set
            {
                this.Settings.SetValue("CategoriesWindow", "UpdateDancesLayout", value);
            }
        }

        private void CategoryList_RibbonColumnMenuItemsChanged(object sender, EventArgs e)
        {
            this.RibbonColumnMenuItems.Items.Refresh();
        }

        // Creates the command objects for the window.
        private void CreateCommands()
        {
            // CanExecute is always true. Edit and Remove check for a selection themselves and do
            // nothing without one.
            this.SizeColumnToFitCommand = new OperationCommand(SizeColumnToFit, o => true);
            this.SizeAllColumnsToFitCommand = new OperationCommand(SizeAllColumnsToFit, o => true);
            this.SaveColumnLayoutCommand = new OperationCommand(SaveColumnLayout, o => true);
            this.AddCategoryCommand = new OperationCommand(AddCategory, o => true);
            this.EditCategoryCommand = new OperationCommand(EditCategory, o => true);
            this.RemoveCategoryCommand = new OperationCommand(RemoveCategory, o => true);
        }

        // Called when the window is closed.
        private void CategoriesWindow_Closed(Object sender, EventArgs e)
        {
            // The window layout is saved before the handler is detached and the close is logged.
            this.WindowConfiguration.Save();
            // This unsubscribe pairs with the one in SetupCategoryListInformation. While the
            // handler stays attached, the configuration's event holds a reference to this closed
            // window.
            this.DanceDatabase.Configuration.PropertyChanged -= Configuration_PropertyChanged;
            Log.Information("CategoriesWindow: Closed");
        }

        // Sets up the category list.
        private void SetupCategoryListInformation()
        {
            this.CategoryList.ColumnCollection = this.AppContext.CreateCategoryColumnCollection();
            this.CategoryList.DefaultColumnSort.Add(new CustomListViewSortDescription("Category", ListSortDirection.Ascending));
            // This is detached in CategoriesWindow_Closed. The handler is empty, so the
            // subscription currently has no effect on the window.
            this.DanceDatabase.Configuration.PropertyChanged += Configuration_PropertyChanged;
        }

        // Called when properties of the configuration change.
        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        // Brings up the edit category window on a new category.
        private void AddCategory(object source)
        {
            // A new category has no list to step through, so no view is passed.
            App.ActivateEditCategoryWindow(new Category(), null);
        }

        // Brings up the edit category window.
        private void EditCategory(object source)
        {
            if (this.CategoryList.SelectedItems.Count > 0)
            {
                // The edit window gets a view over only the selected items, positioned on the
                // selected item, so it can step through the selection.
                CollectionViewSource collectionViewSource = new CollectionViewSource();
                collectionViewSource.Source = this.CategoryList.SelectedItems;
                ListCollectionView lcv = collectionViewSource.View as ListCollectionView;
                lcv.MoveCurrentTo(this.CategoryList.SelectedItem);
                // This passes SelectedCategory, while the view's current item is set from
                // CategoryList.SelectedItem.
                App.ActivateEditCategoryWindow(this.SelectedCategory, lcv); ;
            }
        }

        // Removes a category from the database.
        private void RemoveCategory(object source)
        {
            if (this.CategoryList.SelectedItems.Count > 0)
            {
                // Save the selected index and copy the selected items into a
                // temporary list, since the selection list changes on removal.
                int selectedIndex = this.CategoryList.SelectedIndex;
                List<Category> temp = new List<Category>(this.CategoryList.SelectedItems.Count);
                foreach (Category category in this.CategoryList.SelectedItems)
                {
                    temp.Add(category);
                }

                // Remove the categories in our temporary list from the Database.
                List<Category> noDanceList = new List<Category>(temp.Count);
                foreach (Category category in temp)
                {
                    // Verify whether the category is used by any dances.
                    int danceCount = category.DanceCount;
                    // This list is filled by scanning DanceList with ContainsCategory, so its
                    // final count can differ from DanceCount. The log and the dialog use the
                    // scanned list.
                    List<Dance> danceList = new List<Dance>(danceCount);

                    // If it is used, verify whether we can remove the category.
                    if (danceCount > 0)
                    {
                        // For example, 1 gives "in use by 1 dance." and 3 gives "in use by 3
                        // dances."
                        string title = "Category " + category.Name + " is in use by " + danceCount + ((danceCount > 1) ? " dances." : " dance.");
                        CustomDialogBox dialog = new CustomDialogBox("Category is in use", CustomDialogButton.YesNo, title, "Removing the category will update the following dances.", "Proceed with this change?");

                        // Build a list of dances which will be updated.
                        foreach (Dance dance in App.AppContext.DanceList)
                        {
                            if (dance.ContainsCategory(category))
                                danceList.Add(dance);
                        }
                        dialog.SetDisplayListInfo(this.UpdateDancesColumnLayout, this.AppContext.CreateDanceColumnCollection(null), danceList, true);
                        // Dance Name is the first sort key. Rhythm and then Phase break ties.
                        dialog.ListDefaultColumnSort.Add(new CustomListViewSortDescription("Dance Name", ListSortDirection.Ascending));
                        dialog.ListDefaultColumnSort.Add(new CustomListViewSortDescription("Rhythm", ListSortDirection.Ascending));
                        dialog.ListDefaultColumnSort.Add(new CustomListViewSortDescription("Phase", ListSortDirection.Ascending));
                        dialog.ShowDialog();
                        // One entry is logged per in-use category, recording the user's choice for
                        // it.
                        Log.Information("CategoriesWindow: RemoveInUseCategory Category: {@Category} DanceCount: {Count} Choice: {Choice}", category, danceList.Count, dialog.Choice);
                        if (dialog.Choice == CustomDialogChoice.Yes)
                        {
                            // Remove the category from each dance in the updated list.
                            Boolean saveResult = true;
                            foreach (Dance dance in danceList)
                            {
                                dance.RemoveCategory(category);
                                // The first failed save stops the loop. Dances already saved keep
                                // the change, and the category stays in the database. The failing
                                // dance has already had the category removed in memory but not
                                // saved.
                                saveResult = this.DanceDatabase.SaveToDatabase(dance, true);
                                if (!saveResult)
                                {
                                    break;
                                }
                            }

                            // If everything is OK, remove the category from the database.
                            if (saveResult)
                            {
                                // Each in-use category is removed on its own, straight after its
                                // own dialog. Unused categories are gathered instead and confirmed
                                // together in one dialog after this loop.
                                this.AppContext.DanceDatabase.RemoveCategoryFromDatabase(category, false);
                            }
                        }
                    }
                    else
                    {
                        // If the category is no used by any dances, remove it.
                        noDanceList.Add(category);
                    }
                }
                if (noDanceList.Count > 0)
                {
                    // For example, one category gives "category?" and two give "categories?".
                    string title = "Remove the following categor" + ((noDanceList.Count > 1) ? "ies?" : "y?");
                    CustomDialogBox dialog = new CustomDialogBox("Remove Category Confirmation", CustomDialogButton.YesNo, title);
                    dialog.SetDisplayListInfo(this.DeleteCategoryColumnLayout, this.AppContext.CreateCategoryColumnCollection(), noDanceList, true);
                    dialog.ShowDialog();
                    Log.Information("CategoriesWindow: RemoveCategory Categories: {@CategoryList} Choice: {Choice}", noDanceList, dialog.Choice);
                    if (dialog.Choice == CustomDialogChoice.Yes)
                    {
                        // If the user agreed, remove all the selected categories.
                        for (int i = 0; i < noDanceList.Count; i++)
                        {
                            this.AppContext.DanceDatabase.RemoveCategoryFromDatabase(noDanceList[i], false);
                        }
                    }
                }
                // Removal shifts later rows up, so the same index lands on the row that took the
                // first removed item's place.
                this.CategoryList.SelectedIndex = selectedIndex;
            }
        }

        // Resizes a column to minimize its width.
        private void SizeColumnToFit(object source)
        {
            Log.Debug("CategoriesWindow: SizeColumnToFit");
            this.CategoryList.SizeColumnToFit(null);
        }

        // Resizes all columns to minimize its width.
        private void SizeAllColumnsToFit(object source)
        {
            Log.Debug("CategoriesWindow: SizeAllColumnsToFit");
            this.CategoryList.SizeAllColumnsToFit(null);
        }

        // Saves the column layout of the category list.
        private void SaveColumnLayout(object source)
        {
            Log.Debug("CategoriesWindow: SaveColumnLayout");
            this.CategoryList.SaveColumnLayout(null);
        }

        // Called to hide the ribbons quick access toolbar.
        public void HideQuickAccessToolbar(object sender, RoutedEventArgs e)
        {
            Utility.HideQuickAccessToolbar(sender);
        }

        // Called when the category list is double clicked.
        private void CategoryList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Editing, by double click or menu, is offered only when the category configuration
            // has the ID field.
            if (this.DanceDatabase.Configuration.CategoryHasField_ID)
            {
                this.EditCategory(sender);
            }
        }

        // Called when the category list control is about to open its context menu.
        private void CategoryList_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Utility.VerifyUIThread();
            FrameworkElement element = e.Source as FrameworkElement;
            // This assumes the event source carries a ContextMenu. If it does not, contextMenu is
            // null and Clear throws.
            ContextMenu contextMenu = element.ContextMenu;
            int count = this.CategoryList.SelectedItems.Count;

            // The menu is rebuilt on every opening so its entries match the current selection
            // count. With nothing selected, only Add is offered.
            contextMenu.Items.Clear();
            if (count == 1)
            {
                if (this.DanceDatabase.Configuration.CategoryHasField_ID)
                {
                    Utility.AddMenuItem(contextMenu, "Edit Category", this.EditCategoryCommand, null, true);
                }
                Utility.AddMenuItem(contextMenu, "Remove Category From Database", this.RemoveCategoryCommand, null, true);
            }
            else if (count > 1)
            {
                if (this.DanceDatabase.Configuration.CategoryHasField_ID)
                {
                    Utility.AddMenuItem(contextMenu, "Edit Categories", this.EditCategoryCommand, null, true);
                }
                Utility.AddMenuItem(contextMenu, "Remove Categories From Database", this.RemoveCategoryCommand, null, true);
            }
            Utility.AddMenuItem(contextMenu, "Add Category", this.AddCategoryCommand, null, true);
        }
    }
}
