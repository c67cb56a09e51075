/*
 * Saves the new category order after a drag-and-drop in a list box. Once the base behavior
 * finishes the move, each item of the destination source is wrapped as a DBReadyCategory in its
 * current position, and the whole list is saved in one call.
 */
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop.Behaviors;
using BRADEVAN;

namespace GARLALIX
{
    class CatListBoxDragDropBehavior : ListBoxDragDropBehavior
    {
        public override void DragDropCompleted(Telerik.Windows.DragDrop.Behaviors.DragDropState state)
        {
            base.DragDropCompleted(state);
            List<DBReadyCategory> updatedCatsList = new List<DBReadyCategory>();
            for (int i = 0; i < state.DestinationItemsSource.Count; i++)
            {
                Category newCat = state.DestinationItemsSource[i] as Category;
                updatedCatsList.Add(new DBReadyCategory(newCat));
            }
            Repository.Instance.TTDatabase.SaveCategories(updatedCatsList);
        }
    }
}
