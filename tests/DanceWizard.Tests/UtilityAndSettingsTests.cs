/*
 * Covers Utility's time formatting and rounding, its file copy with a progress callback, file
 * comparison, audio info and licence annotation. It also covers Settings' text conversion of
 * values and its XML settings file, and BackupDatabaseReminder's due rule. UtilityTests creates a
 * temporary folder for each test instance and deletes it in Dispose. The settings file test
 * manages its own temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DanceWizard;
using NAudio.Wave;
using Xunit;

namespace DanceWizard.Tests
{
    // The file and time helpers that the portable installation, the import and the players rest on
    public class UtilityTests : IDisposable
    {
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "DanceWizardUtilityTests-" + Guid.NewGuid().ToString("N"));

        public UtilityTests()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// A null format gives minutes, seconds and milliseconds. Hours appear once past an hour:
        /// 3723000 ms is 1 h 2 min 3 s, shown as "1:02:03". A negative span gets a leading minus.
        /// </summary>
        [Theory]
        [InlineData(83500, null, "1:23.500")]
        [InlineData(83500, "mm:ss", "01:23")]
        [InlineData(3723000, "m:ss", "1:02:03")]
        [InlineData(-5000, "m:ss", "-0:05")]
        public void TimeSpanAsText_WritesTheFormatsTheConvertersAsk(int milliseconds, string format, string text)
        {
            Assert.Equal(text, Utility.TimeSpanAsText(TimeSpan.FromMilliseconds(milliseconds), format));
        }

        [Fact]
        public void AdjustTimeSpanGranularity_RoundsToTheNearestStep()
        {
            // 1249 ms rounds down to 1200, and 1250, the exact midpoint, rounds up to 1300.
            Assert.Equal(TimeSpan.FromMilliseconds(1200), Utility.AdjustTimeSpanGranularity(TimeSpan.FromMilliseconds(1249), 100));
            Assert.Equal(TimeSpan.FromMilliseconds(1300), Utility.AdjustTimeSpanGranularity(TimeSpan.FromMilliseconds(1250), 100));
        }

        [Fact]
        public void CopyFile_CopiesIntoNewFoldersAndStopsWhenAsked()
        {
            string source = Path.Combine(Folder, "dance.mdb");
            // Three MiB plus five bytes of zeros; the byte counts the callback receives must add
            // up to exactly this length.
            File.WriteAllBytes(source, new byte[3 * 1024 * 1024 + 5]);
            // Neither "Portable" nor "My Dances" exists yet, so CopyFile has to create both
            // folders.
            string destination = Path.Combine(Folder, "Portable", "My Dances", "dance.mdb");

            long copied = 0;
            // The callback returns true to keep copying, and each bytes value is added to the
            // running total.
            Assert.True(Utility.CopyFile(source, destination, 0, (n, bytes) => { copied += bytes; return true; }));
            Assert.Equal(new FileInfo(source).Length, copied);
            Assert.True(Utility.FilesContentsAreIdentical(source, destination));

            // The destination now exists, so this option makes the second copy throw.
            Assert.Throws<IOException>(() => Utility.CopyFile(source, destination, CopyFileOptions.FailIfDestinationExists));

            string stopped = Path.Combine(Folder, "stopped.mdb");
            // A callback that returns false stops the copy: the result is false and no partial
            // file is left behind.
            Assert.False(Utility.CopyFile(source, stopped, 0, (n, bytes) => false));
            Assert.False(File.Exists(stopped));
        }

        [Fact]
        public void FilesContentsAreIdentical_TellsFilesOfOneLengthApart()
        {
            string a = Path.Combine(Folder, "a.txt");
            string b = Path.Combine(Folder, "b.txt");
            File.WriteAllText(a, "Moon River");
            // Same length with only the last character differing, so a check on length alone would
            // not tell them apart.
            File.WriteAllText(b, "Moon Rivet");
            Assert.False(Utility.FilesContentsAreIdentical(a, b));
            Assert.True(Utility.FilesContentsAreIdentical(a, a));
        }

        [Fact]
        public void GetAudioInfo_GivesTheMusicDurationOrInvalid()
        {
            string wav = Path.Combine(Folder, "music.wav");
            using (WaveFileWriter writer = new WaveFileWriter(wav, new WaveFormat(44100, 16, 2)))
            {
                // Three seconds of 16-bit stereo silence: 44100 frames * 4 bytes per frame * 3.
                writer.Write(new byte[44100 * 4 * 3], 0, 44100 * 4 * 3);
            }
            AudioFileInfo info = Utility.GetAudioInfo(wav);
            Assert.True(info.IsValid);
            Assert.Equal(TimeSpan.FromSeconds(3), info.Duration);

            string text = Path.Combine(Folder, "notes.wav");
            File.WriteAllText(text, "not audio");
            // Text under a .wav name gives an invalid result instead of an exception.
            Assert.False(Utility.GetAudioInfo(text).IsValid);
        }

        [Fact]
        public void LicensedFeatureAnnotatedText_MarksWhatNeedsALicence()
        {
            Assert.Equal("Extracting [License Required]", Utility.LicensedFeatureAnnotatedText(LicensedFeatureState.Disabled, "Extracting "));
            Assert.Equal("Extracting ", Utility.LicensedFeatureAnnotatedText(LicensedFeatureState.Enabled, "Extracting "));
        }
    }

    // The settings store's values as text, and the settings file of a portable installation
    public class SettingsTests
    {
        [Fact]
        public void Values_SurviveTheirTextForm()
        {
            // The second argument is the fallback value, and its type picks which conversion
            // ConvertFromString uses.
            Assert.True(Settings.ConvertFromString(Settings.ConvertToString(true), false));
            Assert.Equal(0.75, Settings.ConvertFromString(Settings.ConvertToString(0.75), 0.0));
            Assert.Equal(TimeSpan.FromMilliseconds(1500), Settings.ConvertFromString(Settings.ConvertToString(TimeSpan.FromMilliseconds(1500)), TimeSpan.Zero));
            // Color equality also weighs how a color was made, so the ARGB values are compared
            // instead.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 10, 20, 30).ToArgb(),
                         Settings.ConvertFromString(Settings.ConvertToString(System.Drawing.Color.FromArgb(255, 10, 20, 30)), System.Drawing.Color.Black).ToArgb());
            Assert.Equal(VenueType.Festival, Settings.ConvertFromString(Settings.ConvertToString(VenueType.Festival), VenueType.Club));
        }

        [Fact]
        public void UnreadableText_GivesTheDefaultAndRegistryNumbersReadAsBooleans()
        {
            // Text that cannot be parsed returns the default, for numbers and enums alike.
            Assert.Equal(42, Settings.ConvertFromString("forty-two", 42));
            Assert.Equal(VenueType.Club, Settings.ConvertFromString("Nowhere", VenueType.Club));
            // "1" and "0" also read as true and false.
            Assert.True(Settings.ConvertFromString("1", false));
            Assert.False(Settings.ConvertFromString("0", true));
        }

        [Fact]
        public void SettingsDatabaseFile_KeepsEveryValueByKeyWithoutRegardToCase()
        {
            // The file goes in the temp folder root and is removed in finally even when an assert
            // fails.
            string file = Path.Combine(Path.GetTempPath(), "DanceWizardSettings-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>
                {
                    { Settings.FullKey("VenuesWindow", "ColumnLayout"), "Name:140,Hall:110" },
                    { Settings.FullKey(null, "DatabaseFileName"), "My Dances\\Dances.mdb" },
                };
                Settings.WriteDatabaseFile(file, values);
                Dictionary<string, string> read = Settings.ReadDatabaseFile(file);
                Assert.Equal(2, read.Count);
                // FullKey joins the section and the name with a backslash, and the lookup in lower
                // case still finds the value, so keys ignore case. A null section leaves the bare
                // name.
                Assert.Equal("Name:140,Hall:110", read["venueswindow\\columnlayout"]);
                Assert.Equal("My Dances\\Dances.mdb", read["DatabaseFileName"]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    // When the backup reminder comes up at start-up
    public class BackupReminderTests
    {
        [Fact]
        public void Reminder_IsDueAfterTheGivenCalendarDaysOrWhenNeverBackedUp()
        {
            // A fixed "now" keeps the day arithmetic independent of when the test runs.
            DateTime now = new DateTime(2026, 12, 11, 9, 0, 0);
            // The backup was at 23:00 thirty calendar days back, less than 30 * 24 hours ago, yet
            // the reminder is due, so days are counted by date. Twenty-nine days is not due, and
            // MinValue (never backed up) is due.
            Assert.True(BackupDatabaseReminder.IsReminderDue(true, 30, now.AddDays(-30).Date.AddHours(23), now));
            Assert.False(BackupDatabaseReminder.IsReminderDue(true, 30, now.AddDays(-29), now));
            Assert.True(BackupDatabaseReminder.IsReminderDue(true, 30, DateTime.MinValue, now));
            // With the first argument false, the reminder is never due, even without any backup.
            Assert.False(BackupDatabaseReminder.IsReminderDue(false, 30, DateTime.MinValue, now));
        }
    }
}
