/*
 * Drives the settings tabs of this page: it opens and collapses the settings expanders, including
 * a full-screen layout, and handles editing and saving of report templates plus save and undo for
 * the view, print and account settings. The handlers share the page's dirty flags
 * (DataGridIsDirty, onlyGlobalSettingDirty, configIsDirty, reportNameDirty,
 * reportCollectionDirty), the deletedTemplates list and the open-expander state. A template delete
 * is only recorded by the Deleting handler; the template save later strips deleted templates from
 * periodic reports and IA notifications. After a structural change, save and undo null the
 * Repository collections and call RefreshPage, and SettingsTab_Loaded then reopens the report
 * expander.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows;
using Telerik.Windows.Controls;
using BRADEVAN;

namespace GARLALIX
{
    public partial class TempsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Toggles a settings expander when its header, a tagged header element or the close label
        /// is clicked, or when called directly with a null sender. Only one expander is open at a
        /// time, tracked in currentExpander, and its grid row becomes Star while the other rows
        /// stay Auto or collapse to zero.
        /// </summary>
        private void SettingsExpander_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            // Because && binds tighter than ||, CurrentExpFullScreen only qualifies the
            // MaxIconArea clause; the other clauses match regardless of full-screen state, and a
            // null sender always matches.
            if ((e.Source is Expander && (e.OriginalSource as FrameworkElement).ParentOfType<ToggleButton>()?.Name == "HeaderSite")
                || (e.Source is Grid && (e.Source as Grid).Tag?.ToString() == "HeaderGrid")
                || (e.Source is TextBlock && (e.Source as TextBlock).Tag?.ToString() == "HeaderText")
                || (e.Source is Label && (e.Source as Label).Tag?.ToString() == "Close")
                || (e.Source is StackPanel && (e.Source as StackPanel).Tag?.ToString() == "MaxIconArea") && CurrentExpFullScreen 
                || sender == null)
            {
                // The click is marked handled before the dirty check, so when changes are pending
                // the expander neither toggles nor receives the click.
                e.Handled = true;
                if (DataGridIsDirty)
                {
                    PromptUserToSave();
                    return;
                }
                // The source may be the expander itself or an element inside its header, so the
                // nearest Expander ancestor is used as a fallback.
                Expander expander = e.Source as Expander ?? (e.Source as FrameworkElement).ParentOfType<Expander>();
                // Clicking the already open expander collapses it and puts the layout back to
                // auto-sized rows.
                if (expander == currentExpander)
                {
                    expander.IsExpanded = false;
                    if (currentExpFullScreen)
                    {
                        // Full-screen mode zeroed every other row, so all rows of the parent grid
                        // are reset to Auto, not just this expander's row.
                        Grid parentGrid = expander.ParentOfType<Grid>();
                        foreach(RowDefinition rd in parentGrid.RowDefinitions)
                        {
                            rd.Height = new GridLength(1, GridUnitType.Auto);
                        }
                        CurrentExpFullScreen = false;
                    }
                    else
                    {
                        // The expander's Tag holds its row index in the parent grid and must
                        // convert to an int; for example Tag "1" resets RowDefinitions[1].
                        expander.ParentOfType<Grid>().RowDefinitions[Convert.ToInt32(expander.Tag)].Height = new GridLength(1, GridUnitType.Auto);
                    }
                    currentExpander = null;
                }
                else
                {
                    // Because the flag is set to true here, the test below takes the full-screen
                    // branch when an expander is opened.
                    Repository.Instance.ExpanderWasFullScreen = true;
                    // The previously open expander is collapsed and its row set back to Auto
                    // before the new one opens.
                    if (currentExpander != null)
                    {
                        currentExpander.IsExpanded = false;
                        currentExpander.ParentOfType<Grid>().RowDefinitions[Convert.ToInt32(currentExpander.Tag)].Height = new GridLength(1, GridUnitType.Auto);
                    }
                    expander.IsExpanded = true;
                    if (Repository.Instance.ExpanderWasFullScreen)
                    {
                        Grid parentGrid = expander.ParentOfType<Grid>();
                        // Example: with four rows and Tag "2", row 2 becomes Star and rows 0, 1
                        // and 3 get height 0, so the opened expander fills the grid.
                        for (int i = 0; i < parentGrid.RowDefinitions.Count; i++)
                        {
                            // Indices are compared as strings, so an expander with no Tag matches
                            // no row and every row is set to zero height.
                            if (i.ToString() == expander.Tag?.ToString())
                            {
                                parentGrid.RowDefinitions[i].Height = new GridLength(1, GridUnitType.Star);
                            }
                            else
                            {
                                parentGrid.RowDefinitions[i].Height = new GridLength(0);
                            }
                        }
                        CurrentExpFullScreen = true;
                    }
                    else
                    {
                        expander.ParentOfType<Grid>().RowDefinitions[Convert.ToInt32(expander.Tag)].Height = new GridLength(1, GridUnitType.Star);
                    }
                    currentExpander = expander;
                }
            }
        }

        /// <summary>
        /// Runs when the settings tab grid loads; it clears the dirty flag and, while a report
        /// manager reload is pending, reopens the report tabs expander.
        /// </summary>
        private void SettingsTab_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridIsDirty = false;
            if (Repository.Instance.ReportMgrReloading)
            {
                Grid grid = sender as Grid;
                // If layout is not yet valid, the grid is forced to update and the method returns
                // with the reload flags still set, so the expander is not opened on this call.
                if (!grid.IsArrangeValid || !grid.IsMeasureValid)
                {
                    grid.UpdateLayout();
                    return;
                }
                else
                {
                    Expander exp = (Expander)grid.FindName("expReportTabs");
                    // A null sender satisfies the sender == null clause of the expander handler,
                    // and the expander passed as source is resolved directly as the one to open.
                    SettingsExpander_PreviewMouseDown(null, new RoutedEventArgs(e.RoutedEvent, exp));
                    // The flags are cleared after the expander opens so later Loaded events do not
                    // open it again.
                    Repository.Instance.ReportMgrReloading = false;
                    Repository.Instance.ExpanderWasFullScreen = false;
                }
            }
        }

        /// <summary>
        /// Starts a new template row in the grid that sits under the button's GearTabGrid ancestor.
        /// </summary>
        private void btnTemplatesNew_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            RadGridView radGridView = this.FindVisualParentByName<Grid>(button, "GearTabGrid").FindChildByType<RadGridView>();

            if (radGridView != null)
            {
                // The error check commits any pending new row or edit first, so an invalid row in
                // progress blocks adding another.
                bool hasErrors = TemplatesGridViewHasErrors(radGridView);
                if (hasErrors)
                {
                    MyMessageBox.Show("Please correct errors before adding new row.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // BeginInsert returns false when it cannot start an insert; it is retried once
                // after focusing the grid, then falls back to adding an item and beginning an
                // edit.
                if (!radGridView.BeginInsert())
                {
                    radGridView.Focus();
                    if (!radGridView.BeginInsert())
                    {
                        radGridView.Items.AddNew();
                        radGridView.BeginEdit();
                    }
                }
                // Puts the cursor in the first column so typing begins at the start of the new
                // row.
                radGridView.CurrentColumn = radGridView.Columns[0];
                VerifyRowLimit(radGridView);
            }
        }

        /// <summary>
        /// Removes the current template row: an uncommitted new row is cancelled, while a committed
        /// row goes through the grid's Delete command.
        /// </summary>
        private void btnTemplatesDelete_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            RadGridView radGridView = this.FindVisualParentByName<Grid>(button, "GearTabGrid").FindChildByType<RadGridView>();

            if (radGridView != null)
            {
                // Cancelling an uncommitted new row drops it without raising the Deleting event,
                // so nothing is added to deletedTemplates.
                if (radGridView.Items.IsAddingNew)
                {
                    radGridView.Items.CancelNew();
                }
                else
                {
                    // Any edit in progress is cancelled before deleting so the Delete command acts
                    // on the saved values.
                    if (radGridView.Items.IsEditingItem)
                        radGridView.CancelEdit();

                    // The grid's Delete command raises the Deleting event, where
                    // TemplatesGridView_Deleting can cancel it or record the template for cleanup
                    // at save time.
                    var deleteCommand = RadGridViewCommands.Delete as RoutedUICommand;
                    if (deleteCommand.CanExecute(null, radGridView))
                        deleteCommand.Execute(null, radGridView);
                    else if (radGridView.RowInEditMode != null)
                        radGridView.Items.Remove(radGridView.RowInEditMode.Item);
                }
                VerifyRowLimit(radGridView);
            }
        }

        /// <summary>
        /// Saves global settings and, when template rows have changed, validates and saves all
        /// templates, then removes deleted templates from periodic reports and IA notifications.
        /// </summary>
        private void btnTemplatesSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            // Global settings are saved on every call; when only they changed, the method stops
            // after clearing the dirty flag and skips the template work.
            Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, false);
            if (onlyGlobalSettingDirty)
            {
                DataGridIsDirty = false;
                return;
            }

            Button button = sender as Button;
            RadGridView radGridView = this.FindVisualParentByName<Grid>(button, "GearTabGrid").FindChildByType<RadGridView>();
            bool editorsValid = true;

            // Pending new rows and edits are committed first so validation and the save see the
            // final values.
            if (radGridView.Items.IsAddingNew)
            {
                radGridView.Items.CommitNew();
            }
            else if (radGridView.Items.IsEditingItem)
            {
                radGridView.Items.CommitEdit();
            }
            if (radGridView.RowInEditMode != null)
            {
                object item = radGridView.RowInEditMode.Item;
                radGridView.RowInEditMode.CommitEdit();

                if (item is ReportTemplate reportTemplate)
                {
                    // A template name must be non-blank and unique across
                    // Repository.ReportTemplates; for example two templates named "Daily" give a
                    // count of 2, which fails, and the offending row is selected.
                    if (reportTemplate.Name == null
                        || reportTemplate.Name.Trim() == ""
                        || Repository.Instance.ReportTemplates.Where(t => t.Name == reportTemplate.Name).Count() > 1)
                    {
                        editorsValid = false;
                        radGridView.GetRowForItem(item).IsSelected = true;
                    }
                }
            }
            if (!editorsValid || radGridView.HasErrors())
            {
                MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var dbTemplateList = new List<DBReadyReportTemplate>();
            // Counts templates marked For Public View; the save is refused when the count is zero.
            var countPubliclyViewableTemplates = (byte)0;

            // Templates are built in the grid's current item order, so sorting or reordering the
            // grid changes the order that is saved.
            for (int i = 0; i < radGridView.Items.Count; i++)
            {
                var dbTemplate = new DBReadyReportTemplate(radGridView.Items[i] as ReportTemplate);
                dbTemplateList.Add(dbTemplate);
                if (dbTemplate.ForPublicView)
                    countPubliclyViewableTemplates++;
            }
            if (countPubliclyViewableTemplates == 0)
            {
                MyMessageBox.Show("At least one template must be available for public view.\n" +
                    "Please select the box For Public View on at least one template.", "Unable to Save",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Templates are saved before deleted ones are removed from periodic reports and IA
            // notifications.
            Repository.Instance.TTDatabase.SaveReportTemplates(dbTemplateList);
            DataGridIsDirty = false;

            if (deletedTemplates.Count > 0)
            {
                bool periodicReportChanged = false;
                bool periodicEnabledChange = false;
                bool ianotificationChanged = false;
                bool ianotiEnabledChange = false;

                // For each deleted template, its SmallID is removed from every periodic report's
                // TargetTemplates, and a report left with no targets is disabled.
                for (int i = 0; i < deletedTemplates.Count; i++)
                {
                    var deletedTemp = deletedTemplates[i];
                    for (int j = 0; j < Repository.Instance.PeriodicReports.Count; j++)
                    {
                        var pr = Repository.Instance.PeriodicReports[j];
                        if (pr.TargetTemplates != null)
                        {
                            if (Array.Exists(pr.TargetTemplates, tempId => tempId == deletedTemp.SmallID))
                            {
                                // Example: TargetTemplates [3, 5] with template 3 deleted becomes
                                // [5] and the report stays enabled; deleting 5 as well leaves []
                                // and disables it.
                                var remainingTemplates = pr.TargetTemplates.Where(id => id != deletedTemp.SmallID).ToArray();
                                pr.TargetTemplates = remainingTemplates;
                                periodicReportChanged = true;
                                if (pr.Enabled && pr.TargetTemplates.Length == 0)
                                {
                                    pr.Enabled = false;
                                    periodicEnabledChange = true;
                                }

                                App.Logger.Log(NLog.LogLevel.Trace, "Template '" + deletedTemplates[i].Name +
                                    "' used in PeriodicReports was deleted by " + Repository.Instance.LoggedInUser?.Name + "." +
                                    (periodicEnabledChange ? " Periodic report has been disabled." : null));
                            }
                        }
                    }

                    if (periodicReportChanged)
                    {
                        // The whole PeriodicReports collection is converted and saved, not only
                        // the reports that changed, and the resulting settings are logged.
                        List<DBReadyPeriodicReport> pReports = new List<DBReadyPeriodicReport>();
                        for (int j = 0; j < Repository.Instance.PeriodicReports.Count; j++)
                        {
                            pReports.Add(new DBReadyPeriodicReport(Repository.Instance.PeriodicReports[j]));
                        }
                        Repository.Instance.TTDatabase.SavePeriodicReports(pReports);
                        App.Logger.Log(NLog.LogLevel.Trace, GetPeriodicReportSettings());
                    }

                    for (int j = 0; j < Repository.Instance.IANotifications.Count; j++)
                    {
                        var ian = Repository.Instance.IANotifications[j];
                        // A notification that targets the deleted template has its target reset to
                        // 0 and is disabled if it was enabled.
                        if (ian.TargetTemplateId == deletedTemp.SmallID)
                        {
                            ian.TargetTemplateId = 0;
                            ianotificationChanged = true;
                            if (ian.Enabled)
                            {
                                ian.Enabled = false;
                                ianotiEnabledChange = true;
                            }

                            App.Logger.Log(NLog.LogLevel.Trace, "Template '" + deletedTemplates[i].Name +
                                "' used in IANotifications was deleted by " + Repository.Instance.LoggedInUser?.Name + "." +
                                (ianotiEnabledChange ? " IANotification has been disabled." : null));
                        }
                    }

                    if (ianotificationChanged)
                    {
                        // The full IANotifications collection is saved and its settings logged.
                        Repository.Instance.TTDatabase.SaveIANotifications(Repository.Instance.IANotifications);
                        App.Logger.Log(NLog.LogLevel.Trace, GetIANotificationSettings());
                    }
                }
                // The list is cleared after the cleanup so the next save does not process the same
                // deletions again.
                deletedTemplates.Clear();
            }
            // After a structural change the cached collections are nulled and the page rebuilt,
            // with the full-screen state passed through Repository so the layout can be restored.
            if (reportCollectionDirty)
            {
                Repository.Instance.ReportTemplates = null;
                Repository.Instance.PeriodicReports = null;
                Repository.Instance.IANotifications = null;
                Repository.Instance.ExpanderWasFullScreen = CurrentExpFullScreen;
                Repository.Instance.BindableReportTemplates = null;
                RefreshPage();
                // After the rebuild the last tab is selected again.
                TempsTabLayout.SelectedIndex = TempsTabLayout.Items.Count - 1;
            }
            else if (reportNameDirty)
            {
                reportNameDirty = false;
                // deliberately nulling just PeriodicReports (below) but not ReportTemplates so that order of items is preserved
                // To refresh periodic report view so target template names display correctly
                Repository.Instance.PeriodicReports = null;       
                // reset IANotifications view to use new template names.
                Repository.Instance.IANotifications = null;
            }
        }

        private void btnTemplatesUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            // Undo reloads everything from the database and rebuilds the page, throwing away all
            // pending template edits and deletions, including the deletedTemplates list.
            Repository.Instance.GlobalSettings = Repository.Instance.TTDatabase.GetGlobalSettings();
            // Undo discards pending global setting edits, so the global-only flag is cleared with
            // them.
            onlyGlobalSettingDirty = false;
            Repository.Instance.ReportTemplates = null;
            Repository.Instance.PeriodicReports = null;
            Repository.Instance.IANotifications = null;
            // The current full-screen state is passed through Repository so the rebuilt page can
            // restore the expander layout.
            Repository.Instance.ExpanderWasFullScreen = CurrentExpFullScreen;
            Repository.Instance.BindableReportTemplates = null;
            RefreshPage();
            TempsTabLayout.SelectedIndex = TempsTabLayout.Items.Count - 1;
        }

        /// <summary>
        /// Any checkbox click marks the page dirty, which makes the expander handler ask to save
        /// before switching sections.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            DataGridIsDirty = true;
        }

        /// <summary>
        /// Marks the page dirty when a global setting binding writes to its source; the template
        /// save uses onlyGlobalSettingDirty to skip the template work.
        /// </summary>
        private void GlobalSetting_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Source updates raised before the element has loaded are ignored, so initial binding
            // does not mark the page dirty.
            if (!(sender as FrameworkElement).IsLoaded)
                return;

            // onlyGlobalSettingDirty is set only when the page was clean before this edit; if the
            // grid was already dirty, it is left unchanged.
            var oldDirtyStatus = DataGridIsDirty;
            DataGridIsDirty = true;
            if (!oldDirtyStatus)
                onlyGlobalSettingDirty = true;
        }

        /// <summary>
        /// Reordering rows changes the order that save writes, so it marks the page dirty.
        /// </summary>
        private void ReorderBehavior_Reordered(object sender, ReorderedEventArgs e)
        {
            DataGridIsDirty = true;
        }

        /// <summary>
        /// Runs the same checks as the template save: it commits pending edits, then returns true
        /// for a blank or duplicate name on the row being edited, or for any grid error.
        /// </summary>
        private bool TemplatesGridViewHasErrors(RadGridView grid)
        {
            bool editorsValid = true;

            if (grid.Items.IsAddingNew)
                grid.Items.CommitNew();
            else if (grid.Items.IsEditingItem)
                grid.Items.CommitEdit();

            if (grid.RowInEditMode != null)
            {
                object item = grid.RowInEditMode.Item;
                grid.RowInEditMode.CommitEdit();
                // IsNullOrWhiteSpace covers the same null and blank cases as the null and Trim
                // test used in the save handler.
                if (item is ReportTemplate reportTemplate && (string.IsNullOrWhiteSpace(reportTemplate.Name)
                    || Repository.Instance.ReportTemplates.Where(rt => rt.Name == reportTemplate.Name).Count() > 1))
                {
                    editorsValid = false;
                    grid.GetRowForItem(item).IsSelected = true;
                }
            }
            if (!editorsValid || grid.HasErrors())
                return true;

            return false;
        }

        /// <summary>
        /// Commits any edit in progress on the clicked grid before the context menu opens, so menu
        /// commands act on committed values.
        /// </summary>
        private void TemplatesGridViewContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            RadGridView grid = (sender as RadContextMenu).GetClickedElement<RadGridView>();

            if (grid != null)
            {
                grid.CommitEdit();
            }
        }

        /// <summary>
        /// Allows a template delete only if it is not the last row and not the only public-view
        /// template, and asks for confirmation when an enabled periodic report or notification uses
        /// it.
        /// </summary>
        private void TemplatesGridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            RadGridView grid = sender as RadGridView;
            int rowCount = grid.Items.Count;
            // With one row or fewer the delete is cancelled, so at least one template always
            // remains.
            if (rowCount < 2)
            {
                MyMessageBox.Show("You cannot delete the last remaining template.", "Unable to Delete", MessageBoxButton.OK, MessageBoxImage.Hand);
                e.Cancel = true;
                return;
            }

            var template = grid.SelectedItem as ReportTemplate;
            // With no selected template the method returns without cancelling, so the delete goes
            // ahead but nothing is recorded in deletedTemplates.
            if (template == null)
                return;
            if (template.ForPublicView == true
                && Repository.Instance.ReportTemplates.Where(t => t != template && t.ForPublicView == true).Count() == 0)
            {
                MyMessageBox.Show("This template cannot be deleted as it is the only template " +
                    "configured for public view. At least one template must be set for public view.",
                    "Unable to Delete", MessageBoxButton.OK, MessageBoxImage.Hand);
                e.Cancel = true;
                return;
            }
            // Only enabled periodic reports and notifications trigger the confirmation; disabled
            // ones that target the template are updated quietly at save time.
            var confirmDelete = false;
            for (int i = 0; i < Repository.Instance.PeriodicReports.Count; i++)
            {
                var pr = Repository.Instance.PeriodicReports[i];
                if (pr.Enabled && pr.TargetTemplates != null)
                {
                    if (Array.Exists(pr.TargetTemplates, tempId => tempId == template.SmallID))
                    {
                        confirmDelete = true;
                        break;
                    }
                }
            }
            if (!confirmDelete)
            {
                for (int i = 0; i < Repository.Instance.IANotifications.Count; i++)
                {
                    var ian = Repository.Instance.IANotifications[i];
                    if (ian.Enabled && ian.TargetTemplateId == template.SmallID)
                    {
                        confirmDelete = true;
                        break;
                    }
                }
            }
            if (confirmDelete && MyMessageBox.Show($"The template {template.Name} is currently " +
                "being used by auto-report/notification features. Are you sure you want to delete this template?",
                "Confirm Delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
                return;
            }

            // The template is recorded so the save handler can remove its ID from periodic reports
            // and notifications.
            deletedTemplates.Add(template);
            DataGridIsDirty = true;
            // Selection moves to the following row; example: with 3 rows, deleting index 0 selects
            // index 1, and deleting index 2 clears the selection.
            var currentIndex = grid.Items.IndexOf(grid.SelectedItem);
            if (currentIndex < rowCount - 1)
                grid.SelectedItem = grid.Items[currentIndex + 1];
            else
                grid.SelectedItem = null;
        }

        /// <summary>
        /// Tab without Shift on the last visible column of the last row commits the edit and starts
        /// a new row at the first column instead of leaving the grid.
        /// </summary>
        private void TemplatesGridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                RadGridView grid = sender as RadGridView;
                if (grid.RowInEditMode != null)
                {
                    if (grid.CurrentColumn == grid.Columns.LastOrDefault(col => col.IsVisible)
                        && grid.Items.CurrentItem != null && grid.Items.CurrentItem == grid.Items[grid.Items.Count - 1])
                    {
                        grid.CommitEdit();
                        grid.BeginInsert();
                        grid.CurrentColumn = grid.Columns[0];
                        // Marking the key handled stops the grid's own Tab navigation from moving
                        // focus after the new row starts.
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sorting changes the item order that save writes, so it marks the page dirty.
        /// </summary>
        private void TemplatesGridView_Sorting(object sender, GridViewSortingEventArgs e)
        {
            DataGridIsDirty = true;
        }

        private void TemplatesGridView_PastingCellClipboardContent(object sender, GridViewCellClipboardEventArgs e)
        {
            var grid = sender as RadGridView;
            if (grid == null)
                return;

            DataGridIsDirty = true;

            var dataCollection = (sender as RadGridView).Items;
            if (dataCollection == null)
                return;

            // The grid's Tag must be a key in MainWindow.RowLimits; when the item count exceeds
            // that limit during an add, the paste is cancelled and the new row is dropped.
            if (dataCollection.Count > MainWindow.RowLimits[((RadGridView)sender).Tag.ToString()] && dataCollection.IsAddingNew)
            {
                e.Cancel = true;
                dataCollection.CancelNew();
            }
            VerifyRowLimit(grid);
        }

        /// <summary>
        /// Default colors are set only in memory and the page is marked dirty, so they are not
        /// stored until the views are saved.
        /// </summary>
        private void btnResoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            Repository.Instance.AdminSettings.SetDefaultColors();
            DataGridIsDirty = true;
        }

        /// <summary>
        /// Admin settings are saved first, then the security events cache is cleared and admin
        /// values are applied to user settings and temperature-unit collections, before global
        /// settings are saved.
        /// </summary>
        private void btnViewsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            Repository.Instance.TTDatabase.SaveAdminSettings(Repository.Instance.AdminSettings);
            Repository.Instance.SecurityEvents = null;
            Repository.Instance.ApplyAdminValuesOnUserSettings();
            Repository.Instance.ResetCollectionsWithTempUnits();
            Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, false);
            DataGridIsDirty = false;
        }

        /// <summary>
        /// Reloads admin and global settings from the database, discarding unsaved view changes.
        /// </summary>
        private void btnViewsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            Repository.Instance.AdminSettings = Repository.Instance.TTDatabase.GetAdminSettings();
            Repository.Instance.GlobalSettings = Repository.Instance.TTDatabase.GetGlobalSettings();
            DataGridIsDirty = false;
        }

        private void btnPrintSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, false);
            // Global settings are read back from the database after saving, and the configuration
            // is saved only if a text box edit set configIsDirty.
            Repository.Instance.GlobalSettings = Repository.Instance.TTDatabase.GetGlobalSettings();
            DataGridIsDirty = false;
            if (configIsDirty)
            {
                Repository.Instance.TTDatabase.SaveConfiguration(Repository.Instance.Configuration);
                configIsDirty = false;
            }
        }

        /// <summary>
        /// Reloads global settings and configuration from the database and clears both dirty flags.
        /// </summary>
        private void btnPrintUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            Repository.Instance.GlobalSettings = Repository.Instance.TTDatabase.GetGlobalSettings();
            Repository.Instance.Configuration = Repository.Instance.TTDatabase.GetConfiguration();
            DataGridIsDirty = false;
            configIsDirty = false;
        }

        /// <summary>
        /// Any key press in these text boxes sets configIsDirty; Ctrl+Alt+S also toggles subway
        /// mode, marks the page dirty and logs the change.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifier and S keys are read from the current keyboard state rather than from e.Key,
            // so either Ctrl and either Alt key is accepted.
            if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    if (Keyboard.IsKeyDown(Key.S))
                    {
                        Repository.Instance.Configuration.IsSubway = !Repository.Instance.Configuration.IsSubway;
                        DataGridIsDirty = true;
                        App.Logger.Log(NLog.LogLevel.Trace, "Subway mode turned " + 
                            (Repository.Instance.Configuration.IsSubway ? "on" : "off") 
                            + " by " + Repository.Instance.LoggedInUser?.Name + ".");
                    }
                }
            }
            configIsDirty = true;
        }

        /// <summary>
        /// Forces enabled account fields to push their values through their bindings so validation
        /// runs, and returns true if any field reports a validation error.
        /// </summary>
        private bool AcctSettingsHasErrors(StackPanel acctSettingsContainer)
        {
            var hasError = false;
            var dataIsDirty = DataGridIsDirty;        // to save condition before updating datasources

            var pwdBox = FindVisualChildByName<PasswordBox>(acctSettingsContainer, "txtPwd");
            // Disabled fields are neither pushed nor validated.
            if (pwdBox.IsEnabled)
            {
                pwdBox.GetBindingExpression(PasswordBoxAssistant.BoundPassword).UpdateSource();
                if (Validation.GetHasError(pwdBox))
                    hasError = true;
            }

            foreach (var txtBox in acctSettingsContainer.ChildrenOfType<TextBox>())
            {
                if (txtBox.IsEnabled)
                {
                    // The null-conditional skips text boxes that have no Text binding.
                    txtBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                    if (Validation.GetHasError(txtBox))
                        hasError = true;
                }
            }
            DataGridIsDirty = dataIsDirty;          // to reset dirty condition

            return hasError;
        }

        /// <summary>
        /// Clears the in-memory global settings rather than reloading them here, and marks the page
        /// clean.
        /// </summary>
        private void btnAcctSettingsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            Repository.Instance.GlobalSettings = null;
            DataGridIsDirty = false;
        }
    }
}
