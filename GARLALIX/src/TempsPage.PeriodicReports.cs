/*
 * Handles the email account settings and the periodic report grid on TempsPage. Saving the account
 * requires either a parseable From address with both credential fields filled (unless Windows
 * credentials are used), or an empty account while no emailed report or IA notification is
 * enabled. The connection test sends one message through SmtpClient to the addresses typed into a
 * dialog, which GetMailToAddresses parses. In the grid, cell clicks open dialogs that edit one
 * report, and header clicks, with sorting always cancelled, apply a setting to every row. Each
 * edit sets DataGridIsDirty and save or undo clears it; save turns off reports that cannot run,
 * stores DBReadyPeriodicReport copies, and uses periodicReportDeleted to decide whether alarms
 * must be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BRADEVAN;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Net;
using System.Security.AccessControl;

namespace GARLALIX
{
    /// <summary>
    /// Interaction logic for TempsPage.xaml
    /// </summary>
    public partial class TempsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Set when a grid row is deleted and cleared by save or undo, so that a save after a
        /// deletion still calls SetAlarmsDirty even when no remaining report has a reminder.
        /// </summary>
        private bool periodicReportDeleted = false;

        /// <summary>
        /// Indicates whether one or more rows in the Periodic Report Settings grid are dirty. 
        /// </summary>
        public bool DataGridIsDirty { get; set; }

        #region Email Account Events
        /// <summary>
        /// Validates and stores the email account settings. A parseable From address needs both
        /// credential fields unless UseWindowsCredentials is on. An empty account is allowed only
        /// while nothing depends on it. A non-empty account that does not parse is rejected. Any
        /// early return leaves the settings unsaved and unchanged.
        /// </summary>
        private void btnAcctSettingsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            var child = FindVisualChildByName<StackPanel>((sender as Button).ParentOfType<Expander>(), "AcctSettingsContainer");
            // GetValidFromAddress returns null both for an empty account and for a malformed one,
            // so the else-if below separates those two cases.
            if (GetValidFromAddress() != null)
            {
                if (Repository.Instance.GlobalSettings.UseWindowsCredentials == false &&
                    (string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.IconBytes1) ||
                    string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.IconBytes2)))
                {
                    MyMessageBox.Show("You must provide the Username and Password for the Address specified.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            else if (string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.EmailAccount))
            {
                // Make sure there are no reports configured if there's incomplete account settings
                int enabledReports = Repository.Instance.PeriodicReports.Where(r => r.Enabled == true && r.EmailReport == true).Count();
                int enabledIANotifications = Repository.Instance.IANotifications.Where(n => n.Enabled == true).Count();
                // For example, one report with Enabled and EmailReport both true makes
                // enabledReports 1, and the cleared account is refused. Reports that are enabled
                // but only save to a location do not count.
                if (enabledReports > 0 || enabledIANotifications > 0)
                {
                    MyMessageBox.Show("Auto-Generated Reports and/or Insufficient Activity Notifications are currently enabled; " +
                        "therefore Account Information is required.", "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            else
            {
                MyMessageBox.Show("Invalid From Address.",
                    "Unable to Save", MessageBoxButton.OK);
                return;
            }
            // Only EmailAccount and IconBytes1 are trimmed before saving; IconBytes2 is stored
            // exactly as entered.
            Repository.Instance.GlobalSettings.EmailAccount = Repository.Instance.GlobalSettings.EmailAccount?.Trim();
            Repository.Instance.GlobalSettings.IconBytes1 = Repository.Instance.GlobalSettings.IconBytes1?.Trim();
            Repository.Instance.TTDatabase.SaveGlobalSettings(Repository.Instance.GlobalSettings, false);
            // Both retry counters restart from zero so that attempts counted under the old account
            // settings do not carry over.
            AutoReportHelper.AutoReportRetryCounter = 0;
            AutoReportHelper.IanRetryCounter = 0;
            DataGridIsDirty = false;
            // The trace line must be built before the next line, because GetEmailAccountSettings
            // reads GlobalSettings and would dereference null afterwards.
            App.Logger.Log(NLog.LogLevel.Trace, GetEmailAccountSettings());
            Repository.Instance.GlobalSettings = null;
        }

        /// <summary>
        /// Sends a test message with the current, possibly unsaved, settings and reports the
        /// outcome in one message box. Checks run in order: field errors, From address,
        /// credentials, then destination addresses, and the first failure returns.
        /// </summary>
        private async void btnTest_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            if (AcctSettingsHasErrors((sender as Button).ParentOfType<StackPanel>()))
            {
                MyMessageBox.Show("Unable to complete request. Please supply required information.",
                    "Auto-Email Connection Test", MessageBoxButton.OK);
                return;
            }
            if (GetValidFromAddress() == null)
            {
                MyMessageBox.Show("Unable to complete request. Invalid From Address.",
                    "Auto-Email Connection Test", MessageBoxButton.OK);
                return;
            }
            // Unlike the save handler, the test requires both IconBytes1 and IconBytes2 even when
            // Windows credentials are selected.
            if (string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.IconBytes1) ||
                string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.IconBytes2))
            {
                MyMessageBox.Show("Unable to complete request. Both Username and Password are required.",
                    "Auto-Email Connection Test", MessageBoxButton.OK);
                return;

            }
            var dlg = new EmailTestAddressDialog();
            dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
            List<MailAddress> mailToAddresses;
            // A cancelled dialog ends the test without sending anything or showing a message.
            if (dlg.DialogResult == false)
            {
                return;
            }
            else
            {
                // Validate destination addresses
                mailToAddresses = GetMailToAddresses(dlg.SendToAddress);
                // The count is zero when every entry fails to parse. For example, "bad;;x" yields
                // no addresses, which triggers this message.
                if (mailToAddresses.Count == 0)
                {
                    MyMessageBox.Show("Unable to complete request. Please supply a valid destination address.",
                        "Auto-Email Connection Test", MessageBoxButton.OK);
                    return;
                }
            }
            // The SMTP client is built from the in-memory settings, not from saved data, so edits
            // can be tested before they are saved.
            var settings = Repository.Instance.GlobalSettings;

            StringBuilder sbMsg = new StringBuilder();
            MailMessage mail = null;
            SmtpClient SmtpServer = null;
            try
            {
                mail = new MailMessage();
                SmtpServer = new SmtpClient(settings.EmailServer);
                SmtpServer.Port = settings.EmailPort;
                SmtpServer.EnableSsl = settings.UseSsl;
                SmtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;

                mail.From = new MailAddress(settings.EmailAccount);

                // With default credentials no NetworkCredential is set. Otherwise IconBytes1,
                // trimmed, and IconBytes2 are passed as the user name and password.
                SmtpServer.UseDefaultCredentials = settings.UseWindowsCredentials;
                if (SmtpServer.UseDefaultCredentials == false)
                {
                    SmtpServer.Credentials = new NetworkCredential(settings.IconBytes1.Trim(), settings.IconBytes2);
                }

                for (int i=0; i < mailToAddresses.Count; i++)
                {
                    mail.To.Add(mailToAddresses[i]);
                }

                mail.Subject = "Connection Test";

                StringBuilder sbMailBody = new StringBuilder();
                sbMailBody.AppendLine("Automated email sent by Prep n Temp® while testing your account settings.");
                sbMailBody.AppendLine("For product information, visit www.product-info.example.");
                mail.Body = sbMailBody.ToString();

                // If SendMailAsync throws, the next line does not run; the finally block clears
                // IsBusy instead.
                MainWindow.IsBusy = true;
                await SmtpServer.SendMailAsync(mail);
                MainWindow.IsBusy = false;

                sbMsg.AppendLine("A test mail was successfully sent.");
            }
            catch (Exception ex)
            {
                App.Logger.Log(NLog.LogLevel.Trace, "Email connection test failed: " + ex.ToString());
                sbMsg.AppendLine("Test email failed.  Please verify your settings.");
                // The extra advice is added only when the provider is Gmail and the server reply
                // contains this exact authentication text.
                if (settings.EmailProvider == (byte)EmailProvider.Gmail && ex.Message.ToString().Contains("The server response was: 5.5.1 Authentication Required"))
                {
                    sbMsg.Append("If your Gmail account settings are correct, Google may be blocking sign-in attempts made outside the Gmail program.");
                    sbMsg.AppendLine(" If so, check your Gmail inbox for an email with instructions on how to unblock signing-in from other applications.");
                }
                sbMsg.AppendLine();
                // When the server text contains "Learn more" after position zero, only the part
                // before its last occurrence is shown. For example, "Auth failed. Learn more at
                // ..." becomes "Auth failed. " with no "Error detail:" prefix.
                if (ex.Message.ToString().LastIndexOf("Learn more") > 0)
                {
                    sbMsg.AppendLine(ex.Message.ToString().Substring(0, ex.Message.ToString().LastIndexOf("Learn more")));
                }
                else
                {
                    sbMsg.AppendLine("Error detail: " + ex.Message.ToString());
                }
                // Check for unsuccessful relaying through firewall
                if (ex.Message.ToString().StartsWith("Failure sending mail"))
                {
                    sbMsg.AppendLine("If this is your first time testing email connections and your settings are correct, check your firewall program settings to ensure it trusts this application (TT.exe).");
                }
            }
            finally
            {
                MainWindow.IsBusy = false;
                SmtpServer.Dispose();
                mail.Dispose();
            }
            // Reached on both success and failure, so the user always sees sbMsg, which holds
            // either the success line or the assembled failure advice.
            MyMessageBox.Show(sbMsg.ToString(), "Auto-Email Connection Test", MessageBoxButton.OK);
        }

        /// <summary>
        /// When Windows credentials are switched on, the user and password boxes are no longer
        /// required, so any validation errors they show are cleared before the change is passed on.
        /// </summary>
        private void cbxCredentials_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            var grid = (sender as CheckBox).ParentOfType<Grid>();
            var txtUser = grid.FindName("txtUser") as TextBox;
            var txtPwd = grid.FindName("txtPwd") as PasswordBox;
            if (Repository.Instance.GlobalSettings.UseWindowsCredentials == true)
            {
                Validation.ClearInvalid(txtUser.GetBindingExpression(TextBox.TextProperty));
                Validation.ClearInvalid(txtPwd.GetBindingExpression(PasswordBoxAssistant.BoundPassword));
            }
            GlobalSetting_SourceUpdated(sender, e);
        }

        /// <summary>
        /// UpdateSource pushes the current server text back through its binding, which re-runs that
        /// binding's validation after the provider changes. The change is then passed on like any
        /// other global setting.
        /// </summary>
        private void cboProvider_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            var grid = (sender as RadComboBox).ParentOfType<Grid>();
            var txtServer = grid.FindName("txtServer") as TextBox;
            if (txtServer != null)
            {
                txtServer.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            GlobalSetting_SourceUpdated(sender, e);
        }
        private void ExpAccountSettings_Expanded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Returns From Address if valid; null otherwise.
        /// </summary>
        private MailAddress GetValidFromAddress()
        {
            // MailAddress throws on null, empty or malformed input. The empty catch turns all of
            // those into a null result, which callers treat as "no valid From address".
            MailAddress fromAddress = null;
            try
            {
                fromAddress = new MailAddress(Repository.Instance.GlobalSettings.EmailAccount);
            }
            catch { }
            return fromAddress;

        }
        /// <summary>
        /// Returns list of valid MailAddresses.
        /// </summary>
        public static List<MailAddress> GetMailToAddresses(string addressStr)
        {
            string[] arr = addressStr.Split(new char[] { ';', ',', ' ' });
            // The capacity is only an upper bound; the list can end up shorter than arr, down to
            // empty.
            List<MailAddress> lstMailAddresses = new List<MailAddress>(arr.Length);
            for (int i = 0; i < arr.Length; i++)
            {
                bool blnOk = false;
                MailAddress ma = null;

                if (!string.IsNullOrWhiteSpace(arr[i]))
                {
                    try
                    {
                        ma = new MailAddress(arr[i]);
                        blnOk = true;
                    }
                    catch
                    {
                        // We just won't add it
                    }
                }
                if (blnOk)
                {
                    lstMailAddresses.Add(ma);
                }
            }
            return lstMailAddresses;
        }

        /// <summary>
        /// Builds the single-line trace text logged after an account save. LoggedInUser may be
        /// null, but GlobalSettings must be loaded. IconBytes2 is not included in the text.
        /// </summary>
        public static string GetEmailAccountSettings()
        {
            var email = Repository.Instance.GlobalSettings;
            return $"[EmailAccountSettings] LoggedInUser: {Repository.Instance.LoggedInUser?.Name}, Server: {email.EmailServer}, Port: {email.EmailPort}, Provider: {email.EmailProvider}, Account: {email.EmailAccount}, Login: {email.IconBytes1}, SSL: {email.UseSsl}, WindowsCredentials: {email.UseWindowsCredentials}";
        }
        #region Periodic Report Events
        /// <summary>
        /// Adds a new report row. PeriodicReportsHasErrors commits any pending edit first, and a
        /// row with blanks or errors blocks the insert.
        /// </summary>
        private void btnPeriodicReportsNew_Click(object sender, RoutedEventArgs e)
        {
            var grid = (sender as Button).ParentOfType<Grid>().FindChildByType<RadGridView>();
            if (PeriodicReportsHasErrors(grid))
            {
                MyMessageBox.Show("Please correct errors before adding new row.",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (grid != null)
            {
                // If BeginInsert fails, the grid is focused and the call is retried. If it fails
                // again, a new item is added and edited directly.
                if (!(grid.BeginInsert()))
                {
                    grid.Focus();
                    if (!grid.BeginInsert())
                    {
                        grid.Items.AddNew();
                        grid.BeginEdit();
                    }
                }
                // Places the cursor in the second column, so the grid must have at least two
                // columns.
                grid.CurrentColumn = grid.Columns[1];
                VerifyRowLimit(grid);
            }
        }

        /// <summary>
        /// Commits pending grid edits, blocks the save on blank or invalid rows, then turns off
        /// enabled reports that cannot run under the current settings. It persists every report and
        /// resets the dirty state. It may also lift the auto-report suspension.
        /// </summary>
        private void btnPeriodicReportsSave_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            var grid = (sender as Button).ParentOfType<Grid>().FindChildByType<RadGridView>();

            // Let's make sure there are no blank rows
            bool blnNoBlanks = true;
            if (grid != null)
            {
                // The pending new or edited item is committed so that the report objects hold the
                // values on screen before they are checked and saved.
                if (grid.Items.IsAddingNew)
                {
                    grid.Items.CommitNew();
                }
                else if (grid.Items.IsEditingItem)
                {
                    grid.Items.CommitEdit();
                }

                // Get row currently in edit mode before committing it
                if (grid.RowInEditMode != null)
                {
                    object item = grid.RowInEditMode.Item;
                    grid.RowInEditMode.CommitEdit();
                    // Only the row that was in edit mode is checked for empty TargetTemplates, and
                    // only when it is enabled. That row is selected so the user can find it.
                    if (item is PeriodicReport report)
                    {
                        if (report.Enabled)
                        {
                            // Ensure an enabled report contains mandatory info
                            if (report.TargetTemplates == null || report.TargetTemplates.Length == 0)
                            {
                                blnNoBlanks = false;
                                grid.GetRowForItem(item).IsSelected = true;
                            }
                        }
                    }
                }
                if (!blnNoBlanks || grid.HasErrors())
                {
                    MyMessageBox.Show("Please correct errors before saving changes.",
                        "Unable to Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            bool blnNoReportAction = false;
            bool blnStationRestrict = false;
            bool hasReminders = false;
            bool blnTryingToEmail = false;
            // For each enabled report, the first matching rule applies. A write-only station
            // disables every enabled report. Otherwise a report that neither emails nor saves is
            // disabled, and otherwise an emailing report without an account is disabled.
            foreach (PeriodicReport rpt in Repository.Instance.PeriodicReports)
            {
                if (rpt.Enabled && Repository.Instance.SecuritySettings.WriteOnlyStation)
                {
                    blnStationRestrict = true;
                    rpt.Enabled = false;
                }
                else if (rpt.Enabled && rpt.EmailReport == false && rpt.SaveReport == false)
                {
                    blnNoReportAction = true;
                    rpt.Enabled = false;
                }
                else if (rpt.Enabled && rpt.EmailReport == true && string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.EmailAccount))
                {
                    blnTryingToEmail = true;
                    rpt.Enabled = false;
                }
            }
            // Several flags can be set at once, but only one message is shown, in the same order
            // of precedence as the loop above.
            if (blnStationRestrict)
            {
                MyMessageBox.Show("The current Station Functionality setting not permit device data from uploading to this station. " +
                    "If you want to generate data reports or have the application monitor your data-generation activity, you will need to change " +
                    "this setting in the Station Functionality section of the System → Security tab.",
                    "DOWNLOAD ONLY Station", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (blnNoReportAction)
            {
                MyMessageBox.Show("You cannot enable a periodic report without specifying either a Mail-To Address or a Save To location. Any such reports will be disabled.",
                    "Incomplete Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (blnTryingToEmail)
            {
                MyMessageBox.Show("You cannot enable a report to be emailed without first setting up your Email Account.",
                    "Missing Configuration", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            List<DBReadyPeriodicReport> dbModels = new List<DBReadyPeriodicReport>();
            for (int i = 0; i < Repository.Instance.PeriodicReports.Count; i++)
            {
                PeriodicReport rpt = Repository.Instance.PeriodicReports[i];
                // Report dates are reset only for reports that are enabled and whose interval
                // settings changed, for example after EnableCheckBox_Click ticks a box. Disabled
                // reports keep their dates.
                if (rpt.IntervalSettingsDirty && rpt.Enabled)
                {
                    rpt.ResetReportDates();
                }
                if (rpt.ReminderEnabled)
                {
                   hasReminders = true;
                }
                // Every report is saved, enabled or not, after the loop above has turned off the
                // ones that cannot run.
                dbModels.Add(new DBReadyPeriodicReport(rpt));
            }
            Repository.Instance.TTDatabase.SavePeriodicReports(dbModels);
            Repository.Instance.PeriodicReports = null;
            AutoReportHelper.AutoReportRetryCounter = 0;

            // Update the alarm only if there's active Reminders or Deleted reports
            if (hasReminders || periodicReportDeleted)
            {
                Repository.Instance.SetAlarmsDirty();
            }
            DataGridIsDirty = false;
            periodicReportDeleted = false;
            App.Logger.Log(NLog.LogLevel.Trace, GetPeriodicReportSettings());
            // Terminate "Missed Periodic Report Window" if it's open and all periodic reports are disabled
            if (MainWindow.AutoReportSuspended)
            {
                // All returns true for an empty collection, so having no reports at all also lifts
                // the suspension. Only the first open MissedReportsWnd is closed.
                if (Repository.Instance.PeriodicReports.All(r => r.Enabled == false))
                {
                    MainWindow.AutoReportSuspended = false;
                    App.Logger.Log(NLog.LogLevel.Trace, "All periodic reports disabled. Auto-Report resuming...");

                    if (App.IsWindowOpen<MissedReportsWnd>(""))
                    {
                        (System.Windows.Application.Current.Windows.OfType<MissedReportsWnd>().FirstOrDefault()).Close();
                    }
                }
            }
        }
        /// <summary>
        /// Discards grid changes by clearing the in-memory report collection and both change flags;
        /// nothing is written to the database.
        /// </summary>
        private void btnPeriodicReportsUndo_Click(object sender, RoutedEventArgs e)
        {
            UiServices.SetBusyState();
            Repository.Instance.PeriodicReports = null;
            DataGridIsDirty = false;
            periodicReportDeleted = false;
        }

        /// <summary>
        /// Ticking the box marks the grid's current item so that the next save resets its report
        /// dates. The edit is committed so the new Enabled value reaches the report, and the grid
        /// is marked dirty whether the box was ticked or cleared.
        /// </summary>
        private void EnableCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var grid = (sender as CheckBox).ParentOfType<RadGridView>();
            if ((sender as CheckBox).IsChecked.Value)
            {
                PeriodicReport rpt = grid.Items.CurrentItem as PeriodicReport;
                if (rpt != null)
                {
                    rpt.IntervalSettingsDirty = true;
                }
            }
            if (grid.Items.IsEditingItem)
            {
                grid.Items.CommitEdit();
            }
            DataGridIsDirty = true;
        }

        /// <summary>
        /// Opens the interval dialog for the report in the clicked row instead of letting the text
        /// box take focus. Only an OK result marks the grid dirty.
        /// </summary>
        private void IntervalTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            if (tbx == null)
            {
                return;
            }
            GridViewRow gridRow = tbx.ParentOfType<GridViewRow>();
            if (gridRow == null)
            {
                return;
            }
            PeriodicReport rpt = gridRow.Item as PeriodicReport;
            if (rpt == null)
            {
                return;
            }
            // The key handler calls this method with a null argument, so e is checked before it is
            // marked handled.
            if (e != null)
            {
                e.Handled = true;
            }
            AutoReportIntervalWnd dlg = new AutoReportIntervalWnd(rpt);
            dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
            if (dlg.DialogResult == true)
            {
                DataGridIsDirty = true;
            }
        }
        /// <summary>
        /// Tab, Return, Shift, and Escape pass through for navigation. Any other key is swallowed
        /// and opens the interval dialog, so the text is never typed directly.
        /// </summary>
        private void IntervalTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
            {
                e.Handled = true;
                IntervalTextBox_PreviewMouseLeftButtonDown(sender, null);
            }
        }

        private void MailToTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            if (tbx == null)
            {
                return;
            }
            GridViewRow gridRow = tbx.ParentOfType<GridViewRow>();
            if (gridRow == null)
            {
                return;
            }
            PeriodicReport rpt = gridRow.Item as PeriodicReport;
            if (rpt == null)
            {
                return;
            }
            // The dialog starts from the row's current email flag and address. On OK, both are
            // written back, and AddressBindStr is rebuilt so the cell text matches.
            EmailAddressWnd dlg = new EmailAddressWnd(rpt.EmailReport, rpt.EmailToAddress, "Periodic Report Email", "Auto-Generated Report", true);
            dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
            if (dlg.DialogResult == true)
            {
                rpt.EmailReport = dlg.EnableEmail;
                rpt.EmailToAddress = dlg.EmailAddress;
                rpt.AddressBindStr = rpt.BuildAddressBindString();
                DataGridIsDirty = true;
            }
        }
        /// <summary>
        /// Uses the same key filter as the interval box and opens the email dialog, with a null
        /// event argument as in the other key handlers.
        /// </summary>
        private void MailToTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
            {
                MailToTextBox_PreviewMouseLeftButtonDown(sender, null);
            }
        }

        /// <summary>
        /// Returns true when the row in edit mode has a blank TargetTemplatesStr or
        /// ReportIntervalStr, or when the grid reports errors. The blank check applies whether or
        /// not the row is enabled. As a side effect, it commits any pending insert or edit and
        /// selects the offending row.
        /// </summary>
        private bool PeriodicReportsHasErrors(RadGridView grid)
        {
            bool blnNoBlanks = true;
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
                object item = grid.RowInEditMode.Item;
                grid.RowInEditMode.CommitEdit();
                if (item is PeriodicReport report)
                {
                    if (string.IsNullOrWhiteSpace(report.TargetTemplatesStr) || string.IsNullOrWhiteSpace(report.ReportIntervalStr))
                    {
                        blnNoBlanks = false;
                        grid.GetRowForItem(item).IsSelected = true;
                    }
                }
            }
            if (!blnNoBlanks || grid.HasErrors())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Records the deletion so the next save rebuilds alarms, then rechecks the row limit after
        /// the grid has shrunk by one row.
        /// </summary>
        private void PeriodicReports_Deleted(object sender, GridViewDeletedEventArgs e)
        {
            periodicReportDeleted = true;
            var grid = sender as RadGridView;
            if (grid != null)
            {
                VerifyRowLimit(grid);
            }
        }
        /// <summary>
        /// Sorting is always cancelled. Clicks on the MailToAddress, SaveTo and EnableReport
        /// headers act as global commands that change every row, and clicks on any other header do
        /// nothing.
        /// </summary>
        private void PeriodicReports_Sorting(object sender, GridViewSortingEventArgs e)
        {
            (sender as RadGridView).SortDescriptors.Clear();    // disable sorting
            e.Cancel = true;
            // With no rows, those three headers only show an explanation and return; the
            // EnableReport branch below needs at least one row.
            if (Repository.Instance.PeriodicReports.Count == 0)
            {
                if (e.Column.UniqueName == "MailToAddress" || e.Column.UniqueName == "SaveTo" || e.Column.UniqueName == "EnableReport")
                {
                    MyMessageBox.Show("Clicking this header will allow you to modify this setting for all rows. However, no rows have been created yet.",
                        "Global Action", MessageBoxButton.OK, MyMessageBoxImage.Information);
                    return;
                }
            }
            if (e.Column.UniqueName == "MailToAddress")
            {
                // The dialog starts empty rather than from any row. On OK, the same email flag and
                // address overwrite every report, including ones whose settings differed.
                EmailAddressWnd dlg = new EmailAddressWnd(false, null, "Global Email – APPLIES TO ALL ROWS", "Auto-Generated Reports", true);
                dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
                if (dlg.DialogResult == true)
                {
                    foreach (PeriodicReport rpt in Repository.Instance.PeriodicReports)
                    {
                        rpt.EmailReport = dlg.EnableEmail;
                        rpt.EmailToAddress = dlg.EmailAddress;
                        rpt.AddressBindStr = rpt.BuildAddressBindString();
                    }
                    DataGridIsDirty = true;
                }
            }
            else if (e.Column.UniqueName == "SaveTo")
            {
                // On OK, every report gets the same save flags, paths and IconBytes3/IconBytes4
                // values. SaveToStr is rebuilt so each cell shows the new location.
                var dlg = new AutoReportSaveWnd(false, false, null, null, null, null, "Global Save Location – APPLIES TO ALL ROWS", "Auto-Generated Reports");
                dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
                if (dlg.DialogResult == true)
                {
                    foreach (PeriodicReport rpt in Repository.Instance.PeriodicReports)
                    {
                        rpt.SaveReport = dlg.SaveReport;
                        rpt.SaveToCloud = dlg.SaveToCloud;
                        rpt.LocalSavePath = dlg.LocalSavePath;
                        rpt.CloudSavePath = dlg.CloudSavePath;
                        rpt.IconBytes3 = dlg.IconBytes3;
                        rpt.IconBytes4 = dlg.IconBytes4;
                        rpt.SaveToStr = rpt.BuildSaveToString();
                    }
                    DataGridIsDirty = true;
                }
            }
            else if (e.Column.UniqueName == "EnableReport")
            {
                bool blnBadRows = false;
                // The first row decides the direction. If it is enabled, all rows are disabled.
                // Otherwise the code tries to enable all rows.
                if (Repository.Instance.PeriodicReports[0].Enabled)
                {
                    foreach (PeriodicReport rpt in Repository.Instance.PeriodicReports)
                    {
                        rpt.Enabled = false;
                    }
                }
                else
                {
                    foreach (PeriodicReport rpt in Repository.Instance.PeriodicReports)
                    {
                        // A row is enabled only if it has target templates and either emails or
                        // saves. Other rows are left as they were. For example, with three rows
                        // where the second has no templates, rows one and three are enabled and
                        // the warning is shown.
                        if (rpt.TargetTemplates == null || rpt.TargetTemplates.Length == 0 ||
                            (rpt.EmailReport == false && rpt.SaveReport == false))
                        {
                            blnBadRows = true;
                        }
                        else
                        {
                            rpt.Enabled = true;
                        }
                    }
                    if (blnBadRows)
                    {
                        MyMessageBox.Show("One or more rows could not be enabled because they are missing required parameters.",
                            "Failed To Enable All Rows", MessageBoxButton.OK, MyMessageBoxImage.Error);
                    }
                }
                // The grid is marked dirty even when no row changed, for example when every row
                // failed the check.
                DataGridIsDirty = true;
            }
        }

        /// <summary>
        /// Opens the reminder dialog for the report in the clicked row. Only an OK result marks the
        /// grid dirty. Alarm updates wait for the save, which calls SetAlarmsDirty when any report
        /// has a reminder.
        /// </summary>
        private void ReminderTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tbx = sender as TextBox;
            if (tbx == null)
            {
                return;
            }
            GridViewRow gridRow = tbx.ParentOfType<GridViewRow>();
            if (gridRow == null)
            {
                return;
            }
            PeriodicReport rpt = gridRow.Item as PeriodicReport;
            if (rpt == null)
            {
                return;
            }
            AutoReportReminderWnd dlg = new AutoReportReminderWnd(rpt);
            dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
            if (dlg.DialogResult == true)
            {
                DataGridIsDirty = true;
            }
        }
        /// <summary>
        /// Uses the same key filter as the interval box: navigation keys pass through, and any
        /// other key opens the reminder dialog.
        /// </summary>
        private void ReminderTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.Escape)
            {
                ReminderTextBox_PreviewMouseLeftButtonDown(sender, null);
            }
        }
        #endregion
    }
}
