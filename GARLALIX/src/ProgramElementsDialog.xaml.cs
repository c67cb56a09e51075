/*
 * Lets the user choose which program elements belong to one program by moving them between an
 * available list and a selected list, then returns the choice as an array of SmallID values. The
 * constructor stores the program's current IDs in ElementsArray, and the Loaded handler splits the
 * repository's elements into two ObservableCollections bound to SourceList and DestinationList and
 * wires the drag-and-drop handlers. Clicks, the space key, drag and drop, sort and clear all edit
 * those two collections. After each move, the 40-row cap is re-checked through VerifyRowLimit,
 * which shows a label and blocks further moves out of the source list. Save writes the selected
 * order back to ElementsArray, and cancel rebuilds it from the repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;
using BRADEVAN;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for ProgramElementsDialog.xaml
    /// </summary>
    public partial class ProgramElementsDialog : SubElementsDialog
    {
        /// <summary>
        /// The program being edited. Its Name feeds the heading above the destination list.
        /// </summary>
        private IProgram item;
        /// <summary>
        /// Backs SourceList and backs it alone. Clear replaces this collection, so
        /// SourceList.ItemsSource must be rebound whenever it is reassigned.
        /// </summary>
        private ObservableCollection<IProgramElement> availableElements;
        /// <summary>
        /// Backs DestinationList, and its order becomes the saved order. Sorting replaces the
        /// collection, so DestinationList.ItemsSource is rebound in the same statement.
        /// </summary>
        private ObservableCollection<IProgramElement> selectedElements;
        /// <summary>
        /// Backing field for MaxLimitReached. OnDragQuery reads it directly, so only the property
        /// setter keeps the row-limit label in step with it.
        /// </summary>
        private bool maxLimitReached = false;

        /// <summary>
        /// The setter is the only place the row-limit label's visibility changes: Visible when
        /// true, Collapsed when false.
        /// </summary>
        public bool MaxLimitReached
        {
            get { return maxLimitReached; }
            set
            {
                maxLimitReached = value;
                if (maxLimitReached)
                {
                   ProgramElements_RowLimitLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    ProgramElements_RowLimitLabel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Builds the window for one program. Lists are not filled here; the Loaded handler does
        /// that from ElementsArray.
        /// </summary>
        public ProgramElementsDialog(IProgram rowItem)
        {
            InitializeComponent();
            // Scaling applies only above 1. The transform scales the grid about its centre, and
            // the window size is multiplied by the same factor so the content still fits. For
            // example, AppScale 1.5 turns a 400 by 300 window into 600 by 450.
            if (BRADEVAN.Repository.Instance.GlobalSettings.AppScale > 1)
            {
                ScaleTransform scxForm = new ScaleTransform(BRADEVAN.Repository.Instance.GlobalSettings.AppScale, BRADEVAN.Repository.Instance.GlobalSettings.AppScale, .5, .5);
                parentGrid.LayoutTransform = scxForm;
                this.Height *= BRADEVAN.Repository.Instance.GlobalSettings.AppScale;
                this.Width *= BRADEVAN.Repository.Instance.GlobalSettings.AppScale;
            }
            // ElementsArray comes from the base dialog and holds the program's element IDs. It
            // must be set before Loaded runs, because the list building reads it.
            ElementsArray = rowItem.ProgramElements;
            item = rowItem;
            Loaded +=new RoutedEventHandler(ProgramElementsDialog_Loaded);
        }

        /// <summary>
        /// Fills both lists from the repository and ElementsArray, sets the heading and the
        /// empty-state label, attaches the drag-and-drop handlers, then runs the first row-limit
        /// check.
        /// </summary>
        private void ProgramElementsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            SetGroupLabelVisibility();

            var programElements = BRADEVAN.Repository.Instance.ProgramElements;

            if (ElementsArray != null)
            {
                // Available means every repository element whose SmallID is absent from
                // ElementsArray. For example, with IDs {3, 7} and a repository holding IDs 1 to 5,
                // the source list gets 1, 2, 4 and 5.
                availableElements = new ObservableCollection<IProgramElement>(programElements.Where(item => !Array.Exists(ElementsArray, id => id == item.SmallID)));
            }
            else
            {
                availableElements = new ObservableCollection<IProgramElement>(programElements);
            }
            SourceList.ItemsSource = availableElements;

            // The selected list is built by walking ElementsArray rather than the repository, so
            // it keeps the program's stored order. An ID with no repository match is skipped, and
            // a repeated ID adds its element once per occurrence.
            selectedElements = new ObservableCollection<IProgramElement>();
            if (ElementsArray != null)
            {
                foreach (var id in ElementsArray)
                {
                    var item = programElements.Find(elem => elem.SmallID == id);
                    if (item != null)
                        selectedElements.Add(item);
                }
            }
            DestinationList.ItemsSource = selectedElements;

            lblselectedElements.Text = "Contents of\n" + this.item.Name;

            // Shown only when both lists are empty, which means the repository yielded nothing and
            // no stored ID matched.
            if ((SourceList.Items.Count == 0) && (DestinationList.Items.Count == 0))
            {
                lblNoProgramElements.Visibility = Visibility.Visible;
            }

            // Both lists get the same four handlers, so items can be dragged in either direction
            // or reordered within one list. The handlers tell the lists apart by sender or by the
            // drop target.
            SourceList.AddHandler(RadDragAndDropManager.DropQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDropQuery));
            SourceList.AddHandler(RadDragAndDropManager.DragQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDragQuery));
            SourceList.AddHandler(RadDragAndDropManager.DropInfoEvent, new EventHandler<DragDropEventArgs>(OnDropInfo));
            SourceList.AddHandler(RadDragAndDropManager.DragInfoEvent, new EventHandler<DragDropEventArgs>(OnDragInfo));

            DestinationList.AddHandler(RadDragAndDropManager.DropQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDropQuery));
            DestinationList.AddHandler(RadDragAndDropManager.DragQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDragQuery));
            DestinationList.AddHandler(RadDragAndDropManager.DropInfoEvent, new EventHandler<DragDropEventArgs>(OnDropInfo));
            DestinationList.AddHandler(RadDragAndDropManager.DragInfoEvent, new EventHandler<DragDropEventArgs>(OnDragInfo));

            // Run once at load so the label appears and adding is blocked when the program already
            // holds 40 or more elements.
            VerifyRowLimit();
        }

        /// <summary>
        /// Packs five feature flags into a number: checklists 1, tilt 2, cooling 4, cooking 8 and
        /// holding 16. It then blanks the text runs of disabled groups and rewrites some enabled
        /// ones.
        /// </summary>
        private void SetGroupLabelVisibility()
        {
            int operationMask = Convert.ToInt32(BRADEVAN.Repository.Instance.GlobalSettings.EnableChecklists);
            operationMask += (Convert.ToInt32(BRADEVAN.Repository.Instance.GlobalSettings.EnableTiltGroups) * 2);
            operationMask += (Convert.ToInt32(BRADEVAN.Repository.Instance.GlobalSettings.EnableCoolingGroups) * 4);
            operationMask += (Convert.ToInt32(BRADEVAN.Repository.Instance.GlobalSettings.EnableCookingGroups) * 8);
            operationMask += (Convert.ToInt32(BRADEVAN.Repository.Instance.GlobalSettings.EnableHoldingGroups) * 16);
            // For example, with only holding and cooking enabled the mask is 16 + 8 = 24, which
            // blanks the cooling, tilt and checklist runs and leaves the holding and cooking runs
            // as they are.
            switch (operationMask)
            {
                // All five flags set. The holding, cooking and cooling runs get the short forms
                // "Hold", "/Cook" and "/Cool".
                case 31:
                    runHolding.Text = "Hold";
                    runCooking.Text = "/Cook";
                    runCooling.Text = "/Cool";
                    break;
                case 30:
                    runChklsts.Text = "";
                    break;
                case 29:
                    runTilt.Text = "";
                    runHolding.Text = "Hold";
                    runCooking.Text = "/Cook";
                    runCooling.Text = "/Cool";
                    break;
                case 28:
                    runTilt.Text = runChklsts.Text = "";
                    break;
                case 27:
                    runCooling.Text = "";
                    break;
                case 26:
                    runCooling.Text = runChklsts.Text = "";
                    break;
                case 25:
                    runCooling.Text = runTilt.Text =  "";
                    break;
                case 24:
                    runCooling.Text = runTilt.Text = runChklsts.Text = "";
                    break;
                case 23:
                    runCooking.Text = "";
                    break;
                case 22:
                    runCooking.Text = runChklsts.Text = "";
                    break;
                case 21:
                    runCooking.Text = runTilt.Text = "";
                    break;
                case 20:
                    runCooking.Text = runTilt.Text = runChklsts.Text = "";
                    break;
                case 19:
                    runCooking.Text = runCooling.Text = "";
                    break;
                case 18:
                    runCooking.Text = runCooling.Text = runChklsts.Text = "";
                    break;
                case 17:
                    runCooking.Text = runCooling.Text = runTilt.Text = "";
                    break;
                case 16:
                    runCooking.Text = runCooling.Text = runTilt.Text = runChklsts.Text = "";
                    break;
                // From 15 down, holding is off. The cooking run, where it stays, becomes "Cooking"
                // with no leading slash because it opens the line.
                case 15:
                    runHolding.Text = "";
                    runCooking.Text = "Cooking";
                    break;
                case 14:
                    runHolding.Text = runChklsts.Text = "";
                    runCooking.Text = "Cooking";
                    break;
                case 13:
                    runHolding.Text = runTilt.Text = "";
                    runCooking.Text = "Cooking";
                    break;
                case 12:
                    runHolding.Text = runTilt.Text = runChklsts.Text = "";
                    runCooking.Text = "Cooking";
                    break;
                case 11:
                    runHolding.Text = runCooling.Text = "";
                    runCooking.Text = "Cooking";
                    break;
                case 10:
                    runHolding.Text = runCooling.Text = runChklsts.Text = "";
                    runCooking.Text = "Cooking";
                    break;
                case 9:
                    runHolding.Text = runCooling.Text = runTilt.Text = "";
                    runCooking.Text = "Cooking";
                    break;
                case 8:
                    runHolding.Text = runCooling.Text = runTilt.Text = runChklsts.Text = "";
                    runCooking.Text = "Cooking";
                    break;
                // From 7 down, holding and cooking are off, so cooling, where it stays, is written
                // in full.
                case 7:
                    runHolding.Text = runCooking.Text = "";
                    runCooling.Text = "Cooling";
                    break;
                case 6:
                    runHolding.Text = runCooking.Text = runChklsts.Text = "";
                    runCooling.Text = "Cooling";
                    break;
                case 5:
                    runHolding.Text = runCooking.Text = runTilt.Text = "";
                    runCooling.Text = "Cooling";
                    break;
                case 4:
                    runHolding.Text = runCooking.Text = runTilt.Text = runChklsts.Text = "";
                    runCooling.Text = "Cooling";
                    break;
                case 3:
                    runHolding.Text = runCooking.Text = runCooling.Text = "";
                    runTilt.Text = "TILT";
                    break;
                case 2:
                    runHolding.Text = runCooking.Text = runCooling.Text = runChklsts.Text = "";
                    runTilt.Text = "TILT";
                    break;
                case 1:
                    runHolding.Text = runCooking.Text = runCooling.Text = runTilt.Text = "";
                    runChklsts.Text = "Checklists";
                    break;
                // Reached by 0, with no group enabled, and by any value the cases above do not
                // list. All five runs are blanked.
                default:
                    runHolding.Text = runCooking.Text = runCooling.Text = runTilt.Text = runChklsts.Text = "";
                    break;
            }
        }

        /// <summary>
        /// Saves the SmallIDs in the current DestinationList order, including any sort or drag
        /// reordering, then sets DialogResult true to close the dialog.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = selectedElements.Select(item => item.SmallID).ToArray();
            ElementsArray = selectedItems;
            DialogResult = true;
        }

        /// <summary>
        /// Rebuilds ElementsArray from the repository, keeping only IDs found there and putting
        /// them in repository order, then sets DialogResult false. The edits made in the lists are
        /// not written back.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (ElementsArray != null)
            {
                var selectedElements = new List<IProgramElement>(BRADEVAN.Repository.Instance.ProgramElements.Where(it => Array.Exists(ElementsArray, id => id == it.SmallID)));
                ElementsArray = selectedElements.Select(it => it.SmallID).ToArray();
            }
            DialogResult = false;
        }

        /// <summary>
        /// Counts DestinationList.Items against 40. For example, 39 gives false and 40 gives true.
        /// The cap only stops additions, so a program loaded with more than 40 keeps them all.
        /// </summary>
        public void VerifyRowLimit()
        {
            if (DestinationList.Items.Count >= 40)
            {
                MaxLimitReached = true;
            }
            else
            {
                MaxLimitReached = false;
            }
        }

        /// <summary>
        /// Space moves the selected item of whichever list holds the focused row into the other
        /// list. It then reselects the same index, clamped to the new last item, and focuses that
        /// row. For example, moving index 4 out of 5 items leaves 4, so index 3 is selected.
        /// </summary>
        private void ListBoxItem_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ListBoxItem lbi = sender as ListBoxItem;
                // The key event arrives from an item container, so the owning ListBox is found by
                // walking up from it.
                ListBox lb = lbi.ParentOfType<ListBox>();
                if (lb == null)
                    return;

                var idx = lb.SelectedIndex;
                var item = lb.SelectedItem as BRADEVAN.IProgramElement;
                if (item == null)
                    return;
                // The list is identified by its markup Name, so renaming either ListBox breaks
                // this branch.
                if (lb.Name == "SourceList")
                {
                    // At the cap, nothing moves into the selection. Moving back out in the other
                    // branch is never blocked.
                    if (MaxLimitReached)
                    {
                        return;
                    }
                    selectedElements.Add(item);
                    availableElements.Remove(item);
                    VerifyRowLimit();
                    // Returning when the list is empty matters because the lines below need a
                    // selected item and its container to focus.
                    if (availableElements.Count == 0)
                        return;
                    lb.SelectedIndex = (idx >= availableElements.Count) ? availableElements.Count - 1 : idx;
                    ((ListBoxItem)lb.ItemContainerGenerator.ContainerFromItem(lb.SelectedItem)).Focus();
                }
                else if (lb.Name == "DestinationList")
                {
                    // The item returns to the end of the available list, not to its former
                    // repository position.
                    availableElements.Add(item);
                    selectedElements.Remove(item);
                    VerifyRowLimit();
                    if (selectedElements.Count == 0)
                        return;
                    lb.SelectedIndex = (idx >= selectedElements.Count) ? selectedElements.Count - 1 : idx;
                    ((ListBoxItem)lb.ItemContainerGenerator.ContainerFromItem(lb.SelectedItem)).Focus();
                }
            }
        }

        /// <summary>
        /// A click on the source list moves its selected item into the selection unless the cap is
        /// reached. Marking the event handled stops it from travelling further.
        /// </summary>
        private void SourceList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MaxLimitReached)
            {
                return;
            }
            if (SourceList.SelectedValue is BRADEVAN.IProgramElement item)
            {
                selectedElements.Add(item);
                availableElements.Remove(item);
                VerifyRowLimit();
            }
            e.Handled = true;
        }

        /// <summary>
        /// A click on the destination list moves its selected item back to the end of the available
        /// list. No cap check is needed here.
        /// </summary>
        private void DestinationList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DestinationList.SelectedValue is BRADEVAN.IProgramElement item)
            {
                availableElements.Add(item);
                selectedElements.Remove(item);
                VerifyRowLimit();
            }
            e.Handled = true;
        }

        /// <summary>
        /// The sort builds a new collection, so ItemsSource is rebound in the same statement.
        /// Otherwise the list would keep showing the old collection while edits go to the new one.
        /// </summary>
        private void btnSortAsc_Click(object sender, RoutedEventArgs e)
        {
            DestinationList.ItemsSource = selectedElements = new ObservableCollection<IProgramElement>(selectedElements.OrderBy(elem => elem.Name).ToList());
        }

        private void btnSortDesc_Click(object sender, RoutedEventArgs e)
        {
            DestinationList.ItemsSource = selectedElements = new ObservableCollection<IProgramElement>(selectedElements.OrderByDescending(elem => elem.Name).ToList());
        }

        /// <summary>
        /// After a Yes answer, the available list is rebuilt from the whole repository, in
        /// repository order, and the selection is emptied.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.Show("Do you wish to clear all items from this list?", "Remove All", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                SourceList.ItemsSource = availableElements = new ObservableCollection<IProgramElement>(BRADEVAN.Repository.Instance.ProgramElements);
                selectedElements.Clear();
                VerifyRowLimit();
            }
        }

        /// <summary>
        /// Starts a drag. Drags out of SourceList are refused once the cap is reached. Otherwise it
        /// builds a drag cue from the dragged container's template and wraps its DataContext in a
        /// DragDropOperation payload, which the drop handlers read.
        /// </summary>
        private void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            if (maxLimitReached)
            {
                if (sender == SourceList)
                {
                    e.QueryResult = false;
                    e.Handled = true;
                    return;
                }
            }

            // Only a ContentControl supplies the ContentTemplate the cue copies. For any other
            // source the drag is still allowed, but with no custom cue or payload.
            var source = e.Options.Source as ContentControl;
            if (e.Options.Status == DragStatus.DragQuery && source != null)
            {
                FrameworkElement sourceElement = e.Options.Source;

                DragVisualCue cue = RadDragAndDropManager.GenerateVisualCue(sourceElement);
                cue.HorizontalAlignment = HorizontalAlignment.Left;
                cue.Content = sourceElement.DataContext;
                cue.ContentTemplate = source.ContentTemplate;
                e.Options.DragCue = cue;
                e.Options.Payload = new DragDropOperation() { Payload = sourceElement.DataContext };
            }

            e.QueryResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// Decides whether a drop is accepted. Over a row it records whether the drop goes before
        /// or after that row. Over the list's empty area it accepts unless the payload is already
        /// that list's last item.
        /// </summary>
        private void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            FrameworkElement destinationElement = e.Options.Destination;
            var dragPayload = e.Options.Payload as DragDropOperation;

            if (e.Options.Status == DragStatus.DropDestinationQuery && destinationElement is ListBoxItem && dragPayload != null)
            {
                ListBox destinationList = destinationElement.ParentOfType<ListBox>();

                // Dropping a row onto itself returns here without setting QueryResult or Handled.
                if (e.Options.Source == e.Options.Destination)
                    return;

                // The row's top-left corner is taken in window coordinates and compared with the
                // drag point. For example, with the row top at 200 and height 30, a drag point at
                // Y 210 gives 10 < 15, so Before; at Y 220 it gives After.
                GeneralTransform destinationLocation = destinationElement.TransformToVisual(Window.GetWindow(this));
                Point destinationPoint = destinationLocation.Transform(new Point());

                bool droppingIntoFirstHalf = (e.Options.CurrentDragPoint.Y - destinationPoint.Y) < destinationElement.ActualHeight / 2;
                dragPayload.DropPosition = droppingIntoFirstHalf ? DropPosition.Before : DropPosition.After;

                e.QueryResult = true;
                e.Handled = true;
            }

            if (e.Options.Status == DragStatus.DropDestinationQuery && destinationElement is ListBox && dragPayload != null)
            {
                ListBox destinationList = destinationElement as ListBox;

                var itemsEnumrator = destinationList.ItemsSource.Cast<object>();
                // The drop is accepted when the list is empty or its last item is not the dragged
                // object. For example, dragging a list's last item onto that list's blank area is
                // refused.
                var canPayloadBeDropped = destinationList.ItemsSource != null ? itemsEnumrator.Any() && (itemsEnumrator.Last() == dragPayload.Payload) : false;

                e.QueryResult = !canPayloadBeDropped;
                if (e.QueryResult == true)
                {
                    e.Handled = true;
                    return;
                }
                e.QueryResult = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on each drag status change over a target. While a drop is possible it shows and
        /// positions the drop cue line. When the drop completes it inserts the payload into the
        /// target's collection. Removal from the source happens in OnDragInfo.
        /// </summary>
        private void OnDropInfo(object sender, DragDropEventArgs e)
        {
            FrameworkElement destinationElement = e.Options.Destination;

            if (e.Options.Status == DragStatus.DropPossible && destinationElement is ListBoxItem)
            {
                ListBox destinationList = (destinationElement as ListBoxItem).ParentOfType<ListBox>();
                VisualStateManager.GoToState(destinationList, "DropPossible", false);
                // The cue element is looked up by the name DropCueElement in the list template's
                // first visual child, so the template must define it.
                FrameworkElement visualCue = (VisualTreeHelper.GetChild(destinationList, 0) as FrameworkElement).FindName("DropCueElement") as FrameworkElement;
                var dragPayload = e.Options.Payload as DragDropOperation;

                var itemsControl = VisualTreeHelper.GetParent(destinationElement) as UIElement;
                Point destinationLocation = destinationElement.TransformToVisual(itemsControl).Transform(new Point());

                // The cue sits at the row's top edge for Before and at its bottom edge for After.
                double locationToShowCue = (dragPayload.DropPosition == DropPosition.Before) ?
                                destinationLocation.Y : destinationLocation.Y + destinationElement.ActualHeight;

                visualCue.RenderTransform = new TranslateTransform() { Y = locationToShowCue };
                e.Handled = true;
            }

            if (e.Options.Status == DragStatus.DropPossible && destinationElement is ListBox)
            {
                ListBox destinationList = destinationElement as ListBox;
                VisualStateManager.GoToState(destinationList, "DropPossible", false);
                FrameworkElement visualCue = (VisualTreeHelper.GetChild(destinationList, 0) as FrameworkElement).FindName("DropCueElement") as FrameworkElement;
                var dragPayload = e.Options.Payload;

                // Over the blank area, the cue is placed at the bottom of the items panel, just
                // after the last row.
                ItemsPresenter itemsPresentor = destinationList.Template.FindName("ItemsPresenterElement", destinationList) as ItemsPresenter;
                if (itemsPresentor != null)
                {
                    Panel itemsPanel = VisualTreeHelper.GetChild(itemsPresentor, 0) as Panel;

                    if (itemsPanel != null)
                    {
                        var destinationLocation = itemsPanel.ActualHeight;
                        visualCue.RenderTransform = new TranslateTransform() { Y = destinationLocation };
                    }
                }
            }

            // Any finished or refused drop resets the list's visual state. When the target is a
            // row, its parent ListBox is used.
            if (e.Options.Status == DragStatus.DropImpossible || e.Options.Status == DragStatus.DropCancel || e.Options.Status == DragStatus.DropComplete)
            {
                ListBox destinationList = destinationElement as ListBox;
                if (destinationList == null)
                    destinationList = e.Options.Destination.ParentOfType<ListBox>();

                VisualStateManager.GoToState(destinationList, "DropImpossible", false);
            }

            // The insert index is the target row's index, plus one for After. For example, a drop
            // after the row at index 2 inserts at 3.
            if (e.Options.Status == DragStatus.DropComplete && destinationElement is ListBoxItem)
            {
                var destinationList = e.Options.Destination.ParentOfType<ListBox>();
                var collection = destinationList.ItemsSource as System.Collections.IList;
                var insertIndex = collection.IndexOf(e.Options.Destination.DataContext);

                var dragPayload = e.Options.Payload as DragDropOperation;
                insertIndex = dragPayload.DropPosition == DropPosition.Before ? insertIndex : insertIndex + 1;
                collection.Insert(insertIndex, dragPayload.Payload);

                // The selection is deferred through the dispatcher so it is applied after the list
                // has taken in the insert.
                destinationList.Dispatcher.BeginInvoke(new Action(() => destinationList.SelectedIndex = insertIndex));
            }

            if (e.Options.Status == DragStatus.DropComplete && destinationElement is ListBox)
            {
                var destinationList = destinationElement as ListBox;
                var collection = destinationList.ItemsSource as System.Collections.IList;

                var dragPayload = e.Options.Payload as DragDropOperation;
                collection.Add(dragPayload.Payload);

                // The appended item is the last one, so the deferred selection targets Count - 1.
                destinationList.Dispatcher.BeginInvoke(new Action(() => destinationList.SelectedIndex = collection.Count - 1));
            }
            // Runs on every drop-info event, hover updates included, so the label follows the
            // count after each completed insert.
            VerifyRowLimit();
        }

        /// <summary>
        /// On a completed drag, removes the dragged object from the collection behind its source
        /// list. Together with the insert in OnDropInfo, this turns the drag into a move.
        /// </summary>
        private void OnDragInfo(object sender, DragDropEventArgs e)
        {
            if (e.Options.Status == DragStatus.DragComplete)
            {
                var sourceControl = e.Options.Source.ParentOfType<ItemsControl>();
                var collection = sourceControl.ItemsSource as System.Collections.IList;
                var dragPayload = e.Options.Payload as DragDropOperation;

                // The dragged row's own container gives its current index, so a copy inserted
                // earlier in the same list is not the one removed.
                var sourceIndex = sourceControl.ItemContainerGenerator.IndexFromContainer(e.Options.Source);
                // When the source container can no longer be found, it falls back to removing by
                // value, which takes out the first matching occurrence.
                if (sourceIndex >= 0)
                    collection.RemoveAt(sourceIndex);
                else
                    collection.Remove(dragPayload.Payload);
            }
            // Re-checks the cap after the removal, so dragging an item out of the selection can
            // lift the limit.
            VerifyRowLimit();
        }
    }
}
