/*
 * Exercises TTDatabase against one SQL Server Compact database reached through TestDb.Db, which
 * every test here shares, so tables keep what earlier tests wrote. Most tests build lists of
 * domain objects, save them, read them back and compare the two by turning each object into a text
 * row of property values with Row and Show, using either all public properties or a named subset.
 * RoundTrip repeats that with the list and then its reverse, so each save also lands on rows left
 * by the one before. Other tests cover single-row settings, devices, temperature and security
 * events, purging, serialized blobs and compaction. SaveReferencedRows writes the rows that later
 * lists point at and clears repository caches after saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BRADEVAN;
using Xunit;

namespace TT.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// One database for every test, so reads are filtered by serial, ticks, label type or
        /// version wherever other tests may have left rows in the same table.
        /// </summary>
        static TTDatabase Db => TestDb.Db;

        /// <summary>
        /// Gives one stable text form per value, so two rows compare equal only when every shown
        /// value prints the same.
        /// </summary>
        static string Show(object v)
        {
            switch (v)
            {
                case null: return "null";
                // The string case must stay ahead of the IEnumerable case, because a string is
                // itself enumerable and would otherwise print as a bracketed list of characters.
                case string s: return s;
                // Invariant culture keeps the decimal point independent of the machine's locale,
                // and "0.###" rounds to three places and drops trailing zeros, so 65.5f prints as
                // "65.5" and 74f as "74".
                case float f: return f.ToString("0.###", CultureInfo.InvariantCulture);
                case double d: return d.ToString("0.###", CultureInfo.InvariantCulture);
                // Seven fractional digits print the full tick precision, so a stored time that
                // lost even part of a second shows up as a different row.
                case DateTime t: return t.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                // Arrays and lists, including byte blobs and id arrays, print recursively as
                // "[a,b]", so new short[] { 3, 4 } becomes "[3,4]" and an empty array "[]".
                case IEnumerable e: return "[" + string.Join(",", e.Cast<object>().Select(Show)) + "]";
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        // All public properties, or the space-separated names given.
        static string Row(object o, string names = null)
        {
            // Indexers are excluded because GetValue cannot read them without arguments; a name
            // that matches no property throws ArgumentException carrying that name instead of
            // silently skipping it.
            var props = names == null ? o.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                : names.Split(' ').Select(n => o.GetType().GetProperty(n) ?? throw new ArgumentException(n));
            // Properties print as "Name=value" joined by "|", in the order GetProperties gives or
            // in the order the names were listed.
            return string.Join("|", props.Select(p => p.Name + "=" + Show(p.GetValue(o))));
        }

        static void Same<T>(IEnumerable<T> expected, IEnumerable<T> actual, string names = null)
        {
            // Both sides are rendered with the same names, so a mismatch shows as two differing
            // strings in the assertion message.
            List<string> want = expected.Select(x => Row(x, names)).ToList(), got = actual.Select(x => Row(x, names)).ToList();
            // The count is checked first, so a leftover or missing row fails here before the
            // element-by-element check; order matters, because rows are compared by position.
            Assert.Equal(want.Count, got.Count);
            for (int i = 0; i < want.Count; i++)
                Assert.Equal(want[i], got[i]);
        }

        // Saves the list onto whatever the table holds, then its reverse over it, reading each back.
        static void RoundTrip<T, TRow>(List<T> list, Action<List<T>> save, Func<IEnumerable<TRow>> load, Func<TRow, T> project, string names = null)
        {
            // The reversed copy is saved last, so after RoundTrip the table holds the list in
            // reverse order, which the index checks in later tests rely on, such as item [1] being
            // the list's original first entry.
            foreach (List<T> version in new[] { list, Enumerable.Reverse(list).ToList() })
            {
                save(version);
                // project turns each loaded object back into the type that was saved, so both
                // sides are rendered by the same Row call and compared property by property.
                Same(version, load().Select(project), names);
            }
        }

        /// <summary>
        /// Shorthand for short[] literals in constructor arguments; Ids() gives an empty array.
        /// </summary>
        static short[] Ids(params short[] ids) => ids;

        [Fact]
        public void MissingDatabaseIsCreatedAndUpgraded()
        {
            // Reading TestDb.Db is what the test relies on to create the database file in
            // TestDb.Folder and bring it up to date before the checks run.
            TTDatabase db = TestDb.Db;
            Assert.True(File.Exists(Path.Combine(TestDb.Folder, "TT.sdf")));
            Assert.True(Repository.Instance.VersionVerified);
            Configuration config = db.GetConfiguration();
            // The stored version must read "7.0.62" and its major and build parts must match the
            // constants TTDatabase declares.
            Assert.Equal("7.0.62", config.GetCurrentVersionNum2());
            Assert.Equal(TTDatabase.CURRENT_VERSION_MAJOR, config.VersionMajor);
            Assert.Equal(TTDatabase.CURRENT_VERSION_BUILD, config.VersionBuild2);
        }

        [Fact]
        public void DatabaseInMissingFolderRaisesInvalidPath()
        {
            // Reads the repository's configuration before the shared field is captured, so
            // whatever setup that read performs is already part of the value restored in the
            // finally block.
            _ = Repository.Instance.Configuration;
            // globalConn is a private static field of TTDatabase, read and later written back by
            // reflection so that the failing constructor below cannot leave a different value
            // behind for the other tests.
            FieldInfo shared = typeof(TTDatabase).GetField("globalConn", BindingFlags.NonPublic | BindingFlags.Static);
            object conn = shared.GetValue(null);
            try
            {
                // The directory "no-such-dir" does not exist under TestDb.Folder, and the
                // constructor is expected to throw a SqlCeException whose message begins with the
                // invalid-path text.
                var ex = Assert.Throws<SqlCeException>(() => new TTDatabase("Data Source=" + Path.Combine(TestDb.Folder, "no-such-dir", "TT.sdf")));
                Assert.StartsWith("The path is not valid. Check the directory for the database.", ex.Message);
            }
            finally
            {
                // Runs even when the assertions fail, so the shared field always gets back the
                // value captured before the constructor call.
                shared.SetValue(null, conn);
            }
        }

        [Fact]
        public void MenuRoundTrips()
        {
            // Category 4 has no image and an empty id array, so nulls and empty arrays also have
            // to survive the save and the read.
            var cats = new List<DBReadyCategory>
            {
                new DBReadyCategory(new Category(3, "Soups", "soup.png", Ids(3, 4), false)),
                new DBReadyCategory(new Category(4, "Sides", null, Ids(), true))
            };
            // Zone 4 has negative limits such as -1 and -2, which must come back unchanged.
            var zones = new List<DBReadyZone>
            {
                new DBReadyZone(new Zone(3, "Hot", true, 60, 90, Ids(1), Ids(2), 57, 95, Ids(3), Ids(), 50, 100, Ids(), Ids(1, 2), false)),
                new DBReadyZone(new Zone(4, "Cold", false, 0, 5, Ids(), Ids(2), -1, 6, Ids(), Ids(), -2, 7, Ids(), Ids(), true))
            };
            var items = new List<DBReadyFoodItem>
            {
                new DBReadyFoodItem(new FoodItem { SmallID = 3, Name = "Tomato soup", CategoryID = 3, AssignedZones = Ids(3), Price = "4.50", LifeDays = 2, Ingredients = "tomato, salt", EndOfDay = true }),
                new DBReadyFoodItem(new FoodItem { SmallID = 4, Name = "Fries", CategoryID = 4, AssignedZones = Ids(3, 4), SKU = "F-1", Calories = "320", IsLandscape = true })
            };
            // With names left null, Row compares every public property of the DBReady wrappers, so
            // each of them must round-trip.
            RoundTrip(cats, l => Db.SaveCategories(l), () => Db.GetCategories(), c => new DBReadyCategory(c));
            RoundTrip(zones, l => Db.SaveZones(l), () => Db.GetZones(), z => new DBReadyZone(z));
            RoundTrip(items, l => Db.SaveItems(l), () => Db.GetItems(), i => new DBReadyFoodItem(i));
        }

        [Fact]
        public void ItemWithAShelfLifePartLeftEmptyIsStoredAsZero()
        {
            // A database-free check: the wrapper turns a null LifeMos into 0 and keeps LifeDays as
            // given.
            var item = new DBReadyFoodItem(new FoodItem { Name = "No months", AssignedZones = Ids(), LifeMos = null, LifeDays = 3 });
            Assert.Equal(((byte)0, (byte)3), (item.LifeMos, item.LifeDays));
        }

        [Fact]
        public void ListSavedOverLongerAndShorterKeepsOnlyNewRows()
        {
            // Category i of each list gets SmallID 10 + i and the one-element id array { i }, so
            // "G" reuses id 10, which "C" held in the list before.
            List<DBReadyCategory> Cats(params string[] names) => names.Select((n, i) => new DBReadyCategory(new Category((short)(10 + i), n, null, Ids((short)i), false))).ToList();
            // List lengths of 2, 4, 1 and 3 make each save land on a longer or shorter table;
            // after the four-row save, for example, saving "G" alone must leave exactly one row,
            // so stale rows have to be removed and not just overwritten.
            foreach (var list in new[] { Cats("A", "B"), Cats("C", "D", "E", "F"), Cats("G"), Cats("H", "I", "J") })
            {
                Db.SaveCategories(list);
                Same(list, Db.GetCategories().Select(c => new DBReadyCategory(c)));
            }
        }

        [Fact]
        public void CoolingOptionsSavedOverLongerAndShorterKeepOnlyNewRows()
        {
            // Options get SmallIDs 1 to n; only SmallID and Name are compared.
            List<CoolingOption> Opts(params string[] names) => names.Select((n, i) => new CoolingOption((short)(i + 1), n, false, "", "")).ToList();
            foreach (var list in new[] { Opts("A", "B"), Opts("C", "D", "E"), Opts("F") })
            {
                Db.SaveCoolingOptions(list);
                Same(list, Db.GetCoolingOptions(), "SmallID Name");
            }
            // Saving an empty list at the end keeps these test options from being left behind for
            // other tests that share the database.
            Db.SaveCoolingOptions(Opts());
        }

        [Fact]
        public void NewCorrectiveOptionSkipsIdsInUseBelowTheStart()
        {
            List<DBReadyCorrectiveOption> Opts(params short[] ids) => ids.Select(id => new DBReadyCorrectiveOption(new CorrectiveOption(id, "O" + id, true, false, false, 0, 0, false, "", ""))).ToList();
            Db.SaveCorrectiveOptions(Opts(1, 3));
            // The option with SmallID 0 is new; with ids 1 and 3 in use it is expected to come
            // back as 4, not the free 2.
            Db.SaveCorrectiveOptions(Opts(1, 3, 0));
            Assert.Equal(new short[] { 1, 3, 4 }, Db.GetCorrectiveOptions().Select(c => c.SmallID));
            // Saves an empty list so these options are not left behind for other tests.
            Db.SaveCorrectiveOptions(Opts());
        }

        // Rows the other lists point at; the repository's caches are dropped after saving, as the program does.
        static void SaveReferencedRows()
        {
            // Items 3 and 4, tilt set 1003, checklist items 3 and 4 and cooking items 3 and 4 are
            // the ids that the equipment, checklists, cooking groups and programs in the next
            // tests refer to.
            Db.SaveItems(new List<DBReadyFoodItem> { new DBReadyFoodItem(new FoodItem { SmallID = 3, Name = "Soup", AssignedZones = Ids() }), new DBReadyFoodItem(new FoodItem { SmallID = 4, Name = "Fries", AssignedZones = Ids() }) });
            // The item cache is dropped before the equipment is saved, so any item lookup through
            // the repository during the later saves sees the items just written.
            Repository.Instance.Items = null;
            Db.SaveEquipment(new List<DBReadyEquipment> { new DBReadyEquipment(new Equipment(3, "Fryer", 3, Ids(4), Ids())), new DBReadyEquipment(new Equipment(4, "Grill", 3, Ids(3), Ids())) });
            Db.SaveTiltSets(new List<DBReadyTiltSet> { new DBReadyTiltSet(new TiltSet(1003, "Lunch", 57, 80, 4, 0, true, 30, Ids(3))) });
            Db.SaveChecklistItems(new List<DBReadyChecklistItem> { new DBReadyChecklistItem { SmallID = 3, Name = "Sink" }, new DBReadyChecklistItem { SmallID = 4, Name = "Floor" } });
            Db.SaveCookingItems(new List<DBReadyCookingItem> { new DBReadyCookingItem(new CookingItem(3, 3, 74, 80)), new DBReadyCookingItem(new CookingItem(4, 4, 63, 70)) });
            Repository.Instance.Equipment = null;
            Repository.Instance.TiltSets = null;
            Repository.Instance.ChecklistItems = null;
            Repository.Instance.CookingItems = null;
        }

        [Fact]
        public void ProgramElementsRoundTrip()
        {
            SaveReferencedRows();
            // Saving SaveReferencedRows first gives these equipment rows existing items 3 and 4 to
            // point at.
            var equipment = new List<DBReadyEquipment> { new DBReadyEquipment(new Equipment(3, "Fryer", 3, Ids(3, 4), Ids(600))), new DBReadyEquipment(new Equipment(4, "Walk-in", 4, Ids(), Ids())) };
            RoundTrip(equipment, l => Db.SaveEquipment(l), () => Db.GetEquipment(), e => new DBReadyEquipment(e));
            var tilts = new List<DBReadyTiltSet> { new DBReadyTiltSet(new TiltSet(1003, "Lunch", 57, 80, 4, 0, true, 30, Ids(3))), new DBReadyTiltSet(new TiltSet(1004, "Dinner", 60, 85, 2, 30, false, 0, Ids(3, 4))) };
            RoundTrip(tilts, l => Db.SaveTiltSets(l), () => Db.GetTiltSets(), t => new DBReadyTiltSet(t));
            var checkItems = new List<DBReadyChecklistItem>
            {
                new DBReadyChecklistItem(new ChecklistItem(3, "Sink", "Is the sink clean?", true, Ids(), "Yes|No", 0, false, QuestionType.MultipleSelect, null, 0, 0, 0, 0, "wipe", true, true, Ids(), false, true)),
                new DBReadyChecklistItem(new ChecklistItem(4, "Cooler", "Cooler temp?", false, Ids(), null, 1, true, QuestionType.SmallNumeric, "deg", 1, 9, 1, 5, null, false, true, Ids(3), true, true))
            };
            RoundTrip(checkItems, l => Db.SaveChecklistItems(l), () => Db.GetChecklistItems(), c => new DBReadyChecklistItem(c));
            var checklists = new List<DBReadyChecklist> { new DBReadyChecklist(new Checklist(2003, "Opening", Ids(3, 4))), new DBReadyChecklist(new Checklist(2004, "Closing", Ids(4))) };
            RoundTrip(checklists, l => Db.SaveChecklists(l), () => Db.GetChecklists(), c => new DBReadyChecklist(c));
            var corrective = new List<DBReadyCorrectiveOption> { new DBReadyCorrectiveOption(new CorrectiveOption(3, "REHEAT", true, false, true, 1, 30, false, "Heat it", "Cool it")),
                new DBReadyCorrectiveOption(new CorrectiveOption(4, "DISCARD", false, true, false, 0, 0, true, "Bin it", null)) };
            RoundTrip(corrective, l => Db.SaveCorrectiveOptions(l), () => Db.GetCorrectiveOptions(), c => new DBReadyCorrectiveOption(c));
            var defaults = new List<DBReadyCorrectiveOption>
            {
                new DBReadyCorrectiveOption(new CorrectiveOption(1, "REMEASURE", true, false, false, 0, 0, false, "", "")),
                new DBReadyCorrectiveOption(new CorrectiveOption(2, "UNDO", true, true, false, 0, 0, false, "x", "y"))
            };
            RoundTrip(defaults, l => Db.SaveDefaultCorrectiveOptions(l), () => Db.GetDefaultCorrectiveOptions(), c => new DBReadyCorrectiveOption(c));
            var cookingItems = new List<DBReadyCookingItem> { new DBReadyCookingItem(new CookingItem(3, 3, 74, 80)), new DBReadyCookingItem(new CookingItem(4, 4, 63, 70)) };
            RoundTrip(cookingItems, l => Db.SaveCookingItems(l), () => Db.GetCookingItems(), c => new DBReadyCookingItem(c));
            // The cooking item cache is dropped before the cooking groups, which reference cooking
            // items 3 and 4, are saved.
            Repository.Instance.CookingItems = null;
            var cooking = new List<DBReadyCookingGroup> { new DBReadyCookingGroup(new CookingGroup(3003, "Grill", Ids(3, 4))), new DBReadyCookingGroup(new CookingGroup(3004, "Oven", Ids(4))) };
            RoundTrip(cooking, l => Db.SaveCookingGroups(l), () => Db.GetCookingGroups(), c => new DBReadyCookingGroup(c));
            var coolingOptions = new List<CoolingOption> { new CoolingOption(1, "DISCARD", true, "Throw away", "Ends cooling"), new CoolingOption(2, "REHEAT", false, "Reheat", "Restart") };
            // Cooling options are compared as saved, on the five named fields only.
            RoundTrip(coolingOptions, l => Db.SaveCoolingOptions(l), () => Db.GetCoolingOptions(), x => x, "SmallID Name RequireSuperPin Directive Description");
            var cooling = new List<DBReadyCoolingGroup> { new DBReadyCoolingGroup(new CoolingGroup(4003, "Stock", 1, 57, 21, 5, 2, 0, 6, 0, Ids(3))),
                new DBReadyCoolingGroup(new CoolingGroup(4004, "Rice", 2, 60, 20, 4, 1, 30, 5, 45, Ids(4))) };
            RoundTrip(cooling, l => Db.SaveCoolingGroups(l), () => Db.GetCoolingGroups(), c => new DBReadyCoolingGroup(c));
            // Both lists were saved reversed last, so index 1 holds the original first entry:
            // Fryer with items { 3, 4 } and Grill with items { 3, 4 }.
            Assert.Equal(new short[] { 3, 4 }, Db.GetEquipment()[1].Items);
            Assert.Equal(new short[] { 3, 4 }, Db.GetCookingGroups()[1].Items);
        }

        [Fact]
        public void ProgramsRoundTrip()
        {
            SaveReferencedRows();
            // Group 1 has null UnitSerialNums and group 2 a comma-separated list, so both forms
            // must round-trip.
            var groups = new List<ProgramGroup> { new ProgramGroup(1, "Breakfast", true, null, 1), new ProgramGroup(2, "Dinner", false, "3001, 3002", 2) };
            RoundTrip(groups, l => Db.SaveProgramGroups(l), () => Db.GetProgramGroups(), x => x, "SmallID Name LoadOnAllUnits UnitSerialNums");
            // The program group cache is dropped because the programs saved next refer to groups 1
            // and 2.
            Repository.Instance.ProgramGroups = null;
            var programs = new List<DBReadyProgram>
            {
                new DBReadyProgram(new Program(3, "Morning", true, false, true, 0, Ids(3, 1003), Ids(480), 1)),
                new DBReadyProgram(new Program(4, "Evening", false, true, false, 0, Ids(4), Ids(), 2))
            };
            RoundTrip(programs, l => Db.SavePrograms(l, true), () => Db.GetPrograms(), p => new DBReadyProgram(p));
            var calendar = new List<DBReadyCalendarProgram> { new DBReadyCalendarProgram(new CalendarProgram(5003, "Holiday", true, true, false, 0, Ids(3), Ids(600), new DateTime(2026, 12, 24))),
                new DBReadyCalendarProgram(new CalendarProgram(5004, "New Year", false, false, true, 0, Ids(4, 1003), Ids(), new DateTime(2026, 12, 31))) };
            RoundTrip(calendar, l => Db.SaveCalendarPrograms(l, true), () => Db.GetCalendarPrograms(), p => new DBReadyCalendarProgram(p));
            // After the reversed save, index 0 is "New Year", whose elements { 4, 1003 } mix an
            // equipment id with the tilt set saved by SaveReferencedRows.
            Assert.Equal(new short[] { 4, 1003 }, Db.GetCalendarPrograms()[0].ProgramElements);

            var dynTilt = new List<DBReadyDynamicTiltGroup> { new DBReadyDynamicTiltGroup(new DynamicTiltGroup(3, 57, 80, 4, 0, true, 20, Ids(3, 4))), new DBReadyDynamicTiltGroup(new DynamicTiltGroup(4, 60, 82, 1, 15, false, 0, Ids(4))) };
            var dynChecklists = new List<DBReadyDynamicChecklist> { new DBReadyDynamicChecklist(new DynamicChecklist(3, Ids(3))), new DBReadyDynamicChecklist(new DynamicChecklist(4, Ids(3, 4))) };
            // This list starts with id 4 and then 3, so here the first of the two saves writes the
            // ids in descending order and the reversed save in ascending order.
            var dynCooking = new List<DBReadyDynamicCookingGroup> { new DBReadyDynamicCookingGroup(new DynamicCookingGroup(4, Ids(3))), new DBReadyDynamicCookingGroup(new DynamicCookingGroup(3, Ids(3, 4))) };
            var dynCooling = new List<DBReadyDynamicCoolingGroup> { new DBReadyDynamicCoolingGroup(new DynamicCoolingGroup(3, 1, 57, 21, 5, 2, 0, 6, 0, Ids(4))),
                new DBReadyDynamicCoolingGroup(new DynamicCoolingGroup(4, 2, 60, 20, 4, 1, 30, 5, 45, Ids(3))) };
            RoundTrip(dynTilt, l => Db.SaveDynamicTiltGroups(l, true), () => Db.GetDynamicTiltGroups(), g => new DBReadyDynamicTiltGroup(g));
            RoundTrip(dynChecklists, l => Db.SaveDynamicChecklists(l, true), () => Db.GetDynamicChecklists(), g => new DBReadyDynamicChecklist(g));
            RoundTrip(dynCooking, l => Db.SaveDynamicCookingGroups(l, true), () => Db.GetDynamicCookingGroups(), g => new DBReadyDynamicCookingGroup(g));
            RoundTrip(dynCooling, l => Db.SaveDynamicCoolingGroups(l, true), () => Db.GetDynamicCoolingGroups(), g => new DBReadyDynamicCoolingGroup(g));
            var oneItem = new List<OneItemGroup> { new OneItemGroup(3, 3, 3, 3), new OneItemGroup(4, 4, 4, 4) };
            // OneItemGroup is compared on the four id fields named here.
            RoundTrip(oneItem, l => Db.SaveOneItemGroups(l, true), () => Db.GetOneItemGroups(), x => x, "SmallID ProgramID ItemID TempZoneID");
        }

        [Fact]
        public void SingleRowSettingsRoundTrip()
        {
            Configuration config = Repository.Instance.Configuration;
            // Only the fields named in configFields are compared after the reload; the version
            // fields are included so the save is also expected to leave them as they were.
            config.Location = "Main St";
            config.StoreNum = "42";
            config.LastImportFile = "setup.ttx";
            config.HeaderCollapsed = true;
            config.LastReportDate = new DateTime(2026, 11, 30, 6, 15, 0);
            Db.SaveConfiguration(config);
            const string configFields = "Location StoreNum LastImportFile HeaderCollapsed LastReportDate ConfigNum VersionMajor VersionMinor2 VersionBuild2";
            Assert.Equal(Row(config, configFields), Row(Db.GetConfiguration(), configFields));

            GlobalSettings global = Db.GetGlobalSettings();
            global.ReportTitle = "Kitchen log";
            global.CorrSessionDuration = 45;
            global.EmailAccount = "kitchen@example.com";
            // Flipping the stored flag makes the saved value differ from what was read, whatever
            // the database held before.
            global.ShowTimer = !global.ShowTimer;
            // The value depends on the temperature unit in the admin settings: 150 when it is 'F',
            // otherwise 65.5, which Show prints as "65.5".
            global.CoolReheatOptTemp = Repository.Instance.AdminSettings.TempUnits == 'F' ? 150 : 65.5f;
            Db.SaveGlobalSettings(global, true);
            const string globalFields = "ReportTitle CorrSessionDuration EmailAccount ShowTimer CoolReheatOptTemp";
            Assert.Equal(Row(global, globalFields), Row(Db.GetGlobalSettings(), globalFields));

            SecuritySettings security = Db.GetSecuritySettings();
            // Both flags are inverted so the save must change them; ChecklistsSuperAccess is left
            // as read and is still checked to be unchanged.
            security.TempsSetupSuperAccess = !security.TempsSetupSuperAccess;
            security.AutoReportSuperAccess = !security.AutoReportSuperAccess;
            Db.SaveSecuritySettings(security);
            const string securityFields = "TempsSetupSuperAccess AutoReportSuperAccess ChecklistsSuperAccess";
            Assert.Equal(Row(security, securityFields), Row(Db.GetSecuritySettings(), securityFields));

            // Admin and user view settings share these field names and are each saved and read
            // back separately.
            const string viewFields = "DateFormat TimeFormat TempRes GroupNumIndex ItemIndex ItemVisible";
            ViewSettings admin = Db.GetAdminSettings();
            admin.DateFormat = "dd/MM/yyyy";
            admin.ItemIndex = 7;
            admin.ItemVisible = !admin.ItemVisible;
            Db.SaveAdminSettings(admin);
            Assert.Equal(Row(admin, viewFields), Row(Db.GetAdminSettings(), viewFields));
            ViewSettings user = Db.GetUserSettings();
            user.TimeFormat = "HH:mm";
            user.GroupNumIndex = 5;
            Db.SaveUserSettings(user);
            Assert.Equal(Row(user, viewFields), Row(Db.GetUserSettings(), viewFields));
        }

        [Fact]
        public void ReportingListsRoundTrip()
        {
            var filters = new List<FilterSetting> { new FilterSetting { ColumnUniqueName = "Item", SelectedDistinctValues = new List<object> { "Fries" },
                Filter1 = new FilterDescriptorProxy { Operator = Telerik.Windows.Data.FilterOperator.IsEqualTo, Value = (short)74 }, FieldFilterLogicalOperator = Telerik.Windows.Data.FilterCompositionLogicalOperator.Or } };
            var sorts = new List<SortSetting> { new SortSetting { ColumnUniqueName = "Date", Ascending = false } };
            var templates = new List<DBReadyReportTemplate>
            {
                new DBReadyReportTemplate { SmallID = 3, Name = "Daily", AutoSave = true, BaseTypeID = 1, GroupEvents = true, EventNumIndex = 1, EventNumVisible = true, ItemIndex = 2,
                    QuestionWidth = 120, AnswerWidth = 80, ViewScope = Scope.Week, FilterSettings = Db.SerializeFilterSettings(filters), SortSettings = Db.SerializeSortSettings(sorts) },
                new DBReadyReportTemplate { SmallID = 4, Name = "Weekly", AutoEmail = true, BaseTypeID = 2, QuestionWidth = 100, AnswerWidth = 100,
                    FilterSettings = new byte[0], SortSettings = new byte[0] }
            };
            // The loaded templates come back with parsed filter and sort lists and are turned into
            // DBReady form again, so the blobs are compared after being re-serialized.
            RoundTrip(templates, l => Db.SaveReportTemplates(l), () => Db.GetReportTemplates(), t => new DBReadyReportTemplate(t), "SmallID Name AutoSave AutoEmail BaseTypeID GroupEvents FilterSettings EventNumVisible ItemVisible QuestionWidth AnswerWidth ForPublicView HideSupervisorData UseVerification ViewScope SortSettings");
            var got = Db.GetReportTemplates();
            // got[1] is "Daily" after the reversed save; its single filter must come back as
            // column "Item", distinct value "Fries", operator IsEqualTo, value 74 and logical Or.
            Assert.Equal("Item=[Fries] IsEqualTo 74 Or", string.Join(";", got[1].FilterSettings.Select(f => f.ColumnUniqueName + "=" + Show(f.SelectedDistinctValues) + " " + f.Filter1.Operator + " " + f.Filter1.Value + " " + f.FieldFilterLogicalOperator)));
            Assert.Equal("Date:False", string.Join(";", got[1].SortSettings.Select(s => s.ColumnUniqueName + ":" + s.Ascending)));

            var reports = new List<DBReadyPeriodicReport>
            {
                new DBReadyPeriodicReport(new PeriodicReport(true, Ids(3), 1, true, 6, 30, true, 5, 0, true, 11, 0, false, 0, 1, 0, true, false, true, 15, true,
                    "boss@example.com", true, @"C:\Reports", "", false, "icon3", "icon4", new DateTime(2026, 12, 1, 6, 30, 0))),
                new DBReadyPeriodicReport(new PeriodicReport(false, Ids(3, 4), 2, false, 11, 0, false, 6, 0, true, 10, 0, false, 1, 2, 1, false, true, false, 0, false,
                    "", false, @"D:\Out", "cloud/reports", true, "i3", "i4", new DateTime(2026, 11, 1)))
            };
            RoundTrip(reports, l => Db.SavePeriodicReports(l), () => Db.GetPeriodicReports(), r => new DBReadyPeriodicReport(r));

            var recipients = new ObservableCollection<SmsRecipient> { new SmsRecipient { PhoneNumber = "5550100", Gateway = "txt.example.com" } };
            var notes = new List<IANotification> { new IANotification(true, new byte[] { 1, 2, 3 }, 6, 0, true, 10, 30, false, 3, 5, true, "ops@example.com", false, recipients, new DateTime(2026, 12, 2, 8, 0, 0)),
                new IANotification(false, new byte[] { 6 }, 1, 0, false, 5, 0, false, 4, 1, false, "", true, new ObservableCollection<SmsRecipient>(), new DateTime(2026, 12, 1)) };
            RoundTrip(notes, l => Db.SaveIANotifications(l), () => Db.GetIANotifications(), x => x, "Enabled Weekdays StartHour StartMin StartAM EndHour EndMin EndAM TargetTemplateId MinimumActivity SendEmail EmailToAddress SendTxtMsg LastIanEvaluation");
            // After the reversed save, index 1 is the first notification, whose one SMS recipient
            // must come back as phone "5550100" with gateway "txt.example.com".
            Assert.Equal("5550100@txt.example.com", string.Join(";", Db.GetIANotifications()[1].SmsRecipients.Select(r => r.PhoneNumber + "@" + r.Gateway)));

            var shifts = new List<VeltadorMonitorShift> { new VeltadorMonitorShift(1, "Morning", 6, 0, true, 2, 0, false, 10, 5, 1, 30, false, 12, 6), new VeltadorMonitorShift(2, "Night", 5, 0, false, 11, 0, false, 4, 2, 11, 30, false, 5, 3) };
            // SmallID is not among the compared fields, so shifts are matched only by position and
            // content.
            RoundTrip(shifts, l => Db.SaveVeltadorMonitorShifts(l), () => Db.GetVeltadorMonitorShifts(), x => x, "Name StartHour StartMin StartAM EndHour EndMin EndAM MinTemps MinAnswers CutoffHour CutoffMin CutoffAM DesiredTemps DesiredAnswers");
        }

        [Fact]
        public void DevicesRoundTrip()
        {
            const string unitFields = "SerialNum PcbRev VersionMajor VersionMinor VersionBuild UnitName MfgDate TotalEvents LastCalibratedBy ProbeType BluetoothAddress IsPaired ConfigDirty PairedCount";
            var unit = new HandheldUnit { SerialNum = 3001, PcbRev = 'B', VersionMajor = 7, VersionMinor = 1, VersionBuild = 5, UnitName = "Probe A", MfgDate = new DateTime(2025, 3, 1), TotalEvents = 12, LastCalibratedBy = "Ann", ProbeType = 2, BluetoothAddress = "00A1B2C3D4E5", IsPaired = true };
            var other = new HandheldUnit { SerialNum = 3002, PcbRev = 'C', UnitName = "Probe B", MfgDate = new DateTime(2025, 4, 1) };
            // Saving unit twice checks that the second SaveUnit updates the existing row for
            // serial 3001, taking in TotalEvents 40 and ConfigDirty true.
            Db.SaveUnit(unit);
            Db.SaveUnit(other);
            unit.TotalEvents = 40;
            unit.ConfigDirty = true;
            Db.SaveUnit(unit);
            unit.UnitName = "Grill probe";
            other.UnitName = "Cooler probe";
            // SaveUnits is then expected to write the new names for both units over the rows saved
            // one by one before.
            Db.SaveUnits(new List<HandheldUnit> { unit, other });
            // Filtering on serials 3001 and 3002 leaves out any units other tests stored, and the
            // two must come back in this order.
            Same(new[] { unit, other }, Db.GetUnits().Where(u => u.SerialNum == 3001 || u.SerialNum == 3002), unitFields);

            var printers = new List<DBReadyPrinter> { new DBReadyPrinter(new Printer("001122334455", 1, 2, -3, 10, 4)), new DBReadyPrinter(new Printer("66778899AABB", 0, 0, 5, 12, 2)) };
            RoundTrip(printers, l => Db.SavePrinters(l), () => Db.GetPrinters(), p => new DBReadyPrinter(p));

            // The adapter is saved without a device id, which SaveAdapterId then fills in; the
            // read must show the address, the device id and the detection time together.
            Db.SaveAdapter(new Adapter("A1B2C3D4E5F6", new DateTime(2026, 12, 1, 9, 0, 0), null));
            Db.SaveAdapterId("A1B2C3D4E5F6", "BTHENUM\\dev1");
            Assert.Contains(Db.GetAdapters(), a => a.Address == "A1B2C3D4E5F6" && a.DeviceId == "BTHENUM\\dev1" && a.DateDetected == new DateTime(2026, 12, 1, 9, 0, 0));

            var record = new VersionRecord(0, "7.0.63", new DateTime(2026, 12, 3), false, new DateTime(2026, 12, 3, 10, 0, 0));
            Db.SaveVersionRecord(record);
            // The record is saved with 0 as its first argument, and that value is not among the
            // compared fields; it is found again by its version text.
            Same(new[] { record }, Db.GetVersionHistory().Where(v => v.Version == "7.0.63"), "Version DateFirstRun FreshInstall DateTermsAccepted");
        }

        [Fact]
        public void LabelsAndStoreListsRoundTrip()
        {
            var defaults = new List<LabelDefaults>
            {
                new LabelDefaults { LabelType = LabelTemplateType.Prep_Compact, TargetPaper = PaperType.Perforated, LabelHeader = "Prep", LifeDays = 1 },
                new LabelDefaults { LabelType = LabelTemplateType.Grab_n_Go, LabelHeader = "Grab", Footnote = "Keep cold", Ingredients = "milk" }
            };
            Db.SaveAllLabelDefaults(defaults);
            defaults[0].LabelHeader = "Prepared fresh";
            defaults[0].LifeDays = 3;
            defaults[0].IsLandscape = true;
            defaults[0].Price = "2.99";
            // The second save of the same label types must update the existing defaults with the
            // new header, life days, orientation and price.
            Db.SaveAllLabelDefaults(defaults);
            const string labelFields = "LabelType TargetPaper LabelHeader Footnote LifeDays IsLandscape Price Ingredients";
            // Only the label types in this list are compared, since the table may hold other
            // types.
            Same(defaults, Db.GetAllLabelDefaults().Where(d => defaults.Any(x => x.LabelType == d.LabelType)), labelFields);
            Assert.Equal(Row(defaults[0], labelFields), Row(Db.GetLabelDefaults(defaults[0].LabelType), labelFields));

            var local = new List<LocalItem> { new LocalItem("Chili", 1, "Lunch", 1, "Hot", 74, 80), new LocalItem("Slaw", 2, "Lunch", 1, "Cold", 0, 5) };
            // Local items are compared on the seven named fields, in both saved orders.
            RoundTrip(local, l => Db.SaveLocalItems(l), () => Db.GetLocalItems(), x => x, "Name InputType Program ProgMemberType Zone MinCookTemp MaxCookTemp");

            var stores = new List<StoreGroup> { new StoreGroup(11, 5, "East", "east.ttx", 4, new DateTime(2026, 11, 1, 12, 0, 0)), new StoreGroup(12, 5, "West", null, 2, new DateTime(2026, 11, 2)) };
            const string storeFields = "StoreGroupID AccountID Title SettingsFile StoreCount LastUpdated";
            Db.SaveStoreGroups(stores);
            Same(stores, Db.GetStoreGroups(), storeFields);
            stores = new List<StoreGroup> { new StoreGroup(13, 6, "South", "south.ttx", 7, new DateTime(2026, 11, 3)) };
            // A second save with a different single group must leave only that group, so the
            // earlier groups 11 and 12 are expected to be gone.
            Db.SaveStoreGroups(stores);
            Same(stores, Db.GetStoreGroups(), storeFields);
        }

        /// <summary>
        /// Event numbers pack the date and hour, then add 9990 + n: 10:00 on 24 Dec 2026 with n = 1
        /// gives 261224 × 10^13 + 10 × 10^11 + 9991 = 2612241000000009991. The hour term is at most
        /// 23 × 10^11, below 10^13, so it never reaches the date digits, and the arithmetic stays
        /// within long. Unit serial "TT3999" lets reads pick out these events.
        /// </summary>
        static TTEvent Event(DateTime at, int n, short temp) =>
            new TTEvent(long.Parse(at.ToString("yyMMdd")) * 10000000000000 + at.Hour * 100000000000L + 9990 + n, "TT3999", "Probe K", "Ann", at, "Fries", "Lunch", "Fryer prog", "Fryer", "Hot",
                60, 90, temp, 10, null, "ok", null, null, null, 0, 0);

        [Fact]
        public void TemperatureEventsInsertReadAndPurge()
        {
            // Dates are relative to today, so the test can run on any day; end at today + 2 days
            // covers the last event at tomorrow 23:00 (today + 47 hours).
            DateTime today = DateTime.Today, d1 = today.AddDays(-3), d2 = today.AddDays(-2), d3 = today.AddDays(-1), end = today.AddDays(2);
            var events = new List<TTEvent> { Event(d1.AddHours(10), 1, 70), Event(d2, 2, 71), Event(d2.AddHours(12), 3, 72), Event(d3.AddHours(9), 4, 73),
                Event(today.AddHours(8), 5, 74), Event(today.AddHours(13), 6, 75), Event(today.AddHours(47), 7, 76) };
            // InsertEvents must report all seven events as inserted.
            Assert.Equal(events.Count, Db.InsertEvents(events));
            const string fields = "EventNum UnitSerial UnitName User EventDateTime Item Program Equipment SafeZone ZoneMin ZoneMax Temp OutcomeID Comments";
            IEnumerable<TTEvent> Read(DateTime from, DateTime to) => Db.GetEvents(from, to).Where(e => e.UnitSerial == "TT3999").OrderBy(e => e.EventNum);
            Same(events, Read(d1, end), fields);
            // Reading from d2 to d3 returns only d2 00:00 and d2 12:00; events[3] at d3 09:00 is
            // not returned.
            Same(events.Skip(1).Take(2), Read(d2, d3), fields);
            // events[6], at tomorrow 23:00, is the latest of the seven.
            Assert.Equal(Row(events[6], fields), Row(Db.GetLatestEvent(), fields));
            // Inserting events[3] a second time must fail on the unique index, with the message
            // text checked.
            var duplicate = Assert.Throws<SqlCeException>(() => Db.InsertEvents(new List<TTEvent> { events[3] }));
            Assert.StartsWith("A duplicate value cannot be inserted into a unique index.", duplicate.Message);

            Db.PurgeDaysData(d2);
            Db.PurgeDemoData(today.AddHours(10));
            // After both purges, events[2] (d2 12:00) and events[5] (today 13:00) are expected to
            // be gone, while d2 00:00, today 08:00 and tomorrow 23:00 stay.
            Same(new[] { events[0], events[1], events[3], events[4], events[6] }, Read(d1, end), fields);
            Db.DeleteOldEvents(d1, d3);
            // Deleting the range d1 to d3 must remove events[0] (d1 10:00) and events[1] (d2
            // 00:00) but keep events[3] at d3 09:00.
            Same(new[] { events[3], events[4], events[6] }, Read(d1, end), fields);
        }

        [Fact]
        public void SecurityEventsInsertAndRead()
        {
            var events = new List<SecurityEvent>
            {
                new SecurityEvent("Software", "Ann", new DateTime(2020, 6, 1, 8, 0, 0).Ticks, "Bob", "PIN reset"),
                new SecurityEvent("TT3001", "Bob", new DateTime(2020, 6, 1, 9, 30, 0).Ticks, "Probe A", "Logged in")
            };
            Db.InsertSecurityEvents(events);
            const string fields = "EventDateTimeTicks Source LoggedInUser Target Description";
            // Only the two events with these ticks are compared, ordered by ticks, since other
            // rows may exist.
            Same(events, Db.GetSecurityEvents().Where(e => events.Any(x => x.EventDateTimeTicks == e.EventDateTimeTicks)).OrderBy(e => e.EventDateTimeTicks), fields);
            // Inserting security events is expected to set NewSecurityEvents in the security
            // settings.
            Assert.True(Db.GetSecuritySettings().NewSecurityEvents);
        }

        [Fact]
        public void BlobsReadBack()
        {
            // Negative ids and ids above 255 must survive the id blob.
            Assert.Equal(new short[] { 3, -1, 5000 }, Db.DeserializeIDArray(Db.SerializeIDArray(new short[] { 3, -1, 5000 })));
            // An empty id array must come back empty.
            Assert.Empty(Db.DeserializeIDArray(Db.SerializeIDArray(new short[0])));
            var recipients = Db.DeserializeSmsRecipients(Db.SerializeSmsRecipients(new[] { new SmsRecipient { PhoneNumber = "5550100", Gateway = "txt.example.com" } }));
            Assert.Equal("txt.example.com", recipients.Single().Gateway);
            // Serializing null sort settings must give back null, not an empty list.
            Assert.Null(Db.DeserializeSortSettings(Db.SerializeSortSettings(null)));
        }

        [Fact]
        public void CompactKeepsData()
        {
            var groups = new List<StoreGroup> { new StoreGroup(21, 9, "North", "north.ttx", 3, new DateTime(2026, 10, 5)) };
            Db.SaveStoreGroups(groups);
            // CompactDatabase must report success, and the group saved just before must still be
            // readable afterwards along with the configuration row.
            Assert.True(Db.CompactDatabase());
            Same(groups, Db.GetStoreGroups(), "StoreGroupID AccountID Title SettingsFile StoreCount LastUpdated");
            Assert.NotNull(Db.GetConfiguration());
        }
    }
}
