/*
 * A WPF page shows a tab control with one tab per report template, followed by a settings tab.
 * RefreshPage rebuilds those tabs from Repository.Instance.BindableReportTemplates and resets the
 * dirty flags. When a report tab's grid loads, it is bound to its template's events and the
 * template's saved layout, filters and sorting are applied. When the grid unloads, any filter or
 * sort changes flagged by the grid handlers are written back to the template. Handlers on the
 * settings tab record what kind of edit is pending through DataGridIsDirty and several private
 * flags, and importing settings is refused until those edits are saved. The static connectingPage
 * field lets the attached ConnectionId callback reach the current page instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using BRADEVAN;
using NLog;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace GARLALIX
{
    public partial class TempsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Id an element carries in the page markup; ConnectTemplateEvents attaches its handlers
        /// when the element is created, also inside the report-tab template.
        /// </summary>
        public static readonly DependencyProperty ConnectionIdProperty = DependencyProperty.RegisterAttached("ConnectionId", typeof(int), typeof(TempsPage),
            new PropertyMetadata(0, (d, e) => connectingPage?.ConnectTemplateEvents((int)e.NewValue, d)));

        public static int GetConnectionId(DependencyObject d) { return (int)d.GetValue(ConnectionIdProperty); }
        public static void SetConnectionId(DependencyObject d, int value) { d.SetValue(ConnectionIdProperty, value); }

        /// <summary>
        /// The ConnectionId callback is static, so it reaches the page through this field. The
        /// field holds the page most recently constructed or refreshed.
        /// </summary>
        private static TempsPage connectingPage;

        private bool currentExpFullScreen;
        private Expander currentExpander;
        private bool configIsDirty;
        /// <summary>
        /// True while the only pending change is typing in a settings text box that began with no
        /// grid edit pending. Grid edits, deletes and checkbox clicks set it back to false.
        /// </summary>
        private bool onlyGlobalSettingDirty;
        /// <summary>
        /// Set when a ReportTemplate row is inserted or deleted, which changes the set of report
        /// tabs.
        /// </summary>
        private bool reportCollectionDirty;
        /// <summary>
        /// Set when an edit to an existing ReportTemplate row is committed.
        /// </summary>
        private bool reportNameDirty;
        /// <summary>
        /// Set true while cboViewScope_SelectionChanged runs; cleared at its end and again by
        /// GridView_DataLoaded.
        /// </summary>
        private bool isChangingScope;
        /// <summary>
        /// Cleared on a mouse press on the scope combo and by GridView_DataLoaded.
        /// </summary>
        private bool isMovingRange;
        private List<ReportTemplate> deletedTemplates = new List<ReportTemplate>();

        public event PropertyChangedEventHandler PropertyChanged;

        public TempsPage()
        {
            // Assigned before InitializeComponent so that ConnectionId callbacks raised while the
            // markup loads reach this instance.
            connectingPage = this;
            InitializeComponent();
            RefreshPage();
        }

        public bool CurrentExpFullScreen
        {
            // The setter raises PropertyChanged on every assignment, even when the value is
            // unchanged.
            get { return currentExpFullScreen; }
            set
            {
                currentExpFullScreen = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentExpFullScreen)));
            }
        }

        /// <summary>
        /// Rebuilds the tabs: one per report template, then the settings tab.
        /// </summary>
        public void RefreshPage()
        {
            connectingPage = this;
            currentExpander = null;
            CurrentExpFullScreen = false;
            deletedTemplates.Clear();
            reportCollectionDirty = false;
            reportNameDirty = false;
            onlyGlobalSettingDirty = false;
            DataGridIsDirty = false;
            // When this runs from the constructor, IsLoaded is still false; it is true only when
            // the page is refreshed after it has loaded, for example after an import.
            Repository.Instance.ReportMgrReloading = IsLoaded;
            TempsTabLayout.Items.Clear();
            foreach (ReportTemplate template in Repository.Instance.BindableReportTemplates)
            {
                // The template itself is the tab's Content, so it becomes the DataContext of the
                // template's TabItemGrid, which TabItemGrid_Loaded reads.
                TempsTabLayout.Items.Add(new RadTabItem { Header = template.Name, Content = template, ContentTemplate = (DataTemplate)FindResource("ReportTabTemplate") });
            }
            // The settings tab is added last, and btnImportSettings_Click selects it with Count -
            // 1.
            TempsTabLayout.Items.Add(SettingsTab);
        }

        /// <summary>
        /// Loads the events again after new data arrived: every template's range when reloadAll,
        /// otherwise only the template on screen, and rebinds the grid on screen.
        /// </summary>
        public void ReloadData(bool reloadAll)
        {
            // This is null when the settings tab is selected, because that tab's Content is not a
            // ReportTemplate; in that case only reloadAll reloads anything.
            ReportTemplate shown = (TempsTabLayout.SelectedItem as RadTabItem)?.Content as ReportTemplate;
            foreach (ReportTemplate template in Repository.Instance.BindableReportTemplates)
            {
                // Templates whose GridViewSource is still null have never been displayed and are
                // skipped; TabItemGrid_Loaded loads them on first display. For example, with three
                // templates of which only the first has been shown, reloadAll reloads only the
                // first.
                if (template == shown || (reloadAll && template.GridViewSource != null))
                    template.LoadData(template.ViewScope);
            }
            // The first TabItemGrid found in the tab control's visual tree receives the shown
            // template's source.
            Grid grid = FindVisualChildByName<Grid>(TempsTabLayout, "TabItemGrid");
            RadGridView gv = grid?.FindChildByType<RadGridView>();
            if (gv != null && shown != null)
                gv.ItemsSource = shown.GridViewSource;
        }

        public void PromptUserToSave()
        {
            MyMessageBox.Show("You have unsaved changes. Please save or undo your changes before continuing.", "Unsaved Changes", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Stops new rows at the grid's limit (MainWindow.RowLimits, keyed by its Tag) and shows
        /// the limit label "{Tag}_RowLimitLabel" of its section.
        /// </summary>
        public void VerifyRowLimit(RadGridView grid)
        {
            // Grids without a Tag, or whose Tag is not a key in RowLimits, have no limit, and
            // their CanUserInsertRows is left unchanged.
            if (grid?.Tag == null || !MainWindow.RowLimits.TryGetValue(grid.Tag.ToString(), out int limit))
                return;
            // With a limit of 10: at 10 items, inserting is turned off and the label is shown.
            // After a delete brings the count to 9, inserting is turned back on and the label is
            // hidden; Hidden keeps its layout space.
            bool full = grid.Items.Count >= limit;
            grid.CanUserInsertRows = !full;
            // The label is searched for below the grid's enclosing Expander, or below the grid's
            // direct parent when no Expander encloses it.
            var label = FindVisualChildByName<TextBlock>(grid.ParentOfType<Expander>() ?? (DependencyObject)grid.Parent, grid.Tag + "_RowLimitLabel");
            if (label != null)
                label.Visibility = full ? Visibility.Visible : Visibility.Hidden;
        }

        public T FindVisualParentByName<T>(DependencyObject child, string name) where T : FrameworkElement
        {
            DependencyObject parent = child;
            while (parent != null)
            {
                if (parent is T element && element.Name == name)
                    return element;
                // Visual elements climb the visual tree and fall back to the logical parent where
                // no visual parent exists; elements that are not Visual climb only the logical
                // tree.
                parent = parent is Visual ? VisualTreeHelper.GetParent(parent) ?? LogicalTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// The search is depth-first in child order and returns the first match; the starting
        /// element itself is not tested.
        /// </summary>
        public T FindVisualChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == name)
                    return element;
                T found = FindVisualChildByName<T>(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        #region Reports tab
        /// <summary>
        /// Runs each time a report tab's content loads, that is, whenever the tab is displayed.
        /// </summary>
        private void TabItemGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            ReportTemplate template = grid.DataContext as ReportTemplate;
            RadGridView gv = grid.FindChildByType<RadGridView>();
            if (template == null || gv == null)
                return;
            grid.Tag = template;
            (gv.Columns["Temp"] as GridViewExpressionColumn).Expression = (Expression<Func<TTEvent, string>>)(ev => BLEManager.BuildTempValue(ev, Repository.Instance.UserSettings, Schema.Single));
            (gv.Columns["TempDiff"] as GridViewExpressionColumn).Expression = (Expression<Func<TTEvent, string>>)(ev => BLEManager.BuildTempDiffValue(ev, Repository.Instance.UserSettings, Schema.Single));
            (gv.Columns["ZoneLimits"] as GridViewExpressionColumn).Expression = (Expression<Func<TTEvent, string>>)(ev => BLEManager.BuildZoneLimitsValue(ev, Repository.Instance.UserSettings, Schema.Single));
            // Events are loaded only the first time a tab is shown; later displays reuse the
            // source, which ReloadData and a scope change refresh.
            if (template.GridViewSource == null)
                template.LoadData(template.ViewScope);
            gv.SetPropertiesFromSettings(new ViewSettings(template));
            // Existing filters are cleared before the template's saved filters are loaded, so
            // filters do not pile up across displays.
            gv.ClearFilters();
            gv.LoadColumnFilters(template.FilterSettings);
            gv.LoadSortDescriptors(template);
            gv.ItemsSource = template.GridViewSource;
            // When the order is not reversed, the grid scrolls to its last row.
            if (!Repository.Instance.AdminSettings.ReverseChronoOrder && gv.Items.Count > 0)
                gv.ScrollIntoViewAsync(gv.Items[gv.Items.Count - 1], null);
        }

        /// <summary>
        /// Keeps the filters and sorting changed in the tab's grid in its template (Tag), which
        /// the templates' Save stores and auto-reports and IAN apply.
        /// </summary>
        private void TabItemGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Uses the template stored in Tag by TabItemGrid_Loaded. Only settings flagged by
            // GridView_Filtering or GridView_Sorting are written back, so an untouched grid leaves
            // the template's saved settings alone.
            Grid grid = sender as Grid;
            ReportTemplate template = grid.Tag as ReportTemplate;
            RadGridView gv = grid.FindChildByType<RadGridView>();
            if (template == null || gv == null)
                return;
            if (template.FiltersStale)
                template.FilterSettings = gv.SaveColumnFilters();
            if (template.SortingStale)
                gv.SaveSortDescriptorsToTemplate(template);
            template.FiltersStale = template.SortingStale = false;
        }

        private void cboViewScope_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            isMovingRange = false;
        }

        private void cboViewScope_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as RadComboBox;
            var template = combo.DataContext as ReportTemplate;
            // Selection changes made before the combo has loaded, such as its initial binding, and
            // items that are not a Scope are ignored.
            if (template == null || e.AddedItems.Count == 0 || !(e.AddedItems[0] is Scope) || !combo.IsLoaded)
                return;
            isChangingScope = true;
            template.ViewScope = (Scope)e.AddedItems[0];
            var tabGrid = FindVisualParentByName<Grid>(combo, "TabItemGrid");
            // DateRange does not load anything here; it only enables the refresh button so dates
            // can be chosen first. Every other scope loads at once under a busy cursor.
            if (template.ViewScope == Scope.DateRange)
            {
                if (tabGrid?.FindName("btnRefresh") is Button refresh)
                    refresh.IsEnabled = true;
            }
            else
            {
                UiServices.SetBusyState();
                // CurrentDay resets the range start to today before the events are loaded.
                if (template.ViewScope == Scope.CurrentDay)
                    template.DateRangeStart = DateTime.Today;
                template.LoadData(template.ViewScope);
                var gv = tabGrid?.FindChildByType<RadGridView>();
                if (gv != null)
                    gv.ItemsSource = template.GridViewSource;
            }
            isChangingScope = false;
        }

        /// <summary>
        /// Returns null when the sender's DataContext is not a ReportTemplate, and callers then do
        /// nothing. The cast throws if the sender is not a FrameworkElement.
        /// </summary>
        private ReportTemplate GridTemplate(object grid)
        {
            return ((FrameworkElement)grid).DataContext as ReportTemplate;
        }

        private void GridView_DataLoaded(object sender, EventArgs e)
        {
            isMovingRange = false;
            isChangingScope = false;
        }

        private void GridView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            var template = GridTemplate(sender);
            if (template == null)
                return;
            // Only the Question and Answer column widths are kept on the template.
            if (e.Column.UniqueName == "Question")
                template.QuestionWidth = e.NewWidth;
            else if (e.Column.UniqueName == "Answer")
                template.AnswerWidth = e.NewWidth;
        }

        private void GridView_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            // An event is saved only for a committed edit that changed the value on a TTEvent row;
            // cancelled edits and commits with no change write nothing.
            if (e.EditAction == GridViewEditAction.Commit && !Equals(e.OldData, e.NewData) && e.Cell.ParentRow?.Item is TTEvent ev)
            {
                Repository.Instance.TTDatabase.SaveEvent(ev);
                App.Logger.Log(LogLevel.Trace, "Event " + ev.EventNum + " " + e.Cell.Column.UniqueName + " changed by " + Repository.Instance.LoggedInUser?.Name + ".");
            }
        }

        private void GridView_ElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            // Empty cells are exported as "-" instead of blank.
            if (e.Element == ExportElement.Cell && e.Value == null)
                e.Value = "-";
        }

        private void GridView_Sorting(object sender, GridViewSortingEventArgs e)
        {
            var template = GridTemplate(sender);
            // GridView_Sorting and GridView_Filtering set these flags, and TabItemGrid_Unloaded
            // reads them.
            if (template != null)
                template.SortingStale = true;
        }

        private void GridView_Filtering(object sender, GridViewFilteringEventArgs e)
        {
            var template = GridTemplate(sender);
            if (template != null)
                template.FiltersStale = true;
        }

        /// <summary>
        /// The filter lists offer every value of the loaded range, not only the rows shown.
        /// </summary>
        private void GridView_DistinctValuesLoading(object sender, GridViewDistinctValuesLoadingEventArgs e)
        {
            var template = GridTemplate(sender);
            if (template?.TTEvents == null)
                return;
            // Values are drawn from template.TTEvents rather than the grid's filtered Items, so
            // the list also contains values hidden by other filters. Nulls are dropped, duplicates
            // are removed using Equals, and the result is ordered as text, so 10 sorts before 9.
            e.ItemsSource = template.TTEvents.Select(ev => e.Column.GetValueForItem(ev)).Where(v => v != null).Distinct().OrderBy(v => v.ToString()).ToList();
        }

        private void GridView_FilterOperatorsLoading(object sender, GridViewFilterOperatorsLoadingEventArgs e)
        {
            // Date and Time columns lose the text-matching operators, leaving their comparison
            // operators.
            if (e.Column.UniqueName == "Date" || e.Column.UniqueName == "Time")
            {
                foreach (var op in new[] { FilterOperator.Contains, FilterOperator.DoesNotContain, FilterOperator.StartsWith, FilterOperator.EndsWith, FilterOperator.IsContainedIn, FilterOperator.IsNotContainedIn })
                    e.AvailableOperators.Remove(op);
            }
        }

        private void GridView_ColumnReordering(object sender, GridViewColumnEventArgs e)
        {
            // Only FullGroupNum is blocked from being dragged to a new position.
            e.Cancel = e.Column.UniqueName == "FullGroupNum";
        }

        private void GridView_ColumnDisplayIndexChanged(object sender, GridViewColumnEventArgs e)
        {
            var template = GridTemplate(sender);
            // The column order is saved only for grids that have an EventNum column.
            if (template != null && (sender as RadGridView).Columns["EventNum"] != null)
                (sender as RadGridView).SaveColumnIndicesToTemplate(template);
        }

        /// <summary>
        /// The column chooser lists the grid's columns; each column gets the template as its
        /// DataContext for TemplateGVContextMenu_Click.
        /// </summary>
        private void TemplateGVContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            var menu = sender as RadContextMenu;
            RadGridView grid = menu.GetClickedElement<RadGridView>();
            if (grid == null)
                return;
            // Each column takes the grid's DataContext, so a chooser item bound to a column can
            // reach the template.
            foreach (var column in grid.Columns)
                column.DataContext = grid.DataContext;
            menu.ItemsSource = grid.Columns.Where(c => c.UniqueName != "FullGroupNum").ToList();
        }

        private void TemplateGVContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var menu = sender as RadContextMenu;
            // A menu with nothing to list closes straight after opening; this also happens when no
            // grid was found under the click.
            if (menu.Items.Count == 0)
                menu.IsOpen = false;
        }
        #endregion

        #region Settings tab
        private void GridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the row limit as soon as a settings grid loads.
            VerifyRowLimit(sender as RadGridView);
        }

        private void GridView_BeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            // Starting any grid edit counts as a grid change, so onlyGlobalSettingDirty is
            // cleared.
            DataGridIsDirty = true;
            onlyGlobalSettingDirty = false;
        }

        private void GridView_RowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            // A cancelled edit sets no flags, but the row limit is checked again in any case
            // because the row count may have changed.
            if (e.EditAction == GridViewEditAction.Commit)
            {
                DataGridIsDirty = true;
                if (e.EditedItem is ReportTemplate)
                {
                    if (e.EditOperationType == GridViewEditOperationType.Insert)
                        reportCollectionDirty = true;
                    else
                        reportNameDirty = true;
                }
            }
            VerifyRowLimit(sender as RadGridView);
        }

        private void GridView_Deleting(object sender, GridViewDeletingEventArgs e)
        {
            DataGridIsDirty = true;
            onlyGlobalSettingDirty = false;
        }

        private void GridView_Deleted(object sender, GridViewDeletedEventArgs e)
        {
            if (e.Items.OfType<ReportTemplate>().Any())
                reportCollectionDirty = true;
            VerifyRowLimit(sender as RadGridView);
        }

        private void GridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            RadGridView grid = sender as RadGridView;
            // Pressing Tab, without Shift, in the last visible column of the last row while
            // editing commits the row and starts a new row at the first column. At the row limit
            // it only commits. Handled stops the default Tab movement.
            if (e.Key == Key.Tab && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && grid.RowInEditMode != null
                && grid.CurrentColumn == grid.Columns.LastOrDefault(col => col.IsVisible)
                && grid.Items.CurrentItem != null && grid.Items.CurrentItem == grid.Items[grid.Items.Count - 1])
            {
                grid.CommitEdit();
                if (grid.CanUserInsertRows)
                {
                    grid.BeginInsert();
                    grid.CurrentColumn = grid.Columns[0];
                }
                e.Handled = true;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The grid is the one in the same Grid panel as the button.
            RadGridView grid = (sender as Button).ParentOfType<Grid>()?.FindChildByType<RadGridView>();
            if (grid == null)
                return;
            // A row still being added is simply cancelled. Otherwise any pending edit is
            // cancelled, and the grid's Delete command runs only if it can execute.
            if (grid.Items.IsAddingNew)
                grid.Items.CancelNew();
            else
            {
                if (grid.Items.IsEditingItem)
                    grid.CancelEdit();
                var deleteCommand = RadGridViewCommands.Delete as RoutedUICommand;
                if (deleteCommand.CanExecute(null, grid))
                    deleteCommand.Execute(null, grid);
            }
            VerifyRowLimit(grid);
        }

        private void GridViewContextMenu_Opening(object sender, RadRoutedEventArgs e)
        {
            (sender as RadContextMenu).GetClickedElement<RadGridView>()?.CommitEdit();
        }

        private void MultiSelectRadComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Space or Enter opens the drop-down; Handled stops the key's default action.
            if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                (sender as RadComboBox).IsDropDownOpen = true;
                e.Handled = true;
            }
        }

        private void GridTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing a text box inside a row selects that row.
            GridViewRow row = (sender as TextBox).ParentOfType<GridViewRow>();
            if (row != null)
                row.IsSelected = true;
        }

        private void GridTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).ParentOfType<RadGridView>()?.CommitEdit();
        }

        /// <summary>
        /// Adds or removes the clicked template in the auto-report row's target templates.
        /// </summary>
        private void TargetTemplateCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            // The checkbox sits either in a grid row, whose Item is the report, or inside a combo
            // drop-down whose DataContext is the report.
            var report = (cb.ParentOfType<GridViewRow>()?.Item ?? cb.ParentOfType<RadComboBox>()?.DataContext) as PeriodicReport;
            // Unchecking when the report has no target list does nothing.
            if (report == null || cb.IsChecked == false && report.TargetTemplates == null)
                return;
            // Tag holds a boxed short, and unboxing requires exactly a short.
            short id = (short)cb.Tag;
            var ids = (report.TargetTemplates ?? new short[0]).Where(t => t != id);
            // The id is removed first and added back only when checked, so no id is ever
            // duplicated. Starting from {1,3}, checking 2 gives {1,3,2} and unchecking 3 gives
            // {1}. Assigning a new array replaces the old one.
            report.TargetTemplates = (cb.IsChecked == true ? ids.Append(id) : ids).ToArray();
            // Raised by hand so that the text shown for the targets follows the new array.
            report.OnPropertyChanged(nameof(PeriodicReport.TargetTemplatesStr));
            DataGridIsDirty = true;
            onlyGlobalSettingDirty = false;
        }

        /// <summary>
        /// Adds or removes the clicked day in the notification row's weekdays.
        /// </summary>
        private void WeekdayCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            var notif = (cb.ParentOfType<GridViewRow>()?.Item ?? cb.ParentOfType<RadComboBox>()?.DataContext) as IANotification;
            if (notif == null)
                return;
            // Tag holds a DayOfWeek, which is stored as its byte value, from Sunday = 0 to
            // Saturday = 6.
            byte day = (byte)(DayOfWeek)cb.Tag;
            var days = notif.Weekdays.Where(d => d != day);
            notif.Weekdays = (cb.IsChecked == true ? days.Append(day) : days).ToArray();
            DataGridIsDirty = true;
            onlyGlobalSettingDirty = false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            // Only typing while the box has keyboard focus counts; text set by bindings or during
            // loading does not.
            if (!textBox.IsLoaded || !textBox.IsKeyboardFocusWithin)
                return;
            // onlyGlobalSettingDirty becomes true only if no grid change was already pending.
            if (!DataGridIsDirty)
                onlyGlobalSettingDirty = true;
            DataGridIsDirty = true;
        }

        private void textbox_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        private void passwordbox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as PasswordBox).SelectAll();
        }

        private void PortalSave_Click(object sender, RoutedEventArgs e)
        {
            var settings = Repository.Instance.GlobalSettings;
            // If registration is on but the endpoint is malformed, registration is switched off
            // and a warning is shown; the settings are still saved, with registration off.
            if (settings.TempCloudRegistered && !VeltadorPortalHelper.EndpointIsWellFormed())
            {
                settings.TempCloudRegistered = false;
                MyMessageBox.Show("The portal address is not valid. Check the portal settings and try again.", "Portal", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (settings.TempCloudRegistered)
                VeltadorPortalHelper.RefreshHeaders();
            // Saved in both cases, and the portal's dirty flag is then cleared.
            Repository.Instance.TTDatabase.SaveGlobalSettings(settings, false);
            MainWindow.PortalSettingsDirty = false;
            App.Logger.Log(LogLevel.Trace, "Cloud portal upload turned " + (settings.TempCloudRegistered ? "on" : "off") + " by " + Repository.Instance.LoggedInUser?.Name + ".");
        }

        private void btnPortalInfo_Click(object sender, RoutedEventArgs e)
        {
            MyMessageBox.Show("When enabled, temperature records are sent to the cloud portal after each probe upload and each verification.", "Portal", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void OnNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link through the shell; Handled stops the page from navigating to it
            // itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void EnableSftp_Click(object sender, RoutedEventArgs e)
        {
            // Saves the global settings as soon as the toggle is clicked.
            Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, false);
            App.Logger.Log(LogLevel.Trace, "SFTP upload turned " + (Repository.Instance.GlobalSettings.SftpEnabled ? "on" : "off") + " by " + Repository.Instance.LoggedInUser?.Name + ".");
        }

        private void btnExportSettings_Click(object sender, RoutedEventArgs e)
        {
            if (new SetupExportManager(true).ExportSettings())
                App.Logger.Log(LogLevel.Trace, "Settings exported by " + Repository.Instance.LoggedInUser?.Name + ".");
        }

        private void btnImportSettings_Click(object sender, RoutedEventArgs e)
        {
            // Import is refused while grid changes are unsaved, because the import ends by
            // rebuilding the page and resetting the dirty flags.
            if (DataGridIsDirty)
            {
                PromptUserToSave();
                return;
            }
            // Each checkbox chooses one part of the settings to import.
            var mgr = new SetupExportManager(chkImportUsers.IsChecked == true, chkImportAutoImport.IsChecked == true, chkImportAutoReport.IsChecked == true,
                chkImportSubtitle.IsChecked == true, chkImportEmailAcct.IsChecked == true, chkImportIan.IsChecked == true);
            if (!mgr.ImportSettings(null))
                return;
            if (mgr.AutoReportDisabled || mgr.IANDisabled)
                MyMessageBox.Show((mgr.AutoReportDisabled ? "Auto-generated reports" : "Insufficient activity notifications") + (mgr.AutoReportDisabled && mgr.IANDisabled ? " and insufficient activity notifications" : "")
                    + " were switched off" + (mgr.MissingEmailAcct ? " because no email account is set up." : " because their settings are incomplete.") + " Check them in the settings below.",
                    "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            Repository.Instance.BindableReportTemplates = null;
            RefreshPage();
            // Selects the settings tab again; RefreshPage always leaves it last.
            TempsTabLayout.SelectedIndex = TempsTabLayout.Items.Count - 1;
        }

        private void btnSftpInfo_Click(object sender, RoutedEventArgs e)
        {
            MyMessageBox.Show("When enabled, a CSV file of the temperature records is uploaded by SFTP after each probe upload and each verification.", "SFTP", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion
    }

    /// <summary>
    /// True when the id (first value: a template id or a weekday) is among the row's ids (second
    /// value: a report's target templates or a notification's weekdays).
    /// </summary>
    public class TemplateSelectedConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns false unless there are exactly two values, the first is IConvertible and the
            // second is enumerable. Both sides are compared as Int32, so a short template id or a
            // byte weekday matches; for example, (short)2 against [1, 2] gives true.
            return values.Length == 2 && values[0] is IConvertible id && values[1] is IEnumerable ids
                && ids.Cast<IConvertible>().Any(i => i.ToInt32(culture) == id.ToInt32(culture));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter works in one direction only; checkbox clicks update the arrays through
            // their Click handlers.
            throw new NotSupportedException();
        }
    }
}
