/*
 * Shows the field differences of one dance during import and lets the user step through the dances
 * held in a shared ListCollectionView. A caller passes the dance and view to LoadDance. The next
 * and previous commands then move the view's current item and call LoadDance again. Because the
 * window is its own DataContext, the change notifications from Dance and View refresh the XAML
 * bindings. Column layout is kept in Settings, and window placement is saved when the window
 * closes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DanceWizard
{
  public partial class ImportDanceDifferencesWindow : Window, INotifyPropertyChanged
  {
    public WindowConfiguration WindowConfiguration { get; set; }

    private DanceModuleDance __Dance;
    public DanceModuleDance Dance
    {
      get { return this.__Dance; }
      set { this.__Dance = value; Notify(nameof(Dance)); }
    }

    private ListCollectionView __View;
    public ListCollectionView View
    {
      get { return this.__View; }
      set { this.__View = value; Notify(nameof(View)); }
    }

    public Settings Settings => App.Settings;
    public AppContext AppContext => App.AppContext;
    public AppSettings AppSettings => AppContext.AppSettings;

    public string DifferencesList_ColumnLayout
    {
      // The default lists header:width pairs for the four columns. The value is read from and
      // written to the ImportDanceDifferencesWindow/ColumnLayout setting.
      get { return this.Settings.GetValue<string>("ImportDanceDifferencesWindow", "ColumnLayout", "Import?:50,Field:150,Dance Being Imported:400,Existing Dance:400"); }
      set { this.Settings.SetValue<string>("ImportDanceDifferencesWindow", "ColumnLayout", value); }
    }

    public OperationCommand NextDanceCommand { get; private set; }
    public OperationCommand PreviousDanceCommand { get; private set; }
    public OperationCommand CloseCommand { get; private set; }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged only when a handler is attached, so setting Dance or View with no
    /// bindings is harmless.
    /// </summary>
    protected void Notify(string propertyName)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

	  public ImportDanceDifferencesWindow()
	  {
	    this.InitializeComponent();
    	this.Closed += ViewImportDifferencesWindow_Closed;
      this.CreateCommands();

      this.WindowConfiguration = new WindowConfiguration("ImportDanceDifferencesWindow", 1100, 690);
      // Making the window its own DataContext lets XAML bind directly to Dance, View, the commands
      // and the column layout.
      DataContext = this;

      this.SetupDifferencesListInformation();
  	}

    /// <summary>
    /// Rows are sorted by Field, ascending, by default. The Field, Dance Being Imported and
    /// Existing Dance columns bind to Key, Value1 and Value2 of each Difference.
    /// </summary>
    private void SetupDifferencesListInformation()
    {
		// Define default columns
    	DifferencesList.DefaultColumnSort.Add(new Controls.CustomListViewSortDescription("Field", ListSortDirection.Ascending));

      var columns = new System.Collections.ObjectModel.ObservableCollection<CustomListViewColumn>();
      var column = new CustomListViewColumn(true, "Import?", "Valid", (IValueConverter)null);
      column.GridViewColumn.CellTemplate = (DataTemplate)this.DifferencesList.Resources["checkedListBoxTemplate"];
      columns.Add(new CustomListViewColumn(false, "Field", "Key", (IValueConverter)null));
      columns.Add(new CustomListViewColumn(false, "Dance Being Imported", "Value1", (IValueConverter)null));
      columns.Add(new CustomListViewColumn(false, "Existing Dance", "Value2", (IValueConverter)null));
      this.AppContext.AddDanceColumnsToColumnsCollection("", columns, null);

      // Configure the data display
      this.DifferencesList.ColumnCollection = columns;
    }

    private void CreateCommands()
    {
      // All three commands are always enabled; the navigation handlers do their own bounds checks
      // instead.
      this.NextDanceCommand = new OperationCommand(this.NextDance, o => true);
      this.PreviousDanceCommand = new OperationCommand(this.PreviousDance, o => true);
      this.CloseCommand = new OperationCommand(this.Close, o => true);
    }

    private void ViewImportDifferencesWindow_Closed(object sender, System.EventArgs e)
    {
      this.WindowConfiguration.Save();
    }

    public void LoadDance(DanceModuleDance dance, ListCollectionView view)
    {
      this.Dance = dance;
      this.View = view;
    }

    #region Command Implementations

    public void NextDance(object source)
    {
      if (this.View != null)
      {
        // Example: with Count 3 and the view at position 2, the check fails, so the view never
        // moves past its last item.
        if (this.View.CurrentPosition < this.View.Count - 1)
        {
          this.View.MoveCurrentToNext();
          if (this.View.CurrentItem != null)
            this.LoadDance(this.View.CurrentItem as DanceModuleDance, this.View);
        }
      }
    }

    public void PreviousDance(object source)
    {
      if (this.View != null)
      {
        // Position 0 is the first item, so going back from it is refused rather than moving the
        // view before its start.
        if (this.View.CurrentPosition > 0)
        {
          this.View.MoveCurrentToPrevious();
          if (this.View.CurrentItem != null)
            this.LoadDance(this.View.CurrentItem as DanceModuleDance, this.View);
        }
      }
    }

    /// <summary>
    /// The call with no argument resolves to Window.Close, not back to this overload, so the
    /// command simply closes the window.
    /// </summary>
    public void Close(object source)
    {
      Close();
    }
    #endregion
  }
}
