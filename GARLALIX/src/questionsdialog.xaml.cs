/*
 * Dialog that lets the user build an ordered list of checklist items by moving them between a
 * source list of unchosen items and a destination list of chosen ones, using clicks, the space key
 * or Telerik drag and drop. The two constructors seed ElementsArray from either a program or a
 * checklist. On Loaded, the source list becomes every repository item whose ID is not in that
 * array, and the destination list is rebuilt in the array's order. After each move, VerifyRowLimit
 * caps the destination at 40 or 250 rows. Save writes the destination's IDs back into
 * ElementsArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BRADEVAN;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using BRIREREX;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for QuestionsDialog.xaml
    /// </summary>
    public partial class QuestionsDialog : SubElementsDialog    {
        /// <summary>
        /// Set to true only by the IProgram constructor; it picks the label text, the row limit (40
        /// rather than 250) and whether Save also updates DynamicChecklists.
        /// </summary>
        private bool buildingProgramElements;
        /// <summary>
        /// Assigned only by the program constructor; item is assigned only by the checklist
        /// constructor, so the other one stays null and readers must branch on
        /// buildingProgramElements first.
        /// </summary>
        private IProgram prog;
        private Checklist item;
        /// <summary>
        /// Bound to SourceList; items are moved between this and selectedItems, never copied, so
        /// together they hold each loaded item once.
        /// </summary>
        private ObservableCollection<ChecklistItem> availableItems;
        /// <summary>
        /// Bound to DestinationList; its order is exactly what Save stores, so sorting and drag
        /// reordering both change the saved sequence.
        /// </summary>
        private ObservableCollection<ChecklistItem> selectedItems;
        /// <summary>
        /// Backing field; OnDragQuery reads it directly instead of through the property.
        /// </summary>
        private bool maxLimitReached;
        public bool MaxLimitReached
        {
            get { return this.maxLimitReached; }
            // Besides storing the flag, the setter shows or collapses the row-limit label, so the
            // label always matches the last VerifyRowLimit result.
            set
            {
                maxLimitReached = value;
                if (maxLimitReached)
                {
                    this.QuestionBuilder_RowLimitLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.QuestionBuilder_RowLimitLabel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Constructor used for building Program elements
        /// </summary>
        /// <param name="rowItem"></param>
        public QuestionsDialog(IProgram rowItem)
        {
            InitializeComponent();
            // Scaling is applied only above 1; for example, an AppScale of 1.5 enlarges the
            // content through a layout transform and grows a 600 by 400 window to 900 by 600 so
            // the scaled content still fits.
            if (Repository.Instance.GlobalSettings.AppScale > 1)
            {
                var transform = new ScaleTransform(Repository.Instance.GlobalSettings.AppScale, Repository.Instance.GlobalSettings.AppScale, 0.5, 0.5);
                parentGrid.LayoutTransform = transform;
                Height *= Repository.Instance.GlobalSettings.AppScale;
                Width *= Repository.Instance.GlobalSettings.AppScale;
            }

            // Must be set before Loaded fires, because the Loaded handler and VerifyRowLimit
            // branch on it.
            buildingProgramElements = true;
            lblTitle.Text = "Question Program Builder";
            prog = rowItem;
            this.ElementsArray = rowItem.ProgramElements;
            // The lists are built in the Loaded handler rather than here, once the window content
            // exists.
            Loaded += QuestionsDialog_Loaded;
        }
        /// <summary>
        /// Constructor used for editing sections of a checklist
        /// </summary>
        /// <param name="rowItem"></param>
        public QuestionsDialog(Checklist rowItem)
        {
            InitializeComponent();
            if (Repository.Instance.GlobalSettings.AppScale > 1)
            {
                var transform = new ScaleTransform(Repository.Instance.GlobalSettings.AppScale, Repository.Instance.GlobalSettings.AppScale, 0.5, 0.5);
                parentGrid.LayoutTransform = transform;
                Height *= Repository.Instance.GlobalSettings.AppScale;
                Width *= Repository.Instance.GlobalSettings.AppScale;
            }

            lblTitle.Text = "Checklist Builder";
            item = rowItem;
            // buildingProgramElements keeps its default false here, so the 250-row limit applies
            // and Save leaves DynamicChecklists alone.
            this.ElementsArray = rowItem.Items;
            Loaded += QuestionsDialog_Loaded;
        }


        private void QuestionsDialog_Loaded(object sender, RoutedEventArgs e)
        {

            // Window content is loaded, now build the lists
            List<ChecklistItem> tempList = Repository.Instance.ChecklistItems.ToList();
            if (this.ElementsArray != null)
            {
                // Any repository item whose SmallID already appears in ElementsArray is kept out
                // of the source list, so it only shows up on the selected side.
                this.availableItems = new ObservableCollection<ChecklistItem>(tempList.Where(item => !Array.Exists(ElementsArray, id => id == item.SmallID)));
            }
            else
            {
                this.availableItems = new ObservableCollection<ChecklistItem>(tempList);
            }

            SourceList.ItemsSource = this.availableItems;
            this.selectedItems = new ObservableCollection<ChecklistItem>();

            // Add in the current sequence of elements
            if (this.ElementsArray != null)
            {
                // Walks the stored IDs in order so the destination reproduces the saved sequence;
                // an ID with no repository match is skipped, and a repeated ID adds the same item
                // twice.
                foreach (var id in this.ElementsArray)
                {

                    ChecklistItem found = tempList.Find(elem => elem.SmallID == id);
                    if (found != null)
                    {
                        this.selectedItems.Add(found);
                    }
                }
            }

            DestinationList.ItemsSource = this.selectedItems;

            if (buildingProgramElements)
            {
                lblSelectedItems.Text = prog.Name + " Questions";
            }
            else
            {
                lblSelectedItems.Text = item.Name + " Questions";
            }

            // The empty-state label appears only when both lists are empty, which here means no
            // repository item was loaded into either side.
            if (SourceList.Items.Count == 0 && DestinationList.Items.Count == 0)
            {
                lblNoItems.Visibility = Visibility.Visible;
            }

            // Setup Drag and drop
            SourceList.AddHandler(RadDragAndDropManager.DropQueryEvent, new EventHandler<DragDropQueryEventArgs>(this.OnDropQuery));
            // Both lists get the same four handlers, so items can be dragged in either direction
            // and also reordered within one list.
            SourceList.AddHandler(RadDragAndDropManager.DragQueryEvent, new EventHandler<DragDropQueryEventArgs>(this.OnDragQuery));
            SourceList.AddHandler(RadDragAndDropManager.DropInfoEvent, new EventHandler<DragDropEventArgs>(this.OnDropInfo));
            SourceList.AddHandler(RadDragAndDropManager.DragInfoEvent, new EventHandler<DragDropEventArgs>(this.OnDragInfo));

            DestinationList.AddHandler(RadDragAndDropManager.DropQueryEvent, new EventHandler<DragDropQueryEventArgs>(this.OnDropQuery));
            DestinationList.AddHandler(RadDragAndDropManager.DragQueryEvent, new EventHandler<DragDropQueryEventArgs>(this.OnDragQuery));
            DestinationList.AddHandler(RadDragAndDropManager.DropInfoEvent, new EventHandler<DragDropEventArgs>(this.OnDropInfo));
            DestinationList.AddHandler(RadDragAndDropManager.DragInfoEvent, new EventHandler<DragDropEventArgs>(this.OnDragInfo));

            // Runs once after loading, so a saved selection that is already at the limit blocks
            // additions from the start.
            this.VerifyRowLimit();
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Order comes from the destination collection as it stands now, after any sort, drag
            // or key moves.
            short[] items = this.selectedItems.Select(item => item.SmallID).ToArray();
            this.ElementsArray = items;
            if (buildingProgramElements)
            {
                // Removing every entry for this program before adding the new one leaves a single
                // entry for it after the save.
                Repository.Instance.DynamicChecklists.RemoveAll(grp => grp.ProgramID == prog.SmallID);
                Repository.Instance.DynamicChecklists.Add(new DynamicChecklist(prog.SmallID, items));
            }
            // Setting DialogResult closes the dialog; on cancel ElementsArray is never reassigned,
            // because all edits live only in the two local collections.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        public void VerifyRowLimit()
        {
            // The limit uses >=, so it trips exactly at the cap; for example, with 39 program
            // rows, adding one more gives 40, the flag turns on and further additions from the
            // source side are refused.
            short rowLimit = this.buildingProgramElements ? (short)40 : (short)250;
            if (DestinationList.Items.Count >= rowLimit)
            {
                this.MaxLimitReached = true;
            }
            else
            {
                this.MaxLimitReached = false;
            }
        }
        /// <summary>
        /// Space moves the selected item to the other list and then keeps the selection at the same
        /// position, clamped to the new last index; for example, index 4 in a list that drops to 4
        /// items becomes index 3.
        /// </summary>
        private void ListBoxItem_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ListBox sourceListBox = (sender as System.Windows.Controls.ListBoxItem).ParentOfType<System.Windows.Controls.ListBox>();
                if (sourceListBox == null) return;
                int selectedIndex = sourceListBox.SelectedIndex;

                ChecklistItem row = sourceListBox.SelectedItem as ChecklistItem;
                if (row == null)
                {
                    return;
                }
                if (sourceListBox.Name == "SourceList")
                {
                    // Only additions to the destination are blocked at the limit; moving items
                    // back is always allowed.
                    if (this.MaxLimitReached) return;
                    selectedItems.Add(row);
                    availableItems.Remove(row);
                    this.VerifyRowLimit();
                    // Returning when the list is empty avoids selecting index -1 and focusing a
                    // missing container.
                    if (availableItems.Count == 0) return;
                    // After the selection is restored, its container is focused so repeated Space
                    // presses keep moving items without another click.
                    sourceListBox.SelectedIndex = selectedIndex >= availableItems.Count ? availableItems.Count - 1 : selectedIndex;
                    ((ListBoxItem)sourceListBox.ItemContainerGenerator.ContainerFromItem(sourceListBox.SelectedItem)).Focus();
                }
                else if (sourceListBox.Name == "DestinationList")
                {
                    availableItems.Add(row);
                    selectedItems.Remove(row);
                    this.VerifyRowLimit();
                    if (selectedItems.Count == 0) return;
                    sourceListBox.SelectedIndex = selectedIndex >= selectedItems.Count ? selectedItems.Count - 1 : selectedIndex;
                    ((ListBoxItem)sourceListBox.ItemContainerGenerator.ContainerFromItem(sourceListBox.SelectedItem)).Focus();
                }
                return;
            }
        }
        private void SourceList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click on the source list moves its selected item across unless the limit has been
            // reached; marking the event handled stops further mouse-up processing.
            if (this.MaxLimitReached) return;
            ChecklistItem item = this.SourceList.SelectedValue as ChecklistItem;
            if (item != null)
            {
                selectedItems.Add(item);
                availableItems.Remove(item);
                this.VerifyRowLimit();
            }
            e.Handled = true;
        }

        private void DestinationList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking in the destination sends the selected item back to the end of the source
            // list, not to its original position.
            ChecklistItem item = this.DestinationList.SelectedValue as ChecklistItem;
            if (item != null)
            {
                availableItems.Add(item);
                selectedItems.Remove(item);
                this.VerifyRowLimit();
            }
            e.Handled = true;
        }

        private void btnSortAsc_Click(object sender, RoutedEventArgs e)
        {
            // A new sorted collection replaces selectedItems and is rebound to the list, so later
            // moves and Save use the sorted instance the list now shows.
            this.DestinationList.ItemsSource = this.selectedItems = new ObservableCollection<ChecklistItem>(selectedItems.OrderBy(elem => elem.Name).ToList());
        }

        private void btnSortDesc_Click(object sender, RoutedEventArgs e)
        {
            // Same approach as the ascending sort, ordering by Name descending.
            this.DestinationList.ItemsSource = this.selectedItems = new ObservableCollection<ChecklistItem>(selectedItems.OrderByDescending(elem => elem.Name).ToList());
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.Show("Do you wish to clear all items from this list?", "Remove All", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Instead of moving items back one by one, the source list is rebuilt from the
                // full repository, which restores repository order.
                SourceList.ItemsSource = availableItems = new ObservableCollection<ChecklistItem>(Repository.Instance.ChecklistItems.ToList());
                selectedItems.Clear();
                this.VerifyRowLimit();
            }
        }

        #region Drag and Drop

        private void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            // Refuses drags that start in the source list once the limit is reached; drags out of
            // the destination stay allowed, so items can still be removed or reordered.
            if (this.maxLimitReached && sender == SourceList)
            {
                e.QueryResult = false;
                e.Handled = true;
                return;
            }

            ContentControl displayControl = e.Options.Source as ContentControl;
            // Only a ContentControl source gets a drag cue drawn with its own template and a
            // DragDropOperation payload wrapping its data item; the drop handlers depend on that
            // payload.
            if (e.Options.Status == DragStatus.DragQuery && displayControl != null)
            {
                FrameworkElement uiSource = e.Options.Source;
                DragVisualCue cue = RadDragAndDropManager.GenerateVisualCue(uiSource);
                cue.HorizontalAlignment = HorizontalAlignment.Left;
                cue.Content = uiSource.DataContext;
                cue.ContentTemplate = displayControl.ContentTemplate;
                e.Options.DragCue = cue;

                e.Options.Payload = new DragDropOperation() { Payload = uiSource.DataContext };
            }

            // The query is still answered true when no payload was set; the drop handlers then
            // ignore the drag because the payload cast fails.
            e.QueryResult = true;
            e.Handled = true;
        }
        private void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            FrameworkElement uiDest = e.Options.Destination;
            DragDropOperation operation = e.Options.Payload as DragDropOperation;
            // When the pointer is over an item, its top edge is found in window coordinates; a
            // pointer in the upper half means drop Before. For example, with the item top at 100
            // and a height of 20, a pointer at 108 gives 8 < 10, so Before, while 115 gives After.
            if (e.Options.Status == DragStatus.DropDestinationQuery && uiDest is ListBoxItem && operation != null)
            {
                ListBox destinationListBox = (uiDest as ListBoxItem).ParentOfType<ListBox>();
                // Hovering over the dragged item itself returns without setting a query result.
                if (e.Options.Source == e.Options.Destination) return;

                System.Windows.Media.GeneralTransform transform = uiDest.TransformToVisual(Window.GetWindow(this));
                Point elementPosition = transform.Transform(new Point());
                Point point = e.Options.CurrentDragPoint;
                bool isAbove = (point.Y - elementPosition.Y) < (uiDest.ActualHeight / 2);

                operation.DropPosition = (isAbove) ? DropPosition.Before : DropPosition.After;

                e.QueryResult = true;
                e.Handled = true;
            }
            // When the pointer is over the list's empty area rather than an item, the drop means
            // append to the end.
            if (e.Options.Status == DragStatus.DropDestinationQuery && uiDest is System.Windows.Controls.ListBox && operation != null)
            {
                ListBox destinationListBox = uiDest as System.Windows.Controls.ListBox;

                System.Collections.Generic.IEnumerable<object> list = destinationListBox.ItemsSource.Cast<object>();
                if (destinationListBox.ItemsSource != null)
                {
                    // An append is accepted when the list is empty or its last item is not the
                    // dragged one, which refuses appending an item that is already last.
                    if (!list.Any() || list.Last() != operation.Payload)
                    {
                        e.QueryResult = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.QueryResult = false;
                e.Handled = true;
            }
        }

        private void OnDropInfo(object sender, DragDropEventArgs e)
        {
            FrameworkElement uiDest = e.Options.Destination;

            // While a drop is possible over an item, the list's DropCueElement is shifted to that
            // item's top or bottom edge, matching the DropPosition chosen in OnDropQuery.
            if (e.Options.Status == DragStatus.DropPossible && uiDest is ListBoxItem)
            {

                ListBox listBox = (uiDest as ListBoxItem).ParentOfType<ListBox>();

                VisualStateManager.GoToState(listBox, "DropPossible", false);

                // Get the Indicator Element.
                FrameworkElement indicatorScrollbar = (VisualTreeHelper.GetChild(listBox, 0) as
                  FrameworkElement).FindName("DropCueElement") as FrameworkElement;

                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                UIElement parentContainer = VisualTreeHelper.GetParent(uiDest) as UIElement;
                Point uiPosition = uiDest.TransformToVisual(parentContainer).Transform(new Point());


                // Position is relative to the item's visual parent, so the indicator lines up with
                // item boundaries inside the panel.
                double location = (operation.DropPosition == DropPosition.Before) ? uiPosition.Y : uiPosition.Y + uiDest.ActualHeight;

                // Change its Offset based on the index.
                indicatorScrollbar.RenderTransform = new System.Windows.Media.TranslateTransform() { Y = location };
                e.Handled = true;
            }
            // In case we're hovering over the whole listBox instead of an item.
            if (e.Options.Status == DragStatus.DropPossible && uiDest is System.Windows.Controls.ListBox)
            {
                ListBox listBox = uiDest as System.Windows.Controls.ListBox;

                // Set the Indicator for the whole thing.
                VisualStateManager.GoToState(listBox, "DropPossible", false);

                FrameworkElement indicatorScrollbar = (VisualTreeHelper.GetChild(listBox, 0) as
                  FrameworkElement).FindName("DropCueElement") as FrameworkElement;

                DragDropOperation operation = e.Options.Payload as DragDropOperation;

                // Get the items presenter:
                ItemsPresenter presenter = listBox.Template.FindName("ItemsPresenterElement", listBox) as ItemsPresenter;
                // Over empty list space, the indicator moves to the panel's full height, just
                // below the last item.
                if (presenter != null)
                {
                    Panel panel = VisualTreeHelper.GetChild(presenter, 0) as Panel;
                    if (panel != null)
                    {
                        double location = panel.ActualHeight;
                        indicatorScrollbar.RenderTransform = new System.Windows.Media.TranslateTransform() { Y = location };
                    }
                }
            }
            // On any ending state the list returns to its DropImpossible visual state, which hides
            // the cue; when the destination is an item, its parent list is used.
            if (e.Options.Status == DragStatus.DropImpossible || e.Options.Status == DragStatus.DropCancel || e.Options.Status == DragStatus.DropComplete)
            {
                ListBox listBox = uiDest as ListBox;
                if (listBox == null)
                {
                    listBox = e.Options.Destination.ParentOfType<ListBox>();
                }

                // Set the Indicator for the whole thing.
                VisualStateManager.GoToState(listBox, "DropImpossible", false);
            }

            // Inserts the payload next to the target item; for example, a target at index 2 gives
            // index 2 for Before and 3 for After.
            if (e.Options.Status == DragStatus.DropComplete && uiDest is ListBoxItem)
            {
                ListBox destinationListBox = e.Options.Destination.ParentOfType<ListBox>();
                var itemsCollection = destinationListBox.ItemsSource as System.Collections.IList;
                int index = itemsCollection.IndexOf(e.Options.Destination.DataContext);
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                int insertIndex = (operation.DropPosition == DropPosition.Before) ? index : index + 1;
                itemsCollection.Insert(insertIndex, operation.Payload);


                // The new selection is queued on the dispatcher rather than set immediately, so it
                // runs after the current drop handling finishes.
                destinationListBox.Dispatcher.BeginInvoke((Action)(() =>
                {
                    destinationListBox.SelectedIndex = insertIndex;
                }));
            }
            if (e.Options.Status == DragStatus.DropComplete && uiDest is System.Windows.Controls.ListBox)
            {
                System.Windows.Controls.ListBox destinationListBox = uiDest as System.Windows.Controls.ListBox;
                System.Collections.IList itemsCollection = destinationListBox.ItemsSource as System.Collections.IList;
                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                // A drop on the list itself appends, and the queued selection then points at the
                // new last item.
                itemsCollection.Add(operation.Payload);

                destinationListBox.Dispatcher.BeginInvoke((Action)(() =>
                {
                    destinationListBox.SelectedIndex = itemsCollection.Count - 1;
                }));
            }
            // Runs for every drop status, so the limit flag follows each insertion.
            this.VerifyRowLimit();
        }

        private void OnDragInfo(object sender, DragDropEventArgs e)
        {
            // When a drag finishes, the item is removed from its origin list; together with the
            // insertion in OnDropInfo, this completes the move.
            if (e.Options.Status == DragStatus.DragComplete)
            {
                ItemsControl sourceListBox = e.Options.Source.ParentOfType<ItemsControl>();
                var sourceCollection = sourceListBox.ItemsSource as System.Collections.IList;

                DragDropOperation operation = e.Options.Payload as DragDropOperation;
                // IndexFromContainer returns a negative value when the source element is not one
                // of this list's containers; in that case the first item equal to the payload is
                // removed instead.
                int sourceIndex = sourceListBox.ItemContainerGenerator.IndexFromContainer(e.Options.Source);
                if (sourceIndex >= 0)
                {
                    sourceCollection.RemoveAt(sourceIndex);
                }
                else
                {
                    sourceCollection.Remove(operation.Payload);
                }
            }
            // Rechecked after removal, since taking an item out of the destination can drop the
            // count below the limit.
            this.VerifyRowLimit();
        }
        #endregion
    }
}
