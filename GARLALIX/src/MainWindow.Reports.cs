/*
 * Runs a one-minute dispatcher timer that generates due auto-reports and evaluates due
 * insufficient-activity notifications, each gated by its own retry time. Reports are held back
 * while any paired unit has not confirmed its connection. The first time that happens,
 * AutoReportSuspended is set and a MissedReportsWnd lists the held reports; while the flag stays
 * set, no report is generated. After a run, only the fields that the run changed are copied onto
 * rows freshly loaded from the database and saved, so unsaved grid edits are not written. A busy
 * flag keeps ticks from overlapping, and no tick runs during an import.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using BRADEVAN;
using NLog;

namespace GARLALIX
{
    public partial class MainWindow
    {
        /// <summary>
        /// MinValue means no wait: the first due report runs on the first tick.
        /// </summary>
        public static DateTime AutoReportRetryTime { get; set; } = DateTime.MinValue;
        public static DateTime IanRetryTime { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Once set, reports are neither generated nor listed again by this timer until something
        /// clears the flag.
        /// </summary>
        public static bool AutoReportSuspended { get; set; }
        public static bool PortalSettingsDirty { get; set; }

        private DispatcherTimer reportTimer;
        /// <summary>
        /// Serves the same purpose as importTimerBusy: an awaiting tick must not be re-entered by
        /// the next one.
        /// </summary>
        private bool reportTimerBusy;

        /// <summary>
        /// Starts the minute timer that runs due auto-reports and insufficient-activity checks.
        /// </summary>
        public void StartReportTimer()
        {
            reportTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            reportTimer.Tick += ReportTimer_Tick;
            reportTimer.Start();
        }

        private async void ReportTimer_Tick(object sender, EventArgs e)
        {
            if (reportTimerBusy || Repository.Instance.ImportInProgress)
                return;
            reportTimerBusy = true;
            try
            {
                DateTime now = DateTime.Now;
                List<PeriodicReport> due = AutoReportHelper.GetDueReports(Repository.Instance.PeriodicReports, now);
                // Both conditions must hold: something must be due, and any retry delay must have
                // passed.
                if (due.Count > 0 && now >= AutoReportRetryTime)
                {
                    // Reports wait while a paired probe has not yet handed over its data.
                    if (Repository.Instance.PairedUnits.Any(u => !u.EstConfirmedConnection))
                    {
                        // Checking the flag here makes the window appear once per suspension
                        // rather than every minute.
                        if (!AutoReportSuspended)
                        {
                            AutoReportSuspended = true;
                            App.Logger.Log(LogLevel.Trace, "Auto-Report suspended until all paired units connect.");
                            new MissedReportsWnd(due) { Owner = this }.Show();
                        }
                    }
                    else if (!AutoReportSuspended)
                    {
                        // Only the report dates moved here are saved, onto the stored rows (matched
                        // by position while no row is added or deleted unsaved): grid edits not yet
                        // saved stay unsaved.
                        ObservableCollection<PeriodicReport> stored = Repository.Instance.TTDatabase.GetPeriodicReports();
                        // Tracks whether any row changed, so the database is written only when
                        // needed.
                        bool moved = false;
                        foreach (PeriodicReport rep in due)
                        {
                            // The date before generation; if generation moved it forward, that
                            // date is copied to the stored row.
                            DateTime last = rep.LastReportDate;
                            if (rep.ReportInterval == ReportInterval.Weekly)
                                await AutoReportHelper.GenerateWeeklyReports(rep.NextTargetDate, rep);
                            else if (rep.ReportInterval == ReportInterval.Monthly)
                                await AutoReportHelper.GenerateMonthlyReports(rep.NextTargetDate, rep);
                            else
                                await AutoReportHelper.GenerateDailyReports(rep.NextTargetDate, rep);
                            // Rows are matched by position, which only holds while both lists have
                            // the same length. Example: with 5 rows in memory and 4 stored (one
                            // row added but unsaved), no date is copied and the advanced date
                            // stays in memory only.
                            if (rep.LastReportDate != last && stored.Count == Repository.Instance.PeriodicReports.Count)
                            {
                                // IndexOf finds the report's position in the in-memory list, and
                                // the stored row at that position receives the new date.
                                stored[Repository.Instance.PeriodicReports.IndexOf(rep)].LastReportDate = rep.LastReportDate;
                                moved = true;
                            }
                        }
                        if (moved)
                            Repository.Instance.TTDatabase.SavePeriodicReports(stored.Select(r => new DBReadyPeriodicReport(r)).ToList());
                    }
                }
                // Notifications follow the same pattern as reports but are not held back by
                // unconnected paired units.
                List<IANotification> ians = AutoReportHelper.GetDueNotifications(Repository.Instance.IANotifications, now);
                if (ians.Count > 0 && now >= IanRetryTime)
                {
                    // As above: only the evaluation time and a switch-off made here are saved.
                    ObservableCollection<IANotification> stored = Repository.Instance.TTDatabase.GetIANotifications();
                    bool evaluated = false;
                    foreach (IANotification ian in ians)
                    {
                        DateTime last = ian.LastIanEvaluation;
                        await AutoReportHelper.EvaluateIAN(ian);
                        // A row is copied when the evaluation time moved or EvaluateIAN switched
                        // the notification off.
                        if ((ian.LastIanEvaluation != last || !ian.Enabled) && stored.Count == Repository.Instance.IANotifications.Count)
                        {
                            IANotification row = stored[Repository.Instance.IANotifications.IndexOf(ian)];
                            row.LastIanEvaluation = ian.LastIanEvaluation;
                            // Enabled is copied as well so that a switch-off made during
                            // evaluation persists.
                            row.Enabled = ian.Enabled;
                            evaluated = true;
                        }
                    }
                    if (evaluated)
                        Repository.Instance.TTDatabase.SaveIANotifications(stored);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the finally block still clears the busy flag.
                App.Logger.Log(LogLevel.Trace, "Auto-report timer: " + ex);
            }
            finally
            {
                reportTimerBusy = false;
            }
        }
    }
}
