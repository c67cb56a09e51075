/*
 * Pairs a dragged payload object with its drop position.
 */
namespace GARLALIX
{
    public class DragDropOperation
    {
        public DropPosition DropPosition { get; set; }

        public object Payload { get; set; }
    }
}
