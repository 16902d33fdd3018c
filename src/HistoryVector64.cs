namespace DanceWizard
{
    // A set of 64 flags, e.g. one per week in which a dance was danced.
    public struct HistoryVector64
    {
        private readonly ulong Bits;

        public HistoryVector64(ulong bits)
        {
            Bits = bits;
        }

        //==  IsSet  ================================================================
        /// <summary> Whether flag index (0-63) is set </summary>
        //===========================================================================
        public bool IsSet(int index)
        {
            if (index < 0 || index > 63)
            {
                return false;
            }
            return (Bits & (1UL << index)) != 0;
        } //====================================================== IsSet ===
    }
}
