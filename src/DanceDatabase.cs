/*
 * Declares the storage contract for a dance database kept in a Jet file reached through OleDb and
 * ADOX, and leaves the table creation, seeding, schema upgrades and record operations to
 * subclasses. CreateEmptyDatabase creates the file with an ADOX catalog. It then opens the file
 * through a DanceMasterV3Database instance, creates the tables, adds the default rows and closes
 * the file again. The SaveToDatabase overloads send records with a negative Id to the matching add
 * method and all others to the update method. The DeleteFromDatabase overloads forward straight to
 * the matching remove method.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using DanceWizard.Controls;
using DanceWizard.RemoteControl;
using Serilog;

namespace DanceWizard
{
    public abstract class DanceDatabase
    {
        /// <summary>
        /// The connection is shared with subclasses and is not assigned here; subclasses open and
        /// close it.
        /// </summary>
        protected OleDbConnection DatabaseConnection;
        /// <summary>
        /// The constructor sets this catalog to null, so it is null until a subclass assigns one.
        /// </summary>
        protected ADOX.Catalog DatabaseCatalog;

        /// <summary>
        /// Each table builder returns true on success, and CreateEmptyDatabase folds the results
        /// into one flag.
        /// </summary>
        protected abstract bool CreateDanceTable();
        protected abstract bool CreateRhythmsTable();
        protected abstract bool CreateVenuesTable();
        protected abstract bool CreateHistoryTable();
        protected abstract bool CreateFixesNeededTable();
        protected abstract bool CreateCategoriesTable();
        protected abstract bool CreateRemoteCodesTable();
        protected abstract bool CreateBugReportsTable();
        /// <summary>
        /// These seeding methods insert rows, so CreateEmptyDatabase calls them only after the
        /// table builders.
        /// </summary>
        protected abstract bool AddDefaultRhythms();
        protected abstract bool AddDefaultVenues();
        protected abstract bool AddDefaultCategories();

        public abstract bool OpenDatabaseFile(string databaseFileName);
        public abstract bool OpenDatabase(string databaseFileName, bool promptForSchemaUpdate);
        public abstract void CloseDatabase();
        public abstract void ConnectToDatabase(string databaseFileName);
        public abstract void DisconnectFromDatabase();
        public abstract bool UpdateDatabaseSchema(bool skipWriteAccessPrompt = false);
        public abstract bool UpdateDatabaseAllowZeroLength(bool skipWriteAccessPrompt = false);
        public abstract bool UpdateDatabaseFieldSizes(bool skipWriteAccessPrompt = false);

        /// <summary>
        /// These internal methods are reached through the public SaveToDatabase and
        /// DeleteFromDatabase wrappers below, which choose between add and update by the record's
        /// Id.
        /// </summary>
        internal abstract bool AddDanceToDatabase(Dance dance, bool skipWriteAccessPrompt = false);
        internal abstract bool UpdateDanceInDatabase(Dance dance, bool skipWriteAccessPrompt = false);
        internal abstract bool RemoveDanceFromDatabase(Dance dance, bool skipWriteAccessPrompt = false);
        public abstract bool UpdateMusicDuration(Dance dance, TimeSpan duration, bool skipWriteAccessPrompt = false);

        internal abstract bool AddVenueToDatabase(Venue venue, bool skipWriteAccessPrompt = false);
        internal abstract bool UpdateVenueInDatabase(Venue venue, bool skipWriteAccessPrompt = false);
        internal abstract bool RemoveVenueFromDatabase(Venue venue, bool skipWriteAccessPrompt = false);

        internal abstract bool AddRhythmToDatabase(Rhythm rhythm, bool skipWriteAccessPrompt = false);
        /// <summary>
        /// The rhythm wrapper always passes false for keyByAbbreviation, so any other keying is
        /// only available from inside the assembly.
        /// </summary>
        internal abstract bool UpdateRhythmInDatabase(Rhythm rhythm, bool skipWriteAccessPrompt = false, bool keyByAbbreviation = false);
        internal abstract bool RemoveRhythmFromDatabase(Rhythm rhythm, bool skipWriteAccessPrompt = false);

        internal abstract bool AddCategoryToDatabase(Category category, bool skipWriteAccessPrompt = false);
        internal abstract bool UpdateCategoryInDatabase(Category category, bool skipWriteAccessPrompt = false);
        internal abstract bool RemoveCategoryFromDatabase(Category category, bool skipWriteAccessPrompt = false);

        internal abstract bool AddRemoteProcessorToDatabase(RemoteCommandProcessor processor, bool skipWriteAccessPrompt = false);
        internal abstract bool UpdateRemoteProcessorInDatabase(RemoteCommandProcessor processor, bool skipWriteAccessPrompt = false);
        internal abstract bool RemoveRemoteProcessorFromDatabase(RemoteCommandProcessor processor, bool skipWriteAccessPrompt = false);

        /// <summary>
        /// History records have public add, update and remove methods and no wrapper in this class,
        /// so callers choose the operation directly.
        /// </summary>
        public abstract bool AddHistoryToDatabase(History history, bool skipWriteAccessPrompt = false);
        public abstract bool UpdateHistoryInDatabase(History history, bool skipWriteAccessPrompt = false);
        public abstract bool RemoveHistoryFromDatabase(History history, bool skipWriteAccessPrompt = false);

        /// <summary>
        /// Unlike most members here, this returns the created FixNeeded object instead of a success
        /// flag.
        /// </summary>
        public abstract FixNeeded AddFixNeededRecord(Dance dance, DateTime dateAdded, TimeSpan timestamp, bool skipWriteAccessPrompt = false);
        public abstract bool RemoveFixNeededRecord(Dance dance, FixNeeded fixNeeded, bool skipWriteAccessPrompt = false);
        public abstract bool RemoveFixesNeededRecords(Dance dance, bool skipWriteAccessPrompt = false);
        public abstract void PopulateFixesNeededList(Dance dance);

        public abstract bool AddBugReportToDatabase(BugReport bugReport, bool skipWriteAccessPrompt = false);
        public abstract bool UpdateBugReportInDatabase(BugReport bugReport, bool skipWriteAccessPrompt = false);
        public abstract bool RemoveBugReportFromDatabase(BugReport bugReport, bool skipWriteAccessPrompt = false);
        public abstract List<BugReport> ReadBugReports();

        /// <summary>
        /// Each of these returns a success flag and takes the same optional flag for skipping the
        /// write-access prompt as the record methods.
        /// </summary>
        public abstract bool AddDanceField_DateAdded(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_LastModified(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_SongTitle(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_Artist(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_VideoFile(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_HallOfFame(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_GoldenClassic(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_ReleaseDate(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_SubPhase(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_StandardizedCueSheet(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_VoiceIntrosFile(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_MusicDuration(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_StarsRating(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_AlwaysUnmuteVoiceCues(bool skipWriteAccessPrompt = false);
        public abstract bool AddDanceField_MusicStartOffset(bool skipWriteAccessPrompt = false);
        public abstract bool AddCategoryField_ID(bool skipWriteAccessPrompt = false);
        public abstract bool AddRhythmField_BeatsPerMeasure(bool skipWriteAccessPrompt = false);
        public abstract bool AddRhythmField_BeatsPerMinute(bool skipWriteAccessPrompt = false);
        public abstract bool AddRhythmField_ID(bool skipWriteAccessPrompt = false);
        public abstract bool AddVenueField_ContactEmail(bool skipWriteAccessPrompt = false);
        public abstract bool AddHistoryField_WasTaught(bool skipWriteAccessPrompt = false);
        public abstract bool AddHistoryField_WasReviewed(bool skipWriteAccessPrompt = false);
        public abstract bool AddFixesNeededTable(bool skipWriteAccessPrompt = false);
        public abstract bool AddBugReportsTable(bool skipWriteAccessPrompt = false);

        /// <summary>
        /// Builds a new database file in four steps: create the file, open it, add the tables and
        /// default rows, then close it. It returns false if the file cannot be created or opened,
        /// or if any table or seeding step fails.
        /// </summary>
        public bool CreateEmptyDatabase(string databaseFileName)
        {
            bool success = true;
            // The file name is appended to the Jet 4.0 provider string without quoting or
            // escaping.
            string connectionString = "provider=Microsoft.Jet.OleDb.4.0;Data Source=" + databaseFileName;
            ADOX.Catalog catalog = new ADOX.Catalog();

            try
            {
                // ADOX creates the physical file here. On an exception the error is logged and
                // shown in a dialog, and the method returns before any table is built.
                catalog.Create(connectionString);
            }
            catch (Exception ex)
            {
                Log.Warning("DanceDatabase: Create database {File} Exception: {@Exception}", databaseFileName, ex);
                CustomDialogBox.ShowDialog("Create Database Failed", CustomDialogButton.OK, "Creation of dance database failed.", ex.Message, null, null, false);
                return false;
            }

            // A fresh DanceMasterV3Database does the work, whatever subclass this method is called
            // on, so this instance's connection, catalog and file name are left untouched.
            DanceDatabase database = new DanceMasterV3Database();
            // A failed open returns false here without a dialog from this method, and the new file
            // stays on disk.
            if (!database.OpenDatabaseFile(databaseFileName))
            {
                return false;
            }

            // The &= operator does not short-circuit, so every later step still runs after a
            // failure. For example, if CreateRhythmsTable returns false, success becomes false,
            // yet the venues, history and remaining tables are still attempted.
            success &= database.CreateDanceTable();
            success &= database.CreateRhythmsTable();
            success &= database.CreateVenuesTable();
            success &= database.CreateHistoryTable();
            success &= database.CreateFixesNeededTable();
            success &= database.CreateCategoriesTable();
            success &= database.CreateRemoteCodesTable();
            success &= database.CreateBugReportsTable();
            // The defaults are added after all the tables are created, and a failed table leaves
            // its seeding step to fail in turn.
            success &= database.AddDefaultRhythms();
            success &= database.AddDefaultVenues();
            success &= database.AddDefaultCategories();
            // The database is closed whatever the combined result is, before that result is
            // returned.
            database.CloseDatabase();
            return success;
        }

        /// <summary>
        /// The setter is protected, so only this class and its subclasses can replace the
        /// configuration.
        /// </summary>
        public DatabaseConfiguration Configuration { get; protected set; }

        public string DatabaseFileName { get; protected set; }

        /// <summary>
        /// Starts with a new configuration and with no file name and no catalog. A subclass fills
        /// these in when it opens a file.
        /// </summary>
        public DanceDatabase()
        {
            Configuration = new DatabaseConfiguration();
            DatabaseFileName = null;
            DatabaseCatalog = null;
        }

        /// <summary>
        /// A negative Id marks a dance that has not been stored yet. For example, Id -1 goes to
        /// AddDanceToDatabase, while Id 0 or 5 goes to UpdateDanceInDatabase, so 0 counts as an
        /// existing record.
        /// </summary>
        public bool SaveToDatabase(Dance dance, bool skipWriteAccessPrompt = false)
        {
            if (dance.Id < 0)
            {
                return AddDanceToDatabase(dance, skipWriteAccessPrompt);
            }
            return UpdateDanceInDatabase(dance, skipWriteAccessPrompt);
        }

        /// <summary>
        /// Forwards without checking the Id, so the remove method decides what happens for a dance
        /// that was never stored.
        /// </summary>
        public bool DeleteFromDatabase(Dance dance, bool skipWriteAccessPrompt = false)
        {
            return RemoveDanceFromDatabase(dance, skipWriteAccessPrompt);
        }

        /// <summary>
        /// Uses the same rule as for dances: a negative Id adds the venue and any other Id updates
        /// it.
        /// </summary>
        public bool SaveToDatabase(Venue venue, bool skipWriteAccessPrompt = false)
        {
            if (venue.Id < 0)
            {
                return AddVenueToDatabase(venue, skipWriteAccessPrompt);
            }
            return UpdateVenueInDatabase(venue, skipWriteAccessPrompt);
        }

        public bool DeleteFromDatabase(Venue venue, bool skipWriteAccessPrompt = false)
        {
            return RemoveVenueFromDatabase(venue, skipWriteAccessPrompt);
        }

        /// <summary>
        /// A negative Id adds the rhythm. Otherwise the update is keyed with keyByAbbreviation set
        /// to false.
        /// </summary>
        public bool SaveToDatabase(Rhythm rhythm, bool skipWriteAccessPrompt = false)
        {
            if (rhythm.Id < 0)
            {
                return AddRhythmToDatabase(rhythm, skipWriteAccessPrompt);
            }
            return UpdateRhythmInDatabase(rhythm, skipWriteAccessPrompt, false);
        }

        public bool DeleteFromDatabase(Rhythm rhythm, bool skipWriteAccessPrompt = false)
        {
            return RemoveRhythmFromDatabase(rhythm, skipWriteAccessPrompt);
        }

        /// <summary>
        /// A negative Id adds the category and any other Id updates it.
        /// </summary>
        public bool SaveToDatabase(Category category, bool skipWriteAccessPrompt = false)
        {
            if (category.Id < 0)
            {
                return AddCategoryToDatabase(category, skipWriteAccessPrompt);
            }
            return UpdateCategoryInDatabase(category, skipWriteAccessPrompt);
        }

        public bool DeleteFromDatabase(Category category, bool skipWriteAccessPrompt = false)
        {
            return RemoveCategoryFromDatabase(category, skipWriteAccessPrompt);
        }

        /// <summary>
        /// Remote command processors follow the same Id rule, with a negative Id meaning the
        /// processor is not yet stored.
        /// </summary>
        public bool SaveToDatabase(RemoteCommandProcessor processor, bool skipWriteAccessPrompt = false)
        {
            if (processor.Id < 0)
            {
                return AddRemoteProcessorToDatabase(processor, skipWriteAccessPrompt);
            }
            return UpdateRemoteProcessorInDatabase(processor, skipWriteAccessPrompt);
        }

        public bool DeleteFromDatabase(RemoteCommandProcessor processor, bool skipWriteAccessPrompt = false)
        {
            return RemoveRemoteProcessorFromDatabase(processor, skipWriteAccessPrompt);
        }

        /// <summary>
        /// A negative Id adds the bug report and any other Id updates it. Bug reports are removed
        /// by calling RemoveBugReportFromDatabase directly.
        /// </summary>
        public bool SaveToDatabase(BugReport bugReport, bool skipWriteAccessPrompt = false)
        {
            if (bugReport.Id < 0)
            {
                return AddBugReportToDatabase(bugReport, skipWriteAccessPrompt);
            }
            return UpdateBugReportInDatabase(bugReport, skipWriteAccessPrompt);
        }
    }
}
