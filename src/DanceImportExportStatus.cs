/*
 * Wraps an ImportExportStatus value so it can be sorted and shown to the user. Sorting follows the
 * enum's own comparison, and ToString maps each listed status to a fixed phrase.
 */
using System;

namespace DanceWizard
{
  public class DanceImportExportStatus : IComparable
  {
    private ImportExportStatus Value;

    public DanceImportExportStatus(ImportExportStatus status)
    {
      this.Value = status;
    }

    /// <summary>
    /// Any object that is not a DanceImportExportStatus, null included, returns 1, so this instance
    /// counts as greater and such objects sort before wrapped statuses in ascending order.
    /// </summary>
    public int CompareTo(object obj)
    {
      var dancePackageStatus = obj as DanceImportExportStatus;
      if (dancePackageStatus != null)
        return this.Value.CompareTo(dancePackageStatus.Value);
      else
        return 1;
    }

    public override string ToString()
    {
      switch (this.Value)
      {
        case ImportExportStatus.Unknown: return "Unknown";
        case ImportExportStatus.UnrecognizedFormat: return "Module has unrecognized format";
        case ImportExportStatus.ExtractionInProgress: return "Dance extraction in progress";
        case ImportExportStatus.ExactMatchExistingDance: return "Matches existing dance";
        case ImportExportStatus.MatchExistingDanceWithDifferences: return "Applies changes to existing dance";
        case ImportExportStatus.NoMatchingDanceInDatabase: return "New dance";
        case ImportExportStatus.ImportCompleted: return "Imported";
        case ImportExportStatus.ReadyForExport: return "Ready for export";
        case ImportExportStatus.PackagingInProgress: return "Dance packaging in progress";
        case ImportExportStatus.ExportCompleted: return "Exported";

        // A value outside the listed cases falls back to object.ToString, which gives the type
        // name.
        default: return base.ToString();
      }
    }
  }
}
