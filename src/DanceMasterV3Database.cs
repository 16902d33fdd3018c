/*
 * Creates the tables of a Jet (Access) database for dances, rhythms, venues (stored as "Halls"),
 * dance history ("DanceLog"), categories and remote codes, and opens existing files of the same
 * layout. Each Create method builds a list of column definitions and passes it to
 * AddTableToDatabase. Only when that call succeeds does the method write into the shared
 * Configuration which optional columns exist and how long each text field may be, so later code
 * can rely on that record. ConnectToDatabase holds an OleDb connection plus an optional ADOX
 * catalog. OpenDatabaseFile connects, resets Configuration, then scans the file's tables to fill
 * Configuration back in.
 */
using ADOX;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;

namespace DanceWizard
{
    public partial class DanceMasterV3Database : DanceDatabase
    {
        protected override bool CreateDanceTable()
        {
            // Column definitions are collected first and handed to AddTableToDatabase in one call,
            // so nothing reaches the file until the whole list is built.
            var fields = new List<DatabaseFieldDefinition>();

            // COUNTER is the Jet auto-number type, so each inserted dance gets its ID from the
            // database rather than from the caller.
            fields.Add(new DatabaseFieldDefinition("ID", "COUNTER", true, true));
            
            // Every TEXT(n) width comes from a DatabaseFieldLimits constant, and the success
            // branch below copies the same constant into Configuration, so the column width and
            // the recorded limit cannot drift apart.
            fields.Add(new DatabaseFieldDefinition("Name", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Name)));
            fields.Add(new DatabaseFieldDefinition("Choreographer", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Choreographer)));
            fields.Add(new DatabaseFieldDefinition("Comments", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Comments)));

            // The three rhythm slots share the abbreviation width used by the Rhythms table, and
            // their number must match DanceFieldCount_Rhythm = 3 set after creation.
            fields.Add(new DatabaseFieldDefinition("Rhythm", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation)));
            fields.Add(new DatabaseFieldDefinition("Rhythm2", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation)));
            fields.Add(new DatabaseFieldDefinition("Rhythm3", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation)));

            fields.Add(new DatabaseFieldDefinition("Phase", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_PhaseNumeric)));

            // Plus and Unphased are single-byte counts; their recorded limits below are the
            // literal 1 rather than a DatabaseFieldLimits value.
            fields.Add(new DatabaseFieldDefinition("Plus", "BYTE"));
            fields.Add(new DatabaseFieldDefinition("Unphased", "BYTE"));
            fields.Add(new DatabaseFieldDefinition("Plus1", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_PlusFigure)));
            fields.Add(new DatabaseFieldDefinition("Plus2", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_PlusFigure)));

            fields.Add(new DatabaseFieldDefinition("SigFig1", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_NotableFigure)));
            fields.Add(new DatabaseFieldDefinition("SigFig2", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_NotableFigure)));
            fields.Add(new DatabaseFieldDefinition("SigFig3", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_NotableFigure)));
            fields.Add(new DatabaseFieldDefinition("SigFig4", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_NotableFigure)));

            fields.Add(new DatabaseFieldDefinition("Volume", "SMALLINT"));
            fields.Add(new DatabaseFieldDefinition("QVolume", "SMALLINT"));
            fields.Add(new DatabaseFieldDefinition("Balance", "SMALLINT"));

            fields.Add(new DatabaseFieldDefinition("Active", "BIT"));
            fields.Add(new DatabaseFieldDefinition("NeedsRevision", "BIT"));
            fields.Add(new DatabaseFieldDefinition("Classic", "BIT"));
            fields.Add(new DatabaseFieldDefinition("Preferred", "BIT"));

            fields.Add(new DatabaseFieldDefinition("DanceSoundFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_MusicFileName)));

            fields.Add(new DatabaseFieldDefinition("CueCardFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_CueCardFileName)));
            fields.Add(new DatabaseFieldDefinition("QFileName", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_VoiceCuesFileName)));
            fields.Add(new DatabaseFieldDefinition("FullCuesPath", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_CueSheetFileName)));

            fields.Add(new DatabaseFieldDefinition("Speed", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_PlaySpeed)));
            fields.Add(new DatabaseFieldDefinition("SpeedAdj", "FLOAT"));
            fields.Add(new DatabaseFieldDefinition("QOffset", "INTEGER"));
            fields.Add(new DatabaseFieldDefinition("QState", "BYTE"));
            fields.Add(new DatabaseFieldDefinition("ScrollOffset", "INTEGER"));

            fields.Add(new DatabaseFieldDefinition("Category", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Category_Name)));
            fields.Add(new DatabaseFieldDefinition("Category2", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Category_Name)));
            fields.Add(new DatabaseFieldDefinition("Category3", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Category_Name)));
            fields.Add(new DatabaseFieldDefinition("Category4", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Category_Name)));

            // Adds nine name/offset pairs: i = 1 gives BM1Name and BookMark1, and i = 9 gives
            // BM9Name and BookMark9, 18 columns in all. Changing the bound also requires changing
            // DanceFieldCount_Bookmark.
            for (int i = 1; i <= 9; i++)
            {
                var bookmarkNameField = "BM" + i.ToString() + "Name";
                var bookmarkOffsetField = "BookMark" + i.ToString();

                fields.Add(new DatabaseFieldDefinition(bookmarkNameField, string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_BookmarkName)));
                fields.Add(new DatabaseFieldDefinition(bookmarkOffsetField, "INTEGER"));
            }

            // DEFAULT Now() makes Jet stamp the insert time when a row omits DateAdded;
            // LastModified has no default and stays empty unless written.
            fields.Add(new DatabaseFieldDefinition("DateAdded", "DATETIME DEFAULT Now()"));
            fields.Add(new DatabaseFieldDefinition("LastModified", "DATE"));

            fields.Add(new DatabaseFieldDefinition("Artist", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_Artist)));
            fields.Add(new DatabaseFieldDefinition("SongTitle", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_SongTitle)));

            fields.Add(new DatabaseFieldDefinition("VideoFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_VideoFile)));

            fields.Add(new DatabaseFieldDefinition("HallOfFame", "BIT"));
            fields.Add(new DatabaseFieldDefinition("GoldenClassic", "BIT"));

            fields.Add(new DatabaseFieldDefinition("ReleaseDate", "DATE"));

            fields.Add(new DatabaseFieldDefinition("SubPhase", "INTEGER"));

            fields.Add(new DatabaseFieldDefinition("StandardizedCueSheet", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_StandardizedCueSheet)));

            fields.Add(new DatabaseFieldDefinition("MusicDuration", "INTEGER"));

            fields.Add(new DatabaseFieldDefinition("StarsRating", "INTEGER"));

            fields.Add(new DatabaseFieldDefinition("AlwaysUnmuteVoiceCues", "BIT"));

            fields.Add(new DatabaseFieldDefinition("MusicStartOffset", "INTEGER"));

            if (AppSettings.EnableIncompleteFeatures)
            {
                fields.Add(new DatabaseFieldDefinition("VoiceIntrosFile", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Dance_VoiceIntrosFile)));
            }

            // If AddTableToDatabase returns false, Configuration is left untouched and the method
            // reports failure to its caller.
            if (AddTableToDatabase("Dances", fields, true))
            {
                // A table created here has every optional column, so each presence flag is set
                // true, and code that reads Configuration treats it like a file that already has
                // them.
                Configuration.DanceHasField_DateAdded = true;
                Configuration.DanceHasField_LastModified = true;
                Configuration.DanceHasField_Artist = true;
                Configuration.DanceHasField_SongTitle = true;
                Configuration.DanceHasField_VideoFile = true;
                Configuration.DanceHasField_HallOfFame = true;
                Configuration.DanceHasField_GoldenClassic = true;
                Configuration.DanceHasField_ReleaseDate = true;
                Configuration.DanceHasField_SubPhase = true;
                Configuration.DanceHasField_StandardizedCueSheet = true;
                Configuration.DanceHasField_MusicDuration = true;
                Configuration.DanceHasField_StarsRating = true;
                Configuration.DanceHasField_AlwaysUnmuteVoiceCues = true;
                Configuration.DanceHasField_MusicStartOffset = true;

                if (AppSettings.EnableIncompleteFeatures)
                {
                    Configuration.DanceHasField_VoiceIntrosFile = true;
                }

                // These counts must mirror the loops and repeated columns above: 9 bookmark pairs,
                // Category to Category4, one Choreographer, Rhythm to Rhythm3, Plus1 and Plus2,
                // and SigFig1 to SigFig4.
                Configuration.DanceFieldCount_Bookmark = 9;
                Configuration.DanceFieldCount_Category = 4;
                Configuration.DanceFieldCount_Choreographer = 1;
                Configuration.DanceFieldCount_Rhythm = 3;
                Configuration.DanceFieldCount_PlusFigure = 2;
                Configuration.DanceFieldCount_NotableFigure = 4;

                Configuration.MaxLength_Dance_Name = DatabaseFieldLimits.MaxLength_Dance_Name;
                Configuration.MaxLength_Dance_Choreographer = DatabaseFieldLimits.MaxLength_Dance_Choreographer;
                Configuration.MaxLength_Dance_Comments = DatabaseFieldLimits.MaxLength_Dance_Comments;
                Configuration.MaxLength_Dance_Rhythm = DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation;
                Configuration.MaxLength_Dance_PhaseNumeric = DatabaseFieldLimits.MaxLength_Dance_PhaseNumeric;
                // Plus and Unphased are BYTE columns, not text, so their limit is a fixed count of
                // 1 instead of a field width.
                Configuration.MaxLength_Dance_PlusCount = 1;
                Configuration.MaxLength_Dance_UnphasedCount = 1;
                Configuration.MaxLength_Dance_PlusFigure = DatabaseFieldLimits.MaxLength_Dance_PlusFigure;
                Configuration.MaxLength_Dance_NotableFigure = DatabaseFieldLimits.MaxLength_Dance_NotableFigure;
                Configuration.MaxLength_Dance_MusicFileName = DatabaseFieldLimits.MaxLength_Dance_MusicFileName;
                Configuration.MaxLength_Dance_CueCardFileName = DatabaseFieldLimits.MaxLength_Dance_CueCardFileName;
                Configuration.MaxLength_Dance_CueSheetFileName = DatabaseFieldLimits.MaxLength_Dance_CueSheetFileName;
                Configuration.MaxLength_Dance_VoiceCuesFileName = DatabaseFieldLimits.MaxLength_Dance_VoiceCuesFileName;
                Configuration.MaxLength_Dance_PlaySpeed = DatabaseFieldLimits.MaxLength_Dance_PlaySpeed;
                Configuration.MaxLength_Dance_Category = DatabaseFieldLimits.MaxLength_Category_Name;
                Configuration.MaxLength_Dance_BookmarkName = DatabaseFieldLimits.MaxLength_Dance_BookmarkName;
                Configuration.MaxLength_Dance_Artist = DatabaseFieldLimits.MaxLength_Dance_Artist;
                Configuration.MaxLength_Dance_SongTitle = DatabaseFieldLimits.MaxLength_Dance_SongTitle;
                Configuration.MaxLength_Dance_VideoFile = DatabaseFieldLimits.MaxLength_Dance_VideoFile;
                Configuration.MaxLength_Dance_StandardizedCueSheet = DatabaseFieldLimits.MaxLength_Dance_StandardizedCueSheet;
                // This limit is recorded even when incomplete features are off and the
                // VoiceIntrosFile column was not created; only the presence flag depends on the
                // setting.
                Configuration.MaxLength_Dance_VoiceIntrosFile = DatabaseFieldLimits.MaxLength_Dance_VoiceIntrosFile;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the rhythm lookup table. Rhythm and Abbreviation receive three extra boolean
        /// flags in their definitions, unlike the plain columns.
        /// </summary>
        protected override bool CreateRhythmsTable()
        {
            var fields = new List<DatabaseFieldDefinition>();

            fields.Add(new DatabaseFieldDefinition("ID", "COUNTER", true, true));
            fields.Add(new DatabaseFieldDefinition("Rhythm", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_Name), true, true, true));
            fields.Add(new DatabaseFieldDefinition("Abbreviation", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation), true, true, true));
            fields.Add(new DatabaseFieldDefinition("BeatsPerMeasure", "INTEGER"));
            fields.Add(new DatabaseFieldDefinition("BeatsPerMinute", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_BeatsPerMinute)));

            if (AddTableToDatabase("Rhythms", fields, true))
            {
                Configuration.RhythmHasField_BeatsPerMeasure = true;
                Configuration.RhythmHasField_BeatsPerMinute = true;

                Configuration.MaxLength_Rhythm_Name = DatabaseFieldLimits.MaxLength_Rhythm_Name;
                // The recorded abbreviation limit is capped at 2 even though the column is created
                // at the full DatabaseFieldLimits width. For example, a limit of 4 creates a
                // TEXT(4) column but records 2; a limit of 1 records 1.
                Configuration.MaxLength_Rhythm_Abbreviation = Math.Min(2, DatabaseFieldLimits.MaxLength_Rhythm_Abbreviation);
                Configuration.MaxLength_Rhythm_BeatsPerMinute = DatabaseFieldLimits.MaxLength_Rhythm_BeatsPerMinute;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Venues are stored in a table named "Halls", the name OpenDatabaseFile later matches when
        /// it detects the venue table.
        /// </summary>
        protected override bool CreateVenuesTable()
        {
            var fields = new List<DatabaseFieldDefinition>();

            fields.Add(new DatabaseFieldDefinition("ID", "COUNTER", true, true));
            // Name carries the same three extra flags as the rhythm name and abbreviation columns.
            fields.Add(new DatabaseFieldDefinition("Name", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_Name), true, true, true));
            fields.Add(new DatabaseFieldDefinition("Type", "BYTE"));
            fields.Add(new DatabaseFieldDefinition("HallName", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_HallName)));
            fields.Add(new DatabaseFieldDefinition("Phone", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_Phone)));
            fields.Add(new DatabaseFieldDefinition("Address", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_Address)));
            // Address2 is created at the Address width, which is why
            // MaxLength_Venue_AddressContinued is also taken from MaxLength_Venue_Address.
            fields.Add(new DatabaseFieldDefinition("Address2", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_Address)));
            fields.Add(new DatabaseFieldDefinition("Contact", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_ContactName)));
            fields.Add(new DatabaseFieldDefinition("ContactPhone", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_ContactPhone)));
            fields.Add(new DatabaseFieldDefinition("ContactEmail", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_ContactEmail)));
            fields.Add(new DatabaseFieldDefinition("LogStyle", "BYTE"));
            fields.Add(new DatabaseFieldDefinition("HeadCounts", "BIT"));
            fields.Add(new DatabaseFieldDefinition("Notes", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_Notes)));

            // Only ContactEmail gets a presence flag here; the other venue columns have no flag in
            // Configuration.
            if (AddTableToDatabase("Halls", fields, true))
            {
                Configuration.VenueHasField_ContactEmail = true;

                Configuration.MaxLength_Venue_Name = DatabaseFieldLimits.MaxLength_Venue_Name;
                Configuration.MaxLength_Venue_HallName = DatabaseFieldLimits.MaxLength_Venue_HallName;
                Configuration.MaxLength_Venue_Phone = DatabaseFieldLimits.MaxLength_Venue_Phone;
                Configuration.MaxLength_Venue_Address = DatabaseFieldLimits.MaxLength_Venue_Address;
                Configuration.MaxLength_Venue_AddressContinued = DatabaseFieldLimits.MaxLength_Venue_Address;
                Configuration.MaxLength_Venue_ContactName = DatabaseFieldLimits.MaxLength_Venue_ContactName;
                Configuration.MaxLength_Venue_ContactPhone = DatabaseFieldLimits.MaxLength_Venue_ContactPhone;
                Configuration.MaxLength_Venue_ContactEmail = DatabaseFieldLimits.MaxLength_Venue_ContactEmail;
                Configuration.MaxLength_Venue_Notes = DatabaseFieldLimits.MaxLength_Venue_Notes;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Each history row records one dance on one date, with DanceID and LocationID as plain
        /// integers and LocationType as a byte alongside the location.
        /// </summary>
        protected override bool CreateHistoryTable()
        {
            var fields = new List<DatabaseFieldDefinition>();

            fields.Add(new DatabaseFieldDefinition("ID", "COUNTER", true, true));
            fields.Add(new DatabaseFieldDefinition("DanceID", "INTEGER"));
            fields.Add(new DatabaseFieldDefinition("DanceDate", "DATE"));
            fields.Add(new DatabaseFieldDefinition("LocationID", "INTEGER"));
            fields.Add(new DatabaseFieldDefinition("LocationType", "BYTE"));
            fields.Add(new DatabaseFieldDefinition("Floor", "INTEGER"));
            fields.Add(new DatabaseFieldDefinition("WasTaught", "BIT"));
            fields.Add(new DatabaseFieldDefinition("WasReviewed", "BIT"));

            // WasTaught and WasReviewed are marked present only after the DanceLog table is
            // created.
            if (AddTableToDatabase("DanceLog", fields, true))
            {
                Configuration.HistoryHasField_WasReviewed = true;
                Configuration.HistoryHasField_WasTaught = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Table creation is delegated to AddFixesNeededTable, passing the same true flag the other
        /// Create methods pass to AddTableToDatabase.
        /// </summary>
        protected override bool CreateFixesNeededTable()
        {
            return AddFixesNeededTable(true);
        }


        protected override bool CreateCategoriesTable()
        {
            var fields = new List<DatabaseFieldDefinition>();

            fields.Add(new DatabaseFieldDefinition("ID", "COUNTER", true, true));
            // The category name carries two extra flags, the same pattern used on the ID column.
            fields.Add(new DatabaseFieldDefinition("Category", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Category_Name), true, true));

            if (AddTableToDatabase("Categories", fields, true))
            {
                // Setting CategoryHasField_ID records that this table has an ID column.
                Configuration.CategoryHasField_ID = true;

                Configuration.MaxLength_Category_Name = DatabaseFieldLimits.MaxLength_Category_Name;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores transmitter names with numbered codes; the two text limits are recorded only on
        /// success.
        /// </summary>
        protected override bool CreateRemoteCodesTable()
        {
            var fields = new List<DatabaseFieldDefinition>();

            fields.Add(new DatabaseFieldDefinition("ID", "COUNTER", true, true));
            fields.Add(new DatabaseFieldDefinition("XmtrName", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_RemoteCodes_TransmitterName)));
            fields.Add(new DatabaseFieldDefinition("CodeNo", "INTEGER"));
            fields.Add(new DatabaseFieldDefinition("Code", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_RemoteCodes_Code)));

            if (AddTableToDatabase("RemoteCodes", fields, true))
            {
                Configuration.MaxLength_RemoteCodes_TransmitterName = DatabaseFieldLimits.MaxLength_RemoteCodes_TransmitterName;
                Configuration.MaxLength_RemoteCodes_Code = DatabaseFieldLimits.MaxLength_RemoteCodes_Code;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Table creation is delegated to AddBugReportsTable with the same true flag.
        /// </summary>
        protected override bool CreateBugReportsTable()
        {
            return AddBugReportsTable(true);
        }


        /// <summary>
        /// Seeds one row per standard rhythm abbreviation, filling name, beats per measure and
        /// beats per minute from Rhythm's standard lookups.
        /// </summary>
        protected override bool AddDefaultRhythms()
        {
            var ret = true;
            var rhythms = Rhythm.ListOfStandardRhythmAbbreviations();

            foreach (var rhythmAbbreviation in rhythms)
            {
                // The non-short-circuit &= keeps calling AddRhythmToDatabase after a failure, so
                // later rhythms are still attempted. With three rhythms where the second fails,
                // ret goes true, false, false, and the method returns false.
                ret &= AddRhythmToDatabase(new Rhythm(
                    Rhythm.NewRhythmId,
                    Rhythm.StandardRhythmName(rhythmAbbreviation),
                    rhythmAbbreviation,
                    Rhythm.StandardBeatsPerMeasure(rhythmAbbreviation),
                    Rhythm.StandardBeatsPerMinute(rhythmAbbreviation)), true);
            }

            return ret;
        }

        protected override bool AddDefaultVenues()
        {
            // Seeds a single venue named "Not Cueing" with a new venue ID and reports whether that
            // one insert succeeded.
            return AddVenueToDatabase(new Venue(Venue.NewVenueId, "Not Cueing"), true);
        }

        protected override bool AddDefaultCategories()
        {
            // Seeds one category, passing 0 as its ID.
            return AddCategoryToDatabase(new Category(0, "Christmas Dances"), true);
        }

        // Implementation of methods to connect to, and open, a database file
        public AppContext AppContext => App.AppContext;
        /// <summary>
        /// Resolved through App.AppContext on every access, so a change to the application context
        /// is seen by the next Create call.
        /// </summary>
        public AppSettings AppSettings => AppContext.AppSettings;

        /// <summary>
        /// Starts with an empty DatabaseConfiguration that the Create methods and OpenDatabaseFile
        /// then fill in.
        /// </summary>
        public DanceMasterV3Database() : base()
        {
            Configuration = new DatabaseConfiguration();
        }

        /// <summary>
        /// Opens the new connection before tearing down the old one. If OleDbConnection.Open
        /// throws, the exception reaches the caller and the existing DatabaseConnection and
        /// DatabaseCatalog are left as they were.
        /// </summary>
        public override void ConnectToDatabase(string databaseFileName)
        {
            Log.Information("Database: ConnectToDatabase: {@File}", databaseFileName);

            var connection = new OleDbConnection();

            // The connection string selects the Jet 4.0 OLE DB provider with the given file as
            // data source; the ADODB connection below reuses the same string.
            connection.ConnectionString = "Provider=Microsoft.Jet.Oledb.4.0" +
                "; Data Source=" + databaseFileName;

            connection.Open();

            // The ADOX catalog needs its own ADODB connection. If that connection fails, only a
            // warning is logged and the catalog becomes null, so code using DatabaseCatalog has to
            // handle a null value while the OleDb connection stays usable.
            var catalog = new Catalog();

            try
            {
                var adoXconnection = new ADODB.Connection();

                adoXconnection.ConnectionString = connection.ConnectionString;
                adoXconnection.Open();

                catalog.ActiveConnection = adoXconnection;
            }
            catch (Exception ex)
            {
                Log.Warning("Database: ADOX Connect failed; Exception: {@ex}", ex);
                catalog = null;
            }

            // Disconnecting here closes and clears the previous connection and catalog. It runs
            // before the assignments below so it does not close the connection just opened.
            DisconnectFromDatabase();

            DatabaseConnection = connection;
            DatabaseCatalog = catalog;
        }

        /// <summary>
        /// Does nothing when no connection is held, and it nulls both properties after disposing,
        /// so a second call finds null and returns.
        /// </summary>
        public override void DisconnectFromDatabase()
        {
            if (DatabaseConnection != null)
            {
                // A connection that exists but is not open is disposed without being closed or
                // logged.
                if (DatabaseConnection.State == ConnectionState.Open)
                {
                    Log.Information("Database: DisconnectFromDatabase: {@File}", DatabaseFileName);
                    DatabaseConnection.Close();
                }

                DatabaseConnection.Dispose();
                DatabaseConnection = null;
                DatabaseCatalog = null;
            }
        }

        /// <summary>
        /// Connecting comes first because the schema scan needs DatabaseConnection. Configuration
        /// is reset next so flags and limits left from a previously opened file do not carry over
        /// to this one.
        /// </summary>
        public override bool OpenDatabaseFile(string databaseFileName)
        {
            Log.Information("Database: OpenDatabaseFile: {@File}", databaseFileName);

            ConnectToDatabase(databaseFileName);

            Configuration.Reset();
            Configuration.DatabaseFormat = DatabaseFormat.DanceMasterCompatible;
            // Both optional-table flags start false and turn true only if the scan below finds the
            // matching table.
            Configuration.HasTable_FixesNeeded = false;
            Configuration.HasTable_BugReports = false;

            // The OLE DB Tables schema restrictions are catalog, schema, table name and table
            // type. Restricting the type to "TABLE" leaves out system tables and views, and each
            // row's third column (index 2) is TABLE_NAME.
            var tables = DatabaseConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

            foreach (DataRow row in tables.Rows.OfType<DataRow>())
            {
                // Names must match exactly, including case. Unrecognised tables are ignored, and a
                // table that is absent leaves its section of Configuration as Reset left it.
                switch (row.ItemArray[2].ToString())
                {
                    case "Categories": DetermineCategoriesTableConfiguration(); break;
                    case "Dances": DetermineDancesTableConfiguration(); break;
                    case "Halls": DetermineHallsTableConfiguration(); break;
                    case "DanceLog": DetermineHistoryTableConfiguration(); break;
                    case "FixesNeeded": Configuration.HasTable_FixesNeeded = true; DetermineFixesNeededTableConfiguration(); break;
                    case "BugReports": Configuration.HasTable_BugReports = true; DetermineBugReportsTableConfiguration(); break;
                    case "Rhythms": DetermineRhythmsTableConfiguration(); break;
                    case "RemoteCodes": DetermineRemoteCodesTableConfiguration(); break;
                }
            }

            // The format assigned before the scan is replaced here: a SongID column in the dances
            // table marks a DanceMaster-compatible file, and anything else, including a file with
            // no Dances table, is treated as DanceWizard format.
            if (Configuration.DanceHasField_SongID)
            {
                Configuration.DatabaseFormat = DatabaseFormat.DanceMasterCompatible;
            }
            else
            {
                Configuration.DatabaseFormat = DatabaseFormat.DanceWizardFormat;
            }

            // Logs the detected configuration along with its feature, zero-length and field-size
            // summaries, so the schema of each opened file can be checked in the log.
            Log.Information("Database: Configuration: {@Configuration}", Configuration);
            Log.Information("Database: FeaturesSummary: {Features}", Configuration.DatabaseFeaturesSummary);
            Log.Information("Database: AllowZeroLengthSummary: {AllowZeroLength}", Configuration.DatabaseAllowZeroLengthSummary);
            Log.Information("Database: FieldSizesSummary: {FieldSizesSummary}", Configuration.DatabaseFieldSizesSummary);

            // Returns true whenever the method completes; a failure to connect surfaces as an
            // exception from ConnectToDatabase, not as false.
            return true;
        }
    }
}
