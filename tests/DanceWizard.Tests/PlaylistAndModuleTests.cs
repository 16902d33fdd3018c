/*
 * Round-trips playlists through Playlist.FormatLines and ParseLines, and dance module stage files
 * through DanceModuleDance.WriteStageFile and ReadStageFile. Playlist parsing looks up each dance
 * line's id through a lookup the caller passes in. Dances it cannot find go into a list instead of
 * failing, while malformed lines throw FormatException. The stage file tests write real zip files
 * into a temporary folder for each instance. They check that the record and the files come back by
 * folder, and that a non-zip, a record-less or a path-climbing archive reads as Unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using DanceWizard;
using Xunit;

namespace DanceWizard.Tests
{
    // The playlist file that PlaylistView's Save and Load commands write and read
    public class PlaylistFileTests
    {
        // A Dance's constructor fills its rhythm slots from App.AppContext (WPF); the file needs only Id and Name
        private static Dance DanceNamed(int id, string name)
        {
            // Only Id and Name are set; every other field keeps its default.
            Dance dance = (Dance)RuntimeHelpers.GetUninitializedObject(typeof(Dance));
            dance.Id = id;
            dance.Name = name;
            return dance;
        }

        [Fact]
        public void FormatThenParse_KeepsEveryEntryKindTextAndFlag()
        {
            // A tab in the name exercises escaping in the tab-separated line format.
            Dance waltz = DanceNamed(7, "Moon River\tWaltz");
            PlaylistEntry taught = new PlaylistEntry(waltz) { IsTeach = true, IsDemo = true };
            List<PlaylistEntry> entries = new List<PlaylistEntry>
            {
                new PlaylistEntry(PlaylistEntryType.SectionTitle, "Evening \\ part 1"),
                taught,
                new PlaylistEntry(PlaylistEntryType.Separator),
                new PlaylistEntry(PlaylistEntryType.TextString, "Break\nfor coffee"),
                new PlaylistEntry(PlaylistEntryType.DoubleSeparator),
                new PlaylistEntry(waltz) { IsReview = true },
            };

            List<string> missing = new List<string>();
            // The lookup hands back the same waltz object, so Assert.Same checks that both dance
            // entries resolve to that instance.
            List<PlaylistEntry> read = Playlist.ParseLines(Playlist.FormatLines(entries), id => id == 7 ? waltz : null, missing);

            Assert.Empty(missing);
            Assert.Equal(entries.Count, read.Count);
            for (int i = 0; i < entries.Count; i++)
            {
                Assert.Equal(entries[i].Type, read[i].Type);
                Assert.Equal(entries[i].Text, read[i].Text);
                // Entries that are not dances have a null Dance on both sides, which Assert.Same
                // accepts.
                Assert.Same(entries[i].Dance, read[i].Dance);
                Assert.Equal((entries[i].IsTeach, entries[i].IsReview, entries[i].IsDemo), (read[i].IsTeach, read[i].IsReview, read[i].IsDemo));
            }
        }

        [Fact]
        public void Parse_LeavesOutDancesNoLongerInTheDatabaseAndRefusesOtherLines()
        {
            List<string> missing = new List<string>();
            // The unresolved dance is dropped and reported as "name (id n)". The blank line gives
            // no entry, so only the Separator is left.
            List<PlaylistEntry> read = Playlist.ParseLines(new[] { "Dance\t12\tTeach\tGone Tango", "", "Separator" }, id => null, missing);
            Assert.Single(read);
            Assert.Equal(new[] { "Gone Tango (id 12)" }, missing);

            // Each line fails in a different field: an unknown entry kind, an id that is not a
            // number, an unknown flag.
            Assert.Throws<FormatException>(() => Playlist.ParseLines(new[] { "Foxtrot" }, id => null, missing));
            Assert.Throws<FormatException>(() => Playlist.ParseLines(new[] { "Dance\tx\t\tName" }, id => null, missing));
            // The lookup finds dance 1 here, so the FormatException can only come from the flag
            // "Sing".
            Assert.Throws<FormatException>(() => Playlist.ParseLines(new[] { "Dance\t1\tSing\tName" }, id => DanceNamed(1, "Name"), missing));
        }
    }

    // The stage file of one dance inside a .dm3 dance module (export, then import)
    public class DanceModuleStageFileTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, which creates the folder.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "DanceWizardModuleTests-" + Guid.NewGuid().ToString("N"));

        public DanceModuleStageFileTests()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private string WriteFile(string name, string contents)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, contents);
            return path;
        }

        [Fact]
        public void StageFile_CarriesTheRecordAndTheFilesByFolder()
        {
            // The newline in Comments checks that record values keep line breaks.
            Dictionary<string, string> record = new Dictionary<string, string> { { "Name", "Moon River" }, { "Rhythm", "WZ" }, { "Comments", "two\nlines" } };
            List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(DanceModuleDance.MusicFolder + "/moon.mp3", WriteFile("moon.mp3", "music")),
                new KeyValuePair<string, string>(DanceModuleDance.CueSheetFolder + "/moon.pdf", WriteFile("moon.pdf", "cues")),
            };
            string stage = Path.Combine(Folder, "Stage1.dm1");
            DanceModuleDance.WriteStageFile(stage, record, files);

            List<DanceModuleDanceFile> extracted = new List<DanceModuleDanceFile>();
            // ReadStageFile returns the detected format, puts the record in readRecord and adds
            // extracted files to the list in the order they were written.
            Assert.Equal(DanceModuleFormat.DanceWizardExportFormat,
                         DanceModuleDance.ReadStageFile(stage, Path.Combine(Folder, "out"), out Dictionary<string, string> readRecord, extracted));

            Assert.Equal(record, readRecord);
            Assert.Equal(2, extracted.Count);
            Assert.Equal(DanceModuleDance.MusicFolder, extracted[0].Directory);
            Assert.Equal("moon.mp3", extracted[0].FileName);
            Assert.Equal("music", File.ReadAllText(extracted[0].FullPath));
            Assert.Equal("cues", File.ReadAllText(extracted[1].FullPath));
        }

        [Fact]
        public void StageFile_InNoKnownFormatIsUnknown()
        {
            List<DanceModuleDanceFile> extracted = new List<DanceModuleDanceFile>();
            Dictionary<string, string> record;

            // Plain text is not a zip archive.
            Assert.Equal(DanceModuleFormat.Unknown, DanceModuleDance.ReadStageFile(WriteFile("text.dm1", "not a zip"), Folder, out record, extracted));

            string noRecord = Path.Combine(Folder, "norecord.dm1");
            using (ZipArchive archive = ZipFile.Open(noRecord, ZipArchiveMode.Create))
            {
                // A zip that holds only a music entry and no record.
                archive.CreateEntry("Music/a.mp3");
            }
            Assert.Equal(DanceModuleFormat.Unknown, DanceModuleDance.ReadStageFile(noRecord, Folder, out record, extracted));

            string escaping = Path.Combine(Folder, "escaping.dm1");
            // The entry name climbs two folders above the output folder, so the whole file is
            // refused and the record comes back null.
            DanceModuleDance.WriteStageFile(escaping, new Dictionary<string, string> { { "Name", "x" } },
                new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("../../evil.txt", WriteFile("evil.txt", "x")) });
            Assert.Equal(DanceModuleFormat.Unknown, DanceModuleDance.ReadStageFile(escaping, Path.Combine(Folder, "out"), out record, extracted));
            Assert.Null(record);
        }
    }
}
