/*
 * Declares an empty private struct nested in TaskExtensions, carrying no data.
 */
namespace GARLALIX
{
    public static partial class TaskExtensions
    {
        private struct VoidTypeStruct
        {
        }
    }
}
