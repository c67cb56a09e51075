/*
 * Hands out SmallID values for new rows and checks whether an event number is already stored,
 * using SQL Server Compact tables read through TableDirect commands on each table's PK_ index.
 * Each of the three private monitors reads a table's existing SmallIDs once, in its constructor,
 * and then issues IDs from memory. SmallIDMonitor and SmallIDMonitor2 walk a sorted list for the
 * next free value from a start point, and RandomIDMonitor draws random values not yet seen. Issued
 * IDs live only in the monitor, so one instance should serve a whole batch; a new instance rereads
 * the table and knows nothing of IDs another has issued but not saved. EventIDChecker and
 * SecEventIDChecker keep one command for repeated lookups by event number.
 */
using ErikEJ.SqlCe;
using FluentDateTime;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Telerik.Windows.Controls.ScheduleView;
using System.Windows;


namespace BRADEVAN
{
    public partial class TTDatabase
    {
        /// <summary>
        /// Cached row count per table, refreshed by GetTableRowCounts. The save methods choose
        /// between overwriting and inserting by it, and the sequential monitors use it as the
        /// starting capacity of their ID list. Every table name passed to SmallIDMonitor or
        /// SmallIDMonitor2 must be a key here, or GetUsedIDs throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, int> TableRowCounts = new Dictionary<string, int>()
        {
            { "Categories", 0 }, { "CalendarPrograms", 0 }, { "CorrectiveOptions", 0 }, { "DefaultCorrectiveOptions", 0 },
            { "Equipment", 0 }, { "EventData", 0 }, { "HandheldUnits", 0 }, { "Items", 0 }, { "Programs", 0 },
            { "Zones", 0 }, { "TiltSets", 0 }, { "Users", 0 }, { "Checklists", 0 }, { "ChecklistItems", 0 },
            { "OneItemGroups", 0 }, { "ProgramGroups", 0 }, { "DynamicTiltGroups", 0 }, { "DynamicChecklists", 0 },
            { "CookingItems", 0 }, { "CookingGroups", 0 }, { "DynamicCookingGroups", 0 },
            { "CoolingOptions", 0 }, { "CoolingGroups", 0 }, { "DynamicCoolingGroups", 0 },
            { "ReportTemplates", 0 }, { "PeriodicReports", 0 }, { "IANotifications", 0 },
            { "VeltadorMonitorShifts", 0 }, { "LocalItems", 0 }, { "StoreGroups", 0 }, { "Printers", 0 }
        };

        // Initialize logger for class
        public static Logger logger = MyLogManager.Instance.GetCurrentClassLogger();


        // Generates SmallIDs by checking all IDs used and finding next unused ID.
        // Very ID-efficient but slow
        private class SmallIDMonitor
        {
            /// <summary>
            /// Table whose SmallIDs are read; it also picks the starting offset in the constructor
            /// and must be a TableRowCounts key.
            /// </summary>
            private string tableName;
            private SqlCeConnection conn;
            /// <summary>
            /// Existing SmallIDs of the table, sorted ascending by GetUsedIDs; IDs issued later are
            /// not added, and the cursor fields below keep the place instead.
            /// </summary>
            private List<short> idsInUse;
            /// <summary>
            /// Cursor into idsInUse, starting at 0; it only moves forward, so entries already
            /// passed are not looked at again by later GetNextID calls.
            /// </summary>
            private short counter;
            private short nextId;

            /// <summary>
            /// Reads the table at once, so a database failure surfaces here as the exception
            /// rethrown by GetUsedIDs, and no monitor is built.
            /// </summary>
            public SmallIDMonitor(string tablename, SqlCeConnection globalConn)
            {
                tableName = tablename;
                conn = globalConn;
                idsInUse = GetUsedIDs();
                // The search starts at 3, or higher for the four named tables: TiltSets begins at
                // 1003, Checklists at 2003, CookingGroups at 3003 and CoolingGroups at 4003.
                // Existing IDs below the start are skipped by GetNextID, not reused.
                nextId = 3;
                if (tableName == "TiltSets")
                {
                    nextId += 1000;
                }
                else if (tableName == "Checklists")
                {
                    nextId += 2000;
                }
                else if (tableName == "CookingGroups")
                {
                    nextId += 3000;
                }
                else if (tableName == "CoolingGroups")
                {
                    nextId += 4000;
                }
            }

            // Loops through all IDs in use until finds gap in used IDs or reaches end
            public short GetNextID()
            {
                // Trace with idsInUse [3, 4, 6] and nextId 3: 3 and 4 match, so nextId_local
                // climbs to 5; 6 is above 5, so 5 is returned and nextId becomes 6. The next call
                // matches 6, runs off the list and returns 7, leaving nextId at 8.
                short nextId_local = nextId;
                while (counter < idsInUse.Count)
                {
                    // This relies on idsInUse being sorted ascending. IDs lower than nextId,
                    // including duplicates, are skipped so the cursor keeps advancing.
                    if (idsInUse[counter] < nextId)
                    {
                        counter++;
                        continue;
                    }
                    if (idsInUse[counter] == nextId)
                    {
                        counter++;
                        nextId_local = ++nextId;
                    }
                    else
                    {
                        // An entry above nextId means nextId itself is free. The counter stays on
                        // that entry, so the next call checks it again against the advanced
                        // nextId.
                        nextId++;
                        return nextId_local;
                    }
                }
                // Once the list is used up, every later value is free, so the candidate is
                // returned and nextId moves on by one; an empty table gives 3, 4, 5 and so on, or
                // counts up from the table's offset start.
                nextId++;
                return nextId_local;
            }

            // Retrieves all SmallIDs in current table to keep track of next SmallID
            private List<short> GetUsedIDs()
            {
                SqlCeDataReader reader = null;
                List<short> existingIDs = null;

                try
                {
                    // TableDirect opens the table itself through the named index rather than
                    // running a SQL query, so the table needs an index named exactly PK_ plus its
                    // name.
                    using (SqlCeCommand cmd = new SqlCeCommand(tableName, conn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_" + tableName;
                        cmd.SetRange(DbRangeOptions.InclusiveStart, null, null);
                        reader = cmd.ExecuteReader();

                        // The cached row count only sizes the list; a stale count affects nothing
                        // but the first allocation.
                        existingIDs = new List<short>(TableRowCounts[tableName]);
                        while (reader.Read())
                        {
                            // A DBNull SmallID makes Convert.ToInt16 throw InvalidCastException,
                            // which the catch below logs and rethrows.
                            existingIDs.Add(Convert.ToInt16(reader["SmallID"]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged at Trace with the version number, then rethrown by the bare throw
                    // with its stack trace kept, so the constructor fails and existingIDs is never
                    // sorted or returned.
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    throw;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }

                // GetNextID's forward walk depends on this sort; the order in which the index
                // returns rows is not relied on.
                existingIDs.Sort();
                return existingIDs;
            }

            /// <summary>
            /// Fills in IDs, in list order, for items whose SmallID is 0 or negative, while items
            /// with a positive SmallID keep theirs, and returns the list passed in. Every item must
            /// implement ITrackSmallID, or the cast throws partway through, after earlier items may
            /// already have been changed.
            /// </summary>
            public List<T> AssignSmallIDs<T>(List<T> items)
            {
                foreach (T item in items)
                {
                    var trackable = (ITrackSmallID)item;
                    if (trackable.SmallID <= 0)
                    {
                        trackable.SmallID = GetNextID();
                    }
                }
                return items;
            }

        }


        /// <summary>
        /// Same as SmallIDMonitor, except that the search starts at 1 for every table with no
        /// offsets, and GetNextID does not skip entries below nextId.
        /// </summary>
        private class SmallIDMonitor2
        {
            private string tableName;
            private SqlCeConnection conn;
            private List<short> idsInUse;
            private short counter;
            private short nextId;

            public SmallIDMonitor2(string tablename, SqlCeConnection globalConn)
            {
                tableName = tablename;
                conn = globalConn;
                idsInUse = GetUsedIDs();
                nextId = 1;
            }

            /// <summary>
            /// Entries are compared only for equality with nextId, and any entry that differs
            /// counts as the gap. Trace with idsInUse [1, 2, 4]: 1 and 2 match, and 4 differs from
            /// 3, so 3 is returned and nextId becomes 4; the next call matches 4, runs off the list
            /// and returns 5.
            /// </summary>
            public short GetNextID()
            {
                short nextId_local = nextId;
                while (counter < idsInUse.Count)
                {
                    if (idsInUse[counter] == nextId)
                    {
                        counter++;
                        nextId_local = ++nextId;
                    }
                    else
                    {
                        nextId++;
                        return nextId_local;
                    }
                }
                nextId++;
                return nextId_local;
            }


            /// <summary>
            /// Reads and sorts the table's SmallIDs exactly as SmallIDMonitor.GetUsedIDs does, with
            /// the same TableRowCounts key requirement and the same log-and-rethrow on failure.
            /// </summary>
            private List<short> GetUsedIDs()
            {
                SqlCeDataReader reader = null;
                List<short> existingIDs = null;

                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(tableName, conn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_" + tableName;
                        cmd.SetRange(DbRangeOptions.InclusiveStart, null, null);
                        reader = cmd.ExecuteReader();

                        existingIDs = new List<short>(TableRowCounts[tableName]);
                        while (reader.Read())
                        {
                            existingIDs.Add(Convert.ToInt16(reader["SmallID"]));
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
                    if (reader != null)
                        reader.Close();
                }

                existingIDs.Sort();
                return existingIDs;
            }

            public List<T> AssignSmallIDs<T>(List<T> items)
            {
                foreach (T item in items)
                {
                    var trackable = (ITrackSmallID)item;
                    if (trackable.SmallID <= 0)
                    {
                        trackable.SmallID = GetNextID();
                    }
                }
                return items;
            }

        }

        // Takes a random number between 32767 and 3 then checks that it is not already in use
        private class RandomIDMonitor
        {
            private string tableName;
            private SqlCeConnection conn;
            /// <summary>
            /// Used as a set of taken IDs: the bool value is always true and only the keys matter.
            /// GetNextID adds each ID it issues.
            /// </summary>
            private Dictionary<short, bool> idsInUse;
            private Random rand;

            public RandomIDMonitor(string tablename, SqlCeConnection globalConn)
            {
                tableName = tablename;
                conn = globalConn;
                idsInUse = GetUsedIDs();
                rand = new Random();
            }

            // Find a random number between 3 and 32767. 
            public short GetNextID()
            {
                short min = 3;
                // Random.Next excludes its upper bound, so draws fall between 3 and 32766, and
                // 32767 itself is never produced.
                short max = 32767;

                short SmallID = (short)rand.Next(min, max);
                // Redraws until a value outside the set comes up, so each call takes more draws as
                // the table fills.
                while (idsInUse.ContainsKey(SmallID))
                {
                    SmallID = (short)rand.Next(min, max);
                }
                // Recorded before returning, so later calls on this instance cannot draw it again.
                idsInUse.Add(SmallID, true);
                return SmallID;
            }

            // Retrieves all SmallIDs in current table to keep track of next SmallID
            private Dictionary<short, bool> GetUsedIDs()
            {
                SqlCeDataReader reader = null;
                Dictionary<short, bool> existingIDs = null;

                try
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(tableName, conn))
                    {
                        cmd.CommandType = CommandType.TableDirect;
                        cmd.IndexName = "PK_" + tableName;
                        cmd.SetRange(DbRangeOptions.InclusiveStart, null, null);
                        reader = cmd.ExecuteReader();

                        // 250 is only the starting capacity, and the dictionary grows past it.
                        // Unlike the sequential monitors, this read does not use TableRowCounts,
                        // so the table name need not be a key there.
                        existingIDs = new Dictionary<short, bool>(250);
                        while (reader.Read())
                        {
                            short SmallID = Convert.ToInt16(reader["SmallID"]);
                            // Dictionary.Add throws on a repeated key, so a SmallID that appears
                            // more than once in the table is stored once.
                            if (!existingIDs.ContainsKey(SmallID))
                            {
                                existingIDs.Add(SmallID, true);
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
                    if (reader != null)
                        reader.Close();
                }

                return existingIDs;
            }

            /// <summary>
            /// Gives a random unused ID to each item whose SmallID is 0 or negative, in list order,
            /// and returns the same list; items must implement ITrackSmallID.
            /// </summary>
            public List<T> AssignRandomIDs<T>(List<T> items)
            {
                foreach (T item in items)
                {
                    var trackable = (ITrackSmallID)item;
                    if (trackable.SmallID <= 0)
                    {
                        trackable.SmallID = GetNextID();
                    }
                }
                return items;
            }
        }


        // Class is used from EventDbManager in BL and for deciding what to do with log events from handhelds. 
        public class EventIDChecker : IDisposable
        {
            /// <summary>
            /// One command, built once and reused by every lookup until Dispose releases it.
            /// </summary>
            SqlCeCommand cmd;

            /// <summary>
            /// Binds to the shared globalConn; if that connection is not open when a lookup runs,
            /// ExecuteReader throws and the lookup reports not found.
            /// </summary>
            public EventIDChecker()
            {
                cmd = new SqlCeCommand("EventData", globalConn);
                cmd.CommandType = CommandType.TableDirect;
                cmd.IndexName = "PK_EventData";
            }
            
            // Simply looks for any events in database with eventNumber=event in question
            public bool IsDuplicate(long eventId, out TTEvent ttEvent)
            {
                bool duplicate = false;
                ttEvent = null;

                try
                {
                    // Match narrows the reader to index rows whose key equals eventId. It is set
                    // again on every call, which lets one command serve any number of lookups.
                    cmd.SetRange(DbRangeOptions.Match, new object[] { eventId }, null);
                    using (SqlCeDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            duplicate = true;
                            var eventNumber = (long)reader["EventNum"];

                            // OutcomeID is assigned before CorrectiveOption because the
                            // CorrectiveOption setter computes Outcome and ColorCode from
                            // OutcomeID. When the UnitSerial column is not a string, a serial is
                            // built from six characters of the event number starting at index 7,
                            // so 12345678901234 gives TT3890123.
                            ttEvent = new TTEvent
                            {
                                EventNum = eventNumber,
                                UnitSerial = reader["UnitSerial"] as string ?? "TT3" + eventNumber.ToString().Substring(7, 6),
                                UnitName = reader["UnitName"] as string,
                                User = reader["User"] as string,
                                EventDateTime = (DateTime)reader["EventDateTime"],
                                Item = reader["Item"] as string,
                                ProgramGroup = reader["ProgramGroup"] as string,
                                Program = reader["Program"] as string,
                                Equipment = reader["Equipment"] as string,
                                SafeZone = reader["SafeZone"] as string,
                                ZoneMin = reader["ZoneMin"] as Int16?,
                                ZoneMax = reader["ZoneMax"] as Int16?,
                                Temp = reader["Temp"] as Int16?,
                                OutcomeID = (byte)reader["OutcomeID"],
                                CorrectiveOption = reader["CorrectiveOption"] as string,
                                Comments = reader["Comments"] as string,
                                VerifiedBy = reader["VerifiedBy"] as string,
                                Question = reader["Question"] as string,
                                Answer = reader["Answer"] as string,
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and reported as not a duplicate, including a cast on a
                    // DBNull EventDateTime or OutcomeID, or an event number too short for the
                    // Substring call. ttEvent stays null because the initializer's object is
                    // assigned only after all its properties are set.
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    duplicate = false;
                }
                return duplicate;
            }

            /// <summary>
            /// Same lookup without building a TTEvent; only whether a matching row exists is
            /// checked.
            /// </summary>
            public bool IsDuplicate(long eventId)
            {
                bool duplicate = false;

                try
                {
                    cmd.SetRange(DbRangeOptions.Match, new object[] { eventId }, null);
                    using (SqlCeDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            duplicate = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    duplicate = false;
                }
                return duplicate;
            }

            /// <summary>
            /// Returns the stored event, built as in IsDuplicate, or null when no row matches or
            /// the read fails.
            /// </summary>
            public TTEvent FindEvent(long eventId)
            {
                TTEvent ttEvent = null;
                
                try
                {
                    cmd.SetRange(DbRangeOptions.Match, new object[] { eventId }, null);
                    using (SqlCeDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var eventNumber = (long)reader["EventNum"];
                            ttEvent = new TTEvent
                            {
                                EventNum = eventNumber,
                                UnitSerial = reader["UnitSerial"] as string ?? "TT3" + eventNumber.ToString().Substring(7, 6),
                                UnitName = reader["UnitName"] as string,
                                User = reader["User"] as string,
                                EventDateTime = (DateTime)reader["EventDateTime"],
                                Item = reader["Item"] as string,
                                ProgramGroup = reader["ProgramGroup"] as string,
                                Program = reader["Program"] as string,
                                Equipment = reader["Equipment"] as string,
                                SafeZone = reader["SafeZone"] as string,
                                ZoneMin = reader["ZoneMin"] as Int16?,
                                ZoneMax = reader["ZoneMax"] as Int16?,
                                Temp = reader["Temp"] as Int16?,
                                OutcomeID = (byte)reader["OutcomeID"],
                                CorrectiveOption = reader["CorrectiveOption"] as string,
                                Comments = reader["Comments"] as string,
                                VerifiedBy = reader["VerifiedBy"] as string,
                                Question = reader["Question"] as string,
                                Answer = reader["Answer"] as string,
                            };
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                    ttEvent = null;
                }
                return ttEvent;
            }


            public void Dispose()
            {
                cmd.Dispose();
            }

        }

        // Class is used from EventDbManager in BL and for deciding what to do with log events from handhelds. 
        public class SecEventIDChecker : IDisposable
        {
            SqlCeCommand cmd;

            /// <summary>
            /// Same pattern as EventIDChecker, over the SecurityEvents table and its
            /// PK_SecurityEvents index, offering only the existence check.
            /// </summary>
            public SecEventIDChecker()
            {
                cmd = new SqlCeCommand("SecurityEvents", globalConn);
                cmd.CommandType = CommandType.TableDirect;
                cmd.IndexName = "PK_SecurityEvents";
            }

            // Simply looks for any events in database with eventNumber=event in question
            public bool IsDuplicate(long eventId)
            {
                bool duplicate = false;

                try
                {
                    cmd.SetRange(DbRangeOptions.Match, new object[] { eventId }, null);
                    using (SqlCeDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                                       duplicate = true;
                                   }
                               }
                           }
                           catch (Exception ex)
                           {
                               logger.Log(LogLevel.Trace, Repository.Instance.Configuration.GetCurrentVersionNum() + "  –  " + ex.ToString());
                               duplicate = false;
                           }
                           return duplicate;
                       }


            public void Dispose()
            {
                cmd.Dispose();
            }

        }

    }
}
