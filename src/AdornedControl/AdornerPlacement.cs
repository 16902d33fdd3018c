/*
 * Declares a two-member enumeration, Inside and Outside.
 */
namespace AdornedControl
{
    public enum AdornerPlacement
    {
        /// <summary>
        /// Being zero, this is the enum's default value.
        /// </summary>
        Inside = 0,
        Outside = 1,
    }
}
