/*
 * A list box drag-drop behavior that, once a drop completes, hides the owning category of a
 * dragged product and flags the form as changed. The view model reaches it through an attached
 * property whose change callback copies the value into the list box's behavior instance, so the
 * behavior must already be assigned when the property is set.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.DragDrop.Behaviors;
using System.Windows;
using BRADEVAN;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Controls;

namespace GARLALIX
{
    class AssignedItemDragDropBehavior : ListBoxDragDropBehavior
    {
        public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.RegisterAttached("ViewModel", typeof(CatDataFormViewModel),
        typeof(AssignedItemDragDropBehavior), new PropertyMetadata(new PropertyChangedCallback(ViewModelChanged)));

        public static CatDataFormViewModel GetViewModel(DependencyObject obj)
        {
            return (CatDataFormViewModel)obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject obj, CatDataFormViewModel value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        private CatDataFormViewModel viewModel = null;
        /// <summary>
        /// Does nothing when the target isn't a RadListBox or its behavior is another type.
        /// </summary>
        private static void ViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Kept by the list box's own behavior, so another list box's value doesn't replace it.
            if ((d as RadListBox)?.DragDropBehavior is AssignedItemDragDropBehavior behavior)
                behavior.viewModel = e.NewValue as CatDataFormViewModel;
        }
        public override void DragDropCompleted(Telerik.Windows.DragDrop.Behaviors.DragDropState state)
        {            
            base.DragDropCompleted(state);
            foreach (object item in state.DraggedItems)
            {
                //mark it hidden
                Category ownerCat = (item as AvailableProduct)?.Owner as Category;
                if (ownerCat != null)
                {
                    ownerCat.HiddenProp = true;
                    // Stops at the first dragged product owned by a Category, so only one category
                    // is hidden per drop.
                    break;
                }
            }
            // Set after every completed drop, even when no category was hidden.
            viewModel.FormIsDirty = true;
        }
    }

}
