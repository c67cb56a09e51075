/*
 * Checks ProgramSetup's save, remove and limit rules against Repository.Instance and the test
 * database. The constructor gives each test Fryer equipment 3, cooling groups 4003 and 4004, and
 * empty program, calendar and dynamic cooling lists. Dispose sets those lists and GlobalSettings
 * to null, and xUnit builds a new instance and disposes it for each test. Tests edit the
 * repository lists as the page would, call a ProgramSetup save, then read TestDb.Db. Where a list
 * is set to null before a check, the check expects the saved rows.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using BRADEVAN;
using GARLALIX;
using Xunit;

namespace TT.Tests
{
    // The probe-program setup paths of the TempTaking page that run without a screen: ProgramSetup's
    // rules and saves, and the Repository/TTDatabase lists the page's save handlers write.
    public class ProgramSetupTests : IDisposable
    {
        static short[] Ids(params short[] ids) => ids;

        static Repository Repo => Repository.Instance;

        public ProgramSetupTests()
        {
            // Equipment 3 and cooling groups 4003 and 4004 are the element IDs the programs below
            // refer to.
            Repo.Equipment = new ObservableCollection<Equipment> { new Equipment(3, "Fryer", 0, Ids(), Ids()) };
            Repo.CoolingGroups = new ObservableCollection<CoolingGroup> { new CoolingGroup(4003, "Stock", 0, 57, 21, 5, 2, 0, 6, 0, Ids()), new CoolingGroup(4004, "Rice", 1, 60, 20, 4, 0, 0, 4, 0, Ids()) };
            Repo.Programs = new ObservableCollection<Program>();
            Repo.CalendarPrograms = new ObservableCollection<CalendarProgram>();
            Repo.DynamicCoolingGroups = new System.Collections.Generic.List<DynamicCoolingGroup>();
            Repo.ProgramBeingEdited = null;
        }

        public void Dispose()
        {
            Repo.Programs = null;
            Repo.CalendarPrograms = null;
            Repo.Equipment = null;
            Repo.CoolingGroups = null;
            Repo.DynamicCoolingGroups = null;
            Repo.ProgramGroups = null;
            Repo.GlobalSettings = null;
        }

        static Program Prog(short id, string name, bool load, MemberType type, short group, params short[] elements)
        {
            // Builds a non-calendar program whose elements are the member IDs it holds, with the
            // fourth and fifth flags false and an empty array for the eighth argument.
            return new Program(id, name, load, false, false, (byte)type, elements, Ids(), group);
        }

        [Fact]
        public void ProgramsSaveStoresProgramsAndDropsDeletedDynamicGroups()
        {
            // Program 3 holds equipment 3 and cooling group 4003; program 304 is a Cooling program
            // whose ID matches dynamic group 304.
            Repo.Programs.Add(Prog(3, "Lunch line", true, MemberType.Multi, 0, 3, 4003));
            Repo.Programs.Add(Prog(304, "Soup cool-down", false, MemberType.Cooling, 0));
            Repo.DynamicCoolingGroups.Add(new DynamicCoolingGroup(304, 0, 57, 21, 5, 2, 0, 6, 0, Ids()));
            // Dynamic group 309 belongs to no program and must survive, because only the IDs
            // passed to RemoveDynamicGroups are dropped.
            Repo.DynamicCoolingGroups.Add(new DynamicCoolingGroup(309, 0, 60, 20, 4, 1, 0, 5, 0, Ids()));
            // This first round saves both programs and both dynamic groups.
            ProgramSetup.SaveDynamicGroups(new[] { MemberType.Cooling });
            ProgramSetup.SavePrograms();

            // Removing program 304 and renaming program 3 stand in for the page's edits.
            // ConfigDirty is cleared so the assertion can tell whether the removal sets it.
            Repo.Programs.RemoveAt(1);
            Repo.Programs[0].Name = "Lunch";
            Repo.Configuration.ConfigDirty = false;
            // Returns the member types it changed, here only Cooling, and that list decides which
            // dynamic groups are saved.
            var changed = ProgramSetup.RemoveDynamicGroups(new short[] { 304 });
            ProgramSetup.SaveDynamicGroups(changed);
            ProgramSetup.SavePrograms();

            Assert.Equal(new[] { MemberType.Cooling }, changed.ToArray());
            Assert.True(Repo.Configuration.ConfigDirty);
            // Single shows the removed program is gone from the database as well as from the
            // repository.
            Program saved = Assert.Single(TestDb.Db.GetPrograms());
            Assert.Equal("Lunch", saved.Name);
            Assert.Equal(Ids(3, 4003), saved.ProgramElements);
            Assert.Equal(new short[] { 309 }, TestDb.Db.GetDynamicCoolingGroups().Select(g => g.ProgramID).ToArray());
        }

        [Fact]
        public void ChecklistItemsSaveDropsDeletedQuestionsFromChecklists()
        {
            // The database starts with questions 3 and 4 and checklist 2003 holding both, and each
            // cached repository list is nulled after its write.
            TestDb.Db.SaveChecklistItems(new[] { new ChecklistItem { SmallID = 3, Name = "Sink" }, new ChecklistItem { SmallID = 4, Name = "Cooler" } }.Select(i => new DBReadyChecklistItem(i)).ToList());
            Repo.ChecklistItems = null;
            TestDb.Db.SaveChecklists(new[] { new Checklist(2003, "Opening", Ids(3, 4)) }.Select(c => new DBReadyChecklist(c)).ToList());
            Repo.Checklists = null;
            // Dynamic checklist 7 holds only question 4.
            Repo.DynamicChecklists = new System.Collections.Generic.List<DynamicChecklist> { new DynamicChecklist(7, Ids(4)) };
            // Question 5 has a whitespace-only name and is expected not to be saved.
            var kept = new[] { new ChecklistItem { SmallID = 3, Name = "Sink", Question = "Is the sink clean?" }, new ChecklistItem { SmallID = 5, Name = " ", Question = "blank row" } };

            // The second argument lists deleted question IDs. Removing 4 leaves the checklist with
            // only 3 and the dynamic checklist empty.
            ProgramSetup.SaveChecklistItems(kept, Ids(4));
            Repo.ChecklistItems = null;

            Assert.Equal(new[] { "Sink" }, TestDb.Db.GetChecklistItems().Select(i => i.Name).ToArray());
            Assert.Equal(Ids(3), Assert.Single(TestDb.Db.GetChecklists()).Items);
            Assert.Empty(Assert.Single(TestDb.Db.GetDynamicChecklists()).Items);
            Repo.Checklists = null;
            Repo.DynamicChecklists = null;
            Repo.ChecklistItems = null;
        }

        [Fact]
        public void GroupPickedForAProgramIsSavedAndItsUnitsGetTheProgram()
        {
            // Groups on and calendar off, with unit 1001 in group 2's list.
            Repo.GlobalSettings.EnableProgramGroups = true;
            Repo.GlobalSettings.EnableCalendarPrograms = false;
            Repo.ProgramGroups = new ObservableCollection<ProgramGroup> { new ProgramGroup(2, "Grill", false, "1001") };
            Repo.Programs.Add(Prog(3, "Burgers", true, MemberType.Multi, 0, 3));
            var mgr = (BLEManager)Activator.CreateInstance(typeof(BLEManager), true);
            typeof(BLEManager).GetField("currentUnit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mgr, new HandheldUnit { SerialNum = 1001 });
            // While the program is still in group 0, unit 1001 gets nothing.
            Assert.Empty(mgr.LoadedPrograms);

            // What the Group column's pick sets, then the page's save and reload.
            Repo.Programs[0].GroupID = 2;
            // After the save, both Repo.Programs and the manager's cache are cleared, and the next
            // read is expected to reflect the saved group.
            ProgramSetup.SavePrograms();
            Repo.Programs = null;
            mgr.LoadedPrograms = null;

            Assert.Equal(new[] { "Burgers" }, mgr.LoadedPrograms.Select(p => p.Name).ToArray());
        }

        [Fact]
        public void AnswersEnteredForAQuestionAreSavedAsThePoolTheUnitIsSent()
        {
            var choice = new ChecklistItem { SmallID = 3, Name = "Sink", Question = "Is the sink clean?", AnswerType = QuestionType.MultipleSelect };
            var noAnswers = new ChecklistItem { SmallID = 4, Name = "Floor", Question = "Is the floor dry?", AnswerType = QuestionType.MultipleSelect };
            // The Answers cell's boxes: a blank box between answers is dropped, and clearing one
            // takes it out.
            choice[0] = "Yes";
            // Boxes are written out of order: 0, then 3, then 2, and finally box 1 is blanked.
            choice[3] = "Not checked";
            choice[2] = "No";
            choice[1] = "";

            ProgramSetup.SaveChecklistItems(new[] { choice, noAnswers }, Ids());
            var saved = TestDb.Db.GetChecklistItems().ToDictionary(i => i.SmallID);
            Repo.ChecklistItems = null;

            // LoadQuestions sends a multiple-choice question with 1 to 10 answers and refuses one
            // with none.
            Assert.Equal(new[] { "Yes", "No" }, saved[3].AnswerPool);
            // The saved indexer reads the compacted pool, so position 1 holds "No".
            Assert.Equal("No", saved[3][1]);
            Assert.Empty(saved[4].AnswerPool);
        }

        [Fact]
        public void LoadAndRowLimitsRefuseOneTooMany()
        {
            Repo.GlobalSettings.EnableProgramGroups = true;
            Repo.ProgramGroups = new ObservableCollection<ProgramGroup> { new ProgramGroup(1, "Breakfast"), new ProgramGroup(2, "Dinner") };
            // Fills group 1 with LoadLimit loaded programs.
            for (short i = 0; i < ProgramSetup.LoadLimit; i++)
                Repo.Programs.Add(Prog((short)(10 + i), "P" + i, true, MemberType.Multi, 1, 3));
            Program sameGroup = Prog(40, "One more", true, MemberType.Multi, 1, 3);
            Program otherGroup = Prog(41, "Other group", true, MemberType.Multi, 2, 3);
            Repo.Programs.Add(sameGroup);
            Repo.Programs.Add(otherGroup);

            // One more program in group 1 is refused, while group 2 still has room as long as
            // groups are on. With groups off, the same program is refused too.
            Assert.False(ProgramSetup.CanLoad(sameGroup));
            Assert.True(ProgramSetup.CanLoad(otherGroup));
            Repo.GlobalSettings.EnableProgramGroups = false;
            Assert.False(ProgramSetup.CanLoad(otherGroup));

            DateTime day = new DateTime(2027, 3, 1);
            // Fills one calendar day up to LoadLimit; the next day is counted on its own.
            for (short i = 0; i < ProgramSetup.LoadLimit; i++)
                Repo.CalendarPrograms.Add(new CalendarProgram((short)(6000 + i), "C" + i, false, false, false, 0, Ids(), Ids(), day));
            Assert.False(ProgramSetup.CanAddToDay(new CalendarProgram(6100, "Extra", false, false, false, 0, Ids(), Ids(), day)));
            Assert.True(ProgramSetup.CanAddToDay(new CalendarProgram(6101, "Next day", false, false, false, 0, Ids(), Ids(), day.AddDays(1))));

            // A table's limit is reached once the count equals RowLimits for it, and "Items" at
            // 2000 counts as reached.
            Assert.False(ProgramSetup.IsRowLimitReached("Programs", ProgramSetup.RowLimits["Programs"] - 1));
            Assert.True(ProgramSetup.IsRowLimitReached("Programs", ProgramSetup.RowLimits["Programs"]));
            Assert.True(ProgramSetup.IsRowLimitReached("Items", 2000));
        }

        [Fact]
        public void RemovingCoolingGroupClearsItFromProgramsThatUsedIt()
        {
            // Programs 3 and 4 and the calendar program use cooling group 4003; program 5 does
            // not.
            Repo.Programs.Add(Prog(3, "Lunch", true, MemberType.Multi, 0, 3, 4003, 4004));
            Repo.Programs.Add(Prog(4, "Stock only", true, MemberType.Multi, 0, 4003));
            Repo.Programs.Add(Prog(5, "Fryer", true, MemberType.Multi, 0, 3));
            Repo.CalendarPrograms.Add(new CalendarProgram(5003, "Holiday", true, false, false, 0, Ids(4003, 3), Ids(), new DateTime(2027, 1, 1)));

            // Removes 4003 from every Multi program, regular and calendar, and the results are
            // read from the database. Program 4, left with no elements, is expected to stop
            // loading, while program 5 keeps Load true.
            ProgramSetup.RemoveElementsFromPrograms(Ids(4003), MemberType.Multi);

            var saved = TestDb.Db.GetPrograms().ToDictionary(p => p.SmallID);
            Assert.Equal(Ids(3, 4004), saved[3].ProgramElements);
            Assert.Empty(saved[4].ProgramElements);
            Assert.False(saved[4].Load);
            Assert.True(saved[5].Load);
            Assert.Equal(Ids(3), Assert.Single(TestDb.Db.GetCalendarPrograms()).ProgramElements);
        }

        [Fact]
        public void CalendarDayCopiedToAnotherDate()
        {
            DateTime from = new DateTime(2027, 2, 1), to = new DateTime(2027, 2, 8);
            Repo.CalendarPrograms.Add(new CalendarProgram(5003, "Breakfast", true, true, false, 0, Ids(3), Ids(), from));
            Repo.CalendarPrograms.Add(new CalendarProgram(5004, "Stock", false, false, true, 0, Ids(4003), Ids(), from));

            // Copies each program of the first date to the second with its ID plus 100 and Load
            // false; RefreshLoadStatus is expected to set Load back to true.
            var pasted = Repo.CalendarPrograms.Where(p => p.Date == from).ToList().Select(p => new CalendarProgram((short)(p.SmallID + 100), p.Name, false, p.CheckOffItems, p.AutoReset,
                (byte)p.ProgramMemberType, p.ProgramElements, p.ReminderAlarms, to)).ToList();
            pasted.ForEach(p => Repo.CalendarPrograms.Add(p));
            ProgramSetup.RefreshLoadStatus(pasted);
            ProgramSetup.SaveCalendarPrograms();

            var copies = TestDb.Db.GetCalendarPrograms().Where(p => p.Date == to).OrderBy(p => p.SmallID).ToList();
            Assert.Equal(new[] { "Breakfast", "Stock" }, copies.Select(p => p.Name).ToArray());
            Assert.All(copies, p => Assert.True(p.Load));
            Assert.Equal(Ids(4003), copies[1].ProgramElements);
            // The source day still holds its two programs.
            Assert.Equal(2, TestDb.Db.GetCalendarPrograms().Count(p => p.Date == from));
        }

        [Fact]
        public void SendingSetUpMarksEveryPairedUnitAndClearsTheConfigurationsDirtyFlags()
        {
            // Two paired units and one unpaired, serials 7101 to 7103.
            TestDb.Db.SaveUnit(new HandheldUnit { SerialNum = 7101, PcbRev = 'B', IsPaired = true });
            TestDb.Db.SaveUnit(new HandheldUnit { SerialNum = 7102, PcbRev = 'B', IsPaired = true });
            TestDb.Db.SaveUnit(new HandheldUnit { SerialNum = 7103, PcbRev = 'B' });
            Repo.HandheldUnits = null;
            Configuration config = Repo.Configuration;
            // All three configuration flags are set, so the send must clear them.
            config.ConfigDirty = config.GenSetsDirty = config.UsersDirty = true;
            try
            {
                // Each paired unit is expected to get all four dirty flags and the unpaired one
                // none. The configuration's flags and DownloadReady must end false, in memory and
                // in storage.
                Repo.SendSetUpToPairedUnits();

                var units = TestDb.Db.GetUnits().ToDictionary(u => u.SerialNum);
                Assert.All(Repo.PairedUnits, u => Assert.True(units[u.SerialNum].ConfigDirty && units[u.SerialNum].GenSetsDirty && units[u.SerialNum].UsersDirty && units[u.SerialNum].StringsDirty));
                Assert.Contains(Repo.PairedUnits, u => u.SerialNum == 7102);
                Assert.False(units[7103].ConfigDirty || units[7103].GenSetsDirty || units[7103].UsersDirty || units[7103].StringsDirty);
                Assert.False(config.DownloadReady);
                Configuration saved = TestDb.Db.GetConfiguration();
                Assert.False(saved.ConfigDirty || saved.GenSetsDirty || saved.UsersDirty);
            }
            finally
            {
                // Unpairs the three units again and drops the repository's cached unit list.
                foreach (HandheldUnit unit in TestDb.Db.GetUnits().Where(u => u.SerialNum > 7100 && u.SerialNum < 7104))
                {
                    unit.IsPaired = false;
                    TestDb.Db.SaveUnit(unit);
                }
                Repo.HandheldUnits = null;
            }
        }
    }
}
