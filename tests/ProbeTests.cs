/*
 * Exercises BLEManager, HandheldUnit and HexStore with no radio attached, mostly by reaching
 * BLEManager's non-public members through reflection. NewManager evaluates TestDb.Db first and
 * then builds the manager with its parameterless constructor, public or not. Call chooses the
 * overload from the runtime types of its arguments, so a null argument has to go through Method
 * with an explicit type. Tests that change Repository.Instance settings or lists restore them or
 * set them to null in finally blocks, since every test shares that instance. Database checks use
 * TestDb.Db, and the backup check opens the copied file through its own SqlCeConnection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using BRADEVAN;
using GARLALIX;
using Xunit;

namespace TT.Tests
{
    // What the probe code does without a probe or a Bluetooth radio: firmware status, the values and
    // strings built into download packets, the programs chosen for a unit, and the periodic worker's
    // database duties. (Packet parsing and StoreData reach App/Window members, which can't load here.)
    public class ProbeTests
    {
        static TTDatabase Db => TestDb.Db;

        static BLEManager NewManager()
        {
            // Evaluates TestDb.Db before the manager exists, so whatever that getter prepares is
            // in place first.
            _ = Db;
            return (BLEManager)Activator.CreateInstance(typeof(BLEManager), true);
        }

        static object Call(BLEManager mgr, string name, params object[] args)
        {
            // The overload is found from the arguments' runtime types. A null argument would throw
            // on GetType, which is why the null cases call Method directly.
            return Method(name, args.Select(a => a.GetType()).ToArray()).Invoke(mgr, args);
        }

        static MethodInfo Method(string name, params Type[] types)
        {
            // Searches instance members, public or not. GetMethod returns null when no overload
            // matches the types, and the following Invoke then fails.
            return typeof(BLEManager).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, types, null);
        }

        static void SetField(BLEManager mgr, string name, object value)
        {
            // Writes a non-public instance field by name, for state the tests can't set through
            // public members.
            typeof(BLEManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mgr, value);
        }

        /// <summary>
        /// The serial defaults to 1001, which is outside the Grill group's unit list in the program
        /// group test.
        /// </summary>
        static HandheldUnit Unit(byte major, byte minor, byte build, int serial = 1001)
        {
            return new HandheldUnit { SerialNum = serial, VersionMajor = major, VersionMinor = minor, VersionBuild = build };
        }

        static TTEvent Event(DateTime when, long eventNum, short temp)
        {
            // Only the time, the event number and the temperature vary, so two calls with the same
            // arguments build events that match field for field.
            return new TTEvent(eventNum, "TT1001", "Line 1", "ANN", when, "Chicken", "Lunch", "Hot Hold", "Steam Table", "Hot", -3500, 0, temp, 105, null,
                null, null, null, null, 5, 0);
        }

        /// <summary>
        /// yyMMdd times 10^13, plus serial 1001 times 10^6, plus the sequence number. For 2 April
        /// 2019 and seq 1: 190402 × 10^13 + 1001000000 + 1 = 1904020001001000001.
        /// </summary>
        static long EventNum(DateTime day, int seq) => long.Parse(day.ToString("yyMMdd")) * 10000000000000 + 1001L * 1000000 + seq;

        [Fact]
        public void FirmwareStatusComparesWithTheImageThisSoftwareCarries()
        {
            // 7.0.16 is expected to be current. A lower build, minor or major is old, and a higher
            // minor or major is future; 6.9.200 is still old because the major is compared first.
            Assert.Equal(HandheldUnit.VersionStatus.CurrentFirmware, Unit(7, 0, 16).GetFirmwareStatus());
            Assert.Equal(HandheldUnit.VersionStatus.OldFirmware, Unit(7, 0, 15).GetFirmwareStatus());
            Assert.Equal(HandheldUnit.VersionStatus.OldFirmware, Unit(6, 9, 200).GetFirmwareStatus());
            Assert.Equal(HandheldUnit.VersionStatus.FutureFirmware, Unit(7, 1, 0).GetFirmwareStatus());
            Assert.Equal(HandheldUnit.VersionStatus.FutureFirmware, Unit(8, 0, 0).GetFirmwareStatus());
            // With major 0 and minor 42, the version text starts "4.2" and is followed by build
            // and revision.
            Assert.Equal("4.2.5.1", new HandheldUnit { VersionMajor = 0, VersionMinor = 42, VersionBuild = 5, VersionRevision = 1 }.GetFirmwareVersion());
        }

        [Fact]
        public void FirmwareImageIsLookedUpByTheUnitsBestVersion()
        {
            HandheldUnit unit = Unit(6, 0, 0);
            // The key is the unit's best version as major.minor.build, and HexStore.Keys maps it
            // to a file name under DataFolder/Firmware.
            string key = unit.BestMajor + "." + unit.BestMinor + "." + unit.BestBuild;
            string path = Path.Combine(Repository.DataFolder, "Firmware", HexStore.Keys[key]);
            // With no file written yet GetArray returns null, and it also returns null for the key
            // "1.2.3".
            Assert.Null(new HexStore().GetArray(key));
            Assert.Null(new HexStore().GetArray("1.2.3"));

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each byte is the low byte of its own index, so any shift or truncation while reading
            // fails the comparison.
            byte[] image = Enumerable.Range(0, 1376 * 517).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, image);
            try
            {
                Assert.Equal(image, new HexStore().GetArray(key));
            }
            finally
            {
                // Deleted in finally, so the firmware file doesn't remain for later tests.
                File.Delete(path);
            }
        }

        [Fact]
        public void DownloadStringsAreCutToWhatTheUnitHoldsAndKeepOneBytePerCharacter()
        {
            BLEManager mgr = NewManager();
            // Null strings and null arrays count as length 0; they go through Method because Call
            // can't take a type from null.
            Assert.Equal(0, Method("EnsureValidLength", typeof(string)).Invoke(mgr, new object[] { null }));
            Assert.Equal(0, Method("EnsureValidLength", typeof(short[])).Invoke(mgr, new object[] { null }));
            // Strings are cut to 29 characters and directives to 128, while shorter input keeps
            // its own length: "Chicken" gives 7 and "Reheat 74°C" gives 11.
            Assert.Equal(7, Call(mgr, "EnsureValidLength", "Chicken"));
            Assert.Equal(29, Call(mgr, "EnsureValidLength", new string('x', 40)));
            Assert.Equal(3, Call(mgr, "EnsureValidLength", new short[] { 4, 5, 6 }));
            Assert.Equal(128, Call(mgr, "EnsureValidDirectiveLength", new string('y', 300)));
            Assert.Equal(11, Call(mgr, "EnsureValidDirectiveLength", "Reheat 74°C"));

            // ≥, ≤ and ° become the characters 0x0D, 0x0C and 0x7F, and the last check shows the
            // ASCII byte count equals the character count.
            string translated = (string)Call(mgr, "TranslateSpecialChars", "Hold ≥ 63°C, ≤ 5°C");
            Assert.Equal("Hold \u000D 63\u007FC, \u000C 5\u007FC", translated);
            Assert.Equal(translated.Length, System.Text.Encoding.ASCII.GetBytes(translated).Length);
        }

        [Fact]
        public void ProgramNamesCarryTheirTypeSymbolDownAndLoseItOnUpload()
        {
            BLEManager mgr = NewManager();
            var tilt = new Program(1, "Fries", true, false, false, (byte)MemberType.TILT, new short[0], new short[0], 0);
            var hold = new Program(2, "Soup", true, false, false, (byte)MemberType.Holding, new short[0], new short[0], 0);
            // The name gains a leading type symbol, 0x1E for TILT and 0x1F for Holding.
            // RemoveSymChar strips that symbol and leaves a name without one unchanged.
            string tiltName = (string)Call(mgr, "GetProgNameWithProcSym", (IProgram)tilt);
            Assert.Equal("\u001EFries", tiltName);
            Assert.Equal("\u001FSoup", (string)Call(mgr, "GetProgNameWithProcSym", (IProgram)hold));
            Assert.Equal("Fries", Call(mgr, "RemoveSymChar", tiltName));
            Assert.Equal("Fries", Call(mgr, "RemoveSymChar", "Fries"));
        }

        [Fact]
        public void TemperaturesAreSentAsHundredthsAboveOneHundredCelsius()
        {
            BLEManager mgr = NewManager();
            ViewSettings admin = Repository.Instance.AdminSettings;
            char units = admin.TempUnits;
            try
            {
                // In Celsius the value sent is (t − 100) × 100: 5 gives −9500 and 74 gives −2600.
                // In Fahrenheit the value is converted first, so 41°F (5°C) gives −9500 and 212°F
                // (100°C) gives 0.
                admin.TempUnits = 'C';
                Assert.Equal((short)-9500, Call(mgr, "CompressTemp", 5f));
                Assert.Equal((short)-2600, Call(mgr, "CompressTemp", 74f));
                admin.TempUnits = 'F';
                Assert.Equal((short)-9500, Call(mgr, "CompressTemp", 41f));
                Assert.Equal((short)0, Call(mgr, "CompressTemp", 212f));
            }
            finally
            {
                // Restores the shared unit setting even when an assertion fails.
                admin.TempUnits = units;
            }
        }

        [Fact]
        public void TemperatureQuestionsWithEqualLimitsShareOneQuestionZone()
        {
            BLEManager mgr = NewManager();
            var zones = new List<Zone>();
            // Supplies the list the manager fills, so the test can read back the zones it creates.
            SetField(mgr, "questionZones", zones);
            var fridge = new ChecklistItem { SmallID = 1, Name = "Fridge", TempMin = 0, TempMax = 5 };
            var cooler = new ChecklistItem { SmallID = 2, Name = "Cooler", TempMin = 0, TempMax = 5 };
            var oven = new ChecklistItem { SmallID = 3, Name = "Oven", TempMin = 60, TempMax = 90, AllowUndoOpt = true };

            // Questions with equal limits reuse the first zone, ID 1, and the oven's different
            // limits create zone 2. Each new zone takes the name, limits and AllowUndoOpt of the
            // question that created it, so Cooler adds no zone.
            Assert.Equal((short)1, Call(mgr, "GetQuestionZoneId", fridge));
            Assert.Equal((short)1, Call(mgr, "GetQuestionZoneId", cooler));
            Assert.Equal((short)2, Call(mgr, "GetQuestionZoneId", oven));
            Assert.Equal(new[] { "Fridge|0|5|False", "Oven|60|90|True" }, zones.Select(z => z.Name + "|" + z.Level0TempMin + "|" + z.Level0TempMax + "|" + z.AllowUndoOpt));
        }

        [Fact]
        public void WebApiZoneLimitWithOneSideSetHasTwoDecimalsInCelsius()
        {
            // Even with Fahrenheit units and TempRes 0, the WebApi3p1 value is Celsius with two
            // decimals. ZoneMin −9500 reads as 5.00 and ZoneMax −3700 as 63.00 on the
            // hundredths-above-100 scale, and only the side that is set appears, prefixed by >= or
            // <=.
            var settings = new ViewSettings { TempRes = 0, TempUnits = 'F' };
            Assert.Equal(">= 5.00", BLEManager.BuildZoneLimitsValue(new TTEvent { ZoneMin = -9500 }, settings, Schema.WebApi3p1));
            Assert.Equal("<= 63.00", BLEManager.BuildZoneLimitsValue(new TTEvent { ZoneMax = -3700 }, settings, Schema.WebApi3p1));
        }

        [Fact]
        public void CookingGroupOfAPurgedProgramLeavesMemoryAsItLeavesTheDatabase()
        {
            Repository repo = Repository.Instance;
            BLEManager mgr = NewManager();
            // The current database rows are kept so finally can write them back.
            List<DynamicCookingGroup> savedGroups = Db.GetDynamicCookingGroups();
            List<CookingItem> savedItems = Db.GetCookingItems();
            try
            {
                // Empty lists for the other group kinds, so the two cooking groups are the only
                // candidates for purging.
                repo.OneItemGroups = new List<OneItemGroup>();
                repo.DynamicTiltGroups = new List<DynamicTiltGroup>();
                repo.DynamicChecklists = new List<DynamicChecklist>();
                repo.DynamicCoolingGroups = new List<DynamicCoolingGroup>();
                // Cooking items 7 and 8 each sit in a group of their own, 5001 and 5002.
                repo.CookingItems = new List<CookingItem> { new CookingItem(7, 1, 60, 80), new CookingItem(8, 2, 60, 80) };
                repo.DynamicCookingGroups = new List<DynamicCookingGroup> { new DynamicCookingGroup(5001, new short[] { 7 }), new DynamicCookingGroup(5002, new short[] { 8 }) };

                // 5001 is in the list passed and is kept. 5002 is not, and it is expected to
                // disappear from both the database and repo.DynamicCookingGroups.
                Call(mgr, "PurgeOrphanedDynamicGroups", new List<short> { 5001 });

                Assert.Equal(new short[] { 5001 }, Db.GetDynamicCookingGroups().Select(g => g.ProgramID));
                Assert.Equal(new short[] { 5001 }, repo.DynamicCookingGroups.Select(g => g.ProgramID));
            }
            finally
            {
                // Writes the original rows back; the repository lists are then set to null rather
                // than restored.
                Db.SaveDynamicCookingGroups(savedGroups.Select(g => new DBReadyDynamicCookingGroup(g)).ToList(), false);
                Db.SaveCookingItems(savedItems.Select(i => new DBReadyCookingItem(i)).ToList());
                repo.OneItemGroups = null;
                repo.DynamicTiltGroups = null;
                repo.DynamicChecklists = null;
                repo.DynamicCoolingGroups = null;
                repo.CookingItems = null;
                repo.DynamicCookingGroups = null;
            }
        }

        [Fact]
        public void ResentEventsAreRecognisedByEveryFieldTheProbeSent()
        {
            BLEManager mgr = NewManager();
            DateTime when = new DateTime(2025, 3, 10, 9, 15, 0);
            TTEvent first = Event(when, 42, -2600);
            TTEvent copy = Event(when, 42, -2600);
            TTEvent retemped = Event(when, 42, -2550);

            // An identical copy counts as equal, while changing only the temperature by 50
            // hundredths makes it a different event.
            Assert.True((bool)Call(mgr, "EventsAreEqual", first, copy));
            Assert.False((bool)Call(mgr, "EventsAreEqual", first, retemped));
            // The event's time appears in the text as yyyy-MM-dd HH:mm:ss.
            Assert.Contains("2025-03-10 09:15:00", (string)Call(mgr, "TTEventToString", first));
        }

        [Fact]
        public void UnitsGetTheLoadedProgramsOfTheirProgramGroups()
        {
            Repository repo = Repository.Instance;
            // Both flags are restored in finally.
            bool groupsOn = repo.GlobalSettings.EnableProgramGroups;
            bool calendarOn = repo.GlobalSettings.EnableCalendarPrograms;
            try
            {
                repo.GlobalSettings.EnableProgramGroups = true;
                repo.GlobalSettings.EnableCalendarPrograms = false;
                // Group 2 lists units 1002 and 1003 as a comma-separated string; group 1 has no
                // unit list.
                repo.ProgramGroups = new ObservableCollection<ProgramGroup>
                {
                    new ProgramGroup(1, "Everyone"),
                    new ProgramGroup(2, "Grill", false, "1002, 1003")
                };
                // Program 3 has its third argument false and is never expected on a unit.
                repo.Programs = new ObservableCollection<Program>
                {
                    new Program(1, "Open", true, false, false, 0, new short[0], new short[0], 1),
                    new Program(2, "Burgers", true, false, false, 0, new short[0], new short[0], 2),
                    new Program(3, "Spare", false, false, false, 0, new short[0], new short[0], 1)
                };
                BLEManager mgr = NewManager();

                // Unit 1001 is not in Grill's list, so it gets only the Everyone program, while
                // LoadedProgramGroups still lists both groups.
                SetField(mgr, "currentUnit", Unit(7, 0, 16, 1001));
                Assert.False((bool)Call(mgr, "DevicesLoadingDifferentGroups"));
                Assert.Equal(new[] { "Open" }, mgr.LoadedPrograms.Select(p => p.Name));
                Assert.Equal(new[] { "Everyone", "Grill" }, mgr.LoadedProgramGroups.Select(g => g.Name));

                // Switching to unit 1002 makes DevicesLoadingDifferentGroups true until
                // LoadedPrograms is cleared. The next read then includes the Grill program, and
                // the flag returns to false.
                SetField(mgr, "currentUnit", Unit(7, 0, 16, 1002));
                Assert.True((bool)Call(mgr, "DevicesLoadingDifferentGroups"));
                mgr.LoadedPrograms = null;
                Assert.Equal(new[] { "Open", "Burgers" }, mgr.LoadedPrograms.Select(p => p.Name));
                Assert.False((bool)Call(mgr, "DevicesLoadingDifferentGroups"));
            }
            finally
            {
                repo.GlobalSettings.EnableProgramGroups = groupsOn;
                repo.GlobalSettings.EnableCalendarPrograms = calendarOn;
                repo.ProgramGroups = null;
                repo.Programs = null;
            }
        }

        [Fact]
        public void PeriodicWorkerBacksUpTheDatabaseAndKeepsTheLogs()
        {
            BLEManager mgr = NewManager();
            DateTime day = new DateTime(2019, 4, 2, 9, 0, 0);
            var saved = new List<TTEvent> { Event(day, EventNum(day, 1), -9500), Event(day.AddHours(1), EventNum(day, 2), -9400) };
            Db.InsertEvents(saved);
            string logs = Path.Combine(Repository.DataFolder, "Logs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "TT.log"), "started");
            // One second of slack, so a timestamp written in the same second still counts as
            // after.
            DateTime before = DateTime.Now.AddSeconds(-1);

            // The backup runs before the events are deleted, so finding both numbers in the copy
            // shows they came through the backup.
            Call(mgr, "BackupData");
            Db.DeleteOldEvents(day.Date, day.Date.AddDays(1));
            // ArchiveLog is expected to copy Logs/TT.log into Backup/Logs.
            Call(mgr, "ArchiveLog");

            string backup = Path.Combine(Repository.DataFolder, "Backup");
            var copied = new List<long>();
            // The backup file also holds other tests' events, so only the two saved numbers are
            // compared, in their saved order.
            using (var conn = new SqlCeConnection("Data Source=" + Path.Combine(backup, "TT.sdf")))
            {
                conn.Open();
                using (SqlCeDataReader r = new SqlCeCommand("SELECT EventNum FROM EventData", conn).ExecuteReader())
                    while (r.Read())
                        copied.Add((long)r.GetValue(0));
            }
            Assert.Equal(saved.Select(e => e.EventNum), copied.Where(n => saved.Any(e => e.EventNum == n)));
            Assert.Equal("started", File.ReadAllText(Path.Combine(backup, "Logs", "TT.log")));
            // LastDbBackup is checked both in memory and in the stored configuration.
            Assert.True(Repository.Instance.Configuration.LastDbBackup >= before);
            Assert.True(Db.GetConfiguration().LastDbBackup >= before);
        }
    }
}
