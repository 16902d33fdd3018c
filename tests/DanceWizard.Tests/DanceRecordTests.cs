/*
 * Builds Dance objects without running their constructor, then checks Update, MusicDuration
 * rounding, GetDifferences, the DanceMaster V3 volume computation and the database zero-length
 * summary. NewDance sets each list property by reflection. This way methods that walk the lists
 * find small filled or empty collections instead of null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DanceWizard;
using Xunit;

namespace DanceWizard.Tests
{
    // What editing and importing rest on: a dance record's copies and differences
    public class DanceRecordTests
    {
        // A Dance's constructor fills its rhythm and category slots from App.AppContext (WPF): the lists are made here
        private static Dance NewDance(string name)
        {
            // GetUninitializedObject skips the constructor and field initializers, so every field
            // stays at its default until it is set below.
            Dance dance = (Dance)RuntimeHelpers.GetUninitializedObject(typeof(Dance));
            // Local helper that calls the named property's setter through reflection.
            void Set(string property, object value) => typeof(Dance).GetProperty(property).SetValue(dance, value);
            Set("RhythmList", new List<Rhythm> { new Rhythm() { Name = "Waltz" } });
            Set("CategoryList", new List<Category> { new Category(1, "Christmas Dances") });
            Set("PlusFiguresList", new List<string> { "Twirl" });
            Set("NotableFiguresList", new List<string> { "Hover" });
            foreach (string files in new[] { "MusicFileList", "CueCardFileList", "CueSheetFileList", "StandardizedCueSheetFileList", "VoiceCuesFileList", "VoiceIntrosFileList", "VideoFileList" })
            {
                Set(files, new ObservableCollection<LocalFile>());
            }
            Set("BookmarkList", new BookmarkCollection());
            Set("FixesNeededList", new ObservableCollection<FixNeeded>());
            dance.Name = name;
            // Text fields are set to empty strings so none of them is null when compared or
            // copied.
            dance.Choreographer = dance.Comments = dance.Artist = dance.SongTitle = "";
            return dance;
        }

        [Fact]
        public void Update_FromItselfKeepsItsLists()
        {
            Dance dance = NewDance("Moon River");
            // Source and target are the same object, so a list the method cleared before copying
            // from the source would come back empty.
            dance.Update(dance);
            Assert.Equal(("Waltz", "Christmas Dances", "Twirl", "Hover"),
                (dance.Rhythm, dance.CategoryList[0].Name, dance.PlusFigures, dance.NotableFigures));
        }

        [Fact]
        public void MusicDuration_IsKeptInWholeMillisecondsSoAMeasureBelowOneIsNoDifference()
        {
            Dance stored = NewDance("Moon River");
            Dance measured = NewDance("Moon River");
            stored.MusicDuration = TimeSpan.FromMilliseconds(183_457);
            // 1_834_567_891 ticks is 183456.7891 ms. It equals 183457 ms only if the value is
            // rounded to the nearest whole millisecond, not truncated.
            measured.MusicDuration = TimeSpan.FromTicks(1_834_567_891);
            Assert.Equal(stored.MusicDuration, measured.MusicDuration);
            Assert.False(stored.AreDifferent(measured));
        }

        [Fact]
        public void GetDifferences_ValuesSortAsTheDifferencesListSortsThem()
        {
            Dance imported = NewDance("Moon River");
            Dance existing = NewDance("Moon River Waltz");
            existing.PlaySpeed = 430;
            existing.IsActive = true;
            existing.MusicDuration = TimeSpan.FromSeconds(200);
            DifferenceList differences = imported.GetDifferences(existing);
            // The two records differ in Name, PlaySpeed, IsActive and MusicDuration.
            Assert.Equal(4, differences.Count);
            // WPF's sort compares the column's values with Comparer.Default
            Array.Sort(differences.Select(d => d.Value1).ToArray(), Comparer.Default);
            Array.Sort(differences.Select(d => d.Value2).ToArray(), Comparer.Default);
        }

        [Fact]
        public void DanceMasterBalance_OfVoiceCuesInAChannelRunsFromMinusFiveToFive()
        {
            Dance dance = NewDance("Moon River");
            dance.VoiceCuesLocation = VoiceCuesLocation.InLeftChannel;
            dance.MusicVolume = 100;
            dance.VoiceCuesVolume = 0;
            // Invoke copies ref and out results back into this array, so values[3] holds the
            // balance after the call.
            object[] values = { dance, 0, 0, 0 };
            typeof(DanceMasterV3Database).GetMethod("ComputeDMVolumeValues", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new DanceMasterV3Database(), values);
            // With music at 100 and voice cues at 0, the balance goes to the end of its range, 5.
            Assert.Equal(5, values[3]);
        }

        [Fact]
        public void AllowZeroLengthSummary_CountsTheRhythmAndCategoryNames()
        {
            DatabaseConfiguration configuration = new DatabaseConfiguration();
            // Reset comes first so every other allow-zero-length flag is at its reset value and
            // only the category name flag differs.
            configuration.Reset();
            configuration.AllowZeroLength_Category_Name = false;
            Assert.Equal(DatabaseAllowZeroLengthSummary.SomeFieldsNeedFixing, configuration.DatabaseAllowZeroLengthSummary);
        }

    }
}
