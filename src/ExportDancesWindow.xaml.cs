using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DanceWizard.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace DanceWizard
  {
  /// <summary>Interaction logic for ExportDancesWindow.xaml</summary>
  public partial class ExportDancesWindow : Window, INotifyPropertyChanged
    {
    #region fields

    private List<DanceModule> DanceModuleList;

    #endregion


    #region construction and destruction

    public ExportDancesWindow()
      {
      InitializeComponent();
      this.Closed += new EventHandler(this.ExportDancesWindow_Closed);
      this.Closing += new CancelEventHandler(this.ExportDancesWindow_Closing);
      Log.Information("ExportDancesWindow: Opened");
      this.CreateCommands();
      this.WindowConfiguration = new WindowConfiguration("ExportDancesWindow", 900, 690, double.NaN, double.NaN, WindowState.Normal);
      this.DanceListPartHeight = this.Settings.GetValue("ExportDancesWindow", "DanceListHeight", 345d);
      this.DataContext = this;
      this.SetupExportListInformation();
      this.DanceList = new ObservableCollection<DanceModuleDance>();
      this.DanceModuleList = new List<DanceModule>();
      this.DanceList = new ObservableCollection<DanceModuleDance>();
      this.CurrentDanceModule = null;
      this.SelectedDance = null;
      this.ExportInProgress = false;
      this.PackagingProgress = new StringBuilderWrapper();
      this.OverwriteModulesWithoutPrompting = this.AppSettings.OverwriteModulesWithoutPrompting;
      this.ExportVideoFiles = this.AppSettings.ExportVideoFiles;
      this.ProcessingEnabledDanceCount = 0;
      }
    #endregion


    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected void Notify(string propertyName)
      {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

    #endregion


    #region Properties

    public WindowConfiguration WindowConfiguration { get; set; }

    // convenience properties
    public Settings Settings => App.Settings;
    public AppContext AppContext => App.AppContext;
    public AppSettings AppSettings => AppContext.AppSettings;
    public DanceDatabase DanceDatabase => AppContext.DanceDatabase;

    public OperationCommand CloseCommand { get; private set; }
    public OperationCommand ExportIndividualModulesCommand { get; private set; }
    public OperationCommand ExportGroupModuleCommand { get; private set; }
    public OperationCommand ToggleProcessingEnabledCommand { get; private set; }
    public void AddDances(ListCollectionView view)
      {
      foreach (Dance dance in view)
        this.AddDance(dance);
      }
    /// <summary>
    /// Without the advanced licensed feature, only the first dance is accepted, and later calls
    /// return silently.
    /// </summary>
    public void AddDance(Dance dance)
      {
      if (DanceList.Count > 0 && !this.AppContext.IsFeatureEnabled(LicensedFeature.AdvancedModuleImportAndExportFeature))
        return;

      Log.Information("ExportDancesWindow: AddDance '{Dance}'", dance.DisplayName);
      DanceModuleDance dmd = new DanceModuleDance(dance, "", "");
      this.DanceList.Add(dmd);
      // The handler is attached before ProcessingEnabled is set, so that change reaches
      // Dance_PropertyChanged and is counted.
      dmd.PropertyChanged += new PropertyChangedEventHandler(this.Dance_PropertyChanged);
      dmd.Status = new DanceImportExportStatus(ImportExportStatus.ReadyForExport);
      dmd.ProcessingEnabled = true;
      }

    private void SetupExportListInformation()
      {
      // setup export list
      ExportList.DefaultColumnSort.Add(new CustomListViewSortDescription("Dance Name", ListSortDirection.Ascending));
      ExportList.DefaultColumnSort.Add(new CustomListViewSortDescription("Rhythm", ListSortDirection.Ascending));
      ExportList.DefaultColumnSort.Add(new CustomListViewSortDescription("Phase", ListSortDirection.Ascending));
      ObservableCollection<CustomListViewColumn> columnCollection = new ObservableCollection<CustomListViewColumn>();
      CustomListViewColumn columnCheckBox = new CustomListViewColumn(true, "Export?", "ProcessingEnabled", (BindingBase)null, false);
      columnCheckBox.GridViewColumn.CellTemplate = (DataTemplate)ExportList.Resources["checkedListBoxTemplate"];
      columnCollection.Add(columnCheckBox);
      columnCollection.Add(new CustomListViewColumn(false, "Status", "Status", (IValueConverter)null, true));
      AppContext.AddDanceColumnsToColumnsCollection("", columnCollection, null);
      ExportList.ColumnCollection = columnCollection;
      }
    private void CreateCommands()
      {
      this.CloseCommand = new OperationCommand(this.CloseWindow, o => true);
      this.ExportIndividualModulesCommand = new OperationCommand(this.ExportIndividualModules, o => true);
      this.ExportGroupModuleCommand = new OperationCommand(this.ExportGroupModule, o => true);
      this.ToggleProcessingEnabledCommand = new OperationCommand(this.ToggleProcessingEnabled, o => true);
      }

    /// <summary>
    /// DiscardChanges runs again here, so processing folders are removed however the window was
    /// closed.
    /// </summary>
    private void ExportDancesWindow_Closed(object sender, EventArgs e)
      {
      this.DiscardChanges();
      this.WindowConfiguration.Save();
      this.Settings.SetValue("ExportDancesWindow", "DanceListHeight", this.DanceListPart.ActualHeight);
      Log.Information("ExportDancesWindow: Closed");
      }

    /// <summary>
    /// Closing goes ahead only when there is nothing enabled for export or the user confirms
    /// discarding it.
    /// </summary>
    public void ExportDancesWindow_Closing(object sender, CancelEventArgs e)
      {
      if (this.PromptDiscardUnsavedChanges() == true)
        e.Cancel = false;
      else
        e.Cancel = true;
      }

    /// <summary>
    /// This returns true when no dance is enabled, or when the user answers Yes. No, or closing the
    /// dialog, keeps the window open.
    /// </summary>
    public bool PromptDiscardUnsavedChanges()
      {
      if (this.ProcessingEnabledDanceCount > 0)
        {
        List<DanceModuleDance> processingEnabledList = new List<DanceModuleDance>(this.ProcessingEnabledDanceCount);
        foreach (DanceModuleDance dmd in DanceList)
          {
          if (dmd.ProcessingEnabled == true)
            processingEnabledList.Add(dmd);
          }

        CustomDialogBox myDialog;
        if (this.ProcessingEnabledDanceCount > 1)
          myDialog = new CustomDialogBox("Cancel Export Confirmation", CustomDialogButton.YesNo,
            "You have the following dances selected for export", "Do you want to cancel the export of these dances?");
        else
          myDialog = new CustomDialogBox("Cancel Export Confirmation", CustomDialogButton.YesNo,
            "You have the following dance selected for export", "Do you want to cancel the export of this dance?");
        myDialog.SetDisplayListInfo(this.ExportList_ColumnLayout, this.AppContext.CreateDanceColumnCollection(null), processingEnabledList, true);
        myDialog.ShowDialog();

        Log.Debug("ExportDancesWindow: Cancel export choice {Choice}", myDialog.Choice);
        switch (myDialog.Choice)
          {
          case CustomDialogChoice.Yes:
            return true;

          case CustomDialogChoice.No:
            return false;

          default:
            return false;
          }
        }
      return true;
      }

    public void DiscardChangesAndClose()
      {
      Log.Debug("ExportDancesWindow: DiscardChangesAndClose");
      this.DiscardChanges();
      this.Close();
      }
    /// <summary>
    /// This deletes the processing folder of each module in DanceModuleList. A folder that cannot
    /// be removed is logged and skipped.
    /// </summary>
    private void DiscardChanges()
      {
      foreach (DanceModule module in this.DanceModuleList)
        {
        try
          {
          Directory.Delete(module.ModuleProcessingPath, true);
          }
        catch (Exception ex)
          {
          Log.Error("ExportDancesWindow: Remove temporary directory {Directory} Exception: {@Exception}", module.ModuleProcessingPath, ex);
          }
        }

      this.DanceList.Clear();
      this.ProcessingEnabledDanceCount = 0;
      }

    private void CloseWindow(object source)
      {
      this.Close();
      }
    /// <summary>
    /// ProcessingEnabledDanceCount is kept incrementally from these notifications, so every
    /// ProcessingEnabled change must come through here.
    /// </summary>
    private void Dance_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      if (!(sender is DanceModuleDance dmd))
        return;

      switch (e.PropertyName)
        {
        case "ProcessingEnabled":
          if (dmd.ProcessingEnabled == true)
            {
            Log.Information("ExportDancesWindow: Processing enabled for '{Dance}'", dmd.DisplayName);
            this.ProcessingEnabledDanceCount++;
            }
          else
            {
            Log.Information("ExportDancesWindow: Processing disabled for '{Dance}'", dmd.DisplayName);
            this.ProcessingEnabledDanceCount--;
            }
          break;
        }

      // validate ProcessingEnabledDanceCount - only required during development
      int processingEnabledDanceCount = 0;
      foreach (DanceModuleDance dmdc in this.DanceList)
        {
        if (dmdc.ProcessingEnabled == true)
          processingEnabledDanceCount++;
        }
      Utility.Assert(this.ProcessingEnabledDanceCount == processingEnabledDanceCount);
      }
    private void ToggleProcessingEnabled(object source)
      {
      if (this.ExportList.SelectedItems.Count > 0)
        {
        foreach (var item in ExportList.SelectedItems)
          {
          DanceModuleDance dmd = (DanceModuleDance)item;
          // Each flip raises ProcessingEnabled and adjusts the count through
          // Dance_PropertyChanged.
          dmd.ProcessingEnabled = !dmd.ProcessingEnabled;
          }
        }
      }

    #endregion


    #region DanceList

    protected double __DanceListPartHeight = 0;
    public double DanceListPartHeight
      {
      get { return this.__DanceListPartHeight; }
      private set { this.__DanceListPartHeight = value; this.Notify("DanceListPartHeight"); }
      }
    #endregion


    #region Export

    ObservableCollection<DanceModuleDance> __DanceList = null;
    public ObservableCollection<DanceModuleDance> DanceList
      {
      get { return this.__DanceList; }
      private set
        {
        this.__DanceList = value;
        this.Notify("DanceList");
        }
      }

    Dance __SelectedDance = null;
    public Dance SelectedDance
      {
      get { return this.__SelectedDance; }
      set
        {
        this.__SelectedDance = value;
        this.Notify("SelectedDance");
        }
      }

    public string ExportList_ColumnLayout
      {
      set
        {
        this.Settings.SetValue("ExportDancesWindow", "ColumnLayout", value);
        }
      get
        {
        // The layout is a comma-separated list of header:width pairs. For example, Export?:50
        // gives the checkbox column 50 units.
        return this.Settings.GetValue("ExportDancesWindow", "ColumnLayout", "Export?:50,"
          + "Dance Name:200,"
          + "Rhythm:65,"
          + "Phase:70,"
          + "Choreographer:300,"
          + "Status:250"
          );
        }
      }

    DanceModule __CurrentDanceModule = null;
    public DanceModule CurrentDanceModule
      {
      get { return this.__CurrentDanceModule; }
      set { this.__CurrentDanceModule = value; this.Notify("CurrentDanceModule"); }
      }

    bool __ExportInProgress = false;
    public bool ExportInProgress
      {
      get { return this.__ExportInProgress; }
      set { this.__ExportInProgress = value; this.Notify("ExportInProgress"); }
      }

    bool __ExportVideoFiles = false;
    public bool ExportVideoFiles
      {
      get { return this.__ExportVideoFiles; }
      set
        {
        this.__ExportVideoFiles = value;
        Log.Information("ExportDancesWindow: ExportVideoFiles: {Value}", this.ExportVideoFiles);
        this.Notify("ExportVideoFiles");
        }
      }

    int __ProcessingEnabledDanceCount = 0;
    public int ProcessingEnabledDanceCount
      {
      get { return this.__ProcessingEnabledDanceCount; }
      set { this.__ProcessingEnabledDanceCount = value; this.Notify("ProcessingEnabledDanceCount"); }
      }

    public StringBuilderWrapper PackagingProgress { get; private set; }

    bool __OverwriteModulesWithoutPrompting = false;
    public bool OverwriteModulesWithoutPrompting
      {
      get { return this.__OverwriteModulesWithoutPrompting; }
      set
        {
        this.__OverwriteModulesWithoutPrompting = value;
        Log.Information("ExportDancesWindow: OverwriteModulesWithoutPrompting: {Value}", this.OverwriteModulesWithoutPrompting);
        this.Notify("OverwriteModulesWithoutPrompting");
        }
      }

    /// <summary>
    /// Every enabled dance is exported to its own module, one after another. Cancelling a file
    /// dialog or a prompt returns at once: dances exported so far stay marked completed, and the
    /// rest stay enabled.
    /// </summary>
    private async void ExportIndividualModules(object source)
      {
      bool multipleModules = (this.ProcessingEnabledDanceCount > 1);
      bool promptForEachModuleName = true;
      bool overwriteWithoutPrompting = this.OverwriteModulesWithoutPrompting;
      bool askAboutDefaultModuleNames = multipleModules;

      this.DanceModuleList.Clear();
      this.PackagingProgress.Clear();
      Log.Information("ExportDancesWindow: Export individual modules Count: {Count}", this.ProcessingEnabledDanceCount);
      foreach (DanceModuleDance dance in this.DanceList)
        {
        if (dance.ProcessingEnabled == true)
          {
          // get module path and file name to export to
          DanceModule module = new DanceModule(Path.Combine(this.AppContext.LastDanceModulePath, dance.DefaultModuleFileName));

          bool promptForModuleName = promptForEachModuleName;
          bool overwriteExistingModule = false;
          do
            {
            if (promptForModuleName == true)
              {
              SaveFileDialog myDialog = new SaveFileDialog();
              myDialog.Title = "Export " + dance.DisplayName + " as Module";
              myDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.LastDanceModulePath);
              myDialog.Filter = AppSettings.DanceModulesFormatFilter;
              myDialog.FileName = Path.GetFileName(module.ModuleFileName);
              // The existing-file check below replaces the dialog's own overwrite prompt, so it
              // can offer Skip and the checkbox.
              myDialog.OverwritePrompt = false;
              bool? result = Utility.ShowFileDialog(myDialog);
              if (result == false)
                return;

              Log.Information("ExportDancesModule: Export '{Dance}' module as '{File}'", dance.DisplayName, myDialog.FileName);
              module.ModuleFileName = myDialog.FileName;
              }
            promptForModuleName = false;

            // prompt for overwrite 
            overwriteExistingModule = overwriteWithoutPrompting;
            if (File.Exists(module.ModuleFileName) == true)
              {
              if (overwriteExistingModule == false)
                {
                CustomDialogBox myDialog = new CustomDialogBox("Allow Module Overwrite",
                  CustomDialogButton.YesNoSkipCancel,
                  Path.GetFileName(module.ModuleFileName) + " currently exists.", "Proceed with overwrite?");
                if (multipleModules)
                  myDialog.SetCheckBoxInfo("Enable remaining overwrites without asking", checkBoxIsChecked: false);
                myDialog.ShowDialog();
                Log.Information("ExportDancesWindow: Overwrite existing module '{File}' Choice: {Choice}", module.ModuleFileName, myDialog.Choice);
                switch (myDialog.Choice)
                  {
                  case CustomDialogChoice.Yes:                   // overwrite file
                    overwriteExistingModule = true;
                    if (myDialog.CheckBoxIsChecked == true)        // overwrite existing modules without prompting
                      {
                      Log.Information("ExportDancesWindow: Overwrite existing modules without prompting enabled");
                      // This widens only the local flag for the rest of this run. The
                      // OverwriteModulesWithoutPrompting property is left unchanged.
                      overwriteWithoutPrompting = true;
                      }
                    break;

                  case CustomDialogChoice.No:                    // prompt for a new module name
                    promptForModuleName = true;
                    break;

                  case CustomDialogChoice.Skip:                  // skip exporting this dance
                    dance.ProcessingEnabled = false;
                    // Inside a do-while, continue jumps to the loop condition, and
                    // ProcessingEnabled is now false, so the loop exits and this dance is not
                    // exported.
                    continue;

                  default:                                       // cancel give up completely
                    return;
                  }
                }

              if (overwriteExistingModule == true)
                {
                try
                  {
                  File.Delete(module.ModuleFileName);
                  }
                catch (Exception exception)
                  {
                  this.PackagingProgress.AppendLine("Remove existing module '" + module.ModuleFileName + "' failed; " + exception.Message);
                  Log.Error("ExportDancesWindow: Remove existing module '{File}' Exception: {@Exception}", module.ModuleFileName, exception);
                  CustomDialogBox.ShowDialog("Remove Existing Module Failed", CustomDialogButton.OK,
                    "Remove existing module '" + module.ModuleFileName + "' failed.", exception.Message);
                  // Disabling the dance ends the loop and leaves the existing file untouched. The
                  // other dances still go ahead.
                  dance.ProcessingEnabled = false;
                  }
                }
              }
            } while (dance.ProcessingEnabled == true && promptForModuleName == true);

          // do the actual module export
          if (dance.ProcessingEnabled == true)
            {
            Log.Information("ExportDancesWindow: Export module '{Module}' containing '{@Dance}'", module.ModuleFileName, dance);
            // The next dance's default path is built from LastDanceModulePath. Updating it here
            // sends later default-named modules to the folder the user just chose.
            Application.Current.Dispatcher.Invoke(() => { this.AppContext.LastDanceModulePath = Path.GetDirectoryName(module.ModuleFileName); });
            module.DanceList.Add(dance);

            this.ExportInProgress = true;
            Mouse.OverrideCursor = Cursors.Wait;
            // With runAsync false, ExportModule contains no await, so it completes inside this
            // Task.Run and the export is finished when the await resumes. Packaging runs on a pool
            // thread while the window stays responsive.
            await Task.Run(() => { this.ExportModule(module, false); });
            Mouse.OverrideCursor = null;
            this.ExportInProgress = false;

            // Each module's processing folder is removed straight after packaging. A failure is
            // only logged and the export continues.
            try // delete temporary folder
              {
              Directory.Delete(module.ModuleProcessingPath, true);
              }
            catch (Exception exception)
              {
              Log.Error("ExportDancesWindow: Remove temporary directory {Directory} Exception: {@Exception}", module.ModuleProcessingPath, exception);
              }

            // ask about using default module names
            if (askAboutDefaultModuleNames == true)
              {
              // Only a kept default file name triggers the question. The question comes after each
              // module until the first time a default name is kept, and then it is never asked
              // again in this run.
              if (Path.GetFileName(module.ModuleFileName) == dance.DefaultModuleFileName)
                {
                CustomDialogBox myDialog = new CustomDialogBox("Module Name Query", CustomDialogButton.YesNo,
                  "Last module used the default module filename.", "Do you want to use the default names for remaining modules?");
                myDialog.ShowDialog();
                switch (myDialog.Choice)
                  {
                  case CustomDialogChoice.Yes:
                    // For the remaining dances, the save dialog is no longer shown. Each module
                    // goes to LastDanceModulePath under the dance's DefaultModuleFileName, and
                    // existing files still go through the overwrite check.
                    promptForEachModuleName = false;
                    break;
                  case CustomDialogChoice.No:
                    break;
                  case CustomDialogChoice.Cancel:
                    return;
                  }
                askAboutDefaultModuleNames = false;
                }
              }
            }
          }
        }
      }

    /// <summary>
    /// All enabled dances go into one module. Any dialog cancel returns before anything is
    /// packaged.
    /// </summary>
    private async void ExportGroupModule(object source)
      {
      string moduleExportPath = this.AppContext.LastDanceModulePath;
      bool overwriteWithoutPrompting = this.OverwriteModulesWithoutPrompting;

      Log.Information("ExportDancesWindow: Export group module containing {Count} dances", this.ProcessingEnabledDanceCount);
      this.DanceModuleList.Clear();
      this.PackagingProgress.Clear();

      // prompt for module name and destination
      DanceModule module = new DanceModule(Path.Combine(moduleExportPath, "GroupModule.dm3"));
      // Tracking the module here lets DiscardChanges remove its processing folder when the window
      // closes.
      this.DanceModuleList.Add(module);
      foreach (DanceModuleDance dance in this.DanceList)
        {
        if (dance.ProcessingEnabled == true)
          module.DanceList.Add(dance);
        }
      // This is set once before the loop. After a No, the next chosen name is still prompted,
      // because only Yes sets it.
      bool overwriteExistingModule = overwriteWithoutPrompting;
      bool promptForNewName = false;
      do
        {
        SaveFileDialog myDialog = new SaveFileDialog();
        myDialog.Title = "Export Group of Dances as Module";
        myDialog.InitialDirectory = Utility.VerifiedInitialDirectory(AppContext.LastDanceModulePath);
        myDialog.Filter = AppSettings.DanceModulesFormatFilter;
        myDialog.FileName = "GroupModule.dm3";
        myDialog.OverwritePrompt = false;
        if (Utility.ShowFileDialog(myDialog) == false)
          return;

        Log.Information("ExportDancesModule: Export group module as '{File}'", myDialog.FileName);
        module.ModuleFileName = myDialog.FileName;
        promptForNewName = false;

        // prompt for overwrite 
        if (File.Exists(module.ModuleFileName) == true)
          {
          if (overwriteExistingModule == false)
            {
            CustomDialogBox overwriteDialog = new CustomDialogBox("Allow Module Overwrite", CustomDialogButton.YesNo,
              Path.GetFileName(module.ModuleFileName) + " currently exists.", "Proceed with overwrite?", null, checkBoxIsChecked: false);
            overwriteDialog.ShowDialog();
            Log.Information("ExportDancesWindow: Overwrite existing module '{File}' Choice: {Choice}", module.ModuleFileName, overwriteDialog.Choice);
            switch (overwriteDialog.Choice)
              {
              case CustomDialogChoice.Yes:
                overwriteExistingModule = true;
                break;
              case CustomDialogChoice.No:        // prompt for a new module name
                promptForNewName = true;
                break;
              default:
                return;
              }
            }

          if (overwriteExistingModule == true)
            {
            try
              {
              File.Delete(module.ModuleFileName);
              }
            catch (Exception exception)
              {
              this.PackagingProgress.AppendLine("Remove existing module '" + module.ModuleFileName + "' failed; " + exception.Message);
              Log.Error("ExportDancesWindow: Remove existing module '{File}' Exception: {@Exception}", module.ModuleFileName, exception);
              CustomDialogBox.ShowDialog("Remove Existing Module Failed", CustomDialogButton.OK,
                "Remove existing module '" + module.ModuleFileName + "' failed.", exception.Message);
              // Unlike individual export, a failed delete abandons the whole group export.
              return;
              }
            }
          }
        } while (promptForNewName == true);

      Application.Current.Dispatcher.Invoke(() => { this.AppContext.LastDanceModulePath = Path.GetDirectoryName(module.ModuleFileName); });

      this.ExportInProgress = true;
      Mouse.OverrideCursor = Cursors.Wait;
      await Task.Run(() => { this.ExportModule(module, false); });
      Mouse.OverrideCursor = null;
      this.ExportInProgress = false;

      try // delete temporary folder
        {
        Directory.Delete(module.ModuleProcessingPath, true);
        }
      catch (Exception exception)
        {
        Log.Error("ExportDancesWindow: Remove temporary directory {Directory} Exception: {@Exception}", module.ModuleProcessingPath, exception);
        }
      }

    /// <summary>
    /// PackagingProgress output is indented for the duration of the packaging, and both outcome
    /// branches unindent it again. An exception leaves status false and is reported as a failed
    /// export.
    /// </summary>
    private async void ExportModule(DanceModule module, bool runAsync)
      {
      Log.Information("ExportDancesWindow: Packaging module '{File}'", module.ModuleFileName);

      this.PackagingProgress.AppendLine("Exporting module: " + module.ModuleFileName);
      this.PackagingProgress.Indent();
      bool status = false;
      try
        {
        this.CurrentDanceModule = module;
        if (runAsync == true)
          {
          await Task.Run(() => { status = module.PackageDances(this.PackagingProgress, this.ExportVideoFiles); });
          }
        else
          {
          status = module.PackageDances(this.PackagingProgress, this.ExportVideoFiles);
          }

        // update last module directory used
        Application.Current.Dispatcher.Invoke(() => { this.AppContext.LastDanceModulePath = Path.GetDirectoryName(module.ModuleFileName); });
        }
      catch (Exception exception)
        {
        Log.Error("ExportDancesWindow: Package module '{File}' Exception: {@Exception}", module.ModuleFileName, exception);
        this.PackagingProgress.AppendLine("Module packaging failed: " + exception.Message);
        this.PackagingProgress.AppendLine("");
        }

      if (status == true)
        {
        Log.Information("ExportDancesWindow: Packaging module completed '{File}'", module.ModuleFileName);
        this.PackagingProgress.Unindent();
        this.PackagingProgress.AppendLine("Module export completed");
        this.PackagingProgress.AppendLine("");
        // Clearing ProcessingEnabled goes through Dance_PropertyChanged, so
        // ProcessingEnabledDanceCount drops by one for each dance exported.
        foreach (DanceModuleDance dmd in module.DanceList)
          {
          dmd.ProcessingEnabled = false;
          dmd.Status = new DanceImportExportStatus(ImportExportStatus.ExportCompleted);
          }
        // On failure, CurrentDanceModule is left pointing at the failed module.
        this.CurrentDanceModule = null;
        }
      else
        {
        Log.Warning("ExportDancesWindow: Packaging module '{File}' failed", module.ModuleFileName);
        this.PackagingProgress.Unindent();
        this.PackagingProgress.AppendLine("");
        this.PackagingProgress.AppendLine("***** Module export failed *****");
        this.PackagingProgress.AppendLine("");
        }
      }

    #endregion


    #region XAML Events

    private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
      // scroll text box to end if additional text appended
      if (e.ExtentHeightChange != 0d && sender is ScrollViewer scrollViewer)
        scrollViewer?.ScrollToBottom();
      }
    #endregion
    }
  }
