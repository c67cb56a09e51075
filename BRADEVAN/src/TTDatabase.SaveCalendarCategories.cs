/*
 * Reads and writes tables of a SQL Server Compact database over the shared connection globalConn.
 * The readers scan whole tables through TableDirect commands on primary-key indexes and turn each
 * row into a domain object. The writers either bulk-insert through InsertRows, which wraps
 * SqlCeBulkCopy, or rewrite existing rows in place through an updatable result set. The
 * calendar-program, category and checklist-item saves share one pattern: mark the configuration
 * dirty, read the cached TableRowCounts entry, overwrite existing rows by position, then delete
 * leftover rows or bulk-insert the surplus, and finally call GetTableRowCounts. Failures are
 * logged at Trace level with the current version number and rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using ErikEJ.SqlCe;
using NLog;

namespace BRADEVAN
{
    public partial class TTDatabase
    {
        #region Retrieval Functions

        /// <summary>
        /// Builds one HandheldUnit per row of HandheldUnits, in PK_HandheldUnits order, passing
        /// columns in the constructor's argument order. The nullable date columns MfgDate,
        /// LastConnDate, LastCalibrationDate and LastPairedDate fall back to 1 Jan 2000 when they
        /// hold DBNull. String columns read with "as" come back as null for DBNull. Every other
        /// column goes through Convert, so a DBNull in one of them throws, and the error is logged
        /// and rethrown.
        /// </summary>
        public ObservableCollection<HandheldUnit> GetUnits()
        {
            ObservableCollection<HandheldUnit> units = new ObservableCollection<HandheldUnit>();
            // Declared outside the try so that finally can close it even if ExecuteReader or a row
            // conversion throws. It is still null if the command fails before a reader is opened.
            SqlCeDataReader reader = null;
            try
            {
                // TableDirect opens the named table directly rather than running a query text.
                // IndexName makes the reader return rows in primary-key order.
                using (SqlCeCommand comm = new SqlCeCommand("HandheldUnits", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_HandheldUnits" })
                {
                    reader = comm.ExecuteReader();
                    // Columns are looked up by name, so their physical order in the table does not
                    // matter, but every name used here must exist or the indexer throws.
                    while (reader.Read()) units.Add(new HandheldUnit(
                        Convert.ToInt32(reader["SerialNum"]),                       // Serial Number
                        Convert.ToChar(reader["PcbRev"]),                           // PCB Rev
                        Convert.ToByte(reader["VersionMajor"]),                     // Version Major
                        Convert.ToByte(reader["VersionMinor"]),                     // Version Minor
                        Convert.ToByte(reader["VersionBuild"]),                     // Version Build
                        Convert.ToByte(reader["VersionRevision"]),                  // Version Revision
                        reader["UnitName"] as string,                               // Name
                        reader["MfgDate"] is DBNull ? new DateTime(2000, 01, 01) : Convert.ToDateTime(reader["MfgDate"]),
                                                                                    // Mfg Date
                        reader["LastConnDate"] is DBNull ? new DateTime(2000, 01, 01) : Convert.ToDateTime(reader["LastConnDate"]),
                                                                                    // Last Connected Date
                        Convert.ToInt64(reader["TotalEvents"]),                     // Total Events
                        reader["LastCalibrationDate"] is DBNull ? new DateTime(2000, 01, 01) : Convert.ToDateTime(reader["LastCalibrationDate"]),
                                                                                    // Last Calibration Date
                        reader["LastCalibratedBy"] as string,                       // Last Calibrated By
                        Convert.ToByte(reader["ProbeType"]),                        // Probe Type
                        reader["BluetoothName"] as string,                          // Bluetooth Name
                        reader["BluetoothAddress"] as string,                       // Bluetooth Address (hex code)
                        reader["BluetoothDeviceId"] as string,                      // Bluetooth Device ID (hex code)
                        Convert.ToBoolean(reader["IsPaired"]),                      // Is Paired
                        reader["LastPairedDate"] is DBNull ? new DateTime(2000, 01, 01) : Convert.ToDateTime(reader["LastPairedDate"]),
                                                                                    // Last Paired Date
                        Convert.ToBoolean(reader["ConfigDirty"]),                   // Configuration Dirty
                        Convert.ToBoolean(reader["GenSetsDirty"]),                  // Generic Settings Dirty 
                        Convert.ToBoolean(reader["UsersDirty"]),                    // Users Dirty 
                        Convert.ToBoolean(reader["StringsDirty"]),                  // Strings Dirty 
                        Convert.ToBoolean(reader["AlarmsDirty"]),                   // Alarms Dirty 
                        Convert.ToBoolean(reader["PinsDirty"]),                     // Pins Dirty
                        Convert.ToInt16(reader["PairedCount"]),                     // Number of Times Pairing Has Been Successful
                        Convert.ToByte(reader["GotUnitPropsCount"]),                // Times tried to get unit props
                        Convert.ToBoolean(reader["IsVeltadorBleName"])                   // Is the bluetooth name an VELTADOR generated one
                        ));
                }
            }
            catch (Exception e)
            {
                // The bare throw keeps the original stack trace for the caller, and no partly
                // filled collection is returned.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return units;
        }

        /// <summary>
        /// Returns every VersionHistory row in primary-key order. DateFirstRun is converted
        /// directly, so a DBNull there throws. Only DateTermsAccepted falls back to 1 Jan 2000 when
        /// it holds DBNull.
        /// </summary>
        public List<VersionRecord> GetVersionHistory()
        {
            List<VersionRecord> records = new List<VersionRecord>();
            SqlCeDataReader reader = null;
            try
            {
                using (SqlCeCommand comm = new SqlCeCommand("VersionHistory", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_VersionHistory" })
                {
                    reader = comm.ExecuteReader();
                    while (reader.Read())
                        records.Add(new VersionRecord(
                            Convert.ToInt32(reader["ID"]),
                            reader["Version"] as string,
                            Convert.ToDateTime(reader["DateFirstRun"]),
                            Convert.ToBoolean(reader["FreshInstall"]),
                            reader["DateTermsAccepted"] is DBNull ? new DateTime(2000, 01, 01) : Convert.ToDateTime(reader["DateTermsAccepted"])));
                }
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return records;
        }

        /// <summary>
        /// Builds one Zone per row of Zones, in PK_Zones order, each with three levels of
        /// temperature bounds. Each option column is a blob that DeserializeIDArray decodes into
        /// short IDs. A DBNull blob becomes an empty array rather than null, so code using the zone
        /// can iterate it without a null check. FMDEnabled is unboxed with a direct cast, which
        /// requires the column to hold a bool. The last constructor argument is always false for
        /// loaded zones.
        /// </summary>
        public ObservableCollection<Zone> GetZones()
        {
            ObservableCollection<Zone> zones = new ObservableCollection<Zone>();
            SqlCeDataReader reader = null;
            try
            {
                using (SqlCeCommand comm = new SqlCeCommand("Zones", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_Zones" })
                {
                    reader = comm.ExecuteReader();
                    while (reader.Read())
                        zones.Add(new Zone(
                            Convert.ToInt16(reader["SmallID"]),
                            reader["Name"] as string,
                            (bool)reader["FMDEnabled"],
                            Convert.ToSingle(reader["Level0TempMin"]),
                            Convert.ToSingle(reader["Level0TempMax"]),
                            reader["Level0BelowMinOptions"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])reader["Level0BelowMinOptions"]),
                            reader["Level0AboveMaxOptions"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])reader["Level0AboveMaxOptions"]),
                            Convert.ToSingle(reader["Level1TempMin"]),
                            Convert.ToSingle(reader["Level1TempMax"]),
                            reader["Level1BelowMinOptions"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])reader["Level1BelowMinOptions"]),
                            reader["Level1AboveMaxOptions"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])reader["Level1AboveMaxOptions"]),
                            Convert.ToSingle(reader["Level2TempMin"]),
                            Convert.ToSingle(reader["Level2TempMax"]),
                            reader["Level2BelowMinOptions"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])reader["Level2BelowMinOptions"]),
                            reader["Level2AboveMaxOptions"] is DBNull ? new short[] { } : DeserializeIDArray((byte[])reader["Level2AboveMaxOptions"]),
                            false));
                }
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            return zones;
        }

        #endregion

        #region Saving Functions

        /// <summary>
        /// Bulk-copies items into tableName over globalConn, so each element must map onto the
        /// destination table's columns. RecordNumRowsInserted is attached to RowsCopied, and
        /// NotifyAfter is set to 1 so the event is raised after every copied row. The callers shown
        /// here read numRowsInserted afterwards to report a count.
        /// </summary>
        public void InsertRows(string tableName, IEnumerable items)
        {
            using (SqlCeBulkCopy SqlbC = new SqlCeBulkCopy(globalConn))
            {
                SqlbC.RowsCopied += new EventHandler<SqlCeRowsCopiedEventArgs>(RecordNumRowsInserted);
                SqlbC.NotifyAfter = 1;
                SqlbC.DestinationTableName = tableName;
                // A failure is logged and rethrown, and the using block still disposes the bulk
                // copy.
                try
                {
                    SqlbC.WriteToServer(items);
                }
                catch (Exception e)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// Wraps the single adapter in a list because InsertRows takes a sequence of rows. The
        /// adapter cache is cleared only after the insert has succeeded, since InsertRows rethrows
        /// on failure.
        /// </summary>
        public int SaveAdapter(Adapter adapter)
        {
            List<Adapter> adapter_list = new List<Adapter>();
            adapter_list.Add(adapter);
            InsertRows("Adapters", adapter_list);
            Repository.Instance.BluetoothAdapters = null;    // This is so the getter will access the database the next time

            return numRowsInserted + 1;     // On inserting the events, NotifyAfter went off one time less than the total events in Csv
        }

        /// <summary>
        /// Walks Adapters row by row and writes deviceId into the first row whose Address equals
        /// bluetoothAddress, then stops. The comparison is plain string equality, with no trimming
        /// and with case significant. A DBNull Address reads as null through "as", so it matches
        /// only a null bluetoothAddress. If no row matches, nothing is written and the adapter
        /// cache is left as it is.
        /// </summary>
        public void SaveAdapterId(string bluetoothAddress, string deviceId)
        {
            // Adapter address and id from VELTADOR can be null, an empty string, or contain "\r\n" at the end so we should be careful
            SqlCeResultSet result = null;
            try
            {
                using (SqlCeCommand comm = new SqlCeCommand("Adapters", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_Adapters" })
                {
                    // The result set must be Updatable for SetValue and Update to change the
                    // current row. Rows are visited in PK_Adapters order.
                    result = comm.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                    while (result.Read())
                    {
                        if ((result.GetValue(result.GetOrdinal("Address"))) as string == bluetoothAddress)
                        {
                            result.SetValue(result.GetOrdinal("DeviceId"), deviceId);
                            result.Update();
                            Repository.Instance.BluetoothAdapters = null;    // This is so the getter will access the database the next time
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                throw;
            }
            finally
            {
                if (result != null) result.Close();
            }
        }

        /// <summary>
        /// Only appends rows. Existing EventData rows are never read or changed here.
        /// </summary>
        public int InsertEvents(List<TTEvent> events)
        {
            // InsertRows requires generic list to be List<TTEvent> not List<DBReadyEvent>
            InsertRows("EventData", events);

            return numRowsInserted + 1;     // On inserting the events, NotifyAfter went off one time less than the total events in Csv
        }

        /// <summary>
        /// Appends securityEvents to SecurityEvents, then sets NewSecurityEvents and persists the
        /// security settings. Because InsertRows rethrows on failure, the flag is set and saved
        /// only after the insert succeeds.
        /// </summary>
        public int InsertSecurityEvents(List<SecurityEvent> securityEvents)
        {
            InsertRows("SecurityEvents", securityEvents);

            // Alarm the user by setting NewSecurityEvents to true
            Repository.Instance.SecuritySettings.NewSecurityEvents = true;
            SaveSecuritySettings(Repository.Instance.SecuritySettings);

            return numRowsInserted + 1;     // On inserting the events, NotifyAfter went off one time less than the total events in Csv
        }

        /// <summary>
        /// Replaces the contents of CalendarPrograms with calPrograms, reusing existing rows where
        /// it can. When setConfigDirty is true, the configuration is saved before any table change,
        /// so a later failure still leaves it marked dirty with the new ConfigNum. An empty
        /// calPrograms list against a non-empty table takes the first branch below: no row is
        /// updated and every row is deleted.
        /// </summary>
        public int SaveCalendarPrograms(List<DBReadyCalendarProgram> calPrograms, bool setConfigDirty = true)
        {
            if (setConfigDirty)
            {
                // ConfigNum is incremented before SaveConfiguration, so the stored configuration
                // carries the new number together with ConfigDirty.
                Repository.Instance.Configuration.ConfigNum++;
                Repository.Instance.Configuration.ConfigDirty = true;
                SaveConfiguration(Repository.Instance.Configuration);
            }

            SqlCeResultSet result = null;

            // Determine if the table is empty and if not check which is more, the data or the number of rows
            int tableRowCount = TableRowCounts["CalendarPrograms"];
            // Which branch runs depends on the cached TableRowCounts entry matching the table.
            // GetTableRowCounts is called at the end of each save that does not throw. With an
            // empty table, every incoming program is bulk-inserted unchanged.
            if (tableRowCount == 0)
            {
                InsertRows("CalendarPrograms", calPrograms);
            }
            else
            {
                try
                {
                    // Rows come back in PK_CalendarPrograms order and are paired with the incoming
                    // programs by position, not matched by SmallID. Each reused row's SmallID is
                    // overwritten with the incoming one.
                    using (SqlCeCommand comm = new SqlCeCommand("CalendarPrograms", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_CalendarPrograms" })
                    {
                        result = comm.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                        // If the table has more rows than the incoming data - then update the table with the new data and delete the excess table rows
                        if (tableRowCount >= calPrograms.Count())
                        {
                            // Example: the table holds 5 rows and 3 programs arrive. Rows 1 to 3
                            // receive programs 1 to 3 through Read and Update, then the trailing
                            // loop reads rows 4 and 5 and deletes them. No row is inserted in this
                            // branch.
                            foreach (DBReadyCalendarProgram calProgram in calPrograms)
                            {
                                // Read advances to the next existing row. The branch is chosen
                                // only when the cached count is at least the number of programs,
                                // so each program is expected to find a row.
                                if (result.Read())
                                {
                                    result.SetInt16(result.GetOrdinal("SmallID"), calProgram.SmallID);
                                    result.SetValue(result.GetOrdinal("Name"), EnforceLength(calProgram.Name, -1));
                                    result.SetBoolean(result.GetOrdinal("Load"), calProgram.Load);
                                    result.SetBoolean(result.GetOrdinal("CheckOffItems"), calProgram.CheckOffItems);
                                    result.SetBoolean(result.GetOrdinal("AutoReset"), calProgram.AutoReset);
                                    result.SetByte(result.GetOrdinal("ProgramMemberType"), calProgram.ProgramMemberType);
                                    // A null or empty ProgramElements still gets a SetBytes call,
                                    // with a null buffer and length zero, so the column of the
                                    // reused row is written in both cases rather than skipped.
                                    if (calProgram.ProgramElements != null && calProgram.ProgramElements.Length != 0)
                                        result.SetBytes(result.GetOrdinal("ProgramElements"), 0, calProgram.ProgramElements, 0, calProgram.ProgramElements.Length);
                                    else
                                        result.SetBytes(result.GetOrdinal("ProgramElements"), 0, null, 0, 0);
                                    if (calProgram.ReminderAlarms != null && calProgram.ReminderAlarms.Length != 0)
                                        result.SetBytes(result.GetOrdinal("ReminderAlarms"), 0, calProgram.ReminderAlarms, 0, calProgram.ReminderAlarms.Length);
                                    else
                                        result.SetBytes(result.GetOrdinal("ReminderAlarms"), 0, null, 0, 0);
                                    result.SetDateTime(result.GetOrdinal("Date"), calProgram.Date);

                                    // Update commits the current row's changes before the next
                                    // Read moves the cursor on.
                                    result.Update();
                                }
                            }
                            while (result.Read()) result.Delete();
                        }
                        // If the number of rows in the table is less than the incoming data - then
                        else if (tableRowCount < calPrograms.Count())
                        {
                            // Works on a copy, so removing the consumed head does not change the
                            // caller's list. Example: the table holds 2 rows and 5 programs
                            // arrive. The loop overwrites both rows with programs 1 and 2 and
                            // removes each from the copy, leaving programs 3 to 5 for the bulk
                            // insert.
                            List<DBReadyCalendarProgram> calSurplus = calPrograms.ToList();
                            while (result.Read())
                            {
                                result.SetInt16(result.GetOrdinal("SmallID"), calSurplus[0].SmallID);
                                result.SetValue(result.GetOrdinal("Name"), EnforceLength(calSurplus[0].Name, -1));
                                result.SetBoolean(result.GetOrdinal("Load"), calSurplus[0].Load);
                                result.SetBoolean(result.GetOrdinal("CheckOffItems"), calSurplus[0].CheckOffItems);
                                result.SetBoolean(result.GetOrdinal("AutoReset"), calSurplus[0].AutoReset);
                                result.SetByte(result.GetOrdinal("ProgramMemberType"), calSurplus[0].ProgramMemberType);
                                if (calSurplus[0].ProgramElements != null && calSurplus[0].ProgramElements.Length != 0)
                                    result.SetBytes(result.GetOrdinal("ProgramElements"), 0, calSurplus[0].ProgramElements, 0, calSurplus[0].ProgramElements.Length);
                                else
                                    result.SetBytes(result.GetOrdinal("ProgramElements"), 0, null, 0, 0);
                                if (calSurplus[0].ReminderAlarms != null && calSurplus[0].ReminderAlarms.Length != 0)
                                    result.SetBytes(result.GetOrdinal("ReminderAlarms"), 0, calSurplus[0].ReminderAlarms, 0, calSurplus[0].ReminderAlarms.Length);
                                else
                                    result.SetBytes(result.GetOrdinal("ReminderAlarms"), 0, null, 0, 0);
                                result.SetDateTime(result.GetOrdinal("Date"), calSurplus[0].Date);

                                result.Update();
                                // Removing the head after each Update keeps index 0 pointing at
                                // the next program to place.
                                calSurplus.RemoveAt(0);
                            }
                            InsertRows("CalendarPrograms", calSurplus); // Add the rows in calSurplus to the result
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
                finally
                {
                    if (result != null) result.Close();
                }
            }
            GetTableRowCounts();
            return numRowsInserted + 1;     // On inserting the events, NotifyAfter went off one time less than the total events in CSV
        }

        /// <summary>
        /// Uses the same positional rewrite as SaveCalendarPrograms, but always marks the
        /// configuration dirty and also allocates SmallIDs. An incoming SmallID of 0 means none is
        /// assigned yet. Reused rows then get idMonitor.GetNextID(), and bulk-inserted categories
        /// pass through idMonitor.AssignSmallIDs. A non-zero incoming SmallID is written unchanged.
        /// </summary>
        public int SaveCategories(List<DBReadyCategory> categories)
        {
            // Increment ConfigNum by one
            Repository.Instance.Configuration.ConfigNum++;
            Repository.Instance.Configuration.ConfigDirty = true;
            SaveConfiguration(Repository.Instance.Configuration);

            SqlCeResultSet result = null;

            // Determine if the table is empty and if not check which is more, the data or the number of rows
            int tableRowCount = TableRowCounts["Categories"];
            // Created before any row is rewritten. Within this save, the same instance serves both
            // the per-row GetNextID calls and the AssignSmallIDs call for inserted rows.
            SmallIDMonitor idMonitor = new SmallIDMonitor("Categories", globalConn);
            if (tableRowCount == 0)
            {
                // Empty table: the whole list passes through AssignSmallIDs before the bulk
                // insert.
                InsertRows("Categories", idMonitor.AssignSmallIDs(categories));
            }
            else
            {
                try
                {
                    using (SqlCeCommand comm = new SqlCeCommand("Categories", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_Categories" })
                    {
                        result = comm.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                        // If the table has more rows than the incoming data - then update the table with the new data and delete the excess table rows
                        if (tableRowCount >= categories.Count())
                        {
                            // Example: the table holds 4 rows and 2 categories arrive, the second
                            // with SmallID 0. Row 1 takes category 1 with its own SmallID, and row
                            // 2 takes category 2 with the next ID from idMonitor. Rows 3 and 4 are
                            // then deleted.
                            foreach (DBReadyCategory cat in categories)
                            {
                                if (result.Read())
                                {
                                    result.SetInt16(result.GetOrdinal("SmallID"), (cat.SmallID != 0 ? cat.SmallID : idMonitor.GetNextID()));
                                    // Name and ImageUrl are stored exactly as given, without the
                                    // EnforceLength step applied to calendar-program and
                                    // checklist-item names.
                                    result.SetValue(result.GetOrdinal("Name"), cat.Name);
                                    result.SetValue(result.GetOrdinal("ImageUrl"), cat.ImageUrl);
                                    if (cat.Items != null && cat.Items.Length != 0)
                                        result.SetBytes(result.GetOrdinal("Items"), 0, cat.Items, 0, cat.Items.Length);
                                    else
                                        result.SetBytes(result.GetOrdinal("Items"), 0, null, 0, 0);
                                    result.SetBoolean(result.GetOrdinal("Hide"), cat.Hide);
                                    result.Update();
                                }
                            }
                            while (result.Read()) result.Delete();
                        }
                        // If the number of rows in the table is less than the incoming data - then
                        else if (tableRowCount < categories.Count())
                        {
                            // The copy is consumed from the front. Whatever remains after every
                            // existing row has been overwritten is passed to AssignSmallIDs and
                            // bulk-inserted.
                            List<DBReadyCategory> catSurplus = categories.ToList();
                            while (result.Read())
                            {
                                result.SetInt16(result.GetOrdinal("SmallID"), (catSurplus[0].SmallID != 0 ? catSurplus[0].SmallID : idMonitor.GetNextID()));
                                result.SetValue(result.GetOrdinal("Name"), catSurplus[0].Name);
                                result.SetValue(result.GetOrdinal("ImageUrl"), catSurplus[0].ImageUrl);
                                if (catSurplus[0].Items != null && catSurplus[0].Items.Length != 0)
                                    result.SetBytes(result.GetOrdinal("Items"), 0, catSurplus[0].Items, 0, catSurplus[0].Items.Length);
                                else
                                    result.SetBytes(result.GetOrdinal("Items"), 0, null, 0, 0);
                                result.SetBoolean(result.GetOrdinal("Hide"), catSurplus[0].Hide);
                                result.Update();
                                catSurplus.RemoveAt(0);
                            }
                            InsertRows("Categories", idMonitor.AssignSmallIDs(catSurplus)); // Add the rows in catSurplus to the result
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
                finally
                {
                    if (result != null) result.Close();
                }
            }
            GetTableRowCounts();
            return numRowsInserted + 1;     // On inserting the events, NotifyAfter went off one time less than the total events in CSV
        }

        /// <summary>
        /// Rewrites ChecklistItems by position with the same update, delete or append steps and
        /// SmallID allocation as SaveCategories, always marking the configuration dirty first. Name
        /// goes through EnforceLength and Question through EnforceLongLength. The other fields are
        /// copied as they are.
        /// </summary>
        public int SaveChecklistItems(List<DBReadyChecklistItem> items)
        {
            // Increment ConfigNum by one
            Repository.Instance.Configuration.ConfigNum++;
            Repository.Instance.Configuration.ConfigDirty = true;
            SaveConfiguration(Repository.Instance.Configuration);

            SqlCeResultSet result = null;

            // Determine if the table is empty and if not check which is more, the data or the number of rows
            int tableRowCount = TableRowCounts["ChecklistItems"];
            // SmallIDs come from this instance, both for reused rows whose incoming SmallID is 0
            // and for items handed to AssignSmallIDs.
            SmallIDMonitor idMonitor = new SmallIDMonitor("ChecklistItems", globalConn);
            if (tableRowCount == 0)
            {
                InsertRows("ChecklistItems", idMonitor.AssignSmallIDs(items));
            }
            else
            {
                try
                {
                    using (SqlCeCommand comm = new SqlCeCommand("ChecklistItems", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_ChecklistItems" })
                    {
                        result = comm.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);

                        // If the table has more rows than the incoming data - then update the table with the new data and delete the excess table rows
                        if (tableRowCount >= items.Count())
                        {
                            // Example: the table holds 6 rows and 4 items arrive. Rows 1 to 4 are
                            // overwritten with items 1 to 4, and rows 5 and 6 are deleted.
                            foreach (DBReadyChecklistItem item in items)
                            {
                                if (result.Read())
                                {
                                    result.SetInt16(result.GetOrdinal("SmallID"), (item.SmallID != 0 ? item.SmallID : idMonitor.GetNextID()));
                                    result.SetValue(result.GetOrdinal("Name"), EnforceLength(item.Name, -1));
                                    result.SetValue(result.GetOrdinal("Question"), EnforceLongLength(item.Question));
                                    result.SetBoolean(result.GetOrdinal("Answer"), item.Answer);
                                    // AssignedChecklists always gets a SetBytes call with a null
                                    // buffer and length zero. No incoming value is ever stored in
                                    // that column here.
                                    result.SetBytes(result.GetOrdinal("AssignedChecklists"), 0, null, 0, 0);
                                    result.SetValue(result.GetOrdinal("AnswerPoolStr"), item.AnswerPoolStr);
                                    result.SetByte(result.GetOrdinal("AnswerIndex"), item.AnswerIndex);
                                    result.SetBoolean(result.GetOrdinal("CustomAnswer"), item.CustomAnswer);
                                    // An unchecked (byte) cast keeps only the low eight bits, so
                                    // AnswerType's underlying value has to lie between 0 and 255
                                    // to be stored as is.
                                    result.SetByte(result.GetOrdinal("AnswerType"), (byte)item.AnswerType);
                                    result.SetValue(result.GetOrdinal("NumericUnits"), item.NumericUnits);
                                    result.SetInt16(result.GetOrdinal("NumericMin"), item.NumericMin);
                                    result.SetInt16(result.GetOrdinal("NumericMax"), item.NumericMax);
                                    result.SetFloat(result.GetOrdinal("TempMin"), item.TempMin);
                                    result.SetFloat(result.GetOrdinal("TempMax"), item.TempMax);
                                    result.SetValue(result.GetOrdinal("Comment"), item.Comment);
                                    result.SetBoolean(result.GetOrdinal("AlertUser"), item.AlertUser);
                                    result.SetBoolean(result.GetOrdinal("LogAnswer"), item.LogAnswer);
                                    // Unlike the other blob columns in this document, a null or
                                    // empty ConditionalQuestions is written with SetValue(null)
                                    // rather than with a zero-length SetBytes call.
                                    if (item.ConditionalQuestions != null && item.ConditionalQuestions.Length != 0)
                                        result.SetBytes(result.GetOrdinal("ConditionalQuestions"), 0, item.ConditionalQuestions, 0, item.ConditionalQuestions.Length);
                                    else
                                        result.SetValue(result.GetOrdinal("ConditionalQuestions"), null);
                                    result.SetBoolean(result.GetOrdinal("AllowUndoOpt"), item.AllowUndoOpt);
                                    result.Update();
                                }
                            }
                            while (result.Read()) result.Delete();
                        }
                        // If the number of rows in the table is less than the incoming data - then
                        else if (tableRowCount < items.Count())
                        {
                            // Example: the table holds 3 rows and 7 items arrive. Rows 1 to 3 take
                            // items 1 to 3, and items 4 to 7 pass through AssignSmallIDs and are
                            // bulk-inserted.
                            List<DBReadyChecklistItem> itemSurplus = items.ToList();
                            while (result.Read())
                            {
                                result.SetInt16(result.GetOrdinal("SmallID"), (itemSurplus[0].SmallID != 0 ? itemSurplus[0].SmallID : idMonitor.GetNextID()));
                                result.SetValue(result.GetOrdinal("Name"), EnforceLength(itemSurplus[0].Name, -1));
                                result.SetValue(result.GetOrdinal("Question"), EnforceLongLength(itemSurplus[0].Question));
                                result.SetBoolean(result.GetOrdinal("Answer"), itemSurplus[0].Answer);
                                result.SetBytes(result.GetOrdinal("AssignedChecklists"), 0, null, 0, 0);
                                result.SetValue(result.GetOrdinal("AnswerPoolStr"), itemSurplus[0].AnswerPoolStr);
                                result.SetByte(result.GetOrdinal("AnswerIndex"), itemSurplus[0].AnswerIndex);
                                result.SetBoolean(result.GetOrdinal("CustomAnswer"), itemSurplus[0].CustomAnswer);
                                result.SetByte(result.GetOrdinal("AnswerType"), (byte)itemSurplus[0].AnswerType);
                                result.SetValue(result.GetOrdinal("NumericUnits"), itemSurplus[0].NumericUnits);
                                result.SetInt16(result.GetOrdinal("NumericMin"), itemSurplus[0].NumericMin);
                                result.SetInt16(result.GetOrdinal("NumericMax"), itemSurplus[0].NumericMax);
                                result.SetFloat(result.GetOrdinal("TempMin"), itemSurplus[0].TempMin);
                                result.SetFloat(result.GetOrdinal("TempMax"), itemSurplus[0].TempMax);
                                result.SetValue(result.GetOrdinal("Comment"), itemSurplus[0].Comment);
                                result.SetBoolean(result.GetOrdinal("AlertUser"), itemSurplus[0].AlertUser);
                                result.SetBoolean(result.GetOrdinal("LogAnswer"), itemSurplus[0].LogAnswer);
                                if (itemSurplus[0].ConditionalQuestions != null && itemSurplus[0].ConditionalQuestions.Length != 0)
                                    result.SetBytes(result.GetOrdinal("ConditionalQuestions"), 0, itemSurplus[0].ConditionalQuestions,
                                                    0, itemSurplus[0].ConditionalQuestions.Length);
                                else
                                    result.SetValue(result.GetOrdinal("ConditionalQuestions"), null);
                                result.SetBoolean(result.GetOrdinal("AllowUndoOpt"), itemSurplus[0].AllowUndoOpt);
                                result.Update();
                                // Removing the item just written keeps index 0 pointing at the
                                // next item to place.
                                itemSurplus.RemoveAt(0);
                            }
                            InsertRows("ChecklistItems", idMonitor.AssignSmallIDs(itemSurplus));    // Add the rows in itemSurplus to the result
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                    throw;
                }
                finally
                {
                    if (result != null) result.Close();
                }
            }
            GetTableRowCounts();
            return numRowsInserted + 1;     // On inserting the events, NotifyAfter went off one time less than the total events in CSV
        }
        #endregion
    }
}
