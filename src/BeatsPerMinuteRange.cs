using System;

namespace DanceWizard
{
    // The range of speeds of a rhythm in beats per minute.  Its text form (in the Rhythms table)
    // is that of Range<T>.ToString(): "min - max", or "" when no range is set.
    public class BeatsPerMinuteRange : Range<int>
    {
        public BeatsPerMinuteRange()
            : base(0, 0)
        {
        }

        public BeatsPerMinuteRange(int min, int max)
            : base(min, max)
        {
        }

        // A range has been given (0 - 0 means none)
        public bool IsSet
        {
            get { return Minimum != 0 || Maximum != 0; }
        }

        // Reads the text form written by ToString(): "" (not set), "min - max", or a single value
        public static BeatsPerMinuteRange Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new BeatsPerMinuteRange();
            }

            string[] parts = text.Split('-');
            int min = int.Parse(parts[0].Trim());
            int max = (parts.Length > 1) ? int.Parse(parts[1].Trim()) : min;
            return new BeatsPerMinuteRange(min, max);
        }
    }
}
