/*
 * Adds, updates and deletes rows for categories, remote code sets, dance history, fixes-needed
 * entries and bug reports in an OLE DB database. Most write methods share one shape. Unless
 * skipWriteAccessPrompt is set, they ask through PromptForDatabaseWrite and return a failure value
 * if declined. They then run a parameterized command on the shared DatabaseConnection; an
 * OleDbException is logged, shown in a CustomDialogBox and turned into a failure value. On success
 * they log and, for some record kinds, mirror the change into in-memory lists. Configuration flags
 * gate optional tables and columns, so SQL text and parameters are built from the same flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data;
using System.Data.OleDb;

using Serilog;
using DanceWizard.Controls;
using DanceWizard.RemoteControl;
using DanceWizard.RemoteControl.X10;

namespace DanceWizard {
	public partial class DanceMasterV3Database : DanceDatabase {

        /// <summary>
        /// Writes a category's name back to its Categories row, keyed by the category's Id. It
        /// returns true on success or when there is nothing to write, and false if the user
        /// declines or the command fails.
        /// </summary>
        internal override bool UpdateCategoryInDatabase(Category category, bool skipWriteAccessPrompt) {

            // A category that was never stored has no row to update, so this counts as success
            // without prompting or touching the database.
            if (!category.InDatabase) {
                return true;
            }

            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will update category " + category.Name +
                                        " in your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }

            }

            // OLE DB binds "?" placeholders by position, not by name. The name parameter added by
            // SetCategoryRecordSqlParameters must therefore come before the ID parameter added
            // next.
            OleDbCommand cmd = new OleDbCommand("UPDATE Categories SET [Category] = ? WHERE [ID] = ?", DatabaseConnection);
            SetCategoryRecordSqlParameters(cmd, category);
            cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = category.Id;
            try {
                cmd.ExecuteNonQuery();
            } catch (OleDbException e) {

                Log.Error("Database: UpdateCategory: Category: {@Category} Exception: {@Exception}", category, e);
                CustomDialogBox.ShowDialog("Update Category Database Failure", CustomDialogButton.OK,
                    "Update to category\n" + category.Name + "\nin your database failed.", e.Message);
                return false;
            }

            Log.Information("Database: UpdateCategory: Category: {@Category}", category);

            return true;
        }

        internal void SetCategoryRecordSqlParameters(OleDbCommand cmd, Category category) {
            OleDbParameter p;

            p = cmd.Parameters.Add("@Category", OleDbType.VarWChar); p.Value = category.Name;
        }

        /// <summary>
        /// Deletes a category and, when this database is the active one, drops it from the app's
        /// category list. It returns false if the user declines or the delete fails.
        /// </summary>
        internal override bool RemoveCategoryFromDatabase(Category category, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will remove category " + category.Name +
                                        " from your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }
            }

            // The match is on the category name rather than its Id, so every row carrying that
            // name is deleted.
            OleDbCommand cmd = new OleDbCommand("DELETE FROM Categories WHERE [Category] = ?", DatabaseConnection);
            OleDbParameter p;

            p = cmd.Parameters.Add("@Category", OleDbType.VarWChar); p.Value = category.Name;

            try {
                cmd.ExecuteNonQuery();

            } catch (OleDbException e) {
                Log.Error("Database: RemoveCategory: Category: {@Category} Exception: {@Exception}", category, e);
                CustomDialogBox.ShowDialog("Remove Category Database Failure", CustomDialogButton.OK,
                    "Removal of category\n" + category.Name + "\nfrom your database failed.", e.Message);
                return false;
            }

            Log.Information("Database: RemoveCategory: Category: {@Category}", category);

            // Need to remove category from AppContext.CategoryList if it's the active database in the app
            if (AppContext.DanceDatabase == this) {
                AppContext.RemoveCategory(category);
            }

            return true;
        }

        internal override bool AddRemoteProcessorToDatabase(RemoteCommandProcessor processor, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will add remote settings '" + processor.Name +
                                        "' to your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Prompts unless skipped, then routes on IsDanceMasterCodeSet. Code sets are written as
        /// RemoteCodes rows; any other processor goes to the private overload that takes only the
        /// processor.
        /// </summary>
        internal override bool UpdateRemoteProcessorInDatabase(RemoteCommandProcessor processor, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will update remote settings '" + processor.Name +
                                        "' in your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }

            }

            // A code set is expected to belong to an X10CommandProcessor; the assert states that
            // before the "as" cast hands it to the code-set writer.
            if (processor.IsDanceMasterCodeSet) {
                Utility.Assert(processor is X10CommandProcessor);
                return UpdateDanceMasterCodeSetInDatabase(processor as X10CommandProcessor);
            } else {
                return UpdateRemoteProcessorInDatabase(processor);
            }
        }

        /// <summary>
        /// Writes one RemoteCodes row for each of the eighteen buttons (A1–A8, B1–B8, Up, Down) of
        /// the processor's code set. Any OleDbException from a helper is caught here, reported
        /// once, and turned into false. Each button is its own command, so rows for buttons handled
        /// before the failing one are already written.
        /// </summary>
        private bool UpdateDanceMasterCodeSetInDatabase(X10CommandProcessor processor) {
            // Builds the transmitter key that groups this processor's rows in RemoteCodes. For
            // example, an Id of 3 gives "CM19A-3".
            string xmtrName = "CM19A-" + processor.Id.ToString();

            Log.Information("Database: UpdateDanceMasterCodeSetInDatabase: {@Processor}", processor);

            try {
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.A1);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.A2);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.A3);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.A4);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.A5);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.A6);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.A7);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.A8);

                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.B1);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.B2);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.B3);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.B4);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.B5);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.B6);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.B7);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.B8);

                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.Up);
                UpdateCodeSetBindingRecords(xmtrName, processor, RemoteButton.Down);

            } catch (OleDbException e) {

                Log.Error("Database: UpdateRemoteCodes: {XmtrName} Exception: {@Exception}", xmtrName, e);
                CustomDialogBox.ShowDialog("Update Remote Settings Database Failure", CustomDialogButton.OK,
                    "Update to remote settings\n" + processor.Name + "\nin your database failed.", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Computes the code string for one button and stores it under (xmtrName, codeNo), updating
        /// the row if it exists or inserting it otherwise. Database exceptions propagate to the
        /// caller.
        /// </summary>
        private void UpdateCodeSetBindingRecords(string xmtrName, X10CommandProcessor processor, RemoteButton button) {
            // The button's enum value is the row key within the transmitter, and it also feeds the
            // A/B offset arithmetic below.
            int codeNo = (int)button;
            string code = "";
            int offset;
            int offsetStart = 0;

            // Each house letter spans 16 positions from 'A'. For example, house code "C" gives 16
            // * 2 = 32. Only the first character of HouseCode is read.
            offset = 16 * (processor.HouseCode[0] - 'A');
            // Finds the index of the selected unit range among the available ranges; each range
            // spans 8 positions. If no range matches, offsetStart stays 0. For example, the second
            // range gives offsetStart = 8.
            for (int i = 0; i < processor.UnitCodeRanges.Count; i++) {
                if (processor.UnitCodeRange == processor.UnitCodeRanges[i]) {
                    offsetStart = 8 * i;
                    break;
                }
            }

            switch (button) {
                case (RemoteButton.A1):
                case (RemoteButton.A2):
                case (RemoteButton.A3):
                case (RemoteButton.A4):
                case (RemoteButton.A5):
                case (RemoteButton.A6):
                case (RemoteButton.A7):
                case (RemoteButton.A8):
                    // A buttons add the house offset, the range offset and the button's enum
                    // value, then prefix "64". For example, house "C" (32) with the second range
                    // (8) adds 40 to A-button values; an enum value of 2 would give "6442".
                    offset += offsetStart + (int)button;
                    code += "64" + offset.ToString();
                    break;

                case (RemoteButton.B1):
                case (RemoteButton.B2):
                case (RemoteButton.B3):
                case (RemoteButton.B4):
                case (RemoteButton.B5):
                case (RemoteButton.B6):
                case (RemoteButton.B7):
                case (RemoteButton.B8):
                    // B buttons use the same sum minus 8, which maps the B enum values down onto
                    // the A range before "65" is prefixed.
                    offset += offsetStart + (int)button - 8;
                    code += "65" + offset.ToString();
                    break;

                // Up and Down ignore the unit range and use only the house offset. For example,
                // house "C" gives "6632" for Up and "6732" for Down.
                case (RemoteButton.Up):
                    code += "66" + offset.ToString();
                    break;

                case (RemoteButton.Down):
                    code += "67" + offset.ToString();
                    break;
            }

            // Existence is checked first so each (XmtrName, CodeNo) pair ends up with exactly one
            // row written by this path, whether it is new or already present.
            if (CodeSetBindingRecordExists(xmtrName, codeNo)) {
                UpdateCodeSetBindingRecord(xmtrName, codeNo, code);
            } else {
                InsertCodeSetBindingRecord(xmtrName, codeNo, code);
            }

            Log.Debug("Database: UpdateCodeSetBindingRecord: {XmtrName} codeNo: {CodeNo} code: {Code}", xmtrName, codeNo, code);
        }

        /// <summary>
        /// Reports whether RemoteCodes already holds a row for this transmitter key and button
        /// number. Reading the first row is enough, so the reader is opened with SingleRow.
        /// </summary>
        private bool CodeSetBindingRecordExists(string xmtrName, int codeNo) {
            using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM RemoteCodes WHERE [XmtrName] = ? AND [CodeNo] = ?", DatabaseConnection)) {
                cmd.Parameters.Add("@XmtrName", OleDbType.VarWChar).Value = xmtrName;
                cmd.Parameters.Add("@CodeNo", OleDbType.Numeric).Value = codeNo;

                using (OleDbDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow)) {
                    if (rdr.Read()) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts one RemoteCodes row. The parameter order follows the column list because
        /// placeholders bind by position.
        /// </summary>
        private void InsertCodeSetBindingRecord(string xmtrName, int codeNo, string code) {
            using (OleDbCommand cmd = new OleDbCommand("INSERT INTO RemoteCodes ([XmtrName], [CodeNo], [Code]) VALUES (?, ?, ?)", DatabaseConnection)) {
                cmd.Parameters.Add("@XmtrName", OleDbType.VarWChar).Value = xmtrName;
                cmd.Parameters.Add("@CodeNo", OleDbType.Numeric).Value = codeNo;
                cmd.Parameters.Add("@Code", OleDbType.VarWChar).Value = code;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Replaces the Code of an existing RemoteCodes row. Code is added first because its
        /// placeholder comes before the two WHERE placeholders.
        /// </summary>
        private void UpdateCodeSetBindingRecord(string xmtrName, int codeNo, string code) {
            using (OleDbCommand cmd = new OleDbCommand("UPDATE RemoteCodes SET [Code] = ? WHERE [XmtrName] = ? AND [CodeNo] = ?", DatabaseConnection)) {
                cmd.Parameters.Add("@Code", OleDbType.VarWChar).Value = code;
                cmd.Parameters.Add("@XmtrName", OleDbType.VarWChar).Value = xmtrName;
                cmd.Parameters.Add("@CodeNo", OleDbType.Numeric).Value = codeNo;

                cmd.ExecuteNonQuery();
            }
        }

        private bool UpdateRemoteProcessorInDatabase(RemoteCommandProcessor processor) {
            return false;
        }

        internal override bool RemoveRemoteProcessorFromDatabase(RemoteCommandProcessor processor, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will remove remote settings '" + processor.Name +
                                        "' from your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts a DanceLog row for the history entry, stores the generated key in history.Id,
        /// and appends the entry to the app's history list when this is the active database. It
        /// returns false if the user declines or either command fails.
        /// </summary>
        public override bool AddHistoryToDatabase(History history, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will add a history record for dance " + history.Dance.Name +
                                        " to your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }

            }

            string fieldList;
            string valueList;

            fieldList = "[DanceID], [DanceDate], [LocationID], [LocationType], [Floor]";
            valueList = "?, ?, ?, ?, ?";

            // Optional columns are appended only when the configuration says the table has them.
            // SetHistoryRecordSqlParameters checks the same two flags in the same order, which
            // keeps the placeholder count and the parameter count equal.
            if (Configuration.HistoryHasField_WasTaught) {
                fieldList += ", [WasTaught]";
                valueList += ", ?";
            }

            if (Configuration.HistoryHasField_WasReviewed) {
                fieldList += ", [WasReviewed]";
                valueList += ", ?";
            }

            string cmdString = "INSERT INTO DanceLog (" + fieldList + ") VALUES (" + valueList + ")";

            OleDbCommand cmd = new OleDbCommand(cmdString, DatabaseConnection);
            // Fills the five fixed parameters and then the optional ones, matching the order of
            // fieldList.
            SetHistoryRecordSqlParameters(cmd, history);

            try {
                cmd.ExecuteNonQuery();

            } catch (OleDbException e) {
                Log.Error("Database: AddHistory: History: {@History} Exception: {@Exception}", history, e);
                CustomDialogBox.ShowDialog("Add History Database Failure", CustomDialogButton.OK,
                    "Addition of history record to your database failed.", e.Message);
                return false;
            }

            // Reuses the command on the same connection right after the insert, so @@IDENTITY
            // yields the key just generated. The insert parameters are cleared because the new
            // text has no placeholders.
            cmd.CommandText = "SELECT @@IDENTITY";
            cmd.Parameters.Clear();

            try {
                // The scalar is unboxed directly to int, so the identity value must come back as
                // an Int32.
                history.Id = (int)cmd.ExecuteScalar();

            } catch (OleDbException e) {
                Log.Error("Database: AddHistory: History: {@History} Exception: {@Exception}", history, e);
                CustomDialogBox.ShowDialog("Add History Database Failure", CustomDialogButton.OK,
                    "Addition of history record to your database failed.", e.Message);
                return false;
            }

            Log.Debug("Database: AddHistory: History: {@History}", history);

            // The in-memory list is only kept in step when this object is the database the app is
            // currently using.
            if (AppContext.DanceDatabase == this) {
                AppContext.HistoryList.Add(history);
            }
            return true;
        }

        /// <summary>
        /// Rewrites every mapped column of the DanceLog row whose ID equals history.Id. It returns
        /// false if the user declines or the update fails.
        /// </summary>
        public override bool UpdateHistoryInDatabase(History history, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will modify a history record for dance " + history.Dance.Name +
                                        " in your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }

            }


            string fieldList;

            // The SET list starts with the same five columns, in the same order, as the parameters
            // SetHistoryRecordSqlParameters adds.
            fieldList = "[DanceID] = ?, [DanceDate] = ?, [LocationID] = ?, [LocationType] = ?, [Floor] = ?";

            if (Configuration.HistoryHasField_WasTaught) {
                fieldList += ", [WasTaught] = ?";
            }

            if (Configuration.HistoryHasField_WasReviewed) {
                fieldList += ", [WasReviewed] = ?";
            }

            string cmdString = "UPDATE DanceLog SET " + fieldList + "WHERE [ID] = ?";
            OleDbCommand cmd = new OleDbCommand(cmdString, DatabaseConnection);
            SetHistoryRecordSqlParameters(cmd, history);
            // The ID value is added after all SET parameters because the WHERE placeholder is the
            // last "?" in the text.
            cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = history.Id;

            try {
                cmd.ExecuteNonQuery();
            } catch (OleDbException e) {

                Log.Error("Database: UpdateHistory: History: {@History} Exception: {@Exception}", history, e);
                CustomDialogBox.ShowDialog("Update History Database Failure", CustomDialogButton.OK,
                    "Update of history record in your database failed.", e.Message);
                return false;
            }

            Log.Information("Database: UpdateHistory: History: {@History}", history);

            return true;
        }

        /// <summary>
        /// Adds the DanceLog column values in column order: dance, date, venue id, venue type and
        /// floor, then WasTaught and WasReviewed when configured. Both the insert and the update
        /// rely on this exact order.
        /// </summary>
        internal void SetHistoryRecordSqlParameters(OleDbCommand cmd, History history) {
            cmd.Parameters.Add("@DanceID", OleDbType.Numeric).Value = history.Dance.Id;
            cmd.Parameters.Add("@DanceDate", OleDbType.Date).Value = history.Date;
            cmd.Parameters.Add("@LocationID", OleDbType.Numeric).Value = history.Venue.Id;
            cmd.Parameters.Add("@LocationType", OleDbType.Numeric).Value = history.Venue.VenueType;
            cmd.Parameters.Add("@Floor", OleDbType.Numeric).Value = history.Floor;

            if (Configuration.HistoryHasField_WasTaught) {
                cmd.Parameters.Add("@WasTaught", OleDbType.Integer).Value = history.WasTaught;
            }

            if (Configuration.HistoryHasField_WasReviewed) {
                cmd.Parameters.Add("@WasReviewed", OleDbType.Integer).Value = history.WasReviewed;
            }
        }

        /// <summary>
        /// Deletes the DanceLog row with history.Id and, when this is the active database, removes
        /// the entry from the app's history list.
        /// </summary>
        public override bool RemoveHistoryFromDatabase(History history, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will remove a history record for '" + history.Dance.Name +
                                        "' from your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }
            }

            OleDbCommand cmd = new OleDbCommand("DELETE FROM DanceLog WHERE [ID] = ?", DatabaseConnection);
            OleDbParameter p;

            p = cmd.Parameters.Add("@ID", OleDbType.VarWChar); p.Value = history.Id;

            try {
                cmd.ExecuteNonQuery();

            } catch (OleDbException e) {
                Log.Error("Database: RemoveHistory: History: {@History} Exception: {@Exception}", history, e);
                CustomDialogBox.ShowDialog("Remove History Database Failure", CustomDialogButton.OK,
                    "Removal of history record from your database failed.", e.Message);
                return false;
            }

            Log.Information("Database: RemoveHistory: History: {@History}", history);

            if (AppContext.DanceDatabase == this) {
                AppContext.HistoryList.Remove(history);
            }

            return true;
        }

        /// <summary>
        /// When the FixesNeeded table exists, inserts a row for the dance with the given date and
        /// timestamp and returns the new FixNeeded, which is also added to dance.FixesNeededList.
        /// It returns null if the table is absent, the user declines, or the insert fails.
        /// </summary>
        public override FixNeeded AddFixNeededRecord(Dance dance, DateTime dateAdded, TimeSpan timestamp, bool skipWriteAccessPrompt) {
            if (Configuration.HasTable_FixesNeeded) {
                if (!skipWriteAccessPrompt) {
                    string promptMessage = "This will add a fixes needed record for '" + dance.Name +
                                            "' to your database.\n" + "Do you want to proceed?";
                    if (!PromptForDatabaseWrite(null, promptMessage)) {
                        return null;
                    }
                }


                // The object is built before the insert so it can be logged on failure; it is only
                // added to the dance's list after the insert succeeds.
                FixNeeded fixNeeded = new FixNeeded(dateAdded, timestamp);

                string fieldList = "[DanceId], [DateAdded], [Timestamp]";
                string valueList = "?, ?, ?";

                string cmdString = "INSERT INTO FixesNeeded (" + fieldList + ") VALUES (" + valueList + ")";
                OleDbCommand cmd = new OleDbCommand(cmdString, DatabaseConnection);
                cmd.Parameters.Add("@DanceId", OleDbType.Numeric).Value = dance.Id;
                cmd.Parameters.Add("@DateAdded", OleDbType.Date).Value = dateAdded;
                // The timestamp is stored as whole milliseconds, with the fraction dropped by the
                // int cast. For example, 83.4567 seconds is 83456.7 ms and is stored as 83456.
                // RemoveFixNeededRecord applies the same conversion to find the row.
                cmd.Parameters.Add("@Timestamp", OleDbType.Numeric).Value = (int)timestamp.TotalMilliseconds;

                try {
                    cmd.ExecuteNonQuery();

                } catch (OleDbException e) {
                    Log.Error("Database: AddFixNeeded: Dance: {@Dance} FixNeeded: {@FixNeeded} Exception: {@Exception}", dance, fixNeeded, e);
                    CustomDialogBox.ShowDialog("Add FixesNeeded Database Failure", CustomDialogButton.OK,
                        "Addition of fixes needed record to your database failed.", e.Message);
                    return null;
                }

                Log.Information("Database: AddFixNeeded: Dance: {@Dance} FixNeeded: {@FixNeeded}", dance, fixNeeded);
                dance.FixesNeededList.Add(fixNeeded);

                return fixNeeded;
            } else return null;
        }

        /// <summary>
        /// Deletes the FixesNeeded row matching the dance and the millisecond timestamp, then
        /// removes the entry from dance.FixesNeededList. A missing table counts as success with
        /// nothing to do.
        /// </summary>
        public override bool RemoveFixNeededRecord(Dance dance, FixNeeded fixNeeded, bool skipWriteAccessPrompt) {
            if (!Configuration.HasTable_FixesNeeded) {
                return true;
            }

            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will remove a fixes needed record for '" + dance.Name +
                                        "' from your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }
            }

            // A row is identified by DanceId together with Timestamp. If several rows share both
            // values, all of them are deleted.
            OleDbCommand cmd = new OleDbCommand("DELETE FROM FixesNeeded WHERE [DanceId] = ? AND [Timestamp] = ?", DatabaseConnection);
            cmd.Parameters.Add("@DanceId", OleDbType.VarWChar).Value = dance.Id;
            cmd.Parameters.Add("@Timestamp", OleDbType.Numeric).Value = (int)fixNeeded.Timestamp.TotalMilliseconds;

            try {
                cmd.ExecuteNonQuery();

            } catch (OleDbException e) {
                Log.Error("Database: RemoveFixNeeded: Dance: {@Dance} FixNeeded: {@FixNeeded} Exception: {@Exception}", dance, fixNeeded, e);
                CustomDialogBox.ShowDialog("Remove FixesNeeded Database Failure", CustomDialogButton.OK,
                    "Removal of fixes needed record from your database failed.", e.Message);
                return false;
            }

            Log.Information("Database: RemoveFixNeeded: Dance: {@Dance} FixNeeded: {@FixNeeded}", dance, fixNeeded);
            // The in-memory entry is removed only after the delete succeeded, so a failed delete
            // leaves list and table unchanged.
            dance.FixesNeededList.Remove(fixNeeded);

            return true;


        }

        /// <summary>
        /// Deletes every FixesNeeded row for the dance and empties its list. A missing table counts
        /// as success without prompting.
        /// </summary>
        public override bool RemoveFixesNeededRecords(Dance dance, bool skipWriteAccessPrompt) {
            if (!Configuration.HasTable_FixesNeeded) {
                return true;
            }

            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will remove all fixes needed records for '" + dance.Name +
                                        "' from your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }
            }

            OleDbCommand cmd = new OleDbCommand("DELETE FROM FixesNeeded WHERE [DanceId] = ?", DatabaseConnection);
            cmd.Parameters.Add("@DanceId", OleDbType.Numeric).Value = dance.Id;

            try {
                cmd.ExecuteNonQuery();

            } catch (OleDbException e) {
                Log.Error("Database: RemoveFixesNeeded: Dance: {@Dance} Exception: {@Exception}", dance, e);
                CustomDialogBox.ShowDialog("Remove FixesNeeded Database Failure", CustomDialogButton.OK,
                    "Remove of all fixes needed records for dance failed.", e.Message);
                return false;
            }

            Log.Information("Database: RemoveFixesNeeded: Dance: {@Dance}", dance);
            dance.FixesNeededList.Clear();

            return true;

        }

        /// <summary>
        /// Rebuilds dance.FixesNeededList from the FixesNeeded table. The list is cleared first, so
        /// it ends up empty when the table is absent or the dance is not flagged as needing fixes.
        /// </summary>
        public override void PopulateFixesNeededList(Dance dance) {


            dance.FixesNeededList.Clear();
            if (Configuration.HasTable_FixesNeeded) {
                // The query only runs for dances flagged NeedsFixing; for other dances the list
                // stays empty.
                if (dance.NeedsFixing) {
                    OleDbCommand cmd = new OleDbCommand("SELECT * from FixesNeeded WHERE DanceId = ?", DatabaseConnection);
                    cmd.Parameters.Add("@DanceId", OleDbType.Numeric).Value = dance.Id;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);


                    DataTable dt = new DataTable();
                    adapter.Fill(dt);

                    foreach (DataRow r in dt.Rows) {
                        try {
                            // Timestamp is read back as an int millisecond count and turned into a
                            // TimeSpan, reversing the conversion used when the row was written.
                            dance.FixesNeededList.Add(new FixNeeded((DateTime)r["DateAdded"], new TimeSpan(0, 0, 0, 0, (int)r["Timestamp"])));
                        } catch (OleDbException e) {
                            CustomDialogBox.ShowDialog("Processing FixesNeeded Failure", CustomDialogButton.OK,
                                "Processing of fixes needed records from your database failed.", e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a BugReports row and stores the generated key in bugReport.Id. When the
        /// BugReports table is absent, nothing is written and the method still returns true.
        /// </summary>
        public override bool AddBugReportToDatabase(BugReport bugReport, bool skipWriteAccessPrompt) {
            if (Configuration.HasTable_BugReports) {
                if (!skipWriteAccessPrompt) {
                    string promptMessage = "This will add a bug report record for '" + bugReport.Guid.ToString() +
                                            "' to your database.\n" + "Do you want to proceed?";
                    if (!PromptForDatabaseWrite(null, promptMessage)) {
                        return false;
                    }

                }

                string fieldList;
                string valueList;

                fieldList = "[Guid], [CreationDate], [EmailedDate], [ShortDescription]";
                valueList = "?, ?, ?, ?";

                string cmdString = "INSERT INTO BugReports (" + fieldList + ") VALUES (" + valueList + ")";

                OleDbCommand cmd = new OleDbCommand(cmdString, DatabaseConnection);
                // The Guid is stored as its string form; ReadBugReports parses it back with
                // Guid.Parse.
                cmd.Parameters.Add("@Guid", OleDbType.VarWChar).Value = bugReport.Guid.ToString();
                cmd.Parameters.Add("@CreationDate", OleDbType.Date).Value = bugReport.CreationDate;
                cmd.Parameters.Add("@EmailedDate", OleDbType.Date).Value = bugReport.EmailedDate;
                cmd.Parameters.Add("@ShortDescription", OleDbType.VarWChar).Value = bugReport.ShortDescription;

                try {
                    cmd.ExecuteNonQuery();

                } catch (OleDbException e) {
                    Log.Error("Database: AddBugReport: Bug: {@Bug} Exception: {@Exception}", bugReport, e);
                    CustomDialogBox.ShowDialog("Add Bug Report Failure", CustomDialogButton.OK,
                        "Addition of bug report record to your database failed.", e.Message);
                    return false;
                }

                // As with history, the identity is read on the same command and connection right
                // after the insert, with the parameters cleared first.
                cmd.CommandText = "SELECT @@IDENTITY";
                cmd.Parameters.Clear();

                try {
                    bugReport.Id = (int)cmd.ExecuteScalar();

                } catch (OleDbException e) {
                    Log.Error("Database: AddBugReport: Bug: {@Bug} Exception: {@Exception}", bugReport, e);
                    CustomDialogBox.ShowDialog("Add Bug Report Failure", CustomDialogButton.OK,
                        "Addition of bug report record to your database failed.", e.Message);
                    return false;
                }

                Log.Information("Database: AddBugReport: Bug: {@Bug}", bugReport);
            }
            return true;


        }

        /// <summary>
        /// Rewrites all four stored fields of the BugReports row whose Id equals bugReport.Id. It
        /// returns false if the user declines or the update fails.
        /// </summary>
        public override bool UpdateBugReportInDatabase(BugReport bugReport, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will update bug report " + bugReport.Guid.ToString() +
                                        " in your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }

            }

            string setClause;

            setClause = "UPDATE BugReports SET [Guid] = ?, [CreationDate] = ?, [EmailedDate] = ?, [ShortDescription] = ?";

            OleDbCommand cmd = new OleDbCommand(setClause + " WHERE [Id] = ?", DatabaseConnection);
            cmd.Parameters.Add("@Guid", OleDbType.VarWChar).Value = bugReport.Guid.ToString();
            cmd.Parameters.Add("@CreationDate", OleDbType.Date).Value = bugReport.CreationDate;
            cmd.Parameters.Add("@EmailedDate", OleDbType.Date).Value = bugReport.EmailedDate;
            cmd.Parameters.Add("@ShortDescription", OleDbType.VarWChar).Value = bugReport.ShortDescription;
            // The Id comes last because its placeholder in the WHERE clause follows the four SET
            // placeholders.
            cmd.Parameters.Add("@Id", OleDbType.Numeric).Value = bugReport.Id;

            try {
                cmd.ExecuteNonQuery();
            } catch (OleDbException e) {
                Log.Error("Database: UpdateBugReportInDatabase: Bug: {@Bug} Exception: {@Exception}", bugReport, e);
                CustomDialogBox.ShowDialog("Update Bug Report Database Failure", CustomDialogButton.OK,
                    "Update bug report \n" + bugReport.Guid.ToString() + " in your database failed.", e.Message);
                return false;
            }

            Log.Information("Database: UpdateBugReportInDatabase: Bug: {@Bug}", bugReport);

            return true;
        }

        /// <summary>
        /// Deletes the BugReports row with the report's Id, after an optional confirmation prompt.
        /// </summary>
        public override bool RemoveBugReportFromDatabase(BugReport bugReport, bool skipWriteAccessPrompt) {
            if (!skipWriteAccessPrompt) {
                string promptMessage = "This will remove bug report " + bugReport.Guid.ToString() +
                                        " from your database.\n" + "Do you want to proceed?";
                if (!PromptForDatabaseWrite(null, promptMessage)) {
                    return false;
                }
            }

            OleDbCommand cmd = new OleDbCommand("DELETE FROM BugReports WHERE [Id] = ?", DatabaseConnection);
            OleDbParameter p;

            p = cmd.Parameters.Add("@Id", OleDbType.Numeric); p.Value = bugReport.Id;

            try {
                cmd.ExecuteNonQuery();

            } catch (OleDbException e) {
                Log.Error("Database: RemoveBugReport: Bug: {@Bug} Exception: {@Exception}", bugReport, e);
                CustomDialogBox.ShowDialog("Remove Bug Report Database Failure", CustomDialogButton.OK,
                    "Removal of bug report \n" + bugReport.Guid.ToString() + 
                    "\nfrom your database failed.", e.Message);
                return false;
            }

            Log.Information("Database: RemoveBugReport: Bug: {@Bug}", bugReport);

            return true;
        }

        /// <summary>
        /// Loads every BugReports row into new BugReport objects. When the table is absent the list
        /// is empty.
        /// </summary>
        public override List<BugReport> ReadBugReports() {
            List<BugReport> bugReports = new List<BugReport>();

            if (Configuration.HasTable_BugReports) {
                OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand("SELECT * FROM BugReports", DatabaseConnection));
                DataTable dt = new DataTable();
                adapter.Fill(dt);

                foreach (DataRow r in dt.Rows) {
                    BugReport bugReport = new BugReport();
                    bugReport.Id = (int)r["Id"];
                    // Guid.Parse throws if the stored text is not a valid GUID, and that exception
                    // is not caught here.
                    bugReport.Guid = Guid.Parse((string)r["Guid"]);
                    bugReport.CreationDate = (DateTime)r["CreationDate"];
                    // An unsent report was stored with DateTime.MinValue, which the database keeps as OLE date 0
                    bugReport.EmailedDate = r.IsNull("EmailedDate") || ((DateTime)r["EmailedDate"]).ToOADate() == 0 ? DateTime.MinValue : (DateTime)r["EmailedDate"];
                    // A null description is read as an empty string, so callers never see null in
                    // ShortDescription.
                    bugReport.ShortDescription = r.IsNull("ShortDescription") ? "" : (string)r["ShortDescription"];
                    bugReports.Add(bugReport);
                }
            }

            return bugReports;
        }

    }
}
