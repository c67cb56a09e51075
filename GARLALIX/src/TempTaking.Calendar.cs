/*
 * Event handlers for the calendar, items, cooling group and checklist item tabs of the TempTaking
 * page. They share state with the page's other partial: deletedIDs and dirtyValues collect
 * deletions and renames until a save, and the dirty flags decide what a save writes.
 * ScheduleViewIsDirty and DataGridIsDirty also drive MainWindow.UnsavedChanges through their
 * setters. Save handlers validate the rows, write through ProgramSetup or TTDatabase, and then
 * clear the flags and queues. Undo handlers set the repository lists to null, read them again and
 * reset the same flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BRADEVAN;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.ScheduleView;

namespace GARLALIX
{
    public partial class TempTaking
    {
        #region Calendar
        /// <summary>
        /// Updates raised before the control is loaded are ignored, so only a change made on screen
        /// marks the global settings and the calendar as unsaved.
        /// </summary>
        private void cboLoadScope_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (!(sender as FrameworkElement).IsLoaded)
                return;
            genSettingsDirty = true;
            ScheduleViewIsDirty = true;
        }

        private void btnCalendarProgramsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            // Commit pushes any open appointment edit into its CalendarProgram, so the name check
            // and the saves below see it.
            ProgramsScheduleView.Commit();
            if (genSettingsDirty)
            {
                // Global settings are written before the name check, so they stay saved even when
                // that check stops the rest of this save.
                Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, true);
                genSettingsDirty = false;
            }
            // A program whose Name is blank or whitespace blocks the save; both dirty flags stay
            // set, so the page still reports unsaved changes.
            if (Repository.Instance.CalendarPrograms.Any(p => string.IsNullOrWhiteSpace(p.Name)))
            {
                MyMessageBox.Show("Every calendar program needs a name.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Queued dynamic group deletions and changed dynamic collections are written before
            // the calendar programs themselves.
            SaveDynamicGroups();
            ProgramSetup.SaveCalendarPrograms();
            // Clearing both flags runs their setters, which recompute MainWindow.UnsavedChanges as
            // false.
            ScheduleViewIsDirty = false;
            DataGridIsDirty = false;
        }

        private void btnCalendarProgramsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            // Cancel drops an appointment edit in progress before the lists under it are
            // discarded.
            ProgramsScheduleView.Cancel();
            Repository.Instance.GlobalSettings = null;
            Repository.Instance.CalendarPrograms = null;
            // ReloadDynamicGroups also empties the dynamic group deletion queues and resets the
            // per-type dirty flags, so queued deletions are dropped along with the edits.
            ReloadDynamicGroups();
            // The clipboard is emptied because it can hold programs from the list just discarded.
            calProgramClipboard.Clear();
            // The view is pointed again at CalendarPrograms, read after the null assignment above,
            // so it shows what the repository now returns.
            ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms;
            ScheduleViewIsDirty = false;
            DataGridIsDirty = false;
            genSettingsDirty = false;
        }

        private void ProgramsScheduleView_Loaded(object sender, RoutedEventArgs e)
        {
            // The custom dialog host factory is set before the first appointment dialog can open.
            ProgramsScheduleView.DialogHostFactory = new CustomScheduleViewDialogHostFactory();
            ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms;
        }

        /// <summary>
        /// Programs whose elements have a picker of their own are edited there instead of in the
        /// schedule view's appointment dialog. A new program gets the appointment dialog, where it is named.
        /// </summary>
        private void ProgramsScheduleView_ShowDialog(object sender, ShowDialogEventArgs e)
        {
            // Only appointment dialogs for a program already in the repository list are handled; a
            // new program is not in the list yet, so it keeps the standard dialog where it gets
            // its name.
            if (e.DialogType != DialogType.AppointmentDialog || !(e.Appointment is CalendarProgram prog) || !Repository.Instance.CalendarPrograms.Contains(prog))
                return;
            // The schedule view's dialog is cancelled whether or not the picker changed anything,
            // and ScheduleViewIsDirty is set only when it did; every other member type keeps the
            // standard dialog.
            if (prog.ProgramMemberType == MemberType.Multi || prog.ProgramMemberType == MemberType.Question)
            {
                if (EditProgramElements(prog))
                    ScheduleViewIsDirty = true;
                e.Cancel = true;
            }
        }

        private void ProgramsScheduleView_AppointmentCreated(object sender, AppointmentCreatedEventArgs e)
        {
            // A created program changes both the schedule and the grid data, so both flags are
            // set.
            ScheduleViewIsDirty = true;
            DataGridIsDirty = true;
        }

        private void ProgramsScheduleView_AppointmentCreating(object sender, AppointmentCreatingEventArgs e)
        {
            // With auto-naming on, a program with SmallID 7 starts as "Program 7"; otherwise
            // Subject is left to the user, and AppointmentSaving refuses it while blank.
            if (e.Appointment is CalendarProgram prog && Repository.Instance.GlobalSettings.AutoNameCalendarPrograms)
                prog.Subject = "Program " + prog.SmallID;
        }

        private void ProgramsScheduleView_AppointmentDeleting(object sender, AppointmentDeletingEventArgs e)
        {
            if (e.Appointment is CalendarProgram prog)
            {
                // The program's one-item or dynamic group is only queued here; it is removed at
                // the next save, or dropped from the queue by undo.
                QueueDynamicGroupDeletion(prog.ProgramMemberType, prog.SmallID);
                // The clipboard no longer holds the deleted program after this.
                calProgramClipboard.Remove(prog);
                ScheduleViewIsDirty = true;
                DataGridIsDirty = true;
            }
        }

        /// <summary>
        /// Closes the schedule view's context menu when an edit starts, so it does not stay open
        /// over the dialog.
        /// </summary>
        private void ProgramsScheduleView_AppointmentEditing(object sender, AppointmentEditingEventArgs e)
        {
            ProgramsScheduleViewContextMenu.IsOpen = false;
        }

        private void ProgramsScheduleView_AppointmentSaving(object sender, AppointmentSavingEventArgs e)
        {
            // A blank or whitespace Subject cancels the save and shows a message;
            // ScheduleViewIsDirty is set only for a save that goes through.
            if (e.Appointment is CalendarProgram prog && string.IsNullOrWhiteSpace(prog.Subject))
            {
                MyMessageBox.Show("Please enter a name for the program.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Cancel = true;
                return;
            }
            ScheduleViewIsDirty = true;
        }

        /// <summary>
        /// Moving the visible date range closes the context menu.
        /// </summary>
        private void ProgramsScheduleView_VisibleRangeChanged(object sender, EventArgs e)
        {
            ProgramsScheduleViewContextMenu.IsOpen = false;
        }
        #endregion

        #region Items
        private void ItemsGridView_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            // Cancelled edits change nothing, so only committed edits mark the page dirty.
            if (e.EditAction != GridViewEditAction.Commit)
                return;
            DataGridIsDirty = configDirty = true;
            // A rename is stored as an old and new value pair in dirtyValues, the list the
            // checklist item save uses to update report filters; a null OldData is a first value,
            // not a rename.
            if (e.Cell.Column.UniqueName == "ItemName" && e.OldData != null && !Equals(e.OldData, e.NewData))
            {
                dirtyValues.Add(new ModifiedValue(e.OldData.ToString(), e.NewData?.ToString()));
            }
            else if (e.Cell.Column.UniqueName == "InputType" && Equals(e.NewData, BRADEVAN.InputType.Keypad) && !keypadMessageShown)
            {
                // keypadMessageShown stays true for the life of the page, so this message is shown
                // at most once per page instance.
                keypadMessageShown = true;
                MyMessageBox.Show("Temperatures of keypad items are typed in on the handheld device instead of being taken with the probe.", "Keypad Input", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The first items fill the Subway log, so a Subway store keeps the list in its order.
        /// </summary>
        private void ItemsGridView_Sorting(object sender, GridViewSortingEventArgs e)
        {
            // Cancelling the sort keeps the row order, which decides which items fill the Subway
            // log.
            if (Repository.Instance.Configuration.IsSubway)
            {
                e.Cancel = true;
                return;
            }
            // The shared handler marks the page dirty, so a sort is treated as an unsaved change.
            GridView_Sorting(sender, e);
        }

        private void ItemsGridViewContextMenu_Opening(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            GridViewContextMenu_Opening(sender, e);
        }
        #endregion

        #region Cooling groups
        private void CoolGridView_PastingCellClipboardContent(object sender, GridViewCellClipboardEventArgs e)
        {
            RadGridView grid = (RadGridView)sender;
            // BeginPaste applies the row limit first; only a paste it allows into the name column
            // has its text passed through ValidatePaste.
            if (BeginPaste(grid, e) && e.Cell.Column.UniqueName == "CoolingGroupName")
                e.Value = ValidateCharactersTextBoxBehavior.ValidatePaste(e.Value.ToString());
            // The limit is checked again after the paste, because the paste can add a row.
            VerifyRowLimit(grid);
        }

        private void CoolGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            // The SmallIDs wait in the shared deletedIDs list until a save or undo clears it.
            foreach (CoolingGroup grp in e.Items)
                deletedIDs.Add(grp.SmallID);
            // The shared handler reads only sender, so null arguments are enough; it marks the
            // page dirty and moves the selection to the next row.
            GridView_Deleting(sender, null);
        }

        private void CoolGridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            // An edit that ends because the undo button took keyboard focus is neither validated
            // nor marked dirty.
            if (btnUndo_CoolGroups.IsKeyboardFocused)
                return;
            // The total time in minutes must be at least 1: 0 h 0 min gives 0 and is refused, 0 h
            // 1 min gives 1 and passes; a refused row is not marked dirty.
            if (e.EditedItem is CoolingGroup grp && (grp.TotalHours * 60 + grp.TotalMins) < 1)
            {
                MyMessageBox.Show("Cooling Total Time is too short.");
                return;
            }
            GridView_RowEditEnded(sender, e);
        }

        private void btnCoolGroupsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            // Clears all three flags, including genSettingsDirty, so settings changed on other
            // tabs are no longer marked unsaved either.
            Repository.Instance.CoolingGroups = null;
            deletedIDs.Clear();
            DataGridIsDirty = false;
            configDirty = false;
            genSettingsDirty = false;
            CoolGridView.SortDescriptors.Clear();
            VerifyRowLimit(CoolGridView);
        }
        #endregion

        #region Checklist items
        private void btnChecklistItemsNew_Click(object sender, RoutedEventArgs e)
        {
            // RowHasErrors first commits any pending row, then checks its name against every
            // checklist item; StartNewRow refuses to add a row while it reports errors.
            StartNewRow(ChecklistItemsGridView, RowHasErrors<ChecklistItem>(ChecklistItemsGridView, i => i.Name, Repository.Instance.ChecklistItems));
        }

        private void btnChecklistItemsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            RadGridView grid = ChecklistItemsGridView;
            if (RowHasErrors<ChecklistItem>(grid, i => i.Name, Repository.Instance.ChecklistItems))
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The list is taken from the grid's own items, so it is in the order the grid shows.
            var items = grid.Items.OfType<ChecklistItem>().ToList();
            // Entries whose CurrentValue is still the name of an item in the grid are dropped, so
            // only the remaining entries reach UpdateDistinctFilters below.
            dirtyValues.RemoveAll(v => items.Any(i => i.Name == v.CurrentValue));
            // deletedIDs is cleared right after the save, so the same rows are not deleted again
            // at the next save.
            ProgramSetup.SaveChecklistItems(items, deletedIDs.ToArray());
            deletedIDs.Clear();
            Repository.Instance.ChecklistItems = null;
            // Each checklist's Items is assigned to itself so that its setter runs again after the
            // item list was reset.
            foreach (Checklist chklst in Repository.Instance.Checklists)
                chklst.Items = chklst.Items;
            if (dirtyValues.Count > 0)
            {
                // Only report templates with a filter on the "Item" column get the renames and
                // deletions; the warning is shown when at least one template matched.
                var templates = Repository.Instance.ReportTemplates.Where(t => t.FilterSettings != null && t.FilterSettings.Any(s => s.ColumnUniqueName == "Item")).ToList();
                templates.ForEach(t => t.UpdateDistinctFilters("Item", dirtyValues));
                if (templates.Count > 0)
                    MyMessageBox.Show("One or more reports currently filter on item name (i.e. Item/Question column). Please visit the Reports section to ensure your changes have not had an unintended effect on current reports.", "Check Reports", MessageBoxButton.OK, MessageBoxImage.Warning);
                dirtyValues.Clear();
            }
            DataGridIsDirty = false;
            configDirty = false;
            // Sort descriptors are cleared after the save, so the grid shows the list in its
            // stored order.
            grid.SortDescriptors.Clear();
        }

        private void btnChecklistItemsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            // Undo also clears dirtyValues, so discarded renames never reach the report filters.
            Repository.Instance.ChecklistItems = null;
            deletedIDs.Clear();
            dirtyValues.Clear();
            DataGridIsDirty = false;
            configDirty = false;
            genSettingsDirty = false;
            ChecklistItemsGridView.SortDescriptors.Clear();
            VerifyRowLimit(ChecklistItemsGridView);
        }

        private void ChecklistItemsGridView_PastingCellClipboardContent(object sender, GridViewCellClipboardEventArgs e)
        {
            RadGridView grid = (RadGridView)sender;
            // Pasted text in the question name column is passed through ValidatePaste, as the
            // cooling group name is.
            if (BeginPaste(grid, e) && e.Cell.Column.UniqueName == "QuestionName")
                e.Value = ValidateCharactersTextBoxBehavior.ValidatePaste(e.Value.ToString());
            VerifyRowLimit(grid);
        }

        private void ChecklistItemsGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            foreach (ChecklistItem item in e.Items)
            {
                deletedIDs.Add(item.SmallID);
                // A deleted item is recorded as a rename to null, so the report filters can
                // account for it at the next save.
                dirtyValues.Add(new ModifiedValue(item.Name, null));
            }
            GridView_Deleting(sender, null);
        }

        private void ChecklistItemsGridView_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            if (e.EditAction != GridViewEditAction.Commit)
                return;
            DataGridIsDirty = configDirty = true;
            // Only a committed change of a question name with a non-null old value is recorded as
            // a rename.
            if (e.Cell.Column.UniqueName == "QuestionName" && e.OldData != null && !Equals(e.OldData, e.NewData))
                dirtyValues.Add(new ModifiedValue(e.OldData.ToString(), e.NewData?.ToString()));
        }

        private void ChecklistItemsGridView_Pasted(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            VerifyRowLimit((RadGridView)sender);
        }

        private void btnExportQues_Click(object sender, RoutedEventArgs e)
        {
            // Export and import run only when there are no unsaved grid changes.
            if (DataGridIsDirty)
            {
                MyMessageBox.Show("Please save or undo your changes before exporting questions.", "Unsaved Changes", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            new SetupExportManager(false).ExportQuestions();
        }

        private void btnImportQues_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridIsDirty)
            {
                MyMessageBox.Show("Please save or undo your changes before importing questions.", "Unsaved Changes", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Only a successful import causes the question list to be read again and the row limit
            // to be checked against the new count.
            if (new SetupExportManager(false).ImportQuestions())
            {
                Repository.Instance.ChecklistItems = null;
                VerifyRowLimit(ChecklistItemsGridView);
            }
        }
        #endregion

        private void btnChecklistsNew_Click(object sender, RoutedEventArgs e)
        {
            // ChecklistsHasErrors plays the role that RowHasErrors plays for the other grids, and
            // StartNewRow refuses a new row while it reports errors.
            StartNewRow(ChecklistsGridView, ChecklistsHasErrors(ChecklistsGridView));
        }
    }
}
