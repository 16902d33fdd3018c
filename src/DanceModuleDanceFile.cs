/*
 * Describes one file of a dance module: the full path to its content, plus the directory and file
 * name split out of the module entry name.
 */
using System;
using System.IO;

namespace DanceWizard
{
  public class DanceModuleDanceFile
  {
    public DanceModuleDanceFile(string contentFilePath, string entryName)
    {
      this.FullPath = contentFilePath;
      this.Directory = Path.GetDirectoryName(entryName);
      this.FileName = Path.GetFileName(entryName);
    }

    private AppContext AppContext => App.AppContext;

    public String FullPath { get; private set; }
    public String Directory { get; private set; }
    /// <summary>
    /// FileName is the only settable property; the import choices window overwrites it when the
    /// user picks a new name.
    /// </summary>
    public String FileName { get; set; }
  }
}
