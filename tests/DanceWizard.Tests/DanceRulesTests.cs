/*
 * Table-driven checks of Dance's phase parsing and release-date rule, of BeatsPerMinuteRange and
 * Range<int>, and of the standard rhythm table. Each phase case pairs a text with the four values
 * TryParsePhase gives back: phase, sub-phase, flow and blends, with -1 where a part is absent. The
 * tests call only static members or build ranges, so no Dance instance is needed.
 */
using System;
using System.Linq;
using DanceWizard;
using Xunit;

namespace DanceWizard.Tests
{
    // The rules of a dance record that the editing, filtering and database jobs rest on
    public class DanceRulesTests
    {
        /// <summary>
        /// Roman or Arabic numerals are accepted in either case. In "IIIb+2", b is sub-phase 2 and
        /// +2 is flow; in "V+0+1" the first number is flow and the second is blends. An empty text
        /// succeeds with everything unset.
        /// </summary>
        [Theory]
        [InlineData("IV", 4, 0, -1, -1)]
        [InlineData("iv", 4, 0, -1, -1)]
        [InlineData("IIIb+2", 3, 2, 2, -1)]
        [InlineData("V+0+1", 5, 0, 0, 1)]
        [InlineData("6", 6, 0, -1, -1)]
        [InlineData("", 0, 0, -1, -1)]
        public void TryParsePhase_ReadsWhatThePhaseConverterWrites(string text, int phase, int subPhase, int flow, int blends)
        {
            Assert.True(Dance.TryParsePhase(null, text, out int p, out int s, out int f, out int b));
            Assert.Equal((phase, subPhase, flow, blends), (p, s, f, b));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("VII")]
        [InlineData("IV+x")]
        [InlineData("IV+1+2+3")]
        [InlineData("Waltz")]
        public void TryParsePhase_RefusesWhatIsNoPhase(string text)
        {
            // Even on failure the outputs are reset to the unset values, not left as whatever was
            // parsed.
            Assert.False(Dance.TryParsePhase(null, text, out int p, out int s, out int f, out int b));
            Assert.Equal((0, 0, -1, -1), (p, s, f, b));
        }

        [Fact]
        public void PhaseNames_AreTheRomanNumeralsThatParseBack()
        {
            // Index 0 is skipped; each name from index 1 upward must parse back to its own index.
            for (int phase = 1; phase < Dance.PhaseNumericToName.Length; phase++)
            {
                Assert.True(Dance.TryParsePhase(null, Dance.PhaseNumericToName[phase], out int p, out _, out _, out _));
                Assert.Equal(phase, p);
            }
        }

        [Fact]
        public void IsReleaseDateValid_AcceptsUnsetOrSince1900AndNotInTheFuture()
        {
            Assert.True(Dance.IsReleaseDateValid(DateTime.MinValue));
            Assert.True(Dance.IsReleaseDateValid(new DateTime(1900, 1, 1)));
            Assert.False(Dance.IsReleaseDateValid(new DateTime(1899, 12, 31)));
            // Two days ahead stays in the future at any time of day.
            Assert.False(Dance.IsReleaseDateValid(DateTime.Now.AddDays(2)));
        }
    }

    // Beats per minute and the ranges of X10 unit codes
    public class RangeTests
    {
        [Theory]
        [InlineData("", 0, 0, false)]
        [InlineData("90 - 130", 90, 130, true)]
        [InlineData("120", 120, 120, true)]
        public void BeatsPerMinuteRange_ParsesTheRhythmsTableText(string text, int min, int max, bool isSet)
        {
            // An empty text gives an unset 0..0 range, and a single number gives a range whose
            // minimum equals its maximum.
            BeatsPerMinuteRange range = BeatsPerMinuteRange.Parse(text);
            Assert.Equal((min, max, isSet), (range.Minimum, range.Maximum, range.IsSet));
        }

        [Fact]
        public void BeatsPerMinuteRange_SurvivesItsOwnTextForm()
        {
            BeatsPerMinuteRange range = new BeatsPerMinuteRange(84, 96);
            // CompareTo returning 0 means the text form parses back to an equal range. Text that
            // is not a number throws FormatException.
            Assert.Equal(0, BeatsPerMinuteRange.Parse(range.ToString()).CompareTo(range));
            Assert.Throws<FormatException>(() => BeatsPerMinuteRange.Parse("fast"));
        }

        [Fact]
        public void Range_ContainsItsBoundsAndRejectsReversedRanges()
        {
            Range<int> units = new Range<int>(9, 16);
            // Both bounds count as inside: 9 and 16 are in, 8 and 17 are not.
            Assert.True(units.ContainsValue(9) && units.ContainsValue(16));
            Assert.False(units.ContainsValue(8) || units.ContainsValue(17));
            Assert.True(new Range<int>(10, 12).IsInsideRange(units));
            // Both ends of 12..10 lie within 9..16, yet a reversed range is never inside.
            Assert.False(new Range<int>(12, 10).IsInsideRange(units));
            Assert.False(units.ContainsRange(new Range<int>(8, 12)));
        }

        [Fact]
        public void Ranges_SortByTheirValues()
        {
            // 9..16 sorts before 10..12 even though its maximum is larger.
            Assert.True(new Range<int>(9, 16).CompareTo(new Range<int>(10, 12)) < 0);
            // The cast to object selects the non-generic CompareTo(object), the overload that
            // Comparer.Default uses.
            Assert.True(new BeatsPerMinuteRange(96, 96).CompareTo((object)new BeatsPerMinuteRange(120, 120)) < 0);
        }
    }

    // The standard rhythms that a new database gets and that the start-up scans fix rhythms with
    public class StandardRhythmTests
    {
        [Fact]
        public void EveryStandardRhythm_HasANameAndValidStandardValues()
        {
            var abbreviations = Rhythm.ListOfStandardRhythmAbbreviations();
            // No abbreviation appears twice in the list.
            Assert.Equal(abbreviations.Count, abbreviations.Distinct().Count());
            foreach (string abbreviation in abbreviations)
            {
                Assert.False(string.IsNullOrWhiteSpace(Rhythm.StandardRhythmName(abbreviation)), abbreviation);
                Assert.InRange(Rhythm.StandardBeatsPerMeasure(abbreviation), 0, 12);    // 0: none standard (e.g. MR)
                Assert.True(Rhythm.StandardBeatsPerMinute(abbreviation).IsValid(), abbreviation);
            }
            // An unknown abbreviation gives an empty name and an unset range instead of throwing.
            Assert.Equal("", Rhythm.StandardRhythmName("XX"));
            Assert.False(Rhythm.StandardBeatsPerMinute("XX").IsSet);
        }
    }
}
