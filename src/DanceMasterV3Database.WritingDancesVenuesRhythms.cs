using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows;
using DanceWizard.Controls;
using Serilog;

namespace DanceWizard
{
    /// <summary>
    /// This is a dance database that is in the Dance Master V3 version format, which is the extension for
    /// the rest of the existing Dance Master formats (V4, V5, and Cloud).
    /// One key difference from others, is that rhythms can have specific IDs in this format.
    /// </summary>
    public partial class DanceMasterV3Database : DanceDatabase
    {
        #region Overrides

        /// <summary>
        /// Sets the database parameters as when adding or updating a dance to DanceMaster.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="dance"></param>
        internal void SetDanceRecordSqlParameters(OleDbCommand cmd, Dance dance)
        {
            // OleDb binds parameters by position to the "?" placeholders, not by name. So the
            // order of every Add below must match the column order of the SQL this command was
            // built with, and a missing or extra parameter shifts every later value into the wrong
            // column. The names only serve as labels.
            int volume;
            int qVolume;
            int balance;

            // These values depend on VoiceCuesLocation. Only one of qVolume and balance can be
            // non-zero.
            ComputeDMVolumeValues(dance, out volume, out qVolume, out balance);


            //At this point, we gotta get slick 'n lean for a while and just stuff the parms in the right order. The syntax for this is that as long
            //as I keep everything in the right order, I bind the specific parm name to the value.

            //The name that I call my parms, I only pick from the names that DanceMaster uses. 
            cmd.Parameters.Add("@Name", OleDbType.VarWChar).Value = dance.Name;
            // RhythmList needs at least three entries, PlusFiguresList at least two,
            // NotableFiguresList at least four and CategoryList at least four. A shorter list
            // throws ArgumentOutOfRangeException, and the rhythm and category entries are
            // dereferenced, so none of them may be null.
            cmd.Parameters.Add("@Choreographer", OleDbType.VarWChar).Value = dance.Choreographer;
            cmd.Parameters.Add("@Comments", OleDbType.VarWChar).Value = dance.Comments;
            cmd.Parameters.Add("@Rhythm", OleDbType.VarWChar).Value = dance.RhythmList[0].Abbreviation;

            cmd.Parameters.Add("@Rhythm2", OleDbType.VarWChar).Value = dance.RhythmList[1].Abbreviation;
            cmd.Parameters.Add("@Rhythm3", OleDbType.VarWChar).Value = dance.RhythmList[2].Abbreviation;
            // Phase, plus count and unphased count are stored as text columns.
            cmd.Parameters.Add("@Phase", OleDbType.VarWChar).Value = dance.PhaseNumericAsText;
            cmd.Parameters.Add("@Plus", OleDbType.VarWChar).Value = dance.PlusCount.ToString();
            cmd.Parameters.Add("@Unphased", OleDbType.VarWChar).Value = dance.UnphasedCount.ToString();

            cmd.Parameters.Add("@Plus1", OleDbType.VarWChar).Value = dance.PlusFiguresList[0];
            cmd.Parameters.Add("@Plus2", OleDbType.VarWChar).Value = dance.PlusFiguresList[1];
            cmd.Parameters.Add("@SigFig1", OleDbType.VarWChar).Value = dance.NotableFiguresList[0];
            cmd.Parameters.Add("@SigFig2", OleDbType.VarWChar).Value = dance.NotableFiguresList[1];
            cmd.Parameters.Add("@SigFig3", OleDbType.VarWChar).Value = dance.NotableFiguresList[2];

            cmd.Parameters.Add("@SigFig4", OleDbType.VarWChar).Value = dance.NotableFiguresList[3];
            cmd.Parameters.Add("@Volume", OleDbType.Integer).Value = volume;
            cmd.Parameters.Add("@QVolume", OleDbType.Integer).Value = qVolume;
            cmd.Parameters.Add("@Balance", OleDbType.Integer).Value = balance;
            cmd.Parameters.Add("@Active", OleDbType.Boolean).Value = dance.IsActive;

            cmd.Parameters.Add("@NeedsRevision", OleDbType.Boolean).Value = dance.NeedsFixing;
            cmd.Parameters.Add("@Classic", OleDbType.Boolean).Value = dance.IsClassic;
            cmd.Parameters.Add("@Preferred", OleDbType.Boolean).Value = dance.IsPreferred;
            cmd.Parameters.Add("@DanceSoundFile", OleDbType.VarWChar).Value = dance.MusicFileName;
            cmd.Parameters.Add("@CueCardFile", OleDbType.VarWChar).Value = dance.CueCardFileName;

            cmd.Parameters.Add("@QFileName", OleDbType.VarWChar).Value = dance.VoiceCuesFileName;
            cmd.Parameters.Add("@FullCuesPath", OleDbType.VarWChar).Value = dance.CueSheetFileName;
            //This is a bit goofy. The speed can only be set by looking for a MIDI file and hence, versions of DM listed the speed but never saved it.
            cmd.Parameters.Add("@Speed", OleDbType.VarWChar).Value = "45";   //So fake out the code here.
            // PlaySpeed is written as a ratio to 450. For example, 450 is stored as 1.0 and 495 as
            // 1.1.
            cmd.Parameters.Add("@SpeedAdj", OleDbType.Single).Value = dance.PlaySpeed / 450.0;
            // The delay is stored in 100 ms units. For example, a 1200 ms delay is stored as 12.
            cmd.Parameters.Add("@QOffset", OleDbType.Integer).Value = dance.VoiceCuesDelayInMilliseconds / 100;

            cmd.Parameters.Add("@QState", OleDbType.Integer).Value = (int)dance.VoiceCuesLocation;
            // The offset is written in milliseconds, not in the 100 ms units used for QOffset and
            // bookmarks.
            cmd.Parameters.Add("@ScrollOffset", OleDbType.Integer).Value = dance.CueHighlightOffset.TotalMilliseconds;
            cmd.Parameters.Add("@Category", OleDbType.VarWChar).Value = dance.CategoryList[0].Name;
            cmd.Parameters.Add("@Category2", OleDbType.VarWChar).Value = dance.CategoryList[1].Name;
            cmd.Parameters.Add("@Category3", OleDbType.VarWChar).Value = dance.CategoryList[2].Name;

            cmd.Parameters.Add("@Category4", OleDbType.VarWChar).Value = dance.CategoryList[3].Name;
            //Our bookmark parameters here are different. We have to check for each bookmark and if it's not present, we save a zero value for it in the DB.
            for (int i = 1; i < 10; i++)
            {
                // The loop always adds a position and a name for bookmark numbers 1 to 9, so the
                // parameter count stays fixed at 18. A missing bookmark is written as position 0
                // with an empty name.
                string bookmarkParam = "@BookMark" + i.ToString();
                string bookmarkName = "@BM" + i.ToString() + "Name";
                Bookmark bookmark = dance.FindBookmark(i);

                if (bookmark != null)
                {
                    // The cast to int truncates before the integer division, so positions are
                    // stored in 100 ms units. For example, 12345.6 ms becomes 12345 and is stored
                    // as 123.
                    cmd.Parameters.Add(bookmarkParam, OleDbType.Integer).Value
                                = (int)(bookmark.Timestamp.TotalMilliseconds) / 100;
                    cmd.Parameters.Add(bookmarkName, OleDbType.VarWChar).Value = bookmark.Name;
                }
                else
                {
                    cmd.Parameters.Add(bookmarkParam, OleDbType.Integer).Value = 0;
                    cmd.Parameters.Add(bookmarkName, OleDbType.VarWChar).Value = "";
                }
            }  
                        
            //Now some DW exclusive fields.
            if (Configuration.DanceHasField_Artist)
                cmd.Parameters.Add("@Artist", OleDbType.VarWChar).Value = dance.Artist;
            // Each optional field is added only when its configuration flag is set, and always in
            // this order. The column list in the SQL must test the same flags in the same order,
            // or the later values bind to the wrong columns.
            if (Configuration.DanceHasField_SongTitle)
                cmd.Parameters.Add("@SongTitle", OleDbType.VarWChar).Value = dance.SongTitle;

            if (Configuration.DanceHasField_VideoFile)
            {
                string videoFileValue = "";
                // Entries are joined with "\n", with no leading or trailing newline. An empty list
                // is stored as "".
                foreach (LocalFile videoFile in dance.VideoFileList)
                {
                    if (videoFileValue != "")
                        videoFileValue += "\n";  //We put newlines to delimit video files when there is more than one.

                    //This test allows us to only save video file paths if they are the WMV equivalents. Since only the name
                    //is meaningful to Dance Master, we save it as such in that case.
                    if (videoFile.FilePath == videoFile.OptimizedPath)
                        videoFileValue += videoFile.FileName;
                    else
                        videoFileValue += (string)videoFile;
                }
                // The parameter is added even when the list is empty, so the column count stays in
                // step with the SQL.
                cmd.Parameters.Add("@VideoFile", OleDbType.VarWChar).Value = videoFileValue;
            }
            if (Configuration.DanceHasField_HallOfFame)
                cmd.Parameters.Add("@HallOfFame", OleDbType.Boolean).Value = dance.IsHallOfFame;
            if (Configuration.DanceHasField_GoldenClassic)
                cmd.Parameters.Add("@GoldenClassic", OleDbType.Boolean).Value = dance.IsGoldenClassic;
            // Any year before 1900, such as that of a default DateTime, is replaced with 1 January
            // 1900, so a date is always written.
            if (Configuration.DanceHasField_ReleaseDate)
            {
                //Release dates can be invalid. A few don't have dates at all - so we need to deal with that. 
                if (dance.ReleaseDate.Year >= 1900)
                    cmd.Parameters.Add("@ReleaseDate", OleDbType.Date).Value = dance.ReleaseDate;
                else
                    cmd.Parameters.Add("@ReleaseDate", OleDbType.Date).Value = new DateTime(1900, 1, 1);
            }
            if (Configuration.DanceHasField_LastModified)
                cmd.Parameters.Add("@LastModified", OleDbType.Date).Value = dance.LastModified;
            if (Configuration.DanceHasField_SubPhase)
                cmd.Parameters.Add("@SubPhase", OleDbType.Integer).Value = dance.SubPhase;
            if (Configuration.DanceHasField_StandardizedCueSheet)
                cmd.Parameters.Add("@StandardizedCueSheet", OleDbType.VarWChar).Value = 
                    dance.StandardizedCueSheetFileName;

            if (Configuration.DanceHasField_MusicDuration)
                cmd.Parameters.Add("@MusicDuration", OleDbType.Integer).Value = dance.MusicDuration.TotalMilliseconds;

            if (Configuration.DanceHasField_VoiceIntrosFile)
                cmd.Parameters.Add("VoiceIntrosFile", OleDbType.VarWChar).Value = dance.VoiceIntrosFileName;

            if (Configuration.DanceHasField_StarsRating)
                cmd.Parameters.Add("StarsRating", OleDbType.Integer).Value = (object)dance.StarsRating ?? DBNull.Value;

            if (Configuration.DanceHasField_AlwaysUnmuteVoiceCues)
                cmd.Parameters.Add("AlwaysUnmuteVoiceCues", OleDbType.Boolean).Value = dance.AlwaysUnmuteVoiceCues;

            if (Configuration.DanceHasField_MusicStartOffset)
                cmd.Parameters.Add("MusicStartOffset", OleDbType.Integer).Value = dance.MusicStartTimeInMilliseconds;
        }

        /// <summary>
        /// Converts the DW volumes into the three Dance Master V3 values. Volume is (100 -
        /// MusicVolume) / 4 with integer division, so 100 gives 0, 50 gives 12 and 0 gives 25.
        /// Locations without a case here, and NotRecorded, leave qVolume and balance at zero.
        /// </summary>
        internal void ComputeDMVolumeValues(Dance dance, out int volume, out int qVolume, out int balance)
        {
            volume = (100 - dance.MusicVolume) / 4;
            qVolume = 0;
            balance = 0;

            switch (dance.VoiceCuesLocation)
            {
                // Balance is (MusicVolume - VoiceCuesVolume) / 20 with integer division. For
                // example, 100 and 0 give 5, 50 and 50 give 0, and 80 and 20 give 3. When the
                // voice cues are louder, the result goes negative, down to -5 for 0 and 100.
                case VoiceCuesLocation.InLeftChannel:
                case VoiceCuesLocation.InRightChannel:
                    {
                        //When voice cues are in one channel of the same file as the dance sound, Dance Master V3 handles the voice cues volume
                        //through a Balance setting that goes from -5 (full left) to 5 right, and I've observed these values when played in
                        //DM:
                        //A setting of 5 is understood to be the other channel at the full music volume. In DW, this is represented as
                        //a music volume of 100 and a voice cue volume of 0.
                        //A setting of 0 is understood to be the other channel at half volume. In DW, this is represented as both volumes
                        //of 50.
                        //A setting of -5 is understood to be the same as 0 - with the other channel at half volume.
                        balance = (dance.MusicVolume - dance.VoiceCuesVolume) / 20;

                        break;
                    }

                // Only for a separate cue file is qVolume set, using the same scale as music. For
                // example, a VoiceCuesVolume of 60 gives (100 - 60) / 4 = 10, and full volume
                // gives 0.
                case VoiceCuesLocation.InSeparateFile:
                    {
                        //A value of zero represents full volume for the voice cues - so we convert using the same scheme as music.
                        qVolume = (100 - dance.VoiceCuesVolume) / 4;

                        break;
                    }

                case VoiceCuesLocation.NotRecorded:
                    break;
            }
        }

        #region Dances

        /// <summary>
        /// Removes the dance from the database, and removes it from the overall dance list if it is the global database.
        /// This version is for use with Dance Master.
        /// </summary>
        /// <param name="skipWriteAccessPrompt"></param>
        internal override bool RemoveDanceFromDatabase(Dance dance, bool skipWriteAccessPrompt)
        {
            // When the caller passes true, no confirmation is shown and the write goes ahead
            // directly. When the user declines, nothing is written and false is returned.
            if (!skipWriteAccessPrompt)
            {
                //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                string message = "This will remove an existing dance from your database.\nDo you want to proceed?";

                // Declining returns false before any record is touched.
                if (!PromptForDatabaseWrite(null, message))
                    return false;
            }

            //First - we must remove the fixes needed records for this dance in both DM and DW's help table for them.
            RemoveFixesNeededRecords(dance, skipWriteAccessPrompt: true);

            OleDbCommand cmd = new OleDbCommand("DELETE FROM Dances WHERE [ID] = ?", DatabaseConnection);
            cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = dance.Id;

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database:RemoveDance: Dance: {@Dance} Exception: {@Exception}", dance, oledbException);
                CustomDialogBox.ShowDialog("Remove Dance Database Failure", CustomDialogButton.OK,
                    "Removal of dance\n" + dance.DisplayName + "\nfrom your database failed.", 
                    oledbException.Message);
                return false;
            }
            
            Log.Information("Database:RemoveDance: Dance: {@Dance}", dance);

            // The in-memory lists are touched only when this is the application's active database,
            // and only after the delete has succeeded.
            if (AppContext.DanceDatabase == this)
            {
                AppContext.DanceList.Remove(dance);
                AppContext.DanceDictionary.Remove(dance.Id);
            }

            return true;
        }

        /// <summary>
        /// When the database has no MusicDuration column, this returns true without writing
        /// anything or changing the dance.
        /// </summary>
        public override bool UpdateMusicDuration(Dance dance, TimeSpan duration, bool skipWriteAccessPrompt)
        {
            //We only allow updates to a database that supports the field. 
            if (Configuration.DanceHasField_MusicDuration)
            {
                if (!skipWriteAccessPrompt)
                {
                    //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                    string message = "Update music duration for dance\n" + dance.DisplayName + "\nin your database.\nDo you want to proceed?";

                    if (!PromptForDatabaseWrite(null, message))
                        return false;
                }

                OleDbCommand cmd = new OleDbCommand("UPDATE Dances SET [MusicDuration] = ? WHERE [ID] = ?", DatabaseConnection);

                // The duration is stored in milliseconds.
                cmd.Parameters.Add("@MusicDuration", OleDbType.Integer).Value = duration.TotalMilliseconds;
                cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = dance.Id;
                
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (OleDbException oledbException)
                {
                    Log.Error("Database: UpdateDanceMusicDuration: Dance: {@Dance} Exception: {@Exception}", dance, oledbException);
                    CustomDialogBox.ShowDialog("Update Dance Database Failure", CustomDialogButton.OK,
                        "Update to dance\n" + dance.DisplayName + "\nin your database failed.", 
                        oledbException.Message);
                    return false;
                }

                // The in-memory duration changes only after the write succeeds, so a failed update
                // leaves the dance as it was.
                dance.MusicDuration = duration;
                Log.Information("Database: UpdateDanceMusicDuration: Dance: {@Dance}", dance);

            }
            return true;
        }

        #endregion Dances

        #region Venues

        /// <summary>
        /// Adds the venue to the database, and to the overall list of venues if it is the universal database.
        /// This version is for use with Dance Master.
        /// </summary>
        /// <param name="skipWriteAccessPrompt"></param>
        internal override bool AddVenueToDatabase(Venue venue, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                string message = "This will add venue " + venue.Name + " to your database.\nDo you want to proceed?";

                if (!PromptForDatabaseWrite(null, message))
                    return false;
            }

            // This order must match the order of the Adds in SetVenueRecordSqlParameters, because
            // binding is positional.
            String fieldList = "[Name], [Address], [Contact], [Phone], [Notes], [Address2], [HallName], [ContactPhone], [Type], [LogStyle], [HeadCounts]";
            String paramList = "?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?";

            // ContactEmail is appended last, matching its last position in
            // SetVenueRecordSqlParameters.
            if (Configuration.VenueHasField_ContactEmail)
            {
                fieldList += ", [ContactEmail]";
                paramList += ", ?";
            }

            string sqlAdd = "INSERT INTO Halls (" + fieldList + ") VALUES (" + paramList + ")";

            OleDbCommand cmd = new OleDbCommand(sqlAdd, DatabaseConnection);

            SetVenueRecordSqlParameters(cmd, venue);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database:AddVenue: Venue: {@Venue} Exception: {@Exception}", venue, oledbException);
                CustomDialogBox.ShowDialog("Add Venue Database Failure", CustomDialogButton.OK,
                    "Addition of venue\n" + venue.Name + "\nto your database failed.",
                    oledbException.Message);
                return false;
            }

            // @@IDENTITY returns the last autonumber generated on this connection. It must run on
            // the same connection, right after the insert and before any other insert, to yield
            // this venue's ID.
            cmd.CommandText = "SELECT @@IDENTITY";
            // The SELECT has no placeholders, so the insert's parameters are removed before it
            // runs.
            cmd.Parameters.Clear();

            try
            {
                // The cast unboxes the scalar and expects an Int32 result.
                venue.Id = (int)cmd.ExecuteScalar();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database:AddVenue: Venue: {@Venue} Exception: {@Exception}", venue, oledbException);
                CustomDialogBox.ShowDialog("Add Venue Database Failure", CustomDialogButton.OK,
                    "Addition of venue\n" + venue.Name + "\nto your database failed.",
                    oledbException.Message);
                return false;
            }

            Log.Information("Database:AddVenue: Venue: {@Venue}", venue);

            // The venue is added to the in-memory lists and dictionary only for the active
            // database, and only after its ID is known. The dictionary is keyed by that ID.
            if (AppContext.DanceDatabase == this)
            {
                AppContext.VenueList.Add(venue);
                AppContext.VenueFilterList.Add(venue);
                AppContext.VenueDictionary.Add(venue.Id, venue);
            }

            return true;
        }

        /// <summary>
        /// Updates the venue in the database. 
        /// This version is for use with Dance Master.
        /// </summary>
        /// <param name="skipWriteAccessPrompt"></param>
        internal override bool UpdateVenueInDatabase(Venue venue, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                string message = "This will update venue " + venue.Name + " in your database.\nDo you want to proceed?";

                if (!PromptForDatabaseWrite(null, message))
                    return false;
            }

            string sqlUpdate = "UPDATE Halls SET [Name] = ?, [Address] = ?, [Contact] = ?, [Phone] = ?, [Notes] = ?, [Address2] = ?, [HallName] = ?, [ContactPhone] = ?, [Type] = ?, [LogStyle] = ?, [HeadCounts] = ?";
            if (Configuration.VenueHasField_ContactEmail)
                sqlUpdate += ", [ContactEmail] = ?";

            OleDbCommand cmd = new OleDbCommand(sqlUpdate + " WHERE [ID] = ?", DatabaseConnection);

            SetVenueRecordSqlParameters(cmd, venue);
            // The ID comes after all SET parameters, matching the trailing "WHERE [ID] = ?".
            cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = venue.Id;

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database:UpdateVenue: Venue: {@Venue} Exception: {@Exception}", venue, oledbException);
                CustomDialogBox.ShowDialog("Update Venue Database Failure", CustomDialogButton.OK,
                    "Update to venue\n" + venue.Name + "\nin your database failed.",
                    oledbException.Message);
                return false;
            }

            Log.Information("Database:UpdateVenue: Venue: {@Venue}", venue);
            return true;
        }

        /// <summary>
        /// The order of these Adds defines the column order that the venue INSERT and UPDATE
        /// statements must follow. ContactEmail is included only when the configuration says the
        /// table has it.
        /// </summary>
        internal void SetVenueRecordSqlParameters(OleDbCommand cmd, Venue venue)
        {
            cmd.Parameters.Add("@Name", OleDbType.VarWChar).Value = venue.Name;
            cmd.Parameters.Add("@Address", OleDbType.VarWChar).Value = venue.Address;
            cmd.Parameters.Add("@Contact", OleDbType.VarWChar).Value = venue.ContactName;
            cmd.Parameters.Add("@Phone", OleDbType.VarWChar).Value = venue.Phone;
            // Notes is bound as a long text type, unlike the other text fields.
            cmd.Parameters.Add("@Notes", OleDbType.LongVarWChar).Value = venue.Notes;
            cmd.Parameters.Add("@Address2", OleDbType.VarWChar).Value = venue.AddressContinued;
            cmd.Parameters.Add("@HallName", OleDbType.VarWChar).Value = venue.Hall;
            cmd.Parameters.Add("@ContactPhone", OleDbType.VarWChar).Value = venue.ContactPhone;
            cmd.Parameters.Add("@Type", OleDbType.Integer).Value = venue.VenueType;
            cmd.Parameters.Add("@LogStyle", OleDbType.Integer).Value = venue.LoggingStyle;
            cmd.Parameters.Add("@HeadCounts", OleDbType.Boolean).Value = venue.AskForHeadCounts;

            if (Configuration.VenueHasField_ContactEmail)
                cmd.Parameters.Add("@ContactEmail", OleDbType.VarWChar).Value = venue.ContactEmail;
        }

        /// <summary>
        /// Removes the venue from the database, and removes it from the overall venue list if it is the global database.
        /// This version is for use with Dance Master.
        /// </summary>
        /// <param name="skipWriteAccessPrompt"></param>
        internal override bool RemoveVenueFromDatabase(Venue venue, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                string message = "This will remove venue " + venue.Name + " from your database.\nDo you want to proceed?";

                if (!PromptForDatabaseWrite(null, message))
                    return false;
            }

            OleDbCommand cmd = new OleDbCommand("DELETE FROM Halls WHERE [ID] = ?", DatabaseConnection);
            cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = venue.Id;

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database:RemoveVenue: Venue: {@Venue} Exception: {@Exception}", venue, oledbException);
                CustomDialogBox.ShowDialog("Remove Venue Database Failure", CustomDialogButton.OK,
                    "Removal of venue\n" + venue.Name + "\nfrom your database failed.",
                    oledbException.Message);
                return false;
            }

            Log.Information("Database:RemoveVenue: Venue: {@Venue}", venue);

            if (AppContext.DanceDatabase == this)
            {
                AppContext.VenueList.Remove(venue);
                AppContext.VenueFilterList.Remove(venue);
                AppContext.VenueDictionary.Remove(venue.Id);
            }

            return true;
        }

        #endregion Venues

        #region Rhythms

        /// <summary>
        /// Adds a rhythm to the database, and to the overall list of rhythms if this is the main database.
        /// For use with Dance Master.
        /// This also serves to sync the rhythm lists too.
        /// </summary>
        /// <param name="skipWriteAccessPrompt"></param>
        internal override bool AddRhythmToDatabase(Rhythm rhythm, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                string message = "This will add rhythm " + rhythm.Name + "(" + rhythm.Abbreviation + ") to your database.\nDo you want to proceed?";

                if (!PromptForDatabaseWrite(null, message))
                    return false;
            }

            String fieldList = "[Rhythm], [Abbreviation]";
            String paramList = "?, ?";

            //Some version of DM and DW include a BPM field. We include it optionally if it's present.						
            if (Configuration.RhythmHasField_BeatsPerMeasure)
            {
                fieldList += ", [BeatsPerMeasure]";
                paramList += ", ?";
            }

            if (Configuration.RhythmHasField_BeatsPerMinute)
            {
                fieldList += ", [BeatsPerMinute]";
                paramList += ", ?";
            }

            string sqlAdd = "INSERT INTO Rhythms (" + fieldList + ") VALUES (" + paramList + ")";

            OleDbCommand cmd = new OleDbCommand(sqlAdd, DatabaseConnection);

            SetRhythmRecordSqlParameters(cmd, rhythm);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database: AddRhythm: Rhythm: {@Rhythm} Exception: {@Exception}", rhythm, oledbException);
                CustomDialogBox.ShowDialog("Add Rhythm Database Failure", CustomDialogButton.OK,
                    "Addition of rhythm\n" + rhythm.Name + " (" + rhythm.Abbreviation + ")\nto your database failed.",
                    oledbException.Message);
                return false;
            }

            // If the table has an ID column, the database assigns the ID. Otherwise the ID comes
            // from the static Rhythm.NextRhythmId, and the post-increment hands out the current
            // value and advances the counter, so IDs then exist only in memory.
            if (Configuration.RhythmHasField_ID)
            {
                cmd.CommandText = "SELECT @@IDENTITY";
                cmd.Parameters.Clear();

                try
                {
                    rhythm.Id = (int)cmd.ExecuteScalar();
                }
                catch (OleDbException oledbException)
                {
                    Log.Error("Database: AddRhythm: Rhythm: {@Rhythm} Exception: {@Exception}", rhythm, oledbException);
                    CustomDialogBox.ShowDialog("Add Rhythm Database Failure", CustomDialogButton.OK,
                        "Addition of rhythm\n" + rhythm.Name + " (" + rhythm.Abbreviation + ")\nto your database failed.",
                        oledbException.Message);
                    return false;
                }
            }
            else
                rhythm.Id = Rhythm.NextRhythmId++;
            
            Log.Information("Database: AddRhythm: Rhythm: {@Rhythm}", rhythm);

            // The lists are updated only for the active database, after the ID has been set.
            if (AppContext.DanceDatabase == this)
            {
                AppContext.RhythmList.Add(rhythm);
                AppContext.RhythmSelectionList.Add(rhythm);
                AppContext.RhythmFilterList.Add(rhythm);
            }

            return true;
        }

        /// <summary>
        /// Updates the specified rhythm in the database. This is for Dance Master only.
        /// </summary>
        /// <param name="rhythm"></param>
        /// <param name="skipWriteAccessPrompt"></param>
        internal override bool UpdateRhythmInDatabase(Rhythm rhythm, bool skipWriteAccessPrompt, bool keyByAbbreviation)
        {
            if (!skipWriteAccessPrompt)
            {
                //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                string message = "This will update rhythm " + rhythm.Name + "(" + rhythm.Abbreviation + ") in your database.\nDo you want to proceed?";

                if (!PromptForDatabaseWrite(null, message))
                    return false;
            }

            string sqlUpdate = "UPDATE Rhythms SET [Rhythm] = ?, [Abbreviation] = ?";

            if (Configuration.RhythmHasField_BeatsPerMeasure)
                sqlUpdate += ", [BeatsPerMeasure] = ?";
            if (Configuration.RhythmHasField_BeatsPerMinute)
                sqlUpdate += ", [BeatsPerMinute] = ?";

            OleDbCommand cmd;

            //Use the ID key where the database has one. Otherwise key by the abbreviation, since that is unique
            //in Dance Master databases, or by the rhythm name when asked to.
            if (Configuration.RhythmHasField_ID)
                cmd = new OleDbCommand(sqlUpdate + " WHERE [ID] = ?", DatabaseConnection);
            else if (keyByAbbreviation)
                cmd = new OleDbCommand(sqlUpdate + " WHERE [Abbreviation] = ?", DatabaseConnection);
            else
                cmd = new OleDbCommand(sqlUpdate + " WHERE [Rhythm] = ?", DatabaseConnection);

            SetRhythmRecordSqlParameters(cmd, rhythm);

            // The key parameter is appended after the SET parameters, because its "?" comes last
            // in the WHERE clause. The branch taken here must match the one that built the WHERE
            // clause above.
            if (Configuration.RhythmHasField_ID)
                cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = rhythm.Id;
            else if (keyByAbbreviation)
                cmd.Parameters.Add("@Abbreviation", OleDbType.VarWChar).Value = rhythm.Abbreviation;
            else
                cmd.Parameters.Add("@Rhythm", OleDbType.VarWChar).Value = rhythm.Name.Substring(0, Math.Min(rhythm.Name.Length, Configuration.MaxLength_Rhythm_Name));

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database: UpdateRhythm: Rhythm: {@Rhythm} Exception: {@Exception}", rhythm, oledbException);
                CustomDialogBox.ShowDialog("Update Rhythm Database Failure", CustomDialogButton.OK,
                    "Update to rhythm\n" + rhythm.Name + " (" + rhythm.Abbreviation + ")\nin your database failed.",
                    oledbException.Message);
                return false;
            }

            Log.Information("Database: UpdateRhythm: Rhythm: {@Rhythm}", rhythm);
            return true;
        }

        internal void SetRhythmRecordSqlParameters(OleDbCommand cmd, Rhythm rhythm)
        {
            // The name is cut to MaxLength_Rhythm_Name characters. With a limit of 10, "Slow Two
            // Step" is stored as "Slow Two S". Lookups by name use the same truncation so they
            // match what was stored.
            cmd.Parameters.Add("@Rhythm", OleDbType.VarWChar).Value = rhythm.Name.Substring(0, Math.Min(rhythm.Name.Length, Configuration.MaxLength_Rhythm_Name));
            cmd.Parameters.Add("@Abbreviation", OleDbType.VarWChar).Value = rhythm.Abbreviation;

            if (Configuration.RhythmHasField_BeatsPerMeasure)
                cmd.Parameters.Add("@BeatsPerMeasure", OleDbType.Integer).Value = rhythm.BeatsPerMeasure;
            // BeatsPerMinute is written as text, not as a number.
            if (Configuration.RhythmHasField_BeatsPerMinute)
                cmd.Parameters.Add("@BeatsPerMinute", OleDbType.VarWChar).Value = rhythm.BeatsPerMinute.ToString();
        }

        /// <summary>
        /// Deletes the specified rhythm from this library and the database. This is for Dance Master only.
        /// </summary>
        /// <param name="rhythm"></param>
        /// <param name="skipWriteAccessPrompt"></param>
        internal override bool RemoveRhythmFromDatabase(Rhythm rhythm, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                string message = "This will remove rhythm " + rhythm.Name + "(" + rhythm.Abbreviation + ") from your database.\nDo you want to proceed?";

                if (!PromptForDatabaseWrite(null, message))
                    return false;
            }

            // The WHERE clause is added below, so the statement is never run without a key.
            string sqlRemove = "DELETE FROM Rhythms";

            OleDbCommand cmd;

            //In an ideal world with well-formed save DM, it could use our new ID key. But alas, the world isn't perfect.  
            //So if we can't use ID, use Rhythm, since that is the only other way we can reliably get at it. 
            if (Configuration.RhythmHasField_ID)
                cmd = new OleDbCommand(sqlRemove + " WHERE [ID] = ?", DatabaseConnection);
            else
                cmd = new OleDbCommand(sqlRemove + " WHERE [Rhythm] = ?", DatabaseConnection);

            // The key value must come from the same branch as the WHERE clause above. Names are
            // truncated the same way as when they were written.
            if (Configuration.RhythmHasField_ID)
                cmd.Parameters.Add("@ID", OleDbType.VarWChar).Value = rhythm.Id;
            else
                cmd.Parameters.Add("@Rhythm", OleDbType.VarWChar).Value = rhythm.Name.Substring(0, Math.Min(rhythm.Name.Length, Configuration.MaxLength_Rhythm_Name));

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database: RemoveRhythm: Rhythm: {@Rhythm} Exception: {@Exception}", rhythm, oledbException);
                CustomDialogBox.ShowDialog("Remove Rhythm Database Failure", CustomDialogButton.OK,
                     "Removal of rhythm\n" + rhythm.Name + " (" + rhythm.Abbreviation + ")\nfrom your database failed.",
                     oledbException.Message);
                return false;
            }

            Log.Information("Database: RemoveRhythm: Rhythm: {@Rhythm}", rhythm);

            if (AppContext.DanceDatabase == this)
            {
                AppContext.RhythmList.Remove(rhythm);
                AppContext.RhythmSelectionList.Remove(rhythm);
                AppContext.RhythmFilterList.Remove(rhythm);
            }

            return true;
        }

        #endregion Rhythms

        #region Categories

        /// <summary>
        /// Adds a category to the database, and to the overall list of categories if this is the main database.
        /// For use with Dance Master.
        /// </summary>
        /// <param name="skipWriteAccessPrompt"></param>
        internal override bool AddCategoryToDatabase(Category category, bool skipWriteAccessPrompt)
        {
            if (!skipWriteAccessPrompt)
            {
                //We require a double-check before proceeding, which tells the user what's to happen and asks them to press yes to proceed.
                string message = "This will add category " + category.Name + " to your database.\nDo you want to proceed?";

                if (!PromptForDatabaseWrite(null, message))
                    return false;
            }

            String fieldList = "[Category]";
            String paramList = "?";

            // Categories have a single column, so there is exactly one placeholder and one
            // parameter.
            string sqlAdd = "INSERT INTO Categories (" + fieldList + ") VALUES (" + paramList + ")";

            OleDbCommand cmd = new OleDbCommand(sqlAdd, DatabaseConnection);

            SetCategoryRecordSqlParameters(cmd, category);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (OleDbException oledbException)
            {
                Log.Error("Database: AddCategory: Category: {@Category} Exception: {@Exception}", category, oledbException);
                CustomDialogBox.ShowDialog("Add Category Database Failure", CustomDialogButton.OK,
                    "Addition of category\n" + category.Name + "\nto your database failed.",
                    oledbException.Message);
                return false;
            }

            // Same rule as for rhythms. Without an ID column, the ID comes from
            // Category.NextCategoryId and is not stored in the table.
            if (Configuration.CategoryHasField_ID)
            {
                cmd.CommandText = "SELECT @@IDENTITY";
                cmd.Parameters.Clear();

                try
                {
                    category.Id = (int)cmd.ExecuteScalar();
                    category.InDatabase = true;
                }
                catch (OleDbException oledbException)
                {
                    Log.Error("Database: AddCategory: Category: {@Category} Exception: {@Exception}", category, oledbException);
                    CustomDialogBox.ShowDialog("Add Category Database Failure", CustomDialogButton.OK,
                        "Addition of category\n" + category.Name + "\nto your database failed.",
                        oledbException.Message);
                    return false;
                }
            }
            else
                category.Id = Category.NextCategoryId++;

            Log.Information("Database: AddCategory: Category: {@Category}", category);

            // The category reaches the application only for the active database, after its ID has
            // been set.
            if (AppContext.DanceDatabase == this)
                AppContext.AddCategory(category);

            return true;
        }

        #endregion Categories

        #endregion Overrides
    }
}
