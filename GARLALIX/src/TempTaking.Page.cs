/*
 * Shared state and helpers of the TempTaking page, and the handlers of its programs tab. Grid
 * edits on any tab set DataGridIsDirty and configDirty, and changed settings set genSettingsDirty;
 * DataGridIsDirty and ScheduleViewIsDirty feed MainWindow.UnsavedChanges. Deleted rows and program
 * type changes build up in deletedIDs and the per-type queues until SaveDynamicGroups writes and
 * clears them. The grid helpers work on any tab: RowHasErrors commits and checks the row being
 * edited, StartNewRow adds a row, BeginPaste guards pastes, and VerifyRowLimit keys the row limit
 * on the grid's Tag. Undo handlers set repository lists to null and call ReloadDynamicGroups to
 * drop queued work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BRADEVAN;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace GARLALIX
{
    public partial class TempTaking
    {
        /// <summary>
        /// The Subway temperature log is filled from the first items of the list.
        /// </summary>
        public const short SUBWAY_REPORT_ITEM_COUNT = 20;

        /// <summary>
        /// Every grid's delete handler adds to this one list, and the save and undo handlers clear
        /// it, so it holds the rows deleted since the last save or undo.
        /// </summary>
        private readonly List<short> deletedIDs = new List<short>();
        private readonly List<string> deletedNames = new List<string>();
        /// <summary>
        /// Old and new name pairs from renames and deletions; the checklist item save hands them to
        /// report templates that filter on item names.
        /// </summary>
        private readonly List<ModifiedValue> dirtyValues = new List<ModifiedValue>();
        private readonly List<CalendarProgram> calProgramClipboard = new List<CalendarProgram>();
        /// <summary>
        /// Each of these five queues holds the SmallIDs of programs whose one-item or dynamic group
        /// of one member type is to be removed at the next SaveDynamicGroups.
        /// </summary>
        private readonly List<short> progsWithOneItemGroupsToDelete = new List<short>();
        private readonly List<short> progsWithDynamicTiltsToDelete = new List<short>();
        private readonly List<short> progsWithDynamicChecklistsToDelete = new List<short>();
        private readonly List<short> progsWithDynamicCookingGroupsToDelete = new List<short>();
        private readonly List<short> progsWithDynamicCoolingGroupsToDelete = new List<short>();
        private byte copyScope;
        /// <summary>
        /// Set together with DataGridIsDirty by grid edits; the programs save continues past
        /// writing the global settings only while this is true.
        /// </summary>
        private bool configDirty;
        /// <summary>
        /// Set when a bound global setting changes; save handlers write GlobalSettings when it is
        /// set.
        /// </summary>
        private bool genSettingsDirty;
        private bool newItemMsgShown;
        private bool keypadMessageShown;
        /// <summary>
        /// These five per-type flags are read and reset together by DirtyDynamicTypes.
        /// </summary>
        private bool oneItemGroupsIsDirty;
        private bool dynamicTiltsIsDirty;
        private bool dynamicChecklistsIsDirty;
        private bool dynamicCookingGroupsIsDirty;
        private bool dynamicCoolingGroupsIsDirty;
        private bool dataGridIsDirty;
        private bool scheduleViewIsDirty;
        private int prevItemCount;
        private FoodItem pasteOriginalItem;

        public TempTaking()
        {
            InitializeComponent();
            prevItemCount = Repository.Instance.Items.Count;
            foreach (RowReorderBehavior behavior in new[] { ProgramsReorderBehavior, ItemsReorderBehavior, EquipmentReorderBehavior, CookingReorderBehavior, CoolReorderBehavior, TiltReorderBehavior, ChecklistItemsReorderBehavior, ChecklistReorderBehavior })
            {
                // A drag is refused while the source grid has a row in edit mode; a completed
                // reorder counts as an unsaved change.
                behavior.BeginningDrag += (s, e) => e.Cancel = e.SourceGrid.RowInEditMode != null;
                behavior.Reordered += (s, e) => DataGridIsDirty = configDirty = true;
            }
        }

        /// <summary>
        /// Only the DataGridIsDirty setter raises this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter combines both flags, so clearing DataGridIsDirty while ScheduleViewIsDirty is
        /// true leaves MainWindow.UnsavedChanges true; it raises PropertyChanged on every set, even
        /// when the value is unchanged.
        /// </summary>
        public bool DataGridIsDirty
        {
            get { return dataGridIsDirty; }
            set
            {
                dataGridIsDirty = value;
                MainWindow.UnsavedChanges = dataGridIsDirty || scheduleViewIsDirty;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DataGridIsDirty)));
            }
        }

        public bool ItemsCollectionIsDirty { get; set; }

        /// <summary>
        /// Same combination as DataGridIsDirty, but without a PropertyChanged notification.
        /// </summary>
        public bool ScheduleViewIsDirty
        {
            get { return scheduleViewIsDirty; }
            set
            {
                scheduleViewIsDirty = value;
                MainWindow.UnsavedChanges = dataGridIsDirty || scheduleViewIsDirty;
            }
        }

        /// <summary>
        /// Marks the one-item or dynamic group collection of the program's type as changed.
        /// </summary>
        public void SetDynamicCollectionDirty(Program prog)
        {
            // Multi and any other unmatched type mark no collection, but DataGridIsDirty is set
            // for every type.
            switch (prog.ProgramMemberType)
            {
                case MemberType.Holding: oneItemGroupsIsDirty = true; break;
                case MemberType.TILT: dynamicTiltsIsDirty = true; break;
                case MemberType.Question: dynamicChecklistsIsDirty = true; break;
                case MemberType.Cooking: dynamicCookingGroupsIsDirty = true; break;
                case MemberType.Cooling: dynamicCoolingGroupsIsDirty = true; break;
            }
            DataGridIsDirty = true;
        }

        /// <summary>
        /// Reading the flags also resets them: with TILT and Cooling dirty it returns {TILT,
        /// Cooling} and leaves all five false, which is why ReloadDynamicGroups calls it only to
        /// reset them.
        /// </summary>
        private HashSet<MemberType> DirtyDynamicTypes()
        {
            var types = new HashSet<MemberType>();
            if (oneItemGroupsIsDirty) types.Add(MemberType.Holding);
            if (dynamicTiltsIsDirty) types.Add(MemberType.TILT);
            if (dynamicChecklistsIsDirty) types.Add(MemberType.Question);
            if (dynamicCookingGroupsIsDirty) types.Add(MemberType.Cooking);
            if (dynamicCoolingGroupsIsDirty) types.Add(MemberType.Cooling);
            oneItemGroupsIsDirty = dynamicTiltsIsDirty = dynamicChecklistsIsDirty = dynamicCookingGroupsIsDirty = dynamicCoolingGroupsIsDirty = false;
            return types;
        }

        /// <summary>
        /// Queues the program's one-item or dynamic group for deletion at the next save.
        /// </summary>
        private void QueueDynamicGroupDeletion(MemberType type, short programId)
        {
            // A Multi program has no queue, so nothing is queued for it.
            switch (type)
            {
                case MemberType.Holding: progsWithOneItemGroupsToDelete.Add(programId); break;
                case MemberType.TILT: progsWithDynamicTiltsToDelete.Add(programId); break;
                case MemberType.Question: progsWithDynamicChecklistsToDelete.Add(programId); break;
                case MemberType.Cooking: progsWithDynamicCookingGroupsToDelete.Add(programId); break;
                case MemberType.Cooling: progsWithDynamicCoolingGroupsToDelete.Add(programId); break;
            }
        }

        /// <summary>
        /// Deletes the queued dynamic groups and writes every dynamic collection that changed.
        /// </summary>
        private void SaveDynamicGroups()
        {
            // All five queues are merged into one ID list; the types RemoveDynamicGroups reports
            // are added to the types changed by edits, so each changed collection is written once.
            List<short> ids = progsWithOneItemGroupsToDelete.Concat(progsWithDynamicTiltsToDelete).Concat(progsWithDynamicChecklistsToDelete)
                .Concat(progsWithDynamicCookingGroupsToDelete).Concat(progsWithDynamicCoolingGroupsToDelete).ToList();
            HashSet<MemberType> types = DirtyDynamicTypes();
            types.UnionWith(ProgramSetup.RemoveDynamicGroups(ids));
            ProgramSetup.SaveDynamicGroups(types);
            // The queues are emptied after the write, so the same groups are not removed again at
            // the next save.
            ClearDynamicGroupQueues();
        }

        private void ClearDynamicGroupQueues()
        {
            progsWithOneItemGroupsToDelete.Clear();
            progsWithDynamicTiltsToDelete.Clear();
            progsWithDynamicChecklistsToDelete.Clear();
            progsWithDynamicCookingGroupsToDelete.Clear();
            progsWithDynamicCoolingGroupsToDelete.Clear();
        }

        private static Panel ToolbarOf(RadGridView grid)
        {
            // The toolbar is the first Panel child of the grid's parent DockPanel; the result is
            // null when the grid is not directly in a DockPanel.
            return (grid.Parent as DockPanel)?.Children.OfType<Panel>().FirstOrDefault();
        }

        /// <summary>
        /// Stops new rows once the grid holds as many rows as MainWindow.RowLimits allows for its
        /// Tag, and shows the tab's limit label while it does.
        /// </summary>
        private void VerifyRowLimit(RadGridView grid)
        {
            // The limit is looked up by the grid's Tag, which SetUpGrid sets; while it is reached,
            // users cannot insert rows.
            bool limitReached = ProgramSetup.IsRowLimitReached(grid.Tag.ToString(), grid.Items.Count);
            grid.CanUserInsertRows = !limitReached;
            // Hidden, unlike Collapsed, keeps the label's space in the toolbar, so the layout does
            // not shift as the label appears and disappears.
            TextBlock label = ToolbarOf(grid)?.Children.OfType<TextBlock>().FirstOrDefault();
            if (label != null)
                label.Visibility = limitReached ? Visibility.Visible : Visibility.Hidden;
        }

        private bool VerifyCalendarProgramGroupLoadLimit(CalendarProgram prog)
        {
            // When ProgramSetup.CanAddToDay refuses the program, the message names LoadLimit and
            // the program's date, and the method returns false.
            if (ProgramSetup.CanAddToDay(prog))
                return true;
            MyMessageBox.Show("The maximum number of programs that can be assigned\n to any day is " + ProgramSetup.LoadLimit + ". The limit for " + prog.Date.ToShortDateString() + " has been reached.", "Unable to Add", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return false;
        }

        private void RefreshLoadStatus(List<CalendarProgram> pastedPrograms)
        {
            ProgramSetup.RefreshLoadStatus(pastedPrograms);
        }

        private void RemoveCoolingGroupsFromPrograms()
        {
            // Every ID in the shared deletedIDs list is passed with MemberType.Multi, so the list
            // holds whatever was deleted since it was last cleared.
            ProgramSetup.RemoveElementsFromPrograms(deletedIDs.ToArray(), MemberType.Multi);
        }

        /// <summary>
        /// Commits the grid's pending row; true when the grid has errors or the row's name is
        /// blank or taken by another row.
        /// </summary>
        private bool RowHasErrors<T>(RadGridView grid, Func<T, string> name, IEnumerable<T> all) where T : class
        {
            // A pending add or edit in the items collection is committed first, so the name check
            // below sees committed values.
            if (grid.Items.IsAddingNew)
                grid.Items.CommitNew();
            else if (grid.Items.IsEditingItem)
                grid.Items.CommitEdit();
            bool rowOk = true;
            // Only a row still in edit mode gets the name check: with two programs named "Walk-in"
            // the count is 2, above 1, so the row is selected and reported; other rows rely on
            // grid.HasErrors.
            if (grid.RowInEditMode != null)
            {
                object item = grid.RowInEditMode.Item;
                grid.RowInEditMode.CommitEdit();
                if (item is T row && (string.IsNullOrWhiteSpace(name(row)) || all.Count(other => name(other) == name(row)) > 1))
                {
                    rowOk = false;
                    grid.GetRowForItem(item).IsSelected = true;
                }
            }
            return !rowOk || grid.HasErrors();
        }

        private void StartNewRow(RadGridView grid, bool hasErrors)
        {
            if (hasErrors)
            {
                MyMessageBox.Show("Please correct errors before adding new row.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // When BeginInsert fails, it is tried once more after focusing the grid; adding
            // through the collection and then editing is the last resort.
            if (!grid.BeginInsert())
            {
                grid.Focus();
                if (!grid.BeginInsert())
                {
                    grid.Items.AddNew();
                    grid.BeginEdit();
                }
            }
            // Editing starts in the first column; the limit is checked again because the grid now
            // has one more row.
            grid.CurrentColumn = grid.Columns[0];
            VerifyRowLimit(grid);
        }

        /// <summary>
        /// Cancels a paste that would add a row past the grid's limit; otherwise commits the new
        /// row the paste started. True when the paste may go on.
        /// </summary>
        private bool BeginPaste(RadGridView grid, GridViewCellClipboardEventArgs e)
        {
            // The page is marked dirty even when the paste is then cancelled.
            DataGridIsDirty = configDirty = true;
            DataItemCollection collection = grid.Items;
            // With a limit of 50, a paste that has brought the count to 51 with a new row pending
            // is cancelled and that row is dropped.
            if (collection.Count > MainWindow.RowLimits[grid.Tag.ToString()] && collection.IsAddingNew)
            {
                e.Cancel = true;
                collection.CancelNew();
            }
            else if (collection.IsAddingNew)
            {
                // Otherwise a row the paste started is committed both in the collection and in the
                // grid's row edit.
                collection.CommitNew();
                grid.CommitRowEdit(grid.RowInEditMode);
            }
            // The result is false whenever e.Cancel is set, including when it was set before this
            // call.
            return !e.Cancel;
        }

        #region Page and shared grid events
        private void TempTakingTabLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tabs, so only events raised by
            // the tab control itself are handled.
            if (e.OriginalSource != TempTakingTabLayout || !(TempTakingTabLayout.SelectedItem is RadTabItem tab))
                return;
            RadGridView grid = (tab.Content as DockPanel)?.Children.OfType<RadGridView>().FirstOrDefault();
            // A grid that is not loaded yet gets its limit checked by GridView_Loaded; the
            // calendar tab has no grid and instead has its appointment source read again.
            if (grid != null && grid.IsLoaded)
                VerifyRowLimit(grid);
            else if (tab == CalendarTab)
                ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms;
        }

        private void MultiSelectRadComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Escape close the drop-down and are marked handled, so they go no further.
            if (sender is RadComboBox combo && (e.Key == Key.Enter || e.Key == Key.Escape))
            {
                combo.IsDropDownOpen = false;
                e.Handled = true;
            }
        }

        private void GlobalSetting_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Like the calendar's load scope handler, but it marks DataGridIsDirty instead of
            // ScheduleViewIsDirty.
            if (!(sender as FrameworkElement).IsLoaded)
                return;
            genSettingsDirty = true;
            DataGridIsDirty = true;
        }

        private void btnAdvancedOpts_Click(object sender, RoutedEventArgs e)
        {
            // Each column tagged "Advanced" is toggled on its own; Advanced() in the layout code
            // hides them all at creation, so they show and hide together.
            foreach (Telerik.Windows.Controls.GridViewColumn column in ProgramsGridView.Columns.Where(c => Equals(c.Tag, "Advanced")))
                column.IsVisible = !column.IsVisible;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a toolbar inside the tab's DockPanel, so the grid is found two
            // parents up; any other placement leaves grid null and the click does nothing.
            RadGridView grid = ((sender as FrameworkElement)?.Parent as FrameworkElement)?.Parent is DockPanel panel ? panel.Children.OfType<RadGridView>().FirstOrDefault() : null;
            if (grid == null)
                return;
            // A pending new row is cancelled rather than deleted; an open edit is cancelled before
            // the Delete command runs.
            if (grid.Items.IsAddingNew)
            {
                grid.Items.CancelNew();
            }
            else
            {
                if (grid.Items.IsEditingItem)
                    grid.CancelEdit();
                if (((RoutedUICommand)RadGridViewCommands.Delete).CanExecute(null, grid))
                    ((RoutedUICommand)RadGridViewCommands.Delete).Execute(null, grid);
                else
                    MyMessageBox.Show("Select the row you wish to delete.", "No Row Selected", MessageBoxButton.OK, MyMessageBoxImage.Error);
            }
            // Either path can change the row count, so the limit is checked again.
            VerifyRowLimit(grid);
        }

        private void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            VerifyRowLimit((RadGridView)sender);
        }

        private void GridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            // Only a committed row edit marks the page dirty, but the limit is checked after every
            // row edit.
            if (e.EditAction == GridViewEditAction.Commit)
                DataGridIsDirty = configDirty = true;
            VerifyRowLimit((RadGridView)sender);
        }

        private void GridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            DataGridIsDirty = configDirty = true;
            if (sender is RadGridView grid)
            {
                // This runs before the rows go: deleting row 2 of 5 selects row 3, and deleting
                // the last row clears the selection; e is not read, so callers pass null.
                int index = grid.Items.IndexOf(grid.SelectedItem);
                grid.SelectedItem = index >= 0 && index < grid.Items.Count - 1 ? grid.Items[index + 1] : null;
            }
        }

        private void GridView_Deleted(object sender, GridViewDeletedEventArgs e)
        {
            VerifyRowLimit((RadGridView)sender);
        }

        private void GridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            RadGridView grid = (RadGridView)sender;
            if (e.Key != Key.Tab)
                return;
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                // Tab on the last visible column of the last row, while a row is being edited and
                // inserts are allowed, commits it and starts a new row at the first column;
                // marking the key handled keeps focus in the grid.
                if (grid.RowInEditMode != null && grid.CanUserInsertRows && grid.CurrentColumn == grid.Columns.LastOrDefault(col => col.IsVisible)
                    && grid.CurrentItem != null && grid.CurrentItem == grid.Items[grid.Items.Count - 1])
                {
                    grid.CommitEdit();
                    grid.BeginInsert();
                    grid.CurrentColumn = grid.Columns[0];
                    e.Handled = true;
                }
            }
            else if (grid.CurrentColumn == grid.Columns[0] && grid.Items.IsAddingNew)
            {
                grid.Items.CommitNew();
            }
        }

        private void GridView_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            // The repository keeps the program being edited until the programs save or undo sets
            // it back to null.
            if (e.Row?.Item is Program prog)
                Repository.Instance.ProgramBeingEdited = prog;
        }

        private void GridView_Sorting(object sender, GridViewSortingEventArgs e)
        {
            // A sort on any grid that uses this handler counts as an unsaved change.
            DataGridIsDirty = configDirty = true;
        }

        /// <summary>
        /// A value typed or picked in a cell that is edited in place, outside the grid's own edit.
        /// </summary>
        private void GridCell_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // These edits bypass the grid's edit events, so this marks the page dirty in their
            // place.
            DataGridIsDirty = configDirty = true;
        }

        private void GridViewContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadContextMenu menu = (RadContextMenu)sender;
            GridViewRow row = menu.GetClickedElement<GridViewRow>();
            // Marking the event handled keeps the menu from opening when no row with an item was
            // clicked.
            if (row == null || row.Item == null)
            {
                e.Handled = true;
                return;
            }
            // The clicked row is selected, so the menu's Delete item, which runs the grid's Delete
            // command, acts on it.
            row.IsSelected = true;
        }
        #endregion

        #region Programs
        private void btnProgramsNew_Click(object sender, RoutedEventArgs e)
        {
            // The program's name must be neither blank nor shared with another program before a
            // new row can start.
            StartNewRow(ProgramsGridView, RowHasErrors<Program>(ProgramsGridView, p => p.Name, Repository.Instance.Programs));
        }

        private void btnProgramsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            // When only settings changed, writing them is the whole save; DataGridIsDirty is
            // cleared here even if the program rows still go on to be saved.
            if (genSettingsDirty)
            {
                Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, true);
                genSettingsDirty = false;
                DataGridIsDirty = false;
                if (!configDirty)
                    return;
            }
            if (RowHasErrors<Program>(ProgramsGridView, p => p.Name, Repository.Instance.Programs))
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Dynamic groups are written before the programs; deletedIDs is cleared, and the saved
            // list alone decides which programs remain.
            SaveDynamicGroups();
            deletedIDs.Clear();
            // Programs with a blank Name are left out of the written list.
            Repository.Instance.TTDatabase.SavePrograms(Repository.Instance.Programs.Where(p => !string.IsNullOrWhiteSpace(p.Name)).Select(p => new DBReadyProgram(p)).ToList(), true);
            Repository.Instance.ProgramBeingEdited = null;
            // The programs list is set to null and the sort cleared, so the grid shows the list
            // the repository returns after the save.
            Repository.Instance.Programs = null;
            DataGridIsDirty = false;
            configDirty = false;
            ProgramsGridView.SortDescriptors.Clear();
        }

        private void btnProgramsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            // Undo discards settings, programs and dynamic groups together, and clears all three
            // flags.
            Repository.Instance.GlobalSettings = null;
            Repository.Instance.Programs = null;
            Repository.Instance.ProgramBeingEdited = null;
            ReloadDynamicGroups();
            deletedIDs.Clear();
            DataGridIsDirty = false;
            configDirty = false;
            genSettingsDirty = false;
            ProgramsGridView.SortDescriptors.Clear();
            VerifyRowLimit(ProgramsGridView);
        }

        /// <summary>
        /// Sets the five dynamic group lists and CookingItems to null, resets the per-type flags
        /// through DirtyDynamicTypes (its result is not needed) and empties the deletion queues.
        /// </summary>
        private void ReloadDynamicGroups()
        {
            Repository repo = Repository.Instance;
            repo.OneItemGroups = null;
            repo.DynamicTiltGroups = null;
            repo.DynamicChecklists = null;
            repo.DynamicCookingGroups = null;
            repo.DynamicCoolingGroups = null;
            repo.CookingItems = null;
            DirtyDynamicTypes();
            ClearDynamicGroupQueues();
        }

        private void btnProgramGroups_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is given this page, so it can reach the page's public members such as
            // SetDynamicCollectionDirty.
            ProgramGroupsDialog dialog = new ProgramGroupsDialog(this);
            dialog.ShowDialog(Application.Current.MainWindow, true);
        }

        private void ProgramsGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            // Each deleted program's SmallID goes to deletedIDs, and its one-item or dynamic group
            // is queued for removal.
            foreach (Program prog in e.Items)
            {
                deletedIDs.Add(prog.SmallID);
                QueueDynamicGroupDeletion(prog.ProgramMemberType, prog.SmallID);
            }
            GridView_Deleting(sender, null);
        }

        private void ProgramsGridView_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            if (!(e.Cell.ParentRow?.Item is Program prog) || e.EditAction != GridViewEditAction.Commit)
                return;
            DataGridIsDirty = configDirty = true;
            // Turning Load on is reverted when ProgramSetup.CanLoad refuses it; with program
            // groups enabled, the message adds "in this group".
            if (e.Cell.Column.UniqueName == "Load" && prog.Load && !ProgramSetup.CanLoad(prog))
            {
                prog.Load = false;
                MyMessageBox.Show("The maximum number of loadable programs (" + ProgramSetup.LoadLimit + ") " + (Repository.Instance.GlobalSettings.EnableProgramGroups ? "in this group " : "") + "has been reached.", "Unable to Load", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (e.Cell.Column.UniqueName == "ProgramMemberType" && !Equals(e.OldData, e.NewData))
            {
                // A change of member type queues the group of the old type for removal and empties
                // the elements, which belonged to that type.
                QueueDynamicGroupDeletion((MemberType)e.OldData, prog.SmallID);
                prog.ProgramElements = new short[0];
            }
        }

        private void ProgramElementsTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the elements cell opens the picker for the row's program; clicks outside
            // a program row do nothing.
            if (!((sender as FrameworkElement)?.ParentOfType<GridViewRow>()?.Item is Program prog))
                return;
            EditProgramElements(prog);
        }

        private void ProgramElementsTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab, Return, Escape and the Shift keys keep their usual effect; any other key opens
            // the picker as a click would, and null arguments suffice because the click handler
            // does not read them.
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
                ProgramElementsTextBox_PreviewMouseLeftButtonDown(sender, null);
        }

        /// <summary>
        /// Opens the element picker that fits the program's type; true when the elements changed.
        /// </summary>
        private bool EditProgramElements(IProgram prog)
        {
            // Multi programs get ProgramElementsDialog and Question programs get QuestionsDialog;
            // any other type returns false without opening a dialog.
            SubElementsDialog dialog;
            if (prog.ProgramMemberType == MemberType.Multi)
                dialog = new ProgramElementsDialog(prog);
            else if (prog.ProgramMemberType == MemberType.Question)
                dialog = new QuestionsDialog(prog);
            else
                return false;
            dialog.ShowDialog(Application.Current.MainWindow, true);
            // DialogResult is a nullable bool, so both null and false count as cancelled and leave
            // the elements unchanged.
            if (dialog.DialogResult != true)
                return false;
            prog.ProgramElements = dialog.ElementsArray;
            // Only a Question program marks its dynamic collection dirty; the caller decides what
            // else to mark.
            if (prog.ProgramMemberType == MemberType.Question)
                dynamicChecklistsIsDirty = true;
            return true;
        }
        #endregion
    }
}
