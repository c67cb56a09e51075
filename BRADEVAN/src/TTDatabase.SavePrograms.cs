/*
 * Writes lists of printers, programs and program groups into local SQL Server Compact tables by
 * reusing the rows already there in primary-key order, and inserts or updates a single report
 * template by its ID. The three list saves follow one pattern. A cached count from TableRowCounts
 * chooses the path: a plain InsertRows for an empty table, an overwrite-then-delete pass when the
 * table holds at least as many rows as the list, or an overwrite-then-insert pass when it holds
 * fewer. Each opens an updatable, scrollable TableDirect result set on the shared globalConn, logs
 * and rethrows failures, closes the result set in finally, refreshes the cached counts and returns
 * numRowsInserted plus one. The program and group saves first bump and persist the configuration
 * number and dirty flag, while the template save only sets ImportDirty.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System;
using System.Data;
using System.Linq;
using NLog;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Makes the Printers table hold the given list by position. For example, with 5 stored
        /// rows and 3 printers, the first three rows in PK_Printers order are overwritten and the
        /// last two deleted. With 2 stored rows and 5 printers, both rows are overwritten and the
        /// other 3 printers are inserted. An empty list against a non-empty table deletes every
        /// row.
        /// </summary>
        public int SavePrinters(List<DBReadyPrinter> printers)
        {
            SqlCeResultSet printersTable = null;
            // The count comes from the cached TableRowCounts dictionary rather than a live query,
            // so the branch chosen below depends on that cache matching the table; each path
            // refreshes it with GetTableRowCounts before returning.
            int printerRowsInDB = TableRowCounts["Printers"];
            if (printerRowsInDB == 0)
            {
                // On this path no result set is opened and InsertRows runs outside the try, so a
                // failure here propagates without the Trace log written by the catch below.
                InsertRows("Printers", printers);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("Printers", globalConn))
                    {
                        // TableDirect with IndexName opens the table itself ordered by its
                        // primary-key index, so each Read steps to the next row in key order and
                        // the i-th list item lands on the i-th stored row.
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_Printers";
                        printersTable = cmd.ExecuteResultSet(
                            ResultSetOptions.Updatable |
                            ResultSetOptions.Scrollable);

                        // In this scenario, the DB holds at least as many rows as the list passed in, so we overwrite rows and delete the leftovers

                        if (printerRowsInDB >= printers.Count())
                        {
                            foreach (DBReadyPrinter item in printers)
                            {
                                // Read advances to the next stored row; if it returns false, this
                                // item is simply not written.
                                if (printersTable.Read())
                                {
                                    // MacAddr is passed through EnforceLength with a limit of 12
                                    // before it is stored.
                                    printersTable.SetValue(printersTable.GetOrdinal("MacAddr"), EnforceLength(item.MacAddr, 12));
                                    printersTable.SetByte(printersTable.GetOrdinal("PaperType"), item.PaperType);
                                    printersTable.SetByte(printersTable.GetOrdinal("HorizontalAlign"), item.HorizontalAlign);
                                    printersTable.SetByte(printersTable.GetOrdinal("VerticalAlign"), item.VerticalAlign);
                                    printersTable.SetByte(printersTable.GetOrdinal("Darkness"), item.Darkness);
                                    printersTable.SetByte(printersTable.GetOrdinal("Speed"), item.Speed);
                                    // Update commits the columns set on the current row before
                                    // Read moves on; without it the Set calls would not reach the
                                    // table.
                                    printersTable.Update();
                                }
                            }
                            // Any rows left after the last list item are deleted. For example, 5
                            // rows and 3 items leave rows 4 and 5 to be removed here.
                            while (printersTable.Read())
                            {
                                printersTable.Delete();
                            }
                        }
                        //In this scenario, we overwrite every row already in the DB, then insert the remaining new rows
                        else if (printerRowsInDB < printers.Count())
                        {
                            // ToList makes a new list, so RemoveAt(0) can consume items as rows
                            // are overwritten without altering the caller's list; after the loop
                            // it holds only the items that had no row to reuse.
                            List<DBReadyPrinter> printersList = printers.ToList<DBReadyPrinter>();
                            while (printersTable.Read())
                            {
                                // Index 0 is always the next unwritten item, because the previous
                                // pass removed the one it had just written.
                                printersTable.SetValue(printersTable.GetOrdinal("MacAddr"), printersList[0].MacAddr);
                                printersTable.SetByte(printersTable.GetOrdinal("PaperType"), printersList[0].PaperType);
                                printersTable.SetByte(printersTable.GetOrdinal("HorizontalAlign"), printersList[0].HorizontalAlign);
                                printersTable.SetByte(printersTable.GetOrdinal("VerticalAlign"), printersList[0].VerticalAlign);
                                printersTable.SetByte(printersTable.GetOrdinal("Darkness"), printersList[0].Darkness);
                                printersTable.SetByte(printersTable.GetOrdinal("Speed"), printersList[0].Speed);
                                printersTable.Update();
                                printersList.RemoveAt(0);
                            }
                            // With 2 stored rows and 5 printers, the 3 items still in printersList
                            // are inserted as new rows here.
                            InsertRows("Printers", printersList);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while updating is logged at Trace level, prefixed with the
                    // current version number, and then rethrown unchanged so the caller still
                    // receives the original exception.
                    logger.Log(LogLevel.Trace, $"{Repository.Instance.Configuration.GetCurrentVersionNum()}  –  {ex.ToString()}");
                    throw;
                }
                finally
                {
                    // The close runs on both success and failure; printersTable stays null if
                    // ExecuteResultSet threw before assigning it.
                    if (printersTable != null) printersTable.Close();
                }
            }
            GetTableRowCounts(); // refresh table counts before returning so we have up to date info
            // This method never assigns numRowsInserted itself, so on the overwrite-only path the
            // value returned reflects whatever that field already held, plus one.
            return numRowsInserted + 1; // attempting to prevent 0, because if the ID is 0 it doesn't apply in the Import process iteration
        }

        /// <summary>
        /// Applies the same positional replace as SavePrinters to the Programs table, including the
        /// binary ProgramElements and ReminderAlarms columns. Passing setConfigDirty as false skips
        /// the configuration bump and leaves ConfigNum and ConfigDirty untouched.
        /// </summary>
        public int SavePrograms(List<DBReadyProgram> programs, bool setConfigDirty = true)
        {
            if (setConfigDirty)
            {
                // ConfigNum is incremented and saved through SaveConfiguration before any program
                // row is touched, so the configuration change is persisted even if the table write
                // below throws.
                Repository.Instance.Configuration.ConfigNum++;
                Repository.Instance.Configuration.ConfigDirty = true;
                SaveConfiguration(Repository.Instance.Configuration);
            }

            SqlCeResultSet programsTable = null;
            // An empty Programs table takes the InsertRows path, and any other count opens the
            // result set, as with printers.
            int programRowsInDB = TableRowCounts["Programs"];
            if (programRowsInDB == 0)
            {
                InsertRows("Programs", programs);
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("Programs", globalConn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_Programs";
                        programsTable = cmd.ExecuteResultSet(
                            ResultSetOptions.Updatable |
                            ResultSetOptions.Scrollable);


                        // In this scenario, the DB holds at least as many rows as the list passed in, so we overwrite rows and delete the leftovers
                        if (programRowsInDB >= programs.Count())
                        {
                            // Each program overwrites the next row in PK_Programs order; the loop
                            // ends when the list is exhausted, even if stored rows remain.
                            foreach (DBReadyProgram program in programs)
                            {
                                if (programsTable.Read())
                                {
                                    // SmallID and GroupID are written as 16-bit values and are
                                    // copied as given, with no ID assignment, unlike the
                                    // program-group save.
                                    programsTable.SetInt16(programsTable.GetOrdinal("SmallID"), program.SmallID);
                                    // Name goes through EnforceLength with its default limit,
                                    // unlike the explicit 12 used for MacAddr.
                                    programsTable.SetValue(programsTable.GetOrdinal("Name"), EnforceLength(program.Name));
                                    programsTable.SetBoolean(programsTable.GetOrdinal("Load"), program.Load);
                                    programsTable.SetBoolean(programsTable.GetOrdinal("CheckOffItems"), program.CheckOffItems);
                                    programsTable.SetBoolean(programsTable.GetOrdinal("AutoReset"), program.AutoReset);
                                    programsTable.SetByte(programsTable.GetOrdinal("ProgramMemberType"), program.ProgramMemberType);
                                    // Must set to an empty array in this case (a no data scenario)
                                    if (program.ProgramElements != null && program.ProgramElements.Length != 0)
                                        programsTable.SetBytes(programsTable.GetOrdinal("ProgramElements"), 0, program.ProgramElements, 0, program.ProgramElements.Length);
                                    else
                                        programsTable.SetBytes(programsTable.GetOrdinal("ProgramElements"), 0, null, 0, 0);
                                    // Must set to an empty array in this case (a no data scenario)
                                    if (program.ReminderAlarms != null && program.ReminderAlarms.Length != 0)
                                        programsTable.SetBytes(programsTable.GetOrdinal("ReminderAlarms"), 0, program.ReminderAlarms, 0, program.ReminderAlarms.Length);
                                    else
                                        programsTable.SetBytes(programsTable.GetOrdinal("ReminderAlarms"), 0, null, 0, 0);
                                    // GroupID is the last column set, so Update on the next line
                                    // commits the whole row at once.
                                    programsTable.SetInt16(programsTable.GetOrdinal("GroupID"), program.GroupID);
                                    programsTable.Update();
                                }
                            }
                            // Rows beyond the list's length are deleted one by one, so an empty
                            // programs list against a populated table clears it.
                            while (programsTable.Read())
                            {
                                programsTable.Delete();
                            }
                        }
                        //In this scenario, we overwrite every row already in the DB, then insert the remaining new rows
                        else if (programRowsInDB < programs.Count())
                        {
                            // This copy is consumed from the front as rows are overwritten;
                            // whatever is left afterwards has no existing row.
                            List<DBReadyProgram> progList = programs.ToList<DBReadyProgram>();
                            while (programsTable.Read())
                            {
                                programsTable.SetInt16(programsTable.GetOrdinal("SmallID"), progList[0].SmallID);
                                programsTable.SetValue(programsTable.GetOrdinal("Name"), EnforceLength(progList[0].Name));
                                programsTable.SetBoolean(programsTable.GetOrdinal("Load"), progList[0].Load);
                                programsTable.SetBoolean(programsTable.GetOrdinal("CheckOffItems"), progList[0].CheckOffItems);
                                programsTable.SetBoolean(programsTable.GetOrdinal("AutoReset"), progList[0].AutoReset);
                                programsTable.SetByte(programsTable.GetOrdinal("ProgramMemberType"), progList[0].ProgramMemberType);
                                // When an array is null or empty, a zero-length SetBytes with a
                                // null buffer is written in place of the array data, matching the
                                // overwrite path above.
                                if (progList[0].ProgramElements != null && progList[0].ProgramElements.Length != 0)
                                    programsTable.SetBytes(programsTable.GetOrdinal("ProgramElements"), 0, progList[0].ProgramElements, 0, progList[0].ProgramElements.Length);
                                else
                                    programsTable.SetBytes(programsTable.GetOrdinal("ProgramElements"), 0, null, 0, 0);
                                if (progList[0].ReminderAlarms != null && progList[0].ReminderAlarms.Length != 0)
                                    programsTable.SetBytes(programsTable.GetOrdinal("ReminderAlarms"), 0, progList[0].ReminderAlarms, 0, progList[0].ReminderAlarms.Length);
                                else
                                    programsTable.SetBytes(programsTable.GetOrdinal("ReminderAlarms"), 0, null, 0, 0);
                                programsTable.SetInt16(programsTable.GetOrdinal("GroupID"), progList[0].GroupID);
                                programsTable.Update();
                                progList.RemoveAt(0);
                            }
                            // For example, 3 stored rows and 4 programs leave one program in
                            // progList to be inserted as a new row.
                            InsertRows("Programs", progList);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged at Trace with the version number and rethrown, so the
                    // caller sees the original exception after the result set is closed in
                    // finally.
                    logger.Log(LogLevel.Trace, $"{Repository.Instance.Configuration.GetCurrentVersionNum()}  –  {ex.ToString()}");
                    throw;
                }
                finally
                {
                    // This runs on every outcome and releases the updatable result set on
                    // globalConn before the counts are refreshed.
                    if (programsTable != null) programsTable.Close();
                }
            }
            GetTableRowCounts(); // refresh table counts before returning so we have up to date info
            // As with printers, numRowsInserted is read here but not assigned by this method.
            return numRowsInserted + 1; // attempting to prevent 0, because if the ID is 0 it doesn't apply in the Import process iteration
        }

        // This method handles the direct insertion/update into the ProgramGroups
        public int SaveProgramGroups(List<ProgramGroup> groups)
        {
            // Unlike SavePrograms, this method has no flag and always bumps ConfigNum, marks the
            // configuration dirty and saves it before writing groups.
            Repository.Instance.Configuration.ConfigNum++;
            Repository.Instance.Configuration.ConfigDirty = true;
            SaveConfiguration(Repository.Instance.Configuration);

            SqlCeResultSet groupsTable = null;
            int groupRowsInDB = TableRowCounts["ProgramGroups"];
            // A single monitor serves both the overwrite and insert paths, so the IDs from
            // GetNextID and AssignSmallIDs in one call come from the same instance.
            SmallIDMonitor monitor = new SmallIDMonitor("ProgramGroups", globalConn);
            if (groupRowsInDB == 0)
            {
                // On an empty table, every group is passed through AssignSmallIDs before
                // insertion, rather than being checked for a zero SmallID one by one.
                InsertRows("ProgramGroups", monitor.AssignSmallIDs(groups));
            }
            else
            {
                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand("ProgramGroups", globalConn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_ProgramGroups";
                        groupsTable = cmd.ExecuteResultSet(
                            ResultSetOptions.Updatable |
                            ResultSetOptions.Scrollable);

                        // In this scenario, the DB holds at least as many rows as the list passed in, so we overwrite rows and delete the leftovers

                        if (groupRowsInDB >= groups.Count())
                        {
                            foreach (ProgramGroup group in groups)
                            {
                                if (groupsTable.Read())
                                {
                                    // A SmallID of 0 is treated as unassigned and replaced by
                                    // monitor.GetNextID(). For example, a group with SmallID 7
                                    // keeps 7, while one with 0 takes the monitor's next ID.
                                    groupsTable.SetInt16(groupsTable.GetOrdinal("SmallID"), (group.SmallID != 0 ? group.SmallID : monitor.GetNextID()));
                                    groupsTable.SetValue(groupsTable.GetOrdinal("Name"), EnforceLength(group.Name));
                                    groupsTable.SetBoolean(groupsTable.GetOrdinal("LoadOnAllUnits"), group.LoadOnAllUnits);
                                    // UnitSerialNums is stored through SetValue as given, with no
                                    // EnforceLength call, unlike Name.
                                    groupsTable.SetValue(groupsTable.GetOrdinal("UnitSerialNums"), group.UnitSerialNums);
                                    groupsTable.Update();
                                }
                            }
                            // Rows beyond the number of groups are deleted, so the table ends with
                            // one row per group.
                            while (groupsTable.Read())
                            {
                                groupsTable.Delete();
                            }
                        }
                        //In this scenario, we overwrite every row already in the DB, then insert the remaining new rows
                        else if (groupRowsInDB < groups.Count())
                        {
                            // The copy shrinks from the front as rows are reused, and the caller's
                            // groups list is left unchanged.
                            List<ProgramGroup> groupList = groups.ToList<ProgramGroup>();
                            while (groupsTable.Read())
                            {
                                // The zero-means-unassigned rule applies here too, so an
                                // overwritten row never receives SmallID 0 from the list.
                                groupsTable.SetInt16(groupsTable.GetOrdinal("SmallID"), (groupList[0].SmallID != 0 ? groupList[0].SmallID : monitor.GetNextID()));
                                groupsTable.SetValue(groupsTable.GetOrdinal("Name"), EnforceLength(groupList[0].Name));
                                groupsTable.SetBoolean(groupsTable.GetOrdinal("LoadOnAllUnits"), groupList[0].LoadOnAllUnits);
                                groupsTable.SetValue(groupsTable.GetOrdinal("UnitSerialNums"), groupList[0].UnitSerialNums);
                                groupsTable.Update();
                                groupList.RemoveAt(0);
                            }
                            // Groups that had no row to reuse receive SmallIDs from the same
                            // monitor before InsertRows writes them.
                            InsertRows("ProgramGroups", monitor.AssignSmallIDs(groupList));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log entry carries the version number and the full exception text, and
                    // throw rethrows the original exception.
                    logger.Log(LogLevel.Trace, $"{Repository.Instance.Configuration.GetCurrentVersionNum()}  –  {ex.ToString()}");
                    throw;
                }
                finally
                {
                    // The result set is closed whether the overwrite succeeded or threw.
                    if (groupsTable != null) groupsTable.Close();
                }
            }
            // The counts are refreshed so the next save reads the ProgramGroups row count after
            // these inserts and deletes.
            GetTableRowCounts(); // refresh table counts before returning so we have up to date info
            return numRowsInserted + 1; // attempting to prevent 0, because if the ID is 0 it doesn't apply in the Import process iteration
        }

        /// <summary>
        /// Inserts or updates one report template keyed by temp.ID. If a row with that key exists,
        /// every column except the ID is overwritten in place; otherwise the template is inserted
        /// with a SmallID from SmallIDMonitor2. Unlike the list saves, no rows are deleted and
        /// there is no branch on TableRowCounts.
        /// </summary>
        public int SaveReportTemplate(DBReadyReportTemplate temp)
        {
            // Only the in-memory ImportDirty flag is set; SaveConfiguration is not called and
            // ConfigNum is not changed here.
            Repository.Instance.Configuration.ImportDirty = true;
            SqlCeResultSet tempsTable = null;
            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("ReportTemplates", globalConn))
                {
                    cmd.CommandType = CommandType.TableDirect;
                    cmd.IndexName = "PK_ReportTemplates";
                    // SetRange with DbRangeOptions.Match limits the result set to rows whose
                    // PK_ReportTemplates key equals temp.ID, so the single Read below tells
                    // whether the template already exists.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { temp.ID }, null);
                    tempsTable = cmd.ExecuteResultSet(
                        ResultSetOptions.Updatable |
                        ResultSetOptions.Scrollable);

                    // A match was found, so overwrite that row
                    if (tempsTable.Read())
                    {
                        // No need to check length of name or type for time, date or EventNum fields since they're all restricted field types

                        //temp.ID has to remain, because all the ID's across #### of devices need to be the same
                        tempsTable.SetValue(tempsTable.GetOrdinal("Name"), temp.Name);
                        // The flags and BaseTypeID are copied straight from temp, with no checks.
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("AutoSave"), temp.AutoSave);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("AutoEmail"), temp.AutoEmail);
                        tempsTable.SetByte(tempsTable.GetOrdinal("BaseTypeID"), temp.BaseTypeID);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("GroupEvents"), temp.GroupEvents);

                        // Must set to an empty array in this case (a no data scenario)
                        if (temp.FilterSettings != null && temp.FilterSettings.Length != 0)
                            tempsTable.SetBytes(tempsTable.GetOrdinal("FilterSettings"), 0, temp.FilterSettings, 0, temp.FilterSettings.Length);
                        else
                            tempsTable.SetValue(tempsTable.GetOrdinal("FilterSettings"), null);

                        // From here the columns come in pairs: a byte Index for the column's
                        // position and a Visible flag. Each pair is copied from temp without
                        // checking ranges or uniqueness.
                        tempsTable.SetByte(tempsTable.GetOrdinal("EventNumIndex"), temp.EventNumIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("EventNumVisible"), temp.EventNumVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("GroupNumIndex"), temp.GroupNumIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("GroupNumVisible"), temp.GroupNumVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("SeqNumIndex"), temp.SeqNumIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("SeqNumVisible"), temp.SeqNumVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("UnitSerialIndex"), temp.UnitSerialIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("UnitSerialVisible"), temp.UnitSerialVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("UnitNameIndex"), temp.UnitNameIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("UnitNameVisible"), temp.UnitNameVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("UserIndex"), temp.UserIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("UserVisible"), temp.UserVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("ProgramGroupIndex"), temp.ProgramGroupIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("ProgramGroupVisible"), temp.ProgramGroupVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("ProgramIndex"), temp.ProgramIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("ProgramVisible"), temp.ProgramVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("EquipmentIndex"), temp.EquipmentIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("EquipmentVisible"), temp.EquipmentVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("ItemIndex"), temp.ItemIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("ItemVisible"), temp.ItemVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("DateIndex"), temp.DateIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("DateVisible"), temp.DateVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("TimeIndex"), temp.TimeIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("TimeVisible"), temp.TimeVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("TempIndex"), temp.TempIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("TempVisible"), temp.TempVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("OutcomeIndex"), temp.OutcomeIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("OutcomeVisible"), temp.OutcomeVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("TempDiffIndex"), temp.TempDiffIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("TempDiffVisible"), temp.TempDiffVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("ZoneLimitsIndex"), temp.ZoneLimitsIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("ZoneLimitsVisible"), temp.ZoneLimitsVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("ZoneIndex"), temp.ZoneIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("ZoneVisible"), temp.ZoneVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("CommentsIndex"), temp.CommentsIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("CommentsVisible"), temp.CommentsVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("VerifiedByIndex"), temp.VerifiedByIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("VerifiedByVisible"), temp.VerifiedByVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("QuestionIndex"), temp.QuestionIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("QuestionVisible"), temp.QuestionVisible);

                        tempsTable.SetByte(tempsTable.GetOrdinal("AnswerIndex"), temp.AnswerIndex);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("AnswerVisible"), temp.AnswerVisible);

                        // The question and answer widths are stored as doubles exactly as given.
                        tempsTable.SetDouble(tempsTable.GetOrdinal("QuestionWidth"), temp.QuestionWidth);
                        tempsTable.SetDouble(tempsTable.GetOrdinal("AnswerWidth"), temp.AnswerWidth);

                        tempsTable.SetBoolean(tempsTable.GetOrdinal("ForPublicView"), temp.ForPublicView);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("HideSupervisorData"), temp.HideSupervisorData);
                        tempsTable.SetBoolean(tempsTable.GetOrdinal("UseVerification"), temp.UseVerification);
                        // ViewScope is cast to byte so it can be written with SetByte.
                        tempsTable.SetByte(tempsTable.GetOrdinal("ViewScope"), (byte)temp.ViewScope);

                        // Must set to an empty array in this case (a no data scenario)
                        if (temp.SortSettings != null && temp.SortSettings.Length != 0)
                            tempsTable.SetBytes(tempsTable.GetOrdinal("SortSettings"), 0, temp.SortSettings, 0, temp.SortSettings.Length);
                        else
                            tempsTable.SetValue(tempsTable.GetOrdinal("SortSettings"), null);
                        // One Update commits all the columns set above as a single row change.
                        tempsTable.Update();
                    }
                    else // Current item in the list doesn't yet exist in the LFDB so insert it
                    {
                        // The single template is wrapped in a list because AssignSmallIDs and
                        // InsertRows here take lists.
                        List<DBReadyReportTemplate> tempList = new List<DBReadyReportTemplate>();
                        tempList.Add(temp);
                        // The new row gets its SmallID from a SmallIDMonitor2 bound to
                        // ReportTemplates on the shared connection, then InsertRows writes it.
                        InsertRows("ReportTemplates", new SmallIDMonitor2("ReportTemplates", globalConn).AssignSmallIDs(tempList));
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Trace with the version number and then rethrown to the
                // caller.
                logger.Log(LogLevel.Trace, $"{Repository.Instance.Configuration.GetCurrentVersionNum()}  –  {ex.ToString()}");
                throw;
            }
            finally
            {
                // The filtered result set is closed on every outcome, including when SetRange or
                // ExecuteResultSet failed and tempsTable is still null.
                if (tempsTable != null) tempsTable.Close();
            }
            // On the update path no insert occurs in this method, so the value returned is the
            // existing numRowsInserted plus one.
            return numRowsInserted + 1; // When doing an Import Config, the LFDB Open/Save id ticker needs to be reset so when the next Save
                                        // comes through, it sets lastIdInOpenFile = Config.LastIdInOpenFile and it becomes "in-sync" with the id ticker
                                        // under-the-hood in the LFDB. Attempting to prevent 0, because if the ID is 0 it doesn't apply in the Import process iteration
        }
    }
}
