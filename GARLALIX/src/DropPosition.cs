/*
 * Tells whether a dropped entry goes before or after its target.
 */
namespace GARLALIX
{
    public enum DropPosition
    {
        Before,
        After
    }
}
