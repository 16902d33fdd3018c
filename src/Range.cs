/*
 * Models an interval between two comparable bounds, with both ends included. Ranges order by
 * Minimum and then by Maximum. A range is valid when Minimum does not exceed Maximum, and the
 * containment checks reject invalid ranges.
 */
using System;

namespace DanceWizard
{
    public partial class Range<T> : IComparable where T : IComparable<T>
    {
        public T Minimum { get; set; }
        public T Maximum { get; set; }

        public Range(T min, T max)
        {
            this.Minimum = min;
            this.Maximum = max;
        }

        public override string ToString()
        {
            // A range whose bounds are equal prints as an empty string: (3,3) gives "" while (3,5)
            // gives "3 - 5".
            if (Minimum.CompareTo(Maximum) == 0)
            {
                return "";
            }
            else
            {
                return String.Format("{0} - {1}", Minimum, Maximum);
            }
        }

        public int CompareTo(Range<T> other)
        {
            if (other != null)
            {
                int result = this.Minimum.CompareTo(other.Minimum);
                // The minimum decides first: (1,5) against (1,7) has equal minimums, so the
                // maximums decide and the result is negative. A null other yields 1.
                return result != 0 ? result : this.Maximum.CompareTo(other.Maximum);
            }
            return 1;
        }

        public int CompareTo(object other)
        {
            // Only an object of exactly the same runtime type is compared; anything else,
            // including null, yields 1.
            if (other != null && this.GetType() == other.GetType())
            {
                return CompareTo(other as Range<T>);
            }
            return 1;
        }

        // if there is a reversed range it's invalid
        public bool IsValid()
        {
            // Equal bounds count as valid; only a reversed pair such as (5,2) fails.
            return Minimum.CompareTo(Maximum) <= 0;
        }

        // Is this range fully contained within the given range?
        //
        // |S---------------S|
        //     |T---------T|
        //
        public bool IsInsideRange(Range<T> range)
        {
            return IsValid() && range.IsValid() && range.ContainsValue(Minimum) && range.ContainsValue(Maximum);
        }

        // Does this range contain the given value?
        //
        // |S---------------S|
        //          V
        //
        public bool ContainsValue(T value)
        {
            // Both ends are inclusive, so (2,4) contains 2 and 4.
            return Minimum.CompareTo(value) <= 0 && value.CompareTo(Maximum) <= 0;
        }

        // Does this range contain the given range?
        //
        // |S---------------S|
        //     |T---------T|
        //
        public bool ContainsRange(Range<T> range)
        {
            return IsValid() && range.IsValid() && this.ContainsValue(range.Minimum) && this.ContainsValue(range.Maximum);
        }
    }
}
