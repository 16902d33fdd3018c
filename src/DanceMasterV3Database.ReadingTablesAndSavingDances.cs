using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using Serilog;

using DanceWizard.Controls;
using DanceWizard.Support;

using DanceWizard.Properties;

namespace DanceWizard
{
    public partial class DanceMasterV3Database : DanceDatabase
    {
        /// <summary>
        /// Rebuilds the three rhythm lists from the Rhythms table. RhythmList holds only database
        /// rhythms. RhythmSelectionList starts with EmptyRhythm and RhythmFilterList with
        /// AllRhythms, and each is followed by the same rhythms in name order.
        /// </summary>
        private void PopulateRhythmLists()
        {
            // Name order comes from this dictionary, keyed by the untrimmed name. The DataView
            // sort does not change the order of table.Rows.
            var sortedRhythms = new SortedDictionary<string, Rhythm>();
            var cmd = new OleDbCommand("select * from Rhythms", DatabaseConnection);
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            DataTable table = new DataTable();
            adapter.Fill(table);
            DataView view = table.AsDataView();
            view.Sort = "Rhythm ASC";

            foreach (DataRow row in table.Rows)
            {
                // Rows with a blank name are dropped, and so is any row with AllRhythms'
                // abbreviation, since that entry is added to the filter list separately.
                if (!string.IsNullOrWhiteSpace(row["Rhythm"].ToString()) && row["Abbreviation"].ToString() != AppContext.AllRhythms.Abbreviation)
                {
                    // An ID is drawn from NextRhythmId for every kept row, even when the ID column
                    // replaces it below.
                    var rhythm = new Rhythm(Rhythm.NextRhythmId++, row["Rhythm"].ToString().Trim(),
                        row["Abbreviation"].ToString().Trim(), 0, new BeatsPerMinuteRange());
                    if (Configuration.RhythmHasField_BeatsPerMeasure)
                    {
                        if (!row.IsNull("BeatsPerMeasure"))
                        {
                            try
                            {
                                // Unboxing needs the stored value to be exactly Int32. Any other
                                // numeric type throws, and the value set by the constructor stays.
                                rhythm.BeatsPerMeasure = (Int32)row["BeatsPerMeasure"];
                            }
                            catch { };
                        }
                    }
                    if (Configuration.RhythmHasField_BeatsPerMinute)
                    {
                        if (!row.IsNull("BeatsPerMinute"))
                        {
                            try
                            {
                                rhythm.BeatsPerMinute = BeatsPerMinuteRange.Parse((string)row["BeatsPerMinute"]);
                            }
                            catch { };
                        }
                    }

                    if (Configuration.RhythmHasField_ID)
                    {
                        try
                        {
                            // If the cast fails, the ID drawn from NextRhythmId is kept.
                            rhythm.Id = (Int32)row["ID"];
                        }
                        catch { };
                    }

                    // A second row with the same name makes Add throw. That ends the load before
                    // any list is cleared.
                    sortedRhythms.Add(row["Rhythm"].ToString(), rhythm);
                }
            }

            AppContext.RhythmList.Clear();
            AppContext.RhythmSelectionList.Clear();
            AppContext.RhythmFilterList.Clear();

            AppContext.RhythmSelectionList.Add(AppContext.EmptyRhythm);
            AppContext.RhythmFilterList.Add(AppContext.AllRhythms);

            foreach (KeyValuePair<string, Rhythm> kvpair in sortedRhythms)
            {
                AppContext.RhythmList.Add(kvpair.Value);
                AppContext.RhythmSelectionList.Add(kvpair.Value);
                AppContext.RhythmFilterList.Add(kvpair.Value);
            }

            // Replace any truncated name with the full name defined by the base
            foreach (var rhythm in AppContext.RhythmList)
            {
                var defaultName = Rhythm.StandardRhythmName(rhythm.Abbreviation);
                // A stored name equal to the standard name cut to MaxLength_Rhythm_Name is taken
                // as truncated. Example: with a limit of 10, a 14-character standard name stored
                // as its first 10 characters is restored in full. Math.Min keeps Substring in
                // range when the standard name is shorter than the limit.
                if (rhythm.Name == defaultName.Substring(0, Math.Min(defaultName.Length, Configuration.MaxLength_Rhythm_Name)))
                {
                    rhythm.Name = Rhythm.StandardRhythmName(rhythm.Abbreviation);
                }
            }

            Log.Information("Database: Rhythm Count {Count}", AppContext.RhythmList.Count);
            Log.Debug("Database: Rhythms: {@RhythmList}", AppContext.RhythmList);
        }

        /// <summary>
        /// Adds every non-blank category to AppContext and marks it as stored in the database.
        /// </summary>
        private void ReadCategoryTable()
        {
            var cmd = new OleDbCommand("select * from Categories", DatabaseConnection);
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            DataTable table = new DataTable();
            adapter.Fill(table);
            DataView view = table.AsDataView();
            view.Sort = "Category ASC";

            foreach (DataRow record in table.Rows)
            {
                if (!string.IsNullOrWhiteSpace(record["Category"].ToString()))
                {
                    var category = AppContext.AddCategory(record["Category"].ToString());
                    category.InDatabase = true;
                    // Without an ID column, IDs come from NextCategoryId. With one, a value that
                    // is not an Int32 leaves the category's ID unchanged.
                    if (Configuration.CategoryHasField_ID)
                    {
                        try
                        {
                            category.Id = (int)record["ID"];
                        }
                        catch { }
                    }
                    else
                    {
                        category.Id = Category.NextCategoryId++;
                    }
                }
            }

            Log.Information("Database: Category Count {Count}", AppContext.CategoryList.Count);
            Log.Debug("Database: Categories: {@CategoryList}", AppContext.CategoryList);
        }

        /// <summary>
        /// Appends to the venue lists and VenueDictionary without clearing them, so they are
        /// expected to start empty. AllVenues is placed first in the filter list.
        /// </summary>
        private void PopulateVenueList()
        {
            var sortedVenues = new SortedDictionary<string, Venue>();
            var cmd = new OleDbCommand("select * from Halls", DatabaseConnection);
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            DataTable table = new DataTable();
            adapter.Fill(table);
            DataView view = table.AsDataView();
            view.Sort = "Name ASC";

            foreach (DataRow row in table.Rows)
            {
                // This try has no catch, so a missing or non-integer ID, or a duplicate, throws
                // out of the method and stops the load.
                try
                {
                    // Only an empty name is skipped. A name made of spaces is kept.
                    if (row["Name"].ToString() != "")
                    {
                        var venue = new Venue((int)row["ID"], row["Name"].ToString());

                        #region Get optional fields if they exist
                        if (!row.IsNull("Type"))
                        {
                            try
                            {
                                // The number is cast to the enum without a range check, so an
                                // undefined number is stored as is. Text that is not a number is
                                // ignored.
                                venue.VenueType = (VenueType)int.Parse(row["Type"].ToString());
                            }
                            catch { };
                        }
                        if (!row.IsNull("LogStyle"))
                        {
                            try
                            {
                                venue.LoggingStyle = (LoggingStyle)int.Parse(row["LogStyle"].ToString());
                            }
                            catch { };
                        }
                        if (!row.IsNull("HallName"))
                        {
                            try
                            {
                                venue.Hall = row["HallName"].ToString().Trim();
                            }
                            catch { };
                        }
                        if (!row.IsNull("Address"))
                        {
                            try
                            {
                                venue.Address = row["Address"].ToString().Trim();
                            }
                            catch { };
                        }
                        if (!row.IsNull("Address2"))
                        {
                            try
                            {
                                venue.AddressContinued = row["Address2"].ToString().Trim();
                            }
                            catch { };
                        }
                        if (!row.IsNull("Phone"))
                        {
                            try
                            {
                                venue.Phone = row["Phone"].ToString().Trim();
                            }
                            catch { };
                        }
                        if (!row.IsNull("Contact"))
                        {
                            try
                            {
                                venue.ContactName = row["Contact"].ToString().Trim();
                            }
                            catch { };
                        }
                        if (!row.IsNull("ContactPhone"))
                        {
                            try
                            {
                                venue.ContactPhone = row["ContactPhone"].ToString().Trim();
                            }
                            catch { };
                        }
                        if (!row.IsNull("Notes"))
                        {
                            try
                            {
                                venue.Notes = row["Notes"].ToString().Trim();
                            }
                            catch { };
                        }
                        if (!row.IsNull("HeadCounts"))
                        {
                            try
                            {
                                venue.AskForHeadCounts = (bool)row["HeadCounts"];
                            }
                            catch { };
                        }
                        if (Configuration.VenueHasField_ContactEmail)
                        {
                            if (!row.IsNull("ContactEmail"))
                            {
                                try
                                {
                                    venue.ContactEmail = row["ContactEmail"].ToString();
                                }
                                catch { };
                            }
                        }
                        #endregion

                        // Add throws on a duplicate name before the venue reaches VenueDictionary.
                        // A duplicate ID throws on the next line.
                        sortedVenues.Add(row["Name"].ToString(), venue);
                        AppContext.VenueDictionary.Add(venue.Id, venue);
                    }
                }
                finally
                {
                }
            }

            AppContext.VenueFilterList.Add(AppContext.AllVenues);
            foreach (KeyValuePair<string, Venue> kvpair in sortedVenues)
            {
                AppContext.VenueList.Add(kvpair.Value);
                AppContext.VenueFilterList.Add(kvpair.Value);
            }

            Log.Information("Database: Venue Count {Count}", AppContext.VenueList.Count);
            Log.Debug("Database: Venues: {@VenueList}", AppContext.VenueList);
        }
        /// <summary>
        /// Reads each Dances row into a map from field name to text and builds a Dance from it.
        /// Rows without a non-blank Name are skipped silently.
        /// </summary>
        private void PopulateDanceSelectionList()
        {
            var cmd = new OleDbCommand("select * from Dances", DatabaseConnection);
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            DataTable table = new DataTable();
            adapter.Fill(table);
            DataView view = table.AsDataView();

            foreach (DataRow row in table.Rows)
            {
                var recordData = new Dictionary<string, string>();
                foreach (var fieldInfoPair in Configuration.DanceTable_FieldInfo)
                {
                    // Every key in DanceTable_FieldInfo must be a column of the table, because
                    // IsNull throws for an unknown column. Null fields are left out of the map
                    // rather than stored as empty text.
                    if (!row.IsNull(fieldInfoPair.Key))
                    {
                        // Typed values are turned into text for the Dance constructor. Bools
                        // become "True" or "False", and numbers use the invariant culture, so 1.5
                        // is always "1.5", never "1,5".
                        if (fieldInfoPair.Value == typeof(bool))
                        {
                            recordData.Add(fieldInfoPair.Key, ((bool)row[fieldInfoPair.Key]) ? "True" : "False");
                        }
                        else if (fieldInfoPair.Value == typeof(DateTime))
                        {
                            // Dates use the invariant month/day/year pattern, so the text does not
                            // depend on the user's locale.
                            recordData.Add(fieldInfoPair.Key, ((DateTime)row[fieldInfoPair.Key]).ToString(CultureInfo.InvariantCulture));
                        }
                        else if (fieldInfoPair.Value == typeof(Double))
                        {
                            recordData.Add(fieldInfoPair.Key, ((Double)row[fieldInfoPair.Key]).ToString(CultureInfo.InvariantCulture));
                        }
                        else if (fieldInfoPair.Value == typeof(byte))
                            recordData.Add(fieldInfoPair.Key, ((byte)row[fieldInfoPair.Key]).ToString(CultureInfo.InvariantCulture));
                        else if (fieldInfoPair.Value == typeof(Int16))
                            recordData.Add(fieldInfoPair.Key, ((Int16)row[fieldInfoPair.Key]).ToString(CultureInfo.InvariantCulture));
                        else if (fieldInfoPair.Value == typeof(Int32))
                            recordData.Add(fieldInfoPair.Key, ((Int32)row[fieldInfoPair.Key]).ToString(CultureInfo.InvariantCulture));
                        else if (fieldInfoPair.Value == typeof(Single))
                        {
                            recordData.Add(fieldInfoPair.Key, ((Single)row[fieldInfoPair.Key]).ToString(CultureInfo.InvariantCulture));
                        }
                        else if (fieldInfoPair.Value == typeof(string))
                        {
                            recordData.Add(fieldInfoPair.Key, (string)row[fieldInfoPair.Key]);
                        }
                        else
                        {
                            // Unlisted types still need the column to hold a string. Otherwise the
                            // cast throws outside the per-dance catch and ends the whole load.
                            recordData.Add(fieldInfoPair.Key, (string)row[fieldInfoPair.Key]);
                        }
                    }
                }
                if (recordData.ContainsKey("Name") && !string.IsNullOrWhiteSpace(recordData["Name"]))
                {
                    try
                    {
                        // A failure building or registering one dance is logged and shown in its
                        // own dialog, and the remaining rows are still read.
                        var dance = new Dance(recordData);
                        AppContext.AddChoreographers(dance);
                        // The list add comes first, so a duplicate Id leaves the dance in
                        // DanceList but not in DanceDictionary.
                        AppContext.DanceList.Add(dance);
                        AppContext.DanceDictionary.Add(dance.Id, dance);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Database: Failed to add dance to list {@Exception}", e);
                        CustomDialogBox.ShowDialog("Dance Processing Failure", CustomDialogButton.OK, "Processing of database record for dance " + recordData["Name"] + " failed.", e.Message, null, null, false);
                    }
                }
            }

            Log.Information("Database: Dance Count {Count}", AppContext.DanceList.Count);
        }

        /// <summary>
        /// Builds History entries from DanceLog. A row with any required field null or of another
        /// type is skipped without logging.
        /// </summary>
        private void PopulateHistoryList()
        {
            var cmd = new OleDbCommand("select * from DanceLog", DatabaseConnection);
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
            DataTable table = new DataTable();
            adapter.Fill(table);

            DataView view = table.AsDataView();
            foreach (DataRow row in table.Rows)
            {
                try
                {
                    var id = (int)row["ID"];
                    int danceId = (int)row["DanceID"];
                    DateTime danceDate = (DateTime)row["DanceDate"];
                    int venueId = (int)row["LocationID"];
                    int floorNo = (int)row["Floor"];
                    bool wasTaught = false;
                    bool wasReviewed = false;
                    if (Configuration.HistoryHasField_WasTaught)
                    {
                        if (!row.IsNull("WasTaught"))
                        {
                            try
                            {
                                wasTaught = (bool)row["WasTaught"];
                            }
                            catch { };
                        }
                    }
                    if (Configuration.HistoryHasField_WasReviewed)
                    {
                        if (!row.IsNull("WasReviewed"))
                        {
                            try
                            {
                                wasReviewed = (bool)row["WasReviewed"];
                            }
                            catch { };
                        }
                    }

                    var dance = AppContext.FindDanceById(danceId);
                    var venue = AppContext.FindVenueById(venueId);
                    // A row whose venue is not found is kept under NonExtantVenue. A row whose
                    // dance is not found is dropped.
                    if (venue == null)
                    {
                        venue = AppContext.NonExtantVenue;
                    }
                    if (dance != null)
                    {
                        var history = new History(id, dance, venue, danceDate, floorNo, wasTaught, wasReviewed);
                        if (history != null)
                        {
                            AppContext.HistoryList.Add(history);
                        }
                    }
                }
                catch { }
            }
            Log.Information("Database: History Count {Count}", AppContext.HistoryList.Count);
        }
        /// <summary>
        /// Builds one X10 processor per code set. Sets 1 to 3 are always created once the table is
        /// read, even if no rows belong to them. A row named "CM19A-n" with n above 0 adds set n.
        /// If reading the table fails, the dialog is shown and no processor is added.
        /// </summary>
        private void PopulateRemoteCommandSetList()
        {
            var remoteProcessorDictionary = new Dictionary<int, RemoteControl.X10.X10CommandProcessor>();
            try
            {
                var cmd = new OleDbCommand("select * from RemoteCodes", DatabaseConnection);

                OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                DataTable table = new DataTable();
                adapter.Fill(table);
                DataView view = table.AsDataView();
                for (int index = 1; index <= 3; index += 1)
                {
                    remoteProcessorDictionary[index] = new RemoteControl.X10.X10CommandProcessor(true, index, "DanceMaster Code Set " + index.ToString());
                }
                foreach (DataRow row in table.Rows)
                {
                    try
                    {
                        // A null XmtrName fails the string cast, and the catch skips the row.
                        var xmtrName = ((string)row["XmtrName"]).Trim();
                        var splitName = xmtrName.Split('-');
                        // The name must split into exactly two parts on '-', so "CM19A-4"
                        // qualifies and "CM19A-4-B" does not. The prefix test ignores case. A
                        // suffix that is not a number throws, and the row is skipped.
                        if (splitName.Length == 2)
                        {
                            if (splitName[0].ToUpper() == "CM19A")
                            {
                                var codeSetNumber = int.Parse(splitName[1]);
                                if (codeSetNumber > 0)
                                {
                                    if (!remoteProcessorDictionary.ContainsKey(codeSetNumber))
                                    {
                                        remoteProcessorDictionary[codeSetNumber] = new RemoteControl.X10.X10CommandProcessor(true, codeSetNumber, "DanceMaster Code Set " + codeSetNumber.ToString());
                                    }
                                }
                            }
                        }
                    }
                    catch { };
                }

                foreach (KeyValuePair<int, RemoteControl.X10.X10CommandProcessor> kvpair in remoteProcessorDictionary)
                {
                    var xmtrId = "CM19A-" + kvpair.Key.ToString();
                    var remoteProcessor = kvpair.Value;
                    foreach (DataRow row in table.Rows)
                    {
                        try
                        {
                            var xmtrName = ((string)row["XmtrName"]).Trim();
                            // Binding compares the trimmed name exactly, including case, with
                            // "CM19A-" plus the set number, so set 4 takes only rows named
                            // "CM19A-4". A row that throws in ParseRemoteCodeSetData is skipped
                            // without stopping the others.
                            if (xmtrId == xmtrName)
                            {
                                ParseRemoteCodeSetData(remoteProcessor, row);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("DanceDatabase: Error reading remote control records {@Exception}", e);
                CustomDialogBox.ShowDialog("Database Processing Failure", CustomDialogButton.OK, "Error reading remote control information from database.", e.Message, null, null, false);
            }

            foreach (KeyValuePair<int, RemoteControl.X10.X10CommandProcessor>  kvPair in remoteProcessorDictionary)
            {
                AppContext.RemoteProcessorList.Add(kvPair.Value);
            }
            Log.Information("Database: RemoteProcessors: Count {Count}", AppContext.RemoteProcessorList.Count);
			foreach (var remoteProcessor in AppContext.RemoteProcessorList)
			{
				Log.Debug("Database: RemoteProcessor: {@RemoteProcessor}", remoteProcessor);
			}
		}
		/// <summary>
		/// Binds one RemoteCodes row to a button on the given processor. Unusable values return
		/// silently. A CodeNo or Code of the wrong type throws and is left to the caller's catch.
		/// </summary>
		private void ParseRemoteCodeSetData(RemoteControl.X10.X10CommandProcessor remoteProcessor, DataRow row)
        {
            int codeNo = (int)row["CodeNo"];
            string code = (string)row["Code"];

            //
            // Code values:
            //
            // 64   Unit X On   65   Unit X Off
            // 66   All Units On  67 All Units Off
            //
            int commandType = int.Parse(code.Substring(0, 2));
            // The code text is two digits of command type followed by the CM19 value, so "6529" is
            // command 65 with value 29. A code shorter than three characters, or one that is not
            // numeric, throws here, and the caller's per-row catch skips that row.
            int cmValue = int.Parse(code.Substring(2));

            // Only the four command types listed above bind a button. Any other row is ignored
            // without error.
            if (commandType < 64 || commandType > 67)
            {
                return;
            }
            //
            // Decode CM19 value of 0 - 255 into House Code and Unit Code
            //
            int housecode = cmValue / 16;
            // The value is split as housecode = value / 16, and its low four bits give a range
            // index (the eight bit) and a unit 0 to 7. Example: "6429" is command 64 with value
            // 29, so housecode 1 ("B"), 29 % 16 = 13, range index 13 / 8 = 1 and unit 13 % 8 = 5.
            int unitNo = cmValue % 16;
            int unitCodeRangeIndex = unitNo / 8;
            unitNo %= 8;
            // Values 0 to 255 always pass. Values of 256 and above give a housecode over 15 and
            // are rejected before the letter lookup below.
            if (housecode < 0 || housecode > 15 || unitCodeRangeIndex < 0 || unitCodeRangeIndex > 1)
            {
                return;
            }
            // If this button is a house code type, validate the associated unit code
            if ((commandType == 64 || commandType == 65))
            {
                if (unitNo < 0 || unitNo > 15)
                {
                    return;
                }
            }
            // If this button is a CM19 All Units type, validate that the unit code is zero
            else if ((commandType == 66 || commandType == 67))
            {
                // All-units commands carry no unit, so only values whose low three bits are 0 are
                // accepted. The range index may still be 1 here and is not used for these
                // commands.
                if (unitNo != 0)
                {
                    return;
                }
            }

            // Convert housecode 0-15 into letter A-P
            remoteProcessor.HouseCode = "ABCDEFGHIJKLMNOP".Substring(housecode, 1);

            if (commandType == 64 || commandType == 65)
            {
                // Only On/Off commands set the unit-code range, using index 0 or 1. HouseCode and
                // this range are overwritten by each valid row, so the last such row of a code set
                // decides them.
                remoteProcessor.UnitCodeRange = remoteProcessor.UnitCodeRanges[unitCodeRangeIndex];
            }

            var remoteButton = RemoteControl.RemoteButton.Unknown;
            if (commandType == 64)
            {
                // This arithmetic needs On0 through On7, and Off0 through Off7, to be consecutive
                // enum values. unitNo is 0 to 7 here.
                remoteButton = RemoteControl.RemoteButton.On0 + unitNo;
            }
            else if (commandType == 65)
            {
                remoteButton = RemoteControl.RemoteButton.Off0 + unitNo;
            }
            else if (commandType == 66)
            {
                remoteButton = RemoteControl.RemoteButton.Up;
            }
            else if (commandType == 67)
            {
                remoteButton = RemoteControl.RemoteButton.Down;
            }

            // CodeNo values outside 0 to 17 map to NotAssigned and are still bound to the button.
            var remoteCommandId = CommandIdFromRemoteCodeNo(codeNo);

            remoteProcessor.BindCommand(remoteButton, remoteCommandId);
        }
        /// <summary>
        /// Maps a stored code number to a command. Numbers 7, 12, 13 and 14, and any number outside
        /// 0 to 17, give NotAssigned unless overridden below.
        /// </summary>
        private RemoteControl.RemoteCommandId CommandIdFromRemoteCodeNo(int codeNo)
        {
            var remoteCommandId = RemoteControl.RemoteCommandId.NotAssigned;
            switch (codeNo)
            {
                case 0:
                    remoteCommandId = RemoteControl.RemoteCommandId.Music;
                    break;
                case 1:
                    remoteCommandId = RemoteControl.RemoteCommandId.Cues;
                    break;
                case 2:
                    remoteCommandId = RemoteControl.RemoteCommandId.VoiceIntros;
                    break;
                case 3:
                    remoteCommandId = RemoteControl.RemoteCommandId.PlayFromBookmark;
                    break;
                case 4:
                    remoteCommandId = RemoteControl.RemoteCommandId.Skip;
                    break;
                case 5:
                    remoteCommandId = RemoteControl.RemoteCommandId.Playlist;
                    break;
                case 6:
                    remoteCommandId = RemoteControl.RemoteCommandId.Speed;
                    break;
                case 7:
                    remoteCommandId = RemoteControl.RemoteCommandId.NotAssigned;
                    break;
                case 8:
                    remoteCommandId = RemoteControl.RemoteCommandId.On;
                    break;
                case 9:
                    remoteCommandId = RemoteControl.RemoteCommandId.Off;
                    break;
                case 10:
                    remoteCommandId = RemoteControl.RemoteCommandId.Play;
                    break;
                case 11:
                    remoteCommandId = RemoteControl.RemoteCommandId.Stop;
                    break;
                case 12:
                    remoteCommandId = RemoteControl.RemoteCommandId.NotAssigned;
                    break;
                case 13:
                    remoteCommandId = RemoteControl.RemoteCommandId.NotAssigned;
                    break;
                case 14:
                    remoteCommandId = RemoteControl.RemoteCommandId.NotAssigned;
                    break;
                case 15:
                    remoteCommandId = RemoteControl.RemoteCommandId.Cancel;
                    break;
                case 16:
                    remoteCommandId = RemoteControl.RemoteCommandId.Up;
                    break;
                case 17:
                    remoteCommandId = RemoteControl.RemoteCommandId.Down;
                    break;
                default:
                    break;
            }

            // With RemotePlayFromBookmarkOnB6 set, PlayFromBookmark moves from code 3 to code 13
            // and code 3 becomes unassigned. Either way, only one code number carries it.
            if (AppSettings.RemotePlayFromBookmarkOnB6)
            {
                switch (codeNo)
                {
                    case 3:
                        remoteCommandId = RemoteControl.RemoteCommandId.NotAssigned;
                        break;
                    case 13:
                        remoteCommandId = RemoteControl.RemoteCommandId.PlayFromBookmark;
                        break;
                    default:
                        break;
                }
            }

            return remoteCommandId;
        }
        /// <summary>
        /// Writes only categories still marked with NewCategoryId. The prompt flag is passed
        /// through to each write.
        /// </summary>
        private void AddCategoriesToDatabase(Dance dance, bool skipWriteAccessPrompt)
        {
            foreach (Category category in dance.CategoryList)
            {
                if (category.Id == Category.NewCategoryId)
                {
                    // new category needs to be added
                    AddCategoryToDatabase(category, skipWriteAccessPrompt);
                }
            }
        }

        #region Dance record DML
        /// <summary>
        /// Inserts a dance and reads back its new ID. Returns false when the user declines the
        /// prompt or a database step fails. Categories and lists are updated only after both the
        /// insert and the ID read succeed.
        /// </summary>
        internal override bool AddDanceToDatabase(Dance dance, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                const string prompt = "This will add a new dance to your database.\nDo you want to proceed?";
                if (!PromptForDatabaseWrite(null, prompt))
                {
                    return false;
                }
            }

            // Stamped before the parameters are built so the stored LastModified matches the
            // object. It stays changed even if the insert then fails.
            dance.LastModified = DateTime.Now;
            // OleDb binds "?" placeholders by position, not by name. The field list, the
            // placeholder list and the order in which SetDanceRecordSqlParameters adds values must
            // therefore stay aligned. The base list names 53 fields.
            var sqlFieldNames = "[Name], [Choreographer], [Comments], [Rhythm], [Rhythm2], [Rhythm3], [Phase], [Plus], [Unphased], [Plus1], [Plus2], [SigFig1], [SigFig2], [SigFig3], [SigFig4], [Volume], [QVolume], [Balance], [Active], [NeedsRevision], [Classic], [Preferred], [DanceSoundFile], [CueCardFile], [QFileName], [FullCuesPath], [Speed], [SpeedAdj], [QOffset], [QState], [ScrollOffset], [Category], [Category2], [Category3], [Category4], [Bookmark1], [BM1Name], [Bookmark2], [BM2Name], [Bookmark3], [BM3Name], [Bookmark4], [BM4Name], [Bookmark5], [BM5Name], [Bookmark6], [BM6Name], [Bookmark7], [BM7Name], [Bookmark8], [BM8Name], [Bookmark9], [BM9Name]";
            var sqlParms = "?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?";
            // Optional columns are appended in a fixed order, each adding one field and one
            // placeholder. That order must match the SET clauses in UpdateDanceInDatabase and the
            // parameter order.
            if (Configuration.DanceHasField_Artist)
            {
                sqlFieldNames += ", [Artist]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_SongTitle)
            {
                sqlFieldNames += ", [SongTitle]";
                sqlParms += ", ?";
            }

            if (Configuration.DanceHasField_VideoFile)
            {
                sqlFieldNames += ", [VideoFile]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_HallOfFame)
            {
                sqlFieldNames += ", [HallOfFame]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_GoldenClassic)
            {
                sqlFieldNames += ", [GoldenClassic]";
                sqlParms += ", ?";
            }

            if (Configuration.DanceHasField_ReleaseDate)
            {
                sqlFieldNames += ", [ReleaseDate]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_LastModified)
            {
                sqlFieldNames += ", [LastModified]";
                sqlParms += ", ?";
            }

            if (Configuration.DanceHasField_SubPhase)
            {
                sqlFieldNames += ", [SubPhase]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_StandardizedCueSheet)
            {
                sqlFieldNames += ", [StandardizedCueSheet]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_MusicDuration)
            {
                sqlFieldNames += ", [MusicDuration]";
                sqlParms += ", ?";
            }

            if (Configuration.DanceHasField_VoiceIntrosFile)
            {
                sqlFieldNames += ", [VoiceIntrosFile]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_StarsRating)
            {
                sqlFieldNames += ", [StarsRating]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_AlwaysUnmuteVoiceCues)
            {
                sqlFieldNames += ", [AlwaysUnmuteVoiceCues]";
                sqlParms += ", ?";
            }
            if (Configuration.DanceHasField_MusicStartOffset)
            {
                sqlFieldNames += ", [MusicStartOffset]";
                sqlParms += ", ?";
            }

            var sql = "INSERT INTO Dances (" + sqlFieldNames + ") VALUES (" + sqlParms + ")";
            var cmd = new OleDbCommand(sql, DatabaseConnection);

            SetDanceRecordSqlParameters(cmd, dance);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException e)
            {
                Log.Error("Database: AddDance: {@Dance} Exception {@Exception}", dance, e);
                CustomDialogBox.ShowDialog("Add Dance Database Failure", CustomDialogButton.OK, "Addition of dance\n" + dance.DisplayName + "\nto your database failed.", e.Message, null, null, false);
                return false;
            }

            // retrieve the unique ID for the newly inserted dance
            cmd.CommandText = "SELECT @@IDENTITY";
            // The SELECT has no placeholders, so the insert's parameters are cleared before the
            // command is reused. @@IDENTITY reports the last autonumber on this connection, so it
            // must run on the same connection right after the insert.
            cmd.Parameters.Clear();
            try
            {
                // The unboxing cast requires the scalar to be an Int32. If this step fails, the
                // row is already inserted, but the method returns false and dance.Id is unchanged.
                dance.Id = (int)cmd.ExecuteScalar();
            }
            catch (OleDbException e)
            {
                Log.Error("Database: AddDance: {@Dance} Exception {@Exception}", dance, e);
                CustomDialogBox.ShowDialog("Add Dance Database Failure", CustomDialogButton.OK, "Addition of dance\n" + dance.DisplayName + "\nto your database failed.", e.Message, null, null, false);
                return false;
            }

            // DateAdded is filled in by the database, so it is read back using the new ID. Any
            // failure here is ignored, and DateAdded keeps its prior value.
            if (Configuration.DanceHasField_DateAdded)
            {
                cmd.CommandText = "select DateAdded from Dances where [ID] = ?";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = dance.Id;
                try
                {
                    using (var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            dance.DateAdded = (DateTime)reader["DateAdded"];
                        }
                    }
                }
                catch
                {
                }
            }

            Log.Information("Database: AddDance: {@Dance}", dance);

            // add or modify the categories
            AddCategoriesToDatabase(dance, true);

            // Only the active database feeds the in-memory lists. For any other instance, the row
            // and its categories are written but AppContext is left as is.
            if (AppContext.DanceDatabase == this)
            {
                // add the new choreographers to the list (if necessary)
                AppContext.AddChoreographers(dance);

                // add the new dance to the dance selection table
                AppContext.DanceList.Add(dance);
                AppContext.DanceDictionary.Add(dance.Id, dance);
            }

            return true;
        }

        /// <summary>
        /// Rewrites every configured column of the row matched by the dance's ID. An ID that
        /// matches no row updates nothing and is not treated as a failure.
        /// </summary>
        internal override bool UpdateDanceInDatabase(Dance dance, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                const string prompt = "This will update an existing dance in your database.\nDo you want to proceed?";
                if (!PromptForDatabaseWrite(null, prompt))
                {
                    return false;
                }
            }

            dance.LastModified = DateTime.Now;
            var sql = "UPDATE Dances SET [Name] = ?, [Choreographer] = ?, [Comments] = ?, [Rhythm] = ?, [Rhythm2] = ?, [Rhythm3] = ?, [Phase] = ?, [Plus] = ?, [Unphased] = ?, [Plus1] = ?, [Plus2] = ?, [SigFig1] = ?, [SigFig2] = ?, [SigFig3] = ?, [SigFig4] = ?, [Volume] = ?, [QVolume] = ?, [Balance] = ?, [Active] = ?, [NeedsRevision] = ?, [Classic] = ?, [Preferred] = ?, [DanceSoundFile] = ?, [CueCardFile] = ?, [QFileName] = ?, [FullCuesPath] = ?, [Speed] = ?, [SpeedAdj] = ?, [QOffset] = ?, [QState] = ?, [ScrollOffset] = ?, [Category] = ?, [Category2] = ?, [Category3] = ?, [Category4] = ?, [Bookmark1] = ?, [BM1Name] = ?, [Bookmark2] = ?, [BM2Name] = ?, [Bookmark3] = ?, [BM3Name] = ?, [Bookmark4] = ?, [BM4Name] = ?, [Bookmark5] = ?, [BM5Name] = ?, [Bookmark6] = ?, [BM6Name] = ?, [Bookmark7] = ?, [BM7Name] = ?, [Bookmark8] = ?, [BM8Name] = ?, [Bookmark9] = ?, [BM9Name] = ?";
            // These SET clauses must follow the same order as the INSERT column list, because both
            // statements share SetDanceRecordSqlParameters.
            if (Configuration.DanceHasField_Artist)
            {
                sql += ", [Artist] = ?";
            }
            if (Configuration.DanceHasField_SongTitle)
            {
                sql += ", [SongTitle] = ?";
            }

            if (Configuration.DanceHasField_VideoFile)
            {
                sql += ", [VideoFile] = ?";
            }
            if (Configuration.DanceHasField_HallOfFame)
            {
                sql += ", [HallOfFame] = ?";
            }
            if (Configuration.DanceHasField_GoldenClassic)
            {
                sql += ", [GoldenClassic] = ?";
            }

            if (Configuration.DanceHasField_ReleaseDate)
            {
                sql += ", [ReleaseDate] = ?";
            }
            if (Configuration.DanceHasField_LastModified)
            {
                sql += ", [LastModified] = ?";
            }

            if (Configuration.DanceHasField_SubPhase)
            {
                sql += ", [SubPhase] = ?";
            }
            if (Configuration.DanceHasField_StandardizedCueSheet)
            {
                sql += ", [StandardizedCueSheet] = ?";
            }
            if (Configuration.DanceHasField_MusicDuration)
            {
                sql += ", [MusicDuration] = ?";
            }
            if (Configuration.DanceHasField_VoiceIntrosFile)
            {
                sql += ", [VoiceIntrosFile] = ?";
            }
            if (Configuration.DanceHasField_StarsRating)
            {
                sql += ", [StarsRating] = ?";
            }
            if (Configuration.DanceHasField_AlwaysUnmuteVoiceCues)
            {
                sql += ", [AlwaysUnmuteVoiceCues] = ?";
            }
            if (Configuration.DanceHasField_MusicStartOffset)
            {
                sql += ", [MusicStartOffset] = ?";
            }

            var cmd = new OleDbCommand(sql + " WHERE [ID] = ?", DatabaseConnection);

            SetDanceRecordSqlParameters(cmd, dance);
            // Added after SetDanceRecordSqlParameters because the WHERE placeholder is the last
            // one in the statement.
            cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = dance.Id;

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException e)
            {
                Log.Error("Database: UpdateDance: Dance: {@Dance} Exception: {@Exception}", dance, e);
                CustomDialogBox.ShowDialog("Update Dance Database Failure", CustomDialogButton.OK, "Update to dance\n" + dance.DisplayName + "\nin your database failed.", e.Message, null, null, false);
                return false;
            }

            Log.Information("Database: UpdateDance: Dance: {@Dance}", dance);

            // add or modify the categories
            AddCategoriesToDatabase(dance, true);

            if (AppContext.DanceDatabase == this)
            {
                // Add any new choreographer to the choreographer list for the dance selection panel
                AppContext.AddChoreographers(dance);
            }

            // if the dance had been marked as needing fixing but it no longer needs fixing
            // then remove the fixes needed record.
            if (!dance.NeedsFixing && dance.FixesNeededList.Count > 0)
            {
                // Reached only after a successful update. The stored records are removed before
                // the in-memory list is cleared.
                RemoveFixesNeededRecords(dance, true);
                dance.FixesNeededList.Clear();
            }
            return true;
        }
        #endregion
    }
}
