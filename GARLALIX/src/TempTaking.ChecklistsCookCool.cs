/*
 * Backs the checklist, cooking group and cooling group tabs of the TempTaking page with grid row
 * validation, save, undo, paste and delete handling. Before each save or new row, the row being
 * edited is committed and checked, and the save is refused while any error remains. Delete
 * handlers put the removed row's SmallID into the shared deletedIDs list, which all three tabs
 * use. The next save first strips those IDs from the matching programs and calendar programs and
 * writes them back, then clears the list. After rows are written through DB-ready wrappers, the
 * repository's cached collection is set to null and calendar programs are re-read into the
 * schedule view.
 */
using FluentDateTime;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using System.ComponentModel;
using System.Windows.Ink;
using BRADEVAN;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Button;

namespace GARLALIX
{
    public partial class TempTaking : Page, INotifyPropertyChanged, ITrackDataGridChanges, ITrackDynamicReplicateChanges
    {
        #region Checklists
        /// <summary>
        /// Pending add or edit operations on the item collection are committed first, so the text
        /// typed into the row reaches the Checklist object before it is inspected. Only the row
        /// still in edit mode is checked for a blank name; a name such as "   " trims to "" and
        /// counts as blank. Every other error is left to GridViewExtensions.HasErrors.
        /// </summary>
        private bool ChecklistsHasErrors(RadGridView grid)
        {
            bool noEmptyCategories = true;
            if (grid.Items.IsAddingNew)
            {
                grid.Items.CommitNew();
            }
            else if (grid.Items.IsEditingItem)
            {
                grid.Items.CommitEdit();
            }
            if (grid.RowInEditMode != null)
            {
                var item = grid.RowInEditMode.Item;
                grid.RowInEditMode.CommitEdit();
                var checklst = item as Checklist;
                if (checklst != null)
                {
                    if (checklst.Name == null || checklst.Name.Trim() == "")
                    {
                        noEmptyCategories = false;
                        // Selecting the failing row shows the user which checklist has no name
                        // before the caller's message box appears.
                        grid.GetRowForItem(item).IsSelected = true;
                    }
                }
            }
            // Returns true when the edited row has a blank name or the grid itself reports
            // validation errors. Either one blocks the caller.
            if (!noEmptyCategories || GridViewExtensions.HasErrors(grid))
            {
                return true;
            }
            return false;
        }
        private void btnChecklistsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            RadGridView grid = ChecklistsGridView;

            // Test for edits in progress
            if (ChecklistsHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Deleted checklist IDs are removed from programs before the surviving checklists are
            // written, so no saved program refers to a removed checklist. Clearing the list
            // afterwards stops a later save from repeating the cleanup.
            if (deletedIDs.Count > 0)
            {
                RemoveChecklistFromPrograms();
                deletedIDs.Clear();
            }

            List<DBReadyChecklist> removeNew = new List<DBReadyChecklist>();

            // Rows with a blank name are left out of the save instead of blocking it. For example,
            // three grid rows with one blank name send two checklists to SaveChecklists.
            for (int i = 0; i < grid.Items.Count; i++)
            {
                Checklist chklst = grid.Items[i] as Checklist;
                if (!(string.IsNullOrWhiteSpace(chklst.Name)))
                {
                    removeNew.Add(new DBReadyChecklist(chklst));
                }
            }
            Repository.Instance.TTDatabase.SaveChecklists(removeNew);
            // Setting the cached checklists to null makes the repository drop the collection it
            // had in memory instead of reusing it after the write.
            Repository.Instance.Checklists = null;
            foreach (Program program in Repository.Instance.Programs)
            {
                // Only Multi programs hold checklist IDs in ProgramElements, the same filter
                // RemoveChecklistFromPrograms uses.
                if (program.ProgramMemberType == MemberType.Multi)
                {
                    program.ProgramElements = program.ProgramElements; // to update the name
                }
            }
            // Calendar programs are re-read from the database, and the same list is assigned to
            // both the repository and the schedule view, so the calendar shows what was just
            // saved.
            ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms = Repository.Instance.TTDatabase.GetCalendarPrograms();

            // The dirty flags are reset only on this success path. The early return on errors
            // leaves them set.
            DataGridIsDirty = false;
            configDirty = false;
            grid.SortDescriptors.Clear();
        }
        /// <summary>
        /// Works on a snapshot of deletedIDs. Every Multi program or calendar program whose
        /// ProgramElements contains any deleted ID gets a filtered array without those IDs. For
        /// example, elements {3, 7, 9} with deleted IDs {7} become {3, 9}. Programs with no match
        /// are not reassigned. The two save flags are tracked separately, so programs and calendar
        /// programs are written only when at least one entry of that kind changed.
        /// </summary>
        private void RemoveChecklistFromPrograms()
        {
            bool prgsSaveRequired = false;
            bool calPrgsSaveRequired = false;
            short[] idsToDelete = deletedIDs.ToArray();
            for (int i = 0; i < Repository.Instance.Programs.Count; i++)
            {
                var program = Repository.Instance.Programs[i];
                if (program.ProgramMemberType == MemberType.Multi && program.ProgramElements != null)
                {
                    // The existence test comes before the filter, so untouched programs keep their
                    // original array and do not set the save flag.
                    if (Array.Exists(program.ProgramElements, chklstId => Array.Exists(idsToDelete, id => id == chklstId)))
                    {
                        prgsSaveRequired = true;
                        var ids = program.ProgramElements.Where(id => !Array.Exists(idsToDelete, chklstId => chklstId == id)).ToArray();
                        program.ProgramElements = ids;
                    }
                } 
            }
            for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
            {
                var calPrg = Repository.Instance.CalendarPrograms[i];
                if (calPrg.ProgramMemberType == MemberType.Multi && calPrg.ProgramElements != null)
                {
                    if (Array.Exists(calPrg.ProgramElements, chklstId => Array.Exists(idsToDelete, id => id == chklstId)))
                    {
                        calPrgsSaveRequired = true;
                        var ids = calPrg.ProgramElements.Where(id => !Array.Exists(idsToDelete, chklstId => chklstId == id)).ToArray();
                        calPrg.ProgramElements = ids;
                    }
                }
            }
            // When any program changed, the whole Programs list is wrapped and passed to
            // SavePrograms, not only the changed entries.
            if (prgsSaveRequired)
            {
                List<DBReadyProgram> remainNewPrgs = new List<DBReadyProgram>();
                for (int i = 0; i < Repository.Instance.Programs.Count; i++)
                {
                    var local = Repository.Instance.Programs[i];
                    remainNewPrgs.Add(new DBReadyProgram(local));
                }
                Repository.Instance.TTDatabase.SavePrograms(remainNewPrgs, true);
            }
            if (calPrgsSaveRequired)
            {
                List<DBReadyCalendarProgram> remainNewCalPrgs = new List<DBReadyCalendarProgram>();
                for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
                {
                    var local = Repository.Instance.CalendarPrograms[i];
                    remainNewCalPrgs.Add(new DBReadyCalendarProgram(local));
                }
                Repository.Instance.TTDatabase.SaveCalendarPrograms(remainNewCalPrgs, true);
            }
        }
        /// <summary>
        /// Undo writes nothing to the database. It drops the cached checklists, the pending
        /// deletion IDs and all three dirty flags, including genSettingsDirty, which save does not
        /// touch.
        /// </summary>
        private void btnChecklistsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            Repository.Instance.Checklists = null;
            // Clearing deletedIDs here keeps the next save from removing IDs of checklists the
            // user chose to keep.
            deletedIDs.Clear();

            DataGridIsDirty = false;
            configDirty = false;
            genSettingsDirty = false;
            ChecklistsGridView.SortDescriptors.Clear();
            VerifyRowLimit(ChecklistsGridView);
        }
        /// <summary>
        /// Marks the page dirty on any paste, enforces the row limit for a paste that creates a new
        /// row, and normalises the pasted value for the name and items columns.
        /// </summary>
        private void ChecklistsGridView_PastingCellClipboardContent(object sender, GridViewCellClipboardEventArgs e)
        {
            RadGridView grid = sender as RadGridView;
            if (grid == null)
            {
                return;
            }

            DataGridIsDirty = true;
            DataItemCollection collection = (sender as RadGridView).Items;
            if (collection == null)
            {
                return;
            }
            // The limit is looked up in MainWindow.RowLimits by the grid's Tag string. When the
            // collection already holds more rows than the limit while a new row is being added,
            // the paste is cancelled and the new row discarded. For example, with a limit of 50
            // and 51 items, the paste is cancelled. Otherwise a pending new row is committed so
            // the paste lands on a real item.
            if ((collection.Count > MainWindow.RowLimits[grid.Tag.ToString()]) && collection.IsAddingNew)
            {
                e.Cancel = true;
                collection.CancelNew();
            }
            else if (collection.IsAddingNew)
            {
                collection.CommitNew();
                grid.CommitRowEdit(grid.RowInEditMode);
            }

            // Do some validation
            if (!e.Cancel && e.Cell.Column.UniqueName == "ChecklistName")
            {
                // Pasted name text is passed through ValidatePaste, and the returned string
                // replaces the value that will be written into the cell.
                e.Value = ValidateCharactersTextBoxBehavior.ValidatePaste(e.Value.ToString());
            }
            else if (!e.Cancel && e.Cell.Column.UniqueName == "ItemsStr")
            {
                Checklist chklst = e.Cell.Item as Checklist;
                if (chklst == null)
                {
                    return;
                }
                // Pasted items text is split on the exact separator ", " and empty pieces are
                // dropped. Each piece is matched by exact name against ChecklistItems, and the
                // SmallIDs of the matches become the checklist's Items. For example, "Temp, Clean"
                // becomes ["Temp", "Clean"]. A piece with no matching name is silently dropped,
                // and the IDs follow the order of ChecklistItems, not the pasted order.
                var names = (e.Value.ToString()).Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                var ids = Repository.Instance.ChecklistItems.Where(elem => Array.Exists(names, name => name == elem.Name)).Select(elem => elem.SmallID).ToArray();
                chklst.Items = ids;
                // The cell then shows ItemsStr, derived from the stored IDs, so unmatched names
                // disappear from the pasted text.
                e.Value = chklst.ItemsStr;
            }
            VerifyRowLimit(grid);
        }
        /// <summary>
        /// Each deleted checklist's SmallID is queued in deletedIDs, so the next save strips it
        /// from Multi programs. The shared GridView_Deleting then runs with null event args.
        /// </summary>
        private void ChecklistsGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            var grid = sender as RadGridView;
            foreach (Checklist item in e.Items)
            {
                deletedIDs.Add(item.SmallID);
            }
            GridView_Deleting(grid, null);
        }
        /// <summary>
        /// A click in the items text box opens QuestionsDialog as a modal over the main window for
        /// the row's checklist instead of allowing free typing. If the sender is not inside a
        /// checklist row, nothing happens.
        /// </summary>
        private void ChecklistTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox textBoxValue = sender as TextBox;
            if (textBoxValue == null)
            {
                return;
            }
            GridViewRow row = textBoxValue.ParentOfType<GridViewRow>();
            if (row == null)
            {
                return;
            }
            Checklist chklst = row.Item as Checklist;
            if (chklst == null)
            {
                return;
            }

            // OpenChecklistsDialog.
            QuestionsDialog dialog = null;
            dialog = new QuestionsDialog(chklst);
            dialog.ShowDialog(Application.Current.MainWindow, true);
            // DialogResult is a nullable bool, so only an explicit true accepts the dialog's
            // ElementsArray. False or null instead assign Items its current value, the same
            // self-assignment used on ProgramElements after a save.
            if (dialog.DialogResult == true)
            {
                chklst.Items = dialog.ElementsArray;
            }
            else
            {
                chklst.Items = chklst.Items;
            }
        }
        /// <summary>
        /// Tab, Return, the shift keys and Escape pass through for navigation. Any other key opens
        /// the dialog instead of typing. The mouse argument is passed as null, and the click
        /// handler never reads it.
        /// </summary>
        private void ChecklistTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
            {
                ChecklistTextBox_PreviewMouseLeftButtonDown(sender, null);
            }
        }
        #endregion
        #region Cooking
        /// <summary>
        /// A new row is refused while the current one has errors. BeginInsert is tried once, then
        /// again after focusing the grid, and as a last resort the row is added through the
        /// collection and put into edit mode. The first column is then made current and the row
        /// limit checked.
        /// </summary>
        private void btnCookingNew_Click(object sender, RoutedEventArgs e)
        {
            RadGridView grid = CookingGridView;
            if (CookingHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before adding new row.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (!grid.BeginInsert())
            {
                grid.Focus();
                if (!grid.BeginInsert())
                {
                    grid.Items.AddNew();
                    grid.BeginEdit();
                }
            }
            grid.CurrentColumn = grid.Columns[0];
            VerifyRowLimit(grid);
        }
        /// <summary>
        /// Same commit-then-check sequence as for checklists, applied to a CookingGroup. Only the
        /// row in edit mode is tested for a blank name.
        /// </summary>
        private bool CookingHasErrors(RadGridView grid)
        {
            bool noEmptyCategories = true;
            if (grid.Items.IsAddingNew)
            {
                grid.Items.CommitNew();
            }
            else if (grid.Items.IsEditingItem)
            {
                grid.Items.CommitEdit();
            }
            if (grid.RowInEditMode != null)
            {
                var item = grid.RowInEditMode.Item;
                grid.RowInEditMode.CommitEdit();
                var cookingGroup = item as BRADEVAN.CookingGroup;
                if (cookingGroup != null)
                {
                    if (cookingGroup.Name == null || cookingGroup.Name.Trim() == "")
                    {
                        noEmptyCategories = false;
                        grid.GetRowForItem(item).IsSelected = true;
                    }
                }
            }
            if (!noEmptyCategories || GridViewExtensions.HasErrors(grid))
            {
                return true;
            }
            return false;
        }
        private void btnCookingSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            RadGridView grid = CookingGridView;

            // Test for edits in progress
            if (CookingHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // CookingCleanUp removes the deleted group IDs from Cooking programs before the
            // remaining groups are written.
            if (deletedIDs.Count > 0)
            {
                CookingCleanUp();
                deletedIDs.Clear();
            }

            // Database save code.
            List<DBReadyCookingGroup> removeNewGroups = new List<DBReadyCookingGroup>();
            for (int i = 0; i < grid.Items.Count; i++)
            {
                CookingGroup group = grid.Items[i] as CookingGroup;
                if (!(string.IsNullOrWhiteSpace(group.Name)))
                {
                    removeNewGroups.Add(new DBReadyCookingGroup(group));
                }
            }
            Repository.Instance.TTDatabase.SaveCookingGroups(removeNewGroups);
            Repository.Instance.CookingGroups = null;
            // Every cooking item left in the repository is written, not only items reachable from
            // grid rows. Items removed by CookingGridView_Deleting are therefore absent from this
            // list. The capacity of 500 is only a preallocation.
            List<DBReadyCookingItem> removeNewItems = new List<DBReadyCookingItem>(500);
            foreach (var item in Repository.Instance.CookingItems)
            {
                removeNewItems.Add(new DBReadyCookingItem(item));
            }
            Repository.Instance.TTDatabase.SaveCookingItems(removeNewItems);
            foreach (Program program in Repository.Instance.Programs)
            {
                // Only Cooking programs reference cooking group IDs, matching the filter in
                // CookingCleanUp.
                if (program.ProgramMemberType == MemberType.Cooking)
                {
                    program.ProgramElements = program.ProgramElements; // to update the name
                }
            }
            ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms = Repository.Instance.TTDatabase.GetCalendarPrograms();

            DataGridIsDirty = false;
            configDirty = false;
            grid.SortDescriptors.Clear();
        }
        /// <summary>
        /// Follows the same steps as RemoveChecklistFromPrograms, but for Cooking-type programs and
        /// calendar programs holding group IDs. For example, a program with {2, 5} and deleted IDs
        /// {5, 8} becomes {2}. Whole lists are written only for the kinds that changed.
        /// </summary>
        private void CookingCleanUp()
        {
            bool prgsSaveRequired = false;
            bool calPrgsSaveRequired = false;
            short[] idsToDelete = deletedIDs.ToArray();
            for (int i = 0; i < Repository.Instance.Programs.Count; i++)
            {
                var program = Repository.Instance.Programs[i];
                if (program.ProgramMemberType == MemberType.Cooking && program.ProgramElements != null)
                {
                    if (Array.Exists(program.ProgramElements, groupId => Array.Exists(idsToDelete, id => id == groupId)))
                    {
                        prgsSaveRequired = true;
                        var ids = program.ProgramElements.Where(id => !Array.Exists(idsToDelete, groupId => groupId == id)).ToArray();
                        program.ProgramElements = ids;
                    }
                } 
            }
            for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
            {
                var calPrg = Repository.Instance.CalendarPrograms[i];
                if (calPrg.ProgramMemberType == MemberType.Cooking && calPrg.ProgramElements != null)
                {
                    if (Array.Exists(calPrg.ProgramElements, groupId => Array.Exists(idsToDelete, id => id == groupId)))
                    {
                        calPrgsSaveRequired = true;
                        var ids = calPrg.ProgramElements.Where(id => !Array.Exists(idsToDelete, groupId => groupId == id)).ToArray();
                        calPrg.ProgramElements = ids;
                    }
                }
            }
            if (prgsSaveRequired)
            {
                List<DBReadyProgram> remainNewPrgs = new List<DBReadyProgram>();
                for (int i = 0; i < Repository.Instance.Programs.Count; i++)
                {
                    var local = Repository.Instance.Programs[i];
                    remainNewPrgs.Add(new DBReadyProgram(local));
                }
                Repository.Instance.TTDatabase.SavePrograms(remainNewPrgs, true);
            }
            if (calPrgsSaveRequired)
            {
                List<DBReadyCalendarProgram> remainNewCalPrgs = new List<DBReadyCalendarProgram>();
                for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
                {
                    var local = Repository.Instance.CalendarPrograms[i];
                    remainNewCalPrgs.Add(new DBReadyCalendarProgram(local));
                }
                Repository.Instance.TTDatabase.SaveCalendarPrograms(remainNewCalPrgs, true);
            }
        }
        /// <summary>
        /// Both caches are set to null because deleting a group also removes its items from
        /// CookingItems in memory, so the item cache no longer matches the database.
        /// </summary>
        private void btnCookingUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            Repository.Instance.CookingItems = null;
            Repository.Instance.CookingGroups = null;
            deletedIDs.Clear();

            DataGridIsDirty = false;
            configDirty = false;
            genSettingsDirty = false;
            CookingGridView.SortDescriptors.Clear();
            VerifyRowLimit(CookingGridView);
        }
        /// <summary>
        /// Will remove all items that belong to dynamic group before removing group.
        /// </summary>
        private void CookingGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            var grid = sender as RadGridView;
            foreach (CookingGroup grp in e.Items)
            {
                // Cooking items are matched by SmallID against the group's Items array. For
                // example, a group with Items {4, 5} removes every cooking item whose SmallID is 4
                // or 5 before the group's own ID is queued.
                Repository.Instance.CookingItems.RemoveAll(cItem => Array.Exists(grp.Items, id => id == cItem.SmallID));
                deletedIDs.Add(grp.SmallID);
            }
            GridView_Deleting(grid, null);
        }
        /// <summary>
        /// Uses the same click-to-edit pattern as the checklist text box, opening
        /// CookingItemsDialog for the row's group. The result is applied only when the dialog
        /// returns true.
        /// </summary>
        private void CookingTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox textBoxValue = sender as TextBox;
            if (textBoxValue == null)
            {
                return;
            }
            GridViewRow row = textBoxValue.ParentOfType<GridViewRow>();
            if (row == null)
            {
                return;
            }
            CookingGroup grp = row.Item as CookingGroup;
            if (grp == null)
            {
                return;
            }

            // OpenCookingItemsDialog
            CookingItemsDialog dialog = new CookingItemsDialog(grp);
            dialog.ShowDialog(Application.Current.MainWindow, true);
            if (dialog.DialogResult == true)
            {
                grp.Items = dialog.ElementsArray;
            }
            else
            {
                grp.Items = grp.Items;
            }
        }
        /// <summary>
        /// The same pass-through keys as the checklist text box. Any other key opens the cooking
        /// items dialog.
        /// </summary>
        private void CookingTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
            {
                CookingTextBox_PreviewMouseLeftButtonDown(sender, null);
            }
        }
        #endregion
        #region CoolGroups

        /// <summary>
        /// Same insert sequence as the cooking grid: validate, try BeginInsert twice, then fall
        /// back to AddNew with BeginEdit, and finally check the row limit.
        /// </summary>
        private void btnCoolGroupsNew_Click(object sender, RoutedEventArgs e)
        {
            RadGridView grid = CoolGridView;
            if (CoolHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before adding new row.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (!grid.BeginInsert())
            {
                grid.Focus();
                if (!grid.BeginInsert())
                {
                    grid.Items.AddNew();
                    grid.BeginEdit();
                }
            }
            grid.CurrentColumn = grid.Columns[0];
            VerifyRowLimit(grid);
        }

        /// <summary>
        /// Tests for errors that the DataAnnotations doesn't perform.
        /// Returns true if any errors exist.
        /// </summary>
        private bool CoolHasErrors(RadGridView grid)
        {
            bool noEmptyCategories = true;
            if (grid.Items.IsAddingNew)
            {
                grid.Items.CommitNew();
            }
            else if (grid.Items.IsEditingItem)
            {
                grid.Items.CommitEdit();
            }
            // These rules run only against the row still in edit mode. Rows committed earlier are
            // screened again at save time by the filter in SaveCoolingGroups.
            if (grid.RowInEditMode != null)
            {
                var item = grid.RowInEditMode.Item;
                grid.RowInEditMode.CommitEdit();
                var coolGrp = item as BRADEVAN.CoolingGroup;
                if (coolGrp != null)
                {
                    // Times are compared in minutes, hours * 60 + mins. For example, 2 h 0 m gives
                    // 120, so a 1 h 30 m total (90) against a 2 h stage 1 (120) is rejected. Hot
                    // food must fall from the start temperature to stage 1 and then to the final
                    // temperature, stage 1 must last at least one minute, and the total time must
                    // cover stage 1. Room and Hot_1Stage need a total of at least one minute.
                    if (coolGrp.Name == null || coolGrp.Name.Trim() == ""
                        || (coolGrp.FoodTemp == FoodTemp.Hot_2Stage && coolGrp.Stage1Temp > coolGrp.MinStartTemp)
                        || (coolGrp.FoodTemp == FoodTemp.Hot_2Stage && coolGrp.FinalTemp > coolGrp.Stage1Temp)
                        || (coolGrp.FoodTemp == FoodTemp.Hot_2Stage && (coolGrp.Stage1Hours * 60 + coolGrp.Stage1Mins) < 1)
                        || (coolGrp.FoodTemp == FoodTemp.Hot_2Stage && (coolGrp.TotalHours * 60 + coolGrp.TotalMins) < (coolGrp.Stage1Hours * 60 + coolGrp.Stage1Mins))
                        || (coolGrp.FoodTemp == FoodTemp.Hot_1Stage && coolGrp.FinalTemp > coolGrp.MinStartTemp)
                        || (coolGrp.FoodTemp == FoodTemp.Room || coolGrp.FoodTemp == FoodTemp.Hot_1Stage) && (coolGrp.TotalHours * 60 + coolGrp.TotalMins) < 1
                       )
                    {
                        noEmptyCategories = false;
                        grid.GetRowForItem(item).IsSelected = true;
                    }
                }
            }
            if (!noEmptyCategories || GridViewExtensions.HasErrors(grid))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike the other save handlers, deletion cleanup and the write both happen inside
        /// SaveCoolingGroups. Dirty flags, the sort, the cooling group cache and the calendar
        /// programs are then reset in that order.
        /// </summary>
        private void btnCoolGroupsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            RadGridView grid = CoolGridView;

            // Test for edits in progress
            if (CoolHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Database save code.
            SaveCoolingGroups();

            DataGridIsDirty = false;
            configDirty = false;
            grid.SortDescriptors.Clear();
            deletedIDs.Clear();

            Repository.Instance.CoolingGroups = null;
            // Multi programs get the same ProgramElements self-assignment as after a checklist
            // save. Cooking programs are not touched here.
            foreach (Program program in Repository.Instance.Programs)
            {
                if (program.ProgramMemberType == MemberType.Multi)
                {
                    program.ProgramElements = program.ProgramElements; // to update the name
                }
            }
            ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms = Repository.Instance.TTDatabase.GetCalendarPrograms();
        }
        /// <summary>
        /// When deletions are pending, RemoveCoolingGroupsFromPrograms runs first, and deletedIDs
        /// is cleared either way. Grid rows then pass a name and total-time check before the food
        /// temperature rules below.
        /// </summary>
        private void SaveCoolingGroups()
        {
            if (deletedIDs.Count > 0)
            {
                RemoveCoolingGroupsFromPrograms();
            }
            deletedIDs.Clear();
            RadGridView grid = CoolGridView;

            List<DBReadyCoolingGroup> removeNew = new List<DBReadyCoolingGroup>();

            for (int i = 0; i < grid.Items.Count; i++)
            {
                BRADEVAN.CoolingGroup group = grid.Items[i] as BRADEVAN.CoolingGroup;
                // Total time is hours times 60 plus minutes and must exceed zero. For example, 0 h
                // 0 m gives 0 and the group is skipped, while 1 h 0 m gives 60 and it continues to
                // the temperature checks.
                if (!(String.IsNullOrWhiteSpace(group.Name)) && (group.TotalHours * 60 + group.TotalMins) > 0)
                {
                    // Room groups need only a name and a total time above zero. Hot_1Stage needs
                    // the start temperature strictly above the final one; Hot_2Stage needs start >=
                    // stage 1 >= final, a stage 1 time above zero and a total time no shorter than
                    // stage 1. Groups that fail are left out of the save instead of blocking it.
                    if (group.FoodTemp == FoodTemp.Room || (group.FoodTemp == FoodTemp.Hot_1Stage && group.MinStartTemp > group.FinalTemp)
                        || (group.FoodTemp == FoodTemp.Hot_2Stage && group.MinStartTemp >= group.Stage1Temp && group.Stage1Temp >= group.FinalTemp &&
                            (group.Stage1Hours * 60 + group.Stage1Mins) > 0 && (group.TotalHours * 60 + group.TotalMins) >= (group.Stage1Hours * 60 + group.Stage1Mins)))
                    {
                        removeNew.Add(new DBReadyCoolingGroup(group));
                    }
                }
            }
            // The database receives only the groups that passed both filters. Groups that fail
            // stay in the grid but are not written.
            Repository.Instance.TTDatabase.SaveCoolingGroups(removeNew);
        }
        #endregion
    }
}
