/*
 * Declares a two-member enumeration, Match and NoMatch.
 */
namespace DanceWizard.Controls
{
    public enum FilterResult
    {
        /// <summary>
        /// Being zero, Match is the default when unassigned.
        /// </summary>
        Match = 0,
        NoMatch = 1,
    }
}
