/*
 * Loads the probe database's settings and lookup tables into in-memory objects, deletes event rows
 * for a day, and refreshes cached row counts, all over the one shared connection globalConn, which
 * must already be open before any of these methods is called. Nearly every reader opens a
 * table-direct command on the table's primary-key index, so rows arrive in that index's order.
 * Each builds one object per row and turns NULL ID-list columns into empty arrays before handing
 * the bytes to DeserializeIDArray. On any error, each logs the exception with the current version
 * number at Trace level and rethrows it, and a finally block closes the reader. The two event
 * handlers at the top release logging configuration and the connection when the process or domain
 * goes away.
 */
using FluentDateTime;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace BRADEVAN
{
    /// <summary>
    /// Probe Database loader and serializer.
    /// </summary>
    public partial class TTDatabase
    {
        /// <summary>
        /// Clears the logging configuration and then closes the shared connection, but only when
        /// its state is Open, so a connection that is already closed is left alone.
        /// </summary>
        private void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            MyLogManager.Instance.Configuration = null;

            if (globalConn.State == ConnectionState.Open)
            {
                globalConn.Close();
            }
        }

        /// <summary>
        /// Unlike the process-exit handler, this only clears the logging configuration and leaves
        /// globalConn as it is.
        /// </summary>
        private void CurrentDomain_DomainUnload(object sender, EventArgs e)
        {
            MyLogManager.Instance.Configuration = null;
        }

        /// <summary>
        /// Purge the specified day of data, stored in the EventData table.
        /// </summary>
        /// <param name="day"></param>
        public void PurgeDaysData(DateTime day)
        {

            // Date drops the time of day, so for a day value of 15:20 the window runs from that
            // day's midnight to the next midnight.
            DateTime startDate = day.Date;
            // NextDay comes from FluentDateTime and adds one day; Date then snaps the result back
            // to midnight, whatever time the input carried.
            DateTime endDate = day.NextDay().Date;
            // Both comparisons are strict, and the values go in as parameters rather than being
            // joined into the SQL text.
            using (SqlCeCommand cmd = new SqlCeCommand("DELETE FROM EventData WHERE EventDateTime > @startDate AND EventDateTime < @endDate", globalConn))
            {
                cmd.Parameters.AddWithValue("@startDate", startDate);
                cmd.Parameters.AddWithValue("@endDate", endDate);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Purge demo data, stored in the EventData table.
        /// </summary>
        public void PurgeDemoData(DateTime lastImportDate)
        {
            DateTime startDate;
            // If the last import happened today, demo rows are cleared from the import moment
            // onward; otherwise every row from today's midnight onward goes.
            if (lastImportDate.Date == DateTime.Today)
            {
                // Drops ticks below one millisecond: an import time with 7,654 ticks past a whole
                // millisecond (TicksPerMillisecond is 10,000) loses those 7,654, so the start is a
                // whole-millisecond value no later than the import time.
                startDate = lastImportDate.AddTicks(-(lastImportDate.Ticks % TimeSpan.TicksPerMillisecond));
            }
            else
            {
                startDate = DateTime.Today;
            }

            // The end bound is always tomorrow's midnight, whichever start was chosen above.
            DateTime endDate = DateTime.Today.NextDay().Date;
            // The start bound is inclusive here (>=), so a row stamped exactly at the chosen start
            // time is deleted too.
            using (SqlCeCommand cmd = new SqlCeCommand("DELETE FROM EventData WHERE EventDateTime >= @startDate AND EventDateTime < @endDate", globalConn))
            {
                cmd.Parameters.AddWithValue("@startDate", startDate);
                cmd.Parameters.AddWithValue("@endDate", endDate);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Get the cardinality of all tables in the database, in terms of number of rows, using the INFORMATION_SCHEMA.INDEXES table.
        /// </summary>
        public void GetTableRowCounts()
        {
            // Declared outside the try so that the finally block can close the reader even when
            // ExecuteReader or a row conversion throws.
            SqlCeDataReader DbDataReader = null;

            try
            {
                // The schema view returns one row per index, so a table with several indexes shows
                // up more than once, and the last row read for a table sets its count.
                using (SqlCeCommand cmd = new SqlCeCommand("SELECT TABLE_NAME, CARDINALITY FROM INFORMATION_SCHEMA.INDEXES", globalConn))
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // Only tables already present as keys in TableRowCounts are updated;
                        // tables missing from the dictionary are skipped, and no new keys are
                        // added.
                        if (TableRowCounts.ContainsKey(DbDataReader["TABLE_NAME"] as string))
                        {
                            // CARDINALITY arrives boxed as a long, so it has to be unboxed as long
                            // before it is narrowed to int; a direct (int) unbox would throw
                            // InvalidCastException.
                            TableRowCounts[DbDataReader["TABLE_Name"] as string] = (int)(long)DbDataReader["CARDINALITY"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text is prefixed with the current version number, and the bare
                // throw rethrows the original exception with its stack trace intact.
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                throw;
            }
            finally
            {
                // Runs whether or not the query succeeded; the null check covers a failure that
                // happens before ExecuteReader has returned a reader.
                if (DbDataReader != null) DbDataReader.Close();
            }
        }

        /// <summary>
        /// Read device adapters from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>List of adapters.</returns>
        public List<Adapter> GetAdapters()
        {
            var l = new List<Adapter>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                // TableDirect reads the whole Adapters table through the named index instead of
                // running SQL, so the list follows the order of that index.
                using (SqlCeCommand cmd = new SqlCeCommand("Adapters", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_Adapters" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // Convert.ToDateTime throws if DateDetected is NULL, while the as-string
                        // casts on Address and DeviceId turn a NULL into null.
                        l.Add(new Adapter(DbDataReader["Address"] as string, Convert.ToDateTime(DbDataReader["DateDetected"]), DbDataReader["DeviceId"] as string));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read list of calendar programs from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>ObservableCollection of calendar programs.</returns>
        public ObservableCollection<CalendarProgram> GetCalendarPrograms()
        {
            var l = new ObservableCollection<CalendarProgram>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("CalendarPrograms", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_CalendarPrograms" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // Convert.ToInt16 throws OverflowException if the stored value is outside
                        // the short range.
                        short ID = Convert.ToInt16(DbDataReader["SmallID"]);
                        // IDs below 5000 are shifted up into the 5000 range: a stored SmallID of
                        // 12 becomes 5012, while 5012 stays 5012, so the result is always at least
                        // 5000 when the stored value is non-negative.
                        if (ID < 5000) ID += 5000;

                        // A NULL ProgramElements or ReminderAlarms column becomes an empty short
                        // array, so the constructor never receives null for those lists; the
                        // direct bool and DateTime casts throw if those columns are NULL.
                        l.Add(new CalendarProgram(ID, DbDataReader["Name"] as string, (bool)DbDataReader["Load"],
                            (bool)DbDataReader["CheckOffItems"], (bool)DbDataReader["AutoReset"], Convert.ToByte(DbDataReader["ProgramMemberType"]),
                            DbDataReader["ProgramElements"] is DBNull ? new short[0] : DeserializeIDArray((byte[])DbDataReader["ProgramElements"]),
                            DbDataReader["ReminderAlarms"] is DBNull ? new short[0] : DeserializeIDArray((byte[])DbDataReader["ReminderAlarms"]), (DateTime)DbDataReader["Date"]));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read list of checklist categories from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>ObservableCollection of categories, sorted by their SmallID.</returns>
        public ObservableCollection<Category> GetCategories()
        {
            var l = new ObservableCollection<Category>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("Categories", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_Categories" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // A NULL Hide column counts as not hidden, and a NULL Items column becomes
                        // an empty ID array.
                        l.Add(new Category(Convert.ToInt16(DbDataReader["SmallID"]), DbDataReader["Name"] as string, DbDataReader["ImageUrl"] as string,
                            DbDataReader["Items"] is DBNull ? new short[0] : DeserializeIDArray((byte[])DbDataReader["Items"]),
                            (DbDataReader["Hide"] is DBNull) ? false : Convert.ToBoolean(DbDataReader["Hide"])));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read list of checklist items from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>ObservableCollection of checklist items, sorted by their SmallID.</returns>
        public ObservableCollection<ChecklistItem> GetChecklistItems()
        {
            var l = new ObservableCollection<ChecklistItem>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("ChecklistItems", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_ChecklistItems" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // A NULL AssignedChecklists column becomes an empty array, while a NULL
                        // ConditionalQuestions column further down is passed on as null, so code
                        // that uses ChecklistItem has to handle both an empty list and null;
                        // AnswerType is read as a byte and then cast to QuestionType.
                        l.Add(new ChecklistItem(Convert.ToInt16(DbDataReader["SmallID"]), DbDataReader["Name"] as string, DbDataReader["Question"] as string,
                            Convert.ToBoolean(DbDataReader["Answer"]),
                            DbDataReader["AssignedChecklists"] is DBNull ? new short[0] : DeserializeIDArray((byte[])DbDataReader["AssignedChecklists"]),

                            DbDataReader["AnswerPoolStr"] as string, Convert.ToInt32(DbDataReader["AnswerIndex"]), Convert.ToBoolean(DbDataReader["CustomAnswer"]),
                            (QuestionType)Convert.ToByte(DbDataReader["AnswerType"]), DbDataReader["NumericUnits"] as string,
                            Convert.ToInt16(DbDataReader["NumericMin"]), Convert.ToInt16(DbDataReader["NumericMax"]),
                            Convert.ToSingle(DbDataReader["TempMin"]), Convert.ToSingle(DbDataReader["TempMax"]),
                            DbDataReader["Comment"] as string, Convert.ToBoolean(DbDataReader["AlertUser"]), Convert.ToBoolean(DbDataReader["LogAnswer"]),
                            DbDataReader["ConditionalQuestions"] is DBNull ? null : DeserializeIDArray((byte[])DbDataReader["ConditionalQuestions"]), Convert.ToBoolean(DbDataReader["AllowUndoOpt"]),
                            true
                            ));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read list of checklists from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>ObservableCollection of checklists, sorted by their SmallID.</returns>
        public ObservableCollection<Checklist> GetChecklists()
        {
            var l = new ObservableCollection<Checklist>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("Checklists", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_Checklists" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // A NULL Items column yields an empty array, so every checklist carries a
                        // non-null item list.
                        l.Add(new Checklist(Convert.ToInt16(DbDataReader["SmallID"]), DbDataReader["Name"] as string,
                            DbDataReader["Items"] is DBNull ? new short[0] : DeserializeIDArray((byte[])DbDataReader["Items"])));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read config record from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>Config record, deserialized from database table.</returns>
        public Configuration GetConfiguration()
        {
            Configuration cfg;

            SqlCeDataReader DbDataReader = null;

            try
            {
                // Only the first row read from the Configuration table is used; any later rows are
                // ignored.
                using (SqlCeCommand cmd = new SqlCeCommand("Configuration", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_Configuration" })
                {
                    DbDataReader = cmd.ExecuteReader();
                }
                // An empty table does not throw; it falls through to the built-in default
                // configuration below.
                if (DbDataReader.Read())
                {
                    // The stored minor and build numbers are read first because they decide which
                    // of the later columns can be read from an older table layout.
                    int BuildVersion = Convert.ToInt32(DbDataReader["VersionBuild"]);
                    int MinorVersion = Convert.ToInt32(DbDataReader["VersionMinor"]);

                    // Columns added in later layouts are read only when they exist. With 16 or
                    // fewer fields the stored minor and build numbers gate each value: for minor 0
                    // and build 40, UserConfigNum is read (40 is not below 35) but LastImportFile
                    // becomes null (40 is below 50). With more than 16 fields every version-gated
                    // column is read, and later columns depend only on FieldCount: a count of 27
                    // reads MachineName through Address2 but none of the icon or HQ fields.
                    cfg = new Configuration(Convert.ToInt32(DbDataReader["ConfigNum"]),
                        (DbDataReader.FieldCount <= 16 && MinorVersion < 1 && BuildVersion < 35) ? 0 : Convert.ToInt32(DbDataReader["UserConfigNum"]),
                        Convert.ToDateTime(DbDataReader["FirstRunDate"]), Convert.ToDateTime(DbDataReader["OldestRecordDate"]),
                        Convert.ToDateTime(DbDataReader["LastCompaction"]), Convert.ToByte(MinorVersion), Convert.ToByte(BuildVersion),
                        Convert.ToBoolean(DbDataReader["HeaderCollapsed"]),
                        (DbDataReader.FieldCount <= 16 && MinorVersion < 1 && BuildVersion < 50) ? null : DbDataReader["LastImportFile"] as string,
                        (DbDataReader.FieldCount <= 16 && MinorVersion < 1 && BuildVersion < 50) ? false : Convert.ToBoolean(DbDataReader["ImportDirty"]),
                        (DbDataReader.FieldCount <= 16 && (MinorVersion < 1 || (MinorVersion == 1 && BuildVersion < 5))) ? false : Convert.ToBoolean(DbDataReader["IsKB"]),
                        (DbDataReader.FieldCount <= 16 && (MinorVersion < 1 || (MinorVersion == 1 && BuildVersion < 5))) ? false : Convert.ToBoolean(DbDataReader["IsSubway"]),
                         ((DbDataReader.FieldCount <= 16 && (MinorVersion < 5 || (MinorVersion == 5 && BuildVersion < 25)))) ? new DateTime(2017, 1, 1) : Convert.ToDateTime(DbDataReader["LastReportDate"]),
                         ((DbDataReader.FieldCount <= 16 && (MinorVersion < 5 || (MinorVersion == 5 && BuildVersion < 25)))) ? new DateTime(2017, 1, 1) : Convert.ToDateTime(DbDataReader["LastImportDate"]),
                         ((DbDataReader.FieldCount <= 16 && (MinorVersion < 5 || (MinorVersion == 5 && BuildVersion < 25)))) ? false : Convert.ToBoolean(DbDataReader["DownloadPending"]),
                         ((DbDataReader.FieldCount <= 16 && (MinorVersion < 7 || (MinorVersion == 7 && BuildVersion < 1)))) ? new DateTime(2017, 1, 1) : Convert.ToDateTime(DbDataReader["LastCalProgLoadRefresh"]),
                         (byte)((DbDataReader.FieldCount > 16) ? Convert.ToByte(DbDataReader["VersionMajor"]) : 0),
                         (byte)((DbDataReader.FieldCount > 16) ? Convert.ToByte(DbDataReader["VersionMinor2"]) : 0),
                         (byte)((DbDataReader.FieldCount > 16) ? Convert.ToByte(DbDataReader["VersionBuild2"]) : 0),
                         (DbDataReader.FieldCount > 16) ? Convert.ToBoolean(DbDataReader["ConfigDirty"]) : false,
                         (DbDataReader.FieldCount > 16) ? Convert.ToBoolean(DbDataReader["GenSetsDirty"]) : false,
                         (DbDataReader.FieldCount > 16) ? Convert.ToBoolean(DbDataReader["UsersDirty"]) : false,
                         (DbDataReader.FieldCount > 16) ? Convert.ToDateTime(DbDataReader["LastDbBackup"]) : new DateTime(2000, 1, 1),
                         (DbDataReader.FieldCount > 23) ? DbDataReader["MachineName"] as string : null,
                         (DbDataReader.FieldCount > 24) ? DbDataReader["GroupId"] as string : null,
                         (DbDataReader.FieldCount > 24) ? ((DbDataReader["SettingsNum"] is DBNull) ? 0 : Convert.ToInt32(DbDataReader["SettingsNum"])) : 0,
                         (DbDataReader.FieldCount > 26) ? DbDataReader["Location"] as string : null,
                         (DbDataReader.FieldCount > 26) ? DbDataReader["Address1"] as string : null,
                         (DbDataReader.FieldCount > 26) ? DbDataReader["Address2"] as string : null,
                         (DbDataReader.FieldCount > 29) ? ((DbDataReader["IconBytes1"] is DBNull) ? null : GetString((byte[])DbDataReader["IconBytes1"])) : null,
                         (DbDataReader.FieldCount > 29) ? ((DbDataReader["IconBytes2"] is DBNull) ? null : GetString((byte[])DbDataReader["IconBytes2"])) : null,
                         (DbDataReader.FieldCount > 29) ? DbDataReader["StoreNum"] as string : null,
                         (DbDataReader.FieldCount > 29) ? DbDataReader["MacAddr"] as string : null,
                         (DbDataReader.FieldCount > 29) ? DbDataReader["SettingsUrl"] as string : null,
                         (DbDataReader.FieldCount > 29) ? Convert.ToDateTime(DbDataReader["LastHqUpdate"]) : new DateTime(2000, 1, 1),
                         (DbDataReader.FieldCount > 35) ? DbDataReader["LastGroupLoaded"] as string : null,
                         (DbDataReader.FieldCount > 35) ? Convert.ToDateTime(DbDataReader["LastGrpLoadDate"]) : new DateTime(2000, 1, 1)
                        );
                }
                else
                {
                    // Fallback used when the table has no rows: fixed default dates, version bytes
                    // 0 and 10, every flag false, and every text field null.
                    cfg = new Configuration(1, 1, new DateTime(2017, 1, 1), new DateTime(2017, 1, 1), new DateTime(2017, 1, 1), 0, 10, false,
                        null, false, false, false, new DateTime(2017, 1, 1), new DateTime(2017, 1, 1), false, new DateTime(2017, 1, 1), 0, 0, 0, false, false, false, new DateTime(2000, 1, 1),
                        null, null, 0, null, null, null, null, null, null, null, null, new DateTime(2000, 1, 1), null, new DateTime(2000, 1, 1));
                }
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + e.ToString());
                throw;
            }
            finally
            {
                if (DbDataReader != null) DbDataReader.Close();
            }

            return cfg;
        }

        /// <summary>
        /// Read list of cooking groups from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>ObservableCollection of cooking groups, sorted by their SmallID.</returns>
        public ObservableCollection<CookingGroup> GetCookingGroups()
        {
            var l = new ObservableCollection<CookingGroup>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                // A NULL Items column yields an empty array; the ID comes straight from SmallID,
                // with no shifting.
                using (SqlCeCommand cmd = new SqlCeCommand("CookingGroups", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_CookingGroups" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        l.Add(new CookingGroup(Convert.ToInt16(DbDataReader["SmallID"]), DbDataReader["Name"] as string,
                            DbDataReader["Items"] is DBNull ? new short[0] : DeserializeIDArray((byte[])DbDataReader["Items"])));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read list of cooking items from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>List of cooking items.</returns>
        public List<CookingItem> GetCookingItems()
        {
            var l = new List<CookingItem>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("CookingItems", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_CookingItems" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // Each row links a cooking SmallID to an item ID and a target temperature
                        // band; Convert throws if any of these columns is NULL.
                        l.Add(new CookingItem(Convert.ToInt16(DbDataReader["SmallID"]),
                            Convert.ToInt16(DbDataReader["ItemID"]), Convert.ToSingle(DbDataReader["MinTargetTemp"]), Convert.ToSingle(DbDataReader["MaxTargetTemp"])));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read list of cooling groups from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>ObservableCollection of cooling groups, sorted by their SmallID.</returns>
        public ObservableCollection<CoolingGroup> GetCoolingGroups()
        {
            var l = new ObservableCollection<CoolingGroup>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("CoolingGroups", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_CoolingGroups" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // Convert.ToByte throws OverflowException for stored values outside 0 to
                        // 255, so FoodTemp and the hour and minute columns must fit in a byte.
                        l.Add(new CoolingGroup(Convert.ToInt16(DbDataReader["SmallID"]), DbDataReader["Name"] as string, Convert.ToByte(DbDataReader["FoodTemp"]),
                            Convert.ToSingle(DbDataReader["MinStartTemp"]), Convert.ToSingle(DbDataReader["Stage1Temp"]), Convert.ToSingle(DbDataReader["FinalTemp"]),
                            Convert.ToByte(DbDataReader["Stage1Hours"]), Convert.ToByte(DbDataReader["Stage1Mins"]),
                            Convert.ToByte(DbDataReader["TotalHours"]), Convert.ToByte(DbDataReader["TotalMins"]),
                            DbDataReader["Items"] is DBNull ? new short[0] : DeserializeIDArray((byte[])DbDataReader["Items"])
                        ));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read list of cooling options from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>List of cooling options; two default options when the table is empty.</returns>
        public List<CoolingOption> GetCoolingOptions()
        {
            var l = new List<CoolingOption>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("CoolingOptions", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_CoolingOptions" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        l.Add(new CoolingOption(Convert.ToInt16(DbDataReader["SmallID"]),
                            DbDataReader["Name"] as string, Convert.ToBoolean(DbDataReader["RequireSuperPin"]), DbDataReader["Directive"] as string, DbDataReader["Description"] as string));
                    }

                    // HasRows is checked after the loop, so the two built-in options are added
                    // only when the table has no rows at all; they go into the returned list and
                    // are not written back to the table.
                    if (!DbDataReader.HasRows)
                    {
                        // The built-in options use IDs 1 and 2, and neither needs a supervisor
                        // PIN.
                        l.Add(new CoolingOption(1, "DISCARD FOOD", false, "Discard food immediately. The cooling process has been terminated.", "Ends Cooling Process\nLogs event as 'Discarded'"));
                        l.Add(new CoolingOption(2, "REHEAT TO 165°F", false, "Reheat to 165°F for at least 15s and then restart cooling BEFORE the time limit expires.", "Allows Cooling Restart\nLogs event as 'Reheated'"));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }

        /// <summary>
        /// Read list of corrective actions from table using a simple table direct command and the primary key index.
        /// </summary>
        /// <returns>ObservableCollection of corrective actions, sorted by their SmallID.</returns>
        public ObservableCollection<CorrectiveOption> GetCorrectiveOptions()
        {
            var l = new ObservableCollection<CorrectiveOption>();
            SqlCeDataReader DbDataReader = null;

            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("CorrectiveOptions", globalConn) { CommandType = CommandType.TableDirect, IndexName = "PK_CorrectiveOptions" })
                {
                    DbDataReader = cmd.ExecuteReader();
                    while (DbDataReader.Read())
                    {
                        // Hours and Mins are read as bytes, so values outside 0 to 255 throw
                        // OverflowException; the two directive columns become null when they are
                        // NULL.
                        l.Add(new CorrectiveOption(Convert.ToInt16(DbDataReader["SmallID"]),
                            DbDataReader["Name"] as string, Convert.ToBoolean(DbDataReader["LogEvent"]),
                            Convert.ToBoolean(DbDataReader["RequireSuperPin"]),
                            Convert.ToBoolean(DbDataReader["ContinueSession"]),
                            Convert.ToByte(DbDataReader["Hours"]),
                            Convert.ToByte(DbDataReader["Mins"]),
                            Convert.ToBoolean(DbDataReader["RequireUpload"]),
                            DbDataReader["DirectiveBelowMin"] as string, DbDataReader["DirectiveAboveMax"] as string
                            ));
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
                if (DbDataReader != null) DbDataReader.Close();
            }

            return l;
        }



    }
}
