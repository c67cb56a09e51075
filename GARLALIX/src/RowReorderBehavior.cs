/*
 * Adds drag-to-reorder to a RadGridView. Pressing on a row remembers its item, and moving past the
 * system drag distance starts a drag that listeners may cancel. Dropping on another row moves the
 * item within the grid's list, selects it and reports the move. The data travels under a format
 * private to this behavior.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace GARLALIX
{
    /// <summary>
    /// Raised before a drag starts; a handler sets Cancel to keep the row from being dragged.
    /// </summary>
    public class BeginningDragEventArgs : EventArgs
    {
        public BeginningDragEventArgs(RadGridView sourceGrid)
        {
            SourceGrid = sourceGrid;
        }

        public RadGridView SourceGrid { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Both indexes are read before the move; NewIndex is where the target row was and where the
    /// item ends up.
    /// </summary>
    public class ReorderedEventArgs : EventArgs
    {
        public ReorderedEventArgs(RadGridView sourceGrid, object item, int oldIndex, int newIndex)
        {
            SourceGrid = sourceGrid;
            Item = item;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public RadGridView SourceGrid { get; private set; }

        public object Item { get; private set; }

        public int OldIndex { get; private set; }

        public int NewIndex { get; private set; }
    }

    /// <summary>
    /// Lets the user drag a grid row onto another row to move it there in the grid's items source.
    /// </summary>
    public class RowReorderBehavior : Behavior<RadGridView>
    {
        private const string DataFormat = "GARLALIX.RowReorderBehavior";
        private object dragItem;
        private Point startPoint;

        public event EventHandler<BeginningDragEventArgs> BeginningDrag;

        public event EventHandler<ReorderedEventArgs> Reordered;

        protected override void OnAttached()
        {
            AssociatedObject.AllowDrop = true;
            AssociatedObject.PreviewMouseLeftButtonDown += Grid_PreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseMove += Grid_PreviewMouseMove;
            AssociatedObject.Drop += Grid_Drop;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseLeftButtonDown -= Grid_PreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseMove -= Grid_PreviewMouseMove;
            AssociatedObject.Drop -= Grid_Drop;
        }

        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridViewRow row = (e.OriginalSource as DependencyObject)?.ParentOfType<GridViewRow>();
            // A press outside any row leaves nothing to drag.
            dragItem = row?.Item;
            startPoint = e.GetPosition(AssociatedObject);
        }

        private void Grid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(AssociatedObject) - startPoint;
            // The drag starts only once the pointer has left the system's minimum drag box in
            // either direction.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            object item = dragItem;
            // Cleared first so one press starts at most one drag.
            dragItem = null;
            BeginningDragEventArgs args = new BeginningDragEventArgs(AssociatedObject);
            BeginningDrag?.Invoke(this, args);
            if (!args.Cancel)
                DragDrop.DoDragDrop(AssociatedObject, new DataObject(DataFormat, item), DragDropEffects.Move);
        }

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            object item = e.Data.GetData(DataFormat);
            IList list = AssociatedObject.ItemsSource as IList;
            GridViewRow row = (e.OriginalSource as DependencyObject)?.ParentOfType<GridViewRow>();
            // Dropping on the row itself, outside any row, or on a grid whose items source is not
            // an IList does nothing.
            if (item == null || list == null || row == null || row.Item == item)
                return;

            int oldIndex = list.IndexOf(item);
            int newIndex = list.IndexOf(row.Item);
            // An item dragged from another grid is not in this list and is ignored.
            if (oldIndex < 0 || newIndex < 0)
                return;
            // Example: in A,B,C,D, dragging A onto C gives B,C,A,D, and dragging D onto B gives
            // A,D,B,C. A move down lands after the target; a move up lands before it.
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
            AssociatedObject.SelectedItem = item;
            e.Handled = true;
            Reordered?.Invoke(this, new ReorderedEventArgs(AssociatedObject, item, oldIndex, newIndex));
        }
    }
}
