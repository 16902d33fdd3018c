/*
 * Dialog that lets the user choose how an imported dance is handled: replace, import under a new
 * name, or skip. Each of the three commands sets Choice and closes the window. On close, the
 * window configuration is saved and Choice is copied into a static field shared by every instance.
 * When the next dialog renders, that field decides which button gets focus.
 */
using System.Windows;

namespace DanceWizard
  {
  public partial class ImportDanceChoicesWindow : Window
    {
    #region construction and destruction

    public ImportDanceChoicesWindow(DanceModuleDance dance, int maxNameLength)
      {
      this.InitializeComponent();
      this.WindowConfiguration = new WindowConfiguration("ImportDanceChoicesWindow", 530, 300, double.NaN, double.NaN, WindowState.Normal);
      // Binding to itself lets the XAML reach the commands and properties defined here.
      this.DataContext = this;
      this.ContentRendered += new System.EventHandler(this.ImportDanceChoicesWindow_ContentRendered);
      this.Closed += new System.EventHandler(this.ImportDanceChoicesWindow_Closed);
      this.Choice = DanceImportChoice.Skip;     // closing the window without a choice skips the dance
      this.Dance = dance;
      this.MaxNameLength = maxNameLength;

      // The can-execute delegate always returns true, so these buttons are never disabled.
      this.ReplaceCommand = new OperationCommand(this.ReplaceSelected, o => true);
      this.ChooseNewNameCommand = new OperationCommand(this.ChooseNewNameSelected, o => true);
      this.SkipCommand = new OperationCommand(this.SkipSelected, o => true);
      }
    #endregion


    #region Properties

    public WindowConfiguration WindowConfiguration { get; set; }
    int MaxNameLength;

    public AppContext AppContext => App.AppContext;
    public AppSettings AppSettings => AppContext.AppSettings;
    public DanceDatabase DanceDatabase => AppContext.DanceDatabase;

    public DanceImportChoice Choice { get; set; }

    public OperationCommand ReplaceCommand { get; private set; }
    public OperationCommand ChooseNewNameCommand { get; private set; }
    public OperationCommand SkipCommand { get; private set; }
    #endregion


    #region DanceList

    DanceModuleDance __Dance = null;
    public DanceModuleDance Dance
      {
      get { return this.__Dance; }
      set { this.__Dance = value; }
      }
    /// <summary>
    /// Static, so it carries over between dialogs in the same process. Its starting value focuses
    /// Choose New Name on the first dialog.
    /// </summary>
    static DanceImportChoice LastChoice = DanceImportChoice.NewName;
    #endregion


    #region Window Events

    private void ImportDanceChoicesWindow_ContentRendered(object sender, System.EventArgs e)
      {
      // There is no default case, so any other value leaves focus unset.
      switch (LastChoice)
        {
        case DanceImportChoice.Skip: this.SkipButton.Focus(); break;
        case DanceImportChoice.Replace: this.ReplaceButton.Focus(); break;
        case DanceImportChoice.NewName: this.ChooseNewNameButton.Focus(); break;
        }
      }
    private void ImportDanceChoicesWindow_Closed(object sender, System.EventArgs e)
      {
      this.WindowConfiguration.Save();
      // This also runs when the window is closed without a button, which records the default Skip.
      LastChoice = this.Choice;
      }

    private void ReplaceSelected(object source)
      {
      this.Choice = DanceImportChoice.Replace;
      this.Close();
      }

    private void ChooseNewNameSelected(object source)
      {
      // dance name
      PromptTextInputWindow danceNameWindow = new PromptTextInputWindow("Import Dance With Different Name", "Current name:", this.Dance.Name, "New name:", this.Dance.Name, this.DanceDatabase.Configuration.MaxLength_Dance_Name);
      bool? result = danceNameWindow.ShowDialog();
      // Only an explicit false returns early, which leaves this window open with Choice unchanged.
      // A null result carries on to the rename.
      if (result == false)
        return;

      // The caller's dance object is changed directly, so the caller sees the new name.
      this.Dance.Name = danceNameWindow.NewValue;

      this.Choice = DanceImportChoice.NewName;
      this.Close();
      }

    private void SkipSelected(object source)
      {
      this.Choice = DanceImportChoice.Skip;
      this.Close();
      }
    #endregion
    }
  }
