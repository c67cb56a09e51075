/*
 * Backs the items grid of the temperature-taking page: adding, validating, pasting, deleting,
 * saving and undoing food items. Deleting a row only records the item's name and SmallID in page
 * fields (dirtyValues, deletedIDs, deletedNames). On save, those records drive the database work:
 * the IDs are stripped from equipment, tilt sets, cooking and cooling groups and one-item groups,
 * the changed collections and then the items are written, and report filters are checked. Undo
 * drops the cached repository collections and clears the same fields. The save, new-row and paste
 * paths share the dirty flags genSettingsDirty, configDirty and DataGridIsDirty.
 */
namespace GARLALIX
{
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using BRADEVAN;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;
    using Telerik.Windows.Data;

    public partial class TempTaking : Page, System.ComponentModel.INotifyPropertyChanged, ITrackDataGridChanges, ITrackDynamicReplicateChanges
    {
        /// <summary>
        /// Clears a validation error on a tilt-set numeric box once its row's duration is long
        /// enough. For example, Hours 0 and Mins 6 clears the error, while Hours 0 and Mins 5
        /// leaves it. Nothing happens when the box has no error, no parent GridViewRow, or a row
        /// item that is not a TiltSet.
        /// </summary>
        private void VerifyTiltNudValidation(RadNumericUpDown nud)
        {
            if (nud != null)
            {
                if (Validation.GetHasError(nud))
                {
                    var parentRow = nud.ParentOfType<GridViewRow>();
                    if (parentRow == null)
                    {
                        return;
                    }

                    var ts = parentRow.Item as TiltSet;
                    if (ts == null)
                    {
                        return;
                    }

                    if (ts.Hours > 0 || ts.Mins > 5)
                    {
                        Validation.ClearInvalid(nud.GetBindingExpression(RadNumericUpDown.ValueProperty));
                    }
                }
            }
        }

        /// <summary>
        /// A change to the temperature-method setting marks both the general settings and the grid
        /// as dirty. Committing any open row edit stores the pending cell values before a later
        /// save reads the grid.
        /// </summary>
        private void chxTempMethod_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            genSettingsDirty = true;
            this.DataGridIsDirty = true;
            if (ItemsGridView.RowInEditMode != null)
            {
                ItemsGridView.CommitRowEdit(ItemsGridView.RowInEditMode);
            }
        }
        
        /// <summary>
        /// Pending edits are validated and committed first, so a new row is never added beside an
        /// invalid one. If BeginInsert fails, the grid is focused and insert is tried again. As a
        /// last resort, a new item is added to the collection directly and put into edit mode.
        /// </summary>
        private void btnItemsNew_Click(object sender, RoutedEventArgs e)
        {
            var dataControl = ItemsGridView;
            if (ItemsHasErrors(dataControl))
            {
                MyMessageBox.Show("Please correct errors before adding new row.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (!dataControl.BeginInsert())
            {
                dataControl.Focus();
                if (!dataControl.BeginInsert())
                {
                    dataControl.Items.AddNew();
                    dataControl.BeginEdit();
                }
            }
            // Places the cursor in the first column of the new row, then lets VerifyRowLimit react
            // to the new row count.
            dataControl.CurrentColumn = dataControl.Columns[0];
            VerifyRowLimit(dataControl);
        }

        /// <summary>
        /// Commits any pending add or edit, both on the item collection and on the visible edited
        /// row, and then checks it. Returns true when the edited FoodItem has a blank name, when
        /// its name is shared (for example, two entries named "Soup" give a count of 2), or when
        /// the grid reports errors. As a side effect, the offending row is selected.
        /// </summary>
        private bool ItemsHasErrors(RadGridView grid)
        {
            // Starts true and is set to false when a name problem is found; false means the check
            // failed.
            bool namesDontMatch = true;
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
                var rowInEditModeItem = grid.RowInEditMode.Item;
                // The item is captured before committing, because RowInEditMode no longer points
                // at it after the commit.
                grid.RowInEditMode.CommitEdit();
                if (rowInEditModeItem is FoodItem && (string.IsNullOrWhiteSpace(((FoodItem)rowInEditModeItem).Name) ||
                    Repository.Instance.Items.Where(usr => usr.Name == ((FoodItem)rowInEditModeItem).Name).Count() > 1))
                {
                    namesDontMatch = false;
                    (grid.GetRowForItem(rowInEditModeItem as FoodItem) as RadRowItem).IsSelected = true;
                }
            }

            if (!namesDontMatch || grid.HasErrors())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the general settings, the item grid, or both. When only the general settings are
        /// dirty and configDirty is false, the method returns after saving them and skips grid
        /// validation and the item save.
        /// </summary>
        private void btnItemsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            if (this.genSettingsDirty) // save general settings
            {
                Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, true);
                this.genSettingsDirty = false;
                this.DataGridIsDirty = false;
                if (!this.configDirty)
                {
                    return;
                }
            }

            var grid = ItemsGridView;
            if (ItemsHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            
            // Rows with a blank name are left out of the saved list. Every row still takes part in
            // the dirtyValues pruning below.
            List<DBReadyFoodItem> items = new List<DBReadyFoodItem>();
            for (int i = 0; i < grid.Items.Count; i++)
            {
                var item = grid.Items[i] as FoodItem;

                if (!string.IsNullOrWhiteSpace(item.Name))
                {
                    items.Add(new DBReadyFoodItem(item));
                }

                // Drops each recorded change whose current value is still an item name; the loop
                // runs backwards so that RemoveAt does not shift entries it has yet to visit.
                // Whatever remains refers to names that no longer exist, such as deleted or
                // renamed items.
                for (int j = dirtyValues.Count - 1; j >= 0; j--)
                {
                    if (dirtyValues[j].CurrentValue == item.Name)
                    {
                        dirtyValues.RemoveAt(j);
                    }
                }
            }
            SaveItems(items);
            DataGridIsDirty = false;
            this.configDirty = false;
            grid.SortDescriptors.Clear();
            deletedIDs.Clear();
            // The Items.Count reads below depend on the getter returning a collection again after
            // this null assignment.
            Repository.Instance.Items = null;
            // Assigns these properties to themselves so their setters run again after the item
            // list changes. The same is done for tilt sets and for the elements of Cooking,
            // Cooling and CCP1 programs.
            foreach (var eq in Repository.Instance.Equipment)
            {
                eq.Items = eq.Items;
            }
            foreach (var ts in Repository.Instance.TiltSets)
            {
                ts.Items = ts.Items;
            }
            foreach (var pgm in Repository.Instance.Programs)
            {
                if (pgm.ProgramMemberType == MemberType.Cooking || pgm.ProgramMemberType == MemberType.Cooling || pgm.ProgramMemberType == MemberType.CCP1)
                {
                    pgm.ProgramElements = pgm.ProgramElements;
                }
            }
            // The reminder appears at most once, because newItemMsgShown is never reset here, and
            // not at all when MainWindow.IsVELTADOR is set. prevItemCount becomes the baseline for
            // the next save's comparison.
            if (Repository.Instance.Items.Count > prevItemCount && !MainWindow.IsVELTADOR && !newItemMsgShown)
            {
                newItemMsgShown = true;
                MyMessageBox.Show("NOTE: New items added here must also be added to a Program before they will download to the handheld device.", "Item Definitions", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            prevItemCount = Repository.Instance.Items.Count;

            // if some values didn't make it to items list, verify filters
            if (dirtyValues.Count > 0)
            {
                // Finds the report templates that have a filter on the "Item" column. Those
                // templates then get the leftover changed names through UpdateDistinctFilters.
                var templates = from t in Repository.Instance.ReportTemplates
                                where t.FilterSettings != null
                                    && t.FilterSettings.Where(s => s.ColumnUniqueName == "Item").Count() > 0
                                select t;
                if (templates.Count() > 0)
                {
                    foreach (var t in templates)
                    {
                        t.UpdateDistinctFilters("Item", dirtyValues);
                    }
                    MyMessageBox.Show("One or more reports currently filter on item name (i.e. Item/Question column). Please visit the Reports section to ensure your changes have not had an unintended effect on current reports.", "Check Reports", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                dirtyValues.Clear();
            }

            this.keypadMessageShown = false;
        }

        /// <summary>
        /// Deleted IDs are removed from the dependent collections before the item list itself is
        /// written. Both deletion lists are cleared even when nothing was deleted.
        /// </summary>
        private void SaveItems(List<DBReadyFoodItem> items)
        {
            if (deletedIDs.Count > 0)
            {
                RemoveItemFromEquipmentAndTilts();
                // Writes a trace entry naming the logged-in user and every deleted item name, with
                // singular or plural wording chosen by the count.
                App.Logger.Log(LogLevel.Trace, "The following item" + (deletedIDs.Count > 1 ? "s were" : " was") + " deleted from the Temp-Taker® app by " + Repository.Instance.LoggedInUser.Name + ": " + string.Join(", ", deletedNames));
            }

            deletedIDs.Clear();
            deletedNames.Clear();
            // send modified items collection to database
            Repository.Instance.TTDatabase.SaveItems(items);
        }

        /// <summary>
        /// Removes the deleted item IDs from every collection that refers to items, and tracks
        /// which collections changed. Only those changed collections are written back, each as its
        /// full list. Order is kept when filtering, and each changed object gets a new array, so
        /// its setter runs.
        /// </summary>
        private void RemoveItemFromEquipmentAndTilts()
        {
            bool saveEquipment = false;
            bool saveTiltSets = false;
            bool saveDynamicTilts = false;
            bool saveCookingGroups = false;
            bool saveDynamicCooking = false;
            bool saveCoolingGroups = false;
            bool saveDynamicCooling = false;
            bool deleteOneItemGroups = false;
            // Takes a snapshot of deletedIDs, which every filter below matches against.
            short[] idsToDelete = deletedIDs.ToArray();

            // remove item from equipment object, if exists
            for (int i = 0; i < Repository.Instance.Equipment.Count; i++)
            {
                var equip = Repository.Instance.Equipment[i];
                if (equip.Items != null)
                {
                    if (Array.Exists(equip.Items, id => Array.Exists(idsToDelete, itemId => itemId == id)))
                    {
                        saveEquipment = true;
                        var arr = equip.Items.Where(id => !Array.Exists(idsToDelete, itemId => itemId == id)).ToArray();
                        equip.Items = arr;
                    }
                }
            }

            // remove item from tilt set object, if exists
            for (int i = 0; i < Repository.Instance.TiltSets.Count; i++)
            {
                var tiltSet = Repository.Instance.TiltSets[i];
                if (tiltSet.Items != null)
                {
                    if (Array.Exists(tiltSet.Items, id => Array.Exists(idsToDelete, itemId => itemId == id)))
                    {
                        saveTiltSets = true;
                        var arr = tiltSet.Items.Where(id => !Array.Exists(idsToDelete, itemId => itemId == id)).ToArray();
                        tiltSet.Items = arr;
                    }
                }
            }

            for (int i = 0; i < Repository.Instance.DynamicTiltGroups.Count; i++)
            {
                var dynamicTilt = Repository.Instance.DynamicTiltGroups[i];
                if (dynamicTilt.Items != null)
                {
                    if (Array.Exists(dynamicTilt.Items, id => Array.Exists(idsToDelete, itemId => itemId == id)))
                    {
                        saveDynamicTilts = true;
                        var arr = dynamicTilt.Items.Where(id => !Array.Exists(idsToDelete, itemId => itemId == id)).ToArray();
                        dynamicTilt.Items = arr;
                    }
                }
            }

            // Cooking groups refer to cooking items by the cooking item's own SmallID, not by the
            // food item ID. Example: deleting item 7, whose cooking items have SmallIDs 31 and 32,
            // removes those two cooking items and strips 31 and 32 from the groups.
            var smallIdsToDelete = (from ci in Repository.Instance.CookingItems
                                    where Array.Exists(idsToDelete, itemId => itemId == ci.ItemID)
                                    select ci.SmallID)
                                .ToArray();
            if (smallIdsToDelete.Length > 0) // if item is in cooking items - also remove cooking items
            {
                Repository.Instance.CookingItems.RemoveAll(itm => Array.Exists(smallIdsToDelete, id => id == itm.SmallID));
                for (int i = 0; i < Repository.Instance.CookingGroups.Count; i++)
                {
                    var group = Repository.Instance.CookingGroups[i];
                    if (group.Items != null)
                    {
                        if (Array.Exists(group.Items, id => Array.Exists(smallIdsToDelete, itemId => itemId == id)))
                        {
                            saveCookingGroups = true;
                            var arr = group.Items.Where(id => !Array.Exists(smallIdsToDelete, itemId => itemId == id)).ToArray();
                            group.Items = arr;
                        }
                    }
                }

                for (int i = 0; i < Repository.Instance.DynamicCookingGroups.Count; i++)
                {
                    var group = Repository.Instance.DynamicCookingGroups[i];
                    if (group.Items != null)
                    {
                        if (Array.Exists(group.Items, id => Array.Exists(smallIdsToDelete, itemId => itemId == id)))
                        {
                            saveDynamicCooking = true;
                            var arr = group.Items.Where(id => !Array.Exists(smallIdsToDelete, itemId => itemId == id)).ToArray();
                            group.Items = arr;
                        }
                    }
                }
            }

            // Cooling groups and dynamic cooling groups hold food item IDs directly, like
            // equipment and tilt sets.
            for (int i = 0; i < Repository.Instance.CoolingGroups.Count; i++)
            {
                var group = Repository.Instance.CoolingGroups[i];
                if (group.Items != null)
                {
                    if (Array.Exists(group.Items, id => Array.Exists(idsToDelete, itemId => itemId == id)))
                    {
                        saveCoolingGroups = true;
                        var arr = group.Items.Where(id => !Array.Exists(idsToDelete, itemId => itemId == id)).ToArray();
                        group.Items = arr;
                    }
                }
            }

            for (int i = 0; i < Repository.Instance.DynamicCoolingGroups.Count; i++)
            {
                var group = Repository.Instance.DynamicCoolingGroups[i];
                if (group.Items != null)
                {
                    if (Array.Exists(group.Items, id => Array.Exists(idsToDelete, itemId => itemId == id)))
                    {
                        saveDynamicCooling = true;
                        var arr = group.Items.Where(id => !Array.Exists(idsToDelete, itemId => itemId == id)).ToArray();
                        group.Items = arr;
                    }
                }
            }

            // A one-item group tied to a deleted item is removed as a whole, not filtered.
            if (Repository.Instance.OneItemGroups.Any(grp => Array.Exists(idsToDelete, id => id == grp.ItemID)))
            {
                deleteOneItemGroups = true;
                Repository.Instance.OneItemGroups.RemoveAll(grp => Array.Exists(idsToDelete, id => id == grp.ItemID));
            }

            // save tilt sets if any were modified
            if (saveTiltSets)
            {
                List<DBReadyTiltSet> dbTilts = new List<DBReadyTiltSet>();
                for (int i = 0; i < Repository.Instance.TiltSets.Count; i++)
                {
                    dbTilts.Add(new DBReadyTiltSet(Repository.Instance.TiltSets[i]));
                }
                Repository.Instance.TTDatabase.SaveTiltSets(dbTilts);
            }

            // save equipment object if any were modified
            if (saveEquipment)
            {
                List<DBReadyEquipment> list = new List<DBReadyEquipment>();
                for (int i = 0; i < Repository.Instance.Equipment.Count; i++)
                {
                    list.Add(new DBReadyEquipment(Repository.Instance.Equipment[i]));
                }
                Repository.Instance.TTDatabase.SaveEquipment(list);
            }

            // save cooking groups if any were modified
            if (saveCookingGroups)
            {
                List<DBReadyCookingGroup> list = new List<DBReadyCookingGroup>();
                for (int i = 0; i < Repository.Instance.CookingGroups.Count; i++)
                {
                    list.Add(new DBReadyCookingGroup(Repository.Instance.CookingGroups[i]));
                }
                Repository.Instance.TTDatabase.SaveCookingGroups(list);
            }

            // save dynamic tilt groups if any were modified
            if (saveDynamicTilts)
            {
                List<DBReadyDynamicTiltGroup> list = new List<DBReadyDynamicTiltGroup>();
                for (int i = 0; i < Repository.Instance.DynamicTiltGroups.Count; i++)
                {
                    list.Add(new DBReadyDynamicTiltGroup(Repository.Instance.DynamicTiltGroups[i]));
                }
                Repository.Instance.TTDatabase.SaveDynamicTiltGroups(list, true);
            }

            // save dynamic cooking groups if any were modified
            if (saveDynamicCooking)
            {
                List<DBReadyDynamicCookingGroup> list = new List<DBReadyDynamicCookingGroup>();
                for (int i = 0; i < Repository.Instance.DynamicCookingGroups.Count; i++)
                {
                    list.Add(new DBReadyDynamicCookingGroup(Repository.Instance.DynamicCookingGroups[i]));
                }
                Repository.Instance.TTDatabase.SaveDynamicCookingGroups(list, true);
            }

            // save cooling groups if any were modified
            if (saveCoolingGroups)
            {
                List<DBReadyCoolingGroup> list = new List<DBReadyCoolingGroup>();
                for (int i = 0; i < Repository.Instance.CoolingGroups.Count; i++)
                {
                    list.Add(new DBReadyCoolingGroup(Repository.Instance.CoolingGroups[i]));
                }
                Repository.Instance.TTDatabase.SaveCoolingGroups(list);
            }

            // save dynamic cooling groups if any were modified
            if (saveDynamicCooling)
            {
                List<DBReadyDynamicCoolingGroup> list = new List<DBReadyDynamicCoolingGroup>();
                for (int i = 0; i < Repository.Instance.DynamicCoolingGroups.Count; i++)
                {
                    list.Add(new DBReadyDynamicCoolingGroup(Repository.Instance.DynamicCoolingGroups[i]));
                }
                Repository.Instance.TTDatabase.SaveDynamicCoolingGroups(list, true);
            }

            if (deleteOneItemGroups)
            {
                Repository.Instance.TTDatabase.SaveOneItemGroups(Repository.Instance.OneItemGroups.ToList(), true);
            }

            // Programs and calendar programs are rebuilt and saved only when one-item groups or
            // any dynamic group changed. Edits to plain cooking groups, cooling groups, tilt sets
            // or equipment alone do not trigger this step.
            if (deleteOneItemGroups || saveDynamicTilts || saveDynamicCooking || saveDynamicCooling)
            {
                Repository.Instance.UpdateProgramItemElements();
                List<DBReadyProgram> data = new List<DBReadyProgram>(Repository.Instance.Programs.Count);
                foreach (Program pgm in Repository.Instance.Programs)
                {
                    data.Add(new DBReadyProgram(pgm));
                }
                Repository.Instance.TTDatabase.SavePrograms(data, true);

                List<DBReadyCalendarProgram> calendar = new List<DBReadyCalendarProgram>(Repository.Instance.CalendarPrograms.Count);
                foreach (CalendarProgram day in Repository.Instance.CalendarPrograms)
                {
                    calendar.Add(new DBReadyCalendarProgram(day));
                }
                Repository.Instance.TTDatabase.SaveCalendarPrograms(calendar, true);
            }
        }

        /// <summary>
        /// Discards unsaved work by nulling the cached GlobalSettings and Items in the repository.
        /// It also resets the dirty flags, the recorded deletions and changed values, the keypad
        /// flag and the sort order.
        /// </summary>
        private void btnItemsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            Repository.Instance.GlobalSettings = null;
            Repository.Instance.Items = null;
            deletedIDs.Clear();
            this.DataGridIsDirty = false;
            this.configDirty = false;
            this.genSettingsDirty = false;
            this.dirtyValues.Clear();
            this.keypadMessageShown = false;
            ItemsGridView.SortDescriptors.Clear();
            VerifyRowLimit(ItemsGridView);
        }

        /// <summary>
        /// Runs for each cell during a paste. It marks the grid dirty, enforces the row limit on
        /// new rows, and keeps the zone and input-type columns from being overwritten by pasted
        /// text.
        /// </summary>
        private void ItemsGridView_PastingCellClipboardContent(object sender, GridViewCellClipboardEventArgs e)
        {
            RadGridView grid = sender as RadGridView;
            if (grid == null)
            {
                return;
            }
            this.DataGridIsDirty = true;

            DataItemCollection collection = (sender as RadGridView).Items;
            if (collection == null)
            {
                return;
            }

            // The first cell of a paste fixes the reference item. ItemsGridView_Pasted clears it
            // when the paste ends, so each paste starts with a fresh capture.
            if (this.pasteOriginalItem == null)
            {
                this.pasteOriginalItem = e.Cell.Item as FoodItem;
            }

            // do not allow new rows to exceed limit
            if (collection.Count > MainWindow.RowLimits[grid.Tag.ToString()] && collection.IsAddingNew)
            {
                e.Cancel = true;
                collection.CancelNew();
            }
            else if (collection.IsAddingNew)
            {
                // A pending new row is committed so the pasted value goes into a stored item.
                collection.CommitNew(); // fixed crash when pasting row with no items in grid
                grid.CommitRowEdit(grid.RowInEditMode);
            }

            if (!e.Cancel && e.Cell.Column.UniqueName == "ItemName")
            {
                // A pasted name is passed through ValidatePaste before use. The target row also
                // takes its zones and input type from the reference item.
                e.Value = ValidateCharactersTextBoxBehavior.ValidatePaste((e.Value).ToString());
                var item = e.Cell.Item as FoodItem;
                if (item != null && this.pasteOriginalItem != null)
                {
                    item.AssignedZones = this.pasteOriginalItem.AssignedZones;
                    item.InputType = this.pasteOriginalItem.InputType;
                }
            }
            else if (!e.Cancel && e.Cell.Column.UniqueName == "AssignedZonesStr")
            {
                // Pasted zone and input-type text is replaced with the reference item's values.
                // For example, pasting three rows starting over row A gives all three rows A's
                // zones and input type.
                if (this.pasteOriginalItem != null)
                {
                    e.Value = this.pasteOriginalItem.AssignedZonesStr;
                }
            }
            else if (!e.Cancel && e.Cell.Column.UniqueName == "InputType")
            {
                if (this.pasteOriginalItem != null)
                {
                    e.Value = this.pasteOriginalItem.InputType;
                }
            }

            VerifyRowLimit(grid);
        }

        private void ItemsGridView_Pasted(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            this.pasteOriginalItem = null;
        }

        /// <summary>
        /// Records the items being deleted so the next save can remove them from the database and
        /// from dependent groups. The database itself is not touched here.
        /// </summary>
        private void ItemsGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            RadGridView grid = sender as RadGridView;
            // For Subway configurations, any delete is refused while the grid holds at most
            // SUBWAY_REPORT_ITEM_COUNT rows. The check uses only the row count, not which rows are
            // selected.
            if (Repository.Instance.Configuration.IsSubway && grid.Items.Count <= SUBWAY_REPORT_ITEM_COUNT)
            {
                MyMessageBox.Show("The first " + TempTaking.SUBWAY_REPORT_ITEM_COUNT.ToString() + " items are used to populate the Subway Food Temperature Recording Log and cannot be deleted.", "Invalid Operation", MessageBoxButton.OK, MessageBoxImage.Hand);
                e.Cancel = true;
                return;
            }

            // Each item with a label type and Prep-Pal enabled asks for confirmation. One Cancel
            // aborts the whole deletion before anything is recorded.
            foreach (FoodItem item in e.Items)
            {
                if (Repository.Instance.GlobalSettings.PrepPalEnabled && item.LabelType > LabelTemplateType.None
                    && MyMessageBox.Show("Deleting this item will also remove it from the Prep-Pal® app. Are you sure you wish to proceed?", "Important", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            foreach (FoodItem item in e.Items)
            {
                // Records a change from the item's name to null, so the save's report-filter check
                // sees the name as gone. The SmallID and name go to deletedIDs and deletedNames
                // for the dependent cleanup and the trace log.
                dirtyValues.Add(new ModifiedValue(item.Name, null));
                deletedIDs.Add(item.SmallID);
                deletedNames.Add(item.Name);
            }
            GridView_Deleting(grid, null);
        }
    }
}
