/*
 * Adds one column or table to a Jet database over OLE DB, then on success sets the matching
 * Configuration flag so the rest of the program knows the schema has that item. The public
 * overrides each name a table, a column and its Jet DDL type. They then hand off to
 * AddColumnToDatabaseTable, or build a list of DatabaseFieldDefinition entries for
 * AddTableToDatabase, which creates the table and then its indexes. Each write helper first
 * consults PromptForDatabaseWrite unless skipWriteAccessPrompt is true. Failures are logged
 * through Serilog, shown in a dialog and returned as false, so Configuration is left unchanged.
 * The two ADOX helpers read or set column properties through DatabaseCatalog instead of through
 * SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using DanceWizard.Controls;
using Serilog;

namespace DanceWizard
{
    public partial class DanceMasterV3Database : DanceDatabase
    {
        /// <summary>
        /// The Configuration flag is set only after the ALTER succeeds. A declined prompt or a
        /// failed command returns false with the flag still false, so the same call can be made
        /// again later.
        /// </summary>
        public override bool AddDanceField_StarsRating(bool skipWriteAccessPrompt = false)
        {
            if (AddColumnToDatabaseTable("Dances", "StarsRating", "INTEGER", skipWriteAccessPrompt))
            {
                Configuration.DanceHasField_StarsRating = true;
                return true;
            }
            return false;
        }

        public override bool AddDanceField_AlwaysUnmuteVoiceCues(bool skipWriteAccessPrompt = false)
        {
            if (AddColumnToDatabaseTable("Dances", "AlwaysUnmuteVoiceCues", "BIT", skipWriteAccessPrompt))
            {
                Configuration.DanceHasField_AlwaysUnmuteVoiceCues = true;
                return true;
            }
            return false;
        }

        public override bool AddDanceField_MusicStartOffset(bool skipWriteAccessPrompt = false)
        {
            if (AddColumnToDatabaseTable("Dances", "MusicStartOffset", "INTEGER", skipWriteAccessPrompt))
            {
                Configuration.DanceHasField_MusicStartOffset = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// COUNTER is Jet's autonumber type. A unique index on ID is added right after the column.
        /// AddIndexToTable is not wrapped in a try here, so an exception from index creation
        /// propagates to the caller before CategoryHasField_ID is set.
        /// </summary>
        public override bool AddCategoryField_ID(bool skipWriteAccessPrompt)
        {
            if (AddColumnToDatabaseTable("Categories", "ID", "COUNTER", skipWriteAccessPrompt))
            {
                AddIndexToTable("Categories", "ID", true);
                Configuration.CategoryHasField_ID = true;
                return true;
            }
            return false;
        }

        public override bool AddRhythmField_BeatsPerMeasure(bool skipWriteAccessPrompt)
        {
            if (AddColumnToDatabaseTable("Rhythms", "BeatsPerMeasure", "INTEGER", skipWriteAccessPrompt))
            {
                Configuration.RhythmHasField_BeatsPerMeasure = true;
                return true;
            }
            return false;
        }

        public override bool AddRhythmField_BeatsPerMinute(bool skipWriteAccessPrompt)
        {
            // The column width comes from DatabaseFieldLimits. A limit of 20, for example, would
            // produce the configuration string "TEXT(20)".
            if (AddColumnToDatabaseTable("Rhythms", "BeatsPerMinute", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Rhythm_BeatsPerMinute), skipWriteAccessPrompt))
            {
                Configuration.RhythmHasField_BeatsPerMinute = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like AddCategoryField_ID: it adds an autonumber column and then a unique index,
        /// and an index failure propagates before the flag is set.
        /// </summary>
        public override bool AddRhythmField_ID(bool skipWriteAccessPrompt)
        {
            if (AddColumnToDatabaseTable("Rhythms", "ID", "COUNTER", skipWriteAccessPrompt))
            {
                AddIndexToTable("Rhythms", "ID", true);
                Configuration.RhythmHasField_ID = true;
                return true;
            }
            return false;
        }

        public override bool AddVenueField_ContactEmail(bool skipWriteAccessPrompt)
        {
            // Venues live in the Halls table. Besides the presence flag, the width the column was
            // actually created with is copied into Configuration.
            if (AddColumnToDatabaseTable("Halls", "ContactEmail", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_Venue_ContactEmail), skipWriteAccessPrompt))
            {
                Configuration.VenueHasField_ContactEmail = true;
                Configuration.MaxLength_Venue_ContactEmail = DatabaseFieldLimits.MaxLength_Venue_ContactEmail;
                return true;
            }
            return false;
        }

        /// <summary>
        /// History rows live in the DanceLog table; BIT is Jet's yes/no type.
        /// </summary>
        public override bool AddHistoryField_WasTaught(bool skipWriteAccessPrompt)
        {
            if (AddColumnToDatabaseTable("DanceLog", "WasTaught", "BIT", skipWriteAccessPrompt))
            {
                Configuration.HistoryHasField_WasTaught = true;
                return true;
            }
            return false;
        }

        public override bool AddHistoryField_WasReviewed(bool skipWriteAccessPrompt)
        {
            if (AddColumnToDatabaseTable("DanceLog", "WasReviewed", "BIT", skipWriteAccessPrompt))
            {
                Configuration.HistoryHasField_WasReviewed = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// DateAdded uses Jet's Now() as a column default, so rows get the insert time without the
        /// caller supplying it.
        /// </summary>
        public override bool AddFixesNeededTable(bool skipWriteAccessPrompt)
        {
            List<DatabaseFieldDefinition> columns = new List<DatabaseFieldDefinition>();
            columns.Add(new DatabaseFieldDefinition("DanceId", "INTEGER", true, false));
            columns.Add(new DatabaseFieldDefinition("DateAdded", "DATETIME DEFAULT Now()"));
            columns.Add(new DatabaseFieldDefinition("Timestamp", "INTEGER"));
            if (AddTableToDatabase("FixesNeeded", columns, skipWriteAccessPrompt))
            {
                Configuration.HasTable_FixesNeeded = true;
                // Both flags are set together, so they are only true once the table and its
                // DanceId index were both created, as AddTableToDatabase reports success only
                // after all indexes are made.
                Configuration.FixesNeededField_DanceId_IsIndexed = true;
                return true;
            }
            return false;
        }

        public override bool AddBugReportsTable(bool skipWriteAccessPrompt)
        {
            List<DatabaseFieldDefinition> columns = new List<DatabaseFieldDefinition>();
            // Id is an autonumber key; both boolean arguments are true, unlike DanceId in the
            // FixesNeeded table.
            columns.Add(new DatabaseFieldDefinition("Id", "COUNTER", true, true));
            columns.Add(new DatabaseFieldDefinition("Guid", "TEXT(40)"));
            columns.Add(new DatabaseFieldDefinition("CreationDate", "DATE"));
            columns.Add(new DatabaseFieldDefinition("EmailedDate", "DATE"));
            columns.Add(new DatabaseFieldDefinition("ShortDescription", string.Format("TEXT({0})", DatabaseFieldLimits.MaxLength_BugReports_ShortDescription)));
            if (AddTableToDatabase("BugReports", columns, skipWriteAccessPrompt))
            {
                Configuration.HasTable_BugReports = true;
                // The ShortDescription width the table was built with is recorded in
                // Configuration, just as AddVenueField_ContactEmail does for its field.
                Configuration.MaxLength_BugReports_ShortDescription = DatabaseFieldLimits.MaxLength_BugReports_ShortDescription;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs "alter table [T] add column [C] &lt;configuration&gt;". Names are bracketed so
        /// names with spaces or reserved words still parse, while the configuration string is
        /// appended as is and must be valid Jet type text. Returns false when the user declines or
        /// an OleDbException occurs. Other exception types are not caught here.
        /// </summary>
        private bool AddColumnToDatabaseTable(string tableName, string columnName, string columnConfiguration, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                // The \n splits the dialog text into a statement line and a question line.
                string prompt = "This will add field '" + columnName + "' to your database " + tableName + " table.\nDo you want to proceed?";
                if (!PromptForDatabaseWrite(null, prompt))
                {
                    return false;
                }
            }

            using OleDbCommand command = new OleDbCommand("alter table [" + tableName + "] add column [" + columnName + "] " + columnConfiguration, DatabaseConnection);
            // The using declaration disposes the command at method exit on every path, including
            // the early return from the catch.
            try
            {
                command.ExecuteNonQuery();
            }
            catch (OleDbException ex)
            {
                Log.Error("Database: AddField: Table: {Table} Field: {Field} Configuration: {Configuration} Exception: {@Exception}", tableName, columnName, columnConfiguration, ex);
                CustomDialogBox.ShowDialog("Add Database Field Failed", CustomDialogButton.OK, "Addition of field '" + columnName + "' to your database " + tableName + " table failed.", ex.Message, null, null, false);
                return false;
            }

            Log.Information("Database: AddField: Table: {Table} Field: {Field} Configuration: {Configuration}", tableName, columnName, columnConfiguration);
            return true;
        }

        /// <summary>
        /// Same flow as AddColumnToDatabaseTable but issues "alter column", changing the type or
        /// size of an existing column rather than adding one.
        /// </summary>
        private bool UpdateColumnInDatabaseTable(string tableName, string columnName, string columnConfiguration, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                string prompt = "This will modify field '" + columnName + "' in your database " + tableName + " table.\nDo you want to proceed?";
                if (!PromptForDatabaseWrite(null, prompt))
                {
                    return false;
                }
            }

            using OleDbCommand command = new OleDbCommand("alter table [" + tableName + "] alter column [" + columnName + "] " + columnConfiguration, DatabaseConnection);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (OleDbException ex)
            {
                Log.Error("Database: ModifyField: Table: {Table} Field: {Field} Configuration: {Configuration} Exception: {@Exception}", tableName, columnName, columnConfiguration, ex);
                CustomDialogBox.ShowDialog("Modify Database Field Failed", CustomDialogButton.OK, "Modification of field '" + columnName + "' in your database " + tableName + " table failed.", ex.Message, null, null, false);
                return false;
            }

            Log.Information("Database: ModifyField: Table: {Table} Field: {Field} Configuration: {Configuration}", tableName, columnName, columnConfiguration);
            return true;
        }

        /// <summary>
        /// Works in two phases: one CREATE TABLE with every column, then one CREATE INDEX per
        /// column marked Indexed.
        /// </summary>
        private bool AddTableToDatabase(string tableName, List<DatabaseFieldDefinition> columns, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                string prompt = "This will add table '" + tableName + "' to your database.\nDo you want to proceed?";
                if (!PromptForDatabaseWrite(null, prompt))
                {
                    return false;
                }
            }

            // Builds a comma-separated column list. For example, a column named A with definition
            // "INTEGER" and NotNull true becomes "[A] INTEGER NOT NULL", and a second entry is
            // appended after ", ".
            string columnList = "";
            foreach (DatabaseFieldDefinition column in columns)
            {
                // The separator is added only before entries after the first, so there is no
                // leading comma. An empty list yields "create table [T]()".
                if (columnList != "")
                {
                    columnList += ", ";
                }
                columnList = columnList + "[" + column.Name + "] " + column.Definition;
                if (column.NotNull)
                {
                    columnList += " NOT NULL";
                }
            }

            try
            {
                string sql = "create table [" + tableName + "](" + columnList + ")";
                using OleDbCommand command = new OleDbCommand(sql, DatabaseConnection);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.Error("Database: AddTable: Table: {Table} Fields: {@Fields} Exception: {@Exception}", tableName, columns, ex);
                CustomDialogBox.ShowDialog("Create Database Table Failed", CustomDialogButton.OK, "Creation of table '" + tableName + "' in your database failed.", ex.Message, null, null, false);
                return false;
            }

            // Indexes need the table to exist, so they are created afterwards. If one fails, false
            // is returned even though the table and any earlier indexes remain, and the caller
            // leaves its Configuration flags unset.
            foreach (DatabaseFieldDefinition column in columns)
            {
                if (column.Indexed)
                {
                    try
                    {
                        AddIndexToTable(tableName, column.Name, column.Unique);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Database: AddTable: Table: {Table} Fields: {@Fields} Exception: {@Exception}", tableName, columns, ex);
                        CustomDialogBox.ShowDialog("Create Database Table Failed", CustomDialogButton.OK, "Creation of table '" + tableName + "' in your database failed.", ex.Message, null, null, false);
                        return false;
                    }
                }
            }

            Log.Information("Database: AddTable: Table: {Table} Fields: {@Fields}", tableName, columns);
            return true;
        }

        /// <summary>
        /// The index is named after its column. For example, ("FixesNeeded", "DanceId", false)
        /// gives "create index [DanceId] on [FixesNeeded] ([DanceId])". There is no exception
        /// handling here, so callers decide how failures are reported.
        /// </summary>
        private void AddIndexToTable(string tableName, string columnName, bool isUnique)
        {
            string sql = "create " + (isUnique ? "unique " : "") + "index [" + columnName + "] on [" + tableName + "] ([" + columnName + "])";
            using OleDbCommand command = new OleDbCommand(sql, DatabaseConnection);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the named ADOX property value, or null when the catalog, table or column is null
        /// or any exception is thrown. Exceptions are logged only as warnings, without a dialog.
        /// </summary>
        private object GetAdoxColumnProperty(string tableName, string columnName, string propertyName)
        {
            try
            {
                if (DatabaseCatalog != null)
                {
                    ADOX.Table table = DatabaseCatalog.Tables[tableName];
                    if (table != null)
                    {
                        ADOX.Column column = table.Columns[columnName];
                        if (column != null)
                        {
                            return column.Properties[propertyName].Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Database: GetAdoxColumnProperty: Table: {Table} Column: {Column} Property: {Property} Exception: {@Exception}", tableName, columnName, propertyName, ex);
            }
            return null;
        }

        /// <summary>
        /// Sets Jet's "Allow Zero Length" so the column accepts empty strings as distinct from
        /// null. Returns false silently when the catalog, table or column is null, but shows a
        /// dialog when an exception occurs.
        /// </summary>
        private bool EnableAllowZeroLength(string tableName, string columnName)
        {
            try
            {
                if (DatabaseCatalog != null)
                {
                    ADOX.Table table = DatabaseCatalog.Tables[tableName];
                    if (table != null)
                    {
                        ADOX.Column column = table.Columns[columnName];
                        if (column != null)
                        {
                            column.Properties["Jet OLEDB:Allow Zero Length"].Value = true;
                            Log.Information("Database: AllowZeroLength: Enabled Table: {Table} Column: {Column}", tableName, columnName);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Database: EnableAllowZeroLength: Table: {Table} Column: {Column} Exception: {@Exception}", tableName, columnName, ex);
                CustomDialogBox.ShowDialog("Modify Database Field Failed", CustomDialogButton.OK, "Modification of field '" + columnName + "' to your database " + tableName + " table failed.", ex.Message, null, null, false);
            }
            return false;
        }

        /// <summary>
        /// Returns true at once when writes are already allowed in AppSettings. Otherwise it shows
        /// a modal Yes/No dialog. Answering Yes with the checkbox ticked sets AllowDatabaseWrites,
        /// so later writes skip the prompt. Any result other than Yes returns false.
        /// </summary>
        private bool PromptForDatabaseWrite(string title, string prompt)
        {
            if (AppSettings.AllowDatabaseWrites)
            {
                return true;
            }

            CustomDialogBox dialog = new CustomDialogBox("Allow Database Write Prompt", CustomDialogButton.YesNo, "DanceWizard is not currently configured to allow writes to your database.", prompt, "Enable future writes without asking", false);
            dialog.ShowDialog();
            switch (dialog.Choice)
            {
                case CustomDialogChoice.Yes:
                    if (dialog.CheckBoxIsChecked)
                    {
                        AppSettings.AllowDatabaseWrites = true;
                    }
                    return true;
                case CustomDialogChoice.No:
                    break;
            }
            return false;
        }
    }
}
