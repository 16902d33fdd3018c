/*
 * Dialog that shows a description and a current value and lets the user edit a new value, with a
 * length limit. It is its own data context, so its properties feed the bindings. OK and Cancel are
 * always-enabled commands that set DialogResult and close the window.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace DanceWizard
{
  public partial class PromptTextInputWindow : Window
  {
    public WindowConfiguration WindowConfiguration { get; set; }

    #region Properties

    public AppContext AppContext => App.AppContext;

    #endregion

    #region Public Bound Properties

    public string Description { get; set; }
    public string CurrentValueLabel { get; set;}
    public string CurrentValue { get; set; }

    public string NewValueLabel { get; set; }
    public string NewValue { get; set; }

    public Int32 MaxLength { get; set; }

    #endregion

    #region Commands

    public OperationCommand OKCommand { get; private set; }
    public OperationCommand CancelCommand { get; private set; }

    #endregion

    #region Constructors
    public PromptTextInputWindow(string description, string currentValueLabel, string currentValue, string newValueLabel, string newValue, Int32 maxLength)
    {
      InitializeComponent();
      // The window configuration is saved on every close, whether the window is closed by OK,
      // Cancel or the title bar.
      this.Closed += (s, e) => this.PromptTextInputWindow_Closed();
      this.WindowConfiguration = new WindowConfiguration("PromptTextInputWindow", 900, 690);
      this.DataContext = this;

      this.ContentRendered += PromptTextInputWindow_ContentRendered;

      this.Description = description;
      this.CurrentValueLabel = currentValueLabel;
      this.CurrentValue = currentValue;

      this.NewValueLabel = newValueLabel;
      this.NewValue = newValue;

      this.MaxLength = maxLength;

      this.OKCommand = new OperationCommand(this.OKAction, o => true);
      this.CancelCommand = new OperationCommand(this.CancelAction, o => true);
    }
    #endregion

    #region Operations
    //--------------------------------- Window Things -------------------------------------------------
    private void PromptTextInputWindow_Closed()
    {
      this.WindowConfiguration.Save();
    }

    private void PromptTextInputWindow_ContentRendered(object sender, EventArgs e)
    {
      // Selecting the prefilled new value means typing replaces it rather than appending to it.
      this.NewValueBox.SelectAll();
    }

    private void OKAction(object source)
    {
      // Setting DialogResult is valid only for a window shown with ShowDialog; if the window was
      // shown with Show, it throws.
      this.DialogResult = true;
      this.Close();
    }

    private void CancelAction(object source)
    {
      this.DialogResult = false;
      this.Close();
    }
    #endregion
  }
}
