/*
 * Turns a dance module zip archive into a list of DanceModuleDance objects, and turns that list
 * back into an archive. ExtractDances hands each archive entry to a new DanceModuleDance.
 * PackageDances asks each dance in DanceList to stage a file, then zips those files into
 * ModuleFileName. Both first create a fresh GUID-named directory and store it in
 * ModuleProcessingPath, which the dances use as their working area. Progress goes to a shared
 * StringBuilderWrapper, and errors are logged and reported there rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
  public class DanceModule : INotifyPropertyChanged, IDestructuringPolicy
  {
    public event PropertyChangedEventHandler PropertyChanged;
    protected void Notify(string propertyName)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public AppContext AppContext => App.AppContext;
    public string ModuleProcessingPath;

    public DanceModule()
    {
      this.ModuleProcessingPath = "";
      this.DanceList = new List<DanceModuleDance>();
    }

    public DanceModule(string moduleFileName) : this()
    {
      this.ModuleFileName = moduleFileName;
    }


    #region Destructuring
    // Destructure into a structured format when logged
    public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
    {
      // Serilog calls this for values being destructured; returning false for anything that is not
      // a DanceModule leaves that value to other policies or the default handling.
      if (!(value is DanceModule dm))
      {
        result = null;
        return false;
      }

      var properties = new List<LogEventProperty>
      {
        new LogEventProperty("ModuleFileName", propertyValueFactory.CreatePropertyValue(dm.ModuleFileName, false)),
        new LogEventProperty("ModuleProcessingPath", propertyValueFactory.CreatePropertyValue(dm.ModuleProcessingPath, false)),
        new LogEventProperty("DanceList", propertyValueFactory.CreatePropertyValue(dm.DanceList, false))
      };
      result = new StructureValue(properties);
      return true;
    }

    #endregion


    public string ModuleFileName { get; set; }
    public List<DanceModuleDance> DanceList { get; set; }

    /// <summary>
    /// Extract the dance module, which consists of one or more dances. A license is required
    /// to process more than the first dance.
    /// </summary>
    public void ExtractDances(StringBuilderWrapper progressReporter, ObservableCollection<DanceModuleDance> displayDanceList)
    {
      // This state is read once and is used only to annotate the progress text; whether later
      // entries are extracted is decided per entry by IsFeatureEnabled below.
      var licenseRequiredForAdditionalDances = this.AppContext.GetFeatureState(LicensedFeature.AdvancedModuleImportAndExportFeature);

      try
      {
        // Unzip the individual module file into a temporary directory
        this.ModuleProcessingPath = CreateUniqueProcessingDirectory();

        Log.Debug("DanceModule: Extracting '{File}'", this.ModuleFileName);

        using (ZipArchive archive = ZipFile.Open(this.ModuleFileName, ZipArchiveMode.Read, Encoding.GetEncoding("IBM437")))
        {
          // An empty archive ends the method early with a warning, and nothing is added to
          // DanceList.
          if (archive.Entries.Count == 0)
          {
            Log.Warning("DanceModule: Module '{File}' has no contents", this.ModuleFileName);

            progressReporter.AppendLine("");
            progressReporter.AppendLine("***** Dance module is empty *****");
            return;
          }

          // Process each dance in the module
          foreach (var entry in archive.Entries)
          {
            // The first entry is always extracted because DanceList is still empty; each further
            // entry needs the licensed feature, so a three-entry module without it yields one
            // dance and two skip messages.
            if (this.DanceList.Count == 0 || this.AppContext.IsFeatureEnabled(LicensedFeature.AdvancedModuleImportAndExportFeature))
            {
              string ExtractText;
              if (this.DanceList.Count > 0)
                ExtractText = Utility.LicensedFeatureAnnotatedText(licenseRequiredForAdditionalDances, "Extracting ")+ ":";
              else
                ExtractText = "Extracting:";


              Log.Debug("DanceModule: {ExtractingText} '{File}'", ExtractText, entry.FullName);
              progressReporter.AppendLine(ExtractText + entry.FullName);

              // The dance is added to DanceList before extraction, so it stays in the list even if
              // its format is unknown or ExtractContents throws.
              var dance = new DanceModuleDance(this.ModuleFileName, this.ModuleProcessingPath);
              this.DanceList.Add(dance);
              progressReporter.Indent();
              var formatFound = dance.ExtractContents(progressReporter, entry);
              progressReporter.Unindent();

              if (formatFound == DanceModuleFormat.Unknown)
              {
                Log.Warning("DanceModule: Module '{File}' has an unknown format", this.ModuleFileName);

                progressReporter.AppendLine("");
                progressReporter.AppendLine("***** Dance module format is unknown *****");
              }

              // The add runs on the import window's dispatcher thread because this method may be
              // running on another thread while the collection is bound to UI.
              if (displayDanceList != null)
                App.ImportDancesWindow.Dispatcher.Invoke(new Action(() => displayDanceList.Add(dance)));
            }
            else
            {
              Log.Debug("DanceModule: Skipping extract [License Required]: '{File}'", entry.FullName);

              progressReporter.AppendLine("");
              progressReporter.AppendLine("***** Skipping extract [License Required]: " + entry.FullName + " *****");
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception stops processing of the remaining entries; dances already added stay in
        // DanceList, and the caller sees no exception.
        Log.Error("DanceModule: Module extraction '{File}' Exception: {@Exception}", this.ModuleFileName, ex);

        progressReporter.AppendLine("");
        progressReporter.AppendLine("***** Module extraction failed: " + ex.Message + " *****");
      }
    }

    /// <summary>
    /// Package the contents for export. Package all dances into a single dance module.
    /// </summary>
    public Boolean PackageDances(StringBuilderWrapper progressReporter, Boolean exportVideoFiles)
    {
      // proceed becomes false when a dance fails to stage or anything throws; it is both the
      // return value and the trigger for cleanup.
      Boolean proceed = true;
      Boolean moduleCreated = false;

      try
      {
        // Massage the Export Path and File Names
        this.ModuleProcessingPath = CreateUniqueProcessingDirectory();

        // Create mode opens the file as CreateNew, so an existing file makes this throw while
        // moduleCreated is still false, and that file is then not deleted below.
        using (ZipArchive archive = ZipFile.Open(this.ModuleFileName, ZipArchiveMode.Create))
        {
          moduleCreated = true;
          var stagePrefix = "Stage";
          var stageNumber = 1;

          // With an empty DanceList the loop does nothing, an empty archive is written, and
          // proceed stays true.
          foreach (var dance in this.DanceList)
          {
            dance.ModuleProcessingPath = this.ModuleProcessingPath;

            // The post-increment yields Stage1.dm1, Stage2.dm1 and so on, one per dance in list
            // order.
            var stageFileName = stagePrefix + stageNumber++ + ".dm1";
            progressReporter.AppendLine("Staging " + dance.DisplayName);

            Log.Debug("DanceModule: Packaging {@Dance} into module {File} stage {StageFile}", dance, this.ModuleFileName, stageFileName);
            proceed = dance.StageContents(progressReporter, stageFileName, exportVideoFiles);

            // A dance that cannot stage stops the loop, and the partly filled archive is removed
            // below.
            if (proceed)
            {
              progressReporter.AppendLine("Packaging " + dance.DisplayName);
              archive.CreateEntryFromFile(Path.Combine(this.ModuleProcessingPath, stageFileName), stageFileName);

              try { File.Delete(Path.Combine(this.ModuleProcessingPath, stageFileName)); }
              catch (Exception ex) { Log.Warning("DanceModule: Remove temporary file {File} Exception: {@Exception}", Path.Combine(this.ModuleProcessingPath, stageFileName), ex); }
            }
            else
              break;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("DanceModule: Module packaging '{File}' Exception: {@Exception}", this.ModuleFileName, ex);

        progressReporter.AppendLine("Packaging failed: " + ex.Message);
        proceed = false;
      }

      // This runs after the using block has disposed the archive, so the module file is no longer
      // held open when it is deleted.
      if (!proceed)
      {
        // Remove the failed export archive file, if this export created it
        if (moduleCreated)
          try { File.Delete(this.ModuleFileName); }
          catch (Exception ex) { Log.Error("DanceModule: Remove failed export module {File} Exception: {@Exception}", this.ModuleFileName, ex); }

        // Remove the temporary export directory tree
        try { Directory.Delete(this.ModuleProcessingPath, true); }
        catch (Exception ex) { Log.Error("DanceModule: Remove failed export files {Directory} Exception: {@Exception}", this.ModuleProcessingPath, ex); }
      }

      return proceed;
    }

    private String CreateUniqueProcessingDirectory()
    {
      // Format D gives a hyphenated 36-character GUID, so each call gets a new directory;
      // GetFullPath makes the stored path absolute.
      var processingPath = Path.GetFullPath(Path.Combine(this.AppContext.UnpackDirectoryPath, Guid.NewGuid().ToString("D")));
      Directory.CreateDirectory(processingPath);
      return processingPath;
    }
  }
}
