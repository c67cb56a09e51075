/*
 * Runs scheduled PDF reports and insufficient-activity notifications for a WPF program.
 * GetDueReports and GetDueNotifications pick the items whose time has come. For each due report,
 * the daily, weekly or monthly generator walks forward one period at a time from LastReportDate,
 * queries that period's events and hands them to GenerateAutoReport, which renders each selected
 * template to PDF and then saves and/or emails it. The returned code decides whether the period is
 * marked done or MainWindow.AutoReportRetryTime is set so the same period is tried again.
 * EvaluateIAN counts today's events in a time window and sends an email and/or text through
 * SendIANotification when the count is below the minimum. Shared state is limited to the public
 * static retry counters and the retry times on MainWindow, and every generator ends by calling
 * SetNextTargetDates on the report.
 */
using FluentDateTime;
using BRADEVAN;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic.CompilerServices;
using Telerik.Windows.Controls.GridView;
using System.Net.Mail;
using System.Net.NetworkInformation;
using PdfSharp.Xps;
using Telerik.Windows.Controls;
using System.Windows.Data;

namespace GARLALIX
{
    /// <summary>
    /// Every member is static; the two public counters are the only mutable state, and they are
    /// shared by all reports and notifications.
    /// </summary>
    public class AutoReportHelper
    {
        /// <summary>
        /// Error caption for auto-report message boxes; CloseAutoMessages matches it exactly, so
        /// each new error box replaces the previous one.
        /// </summary>
        public const string AUTO_REPORT_ERR_MSG_CAPTION = "Temp-Taker® Auto-Report Error";
        /// <summary>
        /// CloseAutoMessages matches this caption by substring, so passing it would also close
        /// boxes titled with the error caption, which begins with the same text.
        /// </summary>
        private const string AUTO_REPORT_MSG_CAPTION = "Temp-Taker® Auto-Report";
        /// <summary>
        /// Window name passed to AutoMessageBox.Show for both auto-report and IAN error boxes.
        /// </summary>
        public const string AUTO_REPORT_ERR_NAME = "AutoReportError";

        /// <summary>
        /// Caption for IAN error boxes; an older box with this exact title is closed before a new
        /// one is shown.
        /// </summary>
        public const string IAN_ERR_MSG_CAPTION = "Temp-Taker® IAN Error";
        private const string IAN_MSG_CAPTION = "Temp-Taker® IAN";

        /// <summary>
        /// Minutes added to DateTime.Now for MainWindow.AutoReportRetryTime after a failed period;
        /// the same number is printed in the file-generation error message.
        /// </summary>
        private const double AUTO_REPORT_RETRY_INTERVAL = 15d;
        /// <summary>
        /// Minutes added to DateTime.Now for MainWindow.IanRetryTime after a failed notification.
        /// </summary>
        private const double IAN_RETRY_INTERVAL = 5d;
        /// <summary>
        /// Failures are logged in detail only while the matching counter is below its limit, so
        /// with a limit of 3 only the first three failures write trace lines and pass logIfFails as
        /// true.
        /// </summary>
        private const int AUTO_REPORT_LOG_LIMIT = 3;
        private const int IAN_LOG_LIMIT = 3;
        /// <summary>
        /// Both counters are incremented here only on failure, and the report counter is shared by
        /// the daily, weekly and monthly generators, so failures of one report also quiet the logs
        /// of the others.
        /// </summary>
        public static int AutoReportRetryCounter = 0;
        public static int IanRetryCounter = 0;

        /// <summary>
        /// Enabled reports whose scheduled time has come and whose period is not yet reported, or
        /// whose period before NextTargetDate is unreported: missed while the program was closed,
        /// or failed (the timer runs them again once MainWindow.AutoReportRetryTime has passed).
        /// </summary>
        public static List<PeriodicReport> GetDueReports(IEnumerable<PeriodicReport> reports, DateTime now)
        {
            // With NextTargetDate at day 5 08:00 and LastReportDate at day 4 08:00, the report
            // becomes due at 08:00 and stops being due once a generator moves LastReportDate to
            // day 5 08:00. Reports marked IntervalSettingsDirty or with no TargetTemplates are
            // never returned.
            return reports.Where(r => r.Enabled && !r.IntervalSettingsDirty && r.TargetTemplates != null
                && (now >= r.NextTargetDate && r.LastReportDate < r.NextTargetDate || r.PreviousPeriodUnreported)).ToList();
        }

        /// <summary>
        /// Enabled notifications whose time window has ended.
        /// </summary>
        public static List<IANotification> GetDueNotifications(IEnumerable<IANotification> notifications, DateTime now)
        {
            // IsDirty notifications are excluded here, just as EvaluateIAN returns early for them;
            // a notification drops out once SetNextTargetTime moves NextTargetTime past now.
            return notifications.Where(n => n.Enabled && !n.IsDirty && now >= n.NextTargetTime).ToList();
        }

        /// <summary>
        /// Catches up daily reports one day per pass. Each pass reports one day's window, and then
        /// LastReportDate moves forward one day and is set to the report time. Failures either stop
        /// the loop with a retry time, leaving the day pending, or are tolerated and the day is
        /// advanced anyway.
        /// </summary>
        public static async Task GenerateDailyReports(DateTime targetReportDate, PeriodicReport rep)
        {
            // Returning here also skips SetNextTargetDates, so a report with unsaved interval
            // edits keeps its current targets.
            if (rep.IntervalSettingsDirty) return;
            List<TTEvent> source = null;
            // Starting at No_Error means no message box appears when the loop body never runs.
            AutoReportReturnCode resultCode = AutoReportReturnCode.No_Error;
            // With targetReportDate at day 5 08:00, LastReportDate at day 2 08:00 and now at day 5
            // 09:00, the passes report days 2, 3 and 4 (or 3, 4 and 5 with CurrentData) and leave
            // LastReportDate at day 5 08:00. At that point the first clause is false and day 5
            // 08:00 is not before day 4 08:00, so the loop stops.
            while (DateTime.Now >= targetReportDate && rep.LastReportDate < targetReportDate
                || rep.LastReportDate < targetReportDate.AddDays(-1)) // final check (must be last added as it causes repetitive reports if above is not true)
            {
                DateTime fileNameDate;
                // With CurrentData the window lies on the day after LastReportDate; otherwise it
                // lies on LastReportDate's own day.
                if (rep.CurrentData)
                {
                    // GetHourIn24Clock turns the 12-hour settings into 24-hour values, so a start
                    // of 6 AM :00 and an end of 10 PM :30 give 06:00:00 and 22:30:59. The trailing
                    // 59 seconds make the end minute inclusive.
                    DateTime sourceDateTimeStart = rep.LastReportDate.AddDays(1).SetTime(GetHourIn24Clock(rep.DailyStartHour, rep.DailyStartAM), (int)rep.DailyStartMin);
                    DateTime sourceDateTimeEnd = rep.LastReportDate.AddDays(1).SetTime(GetHourIn24Clock(rep.DailyEndHour, rep.DailyEndAM), (int)rep.DailyEndMin, 59);
                    // GetEvents receives the whole calendar day as its date range plus the
                    // narrower time bounds of the window.
                    source = Repository.Instance.TTDatabase.GetEvents(sourceDateTimeStart.Date, sourceDateTimeStart.Date.AddDays(1),
                        sourceDateTimeStart, sourceDateTimeEnd).ToList();
                    // The end of the window carries the reported day into the daily filename.
                    fileNameDate = sourceDateTimeEnd; // for saving day 1
                }
                else
                {
                    DateTime sourceDateTimeStart = rep.LastReportDate.SetTime(GetHourIn24Clock(rep.DailyStartHour, rep.DailyStartAM), (int)rep.DailyStartMin);
                    DateTime sourceDateTimeEnd = rep.LastReportDate.SetTime(GetHourIn24Clock(rep.DailyEndHour, rep.DailyEndAM), (int)rep.DailyEndMin, 59);
                    source = Repository.Instance.TTDatabase.GetEvents(sourceDateTimeStart.Date, sourceDateTimeStart.Date.AddDays(1),
                        sourceDateTimeStart, sourceDateTimeEnd).ToList();
                    fileNameDate = rep.LastReportDate; // for saving day 0
                }
                // refStartDate is the day after LastReportDate whichever CurrentData is, and only
                // the Subway Log path uses it. logIfFails turns false once the shared counter
                // reaches the limit.
                resultCode = await GenerateAutoReport(rep, source, rep.LastReportDate.Date.AddDays(1), fileNameDate, ReportInterval.DAILY,
                    (AutoReportRetryCounter < AUTO_REPORT_LOG_LIMIT));
                // The counter is incremented on every failure, but the trace line is written only
                // when it was below the limit before the increment.
                if (resultCode == AutoReportReturnCode.File_Generation_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                            rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered a file-generation error.");
                    // Breaking leaves LastReportDate unchanged, so the same day is the first one
                    // tried once the retry time passes.
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Save_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                            rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered a save error.");
                    // A save failure is tolerated when email is also enabled. Email must already
                    // have succeeded, because a double failure returns Save_Email_Error
                    // instead, so the period is advanced.
                    if (rep.EmailReport)
                        goto SkipSaveError;
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Email_Error)
                {
                    // Reaching this branch with SaveReport on means the save succeeded, because a
                    // failed save combined with a failed email arrives as Save_Email_Error; the
                    // day is then advanced instead of retried.
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(NLog.LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                            rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered an email error.");
                    if (rep.SaveReport)
                        goto SkipSaveError;
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Save_Email_Error)
                {
                    // Both outputs failed, so nothing was delivered and the day is always retried.
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                            rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered save and email errors.");
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.No_Data)
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no data. No report generated per settings.");
                else if (resultCode == AutoReportReturnCode.No_Action_Set)
                {
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no action set.");
                    // The configuration results here stop the loop without advancing
                    // LastReportDate and without setting a retry time, so the period stays
                    // unreported.
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Save_Template)
                {
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no template available for auto-save.");
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Email_Template)
                {
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no template available for auto-email.");
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Templates_Found)
                {
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no selected templates.");
                    break;
                }
                else if (resultCode != AutoReportReturnCode.No_Error) break;
            // No_Error, No_Data and the tolerated save or email failures reach this point. The day
            // moves forward and the time is reset to the report time, so day 3 08:00 with a 7:15
            // PM setting becomes day 4 19:15.
            SkipSaveError:
                rep.LastReportDate = rep.LastReportDate.AddDays(1).SetTime(GetHourIn24Clock(rep.ReportHour, rep.AMReport), (int)rep.ReportMin);
                // No_Data was already logged above, so only the other outcomes write the
                // completion line.
                if (resultCode != AutoReportReturnCode.No_Data)
                    App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  – Generated daily report of " +
                        fileNameDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                        string.Format("{0}:{1}{2} [LastReportDate: {3}]", rep.ReportHour,
                        rep.ReportMin.ToString("d2"), (rep.AMReport ? " AM" : " PM"), rep.LastReportDate)); // mark this takedown as completed (successful or otherwise), increment date to check next day, and loop if prior to end of day.
            }
            // The message reflects only the code of the last pass, and the earlier box with the
            // same caption is closed first so at most one error box is shown.
            if (resultCode == AutoReportReturnCode.File_Generation_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to generate an auto-generated report. Temp-Taker® will try again in " + AUTO_REPORT_RETRY_INTERVAL + " minutes. If the problem persists, restart your machine.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            else if (resultCode == AutoReportReturnCode.Save_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to save an auto-generated report. Verify you have access to the network/storage path specified in the Auto-Generated Reports section of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            else if (resultCode == AutoReportReturnCode.Email_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred sending an auto-generated email report, and the message was not delivered. Verify your settings in the Email Account and Auto-Generated Report sections of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            else if (resultCode == AutoReportReturnCode.Save_Email_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to save and email an auto-generated report. Verify your settings in the Email Account and Auto-Generated Report sections of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            // Runs on every path past the dirty check, including the breaks, so the next targets
            // are recomputed from whatever LastReportDate was reached.
            rep.SetNextTargetDates();
        }

        /// <summary>
        /// Follows the daily generator's pattern, but each pass covers a fiscal week and
        /// LastReportDate advances seven days at a time; the result handling and messages are the
        /// same.
        /// </summary>
        public static async Task GenerateWeeklyReports(DateTime targetReportDate, PeriodicReport rep)
        {
            if (rep.IntervalSettingsDirty) return;
            List<TTEvent> source = null;
            AutoReportReturnCode resultCode = AutoReportReturnCode.No_Error;
            // The second clause keeps the loop running while LastReportDate is more than a week
            // behind the target, which catches up weeks missed while the program was not running.
            while (DateTime.Now >= targetReportDate && rep.LastReportDate < targetReportDate
                || rep.LastReportDate < targetReportDate.AddDays(-7))
            {
                DateTime startDate;
                if (rep.CurrentData) // this week's data
                {
                    // With CurrentData the range is the fiscal week after the one containing
                    // LastReportDate; the other branch uses the week that contains it. Both span
                    // seven days from startDate using the date-only GetEvents overload.
                    startDate = rep.LastReportDate.Date.FirstDayOfFiscalWeek().AddDays(7);
                    source = Repository.Instance.TTDatabase.GetEvents(startDate, startDate.AddDays(7)).ToList();
                }
                else // last week's data
                {
                    startDate = rep.LastReportDate.Date.FirstDayOfFiscalWeek();
                    source = Repository.Instance.TTDatabase.GetEvents(startDate, startDate.AddDays(7)).ToList();
                }
                // refStartDate is LastReportDate's date plus seven days, and startDate is used for
                // the filename and the log lines.
                resultCode = await GenerateAutoReport(rep, source, rep.LastReportDate.Date.AddDays(7), startDate, ReportInterval.WEEKLY,
                    (AutoReportRetryCounter < AUTO_REPORT_LOG_LIMIT));
                if (resultCode == AutoReportReturnCode.File_Generation_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        GetDayTypeString(rep.Weekday) +
                            " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered a file-generation error.");
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Save_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        GetDayTypeString(rep.Weekday) +
                            " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered a save error.");
                    if (rep.EmailReport)
                        goto SkipSaveError;
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Email_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        GetDayTypeString(rep.Weekday) +
                            " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered an email error.");
                    if (rep.SaveReport)
                        goto SkipSaveError;
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Save_Email_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        GetDayTypeString(rep.Weekday) +
                            " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered save and email errors.");
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.No_Data)
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        GetDayTypeString(rep.Weekday) +
                        " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no data. No report generated per settings.");
                else if (resultCode == AutoReportReturnCode.No_Action_Set)
                {
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        GetDayTypeString(rep.Weekday) +
                        " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no action set.");
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Save_Template)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no template available for auto-save.");
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Email_Template)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no template available for auto-email.");
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Templates_Found)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " week's data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no selected templates.");
                    break;
                }
                else if (resultCode != AutoReportReturnCode.No_Error) break;
            // Advances exactly seven days and resets the time to the report time, so the weekday
            // of LastReportDate is kept from pass to pass.
            SkipSaveError:
                rep.LastReportDate = rep.LastReportDate.AddDays(7).SetTime(GetHourIn24Clock(rep.ReportHour, rep.AMReport), (int)rep.ReportMin);
                if (resultCode != AutoReportReturnCode.No_Data)
                    App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  – Generated weekly report of " +
                        startDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                        GetDayTypeString(rep.Weekday) + " at " +
                        string.Format("{0}:{1}{2} [LastReportDate: {3}]", rep.ReportHour,
                        rep.ReportMin.ToString("d2"), (rep.AMReport ? " AM" : " PM"), rep.LastReportDate)); // mark this takedown as completed (successful or otherwise), increment date to check next day, and loop if prior to end of day.
            }
            if (resultCode == AutoReportReturnCode.File_Generation_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to generate an auto-generated report. Temp-Taker® will try again in " + AUTO_REPORT_RETRY_INTERVAL + " minutes. If the problem persists, restart your machine.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            else if (resultCode == AutoReportReturnCode.Save_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to save an auto-generated report. Verify you have access to the network/storage path specified in the Auto-Generated Reports section of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            else if (resultCode == AutoReportReturnCode.Email_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred sending an auto-generated email report, and the message was not delivered. Verify your settings in the Email Account and Auto-Generated Report sections of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            else if (resultCode == AutoReportReturnCode.Save_Email_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to save and email an auto-generated report. Verify your settings in the Email Account and Auto-Generated Report sections of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            rep.SetNextTargetDates();
        }

        /// <summary>
        /// Follows the same pattern for monthly reports. After each pass, LastReportDate is moved
        /// into the next month and then onto the scheduled day, which is chosen from DayType and
        /// WeekIndex.
        /// </summary>
        public static async Task GenerateMonthlyReports(DateTime targetReportDate, PeriodicReport rep)
        {
            if (rep.IntervalSettingsDirty) return;
            List<TTEvent> source = null;
            AutoReportReturnCode resultCode = AutoReportReturnCode.No_Error;
            // The catch-up clause compares against
            // rep.GetPreviousMonthReportDate(targetReportDate), because months have no fixed
            // length to subtract.
            while (DateTime.Now >= targetReportDate && rep.LastReportDate < targetReportDate
                || rep.LastReportDate < rep.GetPreviousMonthReportDate(targetReportDate))
            {
                DateTime startDate;
                if (rep.CurrentData) // this month
                {
                    // With CurrentData the range is the calendar month after LastReportDate's
                    // month; the other branch uses LastReportDate's own month. Each range runs
                    // from the first day to the same day one month later.
                    startDate = rep.LastReportDate.Date.FirstDayOfMonth().NextMonth();
                    source = Repository.Instance.TTDatabase.GetEvents(startDate, startDate.NextMonth()).ToList();
                }
                else
                {
                    startDate = rep.LastReportDate.Date.FirstDayOfMonth();
                    source = Repository.Instance.TTDatabase.GetEvents(startDate, startDate.NextMonth()).ToList();
                }
                // refStartDate is the first day of the month after LastReportDate in both cases.
                resultCode = await GenerateAutoReport(rep, source, rep.LastReportDate.Date.FirstDayOfMonth().NextMonth(), startDate, ReportInterval.MONTHLY,
                    (AutoReportRetryCounter < AUTO_REPORT_LOG_LIMIT));
                if (resultCode == AutoReportReturnCode.File_Generation_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        Enum.GetName(typeof(MonthWeekIndex), rep.WeekIndex) + " " + GetDayTypeString(rep.Weekday) +
                            " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered a file-generation error.");
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Save_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        Enum.GetName(typeof(MonthWeekIndex), rep.WeekIndex) + " " + GetDayTypeString(rep.Weekday) +
                            " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered a save error.");
                    if (rep.EmailReport)
                        goto SkipSaveError;
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Email_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        Enum.GetName(typeof(MonthWeekIndex), rep.WeekIndex) + " " + GetDayTypeString(rep.Weekday) +
                            " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered an email error.");
                    if (rep.SaveReport)
                        goto SkipSaveError;
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.Save_Email_Error)
                {
                    if (AutoReportRetryCounter++ < AUTO_REPORT_LOG_LIMIT)
                        App.Logger.Log(NLog.LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        Enum.GetName(typeof(MonthWeekIndex), rep.WeekIndex) + " " + GetDayTypeString(rep.Weekday) +
                            " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                            " encountered save and email errors.");
                    MainWindow.AutoReportRetryTime = DateTime.Now.AddMinutes(AUTO_REPORT_RETRY_INTERVAL);
                    break; // current day data failed - break out of loop and try again in X minutes so we don't lose a day
                }
                else if (resultCode == AutoReportReturnCode.No_Data)
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        Enum.GetName(typeof(MonthWeekIndex), rep.WeekIndex) + " " + GetDayTypeString(rep.Weekday) +
                        " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no data. No report generated per settings.");
                else if (resultCode == AutoReportReturnCode.No_Action_Set)
                {
                    App.Logger.Log(LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        Enum.GetName(typeof(MonthWeekIndex), rep.WeekIndex) + " " + GetDayTypeString(rep.Weekday) +
                        " at " + rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no action set.");
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Save_Template)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no template available for auto-save.");
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Email_Template)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no template available for auto-email.");
                    break;
                }
                else if (resultCode == AutoReportReturnCode.No_Templates_Found)
                {
                    App.Logger.Log(NLog.LogLevel.Trace, "Auto-report of " + startDate.ToString("yyyy-MM-dd") + " month's data scheduled for " +
                        rep.ReportHour.ToString() + ":" + rep.ReportMin.ToString("d2") + (rep.AMReport ? " AM" : " PM") +
                        " found no selected templates.");
                    break;
                }
                else if (resultCode != AutoReportReturnCode.No_Error) break;
            // NextMonth moves into the following month before the day search below places
            // LastReportDate on the scheduled day of that month.
            SkipSaveError:
                rep.LastReportDate = rep.LastReportDate.NextMonth().SetTime(GetHourIn24Clock(rep.ReportHour, rep.AMReport), (int)rep.ReportMin);
                // Finds the scheduled day in the next month. DayType 0–6 is a DayOfWeek, 8 means
                // "weekday", and any other value is treated as a calendar day. WeekIndex is used
                // as an offset from the first match, or as Last.
                if (rep.WeekIndex != (byte)MonthWeekIndex.Last)
                {
                    // For a weekday DayType, a month starting on a Thursday reaches its first
                    // Tuesday on the 6th, and WeekIndex 1 then adds 7 days to give the 13th.
                    rep.LastReportDate = rep.LastReportDate.FirstDayOfMonth();
                    if (rep.DayType <= (byte)DayOfWeek.Saturday)
                    {
                        while (rep.LastReportDate.DayOfWeek != (DayOfWeek)rep.DayType)
                            rep.LastReportDate = rep.LastReportDate.AddDays(1);
                        rep.LastReportDate = rep.LastReportDate.AddDays(7 * rep.WeekIndex);
                    }
                    else if (rep.DayType == 8) // weekday
                    {
                        // For "weekday" the walk first skips a leading weekend, then adds
                        // WeekIndex calendar days and skips a weekend again. A month starting on a
                        // Saturday first lands on Monday the 3rd; WeekIndex 5 gives Saturday the
                        // 8th, which moves on to Monday the 10th.
                        while (rep.LastReportDate.DayOfWeek == DayOfWeek.Saturday || rep.LastReportDate.DayOfWeek == DayOfWeek.Sunday)
                            rep.LastReportDate = rep.LastReportDate.AddDays(1);
                        rep.LastReportDate = rep.LastReportDate.AddDays(rep.WeekIndex);
                        while (rep.LastReportDate.DayOfWeek == DayOfWeek.Saturday || rep.LastReportDate.DayOfWeek == DayOfWeek.Sunday)
                            rep.LastReportDate = rep.LastReportDate.AddDays(1);
                    }
                    else // calendar day
                        rep.LastReportDate = rep.LastReportDate.AddDays(rep.WeekIndex);
                }
                else // MonthWeekIndex.Last, i.e. last xxxxday of the month
                {
                    // Last walks backwards from the month's last day. For a weekday DayType it
                    // stops at the first matching weekday; for "weekday" (8) it stops at the last
                    // Monday–Friday.
                    rep.LastReportDate = rep.LastReportDate.LastDayOfMonth();
                    // For a weekday DayType the walk steps back from the last day to that weekday;
                    // a month ending on a Wednesday with DayType Monday stops two days earlier.
                    if (rep.DayType <= (byte)DayOfWeek.Saturday)
                        while (rep.LastReportDate.DayOfWeek != (DayOfWeek)rep.DayType)
                            rep.LastReportDate = rep.LastReportDate.AddDays(-1);
                    else if (rep.DayType == 8) // weekday
                    {
                        while (rep.LastReportDate.DayOfWeek == DayOfWeek.Saturday || rep.LastReportDate.DayOfWeek == DayOfWeek.Sunday)
                            rep.LastReportDate = rep.LastReportDate.AddDays(-1);
                    } // calendar day is already last day of month from above
                }
                // No_Data passes were already logged with their own line, so only the other
                // outcomes write the completion line.
                if (resultCode != AutoReportReturnCode.No_Data)
                    App.Logger.Log(LogLevel.Trace, App.CurrentVersionNum + "  – Generated monthly report of " +
                        startDate.ToString("yyyy-MM-dd") + " data scheduled for " +
                        Enum.GetName(typeof(MonthWeekIndex), rep.WeekIndex) + " " + string.Format("{0} at {1}:{2}{3} [LastReportDate: {4}]",
                        GetDayTypeString(rep.DayType),
                        rep.ReportHour, rep.ReportMin.ToString("d2"), (rep.AMReport ? " AM" : " PM"), rep.LastReportDate)); // mark this takedown as completed (successful or otherwise), increment date to check next day, and loop if prior to end of day.
            }
            if (resultCode == AutoReportReturnCode.File_Generation_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to generate an auto-generated report. Temp-Taker® will try again in " + AUTO_REPORT_RETRY_INTERVAL + " minutes. If the problem persists, restart your machine.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            else if (resultCode == AutoReportReturnCode.Save_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to save an auto-generated report. Verify you have access to the network/storage path specified in the Auto-Generated Report section of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type: 0);
            }
            else if (resultCode == AutoReportReturnCode.Email_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred sending an auto-generated email report, and the message was not delivered. Verify your settings in the Email Account and Auto-Generated Report sections of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            else if (resultCode == AutoReportReturnCode.Save_Email_Error)
            {
                CloseAutoMessages(AUTO_REPORT_ERR_MSG_CAPTION);
                AutoMessageBox.Show("An error occurred while attempting to save and email an auto-generated report. Verify your settings in the Email Account and Auto-Generated Report sections of Reports → [gear icon] tab.",
                    AUTO_REPORT_ERR_MSG_CAPTION,
                    AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
            }
            // Runs whichever way the loop ended, just like the daily and weekly generators.
            rep.SetNextTargetDates();
        }

        /// <summary>
        /// Converts a 12-hour clock hour plus AM flag to 24-hour: 12 AM gives 0, 7 AM gives 7, 12
        /// PM gives 12 and 3 PM gives 15.
        /// </summary>
        public static int GetHourIn24Clock(int hour, bool am)
        {
            if (hour == 12)
                hour = 0;
            if (am == false)
                hour += 12;
            return hour;
        }

        /// <summary>
        /// Must run on the WPF dispatcher thread, because it reads Application.Current.Windows and
        /// closes windows.
        /// </summary>
        private static void CloseAutoMessages(string title)
        {
            AutoMessageBox[] windows;
            // The results are copied with ToArray before any window is closed, so closing does not
            // change the sequence being enumerated.
            if (title == AUTO_REPORT_MSG_CAPTION)
                windows = Application.Current.Windows.OfType<AutoMessageBox>().Where(w => w.Title.Contains(AUTO_REPORT_MSG_CAPTION)).ToArray();
            else
                windows = Application.Current.Windows.OfType<AutoMessageBox>().Where(w => w.Title == title).ToArray();
            for (int i = 0; i < windows.Length; i++)
            {
                windows[i].Close();
            }
        }

        /// <summary>
        /// Codes 0 to 6 follow DayOfWeek order, 7 and 8 match the calendar-day and weekday DayType
        /// values used by the monthly generator, and any other code yields null, which adds nothing
        /// when concatenated into a log line.
        /// </summary>
        private static string GetDayTypeString(byte dayCode)
        {
            string result = null;
            switch (dayCode)
            {
                case 0:
                    {
                        result = "Sunday";
                        break;
                    }

                case 1:
                    {
                        result = "Monday";
                        break;
                    }

                case 2:
                    {
                        result = "Tuesday";
                        break;
                    }

                case 3:
                    {
                        result = "Wednesday";
                        break;
                    }

                case 4:
                    {
                        result = "Thursday";
                        break;
                    }

                case 5:
                    {
                        result = "Friday";
                        break;
                    }

                case 6:
                    {
                        result = "Saturday";
                        break;
                    }

                case 7:
                    {
                        result = "calendar day";
                        break;
                    }

                case 8:
                    {
                        result = "weeday";
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Returns No_Data or No_Action_Set before any template work. Otherwise the result is
        /// combined with | across save and email, returns immediately on a generation failure or a
        /// combined save+email failure, and ends as No_Templates_Found when no template matched.
        /// With several templates the returned code reflects the last one processed, because it is
        /// reset per template.
        /// </summary>
        public static async Task<AutoReportReturnCode> GenerateAutoReport(PeriodicReport rep, List<TTEvent> source, DateTime refStartDate, DateTime fileNameDate, ReportInterval interval, bool logIfFails = false)
        {
            // An empty source stops here unless IncludeEmptyReport is set. These two checks run
            // before any grid or template work, so they cost nothing when the report has no data
            // or no action.
            if (source.Count == 0 && rep.IncludeEmptyReport == false)
                return AutoReportReturnCode.No_Data;
            if (rep.SaveReport == false && rep.EmailReport == false)
                return AutoReportReturnCode.No_Action_Set;
            AutoReportReturnCode result = AutoReportReturnCode.No_Error;
            // One grid and one CollectionViewSource serve every template in this call. The grid is
            // bound to the view rather than the list, so AdjustGridViewSettings can set a row
            // filter on the view.
            var localViewGrid = BLEManager.CreateGridView(Schema.FULL_TEMP_V);
            CollectionViewSource localSource = new CollectionViewSource();
            localSource.Source = source;
            localViewGrid.ItemsSource = localSource.View;
            string safeSubtitle = "";
            string templateName = "";
            string templatedFilename = "";
            // The subtitle is cleaned once for filename use, while the mail subject and Subway Log
            // rendering use the raw subtitle.
            safeSubtitle = MiscExtensions.ReplaceInvalidFileNameChars(Repository.Instance.GlobalSettings.ReportSubtitle, "");
            List<ReportTemplate> applicableTemplates;
            // Subway configurations pick their templates from a separate list, and TargetTemplates
            // ids are matched against whichever list is chosen.
            if (Repository.Instance.Configuration.IsSubway)
                applicableTemplates = Repository.Instance.SubwayReportTemplates.ToList();
            else
                applicableTemplates = Repository.Instance.ReportTemplates.ToList();
            var templateCounter = 0;
            // Templates are selected by SmallID appearing in rep.TargetTemplates, in the order of
            // the template list, not the order of the ids.
            foreach (ReportTemplate template in applicableTemplates.Where(tmp => Array.Exists(rep.TargetTemplates, id => id == tmp.SmallID))) // apply filter here, instead of filtering within CreateXPS
            {
                // The counter counts every matched template, including ones later skipped for an
                // empty grid, so No_Templates_Found means only that no id matched.
                templateCounter++;
                result = AutoReportReturnCode.No_Error;
                templateName = MiscExtensions.ReplaceInvalidFileNameChars(template.Name, "");
                // The daily name uses hh, a 12-hour hour, plus milliseconds taken from now. A
                // window ending at 23:59 with 123 ms gives
                // "<subtitle>_<template>_<yyMMdd>.1159_123.pdf".
                if (interval == ReportInterval.DAILY)
                    templatedFilename = $"{safeSubtitle}_{templateName}_{fileNameDate.SetSecond(DateTime.Now.Second).SetMillisecond(DateTime.Now.Millisecond).ToString("yyMMdd.hhmm_fff")}.pdf";
                else if (interval == ReportInterval.WEEKLY)
                    templatedFilename = $"{safeSubtitle}_{templateName}_Week_{fileNameDate.SetMillisecond(DateTime.Now.Millisecond).ToString("yyMMdd_fff")}.pdf";
                else if (interval == ReportInterval.MONTHLY)
                    templatedFilename = $"{safeSubtitle}_{templateName}_Month_{fileNameDate.SetMillisecond(DateTime.Now.Millisecond).ToString("yyMMdd_fff")}.pdf";

                // When the global HideSupervisorData setting is on, the report's
                // IncludeSupervisorData decides; otherwise the template's own HideSupervisorData
                // setting decides.
                AdjustGridViewSettings(localViewGrid, localSource, template,
                    Repository.Instance.GlobalSettings.HideSupervisorData ? rep.IncludeSupervisorData : !template.HideSupervisorData);
                // Items.Count reflects the view after the template's column filters and the row
                // filter have been applied, so a template can be skipped even when source is not
                // empty.
                if (localViewGrid.Items.Count != 0 || rep.IncludeEmptyReport)//NOTE: cannot check isEmpty here on export because nothing has been loaded yet (results from the above funct call are cached, however)
                {
                    try
                    {
                        // The Subway Log template is rendered by SubwayCreateXPS, which receives
                        // its own event list and a reference date instead of using the grid's
                        // source.
                        if (Repository.Instance.Configuration.IsSubway && template.Name == "Subway Log")
                        {
                            if (rep.ReportInterval == ReportInterval.DAILY)
                            {
                                // For daily reports with CurrentData, events run from the fiscal
                                // week start of refStartDate up to the end of that day, giving
                                // week-to-date data for the reported day. Otherwise they run up to
                                // refStartDate, which covers the day before.
                                if (rep.CurrentData == true) // this week's
                                {
                                    var events = Repository.Instance.TTDatabase.GetEvents(refStartDate.FirstDayOfFiscalWeek(),
                                    refStartDate.AddDays(1)).ToList();
                                    localViewGrid.SubwayCreateXPS(Repository.Instance.GlobalSettings.ReportSubtitle,
                                        Repository.Instance.GlobalSettings.SubwayFranchise, Repository.Instance.AdminSettings, events, refStartDate);
                                }
                                else
                                {
                                    var events = Repository.Instance.TTDatabase.GetEvents(refStartDate.AddDays(-1).FirstDayOfFiscalWeek(),
                                    refStartDate).ToList();
                                    localViewGrid.SubwayCreateXPS(Repository.Instance.GlobalSettings.ReportSubtitle,
                                        Repository.Instance.GlobalSettings.SubwayFranchise, Repository.Instance.AdminSettings, events, refStartDate.AddDays(-1));
                                }
                            }
                            else
                            {
                                // Non-daily Subway Logs reuse source. Without CurrentData the
                                // reference date moves back 7 days to match the previous week's
                                // data.
                                if (rep.CurrentData == true) // this week's
                                    localViewGrid.SubwayCreateXPS(Repository.Instance.GlobalSettings.ReportSubtitle,
                                        Repository.Instance.GlobalSettings.SubwayFranchise, Repository.Instance.AdminSettings, source, refStartDate);
                                else
                                    localViewGrid.SubwayCreateXPS(Repository.Instance.GlobalSettings.ReportSubtitle,
                                        Repository.Instance.GlobalSettings.SubwayFranchise, Repository.Instance.AdminSettings, source, refStartDate.AddDays(-7));
                            }
                        }
                        else
                        {
                            // The stored page layout number is converted to a PageMode with
                            // Enum.ToObject.
                            localViewGrid.CreateXPS((PageMode)Enum.ToObject(typeof(PageMode), Repository.Instance.GlobalSettings.ReportPageLayout),
                            Repository.Instance.GlobalSettings.ReportTitle,
                            Repository.Instance.GlobalSettings.ReportSubtitle, template.Name);
                        }
                        // Converts the XPS at App.PrintPreviewFilePath into the PDF in
                        // App.TempDirPath, which later steps copy or attach.
                        XpsConverter.Convert(App.PrintPreviewFilePath, App.TempDirPath + templatedFilename, 0);
                    }
                    catch (Exception ex)
                    {
                        if (logIfFails)
                            App.Logger.Log(NLog.LogLevel.Trace, "Exception generating subway log: " + ex.ToString());
                        result = AutoReportReturnCode.File_Generation_Error;
                    }
                    // Returns before saving or emailing, so no other template is processed once
                    // one fails to render.
                    if (result == AutoReportReturnCode.File_Generation_Error)
                        return result;

                    if (rep.SaveReport == true)
                    {
                        try
                        {

                            // A local save overwrites a file of the same name in LocalSavePath.
                            if (rep.SaveToCloud == false)
                            {
                                FileInfo f = new FileInfo(App.TempDirPath + templatedFilename);
                                f.CopyTo(rep.LocalSavePath + @"\" + templatedFilename, true);
                            }
                            else
                            {
                                // A cloud save goes through NetworkHelper, and any non-zero code
                                // is treated as a save failure.
                                NetworkHelper networkHelper = new NetworkHelper(rep.CloudSavePath, rep.IconBytes3, rep.IconBytes4);
                                var netCode = networkHelper.CopyToCloud(App.TempDirPath + templatedFilename, templatedFilename, false);
                                if (netCode != 0)
                                    result = AutoReportReturnCode.Save_Error;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (logIfFails)
                                App.Logger.Log(NLog.LogLevel.Trace, "An error occurred attempting to save an auto-generated report for template " + template.Name + ". " + ex.ToString());
                            result = AutoReportReturnCode.Save_Error;
                        }
                    }
                    if (rep.EmailReport == true)
                    {
                        // The flag is combined with |, so a missing account after a failed save
                        // produces the combined save-and-email code.
                        if (string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.EmailAccount))
                        {
                            if (logIfFails)
                                App.Logger.Log(LogLevel.Trace, "Could not email an auto-generated report for template " + template.Name + " because Email Account is not set up.");
                            result = result | AutoReportReturnCode.Email_Error;
                        }
                        else
                        {
                            // A new SmtpClient is configured from the global email settings for
                            // each template.
                            MailMessage mail = new MailMessage();
                            SmtpClient SmtpServer = new SmtpClient(Repository.Instance.GlobalSettings.EmailServer);
                            SmtpServer.Port = Repository.Instance.GlobalSettings.EmailPort;
                            SmtpServer.EnableSsl = Repository.Instance.GlobalSettings.UseSsl;
                            SmtpServer.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                            mail.From = new MailAddress(Repository.Instance.GlobalSettings.EmailAccount);
                            SmtpServer.UseDefaultCredentials = Repository.Instance.GlobalSettings.UseWindowsCredentials;
                            // Explicit credentials built from IconBytes1 and IconBytes2 are used
                            // only when Windows credentials are turned off.
                            if (!SmtpServer.UseDefaultCredentials)
                                SmtpServer.Credentials = new System.Net.NetworkCredential(Repository.Instance.GlobalSettings.IconBytes1,
                                Repository.Instance.GlobalSettings.IconBytes2);

                            // Recipients come from parsing rep.EmailToAddress, and every parsed
                            // address goes on the To line.
                            List<MailAddress> toAddresses = TempsPage.GetMailToAddresses(rep.EmailToAddress);
                            for (int i = 0; i < toAddresses.Count; i++)
                            {
                                mail.To.Add(toAddresses[i]);
                            }
                            mail.Subject = "Temp-Taker Report - " + Repository.Instance.GlobalSettings.ReportSubtitle + " " + template.Name;
                            StringBuilder bodyStr = new StringBuilder();
                            bodyStr.AppendLine("Automated report generated by Prep n Temp®.");
                            bodyStr.AppendLine();
                            bodyStr.AppendLine("For product information, visit www.vendor.example.");
                            mail.Body = bodyStr.ToString();
                            // The attachment is the PDF produced above in App.TempDirPath.
                            Attachment newAttachment = new Attachment(App.TempDirPath + templatedFilename);
                            mail.Attachments.Add(newAttachment);
                            try
                            {
                                await SmtpServer.SendMailAsync(mail);
                            }
                            catch (Exception ex)
                            {
                                if (logIfFails)
                                    App.Logger.Log(NLog.LogLevel.Trace, "An error occurred attempting to email an auto-generated report for template " + template.Name + ". " + ex.ToString());
                                // Combining with | preserves an earlier save failure, which
                                // produces the code checked just below.
                                result = result | AutoReportReturnCode.Email_Error;
                            }
                        }
                    }
                    // Save_Email_Error ends processing of all remaining templates; any other
                    // outcome continues with the next template.
                    if (result == AutoReportReturnCode.Save_Email_Error)
                        return result;
                }
            }
            // Only when no template id matched is the last result replaced.
            if (templateCounter == 0)
                result = AutoReportReturnCode.No_Templates_Found;
            return result;
        }

        /// <summary>
        /// Counts today's events in the notification's time window that pass the template's
        /// filters. An email and/or text is sent when the count is below MinimumActivity, and then
        /// the next target time is set, unless sending failed.
        /// </summary>
        public static async Task EvaluateIAN(IANotification ian)
        {
            if (ian.IsDirty) return;
            List<TTEvent> source = null;
            // The window is built on DateTime.Today with the end minute made inclusive by the 59
            // seconds, as in the daily report window.
            DateTime sourceDateTimeStart = DateTime.Today.SetTime(GetHourIn24Clock(ian.StartHour, ian.StartAM), (int)ian.StartMin);
            DateTime sourceDateTimeEnd = DateTime.Today.SetTime(GetHourIn24Clock(ian.EndHour, ian.EndAM), (int)ian.EndMin, 59);
            source = Repository.Instance.TTDatabase.GetEvents(sourceDateTimeStart.Date, sourceDateTimeStart.Date.AddDays(1),
                sourceDateTimeStart, sourceDateTimeEnd).ToList();
            DateTime fileNameDate = sourceDateTimeEnd; // for saving
            var testName = fileNameDate.ToString("yyyy-MM-dd_HHmm");
            // Only events whose OutcomeID appears in this fixed list are counted.
            byte[] desiredCodes = { 70, 20, 10, 150,
            12, 13, 14, 15, 16, 17, 18, 201, 206, 214, 219 };
            source = source.Where(evt => Array.Exists(desiredCodes, c => c == evt.OutcomeID)).ToList(); // apply filter here, instead of applying within CreateXPS
            // The template is looked up only in ReportTemplates, not the subway list, and an
            // unknown id returns without calling SetNextTargetTime.
            var template = Repository.Instance.ReportTemplates.Where(t => t.SmallID == ian.TargetTemplateId).FirstOrDefault();
            if (template == null)
            {
                App.Logger.Log(LogLevel.Trace, "IAN Evaluation encountered an invalid template ID (" + ian.TargetTemplateId + ") for .");
                return;
            }
            var localViewGrid = BLEManager.CreateGridView(Schema.FULL_TEMP_V);
            CollectionViewSource localSource = new CollectionViewSource();
            localSource.Source = source;
            localViewGrid.ItemsSource = localSource.View;
            // Only the template's column filters apply here; unlike reports, no ViewSettings and
            // no ReportViewBaseFilter are used.
            localViewGrid.ClearFilters();
            localViewGrid.LoadColumnFilters(template.FilterSettings);
            // With MinimumActivity 5 and 3 matching events, a notification is sent reporting 3;
            // with 5 or more, nothing is sent.
            if (localViewGrid.Items.Count < ian.MinimumActivity)
            {
                // Detailed failure logging is asked for only while IanRetryCounter is below
                // IAN_LOG_LIMIT.
                var resultCode = await SendIANotification(ian, localViewGrid.Items.Count, (IanRetryCounter < IAN_LOG_LIMIT));
                if (resultCode == AutoReportReturnCode.Email_Error)
                {
                    CloseAutoMessages(IAN_ERR_MSG_CAPTION);
                    AutoMessageBox.Show("An error occurred sending an Insufficient Activity Notification, and the message was not delivered. Verify your settings in the Email Account and Insufficient Activity Notifications sections of Reports → [gear icon] tab.",
                        IAN_ERR_MSG_CAPTION,
                        AutoMessageBoxButton.OK, AutoMessageBoxImage.Exclamation, AUTO_REPORT_ERR_NAME, or_type:0);
                    // Returning before SetNextTargetTime keeps the same window pending, so it is
                    // evaluated again once IanRetryTime passes.
                    MainWindow.IanRetryTime = DateTime.Now.AddMinutes(IAN_RETRY_INTERVAL);
                    IanRetryCounter++;
                    return;
                }
                else if (resultCode == AutoReportReturnCode.No_Action_Set)
                {
                    // Neither email nor text is selected, so the notification is disabled and then
                    // still advanced below.
                    App.Logger.Log(LogLevel.Trace, "No action set while generating an IANotification for " + ian.ToStr + ". Disabling IAN...");
                    ian.Enabled = false;
                }
                if (resultCode == AutoReportReturnCode.No_Error)
                    App.Logger.Log(LogLevel.Trace, "Generated Insufficient Activity Notification for " + ian.ToStr + ". Events recorded: " + localViewGrid.Items.Count);
            }
            // Reached after a successful send, a disabled notification, or a count at or above the
            // minimum.
            ian.SetNextTargetTime(false);
        }

        /// <summary>
        /// A configured sender account is required even for text-only alerts, because texts are
        /// sent as email to the SMS recipient addresses. Both messages share one SmtpClient, and a
        /// failure of either yields Email_Error.
        /// </summary>
        private static async Task<AutoReportReturnCode> SendIANotification(IANotification ian, int eventCount, bool logIfFails = false)
        {
            // Neither channel is selected, so no SMTP client is built.
            if (ian.SendEmail == false && ian.SendTxtMsg == false)
                return AutoReportReturnCode.No_Action_Set;
            if (string.IsNullOrWhiteSpace(Repository.Instance.GlobalSettings.EmailAccount))
            {
                if (logIfFails)
                    App.Logger.Log(LogLevel.Trace, "Could not send an IANotification for " + ian.ToStr + " because Email Account is not set up.");
                return AutoReportReturnCode.Email_Error;
            }
            AutoReportReturnCode result = AutoReportReturnCode.No_Error;
            // One SmtpClient configured from the global email settings carries both the email and
            // the text message.
            SmtpClient SmtpServer = new SmtpClient(Repository.Instance.GlobalSettings.EmailServer);
            SmtpServer.Port = Repository.Instance.GlobalSettings.EmailPort;
            SmtpServer.EnableSsl = Repository.Instance.GlobalSettings.UseSsl;
            SmtpServer.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
            SmtpServer.UseDefaultCredentials = Repository.Instance.GlobalSettings.UseWindowsCredentials;
            if (SmtpServer.UseDefaultCredentials == false)
                SmtpServer.Credentials = new System.Net.NetworkCredential(Repository.Instance.GlobalSettings.IconBytes1,
                Repository.Instance.GlobalSettings.IconBytes2);
            if (ian.SendEmail == true)
            {
                MailMessage mail = new MailMessage();
                mail.From = new MailAddress(Repository.Instance.GlobalSettings.EmailAccount);
                // Email recipients come from ian.EmailBindStr, and text recipients come from
                // BuildSmsRecipientString.
                List<MailAddress> toAddresses = TempsPage.GetMailToAddresses(ian.EmailBindStr);
                for (int i = 0; i < toAddresses.Count; i++)
                {
                    mail.To.Add(toAddresses[i]);
                }
                StringBuilder bodyStr = new StringBuilder();
                mail.Subject = "Temp-Taker Insufficient Activity Notification";
                bodyStr.AppendLine(ian.TargetTemplateStr);
                bodyStr.AppendLine(ian.TimeWindowStr);
                bodyStr.AppendLine("Temps/Answers: " + eventCount);
                bodyStr.AppendLine("Minimum required: " + ian.MinimumActivity);
                bodyStr.AppendLine();
                bodyStr.AppendLine("Automated notification generated by Prep n Temp®.");
                bodyStr.AppendLine("For product information, visit www.vendor.example.");
                mail.Body = bodyStr.ToString();
                try
                {
                    // ConfigureAwait(false) lets the rest of this method continue off the caller's
                    // synchronization context; EvaluateIAN's own await still captures its context.
                    await SmtpServer.SendMailAsync(mail).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (logIfFails)
                        App.Logger.Log(LogLevel.Trace, "An error occurred attempting to send IANotification email for " + ian.ToStr + "." + ex.ToString());
                    result = AutoReportReturnCode.Email_Error;
                }
            }
            // The text message carries a shorter body than the email but the same counts.
            if (ian.SendTxtMsg == true)
            {
                MailMessage mail = new MailMessage();
                mail.From = new MailAddress(Repository.Instance.GlobalSettings.EmailAccount);
                List<MailAddress> toAddresses = TempsPage.GetMailToAddresses(ian.BuildSmsRecipientString());
                for (int i = 0; i < toAddresses.Count; i++)
                {
                    mail.To.Add(toAddresses[i]);
                }
                StringBuilder bodyStr = new StringBuilder();
                mail.Subject = "Temp-Taker";
                bodyStr.AppendLine("Insufficient Activity");
                bodyStr.AppendLine();
                bodyStr.AppendLine(ian.TargetTemplateStr);
                bodyStr.AppendLine(ian.TimeWindowStr);
                bodyStr.AppendLine("Temps/Answers: " + eventCount);
                bodyStr.AppendLine("Min required: " + ian.MinimumActivity);
                mail.Body = bodyStr.ToString();
                try
                {
                    await SmtpServer.SendMailAsync(mail);
                }
                catch (Exception ex)
                {
                    if (logIfFails)
                        App.Logger.Log(LogLevel.Trace, "An error occurred attempting to send an IANotfication txt msg for " + ian.ToStr + "." + ex.ToString());
                    // Once set, Email_Error is never reset, so a failed email stays reported even
                    // when the text succeeds.
                    result = AutoReportReturnCode.Email_Error;
                }
            }
            return result;
        }

        /// <summary>
        /// Prepares a grid for the report view or the admin view. The settings instance decides
        /// which filter and name the grid receives.
        /// </summary>
        public static void AdjustGridViewSettings(RadGridView grid, CollectionViewSource collectionViewSource, ViewSettings settings)
        {
            // Only the last column is checked. Because the new hidden column is appended at the
            // end, repeated calls on the same grid add it once.
            if (grid.Columns[grid.Columns.Count - 1].UniqueName != "FullGroupNum")
            {
                GridViewDataColumn c = new GridViewDataColumn
                {
                    DataMemberBinding = new Binding("EventNum")
                    {
                        Mode = BindingMode.OneTime,
                        Converter = new EventToFullGroupNumConverter()
                    },
                    UniqueName = "FullGroupNum",
                    Header = "FullGroupNum",
                    DisplayIndex = 0,
                    IsVisible = false,
                    IsFilterable = false,
                    IsReorderable = false
                };
                grid.Columns.Add(c);
            }
            // Reaching here with the shared UserSettings overwrites its EventNumIndex and
            // SeqNumIndex before they are applied, and the change stays in that shared object.
            if (settings == Repository.Instance.UserSettings) // report settings
            {
                settings.EventNumIndex = 20; // force EventNum to be group numbers
                settings.SeqNumIndex = 21; // force SeqNum to be sub numbers
            }
            // Applied after the index overrides so the grid uses the forced values.
            grid.SetPropertiesFromSettings(settings);

            if (settings == Repository.Instance.UserSettings) // report settings
            {
                // The report view hides rows rejected by ReportViewBaseFilter; the admin view
                // clears any filter so all rows show.
                collectionViewSource.View.Filter = ReportViewBaseFilter;
                grid.Name = "ReportGridView";
            }
            else
            {
                collectionViewSource.View.Filter = null;
                grid.Name = "AdminGridView";
            }
        }

        /// <summary>
        /// Prepares the shared grid for one template, and is called once per template in
        /// GenerateAutoReport on the same grid.
        /// </summary>
        public static void AdjustGridViewSettings(RadGridView grid, CollectionViewSource collectionViewSource, ReportTemplate template, bool includeSupervisorData)
        {
            if (grid.Columns[grid.Columns.Count - 1].UniqueName != "FullGroupNum")
            {
                GridViewDataColumn c = new GridViewDataColumn
                {
                    DataMemberBinding = new Binding("EventNum")
                    {
                        Mode = BindingMode.OneTime,
                        Converter = new EventToFullGroupNumConverter()
                    },
                    UniqueName = "FullGroupNum",
                    Header = "FullGroupNum",
                    DisplayIndex = 0,
                    IsVisible = false,
                    IsFilterable = false,
                    IsReorderable = false
                };
                grid.Columns.Add(c);
            }
            // A fresh ViewSettings built from the template is applied, so no shared settings
            // object is changed.
            grid.SetPropertiesFromSettings(new ViewSettings(template));

            // Clearing first stops the previous template's column filters from carrying over on
            // the reused grid.
            grid.ClearFilters();
            grid.LoadColumnFilters(template.FilterSettings);

            // When includeSupervisorData is false, rows must pass ReportViewBaseFilter; otherwise
            // the row filter is removed.
            if (!includeSupervisorData)
                collectionViewSource.View.Filter = new Predicate<object>(ReportViewBaseFilter);
            else
                collectionViewSource.View.Filter = null;
            grid.Name = "TemplateGridView";
        }

        /// <summary>
        /// Returns false for anything that is not a TTEvent, and true for events unless their
        /// OutcomeID is one of the eleven values listed.
        /// </summary>
        public static bool ReportViewBaseFilter(object item)
        {
            TTEvent evt = item as TTEvent;
            if (evt == null) return false;
            return evt.OutcomeID != 60 && evt.OutcomeID != 80 && evt.OutcomeID != 90
                && evt.OutcomeID != 100 && evt.OutcomeID != 160 && evt.OutcomeID != 170
                && evt.OutcomeID != 180 && evt.OutcomeID != 190 && evt.OutcomeID != 75
                && evt.OutcomeID != 106 && evt.OutcomeID != 105;
        }

        /// <summary>
        /// Uses char.IsNumber, which accepts any Unicode numeric character, not only 0 to 9. An
        /// empty string returns true, because All is true on an empty sequence, and null throws
        /// ArgumentNullException.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            return value.All(char.IsNumber);
        }
    }
}
