/*
 * Code-behind for a page that shows report templates in tabs, each with a grid of events, date
 * pickers, navigation, refresh, verify, print and export controls. Every handler starts from the
 * control that raised it and walks up to that tab's Grid named "TabItemGrid". It gets the
 * ReportTemplate from the sender's, grid's or Tag's data context and the tab's RadGridView as a
 * child of that Grid. Reloading follows one pattern: change the template's date range, call
 * LoadData with its ViewScope, then bind the grid's ItemsSource to GridViewSource. The
 * isChangingScope and isMovingRange flags make the date picker handlers ignore date changes made
 * by code rather than by the user.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using NLog;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using BRADEVAN;
using FluentDateTime;

using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Action = System.Action;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using BRIREREX;
using System.ComponentModel;



namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for TempsPage.xaml
    /// </summary>
    public partial class TempsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Applies a column visibility checkbox from the grid's context menu to the template. The
        /// checkbox Tag carries the column, which may be a data column or an expression column, and
        /// the column's DataContext is the template it belongs to.
        /// </summary>
        private void TemplateGVContextMenu_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // Either column kind is cast to the common GridViewColumn base. Any other Tag, or no
            // sender checkbox, leaves column null and the handler does nothing.
            GridViewColumn column = (cb?.Tag is GridViewDataColumn) ? (GridViewColumn)(cb?.Tag as GridViewDataColumn) : cb?.Tag as GridViewExpressionColumn;

            if (column == null) return;

            ReportTemplate currentTemplate = column.DataContext as ReportTemplate;
            if (currentTemplate == null) return;

            // The CommandParameter string picks which visibility flag to set. Most keys match the
            // property name, but "SafeZone" sets ZoneVisible. Unknown keys fall through to default
            // and change nothing.
            var commandParameter = cb.CommandParameter.ToString();
            switch (commandParameter)
            {
                case "EventNum":
                    // GetValueOrDefault turns an indeterminate (null) checkbox into false, so that
                    // state hides the column.
                    currentTemplate.EventNumVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "GroupNum":
                    currentTemplate.GroupNumVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "SeqNum":
                    currentTemplate.SeqNumVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "UnitSerial":
                    currentTemplate.UnitSerialVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "UnitName":
                    currentTemplate.UnitNameVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "User":
                    currentTemplate.UserVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "ProgramGroup":
                    currentTemplate.ProgramGroupVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Program":
                    currentTemplate.ProgramVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Equipment":
                    currentTemplate.EquipmentVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Question":
                    currentTemplate.QuestionVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Item":
                    currentTemplate.ItemVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Date":
                    currentTemplate.DateVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Time":
                    currentTemplate.TimeVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Answer":
                    currentTemplate.AnswerVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Outcome":
                    currentTemplate.OutcomeVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Temp":
                    currentTemplate.TempVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "TempDiff":
                    currentTemplate.TempDiffVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "ZoneLimits":
                    currentTemplate.ZoneLimitsVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "SafeZone":
                    currentTemplate.ZoneVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "Comments":
                    currentTemplate.CommentsVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                case "VerifiedBy":
                    currentTemplate.VerifiedByVisible = cb.IsChecked.GetValueOrDefault();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the tab's range back one period for its scope, reloads the data and rebinds the
        /// grid. btnNext_Click is the same handler going forward.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            var prevButton = sender as Button;
            var currentTemplate = prevButton.DataContext as ReportTemplate;

            DateTime startDate = currentTemplate.DateRangeStart;
            // While this flag is set, the date picker handlers return at once. Changing
            // DateRangeStart below therefore does not also start their own reload or refresh
            // logic.
            isMovingRange = true;

            switch (currentTemplate.ViewScope)
            {
                case Scope.CurrentDay:
                    // Day scope steps back exactly one day, for example from the 15th to the 14th.
                    currentTemplate.DateRangeStart = startDate.AddDays(-1);
                    break;
                case Scope.WholeWeek:
                    // Week scope first snaps the start to the first day of its fiscal week and
                    // then steps back seven days. A start in the middle of a week therefore lands
                    // on the first day of the week before, not seven days before the old start.
                    currentTemplate.DateRangeStart = startDate.FirstDayOfFiscalWeek().AddDays(-7);
                    break;
                case Scope.WholeMonth:
                    // Month scope snaps to the first of the month and then moves to the month
                    // before. For example, a start of 15 March becomes 1 March and then 1
                    // February. Other scopes, such as DateRange, leave the start as it is and only
                    // reload.
                    currentTemplate.DateRangeStart = startDate.FirstDayOfMonth().PreviousMonth();
                    break;
            }

            currentTemplate.LoadData(currentTemplate.ViewScope);

            var gv = FindVisualParentByName<Grid>(prevButton, "TabItemGrid").FindChildByType<RadGridView>();
            gv.IsBusy = true;
            // A synchronous empty Invoke at Render priority makes the dispatcher process waiting
            // render work first. The busy indicator is then drawn before the blocking rebind
            // below.
            gv.Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() => { }));
            gv.ItemsSource = currentTemplate.GridViewSource;
            // Unless the admin setting reverses the order, the view is scrolled to the last row so
            // the end of the list is visible. With ReverseChronoOrder set, the grid stays at its
            // top.
            if (!Repository.Instance.AdminSettings.ReverseChronoOrder && gv.Items.Count > 0)
            {
                gv.ScrollIntoViewAsync(gv.Items[gv.Items.Count - 1], null);
            }
            gv.IsBusy = false;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            var nextButton = sender as Button;
            var currentTemplate = nextButton.DataContext as ReportTemplate;

            DateTime startDate = currentTemplate.DateRangeStart;
            isMovingRange = true;

            switch (currentTemplate.ViewScope)
            {
                case Scope.CurrentDay:
                    // Mirror of the previous button: one day forward, for example from the 15th to
                    // the 16th.
                    currentTemplate.DateRangeStart = startDate.AddDays(1);
                    break;
                case Scope.WholeWeek:
                    // Snaps to the first day of the fiscal week, then goes seven days ahead, to
                    // the first day of the next week.
                    currentTemplate.DateRangeStart = startDate.FirstDayOfFiscalWeek().AddDays(7);
                    break;
                case Scope.WholeMonth:
                    // Goes from the first of this month to the next month, for example from 15
                    // March to 1 April.
                    currentTemplate.DateRangeStart = startDate.FirstDayOfMonth().NextMonth();
                    break;
            }

            currentTemplate.LoadData(currentTemplate.ViewScope);

            var gv = FindVisualParentByName<Grid>(nextButton, "TabItemGrid").FindChildByType<RadGridView>();
            gv.IsBusy = true;
            gv.Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() => { }));
            gv.ItemsSource = currentTemplate.GridViewSource;
            if (!Repository.Instance.AdminSettings.ReverseChronoOrder && gv.Items.Count > 0)
            {
                gv.ScrollIntoViewAsync(gv.Items[gv.Items.Count - 1], null);
            }
            gv.IsBusy = false;
        }

        /// <summary>
        /// Reloads right away when the single date picker changes, but only in day scope. In week
        /// or month scope a new start date does nothing here.
        /// </summary>
        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isChangingScope || isMovingRange) return;

            var datePicker = sender as RadDateTimePicker;
            // An empty AddedItems means the selection was cleared, so there is no new date to
            // load.
            if (e.AddedItems.Count == 0) return;
            var currentTemplate = datePicker.DataContext as ReportTemplate;
            if (currentTemplate == null) return;

            // If scope is anything but currentday, bail.  Don't need to refresh
            // on changes of date to Start when scopes of month or week are selected.
            if (currentTemplate.ViewScope != Scope.CurrentDay)
                return;

            if (e.AddedItems[0] is DateTime)
            {
                UiServices.SetBusyState();
                // The picked date becomes the new start before LoadData runs. LoadData reads
                // DateRangeStart to build the day's data.
                currentTemplate.DateRangeStart = Convert.ToDateTime(e.AddedItems[0]);

                currentTemplate.LoadData(currentTemplate.ViewScope);

                var gv = FindVisualParentByName<Grid>(datePicker, "TabItemGrid").FindChildByType<RadGridView>();
                // The grid lookup can fail, for example if the picker is not inside a tab grid. In
                // that case the data is loaded but nothing is rebound.
                if (gv == null)
                    return;

                gv.IsBusy = true;
                gv.Dispatcher.Invoke(DispatcherPriority.Render, (Action)(() => { }));
                gv.ItemsSource = currentTemplate.GridViewSource;
                if (!Repository.Instance.AdminSettings.ReverseChronoOrder && gv.Items.Count > 0)
                {
                    gv.ScrollIntoViewAsync(gv.Items[gv.Items.Count - 1], null);
                }
                gv.IsBusy = false;

            }
        }

        /// <summary>
        /// Handles a change to the start of a custom range. It does not load data; it only keeps
        /// the range ordered and enables the refresh button, so the user can set both ends before
        /// loading.
        /// </summary>
        private void fromDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isChangingScope || isMovingRange) return;

            var datePicker = sender as RadDateTimePicker;
            if (e.AddedItems.Count == 0) return;
            var currentTemplate = datePicker.DataContext as ReportTemplate;
            if (currentTemplate == null) return;

            // If start passes end, end is pulled up to match. For example, start 10 and end 5
            // becomes start 10 and end 10, so the range is never reversed.
            if (currentTemplate.DateRangeStart > currentTemplate.DateRangeEnd)
            {
                currentTemplate.DateRangeEnd = currentTemplate.DateRangeStart;
            }

            // The refresh button is found by name inside the tab's Grid. If it is missing, the
            // date change still stands and nothing else happens.
            var refresh = FindVisualParentByName<Grid>(datePicker, "TabItemGrid").FindName("btnRefresh");
            if (refresh != null)
                ((Button)refresh).IsEnabled = true;
        }

        private void toDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isChangingScope || isMovingRange) return;

            var datePicker = sender as RadDateTimePicker;
            if (e.AddedItems.Count == 0) return;
            var currentTemplate = datePicker.DataContext as ReportTemplate;
            if (currentTemplate == null) return;

            // Mirror of the start picker: if end moves before start, start is pulled down to
            // match. For example, start 10 and end 5 becomes start 5 and end 5.
            if (currentTemplate.DateRangeEnd < currentTemplate.DateRangeStart)
            {
                currentTemplate.DateRangeStart = currentTemplate.DateRangeEnd;
            }

            var refresh = FindVisualParentByName<Grid>(datePicker, "TabItemGrid").FindName("btnRefresh");
            if (refresh != null)
                ((Button)refresh).IsEnabled = true;
        }

        /// <summary>
        /// Loads a custom date range on demand. Only DateRange scope reloads here; in other scopes
        /// the click passes the date check and then does nothing.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            var refresh = sender as Button;
            ReportTemplate currentTemplate = refresh.DataContext as ReportTemplate;
            if (currentTemplate == null)
                return;

            // This check runs again here because the range can be edited in ways the picker
            // handlers skip while a scope change or range move is in progress.
            if (currentTemplate.DateRangeStart > currentTemplate.DateRangeEnd)
            {
                MyMessageBox.Show("Start date cannot be later than end date.");
                return;
            }

            UiServices.SetBusyState();

            if (currentTemplate.ViewScope == Scope.DateRange)
            {
                currentTemplate.LoadData(currentTemplate.ViewScope);

                var gv = FindVisualParentByName<Grid>(refresh, "TabItemGrid").FindChildByType<RadGridView>();

                gv.IsBusy = true;
                gv.Dispatcher.Invoke(DispatcherPriority.Render, (Action) (() => { }));
                gv.ItemsSource = currentTemplate.GridViewSource;
                if (!Repository.Instance.AdminSettings.ReverseChronoOrder && gv.Items.Count > 0)
                {
                    gv.ScrollIntoViewAsync(gv.Items[gv.Items.Count - 1], null);
                }
                gv.IsBusy = false;

                // After a successful load the button is disabled. A later start or end picker
                // change enables it again.
                refresh.IsEnabled = false;
            }
        }

        /// <summary>
        /// Stamps, or clears, a verifier name on every event currently in the tab's grid and saves
        /// each event. It then refreshes the template and may hand the events off for CSV
        /// generation.
        /// </summary>
        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            var verify = sender as Button;
            var currentGrid = FindVisualParentByName<Grid>(verify, "TabItemGrid");
            var gv = currentGrid.FindChildByType<RadGridView>();
            var currentTemplate = currentGrid.DataContext as ReportTemplate;
            if (currentTemplate == null)
                return;

            // The count is taken once, before the dialog opens, and the loops use it. An empty
            // grid shows an error and never opens the dialog.
            int count = gv.Items.Count;
            if (count == 0)
            {
                MyMessageBox.Show("There is no data in this view to verify.", "No Data", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            VerifyDialog dialog = new VerifyDialog();
            dialog.ShowDialog(Application.Current.MainWindow);
            if (dialog.DialogResult == true)
            {
                // Describes the period for the log message. A custom range is written as its two
                // short dates, for example "3/1/2024 - 3/7/2024"; other scopes use the template's
                // DateRangeDesc text.
                var dtRange = currentTemplate.ViewScope == Scope.DateRange ? currentTemplate.DateRangeStart.ToShortDateString() + " - " + currentTemplate.DateRangeEnd.ToShortDateString()
                    : currentTemplate.DateRangeDesc;

                var eventsToVerify = new List<TTEvent>(gv.Items.Count);   // Adding these to a list so we can pass them off to BLE for CSV generation.

                // Clearing writes an empty VerifiedBy to each event; otherwise each event gets the
                // name from the dialog. In both cases every event is saved one at a time, and the
                // log line records the logged-in user.
                if (dialog.ClearingVerification)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Each row is cast to TTEvent, so the grid's items are expected to be
                        // events.
                        var item = gv.Items[i] as TTEvent;
                        item.VerifiedBy = "";
                        Repository.Instance.TTDatabase.SaveEvent(item);
                        eventsToVerify.Add(item);
                    }
                    App.Logger.Log(LogLevel.Trace, "Verification of " + currentTemplate.Name + " template data for " + dtRange + " cleared by " + Repository.Instance.LoggedInUser?.Name + ".");
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        var item = gv.Items[i] as TTEvent;
                        item.VerifiedBy = dialog.VerifiedBy;
                        Repository.Instance.TTDatabase.SaveEvent(item);
                        eventsToVerify.Add(item);
                    }
                    App.Logger.Log(LogLevel.Trace, currentTemplate.Name + " template data for " + dtRange + " verified by " + dialog.VerifiedBy + ". [LoggedInUser: " + Repository.Instance.LoggedInUser?.Name + "]");
                }

                if (eventsToVerify.Count > 0)
                {
                    // RefreshView runs only when at least one event was handled. The CSV hand-off
                    // runs only if SFTP or the temperature cloud setting is turned on.
                    currentTemplate.RefreshView();
                    if (Repository.Instance.GlobalSettings.SftpEnabled || Repository.Instance.GlobalSettings.TempCloudRegistered)
                        MainWindow.bleMgr.AutoGenerateCsv(eventsToVerify);
                }
            }
            else if (dialog.FailedAuthorization)
            {
                // A dialog that failed for authorization logs the user out first and then explains
                // why. A plain cancel falls through and does nothing.
                this.ParentOfType<MainWindow>().LogOut();
                MyMessageBox.Show("You have had 3 or more failed attempts to enter the correct PIN. The data could not be verified. Please log in again.", "Authorization Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Runs the choice picked from the print drop-down (print, preview, or the special log). It
        /// closes the drop-down and resets the selection afterward.
        /// </summary>
        private void PrintList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var printList = sender as ListBox;
            var rddb = printList.ParentOfType<RadDropDownButton>();
            var currentGrid = FindVisualParentByName<Grid>(rddb, "TabItemGrid");
            // The template is read from the tab Grid's Tag here, not from the sender's DataContext
            // as in the other handlers.
            var templateData = currentGrid.Tag as ReportTemplate;
            var gv = currentGrid.FindChildByType<RadGridView>();

            if (printList == null || printList.SelectedItem == null)
                return;

            rddb.IsOpen = false;

            // With an empty grid, print and preview show a message and stop, but the special log
            // option is let through.
            if (!gv.HasItems && (printList.SelectedItem as ListBoxItem).Tag.ToString() != "Subway")
            {
                switch ((printList.SelectedItem as ListBoxItem).Tag.ToString())
                {
                    case "Print":
                        MyMessageBox.Show("There is no data to print.", "Print");
                        break;
                    case "Preview":
                        MyMessageBox.Show("There is no data to preview.", "Print Preview");
                        break;
                }
                // Clearing the selection lets the same menu entry be picked again later; otherwise
                // re-selecting it would raise no SelectionChanged.
                printList.SelectedIndex = -1;
                return;
            }

            // The special log needs at least 20 entries in Repository.Instance.Items. Below that
            // it shows the message and stops.
            if ((printList.SelectedItem as ListBoxItem).Tag.ToString() == "Subway" && Repository.Instance.Items.Count < 20)
            {
                MyMessageBox.Show(
                    "The Subway Log is not available until new Subway settings compatible with this software version are imported. Contact Bramblewood Tech support for assistance.", "Subway");
                printList.SelectedIndex = -1;
                return;
            }

            gv.IsBusy = true;
            switch ((printList.SelectedItem as ListBoxItem).Tag.ToString())
            {
                case "Print":
                    // The stored integer layout setting is turned into a PageMode with
                    // Enum.ToObject. The template name is passed along with the report title and
                    // subtitle.
                    gv.Print((PageMode)Enum.ToObject(typeof(PageMode), Repository.Instance.GlobalSettings.ReportPageLayout),
                        Repository.Instance.GlobalSettings.ReportTitle, Repository.Instance.GlobalSettings.ReportSubtitle, true, templateData.Name);
                    gv.IsBusy = false;
                    break;
                case "Preview":
                    gv.PrintPreview((PageMode)Enum.ToObject(typeof(PageMode), Repository.Instance.GlobalSettings.ReportPageLayout),
                        Repository.Instance.GlobalSettings.ReportTitle, Repository.Instance.GlobalSettings.ReportSubtitle, templateData.Name);
                    gv.IsBusy = false;
                    break;
                case "Subway":
                    // The special log uses the template's event list and start date directly, not
                    // the grid's rows.
                    gv.SubwayPreview(Repository.Instance.GlobalSettings.ReportSubtitle, Repository.Instance.GlobalSettings.SubwayFranchise,
                        Repository.Instance.AdminSettings, templateData.TTEvents, templateData.DateRangeStart);
                    gv.IsBusy = false;
                    break;
            }

            printList.SelectedIndex = -1;
        }

        /// <summary>
        /// Exports the tab's grid to a file the user chooses. PDF output, including the special
        /// log, is drawn to an XPS file first and then converted; Excel XML and CSV go straight
        /// through the grid's exporter.
        /// </summary>
        private void ExportList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var printList = sender as ListBox;
            var rddb = printList.ParentOfType<RadDropDownButton>();
            var currentGrid = FindVisualParentByName<Grid>(rddb, "TabItemGrid");
            var templateData = currentGrid.Tag as ReportTemplate;
            var gv = currentGrid.FindChildByType<RadGridView>();

            if (printList == null || printList.SelectedItem == null)
                return;

            rddb.IsOpen = false;

            // The grid is marked busy before any early exit. The early return for the special log
            // turns it off itself; all other paths reach the reset at the end.
            gv.IsBusy = true;

            string extension = ""; string format = "";
            // The Excel default is only kept for the "Pdf" and "Subway" tags, which never use
            // eFormat.
            var eFormat = ExportFormat.Excel;

            if (!gv.HasItems)
            {
                MyMessageBox.Show("There is no data to export.", "Export");
            }
            else
            {
                if ((printList.SelectedItem as ListBoxItem).Tag.ToString() == "Subway" && Repository.Instance.Items.Count < 20)
                {
                    MyMessageBox.Show(
                        "The Subway Log is not available until new Subway settings compatible with this software version are imported. Contact Bramblewood Tech support for assistance.", "Subway");
                    printList.SelectedIndex = -1;
                    gv.IsBusy = false;
                    return;
                }

                string selected = (printList.SelectedItem as ListBoxItem).Tag.ToString();
                switch (selected)
                {
                    case "Excel":
                        extension = "xml";
                        format = "Excel XML";
                        eFormat = ExportFormat.ExcelML;
                        break;
                    case "Csv":
                        extension = "csv";
                        format = "Comma-Separated Values";
                        eFormat = ExportFormat.Csv;
                        break;
                    case "Pdf":
                        extension = "pdf";
                        format = "PDF";
                        break;
                    case "Subway":
                        extension = "pdf";
                        format = "PDF";
                        break;
                }

                // {0} is the extension and {1} the format name. For "Csv" the filter is
                // "Comma-Separated Values files (*.csv)|*.csv|All files (*.*)|*.*", with the first
                // entry selected.
                var dialog = new SaveFileDialog
                {
                    Filter = String.Format("{1} files (*.{0})|*.{0}|All files (*.*)|*.*", extension, format),
                    FilterIndex = 1
                };

                bool? dialogResult = dialog.ShowDialog();
                if (dialogResult == true)
                {
                    try
                    {
                        if (extension == "pdf")
                        {
                            // Grab the file name from the file dialog
                            string file = dialog.FileName;

                            if (selected == "Subway")
                            {
                                // The XPS is written to App.PrintPreviewFilePath, and the next
                                // line converts that file into the PDF the user chose. The two
                                // steps must stay in this order and use the same path.
                                gv.SubwayCreateXPS(Repository.Instance.GlobalSettings.ReportSubtitle, Repository.Instance.GlobalSettings.SubwayFranchise,
                                    Repository.Instance.AdminSettings, templateData.TTEvents, templateData.DateRangeStart);

                                // Convert the XPS to PDF
                                PdfSharp.Xps.XpsConverter.Convert(App.PrintPreviewFilePath, file, 0);
                            }
                            else
                            {
                                gv.CreateXPS((PageMode) Enum.ToObject(typeof(PageMode), Repository.Instance.GlobalSettings.ReportPageLayout),
                                    Repository.Instance.GlobalSettings.ReportTitle, Repository.Instance.GlobalSettings.ReportSubtitle,
                                    templateData.Name);

                                // Convert the XPS to PDF
                                PdfSharp.Xps.XpsConverter.Convert(App.PrintPreviewFilePath, file, 0);
                            }
                        }
                        else
                        {
                            // OpenFile creates or overwrites the chosen file, and the using block
                            // closes it after the grid writes UTF-8 text with column headers.
                            using (var stream = dialog.OpenFile())
                            {
                                gv.Export(stream, new GridViewExportOptions
                                {
                                    Format = eFormat,
                                    ShowColumnHeaders = true,
                                    Encoding = System.Text.Encoding.UTF8,
                                });
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        // A locked target file is told apart from other failures by the start of
                        // the exception message. Both cases show a message and log the full
                        // exception at Trace level.
                        if (Ex.Message.StartsWith("The process cannot access the file"))
                        {
                            MyMessageBox.Show("The system could not write to the file you chose.  Make sure it is not already open and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            App.Logger.Log(LogLevel.Trace, Ex.ToString());
                        }
                        else
                        {
                            MyMessageBox.Show("A problem occurred during export.  Please close any other applications/documents and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            App.Logger.Log(LogLevel.Trace, Ex.ToString());
                        }
                    }
                }
            }
            // These two lines run on every path except the early return above: they reset the menu
            // so the same entry can be picked again and take the grid out of its busy state.
            printList.SelectedIndex = -1;
            gv.IsBusy = false;
        }

        /// <summary>
        /// A click on the panel wrapping a date picker opens that picker's drop-down. The enclosing
        /// DatePicker is found by walking up from the StackPanel.
        /// </summary>
        private void ArzotechWrapper_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DatePicker dp = (sender as StackPanel).ParentOfType<DatePicker>();
            dp.IsDropDownOpen = true;
        }
    }
}
