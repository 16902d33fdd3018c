/*
 * Opens a Jet (Access) dance database over OLE DB, offers to update its schema and fix field
 * settings, loads its tables, and then runs optional startup checks on the loaded dances and
 * rhythms. OpenDatabase drives this. After OpenDatabaseFile succeeds, it reads flags from the
 * shared Configuration object and asks the user about the pending updates. It then records the
 * file name, clears and rereads all data, adds a missing FixesNeeded index, and scans voice cue
 * delays, rhythm names and rhythm beat information. The Determine...TableConfiguration methods
 * fill that same Configuration object from column metadata: which optional columns exist, their
 * sizes, and whether text columns allow zero-length values. ReadDanceDatabase runs the table reads
 * in a fixed order, and CloseDatabase disconnects when a connection exists.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Data.OleDb;
using System.Linq;
using Serilog;
using System.Windows;
using Microsoft.CSharp.RuntimeBinder;
using DanceWizard.Controls;

namespace DanceWizard
{
    public partial class DanceMasterV3Database : DanceDatabase
    {
        /// <summary>
        /// Returns false when OpenDatabaseFile fails or any exception is thrown while opening,
        /// prompting or reading data. Otherwise it returns true, even when the later index creation
        /// fails or the user cancels a scan. The promptForSchemaUpdate argument gates only the
        /// feature-update prompt; the zero-length fix prompt and the startup scans run regardless
        /// of it.
        /// </summary>
        public override bool OpenDatabase(string databaseFileName, bool promptForSchemaUpdate)
        {
            // The wait cursor stays up through opening, both prompts and the data read. Each
            // return path below clears OverrideCursor, including the failed-open branch and both
            // catch blocks.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (OpenDatabaseFile(databaseFileName))
                {
                    // The prompt appears only when the schema lacks at least one feature and the
                    // caller asked for prompting; with all features present, nothing is shown.
                    if (Configuration.DatabaseFeaturesSummary != DatabaseFeaturesSummary.AllFeaturesPresent &
                        promptForSchemaUpdate)
                    {
                        string supportMessage;
                        // The stored SkipDatabaseUpdatePrompt value only presets the dialog's
                        // check box here; the prompt is still shown whatever it holds.
                        var dontAskAgainFlag = this.AppSettings.SkipDatabaseUpdatePrompt;
                        // SomeFeaturesPresent and any other summary value get the same wording;
                        // only NoFeaturesPresent gets the compatibility message.
                        switch (Configuration.DatabaseFeaturesSummary)
                        {
                            case DatabaseFeaturesSummary.NoFeaturesPresent:
                                supportMessage =
                                    "Your database can be updated to support new DanceWizard features without breaking DanceMaster compatibility.";
                                break;
                            case DatabaseFeaturesSummary.SomeFeaturesPresent:
                                supportMessage = "Your database currently supports some but not all DanceWizard features.";
                                break;
                            default:
                                supportMessage = "Your database currently supports some but not all DanceWizard features.";
                                break;
                        }

                        // ShowDialog blocks until the user answers, after which Choice and
                        // CheckBoxIsChecked hold the result read below.
                        var updateDatabasePrompt = new CustomDialogBox("Update Database Prompt",
                            CustomDialogButton.YesNo,
                            supportMessage,
                            "Do you want to update it to support all DanceWizard features?", "Don't ask again",
                            dontAskAgainFlag);
                        updateDatabasePrompt.ShowDialog();
                        // Yes applies the schema update at once; No leaves the schema as it is.
                        // Either way the open continues.
                        switch (updateDatabasePrompt.Choice)
                        {
                            case CustomDialogChoice.Yes:
                                UpdateDatabaseSchema(true);
                                break;
                            case CustomDialogChoice.No:
                                break;
                        }

                        // Written back after either answer, so unticking the box clears a flag
                        // that was set on an earlier open.
                        this.AppSettings.SkipDatabaseUpdatePrompt = updateDatabasePrompt.CheckBoxIsChecked;
                    }

                    // Shown whenever any field needs its zero-length setting fixed, independent of
                    // promptForSchemaUpdate and of the skip setting above.
                    if (Configuration.DatabaseAllowZeroLengthSummary !=
                        DatabaseAllowZeroLengthSummary.NoFieldsNeedFixing)
                    {
                        // This dialog has no check box, so it reappears on every open until the
                        // fields are fixed.
                        var allowZeroLengthPrompt = new CustomDialogBox("Update Database Fields Prompt",
                            CustomDialogButton.YesNo,
                            "Some database fields are incorrectly configured and may cause update failures.\nThese issues can be fixed without affecting DanceMaster compatibility.",
                            "Do you want to update your database to fix these issues?");
                        allowZeroLengthPrompt.ShowDialog();
                        switch (allowZeroLengthPrompt.Choice)
                        {
                            case CustomDialogChoice.Yes:
                                UpdateDatabaseAllowZeroLength(true);
                                break;
                            case CustomDialogChoice.No:
                                break;
                        }
                    }

                    // Recorded only after OpenDatabaseFile has succeeded and both prompts are
                    // answered, so a failed open returns before this assignment and leaves the
                    // previous name in place.
                    DatabaseFileName = databaseFileName;
                    // Clearing comes before ReadDanceDatabase so that its Populate calls rebuild
                    // the lists from this database alone.
                    this.AppContext.ClearAllDatabaseData();
                    ReadDanceDatabase();
                }
                else
                {
                    // OpenDatabaseFile reported failure; no log entry or dialog is produced here
                    // for this case.
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    return false;
                }
            }
            catch (OleDbException ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                Log.Error("Database: OpenDatabase: {@File} Exception: {@Exception}", databaseFileName, ex);
                CustomDialogBox.ShowDialog("Open Dance Database Failed", CustomDialogButton.OK,
                    "Open of dance database\n" + databaseFileName + "\nfailed.", ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                Log.Error("Database: OpenDatabase: {@File} Exception: {@Exception}", databaseFileName, ex);
                CustomDialogBox.ShowDialog("Open Dance Database Failed", CustomDialogButton.OK,
                    "Open of dance database\n" + databaseFileName + "\nfailed.", ex.Message);
                return false;
            }

            // Runs after the try block, so a failure here is logged and shown but does not make
            // OpenDatabase return false. The flag is set only after AddIndexToTable returns, so a
            // failed attempt leaves it false.
            if (Configuration.HasTable_FixesNeeded && !Configuration.FixesNeededField_DanceId_IsIndexed)
            {
                try
                {
                    AddIndexToTable("FixesNeeded", "DanceId", false);
                    Configuration.FixesNeededField_DanceId_IsIndexed = true;
                }
                catch (Exception ex)
                {
                    Log.Error("Database: OpenDatabase: Add Index to FixesNeeded Table Exception: {@Exception}", ex);
                    CustomDialogBox.ShowDialog("Add Index to FixesNeeded Table Failed", CustomDialogButton.OK,
                        "Add index to FixesNeeded table failed.", ex.Message);
                }
            }

            // The cursor is restored before the scans because each scan can show dialogs that wait
            // for the user.
            System.Windows.Input.Mouse.OverrideCursor = null;
            if (this.AppSettings.ScanDanceRecordsAtStartup)
            {
                // Each dance in the loaded list is checked in order. Changing a dance's delay does
                // not alter the list itself, so the foreach stays valid.
                foreach (var dance in this.AppContext.DanceList)
                {
                    // A delay is flagged when it is an exact multiple of 100 ms and more than one
                    // minute in either direction. For example, 150000 ms (2:30.00) qualifies and
                    // is offered as 150000 / 100 = 1500 ms (0:01.50). 60000 ms exactly and 150050
                    // ms do not qualify.
                    if (dance.VoiceCuesDelayInMilliseconds % 100 == 0 &&
                        Math.Abs(dance.VoiceCuesDelayInMilliseconds) > 60000)
                    {
                        // Custom TimeSpan format strings never print a minus sign, so the sign is
                        // prepended by hand to both the current and the suggested value.
                        var sign = dance.VoiceCuesDelayInMilliseconds < 0 ? "-" : "";
                        // Thanks to the multiple-of-100 test above, this integer division has no
                        // remainder.
                        var fixedDelay = new TimeSpan(0, 0, 0, 0, dance.VoiceCuesDelayInMilliseconds / 100);
                        // The "m" specifier shows only the minutes component, so the text shows
                        // minutes, seconds and hundredths.
                        var choice = CustomDialogBox.ShowDialog("Voice Cues Delay Suspicious",
                            CustomDialogButton.YesNoCancel, dance.DisplayName + "\nhas a suspicious setting",
                            "VoiceCuesDelay is currently set to " + sign + dance.VoiceCuesDelay.ToString("m\\:ss\\.ff"),
                            "Do you want to reset this to " + sign + fixedDelay.ToString("m\\:ss\\.ff") + " ?");
                        // Yes divides and saves this dance, No leaves it and moves on to the next,
                        // and Cancel stops the scan for all remaining dances.
                        if (choice == CustomDialogChoice.Yes)
                        {
                            dance.VoiceCuesDelayInMilliseconds = dance.VoiceCuesDelayInMilliseconds / 100;
                            UpdateDanceInDatabase(dance, false);
                        }
                        else if (choice == CustomDialogChoice.Cancel)
                        {
                            // Leaves the foreach, so later dances are neither checked nor changed
                            // on this open.
                            break;
                        }
                    }
                }
            }

            if (this.AppContext.ScanRhythmNamesAtStartupEnabled)
            {
                // Collects the rhythms first so that one dialog can list them all and one answer
                // applies to all of them.
                var non_standard_rhythms = new List<Rhythm>();
                foreach (var rhythm in this.AppContext.RhythmList)
                {
                    // A rhythm is listed only when its abbreviation has a non-blank standard name
                    // that differs from the stored name; the string comparison is case-sensitive.
                    // Abbreviations with no standard name are never touched.
                    var standard_rhythm_name = Rhythm.StandardRhythmName(rhythm.Abbreviation);
                    if (!String.IsNullOrWhiteSpace(standard_rhythm_name) && rhythm.Name != standard_rhythm_name)
                    {
                        non_standard_rhythms.Add(rhythm);
                    }
                }

                // No dialog is shown when every rhythm already matches. The title and texts switch
                // between singular and plural forms by count.
                if (non_standard_rhythms.Count > 0)
                {
                    var rename_rhythms_dialog = new CustomDialogBox(
                        "Non-Standard Rhythm Name" + (non_standard_rhythms.Count > 1 ? "s" : ""),
                        CustomDialogButton.YesNo,
                        (non_standard_rhythms.Count > 1
                            ? "The following rhythms have non-standard names."
                            : "The following rhythm has a non-standard name."),
                        (non_standard_rhythms.Count > 1
                            ? "Do you want to rename them to the standard names ?"
                            : "Do you want to rename it to the standard name ?"), "Don't ask again", false);
                    // The dialog lists the collected rhythms using the column collection built by
                    // AppContext.
                    rename_rhythms_dialog.SetDisplayListInfo("Abbreviation:90,Name:120,Standard Name:120", AppContext.CreateRhythmColumnCollection(), non_standard_rhythms, true);
                    rename_rhythms_dialog.ShowDialog();
                    // Only Yes renames. Each rhythm is renamed and written to the database one at
                    // a time.
                    if (rename_rhythms_dialog.Choice == CustomDialogChoice.Yes)
                    {
                        foreach (var rhythm in non_standard_rhythms)
                        {
                            // The standard name is looked up again from the abbreviation rather
                            // than stored from the scan; both lookups use the same abbreviation.
                            rhythm.Name = Rhythm.StandardRhythmName(rhythm.Abbreviation);
                            UpdateRhythmInDatabase(rhythm, false, true);
                        }
                    }

                    // The check box is honoured whatever the answer, so "Don't ask again" together
                    // with No still turns this scan off.
                    if (rename_rhythms_dialog.CheckBoxIsChecked)
                    {
                        this.AppContext.ScanRhythmNamesAtStartupEnabled = false;
                    }
                }
            }

            // Skipped entirely when the Rhythms table has no BeatsPerMeasure column, as recorded
            // by DetermineRhythmsTableConfiguration.
            if (this.AppContext.ScanRhythmBPMInfoAtStartupEnabled && Configuration.RhythmHasField_BeatsPerMeasure)
            {
                var missing_bpm_info_rhythms = new List<Rhythm>();
                foreach (var rhythm in this.AppContext.RhythmList)
                {
                    // Because && binds tighter than ||, a rhythm qualifies when its beats per
                    // measure is 0 and a standard value above 0 exists, or when its beats per
                    // minute is unset and a standard value is set.
                    if (rhythm.BeatsPerMeasure == 0 && Rhythm.StandardBeatsPerMeasure(rhythm.Abbreviation) > 0 ||
                        (!rhythm.BeatsPerMinute.IsSet && Rhythm.StandardBeatsPerMinute(rhythm.Abbreviation).IsSet))
                    {
                        missing_bpm_info_rhythms.Add(rhythm);
                    }
                }

                if (missing_bpm_info_rhythms.Count > 0)
                {
                    // As with the names scan, one dialog covers every listed rhythm, with singular
                    // or plural wording by count.
                    var missing_bpm_info_dialog = new CustomDialogBox(
                        "Missing Beats Per Minute Information", CustomDialogButton.YesNo,
                        (missing_bpm_info_rhythms.Count > 1
                            ? "The following rhythms have no beats per minute information."
                            : "The following rhythm has no beats per minute information."),
                        (missing_bpm_info_rhythms.Count > 1
                            ? "Do you want to set them to the standard values ?"
                            : "Do you want to set it to the standard values ?"), "Don't ask again", false);
                    missing_bpm_info_dialog.SetDisplayListInfo("Abbreviation:90,Name:120,Standard Beats Per Measure:160,Standard Beats Per Minute:160",
                        this.AppContext.CreateRhythmColumnCollection(), missing_bpm_info_rhythms, true);
                    missing_bpm_info_dialog.ShowDialog();
                    // Only Yes changes anything; No leaves every listed rhythm as it is.
                    if (missing_bpm_info_dialog.Choice == CustomDialogChoice.Yes)
                    {
                        foreach (var rhythm in missing_bpm_info_rhythms)
                        {
                            // Each value is filled only if it is still missing, so a rhythm listed
                            // for one gap keeps its other value. For example, a rhythm with 3
                            // beats per measure and no beats per minute gets only the standard
                            // beats per minute.
                            if (rhythm.BeatsPerMeasure == 0 && Rhythm.StandardBeatsPerMeasure(rhythm.Abbreviation) > 0)
                            {
                                rhythm.BeatsPerMeasure = Rhythm.StandardBeatsPerMeasure(rhythm.Abbreviation);
                            }

                            if (!rhythm.BeatsPerMinute.IsSet && Rhythm.StandardBeatsPerMinute(rhythm.Abbreviation).IsSet)
                            {
                                rhythm.BeatsPerMinute = Rhythm.StandardBeatsPerMinute(rhythm.Abbreviation);
                            }

                            // Saved even when only one of the two values changed.
                            UpdateRhythmInDatabase(rhythm, false, true);
                        }
                    }

                    // As with the names scan, the check box turns this scan off whether the answer
                    // was Yes or No.
                    if (missing_bpm_info_dialog.CheckBoxIsChecked)
                    {
                        this.AppContext.ScanRhythmBPMInfoAtStartupEnabled = false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// With SchemaOnly the query returns column metadata and no rows. GetSchemaTable yields one
        /// row per column, with ColumnName and ColumnSize entries.
        /// </summary>
        private void DetermineCategoriesTableConfiguration()
        {
            using (var readCategoriesCommand = new OleDbCommand("select * from Categories", DatabaseConnection))
            {
                using (var schemaReader = readCategoriesCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    var tableSchema = schemaReader.GetSchemaTable();
                    var columnName = tableSchema.Columns["ColumnName"];
                    var columnSize = tableSchema.Columns["ColumnSize"];
                    foreach (DataRow row in tableSchema.Rows)
                    {
                        var name = row[columnName].ToString();
                        var size = (int) row[columnSize];
                        // GetAdoxColumnProperty is called for every column, including those the
                        // switch ignores. A null or non-bool result makes this cast throw.
                        bool allowZeroLength = (bool) GetAdoxColumnProperty("Categories", name, "Jet OLEDB:Allow Zero Length");
                        // Columns not named below are ignored, and a missing ID column leaves
                        // CategoryHasField_ID unchanged.
                        switch (name)
                        {
                            case "ID":
                                Configuration.CategoryHasField_ID = true;
                                break;
                            case "Category":
                                Configuration.MaxLength_Category_Name = size;
                                Configuration.AllowZeroLength_Category_Name = allowZeroLength;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Besides sizes and zero-length flags, this records each column's .NET type in
        /// DanceTable_FieldInfo and counts the numbered column groups.
        /// </summary>
        private void DetermineDancesTableConfiguration()
        {
            using (var readDancesCommand = new OleDbCommand("select * from Dances", DatabaseConnection))
            {
                using (var schemaReader = readDancesCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    var tableSchema = schemaReader.GetSchemaTable();
                    var columnName = tableSchema.Columns["ColumnName"];
                    var columnSize = tableSchema.Columns["ColumnSize"];
                    var columnType = tableSchema.Columns["DataType"];
                    foreach (DataRow row in tableSchema.Rows)
                    {
                        var name = row[columnName].ToString();
                        var size = (int) row[columnSize];
                        // The Jet "Allow Zero Length" property is read per column before the
                        // switch, so each Dances column costs one property lookup.
                        bool allowZeroLength = (bool) GetAdoxColumnProperty("Dances", name, "Jet OLEDB:Allow Zero Length");
                        var type = (Type) row[columnType];
                        // Every column is added here, whether or not the switch below handles it.
                        Configuration.DanceTable_FieldInfo.Add(name, type);
                        switch (name)
                        {
                            case "Artist":
                                Configuration.DanceHasField_Artist = true;
                                Configuration.MaxLength_Dance_Artist = size;
                                Configuration.AllowZeroLength_Dance_Artist = allowZeroLength;
                                break;
                            case "BM1Name":
                            case "BM2Name":
                            case "BM3Name":
                            case "BM4Name":
                            case "BM5Name":
                            case "BM6Name":
                            case "BM7Name":
                            case "BM8Name":
                            case "BM9Name":
                                // For numbered groups, the first column found sets the limits and
                                // each later one can only narrow them: the length becomes the
                                // smallest size, and zero length stays allowed only if every
                                // column allows it. For example, BM1Name at 50 and BM2Name at 40
                                // give 40. The == 0 test relies on the count being 0 when this
                                // method starts.
                                if (Configuration.DanceFieldCount_Bookmark == 0)
                                {
                                    Configuration.MaxLength_Dance_BookmarkName = size;
                                    Configuration.AllowZeroLength_Dance_BookmarkName = allowZeroLength;
                                }
                                else
                                {
                                    Configuration.MaxLength_Dance_BookmarkName =
                                        Math.Min(Configuration.MaxLength_Dance_BookmarkName, size);
                                    Configuration.AllowZeroLength_Dance_BookmarkName &= allowZeroLength;
                                }

                                // Counts the bookmark columns found, at most nine from these
                                // names.
                                Configuration.DanceFieldCount_Bookmark++;
                                break;
                            case "Category":
                            case "Category2":
                            case "Category3":
                            case "Category4":
                                // Same narrowing rule as the bookmark group, over up to four
                                // category columns.
                                if (Configuration.DanceFieldCount_Category == 0)
                                {
                                    Configuration.MaxLength_Dance_Category = size;
                                    Configuration.AllowZeroLength_Dance_Category = allowZeroLength;
                                }
                                else
                                {
                                    Configuration.MaxLength_Dance_Category =
                                        Math.Min(Configuration.MaxLength_Dance_Category, size);
                                    Configuration.AllowZeroLength_Dance_Category &= allowZeroLength;
                                }

                                Configuration.DanceFieldCount_Category++;
                                break;
                            case "Choreographer":
                                // Unlike the groups, Choreographer is counted, but its size and
                                // flag are simply overwritten, not combined.
                                Configuration.DanceFieldCount_Choreographer++;
                                Configuration.MaxLength_Dance_Choreographer = size;
                                Configuration.AllowZeroLength_Dance_Choreographer = allowZeroLength;
                                break;
                            case "Comments":
                                Configuration.MaxLength_Dance_Comments = size;
                                Configuration.AllowZeroLength_Dance_Comments = allowZeroLength;
                                break;
                            case "CueCardFile":
                                Configuration.MaxLength_Dance_CueCardFileName = size;
                                Configuration.AllowZeroLength_Dance_CueCardFileName = allowZeroLength;
                                break;
                            case "DanceSoundFile":
                                Configuration.MaxLength_Dance_MusicFileName = size;
                                Configuration.AllowZeroLength_Dance_MusicFileName = allowZeroLength;
                                break;
                            case "DateAdded":
                                Configuration.DanceHasField_DateAdded = true;
                                break;
                            case "LastModified":
                                Configuration.DanceHasField_LastModified = true;
                                break;
                            case "FullCuesPath":
                                Configuration.MaxLength_Dance_CueSheetFileName = size;
                                Configuration.AllowZeroLength_Dance_CueSheetFileName = allowZeroLength;
                                break;
                            case "Name":
                                Configuration.MaxLength_Dance_Name = size;
                                Configuration.AllowZeroLength_Dance_Name = allowZeroLength;
                                break;
                            case "Phase":
                                Configuration.MaxLength_Dance_PhaseNumeric = size;
                                Configuration.AllowZeroLength_Dance_PhaseNumeric = allowZeroLength;
                                break;
                            case "Speed":
                                Configuration.MaxLength_Dance_PlaySpeed = size;
                                Configuration.AllowZeroLength_Dance_PlaySpeed = allowZeroLength;
                                break;
                            // A text Plus column keeps its Jet flag. A numeric one is recorded as
                            // allowing zero length, so an Integer column yields true whatever the
                            // property returned.
                            case "Plus": // This changes from string to integer so need to determine type
                                Configuration.MaxLength_Dance_PlusCount = size;
                                if (type == typeof(string))
                                {
                                    Configuration.AllowZeroLength_Dance_PlusCount = allowZeroLength;
                                }
                                else
                                {
                                    Configuration.AllowZeroLength_Dance_PlusCount = true;
                                }

                                break;
                            case "Plus1":
                            case "Plus2":
                                // Same narrowing rule over Plus1 and Plus2.
                                if (Configuration.DanceFieldCount_PlusFigure == 0)
                                {
                                    Configuration.MaxLength_Dance_PlusFigure = size;
                                    Configuration.AllowZeroLength_Dance_PlusFigure = allowZeroLength;
                                }
                                else
                                {
                                    Configuration.MaxLength_Dance_PlusFigure =
                                        Math.Min(Configuration.MaxLength_Dance_PlusFigure, size);
                                    Configuration.AllowZeroLength_Dance_PlusFigure &= allowZeroLength;
                                }

                                Configuration.DanceFieldCount_PlusFigure++;
                                break;
                            case "QFileName":
                                Configuration.MaxLength_Dance_VoiceCuesFileName = size;
                                Configuration.AllowZeroLength_Dance_VoiceCuesFileName = allowZeroLength;
                                break;
                            case "Rhythm":
                            case "Rhythm2":
                            case "Rhythm3":
                                // Same narrowing rule over up to three rhythm columns.
                                if (Configuration.DanceFieldCount_Rhythm == 0)
                                {
                                    Configuration.MaxLength_Dance_Rhythm = size;
                                    Configuration.AllowZeroLength_Dance_Rhythm = allowZeroLength;
                                }
                                else
                                {
                                    Configuration.MaxLength_Dance_Rhythm =
                                        Math.Min(Configuration.MaxLength_Dance_Rhythm, size);
                                    Configuration.AllowZeroLength_Dance_Rhythm &= allowZeroLength;
                                }

                                Configuration.DanceFieldCount_Rhythm++;
                                break;
                            case "SigFig1":
                            case "SigFig2":
                            case "SigFig3":
                            case "SigFig4":
                                // Same narrowing rule over up to four notable-figure columns.
                                if (Configuration.DanceFieldCount_NotableFigure == 0)
                                {
                                    Configuration.MaxLength_Dance_NotableFigure = size;
                                    Configuration.AllowZeroLength_Dance_NotableFigure = allowZeroLength;
                                }
                                else
                                {
                                    Configuration.MaxLength_Dance_NotableFigure =
                                        Math.Min(Configuration.MaxLength_Dance_NotableFigure, size);
                                    Configuration.AllowZeroLength_Dance_NotableFigure &= allowZeroLength;
                                }

                                Configuration.DanceFieldCount_NotableFigure++;
                                break;
                            case "SongTitle":
                                Configuration.DanceHasField_SongTitle = true;
                                Configuration.MaxLength_Dance_SongTitle = size;
                                Configuration.AllowZeroLength_Dance_SongTitle = allowZeroLength;
                                break;
                            // Same type test as Plus: a non-text Unphased column is recorded as
                            // allowing zero length.
                            case "Unphased":
                                Configuration.MaxLength_Dance_UnphasedCount = size;
                                if (type == typeof(string))
                                {
                                    Configuration.AllowZeroLength_Dance_UnphasedCount = allowZeroLength;
                                }
                                else
                                {
                                    Configuration.AllowZeroLength_Dance_UnphasedCount = true;
                                }

                                break;
                            case "VideoFile":
                                Configuration.DanceHasField_VideoFile = true;
                                Configuration.MaxLength_Dance_VideoFile = size;
                                Configuration.AllowZeroLength_Dance_VideoFile = allowZeroLength;
                                break;
                            case "HallOfFame":
                                Configuration.DanceHasField_HallOfFame = true;
                                break;
                            case "GoldenClassic":
                                Configuration.DanceHasField_GoldenClassic = true;
                                break;
                            case "ReleaseDate":
                                Configuration.DanceHasField_ReleaseDate = true;
                                break;
                            case "SubPhase":
                                Configuration.DanceHasField_SubPhase = true;
                                break;
                            case "StandardizedCueSheet":
                                Configuration.DanceHasField_StandardizedCueSheet = true;
                                Configuration.MaxLength_Dance_StandardizedCueSheet = size;
                                Configuration.AllowZeroLength_Dance_StandardizedCueSheet = allowZeroLength;
                                break;
                            case "MusicDuration":
                                Configuration.DanceHasField_MusicDuration = true;
                                break;
                            case "VoiceIntrosFile":
                                Configuration.DanceHasField_VoiceIntrosFile = true;
                                Configuration.MaxLength_Dance_VoiceIntrosFile = size;
                                Configuration.AllowZeroLength_Dance_VoiceIntrosFile = allowZeroLength;
                                break;
                            case "StarsRating":
                                Configuration.DanceHasField_StarsRating = true;
                                break;
                            case "AlwaysUnmuteVoiceCues":
                                Configuration.DanceHasField_AlwaysUnmuteVoiceCues = true;
                                break;
                            case "MusicStartOffset":
                                Configuration.DanceHasField_MusicStartOffset = true;
                                break;
                            case "SongID":
                                Configuration.DanceHasField_SongID = true;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Halls table into the Venue settings. Only ContactEmail also sets a presence
        /// flag; for the other named columns, a missing column leaves its size and flag untouched.
        /// </summary>
        private void DetermineHallsTableConfiguration()
        {
            using (var readVenuesCommand = new OleDbCommand("select * from Halls", DatabaseConnection))
            {
                using (var schemaReader = readVenuesCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    var tableSchema = schemaReader.GetSchemaTable();
                    var columnName = tableSchema.Columns["ColumnName"];
                    var columnSize = tableSchema.Columns["ColumnSize"];
                    foreach (DataRow row in tableSchema.Rows)
                    {
                        var name = row[columnName].ToString();
                        var size = (int) row[columnSize];
                        bool allowZeroLength = (bool) GetAdoxColumnProperty("Halls", name, "Jet OLEDB:Allow Zero Length");
                        switch (name)
                        {
                            case "Name":
                                Configuration.MaxLength_Venue_Name = size;
                                Configuration.AllowZeroLength_Venue_Name = allowZeroLength;
                                break;
                            case "Address":
                                Configuration.MaxLength_Venue_Address = size;
                                Configuration.AllowZeroLength_Venue_Address = allowZeroLength;
                                break;
                            case "Contact":
                                Configuration.MaxLength_Venue_ContactName = size;
                                Configuration.AllowZeroLength_Venue_ContactName = allowZeroLength;
                                break;
                            case "Phone":
                                Configuration.MaxLength_Venue_Phone = size;
                                Configuration.AllowZeroLength_Venue_Phone = allowZeroLength;
                                break;
                            case "Notes":
                                Configuration.MaxLength_Venue_Notes = size;
                                Configuration.AllowZeroLength_Venue_Notes = allowZeroLength;
                                break;
                            case "Address2":
                                Configuration.MaxLength_Venue_AddressContinued = size;
                                Configuration.AllowZeroLength_Venue_AddressContinued = allowZeroLength;
                                break;
                            case "HallName":
                                Configuration.MaxLength_Venue_HallName = size;
                                Configuration.AllowZeroLength_Venue_HallName = allowZeroLength;
                                break;
                            case "ContactPhone":
                                Configuration.MaxLength_Venue_ContactPhone = size;
                                Configuration.AllowZeroLength_Venue_ContactPhone = allowZeroLength;
                                break;
                            case "ContactEmail":
                                Configuration.VenueHasField_ContactEmail = true;
                                Configuration.MaxLength_Venue_ContactEmail = size;
                                Configuration.AllowZeroLength_Venue_ContactEmail = allowZeroLength;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Rhythms table. Presence flags come from BeatsPerMeasure, BeatsPerMinute and
        /// ID; the startup beats scan in OpenDatabase depends on the BeatsPerMeasure flag.
        /// </summary>
        private void DetermineRhythmsTableConfiguration()
        {
            using (var readRhythmsCommand = new OleDbCommand("select * from Rhythms", DatabaseConnection))
            {
                using (var schemaReader = readRhythmsCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    var tableSchema = schemaReader.GetSchemaTable();
                    var columnName = tableSchema.Columns["ColumnName"];
                    var columnSize = tableSchema.Columns["ColumnSize"];
                    foreach (DataRow row in tableSchema.Rows)
                    {
                        var name = row[columnName].ToString();
                        var size = (int) row[columnSize];
                        bool allowZeroLength = (bool) GetAdoxColumnProperty("Rhythms", name, "Jet OLEDB:Allow Zero Length");
                        switch (name)
                        {
                            case "Rhythm":
                                Configuration.MaxLength_Rhythm_Name = size;
                                Configuration.AllowZeroLength_Rhythm_Name = allowZeroLength;
                                break;
                            case "Abbreviation":
                                // Never below 2: a 1-character column records 2, while a
                                // 10-character column records 10.
                                Configuration.MaxLength_Rhythm_Abbreviation = Math.Max(2, size);
                                Configuration.AllowZeroLength_Rhythm_Abbreviation = allowZeroLength;
                                break;
                            case "BeatsPerMeasure":
                                Configuration.RhythmHasField_BeatsPerMeasure = true;
                                break;
                            case "BeatsPerMinute":
                                Configuration.RhythmHasField_BeatsPerMinute = true;
                                Configuration.MaxLength_Rhythm_BeatsPerMinute = size;
                                Configuration.AllowZeroLength_Rhythm_BeatsPerMinute = allowZeroLength;
                                break;
                            case "ID":
                                Configuration.RhythmHasField_ID = true;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the DanceLog table only for the presence of two columns; unlike the other tables,
        /// it makes no zero-length property lookups.
        /// </summary>
        private void DetermineHistoryTableConfiguration()
        {
            using (var readHistoryCommand = new OleDbCommand("select * from DanceLog", DatabaseConnection))
            {
                using (var schemaReader = readHistoryCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    var tableSchema = schemaReader.GetSchemaTable();
                    var columnName = tableSchema.Columns["ColumnName"];
                    var columnSize = tableSchema.Columns["ColumnSize"];
                    foreach (DataRow row in tableSchema.Rows)
                    {
                        // ReSharper disable once UnusedVariable
                        var size = (int) row[columnSize];
                        switch (row[columnName].ToString())
                        {
                            case "WasTaught":
                                Configuration.HistoryHasField_WasTaught = true;
                                break;
                            case "WasReviewed":
                                Configuration.HistoryHasField_WasReviewed = true;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the provider's Indexes schema rowset rather than a query. A restriction array of
        /// three nulls applies no filter, so every index in the database is returned.
        /// </summary>
        private void DetermineFixesNeededTableConfiguration()
        {
            object[] schemaRestrictions = new object[3];
            using (DataTable indexesTable =
                DatabaseConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Indexes, schemaRestrictions))
            {
                foreach (DataRow row in indexesTable.Rows)
                {
                    // Ordinal 2 of the OLE DB INDEXES rowset is TABLE_NAME.
                    var tableName = row[2].ToString();
                    if (tableName == "FixesNeeded")
                    {
                        // Finds the COLUMN_NAME column by name. Each index row names one indexed
                        // column, so any index that includes DanceId sets the flag.
                        foreach (DataColumn column in indexesTable.Columns)
                        {
                            if (column.ColumnName == "COLUMN_NAME")
                            {
                                if ((string) row[column] == "DanceId")
                                {
                                    Configuration.FixesNeededField_DanceId_IsIndexed = true;
                                    // The break leaves only the column loop; the remaining index
                                    // rows are still scanned, and the flag stays true.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records size and zero-length settings for the transmitter name and code columns of
        /// RemoteCodes; other columns are ignored.
        /// </summary>
        private void DetermineRemoteCodesTableConfiguration()
        {
            using (var readRemoteCodesCommand = new OleDbCommand("select * from RemoteCodes", DatabaseConnection))
            {
                using (var schemaReader = readRemoteCodesCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    var tableSchema = schemaReader.GetSchemaTable();
                    var columnName = tableSchema.Columns["ColumnName"];
                    var columnSize = tableSchema.Columns["ColumnSize"];
                    foreach (DataRow row in tableSchema.Rows)
                    {
                        var name = row[columnName].ToString();
                        var size = (int) row[columnSize];
                        bool allowZeroLength = (bool) GetAdoxColumnProperty("RemoteCodes", name, "Jet OLEDB:Allow Zero Length");
                        switch (name)
                        {
                            case "XmtrName":
                                Configuration.MaxLength_RemoteCodes_TransmitterName = size;
                                Configuration.AllowZeroLength_RemoteCodes_TransmitterName = allowZeroLength;
                                break;
                            case "Code":
                                Configuration.MaxLength_RemoteCodes_Code = size;
                                Configuration.AllowZeroLength_RemoteCodes_Code = allowZeroLength;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the ShortDescription column of BugReports is recorded.
        /// </summary>
        private void DetermineBugReportsTableConfiguration()
        {
            using (var readBugReportsCommand = new OleDbCommand("select * from BugReports", DatabaseConnection))
            {
                using (var schemaReader = readBugReportsCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    var tableSchema = schemaReader.GetSchemaTable();
                    var columnName = tableSchema.Columns["ColumnName"];
                    var columnSize = tableSchema.Columns["ColumnSize"];
                    foreach (DataRow row in tableSchema.Rows)
                    {
                        var name = row[columnName].ToString();
                        var size = (int) row[columnSize];
                        bool allowZeroLength = (bool) GetAdoxColumnProperty("BugReports", name, "Jet OLEDB:Allow Zero Length");
                        switch (name)
                        {
                            case "ShortDescription":
                                Configuration.MaxLength_BugReports_ShortDescription = size;
                                Configuration.AllowZeroLength_BugReports_ShortDescription = allowZeroLength;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs even when no connection exists. DatabaseFileName is not cleared here.
        /// </summary>
        public override void CloseDatabase()
        {
            Log.Information("Database: CloseDatabase: {@File}", DatabaseFileName);
            if (DatabaseConnection != null)
            {
                DisconnectFromDatabase();
            }
        }

        /// <summary>
        /// OpenDatabase calls this right after ClearAllDatabaseData. The table reads run first and
        /// the two AppContext list builds run last.
        /// </summary>
        public void ReadDanceDatabase()
        {
            Log.Information("Database: Reading database");
            PopulateRhythmLists();
            ReadCategoryTable();
            PopulateVenueList();
            PopulateDanceSelectionList();
            PopulateHistoryList();
            PopulateRemoteCommandSetList();
            this.AppContext.PopulateChoreographerList();
            this.AppContext.PopulateCategoryList();
        }
    }
}
