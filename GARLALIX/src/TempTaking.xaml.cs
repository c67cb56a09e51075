/*
 * Handles the equipment and tilt-set grids on this page: undo, save, row validation, paste, delete
 * and the dialog that assigns food items to a row. Deleting handlers record row SmallIDs in the
 * shared deletedIDs list; the save methods use that list to strip those IDs from multi-member
 * programs before writing the grid rows to TTDatabase, and both save and undo clear it. The dirty
 * flags DataGridIsDirty, configDirty, genSettingsDirty and ItemsCollectionIsDirty are set by edits
 * and reset by save or undo. Each save first commits any pending row edit through the HasErrors
 * checks, so validation has to run before the grid's Items are read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BRADEVAN;
using Telerik.Windows.Controls;
using System.Windows.Interop;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.ScheduleView;
using Telerik.Windows.Data;
using System.Windows.Threading;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for TempTaking.xaml
    /// </summary>
    public partial class TempTaking : Page, INotifyPropertyChanged, ITrackDataGridChanges, ITrackDynamicReplicateChanges
    {
        #region Equipment grid events
        #region Button Events

        /// <summary>
        /// Discards unsaved equipment edits by setting the repository's GlobalSettings and
        /// Equipment to null, dropping recorded deletions and resetting every dirty flag.
        /// </summary>
        private void btnEquipmentUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            Repository.Instance.GlobalSettings = null;
            Repository.Instance.Equipment = null;
            deletedIDs.Clear();

            DataGridIsDirty = false;
            configDirty = false;
            genSettingsDirty = false;
            // Items is set to null only when it was marked changed, for example by a zone change
            // in EquipmentGridView_CellEditEnded, so unchanged item data is left in place.
            if (ItemsCollectionIsDirty)
            {
                Repository.Instance.Items = null;
            }
            ItemsCollectionIsDirty = false;
            EquipmentGridView.SortDescriptors.Clear();

            //re-enable auto-row generation after an item is deleted
            VerifyRowLimit(EquipmentGridView);
        }

        /// <summary>
        /// General settings are saved first; if nothing else changed (configDirty false) the method
        /// returns there and skips equipment validation. Otherwise it validates, saves equipment
        /// and, when marked changed, the full item list, then resets flags, sets Equipment to null
        /// and re-reads calendar programs from the database.
        /// </summary>
        private void btnEquipmentSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            if (genSettingsDirty)
            {
                Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, true);
                genSettingsDirty = false;
                DataGridIsDirty = false;

                if (!configDirty)
                {
                    return;
                }
            }

            var equipmentGrid = EquipmentGridView;

            // EquipmentHasErrors also commits the pending new or edited row, which must happen
            // before SaveEquipment reads the grid rows.
            if (EquipmentHasErrors(equipmentGrid))
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            SaveEquipment();

            // Every item in the repository is converted and saved as one list, not only the items
            // that changed.
            if (ItemsCollectionIsDirty)
            {
                var items = new List<DBReadyFoodItem>();
                foreach (var item in Repository.Instance.Items)
                {
                    items.Add(new DBReadyFoodItem(item));
                }

                Repository.Instance.TTDatabase.SaveItems(items);
            }

            ItemsCollectionIsDirty = false;
            DataGridIsDirty = false;
            configDirty = false;

            equipmentGrid.SortDescriptors.Clear();
            deletedIDs.Clear();

            Repository.Instance.Equipment = null;
            // Assigning ProgramElements to itself re-runs its setter with the same array for each
            // Multi program after Equipment has been set to null.
            foreach (var item in Repository.Instance.Programs)
            {
                if (item.ProgramMemberType != MemberType.Multi) continue;
                item.ProgramElements = item.ProgramElements;
            }
            // The chained assignment stores the freshly read calendar programs in the repository
            // and hands the same collection to the schedule view.
            ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms = Repository.Instance.TTDatabase.GetCalendarPrograms();
        }

        /// <summary>
        /// Commits any pending edit in the collection view, then commits a row still in edit mode
        /// and rejects it if its Name is blank, selecting that row. Returns true for a blank name
        /// or any grid validation error; the commits happen even when it returns true.
        /// </summary>
        private bool EquipmentHasErrors(RadGridView grid)
        {
            var isRowOk = true; //itm row error
            // A collection is either adding a new item or editing an existing one, so only one of
            // the two commits runs.
            if (grid.Items.IsAddingNew)
            {
                grid.Items.CommitNew();
            }
            else if (grid.Items.IsEditingItem)
            {
                grid.Items.CommitEdit();
            }
            // RowInEditMode is checked after the collection-level commit, so a row still in edit
            // mode is also committed before validation.
            if (grid.RowInEditMode != null)
            {
                var item = grid.RowInEditMode.Item;
                grid.RowInEditMode.CommitEdit();

                if (item is Equipment itm)
                {
                    if (string.IsNullOrWhiteSpace(itm.Name))
                    {
                        //highlight bad item, force selection
                        isRowOk = false;
                        grid.GetRowForItem(item).IsSelected = true;
                    }
                }

            }

            // A blank name caught here and a validation error reported by the grid both block the
            // save.
            if ((!isRowOk) || grid.HasErrors()) return true;

            return false;
        }

        /// <summary>
        /// Programs are cleaned of deleted IDs before the equipment list is written. Rows with a
        /// blank Name are left out of the saved list without any message.
        /// </summary>
        private void SaveEquipment()
        {
            if (deletedIDs.Count > 0)
            {
                RemoveEquipmentFromPrograms();
            }

            deletedIDs.Clear();

            var equipmentGrid = EquipmentGridView;

            var items = new List<DBReadyEquipment>();
            for (var i = 0; i < equipmentGrid.Items.Count; i++)
            {
                var equip = equipmentGrid.Items[i] as Equipment;
                if (string.IsNullOrWhiteSpace(equip.Name)) continue;

                items.Add(new DBReadyEquipment(equip));
            }

            Repository.Instance.TTDatabase.SaveEquipment(items);
        }

        /// <summary>
        /// Works on both Programs and CalendarPrograms, touching only Multi programs whose non-null
        /// ProgramElements contain a deleted ID. Example: elements {3,7,9} with deleted {7} become
        /// {3,9}; with deleted {3,7,9} they become empty and Load is set false, unless that program
        /// is ProgramBeingEdited. Each collection is saved in full, and only when at least one of
        /// its programs changed.
        /// </summary>
        private void RemoveEquipmentFromPrograms()
        {
            bool saveDevicePrograms = false;
            bool saveCalendarPrograms = false;

            // The deleted IDs are copied to an array once so every lookup below checks the same
            // set.
            var idsToDelete = deletedIDs.ToArray();
            for (int i = 0; i < Repository.Instance.Programs.Count; i++)
            {
                var prog = Repository.Instance.Programs[i];

                //skip non-device programs
                if (prog.ProgramMemberType != MemberType.Multi) continue;
                if (prog.ProgramElements == null) continue;

                // Only programs that reference at least one deleted ID are rewritten and mark
                // their collection for saving.
                if (Array.Exists(prog.ProgramElements, equipId => Array.Exists(idsToDelete, id => id == equipId)))
                {
                    saveDevicePrograms = true;
                    //remove deleted Ids from Elements
                    var newElements = prog.ProgramElements.Where(id => !Array.Exists(idsToDelete, equipId => equipId == id)).ToArray();

                    // A new filtered array is assigned rather than editing the old one, so the
                    // ProgramElements setter runs.
                    prog.ProgramElements = newElements;

                    //set Load False for program if it no longer has elements, if the program is not currently running
                    if (prog.ProgramElements.Length == 0 && prog != Repository.Instance.ProgramBeingEdited)
                    {
                        prog.Load = false;
                    }
                }
            }

            for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
            {
                var prog = Repository.Instance.CalendarPrograms[i];

                //skip non-device programs
                if (prog.ProgramMemberType != MemberType.Multi) continue;
                if (prog.ProgramElements == null) continue;

                if (Array.Exists(prog.ProgramElements, equipId => Array.Exists(idsToDelete, id => id == equipId)))
                {
                    saveCalendarPrograms = true;

                    //remove deleted Ids from Elements
                    var newElements = prog.ProgramElements.Where(id => !Array.Exists(idsToDelete, equipId => equipId == id)).ToArray();

                    prog.ProgramElements = newElements;

                    //set Load False for program if it no longer has elements, if the program is not currently running
                    if (prog.ProgramElements.Length == 0 && (object)prog != Repository.Instance.ProgramBeingEdited)
                    {
                        prog.Load = false;
                    }
                }
            }

            // All device programs are written, not only the ones that lost elements.
            if (saveDevicePrograms)
            {
                var dbReadyPrograms = new List<DBReadyProgram>();
                for (int i = 0; i < Repository.Instance.Programs.Count; i++)
                {
                    dbReadyPrograms.Add(new DBReadyProgram(Repository.Instance.Programs[i]));
                }
                Repository.Instance.TTDatabase.SavePrograms(dbReadyPrograms, true);
            }

            if (saveCalendarPrograms)
            {
                var dbReadyCalendarPrograms = new List<DBReadyCalendarProgram>();
                for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
                {
                    dbReadyCalendarPrograms.Add(new DBReadyCalendarProgram(Repository.Instance.CalendarPrograms[i]));
                }
                Repository.Instance.TTDatabase.SaveCalendarPrograms(dbReadyCalendarPrograms, true);
            }
        }
        #endregion

        #region Data Grid Events
        /// <summary>
        /// Marks the grid dirty and, if the row count is over this grid's row limit while a new row
        /// is being added, cancels both the paste and the new row. Otherwise a pending new row is
        /// committed before the cell value is applied.
        /// </summary>
        private void EquipmentGridView_PastingCellClipboardContent(object sender, GridViewCellClipboardEventArgs e)
        {
            if (!(sender is RadGridView grid)) return;

            DataGridIsDirty = true;

            var viewSource = (sender as RadGridView).Items;
            if (viewSource == null) return;

            // RowLimits is keyed by the grid's Tag, so the Tag must be set (SetUpGrid sets it) or
            // this lookup throws.
            if (viewSource.Count > MainWindow.RowLimits[grid.Tag.ToString()] && viewSource.IsAddingNew)
            {
                //do not allow edit to proceed - must also cancel new
                e.Cancel = true;
                viewSource.CancelNew();
            }
            else if (viewSource.IsAddingNew)
            {
                viewSource.CommitNew();
                grid.CommitRowEdit(grid.RowInEditMode);
            }
            // Cancelled pastes skip both value rewrites below.
            if (e.Cancel==false && e.Cell.Column.UniqueName == "HoldingGroupName")
            {
                // Pasted group names pass through the same character filter used for typed text.
                e.Value = ValidateCharactersTextBoxBehavior.ValidatePaste((e.Value.ToString()));
            }
            else 
            if (e.Cancel == false && e.Cell.Column.UniqueName == "ItemsStr")
            {
                if (!(e.Cell.Item is Equipment equip)) return;

                // Names are split only on a comma followed by a space, so text such as "A,B" stays
                // one name and empty parts are dropped.
                var itemsList = e.Value.ToString().Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                // Only repository items whose Name matches exactly are kept, in repository order.
                // Example: pasting "A, B, X" where only A and B exist assigns their two SmallIDs
                // and drops X.
                var itemIds = Repository.Instance.Items.Where(elem => Array.Exists(itemsList, name => name == elem.Name)).Select(elem => elem.SmallID).ToArray();

                equip.Items = itemIds;

                // The cell receives the equipment's own ItemsStr, so the grid shows the names that
                // were actually matched, not the raw pasted text.
                e.Value = equip.ItemsStr;
            }

            // Rechecks this grid's row limit after the paste.
            VerifyRowLimit(grid);
        }

        /// <summary>
        /// Records the SmallID of each deleted equipment row so the next save can remove it from
        /// programs, then runs the shared delete handling with null event args.
        /// </summary>
        private void EquipmentGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            var grid = sender as RadGridView;

            foreach (Equipment eq in e.Items)
            {
                deletedIDs.Add(eq.SmallID);
            }
            GridView_Deleting(grid, null);
        }

        /// <summary>
        /// On a changed Zone cell (old and new values non-null with different text), adds the
        /// equipment's TempZoneID to the AssignedZones of each item assigned to it, when not
        /// already present. Zones are only added here, never removed. Example: zones {1} with
        /// TempZoneID 4 become {1,4}; a second run leaves {1,4}.
        /// </summary>
        private void EquipmentGridView_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            if (e.Cell.Column.UniqueName == "Zone")
            {
                var equip = (e.Cell as FrameworkElement).DataContext as Equipment;

                if (equip == null) return;

                if (e.OldData != null && e.NewData != null && (e.NewData.ToString() != e.OldData.ToString()))
                {
                    //update assigned zones for each item
                    for (int j = 0; j < equip.Items.Length; j++)
                    {
                        var itemId = equip.Items[j];
                        var item = Repository.Instance.Items.FirstOrDefault(itm => itm.SmallID == itemId);
                        if (item != null)
                        {
                            if (!item.AssignedZones.Contains(equip.TempZoneID))
                            {
                                // The array is copied into a list to append, and a new array is
                                // assigned so the AssignedZones setter runs.
                                var temp = new List<short>(item.AssignedZones);
                                temp.Add(equip.TempZoneID);

                                // isProgrammaticReassignment is true only during this one
                                // assignment and is reset right after.
                                item.isProgrammaticReassignment = true;
                                item.AssignedZones = temp.ToArray();
                                item.isProgrammaticReassignment = false;

                                // Marks items changed so the equipment save writes them and undo
                                // sets them to null.
                                ItemsCollectionIsDirty = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens GroupItemsDialog modally for the equipment in the clicked row. The event args are
        /// not used, so the key handler passes null.
        /// </summary>
        private void EquipmentTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBox;

            if (!(tb?.ParentOfType<GridViewRow>() is GridViewRow gridRow)) return;

            if (!(gridRow.Item is Equipment selectedEquip)) return;

            GroupItemsDialog groupItemsDialog = null;

            groupItemsDialog = new GroupItemsDialog(selectedEquip);

            groupItemsDialog.ShowDialog(Application.Current.MainWindow, true);

            //before assigning, refresh the array reference to make sure Repository items aren't corrupted
            if (selectedEquip.SmallID > 0)
            {
                Equipment realEq;
                if ((realEq = Repository.Instance.Equipment.FirstOrDefault(eq => eq.SmallID == selectedEquip.SmallID)) != null)
                {
                    selectedEquip = realEq;
                }
            }
            // OK assigns the dialog's item IDs; any other result reassigns the current array to
            // itself so its setter runs again.
            if (groupItemsDialog.DialogResult == true)
            {
                selectedEquip.Items = groupItemsDialog.ItemsArray;
            }
            else
            {
                selectedEquip.Items = selectedEquip.Items;
            }
        }

        /// <summary>
        /// Every key except Tab, Return, either Shift or Escape opens the item dialog instead of
        /// editing the text, while those keys still move focus or close the editor.
        /// </summary>
        private void EquipmentTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
            {
                EquipmentTextBox_PreviewMouseLeftButtonDown(sender, null);
            }
        }
        #endregion
        #endregion

        #region Tilt Sets grid events
        #region Button Events

        /// <summary>
        /// Refuses a new row while the current row is invalid. BeginInsert is tried, then tried
        /// again after focusing the grid, and as a last step a new item is added and put into edit
        /// mode.
        /// </summary>
        private void btnTiltSetsNew_Click(object sender, RoutedEventArgs e)
        {
            var tiltGrid = TiltGridView;

            if (TiltHasErrors(tiltGrid))
            {
                MyMessageBox.Show("Please correct errors before adding new row.", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }
            if (!tiltGrid.BeginInsert())
            {
                tiltGrid.Focus();
                if (!tiltGrid.BeginInsert())
                {
                    tiltGrid.Items.AddNew();
                    tiltGrid.BeginEdit();
                }
            }

            // Puts the cursor in the first column of the new row; this needs the grid to have at
            // least one column.
            tiltGrid.CurrentColumn = tiltGrid.Columns[0];

            //disable auto-row generation if add row will go over the limit
            VerifyRowLimit(tiltGrid);
        }

        /// <summary>
        /// Same commit-and-check flow as EquipmentHasErrors, also rejecting MinInitialTemp above
        /// MaxInitialTemp and durations under five minutes with zero hours. Because &amp;&amp;
        /// binds tighter than ||, 0h 4m fails while 0h 5m and 1h 0m pass.
        /// </summary>
        private bool TiltHasErrors(RadGridView grid)
        {
            var isRowOk = true; //itm row error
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

                if (item is TiltSet itm)
                {
                    if (string.IsNullOrWhiteSpace(itm.Name) ||
                        itm.MinInitialTemp > itm.MaxInitialTemp ||
                        itm.Hours == 0 && itm.Mins < 5)
                    {
                        //highlight bad item, force selection
                        isRowOk = false;
                        grid.GetRowForItem(item).IsSelected = true;
                    }
                }

            }

            if ((!isRowOk) || grid.HasErrors()) return true;

            return false;
        }

        /// <summary>
        /// Unlike the equipment save there is no general-settings step here, and genSettingsDirty
        /// is not reset. After saving, TiltSets is set to null, Multi program setters re-run and
        /// calendar programs are re-read.
        /// </summary>
        private void btnTiltSetsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            var grid = TiltGridView;

            if (TiltHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            SaveTiltSets();

            DataGridIsDirty = false;
            configDirty = false;

            grid.SortDescriptors.Clear();
            deletedIDs.Clear();

            Repository.Instance.TiltSets = null;
            foreach (var item in Repository.Instance.Programs)
            {
                if (item.ProgramMemberType != MemberType.Multi) continue;
                item.ProgramElements = item.ProgramElements;
            }
            ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms = Repository.Instance.TTDatabase.GetCalendarPrograms();
        }

        /// <summary>
        /// Deleted IDs are stripped from programs first. Rows are skipped when the Name is blank or
        /// when Hours is at most 0 and Mins at most 1, so 0h 1m is dropped and 0h 2m is saved.
        /// </summary>
        private void SaveTiltSets()
        {
            if (deletedIDs.Count > 0)
            {
                RemoveTiltSetsFromPrograms();
            }

            deletedIDs.Clear();

            var tiltGrid = TiltGridView;

            var tilts = new List<DBReadyTiltSet>();
            for (var i = 0; i < tiltGrid.Items.Count; i++)
            {
                var tilt = tiltGrid.Items[i] as TiltSet;
                if (string.IsNullOrWhiteSpace(tilt.Name)) continue;
                //tilt ok to save if duration > 1min
                if (!(tilt.Hours <= 0 && tilt.Mins <= 1))
                {
                    tilts.Add(new DBReadyTiltSet(tilt));
                }
            }
            Repository.Instance.TTDatabase.SaveTiltSets(tilts);
        }

        /// <summary>
        /// Applies the same rules as RemoveEquipmentFromPrograms to the recorded tilt-set IDs:
        /// matching IDs are removed from Multi programs, emptied programs other than
        /// ProgramBeingEdited get Load false, and each changed collection is saved in full.
        /// </summary>
        private void RemoveTiltSetsFromPrograms()
        {
            bool saveDevicePrograms = false;
            bool saveCalendarPrograms = false;

            var idsToDelete = deletedIDs.ToArray();
            for (int i = 0; i < Repository.Instance.Programs.Count; i++)
            {
                var prog = Repository.Instance.Programs[i];

                //skip non-device programs
                if (prog.ProgramMemberType != MemberType.Multi) continue;
                if (prog.ProgramElements == null) continue;

                if (Array.Exists(prog.ProgramElements, tiltId => Array.Exists(idsToDelete, id => id == tiltId)))
                {
                    saveDevicePrograms = true;
                    //remove deleted Ids from Elements
                    var newElements = prog.ProgramElements.Where(id => !Array.Exists(idsToDelete, tiltId => tiltId == id)).ToArray();

                    prog.ProgramElements = newElements;

                    //set Load False for program if it no longer has elements, if the program is not currently running
                    if (prog.ProgramElements.Length == 0 && prog != Repository.Instance.ProgramBeingEdited)
                    {
                        prog.Load = false;
                    }
                }
            }

            for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
            {
                var prog = Repository.Instance.CalendarPrograms[i];

                //skip non-device programs
                if (prog.ProgramMemberType != MemberType.Multi) continue;
                if (prog.ProgramElements == null) continue;

                if (Array.Exists(prog.ProgramElements, tiltId => Array.Exists(idsToDelete, id => id == tiltId)))
                {
                    saveCalendarPrograms = true;

                    //remove deleted Ids from Elements
                    var newElements = prog.ProgramElements.Where(id => !Array.Exists(idsToDelete, tiltId => tiltId == id)).ToArray();

                    prog.ProgramElements = newElements;

                    //set Load False for program if it no longer has elements, if the program is not currently running
                    if (prog.ProgramElements.Length == 0 && (object)prog != Repository.Instance.ProgramBeingEdited)
                    {
                        prog.Load = false;
                    }
                }
            }

            if (saveDevicePrograms)
            {
                var dbReadyPrograms = new List<DBReadyProgram>();
                for (int i = 0; i < Repository.Instance.Programs.Count; i++)
                {
                    dbReadyPrograms.Add(new DBReadyProgram(Repository.Instance.Programs[i]));
                }
                Repository.Instance.TTDatabase.SavePrograms(dbReadyPrograms, true);
            }

            if (saveCalendarPrograms)
            {
                var dbReadyCalendarPrograms = new List<DBReadyCalendarProgram>();
                for (int i = 0; i < Repository.Instance.CalendarPrograms.Count; i++)
                {
                    dbReadyCalendarPrograms.Add(new DBReadyCalendarProgram(Repository.Instance.CalendarPrograms[i]));
                }
                Repository.Instance.TTDatabase.SaveCalendarPrograms(dbReadyCalendarPrograms, true);
            }
        }

        /// <summary>
        /// Discards unsaved tilt-set edits by setting GlobalSettings and TiltSets to null, clearing
        /// recorded deletions, dirty flags and sorting; item data is not touched.
        /// </summary>
        private void btnTiltSetsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            Repository.Instance.GlobalSettings = null;
            Repository.Instance.TiltSets = null;
            deletedIDs.Clear();

            DataGridIsDirty = false;
            configDirty = false;
            genSettingsDirty = false;
            TiltGridView.SortDescriptors.Clear();

            //re-enable auto-row generation after an item is deleted
            VerifyRowLimit(TiltGridView);
        }
        #endregion

        #region Data Grid Events
        /// <summary>
        /// Follows the equipment paste rules: the row limit is checked against the grid's Tag, the
        /// group name is filtered, and pasted item names are matched to item SmallIDs.
        /// </summary>
        private void TiltGridView_PastingCellClipboardContent(object sender, GridViewCellClipboardEventArgs e)
        {
            if (!(sender is RadGridView grid)) return;

            DataGridIsDirty = true;

            var viewSource = (sender as RadGridView).Items;
            if (viewSource == null) return;

            if (viewSource.Count > MainWindow.RowLimits[grid.Tag.ToString()] && viewSource.IsAddingNew)
            {
                //do not allow edit to proceed - must also cancel new
                e.Cancel = true;
                viewSource.CancelNew();
            }
            else if (viewSource.IsAddingNew)
            {
                viewSource.CommitNew();
                grid.CommitRowEdit(grid.RowInEditMode);
            }
            if (e.Cancel == false && e.Cell.Column.UniqueName == "TiltGroupName")
            {
                e.Value = ValidateCharactersTextBoxBehavior.ValidatePaste((e.Value.ToString()));
            }
            else if (e.Cancel==false && e.Cell.Column.UniqueName == "ItemsStr")
            {
                if (!(e.Cell.Item is TiltSet tilt)) return;

                // As with equipment, only an exact ", " separator splits names.
                var itemsList = e.Value.ToString().Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                var itemIds = Repository.Instance.Items.Where(elem => Array.Exists(itemsList, name => name == elem.Name)).Select(elem => elem.SmallID).ToArray();

                tilt.Items = itemIds;

                e.Value = tilt.ItemsStr;
            }

            VerifyRowLimit(grid);
        }

        /// <summary>
        /// Records each deleted tilt set's SmallID for the next save, then runs the shared delete
        /// handling.
        /// </summary>
        private void TiltGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            var grid = sender as RadGridView;

            foreach (TiltSet ts in e.Items)
            {
                deletedIDs.Add(ts.SmallID);
            }
            GridView_Deleting(grid, null);
        }

        /// <summary>
        /// Does nothing while the tilt undo button has keyboard focus. A row shorter than five
        /// minutes with zero hours shows a message and returns before the row limit is rechecked.
        /// </summary>
        private void TiltGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            if (btnUndo_TiltSets.IsKeyboardFocused)
            {
                return;
            }

            if (e.EditedItem is TiltSet tilt && (tilt.Hours == 0 && tilt.Mins < 5))
            {
                MyMessageBox.Show("TILT Period Duration is too short.");
                return;
            }

            var grid = sender as RadGridView;

            if (grid == null) return;

            VerifyRowLimit(grid);
        }

        /// <summary>
        /// Opens GroupItemsDialog for the tilt set in the clicked row. A positive SmallID redirects
        /// the result to the matching repository TiltSet when one is found. OK assigns the chosen
        /// items; any other result reassigns the current array to itself.
        /// </summary>
        private void TiltTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBox;

            if (!(tb?.ParentOfType<GridViewRow>() is GridViewRow gridRow)) return;

            if (!(gridRow.Item is TiltSet selectedTilt)) return;

            GroupItemsDialog groupItemsDialog = null;

            groupItemsDialog = new GroupItemsDialog(selectedTilt);

            groupItemsDialog.ShowDialog(Application.Current.MainWindow, true);

            //before assigning, refresh the array reference to make sure Repository items aren't corrupted
            if (selectedTilt.SmallID > 0)
            {
                TiltSet realTilt;
                if ((realTilt = Repository.Instance.TiltSets.FirstOrDefault(tlt=>tlt.SmallID == selectedTilt.SmallID)) != null)
                {
                    selectedTilt = realTilt;
                }
            }
            if (groupItemsDialog.DialogResult == true)
            {
                selectedTilt.Items = groupItemsDialog.ItemsArray;
            }
            else
            {
                selectedTilt.Items = selectedTilt.Items;
            }
        }

        /// <summary>
        /// Uses the same key filter as the equipment text box, so typing opens the dialog and
        /// navigation keys pass through.
        /// </summary>
        private void TiltTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
            {
                TiltTextBox_PreviewMouseLeftButtonDown(sender, null);
            }
        }

        /// <summary>
        /// Only Return or Tab on a RadNumericUpDown triggers VerifyTiltNudValidation; other keys
        /// and other senders are ignored.
        /// </summary>
        private void TiltRadNumericUpDown_KeyDown2(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (!(sender is RadNumericUpDown nud)) return;

                VerifyTiltNudValidation(nud);
            }
        }

        #endregion
        #endregion
    }
}
