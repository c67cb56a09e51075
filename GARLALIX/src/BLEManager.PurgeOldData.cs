/*
 * Moves old temperature events into yearly CSV archives, deletes them from the database, then
 * trims out-of-date calendar programs and the groups that pointed at them. PurgeOldData works one
 * calendar year at a time. For each year it exports that year's events through a temporary Telerik
 * grid on the UI thread and deletes them only after the export succeeds. When calendar programs
 * are dropped, PurgeOrphanedDynamicGroups receives the ids of the named programs that remain. Each
 * changed collection is saved while the Configuration flags are preserved, and the database is
 * compacted when anything was purged or the last compaction is over a year old.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using FluentDateTime;
using BRADEVAN;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace GARLALIX {
    public partial class BLEManager
    {
        /// <summary>
        /// Returns false if an archive export throws or if compaction fails. When compaction runs,
        /// its result replaces any earlier value of status.
        /// </summary>
        public bool PurgeOldData() {
            bool status = true;
            DateTime purgeBegin = Repository.Instance.Configuration.OldestRecordDate;
            DateTime purgeEnd;
            // This is the cutoff for deletion. If today falls in year Y, it is the last day of
            // Y-3, so the previous two full years and the current year are kept.
            DateTime lastDayOfLastYear = DateTime.Today.FirstDayOfYear().AddDays(-1).AddYears(-2);
            bool purged = false;

            // Each pass covers the range from purgeBegin up to the start of the next year, or up
            // to the day after the cutoff, whichever comes first. Events from one year therefore
            // land in one file.
            while (purgeBegin <= lastDayOfLastYear) {
                DateTime purgeStart = purgeBegin;
                // The file name depends only on the year. A later run that covers the rest of the
                // same year appends to the existing file.
                string filename = "Temps_" + purgeBegin.Year + ".xml";
                bool exceptionOccured = false;

                if (purgeBegin.Year < lastDayOfLastYear.Year) {
                    // purgeEnd is an exclusive bound. For a purgeBegin in year N it becomes the
                    // first day of N+1, which is also where the next pass begins.
                    purgeEnd = purgeBegin.LastDayOfYear().AddDays(1);
                }
                else {
                    purgeEnd = lastDayOfLastYear.AddDays(1);
                }

                // The grid is a WPF control, so it must be built on the dispatcher thread. Invoke
                // is synchronous, so status and exceptionOccured are already set by the closure
                // when the check after it runs.
                parentWindow.Dispatcher.Invoke(() => {
                    RadGridView gridView = CreateGridView(Schema.TTDB);

                    gridView.ItemsSource = Repository.Instance.TTDatabase.GetEvents(purgeStart, purgeEnd);

                    // All columns are made visible so the export includes every field, not just
                    // those shown by default.
                    foreach (Telerik.Windows.Controls.GridViewColumn column in gridView.Columns) {
                        if (column != null)
                            column.IsVisible = true;
                    }

                    try {
                        bool showColumnHeaders = false;
                        DirectoryInfo diArchive = new DirectoryInfo(Path.Combine(App.CommonDataPath, @"Archived_Data\"));

                        if (!diArchive.Exists) {
                            diArchive.Create();
                        }

                        string fPath = Path.Combine(App.CommonDataPath, @"Archived_Data\" + filename);
                        FileInfo f = new FileInfo(fPath);
                        // An existing archive has its read-only flag cleared so it can be appended
                        // to. Headers are written only when the file is new, so appended years
                        // don't repeat the header row.
                        if (f.Exists)
                            File.SetAttributes(fPath, File.GetAttributes(fPath) & (~FileAttributes.ReadOnly));
                        else
                            showColumnHeaders = true;

                        // FileMode.Append adds to the yearly file, and FileShare.None keeps other
                        // handles out while the export writes to it.
                        using (Stream output = new FileStream(Path.Combine(App.CommonDataPath, @"Archived_Data\" + filename), FileMode.Append, FileAccess.Write, FileShare.None)) {
                            gridView.Export(output, new GridViewExportOptions()
                            {
                                Format = ExportFormat.Csv,
                                ShowColumnHeaders = showColumnHeaders,
                                Encoding = System.Text.Encoding.UTF8
                            });
                        }

                        // The archive is marked read-only again after each successful append.
                        File.SetAttributes(Path.Combine(App.CommonDataPath, @"Archived_Data\" + filename), File.GetAttributes(Path.Combine(App.CommonDataPath, @"Archived_Data\" + filename)) | FileAttributes.ReadOnly);

                        App.Logger.Log(NLog.LogLevel.Trace, "Exported data to " + filename + " before purging.");
                    }
                    catch (Exception err) {
                        App.Logger.Log(NLog.LogLevel.Trace, "Error exporting data before purge: " + err.ToString());
                        status = false;
                        exceptionOccured = true;
                    }
                });
                // Stopping here ensures a range is never deleted from the database unless it was
                // first exported.
                if (exceptionOccured)
                    break;

                Repository.Instance.TTDatabase.DeleteOldEvents(purgeStart, purgeEnd);
                purged = true;
                purgeBegin = purgeEnd;

                // OldestRecordDate moves forward after each deleted range. An interrupted run
                // therefore resumes at the first range that has not been deleted.
                Repository.Instance.Configuration.OldestRecordDate = purgeBegin;
            }

            // purge old calendar programs
            var previousProgramCount = Repository.Instance.CalendarPrograms.Count;
            // Programs dated before the first day of the current month one year ago are dropped. A
            // new collection replaces the old instance rather than editing it in place.
            Repository.Instance.CalendarPrograms = new ObservableCollection<CalendarProgram>(Repository.Instance.CalendarPrograms.Where(prog => prog.Date >= DateTime.Today.FirstDayOfMonth().AddYears(-1)));
            if (previousProgramCount != Repository.Instance.CalendarPrograms.Count) {
                List<short> validProgIds = new List<short>(Repository.Instance.CalendarPrograms.Count);

                List<DBReadyCalendarProgram> calProgs = new List<DBReadyCalendarProgram>();
                foreach (CalendarProgram prog in Repository.Instance.CalendarPrograms) {
                    // Programs with blank names are neither saved nor counted as valid ids, so
                    // groups that point at them are purged as orphans.
                    if (!string.IsNullOrWhiteSpace(prog.Name)) {
                        calProgs.Add(new DBReadyCalendarProgram(prog));
                        validProgIds.Add(prog.SmallID);
                    }
                }
                // These three flags are captured before the save and restored after it, so saving
                // the trimmed program list leaves them unchanged.
                bool importStatus = Repository.Instance.Configuration.ImportDirty;
                bool pendingStatus = Repository.Instance.Configuration.DownloadPending;
                bool configDirtyStatus = Repository.Instance.Configuration.ConfigDirty;

                Repository.Instance.Configuration.ConfigNum -= 1;

                Repository.Instance.TTDatabase.SaveCalendarPrograms(calProgs, true);

                Repository.Instance.Configuration.ImportDirty = importStatus;
                Repository.Instance.Configuration.DownloadPending = pendingStatus;
                Repository.Instance.Configuration.ConfigDirty = configDirtyStatus;

                //purge (one item | dynamic) groups without an existing program
                PurgeOrphanedDynamicGroups(validProgIds);

                //replace bindings to CalendarPrograms with updated collections
                parentWindow.Dispatcher.Invoke(new System.Action(() => {
                    // Because CalendarPrograms is now a new instance, the schedule view on the
                    // TempTaking page is rebound to it. This is done only when that page is the
                    // one currently loaded in PageFrame.
                    if ((parentWindow.FindName("PageFrame") as System.Windows.Controls.Frame).Source.OriginalString == "TT;component/TempTaking.xaml") {
                        ((parentWindow.FindName("PageFrame") as System.Windows.Controls.Frame).NavigationService.Content as TempTaking).ProgramsScheduleView.AppointmentsSource = Repository.Instance.CalendarPrograms;
                    }
                }));
            }

            // Compaction runs after any deletion, or if the last compaction is more than a year
            // old. LastCompaction is updated only when compaction succeeds.
            if (purged || (Repository.Instance.Configuration.LastCompaction < DateTime.Today.AddYears(-1))) {
                status = Repository.Instance.TTDatabase.CompactDatabase();

                if (status)
                    Repository.Instance.Configuration.LastCompaction = DateTime.Now;
            }

            // The configuration is saved on every call, so OldestRecordDate and LastCompaction are
            // persisted even when an export failed partway through.
            Repository.Instance.TTDatabase.SaveConfiguration(Repository.Instance.Configuration);

            return status;
        }

        /// <summary>
        /// A group is kept if its ProgramID is below 5000 or appears in existingProgIds. For
        /// example, a group with ProgramID 42 always stays, while one with 5003 stays only if 5003
        /// is listed. Each collection is saved only when filtering changed its count, with
        /// ConfigDirty restored around each save and ImportDirty and DownloadPending restored at
        /// the end.
        /// </summary>
        private void PurgeOrphanedDynamicGroups(List<short> existingProgIds) {
            bool importStatus = Repository.Instance.Configuration.ImportDirty;
            bool pendingStatus = Repository.Instance.Configuration.DownloadPending;

            int originalCount = Repository.Instance.OneItemGroups.Count;
            Repository.Instance.OneItemGroups = Repository.Instance.OneItemGroups.Where(grp => grp.ProgramID < 5000 || existingProgIds.Contains(grp.ProgramID)).ToList();

            if (Repository.Instance.OneItemGroups.Count != originalCount) {
                bool configDirtyStatus = Repository.Instance.Configuration.ConfigDirty;
                Repository.Instance.Configuration.ConfigNum--;
                Repository.Instance.TTDatabase.SaveOneItemGroups(Repository.Instance.OneItemGroups, true);
                Repository.Instance.Configuration.ConfigDirty = configDirtyStatus;
            }

            originalCount = Repository.Instance.DynamicTiltGroups.Count;
            Repository.Instance.DynamicTiltGroups = Repository.Instance.DynamicTiltGroups.Where(grp => grp.ProgramID < 5000 || existingProgIds.Contains(grp.ProgramID)).ToList();

            if (Repository.Instance.DynamicTiltGroups.Count != originalCount) {
                bool configDirtyStatus = Repository.Instance.Configuration.ConfigDirty;
                Repository.Instance.Configuration.ConfigNum--;
                SaveDynamicTiltGroupsToDB(true);
                Repository.Instance.Configuration.ConfigDirty = configDirtyStatus;
            }

            originalCount = Repository.Instance.DynamicChecklists.Count;
            Repository.Instance.DynamicChecklists = Repository.Instance.DynamicChecklists.Where(grp => grp.ProgramID < 5000 || existingProgIds.Contains(grp.ProgramID)).ToList();

            if (Repository.Instance.DynamicChecklists.Count != originalCount) {
                bool configDirtyStatus = Repository.Instance.Configuration.ConfigDirty;
                Repository.Instance.Configuration.ConfigNum--;
                SaveDynamicChecklistsToDB(true);
                Repository.Instance.Configuration.ConfigDirty = configDirtyStatus;
            }

            bool referencedCookingItemRemoved = false;
            List<DBReadyDynamicCookingGroup> dbReadyGroups = new List<DBReadyDynamicCookingGroup>(originalCount);
            // Cooking groups are handled separately because removing an orphaned group also
            // removes every cooking item whose SmallID appears in that group's Items.
            foreach (DynamicCookingGroup grp in Repository.Instance.DynamicCookingGroups) {
                if (grp.ProgramID >= 5000 && !existingProgIds.Contains(grp.ProgramID)) {
                    Repository.Instance.CookingItems.RemoveAll(cItem => Array.Exists(grp.Items, id => id == cItem.SmallID));
                    referencedCookingItemRemoved = true;
                }
                else {
                    dbReadyGroups.Add(new DBReadyDynamicCookingGroup(grp));
                }
            }

            // Cooking items are saved first and then the surviving cooking groups, with ConfigNum
            // decremented before each of the two saves.
            if (referencedCookingItemRemoved) {
                Repository.Instance.DynamicCookingGroups = Repository.Instance.DynamicCookingGroups.Where(grp => grp.ProgramID < 5000 || existingProgIds.Contains(grp.ProgramID)).ToList();
                bool configDirtyStatus = Repository.Instance.Configuration.ConfigDirty;
                Repository.Instance.Configuration.ConfigNum--;
                SaveCookingItemsToDB();
                Repository.Instance.Configuration.ConfigNum--;
                Repository.Instance.TTDatabase.SaveDynamicCookingGroups(dbReadyGroups, true);
                Repository.Instance.Configuration.ConfigDirty = configDirtyStatus;
            }

            // Cooling groups follow the same filter, save and restore pattern as the one-item,
            // tilt and checklist groups above.
            originalCount = Repository.Instance.DynamicCoolingGroups.Count;
            Repository.Instance.DynamicCoolingGroups = Repository.Instance.DynamicCoolingGroups.Where(grp => grp.ProgramID < 5000 || existingProgIds.Contains(grp.ProgramID)).ToList();

            if (Repository.Instance.DynamicCoolingGroups.Count != originalCount) {
                bool configDirtyStatus = Repository.Instance.Configuration.ConfigDirty;
                Repository.Instance.Configuration.ConfigNum--;
                SaveDynamicCoolingGroupsToDB(true);
                Repository.Instance.Configuration.ConfigDirty = configDirtyStatus;
            }

            // These flags are restored once here, after every save above has run.
            Repository.Instance.Configuration.ImportDirty = importStatus;
            Repository.Instance.Configuration.DownloadPending = pendingStatus;
        }

    }
}
