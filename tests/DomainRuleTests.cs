using System;
using System.Collections.ObjectModel;
using System.IO;
using BRADEVAN;
using Xunit;

namespace TT.Tests
{
    public class DomainRuleTests
    {
        static Program Prog(short id) => new Program(id, "P" + id, false, false, false, 0, new short[0], new short[0], 0);

        [Fact]
        public void ProgramIdMonitorHandsOutTheFreeIdsInOrder()
        {
            Repository.Instance.Programs = new ObservableCollection<Program> { Prog(6), Prog(3), Prog(4) };
            ProgIDMonitor monitor = new ProgIDMonitor();
            Assert.Equal(5, monitor.GetNextID());
            Assert.Equal(7, monitor.GetNextID());
            Assert.Equal(8, monitor.GetNextID());
            Repository.Instance.Programs = null;
        }

        [Fact]
        public void CalendarIdMonitorAdvancesPastAnIdAndSkipsTheOnesInUse()
        {
            Repository.Instance.CalendarPrograms = new ObservableCollection<CalendarProgram>
            {
                new CalendarProgram(5000, "A", false, false, false, 0, new short[0], new short[0], DateTime.Today),
                new CalendarProgram(5011, "B", false, false, false, 0, new short[0], new short[0], DateTime.Today),
            };
            CalProgIDMonitor monitor = new CalProgIDMonitor();
            monitor.AdvancePastID(5010);
            Assert.Equal(5012, monitor.GetNextID());
            Repository.Instance.CalendarPrograms = null;
        }

        // LoadData ends in RefreshView, whose collection view is WPF's: where WPF is absent
        // that last call fails after the range is set.
        static ReportTemplate Load(Scope scope, DateTime start, DateTime end)
        {
            ReportTemplate template = new ReportTemplate { DateRangeStart = start, DateRangeEnd = end };
            try { template.LoadData(scope); } catch (FileNotFoundException) { }
            return template;
        }

        [Fact]
        public void ReportTemplateDateRangeFollowsItsScope()
        {
            DateTime wed = new DateTime(2026, 2, 18, 15, 30, 0);
            Repository.Instance.AdminSettings.FiscalWeekStart = 1;

            ReportTemplate day = Load(Scope.Day, wed.Date, wed.AddDays(5));
            Assert.Equal(wed.Date, day.DateRangeEnd);
            Assert.Equal("Wed, Feb 18, 2026", day.DateRangeDesc);

            ReportTemplate week = Load(Scope.Week, wed, wed);
            Assert.Equal(new DateTime(2026, 2, 16), week.DateRangeStart);
            Assert.Equal(new DateTime(2026, 2, 22), week.DateRangeEnd);

            ReportTemplate month = Load(Scope.Month, wed, wed);
            Assert.Equal(new DateTime(2026, 2, 1), month.DateRangeStart.Date);
            Assert.Equal(new DateTime(2026, 2, 28), month.DateRangeEnd.Date);
            Assert.Equal("February, 2026", month.DateRangeDesc);

            ReportTemplate custom = Load(Scope.Custom, wed.Date, wed.AddDays(3).Date);
            Assert.Equal(wed.Date, custom.DateRangeStart);
            Assert.Equal(wed.AddDays(3).Date, custom.DateRangeEnd);
            Repository.Instance.AdminSettings = null;
        }
    }
}
