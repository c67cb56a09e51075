/*
 * These tests check how the program and calendar-program ID monitors allocate IDs. Each test fills
 * a collection on the shared Repository.Instance, asks a new monitor for IDs, and then sets the
 * collection back to null. Because the repository is global, later tests would otherwise see these
 * programs.
 */
using System;
using System.Collections.ObjectModel;
using BRADEVAN;
using Xunit;

namespace TT.Tests
{
    public class DomainRuleTests
    {
        /// <summary>
        /// Builds a minimal Program. Only the ID and the name derived from it vary, and every other
        /// argument is false, zero or an empty array.
        /// </summary>
        static Program Prog(short id) => new Program(id, "P" + id, false, false, false, 0, new short[0], new short[0], 0);

        [Fact]
        public void ProgramIdMonitorHandsOutTheFreeIdsInOrder()
        {
            // With 3, 4 and 6 in use, the expected sequence 5, 7, 8 skips 6 and keeps counting
            // upward after it.
            Repository.Instance.Programs = new ObservableCollection<Program> { Prog(6), Prog(3), Prog(4) };
            // The monitor is created only after the collection is assigned, so whatever it reads
            // from the repository includes these three programs.
            ProgIDMonitor monitor = new ProgIDMonitor();
            Assert.Equal(5, monitor.GetNextID());
            Assert.Equal(7, monitor.GetNextID());
            Assert.Equal(8, monitor.GetNextID());
            Repository.Instance.Programs = null;
        }

        [Fact]
        public void ProgramIdMonitorSkipsAnIdInUseBelowThree()
        {
            // The gap at 2 is not handed out, so the first expected ID is 5.
            Repository.Instance.Programs = new ObservableCollection<Program> { Prog(1), Prog(3), Prog(4) };
            Assert.Equal(5, new ProgIDMonitor().GetNextID());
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
            // Advancing past 5010 would make 5011 next, but 5011 is in use, so the expected result
            // is 5012.
            monitor.AdvancePastID(5010);
            Assert.Equal(5012, monitor.GetNextID());
            Repository.Instance.CalendarPrograms = null;
        }
    }
}
