/*
 * Tests report loading, event verification and the due checks for scheduled reports and
 * notifications, using the shared database that TestDb supplies. Events get ids packed from their
 * date, their hour and a sequence number. They are inserted on dates in 2031 and removed again by
 * Dispose after each test. Load builds report templates per scope, and their TTEvents and date
 * fields are compared with the expected events. The due checks pass explicit times to
 * AutoReportHelper, except where stored reports are read back as at a start and compared with the
 * clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRADEVAN;
using GARLALIX;
using Xunit;

namespace TT.Tests
{
    public class ReportTests : IDisposable
    {
        static TTDatabase Db => TestDb.Db;

        /// <summary>
        /// The range spans every 2031 date these tests insert, so events from one test do not
        /// remain in the shared database for the next.
        /// </summary>
        public void Dispose() => Db.DeleteOldEvents(new DateTime(2031, 1, 1), new DateTime(2032, 1, 1));

        /// <summary>
        /// The id is yyMMdd * 10^13 + hour * 10^11 + n; for Mar 5 2031 at 10:00 with n = 2 that is
        /// 3103051000000000002, so ids stay unique per day, hour and n.
        /// </summary>
        static TTEvent Event(DateTime at, int n, byte outcome = 70) =>
            new TTEvent(long.Parse(at.ToString("yyMMdd")) * 10000000000000 + at.Hour * 100000000000L + n, "TT4001", "Probe B", "Bea", at, "Soup", "Lunch", "Soup prog", "Kettle", "Hot",
                60, 90, 75, outcome, null, null, null, null, null, 0, 0);

        // LoadData ends in RefreshView, whose collection view is WPF's: where WPF is absent that
        // last call fails after the events are loaded.
        static ReportTemplate Load(Scope scope, DateTime start, DateTime end)
        {
            ReportTemplate template = new ReportTemplate { DateRangeStart = start, DateRangeEnd = end };
            // The template is returned even when that last call throws, so the loaded events and
            // the dates the scope set can still be checked.
            try { template.LoadData(scope); } catch (FileNotFoundException) { }
            return template;
        }

        /// <summary>
        /// Sorting lets the assertions ignore the order in which the template lists its events.
        /// </summary>
        static List<long> Ids(ReportTemplate template) => template.TTEvents.Select(e => e.EventNum).OrderBy(n => n).ToList();

        [Fact]
        public void ReportDataOfADayAWeekAMonthAndARange()
        {
            // Indexes 0 to 6 fall on Feb 28, Mar 5 twice, Mar 9, Mar 10, Mar 31 late evening and
            // Apr 1 just after midnight, so each scope below is checked at both edges.
            var events = new List<TTEvent>
            {
                Event(new DateTime(2031, 2, 28, 9, 0, 0), 1), Event(new DateTime(2031, 3, 5, 10, 0, 0), 2), Event(new DateTime(2031, 3, 5, 15, 0, 0), 3),
                Event(new DateTime(2031, 3, 9, 9, 0, 0), 4), Event(new DateTime(2031, 3, 10, 8, 0, 0), 5), Event(new DateTime(2031, 3, 31, 23, 0, 0), 6),
                Event(new DateTime(2031, 4, 1, 0, 30, 0), 7)
            };
            Db.InsertEvents(events);
            List<long> Nums(params int[] idx) => idx.Select(i => events[i].EventNum).ToList();
            // With 1, the week holding Friday Mar 7 runs from Monday Mar 3 to Sunday Mar 9, as the
            // week assertion expects.
            Repository.Instance.AdminSettings.FiscalWeekStart = 1;

            // CurrentDay ignores the given end: only the two Mar 5 events load, and the end is
            // pulled back to Mar 5.
            ReportTemplate day = Load(Scope.CurrentDay, new DateTime(2031, 3, 5), new DateTime(2031, 3, 9));
            Assert.Equal(Nums(1, 2), Ids(day));
            Assert.Equal((day.DateRangeEnd, day.DateRangeDesc), (new DateTime(2031, 3, 5), "Wed, Mar 5, 2031"));
            // The start carries an hour and the end lies before it; the scope still widens both to
            // whole days of the fiscal week.
            ReportTemplate week = Load(Scope.WholeWeek, new DateTime(2031, 3, 7, 15, 0, 0), new DateTime(2031, 3, 7));
            Assert.Equal(Nums(1, 2, 3), Ids(week));
            Assert.Equal((week.DateRangeStart, week.DateRangeEnd), (new DateTime(2031, 3, 3), new DateTime(2031, 3, 9)));
            ReportTemplate month = Load(Scope.WholeMonth, new DateTime(2031, 3, 17), new DateTime(2031, 3, 17));
            // Mar 31 at 23:00 is included while Apr 1 at 00:30 is not, so the month's last day
            // counts in full.
            Assert.Equal(Nums(1, 2, 3, 4, 5), Ids(month));
            Assert.Equal((month.DateRangeStart, month.DateRangeEnd, month.DateRangeDesc), (new DateTime(2031, 3, 1), new DateTime(2031, 3, 31), "March, 2031"));
            ReportTemplate range = Load(Scope.DateRange, new DateTime(2031, 3, 9), new DateTime(2031, 3, 10));
            // The Mar 10 08:00 event is included, so a range end takes in its whole day.
            Assert.Equal(Nums(3, 4), Ids(range));
            Assert.Equal((range.DateRangeStart, range.DateRangeEnd), (new DateTime(2031, 3, 9), new DateTime(2031, 3, 10)));
            Assert.Empty(Ids(Load(Scope.CurrentDay, new DateTime(2031, 3, 6), new DateTime(2031, 3, 6))));
            // Clears the fiscal week setting this test changed on the shared repository.
            Repository.Instance.AdminSettings = null;
        }

        [Fact]
        public void VerifyingEventsStoresWhoVerifiedThemAndClearingRemovesIt()
        {
            DateTime day = new DateTime(2031, 5, 2);
            var events = new List<TTEvent> { Event(day.AddHours(9), 1), Event(day.AddHours(11), 2) };
            Db.InsertEvents(events);
            foreach (TTEvent ev in Db.GetEvents(day, day.AddDays(1)))
            {
                ev.VerifiedBy = "Sam Super";
                Db.SaveEvent(ev);
            }
            Assert.All(Db.GetEvents(day, day.AddDays(1)), e => Assert.Equal("Sam Super", e.VerifiedBy));

            TTEvent first = Db.GetEvents(day, day.AddDays(1)).Single(e => e.EventNum == events[0].EventNum);
            first.VerifiedBy = "";
            Db.SaveEvent(first);
            var read = Db.GetEvents(day, day.AddDays(1)).OrderBy(e => e.EventNum).ToList();
            // Saving an empty VerifiedBy may read back as null or as empty, and both are accepted.
            Assert.True(string.IsNullOrEmpty(read[0].VerifiedBy));
            // Clearing one event leaves the other event's verifier as it was.
            Assert.Equal("Sam Super", read[1].VerifiedBy);
        }

        /// <summary>
        /// Builds an enabled report aimed at template 1, so only the interval and the two dates
        /// decide whether it is due.
        /// </summary>
        static PeriodicReport Report(ReportInterval interval, DateTime last, DateTime next) =>
            new PeriodicReport { Enabled = true, TargetTemplates = new short[] { 1 }, ReportInterval = interval, LastReportDate = last, NextTargetDate = next };

        [Fact]
        public void AutoReportComesDueAtItsIntervalAndNotBefore()
        {
            DateTime six = new DateTime(2031, 6, 10, 6, 0, 0);
            PeriodicReport daily = Report(ReportInterval.Daily, six.AddDays(-1), six);
            // Not due a minute before its next target time, but due exactly at it.
            Assert.Empty(AutoReportHelper.GetDueReports(new[] { daily }, six.AddMinutes(-1)));
            Assert.Equal(new[] { daily }, AutoReportHelper.GetDueReports(new[] { daily }, six));

            daily.LastReportDate = six;
            // A last report date at the target stops the report coming due again, even though
            // NextTargetDate still lies in the past.
            Assert.Empty(AutoReportHelper.GetDueReports(new[] { daily }, six.AddHours(1)));

            PeriodicReport weekly = Report(ReportInterval.Weekly, six.AddDays(-7), six);
            Assert.Empty(AutoReportHelper.GetDueReports(new[] { weekly }, six.AddDays(-3)));
            // Due one second after the target, but not three days before it.
            Assert.Single(AutoReportHelper.GetDueReports(new[] { weekly }, six.AddSeconds(1)));

            PeriodicReport off = Report(ReportInterval.Daily, six.AddDays(-1), six);
            off.Enabled = false;
            PeriodicReport edited = Report(ReportInterval.Daily, six.AddDays(-1), six);
            edited.IntervalSettingsDirty = true;
            // A disabled report and one whose interval settings are being edited are both left
            // out, although each has passed its target.
            Assert.Empty(AutoReportHelper.GetDueReports(new[] { off, edited }, six.AddHours(1)));
        }

        [Fact]
        public void AutoReportMissedWhileClosedIsFoundAtTheNextStart()
        {
            // The daily report last ran three days ago and is saved with no next target date.
            PeriodicReport missed = Report(ReportInterval.Daily, DateTime.Today.AddDays(-3).AddHours(5), DateTime.MinValue);
            PeriodicReport upToDate = Report(ReportInterval.Weekly, DateTime.MinValue, DateTime.MinValue);
            upToDate.ResetReportDates();
            // The reports are saved through DBReadyPeriodicReport and read back from the database,
            // as at a start.
            Db.SavePeriodicReports(new[] { missed, upToDate }.Select(r => new DBReadyPeriodicReport(r)).ToList());

            // A start loads the stored reports, each with its next report time after now.
            List<PeriodicReport> atStart = Db.GetPeriodicReports().ToList();
            // Only the daily report is expected: with every next time after now, being due rests
            // on its last report date lagging behind. atStart[0] assumes the stored order matches
            // the order of saving.
            Assert.Equal(new[] { atStart[0] }, AutoReportHelper.GetDueReports(atStart, DateTime.Now));
        }

        [Fact]
        public void FailedAutoReportComesDueAgainAfterTheRetryTime()
        {
            // The last scheduled run failed: LastReportDate stays on the period before, and the
            // run, like every run, set the next report time after now.
            PeriodicReport failed = Report(ReportInterval.Daily, DateTime.MinValue, DateTime.MinValue);
            failed.ResetReportDates();
            // Moves the last report back one period, as after a failed run.
            failed.LastReportDate = failed.LastReportDate.AddDays(-1);
            failed.SetNextTargetDates();
            // Checked fifteen minutes past now, so the next target time set above has passed.
            Assert.Equal(new[] { failed }, AutoReportHelper.GetDueReports(new[] { failed }, DateTime.Now.AddMinutes(15)));
        }

        [Fact]
        public void InsufficientActivityNotificationComesDueWhenItsWindowEnds()
        {
            DateTime day = new DateTime(2031, 7, 15);
            // The constructor values only produce a valid notification; the checks below depend on
            // NextTargetTime and IsDirty alone.
            var ian = new IANotification(true, new byte[] { 2 }, 8, 0, true, 12, 0, false, 1, 3, true, "a@b.example", false, null, day);

            ian.NextTargetTime = day.AddHours(12).AddMinutes(1);
            Assert.Empty(AutoReportHelper.GetDueNotifications(new[] { ian }, day.AddHours(12)));
            // Due only once its target minute is reached, not at 12:00.
            Assert.Single(AutoReportHelper.GetDueNotifications(new[] { ian }, day.AddHours(12).AddMinutes(1)));
            ian.IsDirty = true;
            // A notification marked dirty is skipped even after its time has passed.
            Assert.Empty(AutoReportHelper.GetDueNotifications(new[] { ian }, day.AddHours(13)));
        }
    }
}
