/*
 * These handlers drive the notification tabs of the page: periodic reports, insufficient activity
 * notifications (IAN), and the monitor shifts with their global settings. Read-only text boxes
 * inside grid rows open a modal dialog on a click or on most key presses. If the dialog returns
 * OK, the handler copies its values into the row's item, rebuilds the item's display string and
 * sets DataGridIsDirty. Save handlers commit any pending grid edit and validate the edited row.
 * They then persist the repository collection through TTDatabase and set that repository property
 * to null, the same step the Undo handlers use to revert to values saved in the database. Static
 * Get...Settings methods format the current settings as text, which is written to the trace log
 * after a save.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;

using NLog;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.ScheduleView;
using Telerik.Windows.Data;
using BRADEVAN;
using BRIREREX;

namespace GARLALIX
{
    public partial class TempsPage : Page, INotifyPropertyChanged
    {
        #region Methods
        /// <summary>
        /// Opens the save-destination dialog for the periodic report bound to the clicked row. It
        /// walks up from the text box to its GridViewRow to find that report. The event args are
        /// never read, so the key handler can call this with null.
        /// </summary>
        private void SaveToTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            GridViewRow row = tb.ParentOfType<GridViewRow>();
            if (row == null)
                return;

            PeriodicReport rpt = row.Item as PeriodicReport;
            if (rpt == null)
                return;

            // The dialog is seeded with the report's six current save values, so cancelling leaves
            // the report exactly as it was.
            var w = new AutoReportSaveWnd(rpt.SaveReport, rpt.SaveToCloud, rpt.LocalSavePath, rpt.CloudSavePath, rpt.IconBytes3, rpt.IconBytes4, "Save Periodic Report", "Auto-Generated Report");
            w.ShowDialog(Application.Current.MainWindow);
            // Only an explicit OK copies all six values back. A cancel or close changes nothing
            // and leaves the grid clean.
            if (w.DialogResult == true)
            {
                // update the grid row properties
                rpt.SaveReport = w.SaveReport;
                rpt.SaveToCloud = w.SaveToCloud;
                rpt.LocalSavePath = w.LocalSavePath;
                rpt.CloudSavePath = w.CloudSavePath;
                rpt.IconBytes3 = w.IconBytes3;
                rpt.IconBytes4 = w.IconBytes4;

                // update the display string
                rpt.SaveToStr = rpt.BuildSaveToString();

                // dirty the grid
                DataGridIsDirty = true;
            }

        }
        /// <summary>
        /// Any key except Tab, Return, the two Shift keys and Escape opens the dialog instead of
        /// typing into the box. Those excluded keys are left free so focus can still move through
        /// the grid and the dialog is not reopened by Escape.
        /// </summary>
        private void SaveToTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
                SaveToTextBox_PreviewMouseLeftButtonDown(sender, null);
        }
        /// <summary>
        /// Rejects ticking the "Subway Log" template while the repository holds fewer than 20
        /// items, and shows the user why.
        /// </summary>
        private void TemplateCheckbox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // The check compares the checkbox's Content text. If that label text changes, this
            // guard stops matching and the template can be ticked freely.
            if (cb.Content.ToString() == "Subway Log" && cb.IsChecked == true && Repository.Instance.Items.Count < 20)
            {
                // the very first beta version did not deal with "Tag" column of SubwayItem,
                // which made it impossible to determine if the selected template is a subway template.
                // In such cases we do a probe on the DB, and if the generated result contains no items
                // then we assume they are a first time subway user. So stop this symptom that jammed new
                // subway users.
                MyMessageBox.Show("The Subway Log is not available until new Subway settings compatible " +
                    "with this software version are imported. Contact VELTADOR Tech support for assistance.", "Subway");
                // Unticking in code after the message means the rejected choice never stays
                // selected. Leaving the box unticked raises no event to this handler.
                cb.IsChecked = false;
            }
        }

        /// <summary>
        /// Builds a log text with one header line for the logged-in user and one line per periodic
        /// report, numbered from 1. The null-conditional on LoggedInUser leaves the name blank when
        /// no user is logged in. It reads Repository state directly, so it reflects unsaved edits
        /// too.
        /// </summary>
        public static string GetPeriodicReportSettings()
        {
            StringBuilder sb = new StringBuilder(2000);

            sb.AppendLine($"[PeriodicReports] LoggedInUser: {Repository.Instance.LoggedInUser?.Name}");

            for (int i = 0; i < Repository.Instance.PeriodicReports.Count; i++)
            {
                PeriodicReport rpt = Repository.Instance.PeriodicReports[i];

                // The IncludeSupervisorData field is added only when HideSupervisorData is true.
                // With two reports the output is the header plus lines tagged [PeriodicReport_1]
                // and [PeriodicReport_2].
                string ReportSettings = $"[PeriodicReport_{i + 1}] " +
                    $"Enabled = {rpt.Enabled}, TargetTemplates: {rpt.TargetTemplatesStr}" +
                    (Repository.Instance.GlobalSettings.HideSupervisorData ? $", IncludeSupervisorData: {rpt.IncludeSupervisorData}" : "") +
                    $", IncludeEmptyReport: {rpt.IncludeEmptyReport}, ReportInterval: {rpt.ReportIntervalStr}" +
                    $", ReminderEnabled: {rpt.ReminderEnabled}, ReminderInterval: {rpt.ReminderInterval}" +
                    $", EmailReport: {rpt.EmailReport}, EmailToAddress: {rpt.EmailToAddress}" +
                    $", SaveReport: {rpt.SaveReport}, LocalPath: {rpt.LocalSavePath}" +
                    $", SaveToCloud: {rpt.SaveToCloud}, CloudPath: {rpt.CloudSavePath}, CloudUser: {rpt.IconBytes3}" +
                    $", LastReportDate: {rpt.LastReportDate}, NextTargetDate: {rpt.NextTargetDate}";

                sb.AppendLine(ReportSettings);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Handles a click on the Enabled checkbox of an IAN row. The grid is found by walking up
        /// from the checkbox.
        /// </summary>
        private void IanEnableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var GridItems = (sender as CheckBox).ParentOfType<RadGridView>();

            // Mark the row dirty, as of 7.0
            if ((sender as CheckBox).IsChecked.Value)
            {
                // Only ticking the box marks the current item dirty. Unticking relies on the
                // grid-wide DataGridIsDirty flag alone.
                IANotification notif = GridItems.Items.CurrentItem as IANotification;
                if (notif != null)
                    notif.IsDirty = true;
            }
            // Committing the edit pushes the new checkbox value into the bound item right away, so
            // the later Save sees it without the user leaving the row.
            if (GridItems.Items.IsEditingItem)
            {
                GridItems.Items.CommitEdit();
            }
            DataGridIsDirty = true;
        }
        /// <summary>
        /// Adds a new IAN row, but only after the existing rows pass IANGridViewHasErrors. That
        /// check also commits any edit that is still pending.
        /// </summary>
        private void btnIANNew_Click(object sender, RoutedEventArgs e)
        {
            RadGridView grid;
            var btn = sender as Button;
            var panel = btn.ParentOfType<Grid>();
            grid = panel.FindChildByType<RadGridView>();

            // Do not allow a new row if existing rows have problems with required fields
            if (IANGridViewHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before adding new row.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (grid != null)
            {
                // BeginInsert can return false when the grid does not have focus, so it is tried
                // once more after focusing the grid.
                if (!grid.BeginInsert())
                {
                    grid.Focus();

                    // The last fallback adds the item straight to the items collection and opens
                    // an edit on it, so a new row appears either way.
                    if (!grid.BeginInsert())
                    {
                        // If this still doesn't work, add the new item via the ItemsSource and start an Edit transaciton:
                        grid.Items.AddNew();
                        grid.BeginEdit();
                    }
                }
                // force the current cell to the Enabled column
                grid.CurrentColumn = grid.Columns[1];

                // The second column is made current so editing starts there. VerifyRowLimit runs
                // after every insert path, including the fallback.
                VerifyRowLimit(grid);
            }
        }
        /// <summary>
        /// Saves the IAN grid. It first commits and validates the grid, then disables any enabled
        /// notification that cannot run, warns the user, and persists the collection.
        /// </summary>
        private void btnIANSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            RadGridView grid;
            var btn = sender as Button;
            var panel = btn.ParentOfType<Grid>();
            grid = panel.FindChildByType<RadGridView>();
            bool NoAlerts = true;

            if (grid != null)
            {
                // A pending insert or edit is committed before validation, so half-typed values
                // are checked and saved too.
                if (grid.Items.IsAddingNew)
                {
                    grid.Items.CommitNew();
                }
                else if (grid.Items.IsEditingItem)
                {
                    grid.Items.CommitEdit();
                }
                // Only the row still in edit mode gets the required-field check here. Other rows
                // are checked only through grid.HasErrors().
                if (grid.RowInEditMode != null)    // this was null if the last row entry was cancelled
                {
                    var item = grid.RowInEditMode.Item;
                    grid.RowInEditMode.CommitEdit();
                    IANotification notif = item as IANotification;
                    if (notif != null && notif.Enabled == true)
                    {
                        // An enabled notification needs both weekdays and a target template. A
                        // disabled row may be saved with them blank.
                        if (string.IsNullOrWhiteSpace(notif.WeekdaysStr) || string.IsNullOrWhiteSpace(notif.TargetTemplateStr))
                        {
                            NoAlerts = false;
                            grid.GetRowForItem(item).IsSelected = true;
                        }
                    }
                }
                // Any failure stops the save before anything is disabled or written, and the
                // offending row stays selected.
                if (!NoAlerts || grid.HasErrors())
                {
                    MyMessageBox.Show("Please correct errors before saving changes.", "Unable to Save",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Each flag records that at least one notification was force-disabled for that reason,
            // so one message can be shown per save.
            bool EmailAndPhoneBlank = false, EmailNotConfigured = false;
            bool NetworkAppDisabled = false;

            // Check that Email IANotifications are not enabled without an Email Address
            foreach (IANotification notif in Repository.Instance.IANotifications)
            {
                // The else-if chain gives precedence to a write-only station, then to a row with
                // neither email nor SMS chosen, then to a missing email account. Each notification
                // is disabled for the first reason that matches. An SMS-only row is also disabled
                // when no email account is set.
                if (notif.Enabled && Repository.Instance.SecuritySettings.WriteOnlyStation)
                {
                    NetworkAppDisabled = true;
                    notif.Enabled = false;
                }
                else if (notif.Enabled && !notif.SendEmail && !notif.SendTxtMsg)
                {
                    EmailAndPhoneBlank = true;
                    notif.Enabled = false;
                }
                else if (notif.Enabled && string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.EmailAccount))
                {
                    EmailNotConfigured = true;
                    notif.Enabled = false;
                }
            }

            // Only one message is shown, chosen in the same order of priority. For example, if one
            // row was disabled for the station mode and another for a blank email and phone, only
            // the station message appears.
            if (NetworkAppDisabled)
            {
                MyMessageBox.Show("The current Station Functionality setting not permit device data from uploading to this station. " +
                    "If you want to generate data reports or have the application monitor your data-generation activity, " +
                    "you will need to change this setting in the Station Functionality section of the System → Security tab.",
                    "DOWNLOAD ONLY Station", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (EmailAndPhoneBlank)
            {
                MyMessageBox.Show("You cannot enable an Insufficient Activity Notification without specifying either an Email Address " +
                    "or a Phone Number. Any such reports will be disabled.", "Incomplete Configuration",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (EmailNotConfigured)
            {
                MyMessageBox.Show("You cannot enable Insufficient Activity Notifications without first setting up your Email Account.", "Missing Configuration",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // The collection is written with rows already disabled above, so the stored state
            // matches what the user was warned about.
            Repository.Instance.TTDatabase.SaveIANotifications(Repository.Instance.IANotifications);
            // Nulling the collection is the same revert step the Undo handler uses, so later reads
            // do not reuse the in-memory list.
            Repository.Instance.IANotifications = null;

            AutoReportHelper.IanRetryCounter = 0;           // reset the retry counter

            DataGridIsDirty = false;

            App.Logger.Log(LogLevel.Trace, GetIANotificationSettings());
        }
        /// <summary>
        /// Discards unsaved IAN edits by nulling the repository collection. Nothing is written to
        /// the database.
        /// </summary>
        private void btnIANUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            Repository.Instance.IANotifications = null; // Revert to saved values from DB

            DataGridIsDirty = false;
        }
        /// <summary>
        /// Opens the time-window dialog for the IAN row that was clicked, found through its
        /// GridViewRow. The event args are not used, so the key handler can call this with null.
        /// </summary>
        private void TimeWndTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            GridViewRow row = tb.ParentOfType<GridViewRow>();
            if (row == null)
                return;

            IANotification notif = row.Item as IANotification;
            if (notif == null)
                return;

            TimeWindow w = new TimeWindow(notif.StartHour, notif.StartMin, notif.StartAM, notif.EndHour, notif.EndMin, notif.EndAM);
            w.ShowDialog(Application.Current.MainWindow);
            // On OK the six time fields are copied and the display string is rebuilt.
            // SetNextTargetTime(true) then recomputes the next target time from the new window, so
            // the schedule does not keep a time from the old one.
            if (w.DialogResult == true)
            {
                // update the grid row properties
                notif.StartHour = w.StartHour;
                notif.StartMin = w.StartMin;
                notif.StartAM = w.StartAM;
                notif.EndHour = w.EndHour;
                notif.EndMin = w.EndMin;
                notif.EndAM = w.EndAM;

                 // update the display string
                notif.TimeWindowStr = notif.BuildTimeWindowString();

                // update the next target time
                notif.SetNextTargetTime(true);

                // dirty the grid
                DataGridIsDirty = true;
            }
        }
        /// <summary>
        /// Any key other than Tab, Return, Shift or Escape opens the time-window dialog rather than
        /// editing the text.
        /// </summary>
        private void TimeWndTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
                TimeWndTextBox_PreviewMouseLeftButtonDown(sender, null);
        }
        /// <summary>
        /// Opens the email dialog for one IAN row. On OK it copies the enable flag and address back
        /// and rebuilds the bound display string.
        /// </summary>
        private void EmailTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            GridViewRow row = tb.ParentOfType<GridViewRow>();
            if (row == null)
                return;

            IANotification notif = row.Item as IANotification;
            if (notif == null)
                return;

            // The dialog starts from the row's current email settings. Cancelling keeps them
            // unchanged.
            var w = new EmailAddressWnd(notif.SendEmail, notif.EmailToAddress, "Insufficient Activity Notification", "Notification", false);
            w.ShowDialog(Application.Current.MainWindow);
            if (w.DialogResult == true)
            {
                // update the grid row properties
                notif.SendEmail = w.EnableEmail;
                notif.EmailToAddress = w.EmailAddress;

                // update the display string
                notif.EmailBindStr = notif.BuildEmailBindString();

                // dirty the grid
                DataGridIsDirty = true;
            }
        }
        /// <summary>
        /// Any key other than Tab, Return, Shift or Escape opens the email dialog instead of
        /// typing.
        /// </summary>
        private void EmailTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
                EmailTextBox_PreviewMouseLeftButtonDown(sender, null);
        }

        /// <summary>
        /// Returns true when the grid has validation errors or the row in edit mode lacks weekdays
        /// or a target template. It commits pending inserts and edits as a side effect, so calling
        /// it also ends any edit in progress.
        /// </summary>
        private bool IANGridViewHasErrors(RadGridView grid)
        {
            bool NoAlerts = true;

            if (grid.Items.IsAddingNew)
            {
                grid.Items.CommitNew();
            }
            else if (grid.Items.IsEditingItem)
            {
                grid.Items.CommitEdit();
            }
            // RowInEditMode can be null here even after the commits above, so the row check is
            // skipped in that case.
            if (grid.RowInEditMode != null)    // this was null if the last row entry was cancelled
            {
                var item = grid.RowInEditMode.Item;
                grid.RowInEditMode.CommitEdit();
                IANotification notif = item as IANotification;
                if (notif != null)
                {
                    // Unlike the Save check, this applies whether or not the row is enabled. A
                    // blank disabled row therefore also blocks adding a new one.
                    if (string.IsNullOrWhiteSpace(notif.WeekdaysStr) || string.IsNullOrWhiteSpace(notif.TargetTemplateStr))
                    {
                        NoAlerts = false;
                        grid.GetRowForItem(item).IsSelected = true;
                    }
                }
            }
            // The offending row is left selected, so the caller only needs to show a message.
            if (!NoAlerts || grid.HasErrors())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns header clicks into global actions instead of sorting. The EmailAddress,
        /// PhoneNumber and EnableIAN column headers each apply one setting to every notification.
        /// </summary>
        private void IAN_Sorting(object sender, GridViewSortingEventArgs e)
        {
            // disable unwanted sorting behavior
            (sender as RadGridView).SortDescriptors.Clear();
            // Clearing the descriptors and cancelling the event keeps the rows in their stored
            // order for every column, including ones with no global action.
            e.Cancel = true;

            // With no notifications, the three action headers only show an explanation. Other
            // headers simply do nothing.
            if (Repository.Instance.IANotifications.Count == 0)
            {
                // Do not offer a global action if no rows
                if (e.Column.UniqueName == "EmailAddress" || e.Column.UniqueName == "PhoneNumber" || e.Column.UniqueName == "EnableIAN")
                {
                    MyMessageBox.Show("Clicking this header will allow you to modify this setting for all rows. However, no rows have been created yet.", "Global Action",
                        MessageBoxButton.OK, MyMessageBoxImage.Information);
                    return;
                }
            }

            if (e.Column.UniqueName == "EmailAddress")
            {
                // The dialog opens with email disabled and no address, and OK overwrites every
                // row's email settings with its result.
                var w = new EmailAddressWnd(false, null, "Global Email – APPLIES TO ALL ROWS", "Notifications", false);
                w.ShowDialog(Application.Current.MainWindow);
                if (w.DialogResult == true)
                {
                    foreach (IANotification notif in Repository.Instance.IANotifications)
                    {
                        // update the grid row properties
                        notif.SendEmail = w.EnableEmail;
                        notif.EmailToAddress = w.EmailAddress;

                        // update the display string
                        notif.EmailBindStr = notif.BuildEmailBindString();
                    }
                    DataGridIsDirty = true;
                }
            }
            else if (e.Column.UniqueName == "PhoneNumber")
            {
                // Opens with SMS off and an empty recipient list. On OK every row receives the
                // dialog's EnableSms value and its Recipients object.
                var w = new PhoneCarrierWnd(false, new ObservableCollection<SmsRecipient>(),
                    "Global Phone Recipients – APPLIES TO ALL ROWS");
                w.ShowDialog(Application.Current.MainWindow);
                if (w.DialogResult == true)
                {
                    foreach (IANotification notif in Repository.Instance.IANotifications)
                    {
                        // update the grid row properties
                        notif.SendTxtMsg = w.EnableSms;
                        notif.SmsRecipients = w.Recipients;

                        // update the display string
                        notif.PhoneBindStr = notif.BuildPhoneBindString();
                    }
                    DataGridIsDirty = true;
                }
            }
            else if (e.Column.UniqueName == "EnableIAN")
            {
                // Acts as a toggle keyed on the first row. If row 0 is enabled, every row is
                // disabled. Otherwise each row that has all its required fields is enabled.
                bool FailedEnable = false;
                if (Repository.Instance.IANotifications[0].Enabled)
                {
                    foreach (IANotification notif in Repository.Instance.IANotifications)
                    {
                        notif.Enabled = false;
                    }
                }
                else
                {
                    // A row needs weekdays, a target template, and email or SMS. For rows
                    // [complete, missing template], the first is enabled, the second is left as it
                    // was, and the failure message is shown. Station mode and the email account
                    // are not checked here. The Save handler checks them later.
                    foreach (IANotification notif in Repository.Instance.IANotifications)
                    {
                        if (string.IsNullOrWhiteSpace(notif.WeekdaysStr) || string.IsNullOrWhiteSpace(notif.TargetTemplateStr) ||
                            (!notif.SendEmail && !notif.SendTxtMsg))
                        {
                            FailedEnable = true;
                        }
                        else
                        {
                            notif.Enabled = true;
                        }
                    }
                    // A single message covers all rows that failed, however many there were.
                    if (FailedEnable)
                    {
                        MyMessageBox.Show("One or more rows could not be enabled because they are missing required parameters.", "Failed To Enable All Rows",
                            MessageBoxButton.OK, MyMessageBoxImage.Error);
                    }
                }
                DataGridIsDirty = true;
            }
        }

        /// <summary>
        /// Opens the SMS recipient dialog for one IAN row, found through its GridViewRow. The event
        /// args are not used, so the key handler can call this with null.
        /// </summary>
        private void PhoneTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            GridViewRow row = tb.ParentOfType<GridViewRow>();
            if (row == null)
                return;

            IANotification notif = row.Item as IANotification;
            if (notif == null)
                return;

            // On OK the row takes the dialog's enable flag and Recipients, and the phone display
            // string is rebuilt from them.
            var w = new PhoneCarrierWnd(notif.SendTxtMsg, notif.SmsRecipients, "IAN Phone Recipient");
            w.ShowDialog(Application.Current.MainWindow);
            if (w.DialogResult == true)
            {
                // update the grid row properties
                notif.SendTxtMsg = w.EnableSms;
                notif.SmsRecipients = w.Recipients;

                // update the display string
                notif.PhoneBindStr = notif.BuildPhoneBindString();

                // dirty the grid
                DataGridIsDirty = true;
            }
        }
        /// <summary>
        /// Any key other than Tab, Return, Shift or Escape opens the recipient dialog.
        /// </summary>
        private void PhoneTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
                PhoneTextBox_PreviewMouseLeftButtonDown(sender, null);
        }

        /// <summary>
        /// Formats the IAN settings for the trace log, with a header line and one line per
        /// notification numbered from 1. Save calls it after the collection has been nulled, so it
        /// reads the collection afresh from Repository.
        /// </summary>
        public static string GetIANotificationSettings()
        {
            StringBuilder sb = new StringBuilder(2000);

            sb.AppendLine($"[IANotifications] LoggedInUser: {Repository.Instance.LoggedInUser?.Name}");

            for (int i = 0; i < Repository.Instance.IANotifications.Count; i++)
            {
                IANotification notif = Repository.Instance.IANotifications[i];
                
                // SMS recipients are shown through BuildSmsRecipientString rather than the raw
                // collection, so the log lists them as readable text.
                string Notifications = $"[IANotification_{i + 1}] Enabled = {notif.Enabled}, Weekdays: {notif.WeekdaysStr}, TimeWindow: {notif.TimeWindowStr}, TargetTemplate: {notif.TargetTemplateStr}, MinimumActivity: {notif.MinimumActivity}, SendEmail: {notif.SendEmail}, EmailToAddress: {notif.EmailToAddress}, SendTxtMsg: {notif.SendTxtMsg}, SmsRecipients: {notif.BuildSmsRecipientString()}, NextTargetTime: {notif.NextTargetTime}";
                sb.AppendLine(Notifications);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Discards unsaved edits in the monitor tab by nulling both the global settings and the
        /// shift collection.
        /// </summary>
        private void btnVeltadorMonitorUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            // Global settings are reverted as well, since this tab edits both them and the shifts.
            Repository.Instance.GlobalSettings = null;      // Revert to saved values from DB
            Repository.Instance.VeltadorMonitorShifts = null;

            // Refresh runs after both are nulled, so the helper works from the reverted values.
            VeltadorMonitorHelper.Refresh();

            DataGridIsDirty = false;
        }
        /// <summary>
        /// Saves the monitor tab. The global settings are always written first. The shift grid is
        /// then validated and saved unless only the global settings changed.
        /// </summary>
        private void btnVeltadorMonitorSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();

            // This write happens before any shift validation. A shift error later in this method
            // does not undo the global settings already saved.
            Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, false);

            // When only global settings were changed, the grid is not touched, and the tab is
            // marked clean right away.
            if (onlyGlobalSettingDirty)
            {
                DataGridIsDirty = false;
                return;
            }

            RadGridView grid;
            var btn = sender as Button;
            var panel = btn.ParentOfType<Grid>();
            grid = panel.FindChildByType<RadGridView>();
            bool NoProblems = true;
            string ErrorMsg = "";

            if (grid != null)
            {
                if (grid.Items.IsAddingNew)
                {
                    grid.Items.CommitNew();
                }
                else if (grid.Items.IsEditingItem)
                {
                    grid.Items.CommitEdit();
                }
                // Only the row still in edit mode is checked for cutoff order. The other rows rely
                // on grid.HasErrors().
                if (grid.RowInEditMode != null)    // this was null if the last row entry was cancelled
                {
                    var item = grid.RowInEditMode.Item;
                    grid.RowInEditMode.CommitEdit();
                    VeltadorMonitorShift shift = item as VeltadorMonitorShift;
                    if (shift != null)
                    {
                        // The cutoff must lie strictly between shift start and end. For a shift
                        // from 8:00 to 16:00, a 16:00 cutoff fails the first test, 8:00 fails the
                        // second, and 12:00 passes.
                        if (VeltadorMonitorHelper.GetShiftCutoffTime(shift) >= VeltadorMonitorHelper.GetShiftEndTime(shift))
                        {
                            ErrorMsg = "The Cutoff time must be before the Shift End time.";
                        }
                        else if (VeltadorMonitorHelper.GetShiftCutoffTime(shift) <= VeltadorMonitorHelper.GetShiftStartTime(shift))
                        {
                            ErrorMsg = "The Cutoff time must be after the Shift Start time.";
                        }
                        if (ErrorMsg != "")
                        {
                            NoProblems = false;
                            grid.GetRowForItem(item).IsSelected = true;
                        }
                    }
                }
                // A failure keeps the offending row selected and returns before the shifts are
                // saved.
                if (!NoProblems || grid.HasErrors())
                {
                    MyMessageBox.Show(ErrorMsg, "Unable to Save",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // The shifts are saved, the collection is nulled as in Undo, and the helper is
            // refreshed, in that order.
            Repository.Instance.TTDatabase.SaveVeltadorMonitorShifts(Repository.Instance.VeltadorMonitorShifts);
            Repository.Instance.VeltadorMonitorShifts = null;

            VeltadorMonitorHelper.Refresh();

            DataGridIsDirty = false;

            App.Logger.Log(LogLevel.Trace, GetVeltadorMonitorSettings());
        }
        /// <summary>
        /// When the use-machine-name box is ticked, it fills the station id text box with the
        /// computer's name. Unticking leaves whatever text is there.
        /// </summary>
        private void cbxMachineName_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            var cbx = sender as CheckBox;
            var stack = cbx.ParentOfType<StackPanel>();
            // The text box is looked up by name from the enclosing StackPanel. If it is not found,
            // the handler does nothing.
            var tb = stack.FindName("txtStationId") as TextBox;
            if (tb == null)
                return;

            // IsChecked.Value would throw for an indeterminate checkbox, so this handler assumes a
            // two-state box.
            if (cbx.IsChecked.Value)
                tb.Text = Environment.MachineName;
        }

        /// <summary>
        /// Recomputes each shift's next refresh time from the new interval before the shared
        /// global-settings handler runs.
        /// </summary>
        private void RefreshIntervalSetting_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // when the refresh interval changes, update all NextRefreshTime members of Repository.VeltadorMonitorShift
            foreach (VeltadorMonitorShift shift in Repository.Instance.VeltadorMonitorShifts)
            {
                shift.SetNextRefreshTime();
            }

            // The shared handler then runs the normal global-setting change handling for this
            // control.
            GlobalSetting_SourceUpdated(sender, e);
        }
        /// <summary>
        /// Opens the time-window dialog for the clicked shift row. On OK it copies the start and
        /// end times, with their AM flags, and rebuilds the shift string.
        /// </summary>
        private void ShiftWndTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            GridViewRow row = tb.ParentOfType<GridViewRow>();
            if (row == null)
                return;

            VeltadorMonitorShift shift = row.Item as VeltadorMonitorShift;
            if (shift == null)
                return;

            // The dialog is seeded with the shift's current times, so a cancel leaves the shift
            // untouched.
            TimeWindow w = new TimeWindow(shift.StartHour, shift.StartMin, shift.StartAM, shift.EndHour, shift.EndMin, shift.EndAM);
            w.ShowDialog(Application.Current.MainWindow);
            if (w.DialogResult == true)
            {
                // update the grid row properties
                shift.StartHour = w.StartHour;
                shift.StartMin = w.StartMin;
                shift.StartAM = w.StartAM;
                shift.EndHour = w.EndHour;
                shift.EndMin = w.EndMin;
                shift.EndAM = w.EndAM;

                // update the display string
                shift.ShiftStr = shift.BuildShiftString();

                // dirty the grid
                DataGridIsDirty = true;
            }
        }
        /// <summary>
        /// Any key other than Tab, Return, Shift or Escape opens the shift time dialog.
        /// </summary>
        private void ShiftWndTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
                ShiftWndTextBox_PreviewMouseLeftButtonDown(sender, null);
        }

        /// <summary>
        /// Formats the monitor's global settings and every shift as log text. The first line lists
        /// the selected weekdays, and each shift gets a line after the SHIFTS heading.
        /// </summary>
        public static string GetVeltadorMonitorSettings()
        {
            GlobalSettings gset = Repository.Instance.GlobalSettings;
            StringBuilder sb = new StringBuilder(2000);

            // Each ticked day adds a three-letter name and a space. With only Monday and Friday
            // ticked, the weekday text is "Mon Fri ".
            sb.AppendLine($"VELTADOR Monitor settings [LoggedInUser: {Repository.Instance.LoggedInUser?.Name}] – " +
                $"Weekdays: {(gset.VeltadorMonitorSunday ? "Sun " : "")}{(gset.VeltadorMonitorMonday ? "Mon " : "")}{(gset.VeltadorMonitorTuesday ? "Tue " : "")}" +
                $"{(gset.VeltadorMonitorWednesday ? "Wed " : "")}{(gset.VeltadorMonitorThursday ? "Thu " : "")}{(gset.VeltadorMonitorFriday ? "Fri " : "")}" +
                $"{(gset.VeltadorMonitorSaturday ? "Sat " : "")}; StationID: {gset.VeltadorMonitorStationId}; UseMachineName: {gset.VeltadorMonitorUseMachName}; RefreshInterval: {gset.VeltadorMonitorRefreshInterval}");
            sb.AppendLine($"SHIFTS");

            // Shifts are listed in collection order, with their running TotalAnswers and
            // TotalTemps as well as their settings.
            for (int i = 0; i < Repository.Instance.VeltadorMonitorShifts.Count; i++)
            {
                VeltadorMonitorShift shift = Repository.Instance.VeltadorMonitorShifts[i];

                string shiftData = $"Name: {shift.Name}, Shift: {shift.ShiftStr}, MinTemps: {shift.MinTemps}, MinAnswers: {shift.MinAnswers}" +
                    $", CutoffTime: {shift.CutoffTimeStr}, DesiredTemps: {shift.DesiredTemps}, DesiredAnswers: {shift.DesiredAnswers}" +
                    $", NextRefreshTime: {shift.NextRefreshTime}, TotalAnswers: {shift.TotalAnswers}, TotalTemps: {shift.TotalTemps}";
                sb.AppendLine(shiftData);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Handles a change to the portal checkbox by marking the portal settings dirty, then
        /// running the shared global-setting handler.
        /// </summary>
        private void cbxPortal_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // The flag is static on MainWindow, so it is shared by the whole application rather
            // than kept per page.
            MainWindow.PortalSettingsDirty = true;

            GlobalSetting_SourceUpdated(sender, e);
        }
        #endregion Methods
    }
}
