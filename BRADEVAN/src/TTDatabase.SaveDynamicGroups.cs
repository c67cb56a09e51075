/*
 * Writes lists of corrective options and of dynamic checklist, cooking, cooling and tilt groups
 * into their SQL Server Compact tables by reusing the rows already stored instead of clearing each
 * table first. Every save first bumps and persists the shared configuration number; the
 * dynamic-group saves can skip this through a flag. All but the default corrective options save
 * then read the cached row count from TableRowCounts. An empty table gets a plain InsertRows call.
 * Otherwise an updatable TableDirect result set over the primary-key index overwrites rows by
 * position, then deletes surplus rows or appends surplus items, and GetTableRowCounts refreshes
 * the cache that the next save will read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using NLog;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Makes the CorrectiveOptions table match corrOptions. An item's nonzero SmallID is kept,
        /// and a zero one is replaced by an ID from the SmallIDMonitor. The return value is the
        /// numRowsInserted field plus one, but this method never sets that field itself. When the
        /// table already had enough rows, InsertRows is not called here, so the field keeps
        /// whatever value it held before.
        /// </summary>
        public int SaveCorrectiveOptions(List<DBReadyCorrectiveOption> corrOptions)
        {
            // The configuration is bumped and saved before any table write. If a later step
            // throws, the new ConfigNum is already persisted.
            Repository.Instance.Configuration.ConfigNum++;
            Repository.Instance.Configuration.ConfigDirty = true;
            SaveConfiguration(Repository.Instance.Configuration);
            SqlCeResultSet resultSet = null;
            // This is the cached count from the last GetTableRowCounts call, not a fresh query.
            // The branch chosen below depends on that cache matching the table.
            int numCorrOptions = TableRowCounts["CorrectiveOptions"];
            // One monitor serves both paths. AssignSmallIDs prepares the lists handed to
            // InsertRows, and GetNextID fills in overwritten rows whose item has SmallID 0.
            SmallIDMonitor idMonitor = new SmallIDMonitor("CorrectiveOptions", globalConn);
            // An empty table needs no result set, so every item goes straight to InsertRows. That
            // call sits outside the try, so a failure there bypasses this method's logging
            // handler.
            if (numCorrOptions == 0)
            {
                InsertRows("CorrectiveOptions", idMonitor.AssignSmallIDs(corrOptions));
            }
            else
            {
                try
                {
                    // TableDirect with IndexName opens the table in primary-key index order, and
                    // Updatable allows each row to be changed in place as it is read. Items are
                    // paired with rows by position in that order, not by key, so the stored
                    // SmallID of a row is simply replaced by its item's.
                    using (SqlCeCommand cmd = new SqlCeCommand("CorrectiveOptions", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_CorrectiveOptions" })
                    {
                        resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                        // For example, 5 stored rows and 3 items overwrite the first 3 rows in
                        // index order, and the loop after the foreach deletes the other 2.
                        if (numCorrOptions >= corrOptions.Count())
                        {
                            foreach (var i in corrOptions)
                            {
                                // If Read returns false before the list is used up, the remaining
                                // items are skipped and never written.
                                if (resultSet.Read())
                                {
                                    // A SmallID of zero counts as unassigned here, so the next ID
                                    // is taken from the monitor instead.
                                    resultSet.SetInt16(resultSet.GetOrdinal("SmallID"), ((i.SmallID != 0) ? i.SmallID : idMonitor.GetNextID()));
                                    resultSet.SetValue(resultSet.GetOrdinal("Name"), EnforceLength(i.Name));
                                    resultSet.SetBoolean(resultSet.GetOrdinal("LogEvent"), i.LogEvent);
                                    resultSet.SetBoolean(resultSet.GetOrdinal("RequireSuperPin"), i.RequireSuperPin);
                                    resultSet.SetBoolean(resultSet.GetOrdinal("ContinueSession"), i.ContinueSession);
                                    resultSet.SetByte(resultSet.GetOrdinal("Hours"), i.Hours);
                                    resultSet.SetByte(resultSet.GetOrdinal("Mins"), i.Mins);
                                    resultSet.SetBoolean(resultSet.GetOrdinal("RequireUpload"), i.RequireUpload);
                                    resultSet.SetValue(resultSet.GetOrdinal("DirectiveBelowMin"), EnforceLongLength(i.DirectiveBelowMin));
                                    resultSet.SetValue(resultSet.GetOrdinal("DirectiveAboveMax"), EnforceLongLength(i.DirectiveAboveMax));
                                    // Update commits the edited row before the next Read moves the
                                    // cursor on.
                                    resultSet.Update();
                                }
                            }
                            // After the last item is written, the cursor is on the last
                            // overwritten row. This loop therefore reaches only the leftover rows
                            // and deletes them, shrinking the table to the list's size.
                            while (resultSet.Read()) { resultSet.Delete(); }
                        }
                        else if (numCorrOptions < corrOptions.Count())
                        {
                            // The loop consumes items from the front, so it works on a copy and
                            // the caller's list stays unchanged.
                            var tempOptions = corrOptions.ToList();
                            // For example, 2 stored rows and 5 items overwrite both rows with
                            // items 0 and 1, removing each from the copy. That leaves items 2 to 4
                            // for InsertRows.
                            while (resultSet.Read())
                            {
                                resultSet.SetInt16(resultSet.GetOrdinal("SmallID"), ((tempOptions[0].SmallID != 0) ? tempOptions[0].SmallID : idMonitor.GetNextID()));
                                resultSet.SetValue(resultSet.GetOrdinal("Name"), EnforceLength(tempOptions[0].Name));
                                resultSet.SetBoolean(resultSet.GetOrdinal("LogEvent"), tempOptions[0].LogEvent);
                                resultSet.SetBoolean(resultSet.GetOrdinal("RequireSuperPin"), tempOptions[0].RequireSuperPin);
                                resultSet.SetBoolean(resultSet.GetOrdinal("ContinueSession"), tempOptions[0].ContinueSession);
                                resultSet.SetByte(resultSet.GetOrdinal("Hours"), tempOptions[0].Hours);
                                resultSet.SetByte(resultSet.GetOrdinal("Mins"), tempOptions[0].Mins);
                                resultSet.SetBoolean(resultSet.GetOrdinal("RequireUpload"), tempOptions[0].RequireUpload);
                                resultSet.SetValue(resultSet.GetOrdinal("DirectiveBelowMin"), EnforceLongLength(tempOptions[0].DirectiveBelowMin));
                                resultSet.SetValue(resultSet.GetOrdinal("DirectiveAboveMax"), EnforceLongLength(tempOptions[0].DirectiveAboveMax));
                                resultSet.Update();
                                tempOptions.RemoveAt(0);
                            }
                            // The leftover items are inserted while the result set is still open.
                            // It is closed only in the finally block.
                            InsertRows("CorrectiveOptions", idMonitor.AssignSmallIDs(tempOptions));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the exception at Trace level, prefixed with the current version number,
                    // then rethrows so the caller still receives the original exception.
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    // Closes the result set only if ExecuteResultSet got far enough to assign it.
                    // The using block disposes the command.
                    resultSet?.Close();
                }
            }
            // Refreshes TableRowCounts so the next save of any table branches on current counts.
            GetTableRowCounts();
            return (numRowsInserted + 1);
        }

        /// <summary>
        /// Overwrites the stored default corrective options row by row in primary-key order. It
        /// never inserts or deletes, so items beyond the existing row count are dropped and extra
        /// stored rows keep their old values. SmallID is written exactly as given, with no monitor
        /// fallback. RequireUpload is not written, and TableRowCounts is not refreshed afterward.
        /// </summary>
        public int SaveDefaultCorrectiveOptions(List<DBReadyCorrectiveOption> corrOptions)
        {
            // This bump always runs. Unlike the dynamic-group saves, there is no flag to skip it.
            Repository.Instance.Configuration.ConfigNum++;
            Repository.Instance.Configuration.ConfigDirty = true;
            SaveConfiguration(Repository.Instance.Configuration);
            SqlCeResultSet resultSet = null;
            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("DefaultCorrectiveOptions", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_DefaultCorrectiveOptions" })
                {
                    // There is no empty-table branch here. With no stored rows, the first Read
                    // fails and nothing is written.
                    resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                    foreach (var i in corrOptions)
                    {
                        // A false Read means the table has no more rows, and every later item is
                        // passed over.
                        if (resultSet.Read())
                        {
                            resultSet.SetInt16(resultSet.GetOrdinal("SmallID"), i.SmallID);
                            resultSet.SetValue(resultSet.GetOrdinal("Name"), EnforceLength(i.Name));
                            resultSet.SetBoolean(resultSet.GetOrdinal("LogEvent"), i.LogEvent);
                            resultSet.SetBoolean(resultSet.GetOrdinal("RequireSuperPin"), i.RequireSuperPin);
                            resultSet.SetBoolean(resultSet.GetOrdinal("ContinueSession"), i.ContinueSession);
                            resultSet.SetByte(resultSet.GetOrdinal("Hours"), i.Hours);
                            resultSet.SetByte(resultSet.GetOrdinal("Mins"), i.Mins);
                            resultSet.SetValue(resultSet.GetOrdinal("DirectiveBelowMin"), EnforceLongLength(i.DirectiveBelowMin));
                            resultSet.SetValue(resultSet.GetOrdinal("DirectiveAboveMax"), EnforceLongLength(i.DirectiveAboveMax));
                            resultSet.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                throw;
            }
            finally
            {
                // The same cleanup applies here: the result set is closed only if it was opened,
                // even when an exception is rethrown.
                resultSet?.Close();
            }
            return (numRowsInserted + 1);
        }

        /// <summary>
        /// Saves dynamic checklists with the same overwrite, delete or append scheme as
        /// SaveCorrectiveOptions. Each item's ProgramID is copied as is, and lists go to InsertRows
        /// without any ID assignment. Passing setConfigDirty as false skips the configuration bump,
        /// so several saves can share one ConfigNum change.
        /// </summary>
        public int SaveDynamicChecklists(List<DBReadyDynamicChecklist> dynamicChecklists, bool setConfigDirty = true)
        {
            if (setConfigDirty)
            {
                Repository.Instance.Configuration.ConfigNum++;
                Repository.Instance.Configuration.ConfigDirty = true;
                SaveConfiguration(Repository.Instance.Configuration);
            }
            SqlCeResultSet resultSet = null;
            // The branch is chosen from the cached count, so it relies on GetTableRowCounts having
            // run since the table last changed.
            int numDynamicChecklists = TableRowCounts["DynamicChecklists"];
            if (numDynamicChecklists == 0)
            {
                InsertRows("DynamicChecklists", dynamicChecklists);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("DynamicChecklists", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_DynamicChecklists" })
                    {
                        resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                        // Equal counts take this branch. Every row is overwritten and the delete
                        // loop then finds nothing left.
                        if (numDynamicChecklists >= dynamicChecklists.Count())
                        {
                            foreach (var i in dynamicChecklists)
                            {
                                if (resultSet.Read())
                                {
                                    resultSet.SetInt16(resultSet.GetOrdinal("ProgramID"), i.ProgramID);
                                    // Items is stored as raw bytes. A null or empty array is
                                    // written with a null buffer and zero length, which avoids
                                    // reading Length on a null array.
                                    if (i.Items != null && i.Items.Length > 0)
                                    {
                                        resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, i.Items, 0, i.Items.Length);
                                    }
                                    else resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);

                                    resultSet.Update();
                                }
                            }
                            // Leftover rows beyond the list's length are removed, so a shorter
                            // list shrinks the table.
                            while (resultSet.Read()) { resultSet.Delete(); }
                        }
                        else if (numDynamicChecklists < dynamicChecklists.Count())
                        {
                            // This copy is consumed from index 0 as rows are overwritten, leaving
                            // only the unmatched tail for InsertRows.
                            var tempChecklists = dynamicChecklists.ToList();
                            while (resultSet.Read())
                            {
                                resultSet.SetInt16(resultSet.GetOrdinal("ProgramID"), tempChecklists[0].ProgramID);
                                if (tempChecklists[0].Items != null && tempChecklists[0].Items.Length > 0)
                                {
                                    resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, tempChecklists[0].Items, 0, tempChecklists[0].Items.Length);
                                }
                                else resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);
                                resultSet.Update();

                                tempChecklists.RemoveAt(0);

                            }
                            // The tail is appended while the result set is still open. For
                            // example, 3 stored rows and 4 checklists leave exactly one checklist
                            // to insert here.
                            InsertRows("DynamicChecklists", tempChecklists);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    resultSet?.Close();
                }
            }
            // Recounts the tables so the next call branches on the new row count.
            GetTableRowCounts();
            return (numRowsInserted + 1);
        }

        /// <summary>
        /// Saves the DynamicCookingGroups table using the checklist scheme. Each row holds only the
        /// ProgramID and the Items byte array.
        /// </summary>
        public int SaveDynamicCookingGroups(List<DBReadyDynamicCookingGroup> dynamicCookingGroups, bool setConfigDirty = true)
        {
            if (setConfigDirty)
            {
                Repository.Instance.Configuration.ConfigNum++;
                Repository.Instance.Configuration.ConfigDirty = true;
                SaveConfiguration(Repository.Instance.Configuration);
            }
            SqlCeResultSet resultSet = null;
            int numDynamicCookingGroups = TableRowCounts["DynamicCookingGroups"];
            if (numDynamicCookingGroups == 0)
            {
                InsertRows("DynamicCookingGroups", dynamicCookingGroups);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("DynamicCookingGroups", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_DynamicCookingGroups" })
                    {
                        resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                        // For example, 4 stored rows and 4 groups overwrite all four rows, and no
                        // delete happens.
                        if (numDynamicCookingGroups >= dynamicCookingGroups.Count())
                        {
                            foreach (var i in dynamicCookingGroups)
                            {
                                if (resultSet.Read())
                                {
                                    resultSet.SetInt16(resultSet.GetOrdinal("ProgramID"), i.ProgramID);
                                    // A null and an empty Items array both take the zero-length
                                    // write below.
                                    if (i.Items != null && i.Items.Length > 0)
                                    {
                                        resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, i.Items, 0, i.Items.Length);
                                    }
                                    else resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);

                                    resultSet.Update();
                                }
                            }
                            // Deletes the stored rows left after the last group, if any.
                            while (resultSet.Read()) { resultSet.Delete(); }
                        }
                        else if (numDynamicCookingGroups < dynamicCookingGroups.Count())
                        {
                            // The caller's list stays untouched, and this copy shrinks by one each
                            // time a row is overwritten.
                            var tempCookingGroups = dynamicCookingGroups.ToList();
                            while (resultSet.Read())
                            {
                                resultSet.SetInt16(resultSet.GetOrdinal("ProgramID"), tempCookingGroups[0].ProgramID);
                                if (tempCookingGroups[0].Items != null && tempCookingGroups[0].Items.Length > 0)
                                {
                                    resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, tempCookingGroups[0].Items, 0, tempCookingGroups[0].Items.Length);
                                }
                                else resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);
                                resultSet.Update();

                                tempCookingGroups.RemoveAt(0);

                            }
                            // Whatever the existing rows could not hold is inserted as new rows.
                            InsertRows("DynamicCookingGroups", tempCookingGroups);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    resultSet?.Close();
                }
            }
            GetTableRowCounts();
            return (numRowsInserted + 1);
        }

        /// <summary>
        /// Saves the DynamicCoolingGroups table using the checklist scheme. Besides ProgramID and
        /// Items, each row carries a byte food temperature, three float temperatures, and stage-one
        /// and total durations split into hour and minute bytes.
        /// </summary>
        public int SaveDynamicCoolingGroups(List<DBReadyDynamicCoolingGroup> dynamicCoolingGroups, bool setConfigDirty = true)
        {
            if (setConfigDirty)
            {
                Repository.Instance.Configuration.ConfigNum++;
                Repository.Instance.Configuration.ConfigDirty = true;
                SaveConfiguration(Repository.Instance.Configuration);
            }
            SqlCeResultSet resultSet = null;
            int numDynamicCoolingGroups = TableRowCounts["DynamicCoolingGroups"];
            if (numDynamicCoolingGroups == 0)
            {
                InsertRows("DynamicCoolingGroups", dynamicCoolingGroups);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("DynamicCoolingGroups", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_DynamicCoolingGroups" })
                    {
                        resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                        if (numDynamicCoolingGroups >= dynamicCoolingGroups.Count())
                        {
                            foreach (var i in dynamicCoolingGroups)
                            {
                                // Groups are matched to stored rows purely by position in
                                // PK_DynamicCoolingGroups order.
                                if (resultSet.Read())
                                {
                                    resultSet.SetInt16(resultSet.GetOrdinal("ProgramID"), i.ProgramID);
                                    resultSet.SetByte(resultSet.GetOrdinal("FoodTemp"), i.FoodTemp);
                                    resultSet.SetFloat(resultSet.GetOrdinal("MinStartTemp"), i.MinStartTemp);
                                    resultSet.SetFloat(resultSet.GetOrdinal("Stage1Temp"), i.Stage1Temp);
                                    resultSet.SetFloat(resultSet.GetOrdinal("FinalTemp"), i.FinalTemp);
                                    // The hour and minute fields are written with SetByte, so each
                                    // stored value lies in 0 to 255.
                                    resultSet.SetByte(resultSet.GetOrdinal("Stage1Hours"), i.Stage1Hours);
                                    resultSet.SetByte(resultSet.GetOrdinal("Stage1Mins"), i.Stage1Mins);
                                    resultSet.SetByte(resultSet.GetOrdinal("TotalHours"), i.TotalHours);
                                    resultSet.SetByte(resultSet.GetOrdinal("TotalMins"), i.TotalMins);
                                    if (i.Items != null && i.Items.Length > 0)
                                    {
                                        resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, i.Items, 0, i.Items.Length);
                                    }
                                    else resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);

                                    resultSet.Update();
                                }
                            }
                            // Rows past the last written group are deleted.
                            while (resultSet.Read()) { resultSet.Delete(); }
                        }
                        else if (numDynamicCoolingGroups < dynamicCoolingGroups.Count())
                        {
                            // The copy lets the front-removal loop run without changing the
                            // caller's list.
                            var tempCoolingGroups = dynamicCoolingGroups.ToList();
                            while (resultSet.Read())
                            {
                                resultSet.SetInt16(resultSet.GetOrdinal("ProgramID"), tempCoolingGroups[0].ProgramID);
                                resultSet.SetByte(resultSet.GetOrdinal("FoodTemp"), tempCoolingGroups[0].FoodTemp);
                                resultSet.SetFloat(resultSet.GetOrdinal("MinStartTemp"), tempCoolingGroups[0].MinStartTemp);
                                resultSet.SetFloat(resultSet.GetOrdinal("Stage1Temp"), tempCoolingGroups[0].Stage1Temp);
                                resultSet.SetFloat(resultSet.GetOrdinal("FinalTemp"), tempCoolingGroups[0].FinalTemp);
                                resultSet.SetByte(resultSet.GetOrdinal("Stage1Hours"), tempCoolingGroups[0].Stage1Hours);
                                resultSet.SetByte(resultSet.GetOrdinal("Stage1Mins"), tempCoolingGroups[0].Stage1Mins);
                                resultSet.SetByte(resultSet.GetOrdinal("TotalHours"), tempCoolingGroups[0].TotalHours);
                                resultSet.SetByte(resultSet.GetOrdinal("TotalMins"), tempCoolingGroups[0].TotalMins);
                                if (tempCoolingGroups[0].Items != null && tempCoolingGroups[0].Items.Length > 0)
                                {
                                    resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, tempCoolingGroups[0].Items, 0, tempCoolingGroups[0].Items.Length);
                                }
                                else resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);
                                resultSet.Update();

                                tempCoolingGroups.RemoveAt(0);

                            }
                            // The groups not placed into existing rows are appended here.
                            InsertRows("DynamicCoolingGroups", tempCoolingGroups);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The version-prefixed trace entry is written before the rethrow, so the
                    // caller still gets the exception.
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    resultSet?.Close();
                }
            }
            GetTableRowCounts();
            return (numRowsInserted + 1);
        }

        /// <summary>
        /// Saves the DynamicTiltGroups table using the checklist scheme. Before Items, each row
        /// stores a float range for the initial temperature, an hour and minute duration, a flag
        /// for temperature reminders and the reminder interval in minutes.
        /// </summary>
        public int SaveDynamicTiltGroups(List<DBReadyDynamicTiltGroup> dynamicTiltGroups, bool setConfigDirty = true)
        {
            if (setConfigDirty)
            {
                Repository.Instance.Configuration.ConfigNum++;
                Repository.Instance.Configuration.ConfigDirty = true;
                SaveConfiguration(Repository.Instance.Configuration);
            }
            SqlCeResultSet resultSet = null;
            int numDynamicTiltGroups = TableRowCounts["DynamicTiltGroups"];
            if (numDynamicTiltGroups == 0)
            {
                InsertRows("DynamicTiltGroups", dynamicTiltGroups);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("DynamicTiltGroups", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_DynamicTiltGroups" })
                    {
                        resultSet = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                        if (numDynamicTiltGroups >= dynamicTiltGroups.Count())
                        {
                            foreach (var i in dynamicTiltGroups)
                            {
                                if (resultSet.Read())
                                {
                                    resultSet.SetInt16(resultSet.GetOrdinal("ProgramID"), i.ProgramID);
                                    resultSet.SetFloat(resultSet.GetOrdinal("MinInitialTemp"), i.MinInitialTemp);
                                    resultSet.SetFloat(resultSet.GetOrdinal("MaxInitialTemp"), i.MaxInitialTemp);
                                    resultSet.SetByte(resultSet.GetOrdinal("Hours"), i.Hours);
                                    resultSet.SetByte(resultSet.GetOrdinal("Mins"), i.Mins);
                                    resultSet.SetBoolean(resultSet.GetOrdinal("EnableTempReminders"), i.EnableTempReminders);
                                    // TempReminderMins is written as a 16-bit value, while Hours
                                    // and Mins above are single bytes.
                                    resultSet.SetInt16(resultSet.GetOrdinal("TempReminderMins"), i.TempReminderMins);
                                    if (i.Items != null && i.Items.Length > 0)
                                    {
                                        resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, i.Items, 0, i.Items.Length);
                                    }
                                    else resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);
                                    resultSet.Update();
                                }
                            }
                            // With fewer groups than stored rows, this loop deletes the surplus
                            // rows.
                            while (resultSet.Read()) { resultSet.Delete(); }
                        }
                        else if (numDynamicTiltGroups < dynamicTiltGroups.Count())
                        {
                            var tempTiltGroups = dynamicTiltGroups.ToList();
                            // Each stored row receives the group currently at index 0 of the copy.
                            // That group is then removed, so the copy ends holding only the groups
                            // that had no row.
                            while (resultSet.Read())
                            {
                                resultSet.SetInt16(resultSet.GetOrdinal("ProgramID"), tempTiltGroups[0].ProgramID);
                                resultSet.SetFloat(resultSet.GetOrdinal("MinInitialTemp"), tempTiltGroups[0].MinInitialTemp);
                                resultSet.SetFloat(resultSet.GetOrdinal("MaxInitialTemp"), tempTiltGroups[0].MaxInitialTemp);
                                resultSet.SetByte(resultSet.GetOrdinal("Hours"), tempTiltGroups[0].Hours);
                                resultSet.SetByte(resultSet.GetOrdinal("Mins"), tempTiltGroups[0].Mins);
                                resultSet.SetBoolean(resultSet.GetOrdinal("EnableTempReminders"), tempTiltGroups[0].EnableTempReminders);
                                resultSet.SetInt16(resultSet.GetOrdinal("TempReminderMins"), tempTiltGroups[0].TempReminderMins);
                                if (tempTiltGroups[0].Items != null && tempTiltGroups[0].Items.Length > 0)
                                {
                                    resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, tempTiltGroups[0].Items, 0, tempTiltGroups[0].Items.Length);
                                }
                                else resultSet.SetBytes(resultSet.GetOrdinal("Items"), 0, null, 0, 0);
                                resultSet.Update();

                                tempTiltGroups.RemoveAt(0);
                            }
                            // The remaining groups are inserted. With equal counts, this branch is
                            // not taken and nothing is inserted.
                            InsertRows("DynamicTiltGroups", tempTiltGroups);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    resultSet?.Close();
                }
            }
            // Row counts are reloaded so TableRowCounts reflects the deletes and inserts made
            // above.
            GetTableRowCounts();
            return (numRowsInserted + 1);
        }

    }
}
