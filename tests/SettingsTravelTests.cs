/*
 * Tests the settings paths that run without WPF: the byte comparison of a settings file with the
 * latest one, shift status, shift clock times and active shift selection, and reading an HQ store
 * group reply from JSON. Each test instance gets its own temp folder for files. Dispose deletes
 * that folder and clears the shift list and global settings that the active shift test puts on the
 * shared Repository.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using BRADEVAN;
using GARLALIX;
using Newtonsoft.Json;
using Xunit;

namespace TT.Tests
{
    // Settings travel as far as it runs without WPF: the auto-import's same-file check, the shift
    // monitor's shift rules and the HQ group JSON. Export/import, the portal upload and the share
    // checks all log through App (a WPF Application) and cannot be loaded here.
    public class SettingsTravelTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance; Dispose deletes it together with its contents.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tt-travel-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
            Repository.Instance.VeltadorMonitorShifts = null;
            Repository.Instance.GlobalSettings = null;
        }

        /// <summary>
        /// Writes the given bytes to a new file in this instance's folder and returns its path for
        /// FileCompare.
        /// </summary>
        string WriteFile(string name, params byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static VeltadorMonitorShift Shift(byte endHour, byte endMin, bool endAM, byte cutoffHour, byte cutoffMin, bool cutoffAM, short minTemps, short desiredTemps)
        {
            // Every such shift starts at 12:00 AM, hour 0, so an end of 11:59 PM keeps it running
            // for nearly the whole day.
            return new VeltadorMonitorShift(1, "Shift", 12, 0, true, endHour, endMin, endAM, minTemps, 0, cutoffHour, cutoffMin, cutoffAM, desiredTemps, 0);
        }

        [Fact]
        public void AutoImportSkipsAFileEqualToTheLatestSettings()
        {
            string latest = WriteFile("LatestSettings.dt7", 1, 2, 3, 4);
            // Files with equal bytes compare equal, and so does a file with itself.
            Assert.True(NetworkHelper.FileCompare(WriteFile("copy.dt7", 1, 2, 3, 4), latest));
            Assert.True(NetworkHelper.FileCompare(latest, latest));
            Assert.False(NetworkHelper.FileCompare(WriteFile("changed.dt7", 1, 2, 3, 5), latest));
            // A file is not equal when one byte differs or when it holds an extra trailing byte.
            Assert.False(NetworkHelper.FileCompare(WriteFile("longer.dt7", 1, 2, 3, 4, 0), latest));
        }

        [Fact]
        public void ShiftStatusFollowsTotalsEndAndCutoff()
        {
            var done = Shift(11, 59, false, 11, 59, false, 1, 2);
            done.TotalTemps = 2;
            Assert.Equal("COMPLETE", VeltadorMonitorHelper.GetShiftStatus(done));
            // 12:00 AM ends the shift at today's midnight, already past, and no temps were taken,
            // so it has failed.
            Assert.Equal("FAILED", VeltadorMonitorHelper.GetShiftStatus(Shift(12, 0, true, 12, 0, true, 1, 2)));
            // The end has passed but the cutoff at 11:59 PM has not, so the shift is late rather
            // than failed.
            Assert.Equal("LATE", VeltadorMonitorHelper.GetShiftStatus(Shift(11, 59, false, 12, 0, true, 1, 2)));
            var working = Shift(11, 59, false, 11, 59, false, 1, 5);
            working.TotalTemps = 1;
            Assert.Equal("WORKING", VeltadorMonitorHelper.GetShiftStatus(working));
            // The same shift reads as WORKING once one of its five temps is taken, and as RESET
            // when none are.
            Assert.Equal("RESET", VeltadorMonitorHelper.GetShiftStatus(Shift(11, 59, false, 11, 59, false, 1, 5)));
        }

        [Fact]
        public void ShiftTimesUseTheTwelveHourClock()
        {
            // 12 AM maps to hour 0 and 12 PM to hour 12; other hours add 12 only for PM.
            Assert.Equal(0, VeltadorMonitorHelper.GetHourIn24Clock(12, true));
            Assert.Equal(12, VeltadorMonitorHelper.GetHourIn24Clock(12, false));
            Assert.Equal(5, VeltadorMonitorHelper.GetHourIn24Clock(5, true));
            Assert.Equal(17, VeltadorMonitorHelper.GetHourIn24Clock(5, false));
            // An end of 5:30 PM becomes 17:30 on today's date.
            Assert.Equal(DateTime.Today.AddHours(17).AddMinutes(30), VeltadorMonitorHelper.GetShiftEndTime(
                new VeltadorMonitorShift(1, "PM", 12, 0, false, 5, 30, false, 1, 0, 3, 0, false, 5, 0)));
        }

        [Fact]
        public void ActiveShiftIsTheOneRunningNowOnAMonitorDay()
        {
            var allDay = Shift(11, 59, false, 11, 59, false, 1, 5);
            // This shift starts at 11:59 PM, so it is still ahead and becomes the next shift.
            var never = new VeltadorMonitorShift(2, "Late", 11, 59, false, 11, 59, false, 1, 0, 11, 59, false, 5, 0);
            Repository.Instance.VeltadorMonitorShifts = new ObservableCollection<VeltadorMonitorShift> { never, allDay };
            GlobalSettings gs = Repository.Instance.GlobalSettings;
            gs.VeltadorMonitorSunday = gs.VeltadorMonitorMonday = gs.VeltadorMonitorTuesday = gs.VeltadorMonitorWednesday =
                gs.VeltadorMonitorThursday = gs.VeltadorMonitorFriday = gs.VeltadorMonitorSaturday = false;
            // DayOfWeek names match the property suffixes, so only today is turned on as a monitor
            // day.
            typeof(GlobalSettings).GetProperty("VeltadorMonitor" + DateTime.Now.DayOfWeek).SetValue(gs, true);

            VeltadorMonitorHelper.Refresh();

            Assert.Same(allDay, VeltadorMonitorHelper.ActiveShift);
            Assert.Same(never, VeltadorMonitorHelper.NextShift);
            Assert.Equal(VeltadorMonitorHelper.GetShiftEndTime(allDay), VeltadorMonitorHelper.ActiveShiftEnd);
            Assert.True(VeltadorMonitorHelper.IsMonitorDay);
            // Exactly one weekday is marked active.
            Assert.Single(VeltadorMonitorHelper.ActiveWeekdayMap.Values, true);
        }

        [Fact]
        public void HqGroupReplyReadsAsAStoreGroup()
        {
            // The reply's camelCase keys land on the PascalCase properties, because Json.NET
            // matches names without regard to case.
            var grp = JsonConvert.DeserializeObject<StoreGroup>(
                "{\"accountID\":7,\"storeGroupID\":42,\"title\":\"West\",\"settingsFile\":\"west.zip\",\"storeCount\":3,\"lastUpdated\":\"2026-03-05T09:15:00Z\"}");
            Assert.Equal(7, grp.AccountID);
            Assert.Equal(42, grp.StoreGroupID);
            Assert.Equal("West", grp.Title);
            Assert.Equal("west.zip", grp.SettingsFile);
            Assert.Equal(3, grp.StoreCount);
            // Converting to universal time makes the check hold whether the value comes back as
            // UTC or as local time.
            Assert.Equal(new DateTime(2026, 3, 5, 9, 15, 0, DateTimeKind.Utc), grp.LastUpdated.ToUniversalTime());
        }
    }
}
