/*
 * Runs a window that edits one category at a time. The window works on a copy of the category and
 * writes back to the original only after a successful database save. LoadCategory must run before
 * any command is used: it sets the original, the working copy, the comparator and the navigation
 * view. Every path that would lose edits goes through PromptDiscardUnsavedChanges first. This
 * covers closing the window, moving to the next or previous category and loading a new one. Saving
 * an existing category whose name changed and which dances use also re-saves each of those dances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Serilog;

namespace DanceWizard
{
    public partial class EditCategoryWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The instance passed to LoadCategory. It receives the working copy's values only after
        /// the category is saved to the database.
        /// </summary>
        private Category __OriginalCategory;
        /// <summary>
        /// Set to OriginalCategory when an existing category (Id &gt;= 0) is loaded, and null for a
        /// new one. SaveChanges uses it to choose between the edit branch and the new-category
        /// branch.
        /// </summary>
        private Category __ComparatorCategory;
        /// <summary>
        /// The working copy made by Copy() in LoadCategory; UI bindings edit this instance, not the
        /// original.
        /// </summary>
        private Category __Category;
        /// <summary>
        /// Used for Previous/Next navigation. It is null after SaveChangesAndNew, so both
        /// navigation methods do nothing then.
        /// </summary>
        private ListCollectionView __View;

        public WindowConfiguration WindowConfiguration { get; set; }

        public Settings Settings => App.Settings;

        public AppContext AppContext => App.AppContext;
        public AppSettings AppSettings => AppContext.AppSettings;
        public DanceDatabase DanceDatabase => AppContext.DanceDatabase;

        // MARK: Properties

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Used by the notifying setters and called directly wherever a computed or mutated value,
        /// such as WindowTitle or the working copy's fields, must refresh its bindings.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Computed with no backing field, so it refreshes only when Notify("WindowTitle") is
        /// raised, from LoadCategory and Category_PropertyChanged. For example, Id 5 with name
        /// "Waltz" gives "Editing Waltz", and NewCategoryId with an empty name gives "Adding New
        /// Category". Any other Id falls through to "Edit Category".
        /// </summary>
        public string WindowTitle
        {
            get
            {
                if (Category.Id >= 0)
                {
                    return "Editing " + Category.Name;
                }
                else if (Category.Id == DanceWizard.Category.NewCategoryId)
                {
                    if (Category.Name == "")
                    {
                        return "Adding New Category";
                    }
                    else
                    {
                        return "Adding Category " + Category.Name;
                    }
                }
                else return "Edit Category";
            }
        }

        /// <summary>
        /// These properties raise no change notification, so CreateCommands must fill them before
        /// DataContext is set in the constructor.
        /// </summary>
        public OperationCommand PreviousCategoryCommand { get; private set; }
        public OperationCommand NextCategoryCommand { get; private set; }
        public OperationCommand DiscardChangesCommand { get; private set; }
        public OperationCommand DiscardAndCloseCommand { get; private set; }
        public OperationCommand SaveChangesCommand { get; private set; }
        public OperationCommand SaveAndCloseCommand { get; private set; }
        public OperationCommand SaveChangesAndPreviousCommand { get; private set; }
        public OperationCommand SaveChangesAndNextCommand { get; private set; }
        public OperationCommand SaveChangesAndNewCommand { get; private set; }
        public OperationCommand CloseWindowCommand { get; private set; }

        public Category OriginalCategory
        {
            get
            {
                return __OriginalCategory;
            }

            private set
            { 
                __OriginalCategory = value;
                Notify("OriginalCategory");
            }
        }

        public Category ComparatorCategory 
        { 
            get
            {
                return __ComparatorCategory;
            }

            private set
            { 
                __ComparatorCategory = value;
                Notify("ComparatorCategory");
            }
        }

        public Category Category
        {
            get
            {
                return __Category;
            }

            private set
            {
                __Category = value;
                Notify("Category");
            }
        }

        public ListCollectionView View
        {
            get
            {
                return __View;
            }

            set
            {
                __View = value;
                Notify("View");
            }
        }

        /// <summary>
        /// Kept in Settings under the section named for this window, with the key
        /// "UpdateDancesLayout". The default string applies until a value is stored. SaveChanges
        /// uses it for the dance list in the rename confirmation dialog.
        /// </summary>
        public string UpdateDancesColumnLayout
        {
            get
            {
                return Settings.GetValue(nameof(EditCategoryWindow), "UpdateDancesLayout", "Dance Name:240,Rhythm:100,Phase:70,Choreographer:240");
            }
            set
            {
                Settings.SetValue(nameof(EditCategoryWindow), "UpdateDancesLayout", value);
            }
        }

        // MARK: Constructors:

        public EditCategoryWindow()
        {
            InitializeComponent();

            Closing += EditCategoryWindow_Closing;
            Closed += EditCategoryWindow_Closed;

            Log.Information("EditCategoryWindow: Opened");

            // Commands are built before DataContext = this below, so bindings read non-null
            // command objects the first time.
            CreateCommands();

            // Size defaults to 600 by 150; the NaN position values are passed when there is no
            // stored position. The configuration is saved in EditCategoryWindow_Closed.
            WindowConfiguration = new WindowConfiguration(nameof(EditCategoryWindow), 600, 150, double.NaN, double.NaN, WindowState.Normal);

            DataContext = this;
        }

        /// <summary>
        /// Each can-execute lambda returns true, so every command is available whatever the current
        /// state.
        /// </summary>
        private void CreateCommands()
        {
            PreviousCategoryCommand = new OperationCommand(PreviousCategory, (o) => true);
            NextCategoryCommand = new OperationCommand(NextCategory, (o) => true);
            DiscardChangesCommand = new OperationCommand(DiscardChanges, (o) => true);
            DiscardAndCloseCommand = new OperationCommand(DiscardChangesAndClose, (o) => true);
            SaveChangesCommand = new OperationCommand(SaveChanges, (o) => true);
            SaveAndCloseCommand = new OperationCommand(SaveAndClose, (o) => true);
            SaveChangesAndPreviousCommand = new OperationCommand(SaveChangesAndPrevious, (o) => true);
            SaveChangesAndNextCommand = new OperationCommand(SaveChangesAndNext, (o) => true);
            SaveChangesAndNewCommand = new OperationCommand(SaveChangesAndNew, (o) => true);
            CloseWindowCommand = new OperationCommand(CloseWindow, (o) => true);
        }

        private void EditCategoryWindow_Closed(object sender, EventArgs e)
        {
            WindowConfiguration.Save();
            Log.Information("EditCategoryWindow: Closed");
        }

        /// <summary>
        /// The close goes ahead only when the prompt returns true; that happens when there is
        /// nothing unsaved, a save succeeded, or the user discarded the changes.
        /// </summary>
        public void EditCategoryWindow_Closing(object sender, CancelEventArgs e)
        {
            if (PromptDiscardUnsavedChanges())
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns true when there is nothing to lose, meaning no category is loaded or CompareTo
        /// reports the copy equal to the original. Otherwise it asks Save / Don't Save / Cancel.
        /// The message names the new category for Id &lt; 0, or only says it is new if the name is
        /// empty.
        /// </summary>
        public bool PromptDiscardUnsavedChanges()
        {
            if (Category != null && OriginalCategory != null)
            {
                if (Category.CompareTo(OriginalCategory) != 0)
                {
                    string display = "Category " + OriginalCategory.Name + "\nhas been modified.";
                    if (Category.Id < 0)
                    {
                        if (!string.IsNullOrEmpty(Category.Name))
                        {
                            display = "New category " + Category.Name + "\nhas not been saved.";
                        }
                        else
                        {
                            display = "New category has not been saved.";
                        }
                    }

                    Utility.RaiseWindowToTop(this);

                    // Looping means a failed save shows the question again instead of closing or
                    // navigating with unsaved edits.
                    while (true)
                    {
                        Controls.CustomDialogBox question = new Controls.CustomDialogBox("Discard Changes Confirmation",  CustomDialogButton.SaveDontSaveCancel,
                            display, "Do you want to save these changes?");

                        question.ShowDialog();

                        Log.Debug("EditCategoryWindow: Discard unsaved changes choice {Choice}", question.Choice);

                        switch (question.Choice)
                        {
                            case CustomDialogChoice.Save:
                            if (SaveChanges())
                            {
                                return true;
                            }
                            break;

                            case CustomDialogChoice.DontSave:
                            // Reverts the working copy so later checks, such as the one inside
                            // LoadCategory after navigation, find no differences.
                            DiscardChanges();
                            return true;

                            // Cancel, or any other choice, leaves the edits in place and tells the
                            // caller to stop.
                            default: // .Cancel
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// If a category is already loaded and the user cancels the prompt, nothing changes. The
        /// caller passes the original; the window edits the copy made here, and a null view turns
        /// off navigation.
        /// </summary>
        public void LoadCategory(Category category, ListCollectionView view)
        {
            if (Category != null)
            {
                if (!PromptDiscardUnsavedChanges()) return;
            }

            Log.Information("EditCategoryWindow: Loaded {@Category}", category);

            OriginalCategory = category;
            Category = OriginalCategory.Copy();

            // A new category cannot be referenced by dances yet, so the rename check in
            // SaveChanges is skipped by leaving this null.
            if (Category.Id >= 0)
            {
                ComparatorCategory = OriginalCategory;
            }
            else
            {
                ComparatorCategory = null;
            }

            View = view;

            // Lets edits made through bindings on the copy update the title and bound values as
            // the user types.
            Category.PropertyChanged += Category_PropertyChanged;

            CategoryNameTextBox.Focus();

            Notify("OriginalCategory");
            Notify("ComparatorCategory");
            Notify("Category");
            Notify("WindowTitle");

            // Points context help at the adding or editing topic depending on whether this is a
            // new category.
            if(Category.Id == DanceWizard.Category.NewCategoryId)
            {
                Help.SetKeyword(this, "Categories.htm#AddingANewCategory");
            }
            else
            {
                Help.SetKeyword(this, "Categories.htm#EditingACategory");
            }
        }

        private void CategoryName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Pushes the typed text into the working copy. If Category raises PropertyChanged
                // for Name, Category_PropertyChanged then refreshes the title.
                Category.Name = textBox.Text;
            }
        }

        private void Category_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Notify("Category");
            Notify("WindowTitle");
        }

        /// <summary>
        /// The bounds check comes before the prompt, so there is no prompt on the last item. For
        /// example, with Count 5 and CurrentPosition 4, nothing happens. The prompt has already
        /// saved or reverted the copy, so the check inside LoadCategory finds no changes.
        /// </summary>
        public void NextCategory()
        {
            if (View != null)
            {
                if (View.CurrentPosition < View.Count - 1 && PromptDiscardUnsavedChanges())
                {
                    View.MoveCurrentToNext();
                    if (View.CurrentItem != null)
                    {
                        LoadCategory(View.CurrentItem as Category, View);
                    }
                }
            }
        }

        public void PreviousCategory()
        {
            if (View != null)
            {
                // Position 0 is the first item, so Previous does nothing there and shows no
                // prompt.
                if (View.CurrentPosition > 0 && PromptDiscardUnsavedChanges())
                {
                    View.MoveCurrentToPrevious();
                    if (View.CurrentItem != null)
                    {
                        LoadCategory(View.CurrentItem as Category, View);
                    }
                }
            }
        }

        /// <summary>
        /// The object-parameter overloads adapt the public methods to the OperationCommand callback
        /// signature.
        /// </summary>
        private void NextCategory(object source)
        {
            Log.Debug("EditCategoryWindow: NextCategory");
            NextCategory();
        }

        private void PreviousCategory(object source)
        {
            Log.Debug("EditCategoryWindow: PreviousCategory");
            PreviousCategory();
        }

        private void DiscardChanges(object source)
        {
            DiscardChanges();
        }

        /// <summary>
        /// Copies the original's values back into the same working copy instance rather than
        /// replacing it, so the PropertyChanged subscription and bindings stay attached.
        /// </summary>
        public void DiscardChanges()
        {
            Log.Debug("EditCategoryWindow: DiscardChanges");
            Category.Update(OriginalCategory);
            CategoryNameTextBox.Focus();
            Notify("Category");
        }

        private void DiscardChangesAndClose(object source)
        {
            DiscardChangesAndClose();
        }

        public void DiscardChangesAndClose()
        {
            Log.Debug("EditCategoryWindow: DiscardChangesAndClose");
            Category.Update(OriginalCategory);

            Notify("Category");
            Close();
        }

        /// <summary>
        /// Returns true only if the category and, after a rename, every affected dance were saved.
        /// Declining the rename dialog returns false before anything is written. For example,
        /// renaming "Foxtrot" with DanceCount 3 shows "Foxtrot is in use by 3 dances." and lists
        /// the dances whose categories contain the original.
        /// </summary>
        public bool SaveChanges()
        {
            bool isSaved;

            if (ComparatorCategory != null)
            {
                // Adding new category result in ComparatorCategory == null because can't be in use

                Utility.Assert(ComparatorCategory == OriginalCategory);

                // Category is being edited

                int count = OriginalCategory.DanceCount;

                // Stays empty unless the name changed on a category in use, so the dance save loop
                // below only runs for renames.
                var danceListOfCategoryInUse = new List<Dance>(count);

                if (count > 0 && Category.Name != OriginalCategory.Name)
                {
                    string display = OriginalCategory.Name + " is in use by " + count.ToString() + 
                        (count > 1 ? " dances." : " dance.");
                    Controls.CustomDialogBox question = new Controls.CustomDialogBox(("Category " + OriginalCategory.Name + 
                        " is in use"), CustomDialogButton.YesNo, display, "Changing the name to " + Category.Name + 
                        " will update the following dances.", "Proceed with this change?");

                    foreach (Dance dance in AppContext.DanceList)
                    {
                        if (dance.ContainsCategory(OriginalCategory))
                        {
                            danceListOfCategoryInUse.Add(dance);
                        }
                    }

                    question.SetDisplayListInfo(UpdateDancesColumnLayout, AppContext.CreateDanceColumnCollection(), 
                        danceListOfCategoryInUse, true);

                    question.ListDefaultColumnSort.Add(new Controls.CustomListViewSortDescription("Dance Name", ListSortDirection.Ascending));
                    question.ListDefaultColumnSort.Add(new Controls.CustomListViewSortDescription(nameof(Rhythm), ListSortDirection.Ascending));                    
                    question.ListDefaultColumnSort.Add(new Controls.CustomListViewSortDescription("Phase", ListSortDirection.Ascending));                    
                    question.ListDefaultColumnSort.Add(new Controls.CustomListViewSortDescription(nameof(Category), ListSortDirection.Ascending));

                    question.ShowDialog();    
                    
                    if (question.Choice != CustomDialogChoice.Yes)
                    {
                        return false;
                    }
                }

                // Update category in database before updating dances that are using it to avoid a violation of database foreign key 
                // constraint if this is a new category?

                isSaved = DanceDatabase.SaveToDatabase(Category, false);

                // The original takes the saved values, then the copy is synced back from it so the
                // two compare equal again.
                if (isSaved)
                {
                    OriginalCategory.Update(Category);
                    Category.Update(OriginalCategory);

                    // Stops at the first dance that fails to save, and that failure becomes the
                    // return value.
                    foreach (Dance dance in danceListOfCategoryInUse)
                    {
                        if (isSaved)
                        {
                            isSaved = DanceDatabase.SaveToDatabase(dance, skipWriteAccessPrompt: true);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // New category:

                isSaved = DanceDatabase.SaveToDatabase(Category, false);

                if (isSaved)
                {
                    OriginalCategory.Update(Category);
                    Category.Update(OriginalCategory);
                }
            }

            // Runs whether or not the save succeeded. From here on, the next save of a category
            // that began as new goes through the edit branch.
            ComparatorCategory = OriginalCategory;

            Notify("Category");
            Notify("OriginalCategory");
            Notify("ComparatorCategory");

            CategoryNameTextBox.Focus();

            return isSaved;
        }

        private void SaveChanges(object source)
        {
            Log.Debug("EditCategoryWindow: SaveChanges");
            SaveChanges();
        }

        private void SaveAndClose(object source)
        {
            Log.Debug("EditCategoryWindow: SaveChangesAndClose");

            // Close raises Closing, whose prompt now finds the copy equal to the original and
            // closes without asking.
            if (SaveChanges())
            {
                Close();
            }
        }

        public void SaveChangesAndNext(object source)
        {
            Log.Debug("EditCategoryWindow: SaveChangesAndNext");

            if (SaveChanges())
            {
                NextCategory();
            }
        }

        public void SaveChangesAndPrevious(object source)
        {
            Log.Debug("EditCategoryWindow: SaveChangesAndPrevious");

            if (SaveChanges())
            {
                PreviousCategory();
            }
        }

        public void SaveChangesAndNew(object source)
        {
            Log.Debug("EditCategoryWindow: SaveChangesAndNew");

            if (SaveChanges())
            {
                // Starts a blank category with no view, so Previous and Next do nothing until
                // another category is loaded with a view.
                LoadCategory(new Category(), null);
            }
        }

        private void CloseWindow(object source)
        {
            Close();
        }
    }
}
