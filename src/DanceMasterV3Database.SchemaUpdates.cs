using System;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Input;
using Serilog;

namespace DanceWizard
{
  public partial class DanceMasterV3Database : DanceDatabase
  {
    /// <summary>
    /// Adds new fields & tables that support later-version DM & DW features.
    /// </summary>
    /// <param name="skipWriteAccessPrompt">
    /// If true, don't show the "this will update your database" prompt before performing the update; if false, show that
    /// prompt and cancel the update if the user clicks no.
    /// </param>
    public override bool UpdateDatabaseSchema(bool skipWriteAccessPrompt)
    {
      bool result = true;

      if (!skipWriteAccessPrompt)
      {
        string userMessage = "This will update your database to support DanceWizard features.\nDo you want to proceed?";
        // Declining returns false before the cursor is changed or the database is touched.
        bool promptResult = PromptForDatabaseWrite(null, userMessage);
        if (promptResult == false)
        {
          return false;
        }
      }

      // The wait cursor covers the whole schema run, including the chained zero-length pass, and
      // is cleared afterwards whatever the result.
      Mouse.OverrideCursor = Cursors.Wait;

      result = UpdateDatabaseSchema();

      Mouse.OverrideCursor = null;

      return result;
    }
 
    /// <summary>
    /// Configures the database to allow zero-length fields, if they're not already configured to allow that.
    /// </summary>
    /// <param name="skipWriteAccessPrompt">
    /// If true, don't show the "this will update your database" prompt before performing the update; if false, show that
    /// prompt and cancel the update if the user clicks no.
    /// </param>
    public override bool UpdateDatabaseAllowZeroLength(bool skipWriteAccessPrompt)
    {
      bool result = true;

      if (!skipWriteAccessPrompt)
      {
        string userMessage = "This will update your database to fix some misconfigured fields.\nDo you want to proceed?";
        bool promptResult = PromptForDatabaseWrite(null, userMessage);
        if (promptResult == false)
        {
          return false;
        }
      }

      // The wait cursor is shown for the whole run and cleared afterwards whatever the result.
      Mouse.OverrideCursor = Cursors.Wait;

      result = UpdateDatabaseAllowZeroLength();

      Mouse.OverrideCursor = null;

      return result;
    }

    /// <summary>
    /// Updates the database schema to support the long field limits.
    /// </summary>
    /// <param name="skipWriteAccessPrompt">
    /// If true, don't show the "this will update your database" prompt before performing the update; if false, show that
    /// prompt and cancel the update if the user clicks no.
    /// </param>
    public override bool UpdateDatabaseFieldSizes(bool skipWriteAccessPrompt)
    {
      bool result = true;

      if (!skipWriteAccessPrompt)
      {
        string userMessage = "This will update your database to increase field sizes.\nDo you want to proceed?";
        bool promptResult = PromptForDatabaseWrite(null, userMessage);
        if (promptResult == false)
        {
          return false;
        }
      }

      // Every listed column is altered on each call, so the wait cursor covers the full run.
      Mouse.OverrideCursor = Cursors.Wait;

      result = UpdateDatabaseFieldSizes();

      Mouse.OverrideCursor = null;

      return result;
    }

    /// <summary>
    /// Adds new fields & tables that support later-version DM & DW features. DOES NOT PROMPT. Caller must verify
    /// write access before calling.
    /// </summary>
    /// <returns>True if successful, false if failed.</returns>
    private bool UpdateDatabaseSchema()
    {
      // Every step below is guarded by result, so the first failure skips all later steps and is
      // returned. Each step is also skipped when Configuration says the field or table already
      // exists. A later call therefore resumes at the step that failed instead of repeating
      // finished ones.
      bool result = true;

      Log.Information("Database: UpdateDatabaseSchema: Starting");

      //
      // Dances Table fields
      //

      if (result && (Configuration.DanceHasField_Artist == false))
      {
        // Each call passes true because the public overload has already asked the user, or the
        // caller has verified write access.
        result = AddDanceField_Artist(true);
      }

      if (result && (Configuration.DanceHasField_DateAdded == false))
      {
        result = AddDanceField_DateAdded(true);
      }

      if (result && (Configuration.DanceHasField_LastModified == false))
      {
        result = AddDanceField_LastModified(true);
      }

      if (result && (Configuration.DanceHasField_SongTitle == false))
      {
        result = AddDanceField_SongTitle(true);
      }

      if (result && (Configuration.DanceHasField_VideoFile == false))
      {
        result = AddDanceField_VideoFile(true);
      }

      if (result && (Configuration.DanceHasField_HallOfFame == false))
      {
        result = AddDanceField_HallOfFame(true);
      }

      if (result && (Configuration.DanceHasField_GoldenClassic == false))
      {
        result = AddDanceField_GoldenClassic(true);
      }

      if (result && (Configuration.DanceHasField_ReleaseDate == false))
      {
        result = AddDanceField_ReleaseDate(true);
      }

      if (result && (Configuration.DanceHasField_SubPhase == false))
      {
        result = AddDanceField_SubPhase(true);
      }

      if (result && (Configuration.DanceHasField_StandardizedCueSheet == false))
      {
        result = AddDanceField_StandardizedCueSheet(true);
      }

      if (result && (Configuration.DanceHasField_MusicDuration == false))
      {
        result = AddDanceField_MusicDuration(true);
      }

      // VoiceIntrosFile is added only when incomplete features are enabled. Otherwise its
      // Configuration flag stays false and this step is skipped on every run.
      if (AppSettings.EnableIncompleteFeatures)
      {
        if (result && (Configuration.DanceHasField_VoiceIntrosFile == false))
        {
          result = AddDanceField_VoiceIntrosFile(true);
        }
      }

      if (result && (Configuration.DanceHasField_StarsRating == false))
      {
        result = AddDanceField_StarsRating(true);
      }

      if (result && (Configuration.DanceHasField_AlwaysUnmuteVoiceCues == false))
      {
        result = AddDanceField_AlwaysUnmuteVoiceCues(true);
      }

      if (result && (Configuration.DanceHasField_MusicStartOffset == false))
      {
        result = AddDanceField_MusicStartOffset(true);
      }
      //
      // Categories Table fields
      //

      if (result && (Configuration.CategoryHasField_ID == false))
      {
        result = AddCategoryField_ID(true);
      }

      //
      // History Table fields
      //

      if (result && (Configuration.HistoryHasField_WasTaught == false))
      {
        result = AddHistoryField_WasTaught(true);
      }

      if (result && (Configuration.HistoryHasField_WasReviewed == false))
      {
        result = AddHistoryField_WasReviewed(true);
      }

      //
      // Rhythms Table fields
      //

      if (result && (Configuration.RhythmHasField_BeatsPerMeasure == false))
      {
        result = AddRhythmField_BeatsPerMeasure(true);
      }

      if (result && (Configuration.RhythmHasField_BeatsPerMinute == false))
      {
        result = AddRhythmField_BeatsPerMinute(true);
      }

      if (result && (Configuration.RhythmHasField_ID == false))
      {
        result = AddRhythmField_ID(true);
      }

      //
      // Venues Table fields
      //

      if (result && (Configuration.VenueHasField_ContactEmail == false))
      {
        result = AddVenueField_ContactEmail(true);
      }

      //
      // New Tables
      //

      if (result && (Configuration.HasTable_FixesNeeded == false))
      {
        // The new tables are created after all column additions and before the zero-length pass,
        // which changes BugReports columns.
        result = AddFixesNeededTable(true);
      }

      if (result && (Configuration.HasTable_BugReports == false))
      {
        result = AddBugReportsTable(true);
      }

      // This line is logged even when a step failed, so result is the only record of the outcome.
      Log.Information("Database: UpdateDatabaseSchema: Completed");

      // If we finished the table migration, also run the allow-zero-length migration when any fields still need fixing
      if ((result == true) && (Configuration.DatabaseAllowZeroLengthSummary != DatabaseAllowZeroLengthSummary.NoFieldsNeedFixing))
      {
        // The zero-length pass runs only after every column and table above was added. It also
        // touches columns created there, such as the BugReports fields. It is skipped when the
        // summary reports nothing to fix, and its result replaces the schema result, so a failure
        // here makes the whole update return false.
        result = UpdateDatabaseAllowZeroLength();
      }

      return result;
    }

    /// <summary>
    /// Configures the database to allow zero-length fields, if they're not already configured to allow that.
    /// </summary>
    private bool UpdateDatabaseAllowZeroLength()
    {
      // Only fields whose Configuration flag is false are changed, so repeated calls redo no
      // finished work.
      bool result = true;

      Log.Information("Database: UpdateDatabaseAllowZeroLength: Starting");

      // Dance title
      if (result && (Configuration.AllowZeroLength_Dance_Name == false))
      {
        // A Configuration flag is set only after its field succeeds. A failure leaves the flag
        // false, stops every later field, and the next run retries from this point.
        result = EnableAllowZeroLength("Dances", "Name");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_Name = true;
        }
      }

      // Dance choreographer
      if (result && (Configuration.AllowZeroLength_Dance_Choreographer == false))
      {
        result = EnableAllowZeroLength("Dances", "Choreographer");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_Choreographer = true;
        }
      }

      // Dance song info
      if (result && (Configuration.AllowZeroLength_Dance_SongTitle == false))
      {
        result = EnableAllowZeroLength("Dances", "SongTitle");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_SongTitle = true;
        }
      }

      // Dance artist
      if (result && (Configuration.AllowZeroLength_Dance_Artist == false))
      {
        result = EnableAllowZeroLength("Dances", "Artist");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_Artist = true;
        }
      }

      // Dance video file
      if (result && (Configuration.AllowZeroLength_Dance_VideoFile == false))
      {
        result = EnableAllowZeroLength("Dances", "VideoFile");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_VideoFile = true;
        }
      }

      // Dance standardized cue sheet
      if (result && (Configuration.AllowZeroLength_Dance_StandardizedCueSheet == false))
      {
        result = EnableAllowZeroLength("Dances", "StandardizedCueSheet");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_StandardizedCueSheet = true;
        }
      }

      // Dance comments
      if (result && (Configuration.AllowZeroLength_Dance_Comments == false))
      {
        result = EnableAllowZeroLength("Dances", "Comments");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_Comments = true;
        }
      }

      // Dance rhythm and sub-rhythms
      if (result && (Configuration.AllowZeroLength_Dance_Rhythm == false))
      {
        // The first rhythm column has no number, and the others are Rhythm2 and Rhythm3. The flag
        // covers all three, so it is set only if every one succeeds. After a partial failure, a
        // retry repeats the columns that already succeeded.
        result = EnableAllowZeroLength("Dances", "Rhythm");
        // The loop condition includes result, so it stops at the first failing column.
        for (int rhythmIndex = 2; (result == true) && (rhythmIndex <= 3); rhythmIndex++)
        {
          result = EnableAllowZeroLength("Dances", "Rhythm" + rhythmIndex.ToString());
        }
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_Rhythm = true;
        }
      }

      // Dance phase
      if (result && (Configuration.AllowZeroLength_Dance_PhaseNumeric == false))
      {
        // The Phase, Plus and Unphased columns are named differently from their Configuration
        // flags.
        result = EnableAllowZeroLength("Dances", "Phase");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_PhaseNumeric = true;
        }
      }

      // Dance plus count
      if (result && (Configuration.AllowZeroLength_Dance_PlusCount == false))
      {
        result = EnableAllowZeroLength("Dances", "Plus");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_PlusCount = true;
        }
      }

      // Dance unphased count
      if (result && (Configuration.AllowZeroLength_Dance_UnphasedCount == false))
      {
        result = EnableAllowZeroLength("Dances", "Unphased");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_UnphasedCount = true;
        }
      }

      // Dance plus figures
      if (result && (Configuration.AllowZeroLength_Dance_PlusFigure == false))
      {
        // Plus1 and Plus2 hold figures. The "Plus" column handled above is the count column, not
        // the first of this set.
        for (int figureIndex = 1; (result == true) && (figureIndex <= 2); figureIndex++)
        {
          result = EnableAllowZeroLength("Dances", "Plus" + figureIndex.ToString());
        }
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_PlusFigure = true;
        }
      }

      // Dance notable figures
      if (result && (Configuration.AllowZeroLength_Dance_NotableFigure == false))
      {
        for (int figureIndex = 1; (result == true) && (figureIndex <= 4); figureIndex++)
        {
          result = EnableAllowZeroLength("Dances", "SigFig" + figureIndex.ToString());
        }
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_NotableFigure = true;
        }
      }

      // Dance Music filename
      if (result && (Configuration.AllowZeroLength_Dance_MusicFileName == false))
      {
        result = EnableAllowZeroLength("Dances", "DanceSoundFile");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_MusicFileName = true;
        }
      }

      // Dance Cue Card filename
      if (result && (Configuration.AllowZeroLength_Dance_CueCardFileName == false))
      {
        result = EnableAllowZeroLength("Dances", "CueCardFile");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_CueCardFileName = true;
        }
      }

      // Dance Voice Cues filename
      if (result && (Configuration.AllowZeroLength_Dance_VoiceCuesFileName == false))
      {
        // The voice cues file is stored in the QFileName column.
        result = EnableAllowZeroLength("Dances", "QFileName");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_VoiceCuesFileName = true;
        }
      }

      // Dance Voice Intros filename
      if (result && (Configuration.AllowZeroLength_Dance_VoiceIntrosFile == false))
      {
        result = EnableAllowZeroLength("Dances", "VoiceIntrosFile");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_VoiceIntrosFile = true;
        }
      }

      // Dance Cue Sheet filename
      if (result && (Configuration.AllowZeroLength_Dance_CueSheetFileName == false))
      {
        result = EnableAllowZeroLength("Dances", "FullCuesPath");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_CueSheetFileName = true;
        }
      }

      // Dance Play Speed
      if (result && (Configuration.AllowZeroLength_Dance_PlaySpeed == false))
      {
        result = EnableAllowZeroLength("Dances", "Speed");
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_PlaySpeed = true;
        }
      }

      // Dance category and sub-categories
      if (result && (Configuration.AllowZeroLength_Dance_Category == false))
      {
        // The first category column has no number, and the others are Category2 to Category4. The
        // flag is set only when all four succeed.
        result = EnableAllowZeroLength("Dances", "Category");
        for (int categoryIndex = 2; (result == true) && (categoryIndex <= 4); categoryIndex++)
        {
          result = EnableAllowZeroLength("Dances", "Category" + categoryIndex.ToString());
        }
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_Category = true;
        }
      }

      // Dance bookmark names
      if (result && (Configuration.AllowZeroLength_Dance_BookmarkName == false))
      {
        // Nine bookmark columns, BM1Name to BM9Name, are covered by one flag.
        for (int bookmarkIndex = 1; (result == true) && (bookmarkIndex <= 9); bookmarkIndex++)
        {
          result = EnableAllowZeroLength("Dances", "BM" + bookmarkIndex.ToString() + "Name");
        }
        if (result == true)
        {
          Configuration.AllowZeroLength_Dance_BookmarkName = true;
        }
      }

      // Category name
      if (result && (Configuration.AllowZeroLength_Category_Name == false))
      {
        result = EnableAllowZeroLength("Categories", "Category");
        if (result == true)
        {
          Configuration.AllowZeroLength_Category_Name = true;
        }
      }

      // Rhythm name
      if (result && (Configuration.AllowZeroLength_Rhythm_Name == false))
      {
        result = EnableAllowZeroLength("Rhythms", "Rhythm");
        if (result == true)
        {
          Configuration.AllowZeroLength_Rhythm_Name = true;
        }
      }

      // Rhythm abbreviation
      if (result && (Configuration.AllowZeroLength_Rhythm_Abbreviation == false))
      {
        result = EnableAllowZeroLength("Rhythms", "Abbreviation");
        if (result == true)
        {
          Configuration.AllowZeroLength_Rhythm_Abbreviation = true;
        }
      }

      // Rhythm music tempo
      if (result && (Configuration.AllowZeroLength_Rhythm_BeatsPerMinute == false))
      {
        result = EnableAllowZeroLength("Rhythms", "BeatsPerMinute");
        if (result == true)
        {
          Configuration.AllowZeroLength_Rhythm_BeatsPerMinute = true;
        }
      }

      // Venue name
      if (result && (Configuration.AllowZeroLength_Venue_Name == false))
      {
        // Venue data lives in the Halls table.
        result = EnableAllowZeroLength("Halls", "Name");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_Name = true;
        }
      }

      // Venue address
      if (result && (Configuration.AllowZeroLength_Venue_Address == false))
      {
        result = EnableAllowZeroLength("Halls", "Address");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_Address = true;
        }
      }

      // Venue contact name
      if (result && (Configuration.AllowZeroLength_Venue_ContactName == false))
      {
        result = EnableAllowZeroLength("Halls", "Contact");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_ContactName = true;
        }
      }

      // Venue phone
      if (result && (Configuration.AllowZeroLength_Venue_Phone == false))
      {
        result = EnableAllowZeroLength("Halls", "Phone");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_Phone = true;
        }
      }

      // Venue notes
      if (result && (Configuration.AllowZeroLength_Venue_Notes == false))
      {
        result = EnableAllowZeroLength("Halls", "Notes");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_Notes = true;
        }
      }

      // Venue address continued
      if (result && (Configuration.AllowZeroLength_Venue_AddressContinued == false))
      {
        result = EnableAllowZeroLength("Halls", "Address2");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_AddressContinued = true;
        }
      }

      // Venue hall name
      if (result && (Configuration.AllowZeroLength_Venue_HallName == false))
      {
        result = EnableAllowZeroLength("Halls", "HallName");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_HallName = true;
        }
      }

      // Venue contact phone
      if (result && (Configuration.AllowZeroLength_Venue_ContactPhone == false))
      {
        result = EnableAllowZeroLength("Halls", "ContactPhone");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_ContactPhone = true;
        }
      }

      // Venue contact email
      if (result && (Configuration.AllowZeroLength_Venue_ContactEmail == false))
      {
        result = EnableAllowZeroLength("Halls", "ContactEmail");
        if (result == true)
        {
          Configuration.AllowZeroLength_Venue_ContactEmail = true;
        }
      }

      // Bug Reports GUID
      if (result && (Configuration.AllowZeroLength_BugReports_Guid == false))
      {
        result = EnableAllowZeroLength("BugReports", "Guid");
        if (result == true)
        {
          Configuration.AllowZeroLength_BugReports_Guid = true;
        }
      }

      // Bug Reports ShortDescription
      if (result && (Configuration.AllowZeroLength_BugReports_ShortDescription == false))
      {
        result = EnableAllowZeroLength("BugReports", "ShortDescription");
        if (result == true)
        {
          Configuration.AllowZeroLength_BugReports_ShortDescription = true;
        }
      }

      // Remote Codes XmtrName
      if (result && (Configuration.AllowZeroLength_RemoteCodes_TransmitterName == false))
      {
        result = EnableAllowZeroLength("RemoteCodes", "XmtrName");
        if (result == true)
        {
          Configuration.AllowZeroLength_RemoteCodes_TransmitterName = true;
        }
      }
      
      // Remote Codes Code
      if (result && (Configuration.AllowZeroLength_RemoteCodes_Code == false))
      {
        result = EnableAllowZeroLength("RemoteCodes", "Code");
        if (result == true)
        {
          // Each RemoteCodes flag is set only after its own field succeeds, like every other field
          // in this pass.
          Configuration.AllowZeroLength_RemoteCodes_Code = true;
        }
      }

      Log.Information("Database: UpdateDatabaseAllowZeroLength: Completed");

      return result;
    }

    /// <summary>
    /// Updates the database schema to support the long field limits.
    /// </summary>
    private bool UpdateDatabaseFieldSizes()
    {
      // Unlike the other passes, no Configuration check skips a column here. Every listed column
      // is resized on each call, and only a failure stops the run.
      bool result = true;

      Log.Information("Database: UpdateDatabaseFieldSizes: Starting");

      // Dance title
      if (result)
      {
        // The type string is built from the limit; a limit of 100, for example, gives "TEXT(100)".
        // The recorded maximum length is updated only after the column change succeeds.
        result = UpdateColumnInDatabaseTable("Dances", "Name", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Name), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_Name = DatabaseFieldLimits.MaxLength_Dance_Name;
      }
      // Dance choreographer
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "Choreographer", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Choreographer), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_Choreographer = DatabaseFieldLimits.MaxLength_Dance_Choreographer;
      }

      // Dance plus figures
      for (int figureIndex = 1; figureIndex <= 2; figureIndex++)
      {
        string columnName = string.Format("Plus{0}", figureIndex);
        // result is checked inside the loop, so after a failure the remaining iterations do
        // nothing. The limit after the loop is recorded only if every column succeeded.
        if (result)
        {
          result = UpdateColumnInDatabaseTable("Dances", columnName, string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_PlusFigure), true);
        }
      }
      if (result)
      {
        Configuration.MaxLength_Dance_PlusFigure = DatabaseFieldLimits.MaxLength_Dance_PlusFigure;
      }

      // Dance notable figures
      for (int figureIndex = 1; figureIndex <= 4; figureIndex++)
      {
        string columnName = string.Format("SigFig{0}", figureIndex);
        if (result)
        {
          result = UpdateColumnInDatabaseTable("Dances", columnName, string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_NotableFigure), true);
        }
      }
      if (result)
      {
        Configuration.MaxLength_Dance_NotableFigure = DatabaseFieldLimits.MaxLength_Dance_NotableFigure;
      }

      // Dance bookmark texts
      for (int bookmarkIndex = 1; bookmarkIndex <= 9; bookmarkIndex++)
      {
        string columnName = string.Format("BM{0}Name", bookmarkIndex);
        if (result)
        {
          result = UpdateColumnInDatabaseTable("Dances", columnName, string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_BookmarkName), true);
        }
      }
      if (result)
      {
        Configuration.MaxLength_Dance_BookmarkName = DatabaseFieldLimits.MaxLength_Dance_BookmarkName;
      }

      // Dance category and sub-categories
      for (int categoryIndex = 1; categoryIndex <= 4; categoryIndex++)
      {
        string columnName;
        // The first category column has no number, matching the naming used in the zero-length
        // pass.
        if (categoryIndex == 1)
        {
          columnName = "Category";
        }
        else
        {
          columnName = string.Format("Category{0}", categoryIndex);
        }
        if (result)
        {
          // The Dances category columns use the category name limit, so any name from the
          // Categories table fits in them.
          result = UpdateColumnInDatabaseTable("Dances", columnName, string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Category_Name), true);
        }
      }
      if (result)
      {
        Configuration.MaxLength_Category_Name = DatabaseFieldLimits.MaxLength_Category_Name;
      }

      // Dance comments
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "Comments", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Comments), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_Comments = DatabaseFieldLimits.MaxLength_Dance_Comments;
      }

      // Dance Music filename
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "DanceSoundFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_MusicFileName), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_MusicFileName = DatabaseFieldLimits.MaxLength_Dance_MusicFileName;
      }

      // Dance Cue Card filename
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "CueCardFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_CueCardFileName), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_CueCardFileName = DatabaseFieldLimits.MaxLength_Dance_CueCardFileName;
      }

      // Dance Cue Sheet path
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "FullCuesPath", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_CueSheetFileName), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_CueSheetFileName = DatabaseFieldLimits.MaxLength_Dance_CueSheetFileName;
      }

      // Dance standardized cue sheet name
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "StandardizedCueSheet", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_StandardizedCueSheet), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_StandardizedCueSheet = DatabaseFieldLimits.MaxLength_Dance_StandardizedCueSheet;
      }

      // Dance Voice Cues filename
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "QFileName", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_VoiceCuesFileName), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_VoiceCuesFileName = DatabaseFieldLimits.MaxLength_Dance_VoiceCuesFileName;
      }

      // Dance Voice Intro Cues file name
      if (AppSettings.EnableIncompleteFeatures)
      {
        if (result)
        {
          result = UpdateColumnInDatabaseTable("Dances", "VoiceIntrosFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_VoiceIntrosFile), true);
        }
        if (result)
        {
          Configuration.MaxLength_Dance_VoiceIntrosFile = DatabaseFieldLimits.MaxLength_Dance_VoiceIntrosFile;
        }
      }

      // Dance video file
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "VideoFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_VideoFile), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_VideoFile = DatabaseFieldLimits.MaxLength_Dance_VideoFile;
      }

      // Dance artist
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "Artist", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Artist), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_Artist = DatabaseFieldLimits.MaxLength_Dance_Artist;
      }

      // Dance song info
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Dances", "SongTitle", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_SongTitle), true);
      }
      if (result)
      {
        Configuration.MaxLength_Dance_SongTitle = DatabaseFieldLimits.MaxLength_Dance_SongTitle;
      }

      // Venue name
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Halls", "Name", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_Name), true);
      }
      if (result)
      {
        Configuration.MaxLength_Venue_Name = DatabaseFieldLimits.MaxLength_Venue_Name;
      }

      // Venue hall name
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Halls", "HallName", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_HallName), true);
      }
      if (result)
      {
        Configuration.MaxLength_Venue_HallName = DatabaseFieldLimits.MaxLength_Venue_HallName;
      }

      // Venue phone number
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Halls", "Phone", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_Phone), true);
      }
      if (result)
      {
        Configuration.MaxLength_Venue_Phone = DatabaseFieldLimits.MaxLength_Venue_Phone;
      }

      // Venue addresses
      for (int addressIndex = 1; addressIndex <= 2; addressIndex++)
      {
        string fieldName;

        // Address has no number and the second column is Address2, so the loop cannot just append
        // the index.
        if (addressIndex == 1)
        {
          fieldName = "Address"; // special case for first one
        }
        else
        {
          fieldName = string.Format("Address{0}", addressIndex);
        }

        if (result)
        {
          result = UpdateColumnInDatabaseTable("Halls", fieldName, string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_Address), true);
        }
      }
      if (result)
      {
        Configuration.MaxLength_Venue_Address = DatabaseFieldLimits.MaxLength_Venue_Address;
      }

      // Venue contact name
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Halls", "Contact", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_ContactName), true);
      }
      if (result)
      {
        Configuration.MaxLength_Venue_ContactName = DatabaseFieldLimits.MaxLength_Venue_ContactName;
      }

      // Venue contact phone number
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Halls", "ContactPhone", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_ContactPhone), true);
      }
      if (result)
      {
        Configuration.MaxLength_Venue_ContactPhone = DatabaseFieldLimits.MaxLength_Venue_ContactPhone;
      }

      // Venue contact email
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Halls", "ContactEmail", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_ContactEmail), true);
      }
      if (result)
      {
        Configuration.MaxLength_Venue_ContactEmail = DatabaseFieldLimits.MaxLength_Venue_ContactEmail;
      }

      // Rhythm name
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Rhythms", "Rhythm", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_Name), true);
      }
      if (result)
      {
        Configuration.MaxLength_Rhythm_Name = DatabaseFieldLimits.MaxLength_Rhythm_Name;
      }

      // Rhythm abbreviation
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Rhythms", "Abbreviation", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation), true);
      }
      if (result)
      {
        Configuration.MaxLength_Rhythm_Abbreviation = DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation;
      }

      // Rhythm beats per minute
      if (result)
      {
        result = UpdateColumnInDatabaseTable("Rhythms", "BeatsPerMinute", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_BeatsPerMinute), true);
      }
      if (result)
      {
        Configuration.MaxLength_Rhythm_BeatsPerMinute = DatabaseFieldLimits.MaxLength_Rhythm_BeatsPerMinute;
      }

      // Category name
      if (result)
      {
        // The Categories table column gets the same limit as the Dances category columns resized
        // above.
        result = UpdateColumnInDatabaseTable("Categories", "Category", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Category_Name), true);
      }
      if (result)
      {
        Configuration.MaxLength_Category_Name = DatabaseFieldLimits.MaxLength_Category_Name;
      }

      // Remote codes transmitter name
      if (result)
      {
        result = UpdateColumnInDatabaseTable("RemoteCodes", "XmtrName", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_RemoteCodes_TransmitterName), true);
      }
      if (result)
      {
        Configuration.MaxLength_RemoteCodes_TransmitterName = DatabaseFieldLimits.MaxLength_RemoteCodes_TransmitterName;
      }

      // Remote codes code
      if (result)
      {
        result = UpdateColumnInDatabaseTable("RemoteCodes", "Code", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_RemoteCodes_Code), true);
      }
      if (result)
      {
        Configuration.MaxLength_RemoteCodes_Code = DatabaseFieldLimits.MaxLength_RemoteCodes_Code;
      }

      Log.Information("Database: UpdateDatabaseFieldSizes: Completed");


      return result;
    }

    public override bool AddDanceField_DateAdded(bool skipWriteAccessPrompt)
    {
      // New rows get the current date and time by default through the Access Now() function.
      bool result = AddColumnToDatabaseTable("Dances", "DateAdded", "DATETIME DEFAULT Now()", skipWriteAccessPrompt);

      if (result)
      {
        // The existence flag is set only on success, so a failed add is retried by the next schema
        // update.
        Configuration.DanceHasField_DateAdded = true;
      }
      return result;
    }

    public override bool AddDanceField_LastModified(bool skipWriteAccessPrompt)
    {
      // No default is given, unlike DateAdded, so this value must be written by whatever edits the
      // row.
      bool result = AddColumnToDatabaseTable("Dances", "LastModified", "DATETIME", skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_LastModified = true;
      }
      return result;
    }

    public override bool AddDanceField_SongTitle(bool skipWriteAccessPrompt)
    {
      // The column is created at the current limit, so the recorded maximum length is set with the
      // existence flag. Without this, the resize pass would be the only place that records it.
      bool result = AddColumnToDatabaseTable("Dances", "SongTitle", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_SongTitle), skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_SongTitle = true;
        Configuration.MaxLength_Dance_SongTitle = DatabaseFieldLimits.MaxLength_Dance_SongTitle;
      }
      return result;
    }

    public override bool AddDanceField_Artist(bool skipWriteAccessPrompt)
    {
      bool result = AddColumnToDatabaseTable("Dances", "Artist", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Artist), skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_Artist = true;
        Configuration.MaxLength_Dance_Artist = DatabaseFieldLimits.MaxLength_Dance_Artist;
      }
      return result;
    }

    public override bool AddDanceField_VideoFile(bool skipWriteAccessPrompt)
    {
      bool result = AddColumnToDatabaseTable("Dances", "VideoFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_VideoFile), skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_VideoFile = true;
        Configuration.MaxLength_Dance_VideoFile = DatabaseFieldLimits.MaxLength_Dance_VideoFile;
      }
      return result;
    }

    public override bool AddDanceField_HallOfFame(bool skipWriteAccessPrompt)
    {
      // A BIT column stores a yes/no value and has no length, so no maximum length is recorded.
      bool result = AddColumnToDatabaseTable("Dances", "HallOfFame", "BIT", skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_HallOfFame = true;
      }
      return result;
    }

    public override bool AddDanceField_GoldenClassic(bool skipWriteAccessPrompt)
    {
      bool result = AddColumnToDatabaseTable("Dances", "GoldenClassic", "BIT", skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_GoldenClassic = true;
      }
      return result;
    }

    public override bool AddDanceField_ReleaseDate(bool skipWriteAccessPrompt)
    {
      // DATE is used here, not DATETIME as for DateAdded and LastModified.
      bool result = AddColumnToDatabaseTable("Dances", "ReleaseDate", "DATE", skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_ReleaseDate = true;
      }
      return result;
    }

    public override bool AddDanceField_SubPhase(bool skipWriteAccessPrompt)
    {
      // An INTEGER column has no text length, so only the existence flag is recorded.
      bool result = AddColumnToDatabaseTable("Dances", "SubPhase", "INTEGER", skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_SubPhase = true;
      }
      return result;
    }

    /// <summary>
    /// The default of false means a call without an argument shows the write prompt.
    /// </summary>
    public override bool AddDanceField_StandardizedCueSheet(bool skipWriteAccessPrompt = false)
    {
      bool result = AddColumnToDatabaseTable("Dances", "StandardizedCueSheet", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_StandardizedCueSheet), skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_StandardizedCueSheet = true;
        Configuration.MaxLength_Dance_StandardizedCueSheet = DatabaseFieldLimits.MaxLength_Dance_StandardizedCueSheet;
      }
      return result;
    }

    public override bool AddDanceField_MusicDuration(bool skipWriteAccessPrompt)
    {
      // An INTEGER column has no text length, so only the existence flag is recorded.
      bool result = AddColumnToDatabaseTable("Dances", "MusicDuration", "INTEGER", skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_MusicDuration = true;
      }
      return result;
    }

    /// <summary>
    /// This add is reached from the schema update only when incomplete features are enabled. The
    /// default of false means a direct call without an argument shows the write prompt.
    /// </summary>
    public override bool AddDanceField_VoiceIntrosFile(bool skipWriteAccessPrompt = false)
    {
      bool result = AddColumnToDatabaseTable("Dances", "VoiceIntrosFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_VoiceIntrosFile), skipWriteAccessPrompt);

      if (result)
      {
        Configuration.DanceHasField_VoiceIntrosFile = true;
        Configuration.MaxLength_Dance_VoiceIntrosFile = DatabaseFieldLimits.MaxLength_Dance_VoiceIntrosFile;
      }
      return result;
    }
  }
}
